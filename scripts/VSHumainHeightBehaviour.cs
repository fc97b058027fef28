using UnityEngine;
using Script.Interaction.Tools;
using System.Collections;
using System.Collections.Generic;
using Valve.VR;
using Script.Util;
using System;
using Script.General.Managers;
using Script.General;

/// <summary>
/// Tool setting the user's head to a human height by picking the ground below the headset.
/// </summary>
public class VSHumainHeightBehaviour : MonoBehaviour, ITool
{
    [SerializeField]
    private float m_maxPickingDistance = 10.0f;
    [SerializeField]
    private bool m_allowModelPicking = true;
    private bool m_bIsGrap = false;
    private bool m_bIsGrapOld = false;
    private Valve.VR.InteractionSystem.Hand m_hoveringHand;
    private bool m_isHovered;
    private bool m_activated = false;
    private Renderer m_myRenderer;
    private PaletteUtility m_paletteUtility;


    private static float s_allowedDistanceDiffBetweenModelAndPoint = 1.0f;

    private static PickingMask s_modelPickingMask = new PickingMask(PickingMask.PickingMode.Model3D);
    private static PickingMask s_pointCloudPickingMask = new PickingMask(PickingMask.PickingMode.PointCloud);


    [SerializeField]
    private Material m_defaultMaterial;
    [SerializeField]
    private Material m_onActivationMaterial;
    [SerializeField]
    private AudioSource m_soundOnActivation;


    private void Awake() {
        m_myRenderer = GetComponent<Renderer>();
    }

    /// <summary>
    /// Called by the hand when this tool is activated
    /// </summary>
    /// <param name="hand"></param>
    public void OnActivate(VS.Interaction.VSHand hand)
    {
        // Repeated activations are ignored while the feedback coroutine is running.
        if (m_activated) { return; }
        // Height picking only happens in the white room and point cloud modes; the feedback below
        // still plays in any mode.
        if (Script.General.AppState.GetApplicationMode() == Script.General.AppState.PossibleStates.WHITE_ROOM || Script.General.AppState.GetApplicationMode() == Script.General.AppState.PossibleStates.POINT_CLOUD_MODE) {
            SetUserHeadToHumanHeightViaAutomaticPicking(m_maxPickingDistance, m_allowModelPicking, Script.VSPlayer.Instance.hmdTransform.position);
        }
        if (gameObject.activeInHierarchy &&
            m_soundOnActivation && m_onActivationMaterial && m_defaultMaterial) {
            StartCoroutine(SwitchMaterialOnActivation());
        }
    }

    public void ActivateForHandCategory()
    {
        if (Script.General.AppState.GetApplicationMode() == Script.General.AppState.PossibleStates.WHITE_ROOM || Script.General.AppState.GetApplicationMode() == Script.General.AppState.PossibleStates.POINT_CLOUD_MODE) {
            SetUserHeadToHumanHeightViaAutomaticPicking(m_maxPickingDistance, m_allowModelPicking, Script.VSPlayer.Instance.hmdTransform.position);
        }
    }

    public void OnGrip(VS.Interaction.VSHand hand) { }

    /// <summary>
    /// Coroutine to switch the material and play the sound file when the height has been picked
    /// </summary>
    /// <returns></returns>
    IEnumerator SwitchMaterialOnActivation() {
        // The renderer check is taken once so both material swaps agree.
        bool hasRenderer = m_myRenderer;
        if (!m_activated) {
            m_soundOnActivation.PlayOneShot(m_soundOnActivation.clip);
            if (hasRenderer) { m_myRenderer.material = m_onActivationMaterial; }

            m_activated = true;
            yield return new WaitForSeconds(0.25f);
        }
        if (hasRenderer) { m_myRenderer.material = m_defaultMaterial; }
        m_activated = false;
    }

    /// <summary>
    /// Return a float that hold the maximum count
    /// </summary>
    /// <param name="dictionary"></param>
    /// <returns></returns>
    private static float GetHeaviestFloatFromDictionary(Dictionary<float, int> dictionary) {
        float heighest = 0;
        // Starting below zero lets the first entry win even with a zero count, and on ties the
        // first one enumerated is kept.
        int maxVoteSeen = -1;


        foreach (KeyValuePair<float, int> item in dictionary) {
            if (item.Value > maxVoteSeen) {
                maxVoteSeen = item.Value;
                heighest = item.Key;
            }
        }
        return heighest;
    }

