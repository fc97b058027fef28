/*
 * Makes an object react to a hand raycast by recoloring itself and reporting to a
 * MaquetteSelectionPedestal. Hover begin paints m_hightlightedColor and passes the hit point and
 * this object's up vector to the pedestal. Each hover update passes only the object itself.
 * ChangeColorToStandard brings back the color captured at Start.
 */
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;

public class EtiquetteModelMaquetteBehaviour : MonoBehaviour, IRaycastable
{
    public Color m_hightlightedColor = Color.white;

    public Color m_standardColor = Color.white;

    [SerializeField] private string m_etiquetteMsg;


    public MaquetteSelectionPedestal m_menu;

    [SerializeField] private MeshRenderer m_renderer;

    // Start is called before the first frame update
    void Start()
    {
        if (!m_renderer)
        {
            m_renderer = gameObject.GetComponent<MeshRenderer>();
        }


        // At Start the label always becomes the GameObject's name, replacing any serialized
        // message.
        m_etiquetteMsg = gameObject.name;
        if (m_renderer)
        {
            m_standardColor = gameObject.GetComponent<MeshRenderer>().material.color;
        }
    }

    public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
        m_renderer.material.color = m_hightlightedColor;

        m_menu.ChangeEtiquette(this, rayStr.e.hitPoint, transform.up);
    }

    public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
    }

    public void OnRaycastHoverEnd()
    {
    }

    public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
        m_menu.ChangeEtiquette(this);
    }

    /// <summary>
    /// Hover end leaves the highlight on, so the color returns only through this method.
    /// </summary>
    public void ChangeColorToStandard()
    {
        m_renderer.material.color = m_standardColor;
    }

    public string GetMessage()
    {
        return m_etiquetteMsg;
    }
}
