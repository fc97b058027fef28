/*
 * Makes a Button act as an on/off toggle: by default each click flips m_state, then the look is
 * refreshed and OnChangedState is raised with the new value. The look goes to a Nova UIBlock2D
 * when one is found, otherwise to the button's target graphic, by swapping between two sprites
 * and/or two colors. SetState and OnDisable change the state without raising OnChangedState, which
 * lets a group such as CustomButtonGroup drive several toggles directly.
 */
using Nova;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Script.IHM
{
    [RequireComponent(typeof(Button))]
    public class CustomButtonBoolean : MonoBehaviour
    {
        [SerializeField] private Button m_button;
        /// <summary>
        /// When true, Awake does not hook ChangeState to clicks, and the state changes only through
        /// SetState or an explicit ChangeState call.
        /// </summary>
        [SerializeField] private bool m_dontChangeStateAutomatically;

        public UnityAction<bool> OnChangedState;

        [SerializeField] private UIBlock2D m_novaUiBlock;

        [SerializeField] private bool m_state;

        public bool State => m_state;

        [SerializeField] private bool m_keepStateWhenDisabling;

        [SerializeField] private bool m_changeImageWhenChangeState;
        [SerializeField] private Sprite m_falseSprite;
        [SerializeField] private Sprite m_trueSprite;

        [SerializeField] private bool m_changeColorWhenChangeState;
        /// <summary>
        /// When true, colors come from the Button's own ColorBlock (selected for on, disabled for
        /// off) instead of the two override colors below.
        /// </summary>
        [SerializeField] private bool m_useButtonColorsParameters = true;
        [SerializeField] private Color m_overrideSelectedColor = Color.green;
        [SerializeField] private Color m_overrideUnselectedColor = Color.white;

        public Button ReferencedButton => m_button;

        private void Awake()
        {
            if (!m_button)
            {
                m_button = GetComponent<Button>();
            }

            if (!m_dontChangeStateAutomatically)
            {
                m_button.onClick.AddListener(ChangeState);
            }
        }

        // In Start in order for awake of the gameObject to be execute in any case.
        private void Start()
        {
            if (!m_button)
            {
                m_button = GetComponent<Button>();
                if (!m_button)
                {
                    Debug.LogError("[BooleanButton] No button reference on gameObject "+gameObject.name+".");
                    return;
                }
            }

            if (!m_novaUiBlock)
            {
                m_novaUiBlock = GetComponent<UIBlock2D>();
            }

            RefreshImage();
        }

        public void RefreshImage()
        {
            if (!m_button)
            {
                Debug.LogError("[BooleanButton] No button reference on gameObject "+gameObject.name+".");
                return;
            }
            
            if (m_useButtonColorsParameters)
            {
                // Deselecting through the current EventSystem drops the selected highlight, so the
                // state color applied below is what stays visible.
                m_button.OnDeselect(new BaseEventData(EventSystem.current));
            }
            
            if (m_changeImageWhenChangeState)
            {
                ChangeImageBasedOnState();
            }

            if (m_changeColorWhenChangeState)
            {
                ChangeColorBasedOnState();
            }
        }

        private void ChangeImageBasedOnState()
        {
            // Both sprites are needed; if either is missing, the image is left unchanged.
            if (!m_trueSprite || !m_falseSprite)
            {
                return;
            }

            if (m_novaUiBlock)
            {
                m_novaUiBlock.SetImage(State ? m_trueSprite : m_falseSprite);
                return;
            }

            m_button.targetGraphic.GetComponent<Image>().sprite = State ? m_trueSprite : m_falseSprite;
            
        }

        private void ChangeColorBasedOnState()
        {
            var buttonColorBlock = m_button.colors;

            var colorToSet = State ?
                m_useButtonColorsParameters ? buttonColorBlock.selectedColor : m_overrideSelectedColor :
                m_useButtonColorsParameters ? buttonColorBlock.disabledColor : m_overrideUnselectedColor;

            if (m_novaUiBlock)
            {
                VRButton vrButton = gameObject.GetComponent<VRButton>();
                // The Nova block is recolored when there is no VRButton or when that VRButton is
                // enabled; a disabled VRButton leaves the block color alone.
                if (!vrButton)
                {
                    m_novaUiBlock.Color = colorToSet;
                }
                else if (vrButton.enabled)
                {
                    m_novaUiBlock.Color = colorToSet;   
                }
            }
            else
            {
                m_button.targetGraphic.color = colorToSet;
            }
            
            // ColorBlock is a struct, so the changed copy must be assigned back; setting
            // normalColor keeps the Button's own transitions from going back to the old color.
            buttonColorBlock.normalColor = colorToSet;
            m_button.colors = buttonColorBlock;
        }

        public void ChangeState()
        {
            m_state = !m_state;
            RefreshImage();
            // Only this path raises OnChangedState, and it fires after the visuals are refreshed.
            OnChangedState?.Invoke(m_state);
        }

        /// <summary>
        /// Sets the state and the visuals without raising OnChangedState.
        /// </summary>
        public void SetState(bool state)
        {
            m_state = state;
            RefreshImage();
        }

        public void DisableListenerChangeState()
        {
            // Undoes the click hook made in Awake; ChangeState stays callable directly.
            if (m_button != null)
            {
                m_button.onClick.RemoveListener(ChangeState);
            }
        }

        public void OnDisable()
        {
            if (!m_keepStateWhenDisabling)
            {
                SetState(false); // If the gameObject is disabled we don't need to keep the state
            }
        }
    }
}