    /// <summary>
    /// Pick a bunch of point around the center and pick it along the down direction + pick a point at the human height(param)
    /// Then
    /// Case 1 :> All points are the same and the model isn't picked => use the majority as new human height
    /// Case 2 :> It exist a picking point close to the model position => could be the real death to wait to next update of the models position (async probleme)
    ///         |=> use it as new human height   
    ///  
    /// </summary>
    public static async void SetUserHeadToHumanHeightViaAutomaticPicking(float maxPickingDistance, bool allowModelPicking, Vector3 centerPosition)
    {
        UserManager userManager = GlobalManager.Instance.UserManager;
        Vector3 direction = Vector3.down;
        float pickedPointHeight = float.NegativeInfinity;
        int pickingSizeX = 3;
        int pickingSizeZ = 3;
        float spaceBetweenPicking = 0.100f;
        // A 3x3 grid of start points spaced 10 cm apart, centred on the headset; with integer
        // division the offsets are -1, 0 and 1.
        Vector3[] directions = new Vector3[pickingSizeX * pickingSizeZ];


        for (int i = 0; i < pickingSizeX; ++i) {
            for (int j = 0; j < pickingSizeZ; ++j) {
                // The index uses pickingSizeX as the row stride, which is correct only while both
                // grid sizes stay equal.
                directions[i * pickingSizeX + j] = new Vector3((-pickingSizeX / 2 + i) * spaceBetweenPicking + centerPosition.x, centerPosition.y, (-pickingSizeZ / 2 + j) * spaceBetweenPicking + centerPosition.z);
            }
        }
        Dictionary<float, int> listPickedWeighted = new Dictionary<float, int>();
        foreach (Vector3 start in directions) {
            //Picking F(v1, v2, v3) where v2 is on top of closest point between v1 and v3
            Vector3 pickedPointPointCloud = (await Picking.GetPickedPoint(start, direction, s_pointCloudPickingMask, maxPickingDistance)).bottom;
            if (ExtendingVector3.IsValid(pickedPointPointCloud)) {
                // Heights are grouped by exact float equality; a new height starts at 0, so counts
                // are one less than the real number of hits.
                if (listPickedWeighted.ContainsKey(pickedPointPointCloud.y)) {
                    listPickedWeighted[pickedPointPointCloud.y] += 1;
                }
                else {
                    listPickedWeighted.Add(pickedPointPointCloud.y, 0);
                }
            }
        }
        if (listPickedWeighted.Count > 0) { pickedPointHeight = GetHeaviestFloatFromDictionary(listPickedWeighted); }
        if (allowModelPicking) {
            Vector3 pickedPointModel = (await Picking.GetPickedPoint(centerPosition, direction, s_modelPickingMask, maxPickingDistance)).bottom;
            if (ExtendingVector3.IsValid(pickedPointModel)) {
                float modelHeight = pickedPointModel.y;
                // The model hit wins only when it lies more than the allowed distance closer to
                // the head than the point cloud; otherwise the point cloud height is kept.
                if (!float.IsNegativeInfinity(pickedPointHeight)) {
                    float centerHeight = centerPosition.y;
                    float distCenterAndModel = Mathf.Abs(modelHeight - centerHeight);
                    float distCenterAndPicked = Math.Abs(pickedPointHeight - centerHeight);
                    if (distCenterAndModel > distCenterAndPicked) {
                        userManager.SetUserHMDPositionToSpecificHeight(pickedPointHeight);
                    }
                    else if ( (distCenterAndModel + s_allowedDistanceDiffBetweenModelAndPoint)  < distCenterAndPicked) {
                        userManager.SetUserHMDPositionToSpecificHeight(modelHeight);
                    }
                    else {
                        userManager.SetUserHMDPositionToSpecificHeight(pickedPointHeight);
                    }
                }
                else {
                    userManager.SetUserHMDPositionToSpecificHeight(modelHeight);
                }
                // Once the model is hit, the point-cloud-only branch below is skipped.
                return;
            }
        }
        // If nothing was hit the height is left unchanged.
        if (!float.IsNegativeInfinity(pickedPointHeight)) {
            userManager.SetUserHMDPositionToSpecificHeight(pickedPointHeight);
        }
    }
}
