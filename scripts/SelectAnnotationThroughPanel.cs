/*
 * Highlights an annotation entry on hover and marks it selected on click, from either a hand
 * raycast or pointer events, and reports the choice to the owning image panel. Once selected,
 * hover changes are ignored until Unselect clears the flag.
 */
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using UnityEngine.UI;

public class SelectAnnotationThroughPanel : MonoBehaviour, IRaycastable
{
    [SerializeField] private Image m_image;
    [SerializeField] private Color m_hoverColor;
    [SerializeField] private Color m_clickedColor;
    private bool m_isSelected = false;
    private AnnotationImagePanelBehaviour m_annotationImagePanelBehaviour;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Must be set before any click, since both click paths call SelectThis on it.
    /// </summary>
    public void SetImagePanelBehaviour(AnnotationImagePanelBehaviour annotationImagePanelBehaviour)
    {
        m_annotationImagePanelBehaviour = annotationImagePanelBehaviour;
    }

    public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
        if(m_isSelected)
        {
            return; 
        }

        m_image.color = m_hoverColor;
        // Raycast hover shows the image object and hover end hides it again, while the pointer
        // path only fades the alpha.
        m_image.gameObject.SetActive(true); 
    }

    public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
        if(m_isSelected) 
        {
            return; 
        }

        m_image.color = m_clickedColor;
        m_isSelected = true;
        m_annotationImagePanelBehaviour.SelectThis(this); 
    }

    public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr) { }

    public void OnRaycastHoverEnd() 
    {
        if(m_isSelected) 
        {
            return;
        }

        m_image.gameObject.SetActive(false);
    }

    public void Unselect()
    {
        m_isSelected = false;
        // OnPointerExit sets only the alpha to zero and leaves the object active, so after a
        // raycast selection the image stays enabled but invisible.
        OnPointerExit();
    }

    public void OnPointerClick()
    {
        m_image.color = m_clickedColor;
        m_isSelected = true;
        m_annotationImagePanelBehaviour.SelectThis(this);
    }

    public void OnPointerEnter()
    {
        m_image.color = m_hoverColor; 
    }

    public void OnPointerExit()
    {
        if (m_isSelected)
        {
            return; 
        }

        Color temp = m_image.color;
        temp.a = 0;
        m_image.color = temp;
    }
}
