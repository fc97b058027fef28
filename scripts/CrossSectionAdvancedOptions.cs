/*
 * Applies numeric and preset transforms to the cross-section plane from a menu of dropdowns, input
 * fields and toggles. Each action first moves or turns the plane's transform, then calls
 * SavePreviousState, syncs the gizmo and calls SaveCurrentState, in that order. A toggle chooses
 * whether world axes or the plane's own axes are used.
 */
using UnityEngine;
using Script.Tools.InfobulleNova;
using UnityEngine.UI;
using TMPro;

public class CrossSectionAdvancedOptions : MonoBehaviour
{
    [SerializeField] private AdvancedTransformController m_advancedTransformController;
    [SerializeField] private CrossSectionController m_crossSectionController;
    [SerializeField] private VrDropDown m_autoAlignAxisDropdown;
    [SerializeField] private Toggle m_toggleLocalReferenceModel;
    [SerializeField] private Toggle m_toggleLocalReferencePlane;
    [SerializeField] private Toggle m_toggleGlobalLocalButton;
    [SerializeField] private TMP_InputField m_crossSectionTranslationValue;
    [SerializeField] private TMP_InputField m_crossSectionRotationValue;
    [SerializeField] private VrDropDown m_crossSectionTranslationUnit;
    [SerializeField] private VrDropDown m_crossSectionTranslationAxis;
    [SerializeField] private VrDropDown m_crossSectionRotationAxis;

    /// <summary>
    /// Resolved on every access, so these follow whatever object the controller currently returns.
    /// </summary>
    private CrossSectionObjectController ChapeauCrossSectionObjectController => m_crossSectionController.GetCrossSectionObjectController();
    private Transform ChapeauCrossSectionTransform => ChapeauCrossSectionObjectController.transform;
    /// <summary>
    /// Toggle off means world axes, on means the plane's own axes.
    /// </summary>
    private bool IsGlobal => !m_toggleGlobalLocalButton.isOn;



    private void OnEnable()
    {
        // Both local-reference toggles are cleared on opening and on closing, so the menu never
        // shows them set when it appears.
        m_toggleLocalReferencePlane.isOn = false;
        m_toggleLocalReferenceModel.isOn = false;
    }

    private void OnDisable()
    {
        m_toggleLocalReferencePlane.isOn = false;
        m_toggleLocalReferenceModel.isOn = false;
    }


    public void ApplyCrossSectionAutoAlign()
    {
        Transform chapeauTransform = m_crossSectionController.GetChapeauTransform();

        // Index 2 aligns the plane's forward (its normal) with the model's right axis, 1 with its
        // forward, any other value with its up.
        int index = m_autoAlignAxisDropdown.value;
        Vector3 alignTo;
        if (index == 2) alignTo = chapeauTransform.right;
        else if (index == 1) alignTo = chapeauTransform.forward;
        else alignTo = chapeauTransform.up;

        Transform crossSectionTransform = ChapeauCrossSectionObjectController.transform;
        crossSectionTransform.forward = alignTo;
        m_crossSectionController.SavePreviousState();
        ChapeauCrossSectionObjectController.SetGizmoTransform(crossSectionTransform.position, crossSectionTransform.rotation);
        m_crossSectionController.SaveCurrentState();
        // Runs after SaveCurrentState, so any change it makes is not part of that recorded state.
        ChapeauCrossSectionObjectController.LookTowardsPlayerByLocalAxis();
    }

    public void OnClickCrossSectionTranslationApply_Button()
    {
        float translation = m_advancedTransformController.GetInputValue(m_crossSectionTranslationValue.text);
        // A zero amount leaves the plane and the saved state untouched.
        if (translation == 0) return;
        int axis = m_crossSectionTranslationAxis.value;

        float advancedUnitCoeff = GetAdvancedTranslationUnitCoef();
        // For example 5 with unit index 2 becomes 0.05, and with index 1 becomes 5000.
        translation *= advancedUnitCoeff;

        // Axis 0 is X, 1 is Z (forward) and 2 is Y (up); any other value moves nothing but still
        // saves state.
        if (axis == 0)
        {
            if (IsGlobal) ChapeauCrossSectionTransform.position += Vector3.right * translation;
            else ChapeauCrossSectionTransform.position += ChapeauCrossSectionTransform.right.normalized * translation;
        }
        else if (axis == 1)
        {
            if (IsGlobal) ChapeauCrossSectionTransform.position += Vector3.forward * translation;
            else ChapeauCrossSectionTransform.position += ChapeauCrossSectionTransform.forward.normalized * translation;
        }
        else if (axis == 2)
        {
            if (IsGlobal) ChapeauCrossSectionTransform.position += Vector3.up * translation;
            else ChapeauCrossSectionTransform.position += ChapeauCrossSectionTransform.up.normalized * translation;
        }

        m_crossSectionController.SavePreviousState();
        ChapeauCrossSectionObjectController.SetGizmoTransform(ChapeauCrossSectionTransform.position);
        m_crossSectionController.SaveCurrentState();
    }

    public void OnClickCrossSectionRotationApply_Button()
    {
        float rotation = m_advancedTransformController.GetInputValue(m_crossSectionRotationValue.text);
        if (rotation == 0) return;
        int axis = m_crossSectionRotationAxis.value;

        // Rotating around the plane's own position turns it in place without moving it.
        Vector3 rotationPoint = ChapeauCrossSectionTransform.position;

        // Every index other than 0 and 1 falls to the up axis here, and the local axis is read
        // before rotating.
        Vector3 axisVec = axis switch
        {
            0 => IsGlobal ? Vector3.right : ChapeauCrossSectionTransform.transform.right,
            1 => IsGlobal ? Vector3.forward : ChapeauCrossSectionTransform.transform.forward,
            _ => IsGlobal ? Vector3.up : ChapeauCrossSectionTransform.transform.up
        };

        // The angle is taken in degrees.
        ChapeauCrossSectionTransform.RotateAround(rotationPoint, axisVec, rotation);

        m_crossSectionController.SavePreviousState();
        ChapeauCrossSectionObjectController.SetGizmoTransform(ChapeauCrossSectionTransform.rotation);
        m_crossSectionController.SaveCurrentState();
    }

    private float GetAdvancedTranslationUnitCoef()
    {
        // Index 0 and unknown values give 1; index 1 gives 1000, 2 gives 0.01 and 3 gives 0.001.
        return m_crossSectionTranslationUnit.value switch
        {
            1 => 1000f,
            2 => .01f,
            3 => .001f,
            _ => 1
        };
    }
}
