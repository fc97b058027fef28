/*
 * Holds the inspector-assigned anchor and tooltip lists of a palette. Palette enables each
 * category anchor in m_categoryAnchorage. The getters return the same list objects, not copies.
 */
using System.Collections.Generic;
using UnityEngine;
using Script;

public class PaletteUtility : MonoBehaviour
{
    [SerializeField] public List<GameObject> m_categoryAnchorage = new List<GameObject>();
    [SerializeField] public List<Transform> m_toolAnchorage = new List<Transform>();
    [SerializeField] public List<SimpleInfoBulle> m_toolTooltip = new List<SimpleInfoBulle>();
    

    public List<GameObject> GetCategoryAnchorage()
    {
        return m_categoryAnchorage;
    }

    public List<Transform> GetToolAnchorage()
    {
        return m_toolAnchorage;
    }

    public List<SimpleInfoBulle> GetInfoBulle()
    {
        return m_toolTooltip;
    }
}
