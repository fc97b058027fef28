/*
 * Attaches this object to a VR hand that grips it and snaps the hand skeleton onto the nearest
 * anchor's left or right transform. The skeleton goes back under the hand's first render model
 * when the grip ends or the object is detached. Hover updates drive the cycle: a grip attaches,
 * and anything else releases. When the parent can be resized, the main anchor's local scale is set
 * against the parent's starting scale to undo the resize.
 */
using System.Collections;
using UnityEngine;
using Valve.VR.InteractionSystem;
using Valve.VR;
using JetBrains.Annotations;
using System;
using Sirenix.Utilities;
using Script.UserMovement;
using Script.Avatars.SteamVrOverride;
using VS.Interaction;

[RequireComponent(typeof(Interactable))]
[RequireComponent(typeof(SteamVR_Skeleton_Poser))]
public class HandPosesForInteractionBehaviour : MonoBehaviour
{
    [HideInInspector]
    public Interactable interactable;
    SteamVR_Skeleton_Poser m_pose;

    [Serializable]
    public struct anchorForPoseStruct
    {
        /// <summary>
        /// MainAnchor is used only to pick the nearest anchor, while LeftAnchor and RightAnchor are
        /// where each hand's skeleton is parented.
        /// </summary>
        public GameObject MainAnchor;
        public GameObject LeftAnchor;
        public GameObject RightAnchor;
    };

    public anchorForPoseStruct[] m_anchors;
    [SerializeField]
    public bool m_parentHasResizing;
    [SerializeField]
    Transform m_parent;

    private Vector3 m_initialParentScaleVector;

    void Start()
    {
        interactable = GetComponent<Interactable>();
        m_pose = GetComponent<SteamVR_Skeleton_Poser>();

        if (m_parentHasResizing)
        {
            if (!m_parent)
            {
                m_parent = this.transform.parent;
            }
            // The starting parent scale is the reference that AttachSkeletonToAnchor divides by.
            m_initialParentScaleVector = m_parent.localScale;
        }
    }

    private void HandHoverUpdate(Hand hand)
    {
        // A hand already holding anything, including this object after the grab, skips the rest,
        // so the attach runs once per grip.
        if (hand.currentAttachedObject)
        {
            return;
        }

        if (!Script.InputManager.IsVRMode())
        {
            return;
        }

        GrabTypes grabType = hand.GetBestGrabbingType();

        if (grabType == GrabTypes.Grip)
        {
            anchorForPoseStruct? currentAnchor = GetBestAnchor(hand);

            if (currentAnchor.HasValue)
            {
                // ReleaseObject detaches the other hand only if it has stopped gripping.
                // Otherwise, the DetachFromOtherHand flag below takes the object from it.
                if (hand.otherHand.currentAttachedObject == this.gameObject)
                {
                    ReleaseObject(hand.otherHand);
                }

                const Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand;
                hand.AttachObject(this.gameObject, grabType, attachmentFlags);

                VSHand vsHand = hand as VSHand;

                if (vsHand != null)
                {
                    // The skeleton is moved only for a VSHand whose main render model is not a
                    // VsRenderModel, or whose hand instance sits directly under the hand's
                    // transform. Other hands attach without moving it.
                    if (!(
                            vsHand.mainRenderModel is VsRenderModel vsRenderModel &&
                            vsRenderModel.HandInstanceRef.transform.parent != vsHand.transform
                          )
                        )
                    {
                        AttachSkeletonToAnchor(hand, currentAnchor.Value);
                    }
                }
            }
        }
        else
        {
            ReleaseObject(hand);
        }
    }

    private void OnHandHoverEnd(Hand hand)
    {
        ReleaseObject(hand);
    }

    anchorForPoseStruct? GetBestAnchor(Hand hand)
    {
        if (m_anchors.Length < 1)
        {
            return null;
        }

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

    private void AttachSkeletonToAnchor(Hand hand, anchorForPoseStruct currentAnchor)
    {
        if (m_parentHasResizing)
        {
            Vector3 curLocalScale = m_parent.localScale;
            // Per-axis ratio of starting to current parent scale. For example, a parent grown from
            // 1 to 2 gives the main anchor a local scale of 0.5.
            Vector3 newLocalVector = new Vector3(m_initialParentScaleVector.x / curLocalScale.x, m_initialParentScaleVector.y / curLocalScale.y, m_initialParentScaleVector.z / curLocalScale.z);
            currentAnchor.MainAnchor.transform.localScale = newLocalVector;
        }

        Transform handTransform = hand.skeleton.transform;

        // Any source other than the right hand uses the left anchor.
        if (hand.handType == SteamVR_Input_Sources.RightHand)
        {
            handTransform.parent = currentAnchor.RightAnchor.transform;
        }
        else
        {
            handTransform.parent = currentAnchor.LeftAnchor.transform;
        }

        // Zeroing local position and rotation snaps the skeleton onto the anchor.
        handTransform.localPosition = Vector3.zero;
        handTransform.localRotation = Quaternion.identity;

    }

    private void OnDetachedFromHand(Hand hand)
    {
        if (!Script.InputManager.IsVRMode())
        {
            return;
        }

        if (hand.skeleton.transform.parent != hand.renderModels[0].transform)
        {
            HandSkeletonBackToNormal(hand);
        }
    }

    private void ReleaseObject(Hand hand)
    {
        if (!Script.InputManager.IsVRMode())
        {
            return;
        }

        // Detaches only when grip is no longer the best grab type and that hand holds this object.
        // The skeleton is restored before the detach.
        if (hand.GetBestGrabbingType() != GrabTypes.Grip && hand.ObjectIsAttached(this.gameObject))
        {
            HandSkeletonBackToNormal(hand);
            hand.DetachObject(this.gameObject);
        }
    }

    void HandSkeletonBackToNormal(Hand hand)
    {
        Transform m_handTransform = hand.skeleton.transform;
        m_handTransform.parent = hand.renderModels[0].transform;
        m_handTransform.localScale = Vector3.one;
    }

    public IEnumerator ReleaseOnDestroyCoroutine(Hand hand, [CanBeNull] Action action = null)
    {
        // The skeleton is restored at once, and the optional action runs only after the end of the
        // current frame.
        HandSkeletonBackToNormal(hand);

        yield return new WaitForEndOfFrame();

        action?.Invoke();
    }
}
