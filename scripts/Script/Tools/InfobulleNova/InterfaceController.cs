/*
 * Relays clicks from the bubble's menu buttons to UnityEvents that other components subscribe to,
 * and gives access to the buttons and to the advanced options, advanced transform and
 * cross-section panels set in the inspector. Each public click method raises one event, except
 * close, which chains two, and back to menu, which also re-enables the transparency button. The
 * global-or-local flag is read from whichever advanced panel is active in the hierarchy. On Start
 * the color picker component is read from the palette prefab.
 */
using Script.IHM;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace Script.Tools.InfobulleNova
{
    public class InterfaceController : MonoBehaviour
    {
        [SerializeField] private Button m_globalLocalButton;
        private Button m_colorButton;
        [SerializeField] private Button m_transparencyButton;
        private CustomButtonBoolean m_customButtonBoolean;
        
        [SerializeField]
        private AdvancedOptionsController m_advancedOptionsController;
        
        [SerializeField]
        private AdvancedTransformController m_advancedTransformController;
        
        [SerializeField]
        private CrossSectionAdvancedOptions m_crossSectionAdvancedOptions;
        
        /// <summary>
        /// These getters hand out the inspector-assigned panels so other components reach them
        /// through this controller; they return null if a panel was left unassigned.
        /// </summary>
        public AdvancedOptionsController GetAdvancedOptionsController => m_advancedOptionsController;
        public AdvancedTransformController GetAdvancedTransformController => m_advancedTransformController;
        
        public CrossSectionAdvancedOptions GetCrossSectionAdvancedOptions => m_crossSectionAdvancedOptions;
        
        public UnityEvent OnCrossSectionTranslationClicked;

        public void OnCrossSectionTranslationClick()
        {
            // Each click method just raises its event; listeners are assigned in the inspector and
            // may be absent, hence the null check.
            OnCrossSectionTranslationClicked?.Invoke();
        }

        public UnityEvent OnCrossSectionRotationClicked;

        public void OnCrossSectionRotationClick()
        {
            OnCrossSectionRotationClicked?.Invoke();
        }
        
        public UnityEvent OnCrossSectionFreeClicked;

        public void OnCrossSectionFreeClick()
        {
            OnCrossSectionFreeClicked?.Invoke();
        }
        
        public UnityEvent OnTranslationClicked;

        public void OnTranslationClick()
        {
            OnTranslationClicked?.Invoke();
        }

        public UnityEvent OnRotationClicked;

        public void OnRotationClick()
        {
            OnRotationClicked?.Invoke();
        }

        public UnityEvent OnRescaleClicked;

        public void OnRescaleClick()
        {
            OnRescaleClicked?.Invoke();
        }
        
        /// <summary>
        /// FormerlySerializedAs keeps listeners that were saved under the old lowercase field name
        /// attached to this event.
        /// </summary>
        [FormerlySerializedAs("onAdvancedOptionsClicked")] public UnityEvent OnAdvancedOptionsClicked;

        /// <summary>
        /// Raises OnFreeClicked, which is declared further down; member order does not matter in
        /// C#.
        /// </summary>
        public void OnFreeClick()
        {
            OnFreeClicked?.Invoke();
        }
        
        public void OnAdvancedOptionsClick()
        {
            OnAdvancedOptionsClicked?.Invoke();
        }

        public UnityEvent OnBackToMenuClicked;

        public void OnBackToMenuClick()
        {
            // Listeners run first, so if one of them disables the transparency button, the next
            // line turns it back on.
            OnBackToMenuClicked?.Invoke();
            // Back to menu also turns the transparency button back on.
            m_transparencyButton.enabled = true;
        }
        
        public void OnCloseClick()
        {
            // Closing raises the advanced options event and then the back-to-menu event, in that
            // order, so both listeners see the close.
            OnAdvancedOptionsClick();
            OnBackToMenuClick();
        }
        
        public UnityEvent OnFreeClicked;
        
        public UnityEvent OnCrossSectionClicked;
        
        public void OnCrossSectionClick()
        {
            OnCrossSectionClicked?.Invoke();
        }
        
        public UnityEvent OnAdvancedTransformClicked;

        public void OnAdvancedTransformClick()
        {
            OnAdvancedTransformClicked?.Invoke();
        }

        /// <summary>
        /// The setter lets another component replace the global/local button at runtime.
        /// </summary>
        public Button GlobalLocalButton
        {
            get => m_globalLocalButton;
            set => m_globalLocalButton = value;
        }

        public Button TransparencyButton => m_transparencyButton;

        ChangeImageButton m_changeImageDisplayOrHiddenButton;
        private global::Nova.UIBlock2D m_freeManipulationButton;
        private ColorToApply m_colorToApply;
        private Renderer m_rendererObjectToColor;
        
        public Button ColorButton => m_colorButton;

        private FlexibleColorPicker m_fcp;
        [FormerlySerializedAs("ColorPalettePrefab")] [SerializeField]
        private GameObject m_colorPalettePrefab;

        /// <summary>
        /// Both controllers must be assigned, because the transform panel is checked on every read.
        /// activeInHierarchy is false if the panel or any of its parents is inactive, so a hidden
        /// transform panel falls back to the options panel's flag.
        /// </summary>
        public virtual bool IsGlobalOrLocal
        {
            get
            {
                // Reads the flag from the advanced transform panel when it is active, otherwise
                // from the advanced options panel.
                if (m_advancedTransformController.gameObject.activeInHierarchy)
                {
                    return m_advancedTransformController.IsGlobalOrLocal;
                }
                else
                {
                    return m_advancedOptionsController.IsGlobalOrLocal;
                }
            }
        }
        // Start is called before the first frame update
        private void Start()
        {
            // The picker is read only when a palette prefab is set, otherwise it stays null.
            if (m_colorPalettePrefab)
            {
                // GetComponent reads the picker from the object the prefab field references;
                // nothing is instantiated here.
                m_fcp = m_colorPalettePrefab.GetComponent<FlexibleColorPicker>();
            }
        }
    }
}
