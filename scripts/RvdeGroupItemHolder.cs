using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity component that collects item groups in a list.
/// </summary>
public class RvdeGroupItemHolder : MonoBehaviour
{
    private List<RvDEItemGroup> m_itemGroupList = new List<RvDEItemGroup>();

    /// <summary>
    /// Returns 1 after adding, or -1 if the count did not grow by exactly one.
    /// </summary>
    public int AddItemToGroup(RvDEItemGroup newGroup)
    {
        int previousCount = m_itemGroupList.Count;

        m_itemGroupList.Add(newGroup);

        if (m_itemGroupList.Count != (previousCount + 1))
        {
            return -1;
        }

        return 1;
    }
}
