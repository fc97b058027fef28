// Stand-in for UnityEngine.RectTransform (the Unity engine is not here): a Transform laid out in its
// parent's rectangle by anchors, pivot and size. The rect, anchoredPosition and offsets are worked
// out from the parent's rect as the engine does; a parent that is no RectTransform has an empty rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The point, in the parent's space, that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect r = ParentRect;
                Vector2 anchor = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
                return new Vector2(r.x + r.width * anchor.x, r.y + r.height * anchor.y);
            }
        }

        /// <summary>Moves the object so that the pivot keeps its place against the anchors.</summary>
        private void KeepAnchoredPosition(System.Action change)
        {
            Vector2 anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }

        /// <summary>Tells the UI components of the object when its size has changed.</summary>
        private void ChangeSize(System.Action change)
        {
            Vector2 size = rect.size;
            change();
            // Only this object's own UIBehaviour components are told, and only through
            // RectTransformDimensionsChanged. In Unity every script on the object gets
            // OnRectTransformDimensionsChange, and so do children whose rect changes with it.
            if (rect.size == size || !gameObject.activeInHierarchy) return;
            foreach (var ui in GetComponents<UnityEngine.EventSystems.UIBehaviour>())
                if (ui.isActiveAndEnabled) ui.RectTransformDimensionsChanged();
        }

        public Vector2 anchorMin { get => m_anchorMin; set => ChangeSize(() => KeepAnchoredPosition(() => m_anchorMin = value)); }
        public Vector2 anchorMax { get => m_anchorMax; set => ChangeSize(() => KeepAnchoredPosition(() => m_anchorMax = value)); }
        public Vector2 pivot { get => m_pivot; set => KeepAnchoredPosition(() => m_pivot = value); }
        public Vector2 sizeDelta { get => m_sizeDelta; set => ChangeSize(() => m_sizeDelta = value); }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                Rect r = ParentRect;
                Vector2 size = new Vector2(r.width * (m_anchorMax.x - m_anchorMin.x), r.height * (m_anchorMax.y - m_anchorMin.y)) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Rect r = ParentRect;
            float parentSize = i == 0 ? r.width : r.height;
            Vector2 delta = m_sizeDelta;
            delta[i] = size - parentSize * (m_anchorMax[i] - m_anchorMin[i]);
            sizeDelta = delta;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in local space.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one with fewer than four elements, throws here. Unity instead logs
            // an error and leaves the array as it was.
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal void CopyLayoutFrom(RectTransform other)
        {
            m_anchorMin = other.m_anchorMin; m_anchorMax = other.m_anchorMax;
            m_sizeDelta = other.m_sizeDelta; m_pivot = other.m_pivot;
        }
    }
}
