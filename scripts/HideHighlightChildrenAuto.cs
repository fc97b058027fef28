/*
 * In Awake, fills the Interactable's hideHighlight list with each listed transform plus its
 * grandchildren, meaning the children of its direct children. The direct children themselves are
 * not added, and neither is anything deeper. For example, listed A with child B, whose children
 * are C and D, yields A, C and D.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Interactable))]
public class HideHighlightChildrenAuto : MonoBehaviour
{
    [SerializeField] private Interactable interactable;
    
    [SerializeField] private List<Transform> m_listOfChildren;

    private void Awake()
    {
        if (!interactable)
        {
            interactable = GetComponent<Interactable>();
        }

        List<GameObject> listOfChildrenTransforms = new List<GameObject>();

        foreach (Transform firstChild in m_listOfChildren)
        {
            listOfChildrenTransforms.Add(firstChild.gameObject);
            foreach (Transform child in firstChild)
            {
                for (int i = 0; i < child.childCount; i++)
                {
                    listOfChildrenTransforms.Add(child.GetChild(i).gameObject);
                }
            }
        }
        
        interactable.hideHighlight = listOfChildrenTransforms.ToArray();
    }
}
