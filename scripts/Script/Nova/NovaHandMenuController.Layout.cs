using UnityEngine;

namespace Script.Nova
{
    /// <summary>
    /// The hand menu's layout: the categories, then the buttons of the open category, each spread
    /// on an arc around the central object, evenly apart and centred on its top.
    /// </summary>
    public partial class NovaHandMenuController
    {
        public void PositionCategoriesInCircle()
        {
            PositionInCircle(m_categories, m_categoryCircleRadius, m_angleBetweenCategories);
        }

        public void PositionGameObjectInCircle()
        {
            PositionInCircle(m_objectsToShow, m_circleRadius, m_angleBetweenButtons);
        }

        private void PositionInCircle(System.Collections.Generic.List<GameObject> objects, float radius, float angleBetween)
        {
            Vector3 center = m_centralObject ? m_centralObject.transform.localPosition : Vector3.zero;
            for (int i = 0; i < objects.Count; i++)
            {
                float angle = (i - (objects.Count - 1) / 2f) * angleBetween * Mathf.Deg2Rad;
                objects[i].transform.localPosition = center + new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f) * radius;
            }
        }
    }
}
