using Script.General.Managers;
using UnityEngine;

public class HologrammeMiniatureBehaviour : MonoBehaviour
{
    public Transform DataMiniatureHolder
    {
        get { return m_dataMiniatureHolder;}
        set { m_dataMiniatureHolder = value; }
    }

    [SerializeField] private GameObject m_dataGo; // La référence au gameobject source
    [SerializeField] private Transform m_dataMiniatureHolder; // Quand affiché, le data game prendra ce gameobject comme parent
    [SerializeField] private float m_scaleTarget = 0.01f;
    private Vector3 m_dataStandardScale; // Échelle de la donnée source
    private Vector3 m_dataStandardPosition; // Position de la donnée source
    private Quaternion m_dataStandardQuaternion; // Rotation de la donnée source
    private void Start()
    {
        // The world position and rotation are stored here, but only the scale is used later.
        m_dataStandardPosition = m_dataGo.transform.position;
        m_dataStandardScale = m_dataGo.transform.localScale;
        m_dataStandardQuaternion = m_dataGo.transform.rotation;
    }

    /// <summary>
    /// Affiche l'objet sur un autre gameobject aillant pour attribut un transform
    /// </summary>
    public void DisplayMiniatureOnHolder()
    {
        // Setting parent keeps the world transform, so local values are reset just below.
        m_dataGo.transform.parent = m_dataMiniatureHolder;
        // Scaling by target / original x gives the x scale m_scaleTarget, e.g. 0.01 / 2 = 0.005
        // factor on a scale of 2. It multiplies the stored original scale, so calling twice gives
        // the same result.
        float scaleFactor= m_scaleTarget / m_dataStandardScale.x;
        m_dataGo.transform.localScale = m_dataStandardScale * scaleFactor;
        m_dataGo.transform.localPosition = Vector3.zero;
        m_dataGo.transform.localRotation = Quaternion.identity;
    }

    public void DisplayAtScaleAndGlobalPosition(float scale, Vector3 globalPosition)
    {

    }

    public void DisplayAtScaleAndLocalPosition(float scale, Vector3 localPosition)
    {

    }
}
