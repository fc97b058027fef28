/*
 * Provides the advanced transform panel, whose numeric fields show the controlled object's
 * position and rotation every frame. Its buttons translate, rotate or scale the object by typed
 * amounts, along world or local axes chosen by a toggle. Two lock flags stop the per-frame refresh
 * so that fields being edited aren't overwritten: LockControls/UnLockControls for position and
 * LockRotation/UnlockRotation for rotation. The translate, rotate, scale and rotation-apply
 * handlers change a transform and record the change with SaveCurrentState. Typed values are read
 * through GetInputValue, so commas and non-numeric text are accepted.
 */
using System.Globalization;
using Script.General.Managers;
using Script.Interaction.UI;
using Nova;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools.InfobulleNova
{
    public class AdvancedTransformController : AdvancedControllers
    {
        #region Fields

        [SerializeField]
        private UIBlock2D m_parametersBody;
        [SerializeField]
        private Toggle m_toggleGlobalLocalButton;
        [SerializeField]
        private Toggle m_toggleDisplayLocalReferenceFrame;
        [SerializeField]
        private TMP_InputField m_advancedTranslationValue;
        [SerializeField]
        private VrDropDown m_advancedTranslationUnit;
        [SerializeField] private TMP_InputField m_advancedRotationValue; 
        [SerializeField] private TMP_InputField m_advancedScaleValue;
        [SerializeField]
        private VrDropDown m_advancedTranslationAxis;
        [SerializeField]
        private VrDropDown m_advancedRotationAxis;

        [SerializeField]
        protected TMP_InputField m_advancedXPosInputField;
        [SerializeField]
        protected TMP_InputField m_advancedYPosInputField;
        [SerializeField]
        protected TMP_InputField m_advancedZPosInputField;

        [SerializeField]
        protected VRButton m_advancedScaleBtn;

        [SerializeField]
        protected TMP_InputField m_advancedXRotInputField;
        [SerializeField]
        protected TMP_InputField m_advancedYRotInputField;
        [SerializeField]
        protected TMP_InputField m_advancedZRotInputField;

        [SerializeField]
        private Button m_saveRotButton;
        [SerializeField]
        private Button m_undoRotButton;

        /// <summary>
        /// Set by LockControls and cleared by UnLockControls. While set, the position fields show
        /// only the target tooltip's position, or keep their text if that target is inactive.
        /// </summary>
        private bool m_isPositionInputFieldsUpdateLocked = false;
        /// <summary>
        /// While set, Update leaves the rotation fields as typed. LockRotation sets it;
        /// UnlockRotation, ApplyRotationToObject and ResetRotation clear it.
        /// </summary>
        private bool m_isRotationInputFieldsUpdateLocked = false;

        /// <summary>
        /// Last rotation written to the fields, in converted axis order; ResetRotation restores the
        /// fields from it.
        /// </summary>
        private Vector3 m_currentRotText;

        #endregion

        #region Properties

        public Toggle ToggleGlobalLocalButton => m_toggleGlobalLocalButton;

        /// <summary>
        /// Toggle off gives true and world axes; toggle on uses the chapeau's own axes.
        /// </summary>
        public bool IsGlobalOrLocal => !m_toggleGlobalLocalButton.isOn;

        public GameObject Body => m_parametersBody.gameObject;

        #endregion

        public override void UnLockControls()
        {
            m_isPositionInputFieldsUpdateLocked = false;
            base.UnLockControls();
        }

        private void InitializeDisplayReferenceFrameToggle()
        {
            m_toggleDisplayLocalReferenceFrame.isOn = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                // Scaling is blocked for an already segmented item, and
                // OnClickAdvancedScaleApply_Button checks the same condition.
                m_advancedScaleBtn.interactable = !segmentationTooltip3D.SegmentationItem.IsSegmented;
            }

            // The local reference frame display is turned on at each enable and off in OnDisable.
            InitializeDisplayReferenceFrameToggle();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_toggleDisplayLocalReferenceFrame.isOn = false;
        }

        #region Update

        private void Update()
        {
            UpdatePositionInputFields();
            UpdateRotationInputFields();

            // Fields are refreshed even when the display toggle is off; only the reference frame
            // drawing is skipped.
            if (!m_toggleDisplayLocalReferenceFrame.isOn)
            {
                return;
            }

            m_chapeauController.DisplayLocalReferenceFrame(IsGlobalOrLocal);
        }

        private void UpdatePositionInputFields()
        {
            CultureInfo culture = CultureInfo.InvariantCulture; //to use the '.' instead of the ','

            if (m_isPositionInputFieldsUpdateLocked)
            {
                // While locked, the fields follow the target tooltip if it is active; otherwise
                // they keep their current text.
                if (m_targetInfobulleGO != null && m_targetInfobulleGO.activeSelf)
                {
                    Vector3 targetPosition = m_targetInfobulleBehaviour.GetCurrentPosition();
                    targetPosition = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(targetPosition);

                    m_advancedXPosInputField.text = targetPosition.x.ToString("0.00", culture);
                    m_advancedYPosInputField.text = targetPosition.y.ToString("0.00", culture);
                    m_advancedZPosInputField.text = targetPosition.z.ToString("0.00", culture);
                }

                return;
            }


            var position = m_chapeauTransform.position;

            // A segmentation tooltip shows its item's position rather than the chapeau's.
            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                position = segmentationTooltip3D.SegmentationItem.transform.position;
            }
            
            position = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(position);

            m_advancedXPosInputField.text = position.x.ToString("0.00", culture);
            m_advancedYPosInputField.text = position.y.ToString("0.00", culture);
            m_advancedZPosInputField.text = position.z.ToString("0.00", culture);
        }

        #endregion

        #region Apply position to object

        public override void ApplyPositionToObject()
        {
            // Empty fields become 0 here, and GetInputValue also turns text that isn't a number
            // into 0 instead of throwing.
            if (string.IsNullOrEmpty(m_advancedXPosInputField.text))
            {
                m_advancedXPosInputField.text = "0";
            }

            if (string.IsNullOrEmpty(m_advancedYPosInputField.text))
            {
                m_advancedYPosInputField.text = "0";
            }

            if (string.IsNullOrEmpty(m_advancedZPosInputField.text))
            {
                m_advancedZPosInputField.text = "0";
            }

            m_currentPosText = new Vector3(
                GetInputValue(m_advancedXPosInputField.text),
                GetInputValue(m_advancedYPosInputField.text),
                GetInputValue(m_advancedZPosInputField.text));

            // m_currentPosText must be set before the base call, which applies it.
            base.ApplyPositionToObject();
        }

        
        public override void LockControls()
        {
            m_isPositionInputFieldsUpdateLocked = true;
            base.LockControls();
        }

        #endregion

        #region Translation/Rotation

        /// <summary>
        /// Commas are turned into dots and the text is parsed with the invariant culture, so "1,5"
        /// and "1.5" both give 1.5 under any culture. If the parse fails, it returns 0, which makes
        /// the apply buttons do nothing.
        /// </summary>
        public float GetInputValue(string inputToCheck)
        {
            inputToCheck = inputToCheck.Replace(",", ".");
            float.TryParse(inputToCheck, NumberStyles.Float, CultureInfo.InvariantCulture, out float toReturn);
            return toReturn;
        }

        public void OnClickAdvancedTranslationApply_Button()
        {
            float toAdd = GetInputValue(m_advancedTranslationValue.text);
            // A zero or unparsable amount is rejected before any transform change, gizmo update or
            // state save.
            if (toAdd == 0)
            {
                return;
            }

            int axisValue = m_advancedTranslationAxis.value;
            // The amount is multiplied by the unit factor: 5 with the cm entry (index 2) gives 5 ×
            // 0.01 = 0.05.
            float value = toAdd * GetAdvancedTranslationUnitCoef();
            // Index 0 moves along X, 1 along Z (forward) and 2 along Y (up). World axes are used
            // when IsGlobalOrLocal is true, and the chapeau's normalized local axes otherwise. Any
            // other index moves nothing, but the gizmo update and state save below still run.
            if (axisValue == 0)
            {
                if (IsGlobalOrLocal)
                {
                    m_chapeauTransform.position += Vector3.right * value;
                }
                else
                {
                    m_chapeauTransform.position += m_chapeauTransform.right.normalized * value;
                }
            }
            else if (axisValue == 1)
            {
                if (IsGlobalOrLocal)
                {
                    m_chapeauTransform.position += Vector3.forward * value;
                }
                else
                {
                    m_chapeauTransform.position += m_chapeauTransform.forward.normalized * value;
                }
            }
            else if (axisValue == 2)
            {
                if (IsGlobalOrLocal)
                {
                    m_chapeauTransform.position += Vector3.up * value;
                }
                else
                {
                    m_chapeauTransform.position += m_chapeauTransform.up.normalized * value;
                }
            }

            // The gizmo is moved to the new position before the cloud update and the save.
            m_chapeauController.SetGizmoTransform(m_chapeauTransform.position);

            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                segmentationTooltip3D.UpdateCloudTransform();
            }

            m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Translation);
        }

        public void OnClickAdvancedRotationApply_Button()
        {
            float toAdd = GetInputValue(m_advancedRotationValue.text);
            if (toAdd == 0)
            {
                return;
            }

            int axisValue = m_advancedRotationAxis.value;
            Vector3 axis;
            // Indices follow the translation dropdown: 0 is X, 1 is Z, and any other value is Y.
            if (axisValue == 0)
            {
                axis = IsGlobalOrLocal ? Vector3.right : m_chapeauTransform.right;
            }
            else if (axisValue == 1)
            {
                axis = IsGlobalOrLocal ? Vector3.forward : m_chapeauTransform.forward;
            }
            else
            {
                axis = IsGlobalOrLocal ? Vector3.up : m_chapeauTransform.up;
            }

            // Rotating around its own position turns the chapeau in place by toAdd degrees; a
            // negative amount turns it the other way.
            m_chapeauTransform.RotateAround(m_chapeauTransform.position, axis, toAdd);

            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                segmentationTooltip3D.UpdateCloudTransform();
            }

            m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Rotation);
        }

        public void OnClickAdvancedScaleApply_Button()
        {
            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D && segmentationTooltip3D.SegmentationItem.IsSegmented)
            {
                return;
            }

            float toAdd = GetInputValue(m_advancedScaleValue.text);
            // Scale is multiplicative, so only positive factors are accepted: 2 doubles and 0.5
            // halves, while 0 or a negative value would collapse or mirror the object.
            if (toAdd <= 0)
            {
                return;
            }

            // An AdvancedObjectController scales its ObjectToScale; any other controller scales
            // the chapeau itself.
            if (m_chapeauController is AdvancedObjectController advancedObjectController)
            {
                advancedObjectController.ObjectToScale.localScale *= toAdd;
            }
            else
            {
                m_chapeauTransform.localScale *= toAdd;
            }

            m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Scaling);
        }

        private float GetAdvancedTranslationUnitCoef()
        {
            float toReturn;
            // Index 1 is km (1000), 2 is cm (0.01) and 3 is mm (0.001); index 0 and any other
            // value give a factor of 1.
            switch (m_advancedTranslationUnit.value)
            {
                case 1: //km
                    toReturn = 1000f;
                    break;
                case 2: //cm
                    toReturn = 0.01f;
                    break;
                case 3: //mm
                    toReturn = 0.001f;
                    break;
                default:
                    toReturn = 1f;
                    break;
            }

            return toReturn;
        }

        #endregion

        /// <summary>
        /// Only forwards to the chapeau controller; Update separately draws the frame while
        /// m_toggleDisplayLocalReferenceFrame is on.
        /// </summary>
        public void ToggleDisplayLocalReferenceFrame()
        {
            m_chapeauController.ToggleDisplayLocalReferenceFrame();
        }

        #region Rotation Specific
        private void UpdateRotationInputFields()
        {
            // Skipped while the rotation fields are being edited, so typed values survive until
            // they are applied or reset.
            if (m_isRotationInputFieldsUpdateLocked)
            {
                return;
            }

            GameObject targetObject;
            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                targetObject = segmentationTooltip3D.SegmentationItem.gameObject;
            }
            else
            {
                // A tooltip that is not a Tooltip3D yields null here, leading to the error below.
                targetObject = (m_tooltip3D as Tooltip3D)?.GetChapeau();
            }

            if (!targetObject)
            {
                Debug.LogError("[InfoBulle] target shoulnd not be null");
                return;
            }

            // Angles are normalized before the axis conversion and written at full precision, not
            // rounded to two decimals like the position fields.
            Vector3 rot = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(NormalizeRotation(targetObject.transform.eulerAngles));

            m_advancedXRotInputField.text = rot.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
            m_advancedYRotInputField.text = rot.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
            m_advancedZRotInputField.text = rot.z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            m_currentRotText = rot;
        }

        private Vector3 NormalizeRotation(Vector3 rotation)
        {
            // eulerAngles come in [0, 360), and anything above 180 is shifted down: 270 becomes
            // -90, while 180 stays 180.
            float NormalizeAngle(float angle)
            {
                if (angle > 180f)
                    angle -= 360f;
                return angle;
            }

            return new Vector3(NormalizeAngle(rotation.x), NormalizeAngle(rotation.y), NormalizeAngle(rotation.z));
        }

        /// <summary>
        /// Non-numeric or empty fields are read as 0. The same axis change is applied
        /// again to return the typed values to Unity order.
        /// </summary>
        public void ApplyRotationToObject()
        {
            m_currentRotText = new Vector3(
                GetInputValue(m_advancedXRotInputField.text),
                GetInputValue(m_advancedYRotInputField.text),
                GetInputValue(m_advancedZRotInputField.text));
            m_chapeauTransform.eulerAngles = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(m_currentRotText);
            
            // Once the rotation is set, the gizmo is aligned to it, the state is saved, the
            // tooltip information is refreshed and the cloud is updated. UnlockRotation then lets
            // the fields follow the object again.
            m_chapeauController.SetGizmoTransform(m_chapeauTransform.rotation);
            m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Rotation);
            m_tooltip3D.RefreshInformation();

            if (m_tooltip3D is SegmentationTooltip3D segmentationTooltip3D)
            {
                segmentationTooltip3D.UpdateCloudTransform();
            }

            UnlockRotation();
        }

        public void ResetRotation()
        {
            // The fields return to the last displayed rotation; nothing is applied to the object.
            m_advancedXRotInputField.text = m_currentRotText.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
            m_advancedYRotInputField.text = m_currentRotText.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
            m_advancedZRotInputField.text = m_currentRotText.z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            UnlockRotation();
        }

        public void LockRotation()
        {
            m_isRotationInputFieldsUpdateLocked = true;
            // While locked, the save button is usable and the undo button is visible;
            // UnlockRotation reverses both.
            m_saveRotButton.interactable = true;
            m_undoRotButton.gameObject.SetActive(true);
        }

        public void UnlockRotation()
        {
            m_isRotationInputFieldsUpdateLocked = false;
            m_saveRotButton.interactable = false;
            m_undoRotButton.gameObject.SetActive(false);
        }

        #endregion
    }
}
