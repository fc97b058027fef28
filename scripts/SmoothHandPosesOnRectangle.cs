/*
 * Picks a hand pose when the object is grabbed. The anchor nearest to the hand names a blending
 * behaviour on the skeleton poser, which is set to full weight while the one chosen before is set
 * to zero. On detach, if the hand skeleton is no longer parented under the first render model, it
 * is put back there with unit scale.
 */
using UnityEngine;

using Valve.VR.InteractionSystem;
using Sirenix.Utilities;

public class SmoothHandPosesOnRectangle : MonoBehaviour
{
    /// <summary>
    /// "NULL" marks that no pose has been chosen yet, so the first switch has nothing to turn off.
    /// </summary>
    private string m_poseCurrentName = "NULL";
    [SerializeField] private Valve.VR.SteamVR_Skeleton_Poser m_poser;

    [SerializeField]
    private HandPosesForInteractionBehaviour.anchorForPoseStruct[] m_anchors;

    void Start()
    {
        // Overwrites any poser assigned in the inspector with the one on this GameObject.
        m_poser = GetComponent<Valve.VR.SteamVR_Skeleton_Poser>();
    }
    private void OnAttachedToHand(Hand hand)
    {
        HandPosesForInteractionBehaviour.anchorForPoseStruct? anchorForPoseStruct = GetBestAnchor(hand);
        // With no anchors configured the current pose is left as is.
        if (anchorForPoseStruct == null)
        {
            return;
        }
        else
        {
            var anchorStruct = (HandPosesForInteractionBehaviour.anchorForPoseStruct)anchorForPoseStruct;
            // The anchor GameObject's name must match a blending behaviour name on the poser.
            SwitchPose(anchorStruct.MainAnchor.name);
        }
    }

    private void SwitchPose(string posName)
    {
        if (!m_poseCurrentName.Equals("NULL"))
            m_poser.SetBlendingBehaviourValue(m_poseCurrentName, 0f);

        m_poser.SetBlendingBehaviourValue(posName, 1f);
        m_poseCurrentName = posName;
    }

    private void OnDetachedFromHand(Hand hand)
    {
        // Restores only when the skeleton was moved to another parent.
        if(hand.skeleton.transform.parent != hand.renderModels[0].transform)
            HandSkeletonBackToNormal(hand);
    }

    private HandPosesForInteractionBehaviour.anchorForPoseStruct? GetBestAnchor(Hand hand)
    {
        if (m_anchors.IsNullOrEmpty())
            return null;

        // Starts from the first anchor and replaces only on a strictly smaller distance, so on a
        // tie the earlier anchor wins.
        HandPosesForInteractionBehaviour.anchorForPoseStruct bestAnchor = m_anchors[0];
        float distance = Vector3.Distance(hand.transform.position, bestAnchor.MainAnchor.transform.position);
        foreach (HandPosesForInteractionBehaviour.anchorForPoseStruct anchor in m_anchors)
        {
            float newDistance = Vector3.Distance(hand.transform.position, anchor.MainAnchor.transform.position);
            
            if(newDistance < distance)
            {
                bestAnchor = anchor;
                distance = newDistance;
            }
        }
        return bestAnchor;
    }

    // Rollback Skeleton parent and size modification
    private void HandSkeletonBackToNormal(Hand hand)
    {
        Transform skeleton = hand.skeleton.transform;
        skeleton.parent = hand.renderModels[0].transform;
        skeleton.localScale = Vector3.one;
    }
}
