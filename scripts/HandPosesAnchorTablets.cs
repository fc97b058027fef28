/*
 * Adjusts the hand when a tablet tool is grabbed. Before the tool is unminiaturized, it blends a
 * side-specific mid pose on the skeleton poser. Afterwards, it moves the hand skeleton onto the
 * left or right transform of the anchor nearest the hand. The skeleton's pose is saved before that
 * move and restored on detach, and the skeleton is then reparented under the hand's first render
 * model if needed.
 */
using System;
using Sirenix.Utilities;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using static HandPosesForInteractionBehaviour;
using VS.Interaction;
using Script.Avatars.SteamVrOverride;

public class HandPosesAnchorTablets : MonoBehaviour
{
    [SerializeField]
    SteamVR_Skeleton_Poser m_poser;
    /// <summary>
    /// "NULL" marks that no pose has been blended yet, so SwitchPose has nothing to fade out.
    /// </summary>
    string m_poseCurrentName = "NULL";
    [SerializeField]
    anchorForPoseStruct[] m_anchors;
    Hand m_hand;
    bool start;
    private Quaternion m_originalRotation;
    private Vector3 m_originalPosition;
    private bool m_hasOriginalPose;
    void Start()
    {
        m_poser = GetComponent<SteamVR_Skeleton_Poser>();
    }

    private void OnAttachedToHand(Hand hand)
    {
        if (!enabled)
        {
            return;
        }

        // The flag is read from the ToolBehaviour on the object the hand now holds, and it chooses
        // between pose blending and anchor placement.
        if (!hand.currentAttachedObject.GetComponent<ToolBehaviour>().m_hasBeenUnminiaturized)
        {
            if (hand.handType == SteamVR_Input_Sources.RightHand)
            {
                SwitchPose("RightMid");
            }
            else if (hand.handType == SteamVR_Input_Sources.LeftHand)
            {
                SwitchPose("LeftMid");
            }
        }
        else
        {
            anchorForPoseStruct? currentAnchor = GetBestAnchor(hand);

            if (currentAnchor.HasValue)
            {
                Transform skeletonTransform = hand.skeleton.transform;
                Vector3 AnchorpositonOnScale = Vector3.zero;
                switch (hand.handType)
                {
                    case SteamVR_Input_Sources.RightHand:
                        // The anchor's world position is converted into the skeleton parent's
                        // space, so assigning it as localPosition puts the skeleton exactly on the
                        // anchor. Rotation is saved and set in world space.
                        AnchorpositonOnScale = skeletonTransform.parent.transform.InverseTransformPoint(currentAnchor.Value.RightAnchor.transform.position);
                        m_originalPosition = skeletonTransform.localPosition;
                        m_originalRotation = skeletonTransform.rotation;

                        skeletonTransform.rotation = currentAnchor.Value.RightAnchor.transform.rotation;
                        m_hasOriginalPose = true;
                        skeletonTransform.localPosition = AnchorpositonOnScale;
                        break;
                    case SteamVR_Input_Sources.LeftHand:
                        AnchorpositonOnScale = skeletonTransform.parent.transform.InverseTransformPoint(currentAnchor.Value.LeftAnchor.transform.position);
                        m_originalPosition = skeletonTransform.localPosition;
                        m_originalRotation = skeletonTransform.rotation;

                        skeletonTransform.rotation = currentAnchor.Value.LeftAnchor.transform.rotation;
                        m_hasOriginalPose = true;
                        skeletonTransform.localPosition = AnchorpositonOnScale;
                        break;
                }
            }

        }
    }

    void SwitchPose(string posName)
    {
        if (!enabled || !m_poser)
        {
            return;
        }

        // Fading the previous pose to 0 before raising the new one to 1 keeps a single pose
        // blended. For example, switching from RightMid to LeftMid sets RightMid to 0 and LeftMid
        // to 1.
        if (!m_poseCurrentName.Equals("NULL"))
        {
            m_poser.SetBlendingBehaviourValue(m_poseCurrentName, 0.0f);
        }
        m_poser.SetBlendingBehaviourValue(posName, 1.0f);
        m_poseCurrentName = posName;
    }

    private void OnDetachedFromHand(Hand hand)
    {
        if (!enabled)
        {
            return;
        }

        Transform skeletonTransform = hand.skeleton.transform;
        // Position is restored as local and rotation as world, matching how they were saved in
        // OnAttachedToHand.
        if (m_hasOriginalPose)
        {
            skeletonTransform.rotation = m_originalRotation;
            skeletonTransform.localPosition = m_originalPosition;
            m_hasOriginalPose = false;
        }

        // If the skeleton is still parented elsewhere, it is moved back under the first render
        // model.
        if (hand.skeleton.transform.parent != hand.renderModels[0].transform)
        {
            HandSkeletonBackToNormal(hand);
        }
    }

    anchorForPoseStruct? GetBestAnchor(Hand hand)
    {
        if (m_anchors.IsNullOrEmpty())
        {
            return null;
        }

        // Picks the anchor whose MainAnchor is closest to the hand, and a tie keeps the earlier
        // entry. For example, distances 0.3, 0.1, 0.1 select the second anchor. Returns null when
        // no anchors are set.
        anchorForPoseStruct toReturn = m_anchors[0];
        float minDistanceToMainAnchor = Vector3.Distance(hand.transform.position, toReturn.MainAnchor.transform.position);

        foreach (anchorForPoseStruct anchor in m_anchors)
        {
            float curDistance = Vector3.Distance(hand.transform.position, anchor.MainAnchor.transform.position);

            if (curDistance < minDistanceToMainAnchor)
            {
                toReturn = anchor;
                minDistanceToMainAnchor = curDistance;
            }
        }


        return toReturn;
    }
    private void HandSkeletonBackToNormal(Hand hand)
    {
        Transform m_handTransform = hand.skeleton.transform;
        m_handTransform.parent = hand.renderModels[0].transform;
        // Setting parent keeps the world scale, so local scale is reset to one afterwards.
        m_handTransform.localScale = Vector3.one;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
