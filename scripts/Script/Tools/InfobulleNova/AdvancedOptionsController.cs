/*
 * Drives the advanced options panel of a 3D tooltip, which has three tabs (Deplacement, Rendu,
 * Autre). Only one tab's body, indicator and highlighted header is shown at a time.
 * m_previouslyOpenTab remembers the open body so it can be hidden during the initial/build state
 * confirmation and restored afterwards. Confirmations go first to the cross-section panel, then to
 * the saved-states panel, and only otherwise to the tooltip itself. Every frame the position
 * labels are refreshed from the controlled object, and ApplyPositionToObject reads them back into
 * m_currentPosText for the base class. For segmentation tooltips, it listens to the item's
 * segmentation events to clear the toggle buttons and to allow rescaling only while the item isn't
 * segmented.
 */
using System.Globalization;
using Script.General.Managers;
using Script.IHM;
using Script.Interaction.UI;
using Script.Segmentation;
using Nova;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Script.Tools.InfobulleNova
{
    public class AdvancedOptionsController : AdvancedControllers
    {
        #region Fields

        [SerializeField]
        private UIBlock2D m_deplacementBody;
        [SerializeField]
        private UIBlock2D m_renduBody;
        [SerializeField]
        private UIBlock2D m_autreBody;

        [SerializeField]
        private UIBlock2D m_indicatorDeplacement;
        [SerializeField]
        private UIBlock2D m_indicatorRendu;
        [SerializeField]
        private UIBlock2D m_indicatorAutre;

        [SerializeField]
        private UIBlock2D m_uiBlockDeplacement;
        [SerializeField]
        private UIBlock2D m_uiBlockRendu;
        [SerializeField]
        private UIBlock2D m_uiBlockAutre;

        [SerializeField]
        private Button m_translationButton;
        [SerializeField]
        private Button m_rotationButton;
        [SerializeField]
        private Button m_rescaleButton;
        [SerializeField]
        private Button m_globalLocalButton;
        [SerializeField]
        private Button m_changeReferenceFrameButton;
        [FormerlySerializedAs("m_transparencButton")]
        [SerializeField]
        private Button m_transparencyButton;
        [SerializeField]
        private Button m_undoButton;

        [SerializeField]
        private TMP_Text m_labelXPosValue;
        [SerializeField]
        private TMP_Text m_labelYPosValue;
        [SerializeField]
        private TMP_Text m_labelZPosValue;

        [SerializeField]
        private CustomButtonBoolean m_changeReferenceFrameBoolean;

        [SerializeField]
        private ItemStatesDisplayer m_statesInterface;


        [SerializeField] private CrossSectionController m_crossSection;

        /// <summary>
        /// Body of the tab last opened. OnClickInitialState and OnClickBuildState hide it while a
        /// confirmation is pending, and the Yes/No handlers and OnEnable show it again.
        /// </summary>
        private GameObject m_previouslyOpenTab;

        /// <summary>
        /// Cached in OnEnable so that OnDisable unsubscribes from the same instance it subscribed
        /// to.
        /// </summary>
        private SegmentationItemBehaviour m_segmentationItem;


        /// <summary>
        /// Visibility in the hierarchy, not just the object's own active flag, decides which panel
        /// receives undo and state confirmations.
        /// </summary>
        private bool m_isSavedStatesOpened => m_statesInterface.gameObject.activeInHierarchy;
        private bool m_isCrossSectionOpened => m_crossSection.gameObject.activeInHierarchy;

        #endregion

        public Button TransparencyButton => m_transparencyButton;

        public Button UndoButton => m_undoButton;

        public Button ChangeReferenceFrameButton => m_changeReferenceFrameButton;

        public Button GlobalLocalButton => m_globalLocalButton;

        /// <summary>
        /// True when no CustomButtonBoolean is found or its State is on. The align-to-axis handler
        /// re-sets the gizmo transform only when this is false.
        /// </summary>
        public bool IsGlobalOrLocal => !m_changeReferenceFrameBoolean || m_changeReferenceFrameBoolean.State;

        #region Unity Functions

        void Awake()
        {
            // Awake runs before the first OnEnable, so the fallback lookup and the default tab are
            // in place before OnEnable reactivates that tab.
            if (!m_changeReferenceFrameBoolean)
            {
                m_changeReferenceFrameBoolean = m_changeReferenceFrameButton.GetComponent<CustomButtonBoolean>();
            }

            m_previouslyOpenTab = m_deplacementBody.gameObject;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Subscriptions made here are undone in OnDisable, so re-enabling the panel doesn't
            // register the handlers twice.
            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                m_segmentationItem = segmentationTooltip3D.SegmentationItem;
                if (m_segmentationItem)
                {
                    m_segmentationItem.OnStartItemSegmentation += OnSegmentationStart;
                    m_segmentationItem.OnCompleteItemSegmentation += OnSegmentationComplete;
                    // Rescale stays available only while the item is not yet segmented.
                    EnableButton(m_rescaleButton, !m_segmentationItem.IsSegmented);
                }
            }

            // Shows again a tab body that a state button may have hidden before the panel was
            // disabled.
            m_previouslyOpenTab?.SetActive(true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_segmentationItem)
            {
                m_segmentationItem.OnStartItemSegmentation -= OnSegmentationStart;
                m_segmentationItem.OnCompleteItemSegmentation -= OnSegmentationComplete;
            }
        }

        private void OnSegmentationStart(SegmentationItemBehaviour segmentationItem)
        {
            // When segmentation begins, the translation, rotation, rescale and transparency
            // toggles are switched off and gizmo mode is left, so no transform tool stays active
            // on the item being segmented.
            ResetStateButtons();
            m_chapeauController.QuitGizmoMode();
        }

        private void OnSegmentationComplete(SegmentationItemBehaviour segmentationItem)
        {
            if (m_segmentationItem)
            {
                // After segmentation, IsSegmented decides again whether rescale is allowed.
                EnableButton(m_rescaleButton, !m_segmentationItem.IsSegmented);
            }
        }

        private void EnableButton(Button button, bool enable)
        {
            // Disabling the Button component blocks clicks, and the look is changed separately. An
            // enabled button is black with no gradient; a disabled one is grey with the gradient
            // turned on. The button must carry a UIBlock2D.
            button.enabled = enable;
            Color c = enable ? Color.black : new Color(0.54f, 0.54f, 0.54f, 1);
            UIBlock2D block = button.GetComponent<UIBlock2D>();
            block.Color = c;
            block.Gradient.Enabled = !enable;
        }

        private void Update()
        {
            // Labels follow the object every frame, so they reflect gizmo moves as well as applied
            // values.
            UpdatePositionLabels();
        }

        #endregion

        #region Onglets Function

        public void OpenDeplacementBody()
        {
            // InitialStateButtonNo first clears any pending message and re-shows the previous tab.
            // The SetActive calls below then leave only the chosen body visible. The other two
            // Open methods repeat this sequence and differ only in which tab is selected.
            InitialStateButtonNo();

            m_uiBlockAutre.Gradient.Color = new Color(0f, 0f, 0f, 232f);
            m_uiBlockRendu.Gradient.Color = new Color(0f, 0f, 0f, 232f);
            // The selected tab's header gets a distinct gradient color, and the other two get
            // black.
            m_uiBlockDeplacement.Gradient.Color = new Color(2f / 255f, 14f / 255f, 24f / 255f, 232f);

            m_deplacementBody.gameObject.SetActive(true);
            m_renduBody.gameObject.SetActive(false);
            m_autreBody.gameObject.SetActive(false);

            m_indicatorDeplacement.gameObject.SetActive(true);
            m_indicatorRendu.gameObject.SetActive(false);
            m_indicatorAutre.gameObject.SetActive(false);

            // The tooltip's buttons are reinitialized after each tab switch.
            m_tooltip3D.InitializeButtons();
            // Remembered so that OnEnable and the state confirmation handlers reopen this tab.
            m_previouslyOpenTab = m_deplacementBody.gameObject;
        }

        public void OpenRenduBody()
        {
            InitialStateButtonNo();

            m_uiBlockAutre.Gradient.Color = new Color(0f, 0f, 0f, 232f);
            m_uiBlockRendu.Gradient.Color = new Color(2f / 255f, 14f / 255f, 24f / 255f, 232f);
            m_uiBlockDeplacement.Gradient.Color = new Color(0f, 0f, 0f, 232f);

            m_deplacementBody.gameObject.SetActive(false);
            m_renduBody.gameObject.SetActive(true);
            m_autreBody.gameObject.SetActive(false);

            m_indicatorDeplacement.gameObject.SetActive(false);
            m_indicatorRendu.gameObject.SetActive(true);
            m_indicatorAutre.gameObject.SetActive(false);

            m_tooltip3D.InitializeButtons();
            m_previouslyOpenTab = m_renduBody.gameObject;
        }

        public void OpenAutreBody()
        {
            InitialStateButtonNo();

            m_uiBlockAutre.Gradient.Color = new Color(2f / 255f, 14f / 255f, 24f / 255f, 232f);
            m_uiBlockRendu.Gradient.Color = new Color(0f, 0f, 0f, 232f);
            m_uiBlockDeplacement.Gradient.Color = new Color(0f, 0f, 0f, 232f);

            m_deplacementBody.gameObject.SetActive(false);
            m_renduBody.gameObject.SetActive(false);
            m_autreBody.gameObject.SetActive(true);

            m_indicatorDeplacement.gameObject.SetActive(false);
            m_indicatorRendu.gameObject.SetActive(false);
            m_indicatorAutre.gameObject.SetActive(true);

            m_tooltip3D.InitializeButtons();
            m_previouslyOpenTab = m_autreBody.gameObject;
        }

        #endregion

        #region Other Functions

        public void UndoPreviousAction()
        {
            // An open cross-section panel takes priority. Otherwise undo goes to the tooltip only
            // when it is a Tooltip3D; for other tooltip types nothing happens.
            if (m_isCrossSectionOpened)
            {
                m_crossSection.UndoPreviousAction();
            }
            else if (m_tooltip3D is Tooltip3D tooltip3D)
            {
                tooltip3D.UndoPreviousAction();
            }
        }

        #region State Management

        public void OnClickInitialState()
        {
            m_tooltip3D.OnClickInitialStateButton();
            // The open tab is hidden while the tooltip asks for confirmation;
            // InitialStateButtonYes or InitialStateButtonNo shows it again.
            m_previouslyOpenTab.SetActive(false);
        }

        public void OnClickBuildState()
        {
            m_tooltip3D.OnClickBuildStateButton();
            m_previouslyOpenTab.SetActive(false);
        }

        public void InitialStateButtonYes()
        {
            // Routed in order: first the cross-section panel, then the saved-states panel (only
            // for a Tooltip3D). Otherwise the tooltip switches to its initial state, the four
            // toggle buttons are cleared and the hidden tab is reopened.
            if (m_isCrossSectionOpened)
            {
                m_crossSection.InitialStateButtonYes();
            }
            else if (m_isSavedStatesOpened && m_tooltip3D is Tooltip3D)
            {
                m_statesInterface.InitialStateButtonYes();
            }
            else
            {
                m_tooltip3D.InitialStateMode();
                ResetStateButtons();
                m_previouslyOpenTab.SetActive(true);
            }
        }

        public void BuildStateButtonYes()
        {
            // Same routing as InitialStateButtonYes, except that the saved-states branch has no
            // tooltip type check.
            if (m_isCrossSectionOpened)
            {
                m_crossSection.InitialStateButtonYes();
            }
            else if (m_isSavedStatesOpened)
            {
                m_statesInterface.BuildStateButtonYes();
            }
            else
            {
                m_tooltip3D.BuildStateMode();
                ResetStateButtons();
                m_previouslyOpenTab.SetActive(true);
            }
        }

        private void ResetStateButtons()
        {
            // Each of these buttons must carry a CustomButtonBoolean. The undo and reference frame
            // buttons are left as they are.
            m_translationButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_rotationButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_rescaleButton.GetComponent<CustomButtonBoolean>().SetState(false);
            m_transparencyButton.GetComponent<CustomButtonBoolean>().SetState(false);
        }

        public void InitialStateButtonNo()
        {
            m_tooltip3D.DestroyMessage();
            // Also called at the start of each Open...Body method, so it runs on every tab switch,
            // not only when a confirmation is declined.
            m_previouslyOpenTab?.SetActive(true);
        }

        #endregion

        #region Transform

        private void UpdatePositionLabels()
        {
            // The chapeau's position is used unless the target tooltip is active, in which case
            // its current position is shown instead.
            Vector3 position = m_chapeauTransform.position;

            if (m_targetInfobulleGO != null && m_targetInfobulleGO.activeSelf)
            {
                position = m_targetInfobulleBehaviour.GetCurrentPosition();
            }

            //this go throught GlobalManager because ConfigManager is local to project
            position = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(position);

            CultureInfo culture = CultureInfo.InvariantCulture; //to use the '.' instead of the ','
            // Two decimals: a coordinate of 3.14159 is shown as 3.14, and ApplyPositionToObject
            // reads back only that rounded value.
            m_labelXPosValue.text = position.x.ToString("0.00", culture); 
            m_labelYPosValue.text = position.y.ToString("0.00", culture);
            m_labelZPosValue.text = position.z.ToString("0.00", culture);
        }

        #endregion

        public override void ApplyPositionToObject()
        {
            // Empty labels count as 0. UpdatePositionLabels writes the labels with the invariant
            // culture, so parsing with the same culture reads them back. float.Parse throws on
            // text that isn't a number.
            if (string.IsNullOrEmpty(m_labelXPosValue.text))
            {
                m_labelXPosValue.text = "0";
            }

            if (string.IsNullOrEmpty(m_labelYPosValue.text))
            {
                m_labelYPosValue.text = "0";
            }

            if (string.IsNullOrEmpty(m_labelZPosValue.text))
            {
                m_labelZPosValue.text = "0";
            }

            // The base class applies m_currentPosText, so it must be set before the base call.
            m_currentPosText = new Vector3(
                float.Parse(m_labelXPosValue.text, CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(m_labelYPosValue.text, CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(m_labelZPosValue.text, CultureInfo.InvariantCulture.NumberFormat));

            base.ApplyPositionToObject();
        }

        #region Align to Axis

        public void OnClickAdvancedTransformAlignAxisApply_Button()
        {
            int dropdownIndexValue = m_advancedTransformAlignAxis.value;

            Vector3 axisDirection;
            // Dropdown indices 0 to 4 map to up, down, left, right and forward; any other index,
            // such as 5, falls through to back.
            if (dropdownIndexValue == 0)
            {
                axisDirection = Vector3.up;
            }
            else if (dropdownIndexValue == 1)
            {
                axisDirection = Vector3.down;
            }
            else if (dropdownIndexValue == 2)
            {
                axisDirection = Vector3.left;
            }
            else if (dropdownIndexValue == 3)
            {
                axisDirection = Vector3.right;
            }
            else if (dropdownIndexValue == 4)
            {
                axisDirection = Vector3.forward;
            }
            else
            {
                axisDirection = Vector3.back;
            }

            // Setting forward turns the chapeau so its local Z axis points along the chosen
            // direction. For example, index 2 gives forward = (-1, 0, 0). The new rotation is then
            // saved as a Rotation step.
            m_chapeauTransform.forward = axisDirection;
            m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Rotation);
            // The gizmo transform is re-set only when IsGlobalOrLocal is false.
            if (!IsGlobalOrLocal)
            {
                m_chapeauController.SetGizmoTransform();
            }

            // Segmentation tooltips also update their cloud transform after the rotation.
            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                segmentationTooltip3D.UpdateCloudTransform();
            }
        }

        #endregion

        #endregion
    }
}
