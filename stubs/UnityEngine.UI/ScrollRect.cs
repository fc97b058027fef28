// Stand-in for UnityEngine.UI.ScrollRect (the Unity UI package is not here): a content rect scrolled
// in a viewport. The normalized positions are kept and raise onValueChanged; nothing is dragged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private readonly ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        /// <summary>
        /// Unity works out the normalized position from where the content sits in the viewport.
        /// Here it is only a stored value, starting at (0, 1), and the content never moves.
        /// </summary>
        private Vector2 m_normalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged => m_OnValueChanged;

        public Vector2 normalizedPosition
        {
            get => m_normalizedPosition;
            set
            {
                if (m_normalizedPosition == value) return;
                m_normalizedPosition = value;
                // Unity raises onValueChanged from LateUpdate after the content has moved. This
                // stub raises it at once inside the setter.
                m_OnValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition { get => m_normalizedPosition.x; set => normalizedPosition = new Vector2(value, m_normalizedPosition.y); }
        public float verticalNormalizedPosition { get => m_normalizedPosition.y; set => normalizedPosition = new Vector2(m_normalizedPosition.x, value); }
    }
}
