/*
 * Shows a label above the pedestal for the hovered model and hides it once 0.5 seconds pass
 * without another ChangeEtiquette call. Each call resets the timer. The last hovered model is
 * tracked so that its colour goes back to standard when another model replaces it or when the
 * label hides.
 */
using TMPro;
using UnityEngine;

public class MaquetteSelectionPedestal : MonoBehaviour
{
    public GameObject m_etiquetteHolder;
    public TextMeshPro m_text;

    private float maximumDisplayTime = 0.5f;
    private float currentDisplayTime =0f ;
    private Vector3 m_defaultEtiquettePosition;
    private EtiquetteModelMaquetteBehaviour m_lastHoveredModel;    

    private void Start()
    {
        // Captured once; later moves keep this x and z and only raise y.
        m_defaultEtiquettePosition = m_etiquetteHolder.transform.position;
    }

    private void Update()
    {
        if (!m_etiquetteHolder.activeInHierarchy)
        {
            return;
        }


        // The timer advances only while the holder is active, and the label hides once it reaches
        // 0.5 seconds.
        if (currentDisplayTime >= maximumDisplayTime)
        {
            HideEtiquette();
            return;
        }

        currentDisplayTime += Time.deltaTime;

    }

    public void ChangeEtiquette(EtiquetteModelMaquetteBehaviour etiquette, Vector3 hitPoint, Vector3 transformUp)
    {
        if (!m_etiquetteHolder.activeInHierarchy)
        {
            m_etiquetteHolder.SetActive(true);
        }

        // With a default y of 1.0, a hit at y 0.9 places the label at 1.2, while a hit at y 0.5
        // keeps it at 1.0.
        float testY = Mathf.Max(m_defaultEtiquettePosition.y, hitPoint.y + 0.3f);
        m_etiquetteHolder.transform.position = new Vector3(m_defaultEtiquettePosition.x, testY, m_defaultEtiquettePosition.z);

        string message = etiquette.GetMessage();
        if (m_text.text != message)
        {
            m_text.text = message;
        }

        // Only the previous model's colour is restored here; the new model's colour is left as it
        // is.
        if( m_lastHoveredModel != etiquette)
        {
            if(m_lastHoveredModel)
            {
                m_lastHoveredModel.ChangeColorToStandard();
            }
            m_lastHoveredModel = etiquette;
        }

        currentDisplayTime = 0f;

    }

    /// <summary>
    /// Updates the text and timer only; the position and the tracked model stay unchanged.
    /// </summary>
    public void ChangeEtiquette(EtiquetteModelMaquetteBehaviour etiquette)
    {
        if (!m_etiquetteHolder.activeInHierarchy)
        {
            m_etiquetteHolder.SetActive(true);
        }

        string message = etiquette.GetMessage();

        if (m_text.text != message)
        {
            m_text.text = message;
        }

        currentDisplayTime = 0f;
    }

    public void HideEtiquette()
    {
        if(m_etiquetteHolder.activeInHierarchy)
        {
            m_etiquetteHolder.SetActive(false);
        }
        // The reference is kept after hiding, so a later call with the same model is not treated
        // as a new one.
        if (m_lastHoveredModel)
        {
            m_lastHoveredModel.ChangeColorToStandard();
        }
        currentDisplayTime = 0f;
    }

}
