/*
 * Lets a model be grabbed and moved freely in VR while keeping networked peers in sync. Activation
 * in Start adds or reuses a selection component, a throwable and a rescaler, and makes the
 * Rigidbody kinematic. A grab asks the Photon helper for control of the model, tracks the holding
 * hands in m_hands and sends a temporary transform state every half second. Releasing the last
 * hand commits the final state, unlocks the model and destroys this component, and its OnDestroy
 * undoes the setup through DisableFreeMode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script._3DModelDisplay.VsImportItem;
using Script.Serialization.Objects;
using Script.Network.Photon;
using Sirenix.Utilities;
using Script.Interaction.UI;

public class FreeModeShortcut : MonoBehaviour
{
    private VSThrowable m_throwable;
    private DefaultSelectionnable m_selectionnable;
    private RescalableWithUI m_rescalable;
    private ModelInfo m_modelInfo;
    private List<Hand> m_hands = new List<Hand>();

    /// <summary>
    /// True only when the global movement mode is Realistic and the model's import item exists and
    /// asks for gravity. It decides whether a released object falls or loses its Rigidbody.
    /// </summary>
    private bool IsGravitable => (Script.General.Managers.GlobalManager.Instance.MovementsManager.PhysicalMode == Script.UserMovement.MoveManager.PhysicalType.Realistic) &&
            m_modelInfo &&
            m_modelInfo.ImportItem != null &&
            m_modelInfo.ImportItem.UseGravity;

    private void Start()
    {
        if (!m_modelInfo)
        {
            m_modelInfo = GetComponent<ModelInfo>();
        }
        // A model info whose LowerId is not -1 leaves free mode off, so none of the components are
        // added.
        if (m_modelInfo && m_modelInfo.LowerId != -1)
            return;
        isFreeModeActivated = true;
    }

    void OnDestroy()
    {
        // m_hands is only filled in OnAttachedToHand after m_modelInfo was found, so a non-empty
        // list means the import item can be reached here and control is still held.
        if (!m_hands.IsNullOrEmpty())
        {
            PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(m_modelInfo.ImportItem.GetModel3DSerializable());
        }
        isFreeModeActivated = false;
    }

    bool isFreeModeActivated
    {
        set
        {
            if (value)
            {
                DefaultSelectionnable selectionnable = gameObject.GetComponent<DefaultSelectionnable>();
                m_selectionnable = (selectionnable == null) ? gameObject.AddComponent<DefaultSelectionnable>() : selectionnable;
                m_selectionnable.highlightOnHover = false;

                VSThrowable throwable = gameObject.GetComponent<VSThrowable>();
                m_throwable = (throwable == null) ? gameObject.AddComponent<VSThrowable>() : throwable;
                m_throwable.restoreOriginalParent = true;
                m_throwable.SetGrabType(GrabTypes.Grip);
                // Fresh HandEvent instances replace any earlier ones, so listeners registered on
                // the old events are no longer called.
                m_throwable.onPickUp = new HandEvent();
                m_throwable.onDetachFromHand = new HandEvent();

                gameObject.GetComponent<Rigidbody>().isKinematic = true;

                RescalableWithUI rescalable = gameObject.GetComponent<RescalableWithUI>();
                m_rescalable = (rescalable == null) ? gameObject.AddComponent<RescalableWithUI>() : rescalable;
            }
            else
            {
                DisableFreeMode();
            }
        }
    }

    private void HandHoverUpdate(Hand hand)
    {
        // Runs on each hover frame while gripping. It reapplies the throwable setup with
        // ParentToHand, so the grab parents the object to the hand, and it turns off physics on
        // the body.
        if (hand.GetBestGrabbingType(GrabTypes.Grip) == GrabTypes.Grip)
        {
            VSThrowable throwable = gameObject.GetComponent<VSThrowable>();
            m_throwable = (throwable == null) ? gameObject.AddComponent<VSThrowable>() : throwable;
            m_throwable.attachmentFlags = Hand.AttachmentFlags.ParentToHand;
            m_throwable.restoreOriginalParent = true;
            m_throwable.SetGrabType(GrabTypes.Grip);
            m_throwable.onPickUp = new HandEvent();
            m_throwable.onDetachFromHand = new HandEvent();

            var rigidbody = gameObject.GetComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;

            RescalableWithUI rescalable = gameObject.GetComponent<RescalableWithUI>();
            m_rescalable = (rescalable == null) ? gameObject.AddComponent<RescalableWithUI>() : rescalable;
        }
    }

    protected void OnAttachedToHand(Hand hand)
    {
        if (m_modelInfo)
        {
            // The callback passed here schedules a detach of this hand at the end of the frame
            // rather than at once.
            bool canTakeControl = PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControlOfModel(m_modelInfo.ImportItem.GetModel3DSerializable(), () =>
            {
                StartCoroutine(DetachFromHandNextFrame(hand));
            });
            if (!canTakeControl)
            {
                Debug.Log("[Multi] Cannot take control of the object");
                return;
            }
            if (!m_hands.Contains(hand))
            {
                m_hands.Add(hand);
            }
            // Starts after 0.5 s and repeats every 0.5 s. Each attaching hand starts another
            // repetition, and CancelInvoke by name stops all of them.
            InvokeRepeating("TransmitOperation", 0.5f, 0.5f);
        }
    }

    void OnAttachedToLaser()
    {
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        if (body)
        {
            body.isKinematic = true;
            body.useGravity = false;
        }
    }

    void OnDetachedFromLaser()
    {
        if (IsGravitable)
        {
            Rigidbody body = gameObject.GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.useGravity = true;
        }
    }

    IEnumerator DetachFromHandNextFrame(Hand hand)
    {
        yield return new WaitForEndOfFrame();
        hand.DetachObject(gameObject, true);
    }

    protected void OnDetachedFromHand(Hand hand)
    {
        if (!m_modelInfo || m_hands.IsNullOrEmpty())
        {
            return;
        }
        // Control is unlocked and sending stops only when the other hand no longer holds the
        // object, so a two-handed grab keeps both going.
        if (!(hand.otherHand && hand.otherHand.ObjectIsAttached(gameObject)))
        {
            PhotonNetworkManager.Instance.PhotonNetworkHelper.UnLockModel(m_modelInfo.ImportItem.GetModel3DSerializable());
            CancelInvoke("TransmitOperation");
        }
        // The final transform is written both in world space and relative to the original parent,
        // then committed with ChangeCurrentState.
        VsImportItem.VsItemState state = m_modelInfo.GetCurrentState();
        Transform myTransform = transform;
        state.SetGlobalTransform(myTransform);
        state.SetLocalTransform(myTransform, m_modelInfo.GetOriginalParent().transform);
        m_modelInfo.ImportItem.NetworkSetOperations(Tooltip3D.SpecificOperation.FreeMode, Model3dNetworkedBehaviour.ModelOperation.StandardOperation);
        m_modelInfo.ChangeCurrentState(state, true);

        if (m_hands.Contains(hand))
        {
            m_hands.Remove(hand);
        }
        else
        {
            Debug.LogError("[FreeModeShortcut] OnDetached : my hands list does not contain " + hand.gameObject.name);
        }

        if (hand.otherHand && hand.otherHand.ObjectIsAttached(gameObject))
        {
            return;
        }
        // Destroying the component triggers OnDestroy. m_hands is empty by then, so no second
        // release happens, and DisableFreeMode removes the added components.
        Destroy(this);
    }

    private void TransmitOperation()
    {
        if (!m_modelInfo)
            return;
        VsImportItem.VsItemState state = m_modelInfo.GetCurrentState();
        Transform myTransform = transform;
        state.SetGlobalTransform(myTransform);
        state.SetLocalTransform(myTransform, m_modelInfo.GetOriginalParent().transform);
        m_modelInfo.ImportItem.NetworkSetOperations(Tooltip3D.SpecificOperation.FreeMode, Model3dNetworkedBehaviour.ModelOperation.StandardOperation);
        // Unlike OnDetachedFromHand, the snapshot goes through TransmitTempOperation and the
        // model's current state is not changed.
        m_modelInfo.ImportItem.TransmitTempOperation(state);
    }

    private void DisableFreeMode()
    {

        if (m_throwable)
        {
            Destroy(m_throwable);
        }

        if (m_rescalable)
        {
            Destroy(m_rescalable);
        }


        if (m_selectionnable)
        {
            // A hand still holding the object is made to drop it, restoring the original parent,
            // before the selection component goes away.
            if (m_selectionnable.attachedToHand)
                m_selectionnable.attachedToHand.DetachObject(gameObject, true);

            m_selectionnable.MIsDestroyed = true;
            Destroy(m_selectionnable);
        }

        Rigidbody rb = gameObject.GetComponent<Rigidbody>();
        // After free mode ends, the body either becomes dynamic with gravity when IsGravitable
        // holds, or is removed entirely.
        if (IsGravitable)
        {
            if (rb)
            {
                rb.isKinematic = false;
                rb.useGravity = true;
            }
        }
        else
        {
            if (rb)
            {
                Destroy(rb);
            }
        }
    }
}
