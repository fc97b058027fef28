/*
 * At Start, gives each listed GameObject its list index as sibling index, so the
 * VerticalLayoutGroup stacks them in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.Layout
{
    [RequireComponent(typeof(VerticalLayoutGroup))]
    public class VerticalLayoutChildrenReorder : MonoBehaviour 
    {
        [SerializeField] private List<GameObject> m_listGOsInOrder = new List<GameObject>();

        private void Start() {
            for (int i = 0; i < m_listGOsInOrder.Count; i++) {
                m_listGOsInOrder[i].transform.SetSiblingIndex(i);
            }
        }
    }
}
