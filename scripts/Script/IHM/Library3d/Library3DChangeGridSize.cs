using UnityEngine;

namespace Script.IHM.Library3d {
    /// <summary>
    /// Keeps the box collider of each item of the library grid the size of its rectangle, so the
    /// hand rays hit the items the grid shows now.
    /// </summary>
    public class Library3DChangeGridSize : MonoBehaviour {
        [SerializeField] private RectTransform m_gridContent;
        [SerializeField] private float m_depth = 0.01f;

        public void UpdateColliders() {
            RectTransform content = m_gridContent ? m_gridContent : transform as RectTransform;
            if (!content) return;
            foreach (Transform child in content) {
                if (child is not RectTransform item) continue;
                BoxCollider box = item.GetComponent<BoxCollider>() ?? item.gameObject.AddComponent<BoxCollider>();
                Rect rect = item.rect;
                box.center = new Vector3(rect.center.x, rect.center.y, 0f);
                box.size = new Vector3(rect.width, rect.height, m_depth);
            }
        }
    }
}
