/*
 * Keeps a list of child GameObjects and lays them out as a near-square grid of equal square cells
 * inside m_rectTransform. AddObjectToGroup and RemoveObjectFromGroup change the list and then call
 * UpdateGroupLayout, which recomputes every child's anchors, pivot, size and position, so the
 * layout is refreshed only through these two calls. The row and column maxima only cap how many
 * children are accepted; the grid shape itself comes from the child count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.IHM.IHMAvatars
{
    public class AvatarCanvasGroupLayout : MonoBehaviour
    {
        public int m_maxRowNumber = 5;
        public int m_maxColumnNumber = 5;
        public int m_margin = 0;
        [SerializeField] private RectTransform m_rectTransform; 
        public List<GameObject> m_children = new List<GameObject>();
        /// <summary>
        /// Center places the grid around the middle of the group; TopLeft fills it from the
        /// top-left corner.
        /// </summary>
        [SerializeField] public enum Anchor {Center, TopLeft}
        public Anchor m_childrenAnchorType = Anchor.Center;
        private int m_currentRowNumber = 0;
        private int m_currentColumnNumber = 0;

        private void Start()
        {
            
        }

        void Update()
        {
            
        }

        public bool AddObjectToGroup(GameObject objectToAdd)
        {
            // Capacity is rows times columns, e.g. 5 x 5 accepts 25 children and refuses the 26th
            // with a warning and false.
            if (m_children.Count + 1 > m_maxColumnNumber * m_maxRowNumber)
            {
                Debug.LogWarning("Couldn't Add another object. CanvasGroup is full.");
                return false;
            }
            
            m_children.Add(objectToAdd);
            UpdateGroupLayout();
            return true;
        }
        
        public bool RemoveObjectFromGroup(GameObject objectToRemove)
        {
            // Only the presence test is made on add, so the same object can be in the list twice;
            // List.Remove then takes out only its first occurrence.
            if (!m_children.Contains(objectToRemove))
            {
                Debug.LogWarning("Object not found within children.");
                return false;
            }

            m_children.Remove(objectToRemove);
            UpdateGroupLayout();
            return true;
        }

        private void UpdateGroupLayout()
        {
            int nbChildren = m_children.Count;
            float sqrtNbChildren = Mathf.Sqrt(nbChildren);
            // The shape comes from the square root of the count: 5 children give sqrt 2.236, rows
            // 2, columns 3; 7 give 2.646, rows 3, columns 3; with 0 children the loop below never
            // runs.
            int nbRows = Mathf.RoundToInt(sqrtNbChildren);
            int nbColumns = Mathf.CeilToInt(sqrtNbChildren);
            // Row count used only to centre vertically: equal to columns when the grid is square,
            // else one less, never below 1 (2 children give 1 row).
            int nbRowsInEven = (nbRows == nbColumns) ? nbColumns : Mathf.Max(nbColumns - 1, 1);
            int row = 1, column = 1;
            // Both sides are split into nbColumns cells after removing nbColumns + 1 margins, and
            // the smaller result is the square cell side: 300 x 200, margin 10, 3 columns give
            // 86.67 and 53.33, so 53.33.
            float maxWidth = (m_rectTransform.sizeDelta.x - (nbColumns + 1) * m_margin) / nbColumns;
            float maxHeight = (m_rectTransform.sizeDelta.y - (nbColumns + 1) * m_margin) / nbColumns;
            float minSizeChildren = Mathf.Min(maxWidth, maxHeight);
            Vector2 newSizeDelta = new Vector2(minSizeChildren, minSizeChildren);
            //Update Layout
            for (int i = 0; i < nbChildren; i++) 
            {
                RectTransform child = m_children[i].GetComponent<RectTransform>();
                
                switch (m_childrenAnchorType)
                {
                    case Anchor.Center:
                        child.anchorMax = 0.5f * Vector2.one;
                        child.anchorMin = 0.5f * Vector2.one;
                        child.pivot = 0.5f * Vector2.one;
                        child.sizeDelta = newSizeDelta;
                        // Column offsets are centred on zero, e.g. with 3 columns columns 1, 2, 3
                        // sit at -1, 0 and +1 steps of side + 2 margins; y is negated so row 1 is
                        // above the middle.
                        child.anchoredPosition = new Vector2(((column - (nbColumns + 1) / 2f)) * (minSizeChildren + (2 * m_margin)), -((row - (nbRowsInEven + 1) / 2f)) * (minSizeChildren + (2 * m_margin)));
                        break;
                    case Anchor.TopLeft:
                        child.anchorMax = new Vector2(0f, 1f);
                        child.anchorMin = new Vector2(0f, 1f);
                        child.pivot = 0.5f * Vector2.one;
                        child.sizeDelta = newSizeDelta;
                        // Column 1 gets x = side/2 + margin and row 1 gets y = -side/2 - margin,
                        // so the first cell's edges are one margin from the left and top.
                        child.anchoredPosition = new Vector2(((-minSizeChildren * 0.5f) + (column) * (minSizeChildren + m_margin)), minSizeChildren * 0.5f - row * (m_margin + minSizeChildren));
                        break;
                }

                // Cells are filled row by row, wrapping to column 1 after nbColumns.
                if (column < nbColumns) column++; else { row++; column = 1;}
            }
        }
    }
}
