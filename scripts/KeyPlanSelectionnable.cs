/*
 * Recolours this object's material: green on hover, the outline colour of a shared force-hover
 * material on forced hover, and its starting colour on release.
 */
using Script.General.Managers;
using UnityEngine;

public class KeyPlanSelectionnable : MonoBehaviour
{
    Material m_material;
    Color m_initColor;
    readonly Color m_hoverColor = Color.green;
    Color m_forceHoverColor;

    void Awake()
    {
        // Renderer.material gives this renderer its own instance, so tinting it leaves other
        // objects unchanged.
        m_material = GetComponent<Renderer>().material;
        m_initColor = m_material.color;
        m_forceHoverColor = GlobalManager.Instance.GetResources().ForceHoverHighlightMaterial.GetColor("g_vOutlineColor");
    }

    public void Hovered()
    {
        m_material.color = m_hoverColor;
    }

    public void ForceHovered()
    {
        m_material.color = m_forceHoverColor;
    }

    public void Released()
    {
        m_material.color = m_initColor;
    }

}
