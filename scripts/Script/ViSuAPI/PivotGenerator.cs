/*
 * Recenters a group of created items once all of them exist. NewItemCreated counts arrivals, and
 * when the count reaches the total given to SetMaxItems it calls PivotCalculation. That method
 * merges the bounds of the GroupModel3dInfo children, shifts the first child so the combined
 * centre lands on this transform's position, and then deactivates this object.
 */
using Script.Interaction.UI;
using UnityEngine;

namespace Script.ViSuAPI
{
    public class PivotGenerator : MonoBehaviour
    {
        private int m_maxItemNumber;
        
        private int m_itemProcessed;
        
        public void PivotCalculation()
        {
            Transform current = transform;

            Bounds total = new Bounds();
            
            for (int i = 0; i < current.childCount; i++)
            {
                Transform child = current.GetChild(i);
                
                if (child.childCount > 0)
                {
                    GroupModel3dInfo group = child.GetComponent<GroupModel3dInfo>();
                    if (group) {
                        Bounds groupBounds = group.CalculatePivot();
                        if (groupBounds != new Bounds()) {
                            // The first non-empty bounds seeds the total, so the default zero-size
                            // bounds at the origin is never merged in.
                            total = total == new Bounds() ? groupBounds : total;
                            total.Encapsulate(groupBounds);
                        }
                    }
                }
            }
            
            // Only the first child is moved, and with no children GetChild(0) throws.
            Transform firstChild = current.GetChild(0);
            Vector3 newPos = current.position - total.center;
            firstChild.position += newPos;
            
            gameObject.SetActive(false);
        }

        public void SetMaxItems(int maxNbr)
        {
            m_maxItemNumber = maxNbr;
        }

        public void NewItemCreated()
        {
            m_itemProcessed++;
            
            // With a total of 0, the first call already calculates. The counter keeps growing, so
            // every later call recalculates again.
            if(m_itemProcessed < m_maxItemNumber)
                return;
            
            PivotCalculation();
        }
        
    }
}
