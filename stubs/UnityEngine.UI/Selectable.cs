// Stand-in for UnityEngine.UI.Selectable (the Unity UI package is not here): the base of the
// controls. It follows the pointer (normal, highlighted, pressed, selected, disabled) and tints its
// target graphic with the colors of the state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private bool m_pointerInside, m_pointerDown, m_hasSelection;

        public ColorBlock colors { get => m_Colors; set { m_Colors = value; Evaluate(true); } }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; Evaluate(true); } }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                Evaluate(true);
            }
        }

        public virtual bool IsInteractable()
        {
            // Unity stops climbing at a CanvasGroup whose ignoreParentGroups is set. This loop
            // does not check that flag, so it reads every group up to the root.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return m_Interactable;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_pointerDown) return SelectionState.Pressed;
                if (m_hasSelection) return SelectionState.Selected;
                return m_pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        private void Evaluate(bool instant)
        {
            if (isActiveAndEnabled) DoStateTransition(currentSelectionState, instant);
        }

        /// <summary>Tints the target graphic with the state's color.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_TargetGraphic == null) return;
            Color tint;
            switch (state)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                default: tint = m_Colors.normalColor; break;
            }
            // Unity's color tint cross-fades the graphic's CanvasRenderer color over fadeDuration,
            // or at once when instant is set, and leaves Graphic.color alone. This stub ignores
            // instant and writes Graphic.color directly.
            m_TargetGraphic.color = tint * m_Colors.colorMultiplier;
        }

        protected virtual void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected virtual void Start() { }
        protected virtual void OnEnable() => Evaluate(true);

        protected virtual void OnDisable()
        {
            m_pointerInside = m_pointerDown = m_hasSelection = false;
            Evaluate(true);
        }

        protected virtual void OnDestroy() { }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity's Selectable also skips selecting when navigation.mode is None. This stub
            // selects whenever the control is interactable.
            if (IsInteractable()) Select();
            m_pointerDown = true;
            Evaluate(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_pointerDown = false;
            Evaluate(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_pointerInside = true; Evaluate(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_pointerInside = false; Evaluate(false); }
        public virtual void OnSelect(BaseEventData eventData) { m_hasSelection = true; Evaluate(false); }
        public virtual void OnDeselect(BaseEventData eventData) { m_hasSelection = false; Evaluate(false); }
    }
}
