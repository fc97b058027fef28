/*
 * Synchronizes a grabbable VR object's transform over Photon and mirrors which hand of which
 * player holds it. Each serialization first exchanges the hand attachment as a byte. Remote
 * clients then reparent the object under the sender's avatar hand holder through
 * AttachToPlayerHand. While the object is held, only rotation is streamed, and a single world
 * position follows one call after the grab through a two-call handshake kept in m_wasDetached and
 * m_waitForNextCallToReadWriteTheCorrectPosition. Readers must consume values in the same order
 * the owner writes them: the attachment byte, then the optional grab position, then the position,
 * direction, rotation and scale fields of OldOnPhotonSerializeViewAdapted.
 */
using System;
using Photon.Pun;
using Photon.Voice;
using Valve.VR;
using Valve.VR.InteractionSystem;
using UnityEngine;

namespace Script.Network.Photon
{
    public class PhotonNetworkInteractableTransformView : PhotonTransformView
    {
        #region PRIVATES

        /// <summary>
        /// Cleared after the first remote attach, so NetworkAttach(true) is called at most once per
        /// instance.
        /// </summary>
        bool m_isFirstTimeEverAttached = true;
        /// <summary>
        /// True while the object is free. The writer and the reader both use it to detect the first
        /// serialization after a grab, which starts the position handshake.
        /// </summary>
        bool m_wasDetached = true;
        /// <summary>
        /// Last grab position received from the owner, in world space. It stays negative infinity
        /// until the first handshake completes.
        /// </summary>
        Vector3 m_firstOnAttachGlobalPosition = Vector3.negativeInfinity;

        /// <summary>
        /// Can be assigned in the inspector or through SetPhotonView. If it is still empty, Start
        /// fills it from this GameObject.
        /// </summary>
        [SerializeField] PhotonView m_photonView = null;

        HandAttachments m_attachmentState;
        PhotonNetworkManager m_networkManager;
        /// <summary>
        /// Parent captured when a remote grab begins, so that release can restore it.
        /// </summary>
        Transform m_originalParent;

        /// <summary>
        /// The four m_registered flags hold the inspector sync settings captured in Awake. They are
        /// restored when the object is released.
        /// </summary>
        bool m_registeredUseLocal;
        bool m_registeredSynchronizePosition;
        bool m_registeredSynchronizeRotation;
        bool m_registeredSynchronizeScale;

        /// <summary>
        /// Set on the first serialization after a grab. The next call then writes or reads the
        /// object's world position.
        /// </summary>
        bool m_waitForNextCallToReadWriteTheCorrectPosition;

        IPhotonInteractable m_photonInteractable;
        Rigidbody m_rigidbody;
        /// <summary>
        /// True only if this component made the rigidbody kinematic. Release therefore undoes only
        /// its own change and leaves a rigidbody that was already kinematic untouched.
        /// </summary>
        bool m_madeKinematicOnAttach;

        /// <summary>
        /// Target scale read from the stream, approached in Update.
        /// </summary>
        Vector3 m_scale;
        #endregion

        #region PUBLICS
        
        /// <summary>
        /// Set at the end of each completed serialization to the actor number of info.Sender.
        /// </summary>
        public int OwnerId { get; set; }
        #endregion
        #region MONO_BEHAVIOUR

        protected override void Awake()
        {
            base.Awake();
            // Snapshot taken before any grab changes the flags, so
            // ChangeBackToInitialSynchronization has the original values.
            m_registeredSynchronizePosition = m_SynchronizePosition;
            m_registeredSynchronizeRotation = m_SynchronizeRotation;
            m_registeredSynchronizeScale = m_SynchronizeScale;
            m_registeredUseLocal = m_UseLocal;
            m_photonInteractable = GetComponent<IPhotonInteractable>();
            m_rigidbody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            if (!m_photonView)
            {
                m_photonView = GetComponent<PhotonView>();
            }
            m_networkManager = PhotonNetworkManager.Instance;
            
            // Covers the owner already holding the object when it starts, where no attach callback
            // would switch to held synchronization.
            if (m_photonView.IsMine)
            {
                if (VSPlayer.Instance.leftHand.currentAttachedObject == gameObject)
                {
                    OnAttachedToHand(VSPlayer.Instance.leftHand);
                }
                else if(VSPlayer.Instance.rightHand.currentAttachedObject == gameObject)
                {
                    OnAttachedToHand(VSPlayer.Instance.rightHand);
                }
            }
        }

        public void OnAttachedToHand(Hand hand)
        {
            ChangeToHeldSynchronization();

            // Any is treated as the right hand. Other hand types leave m_attachmentState
            // unchanged.
            switch (hand.handType)
            {
                case SteamVR_Input_Sources.RightHand:
                    m_attachmentState = HandAttachments.RightHand;
                    break;
                case SteamVR_Input_Sources.LeftHand:
                    m_attachmentState = HandAttachments.LeftHand;
                    break;
                case SteamVR_Input_Sources.Any:
                    m_attachmentState = HandAttachments.RightHand;
                    break;
            }
        }

        private void ChangeToHeldSynchronization()
        {
            // While the object is held, the remote side places it through its own hand parent, so
            // only rotation travels on the stream.
            m_SynchronizePosition = false;
            m_SynchronizeRotation = true;
            m_SynchronizeScale = false;
        }

        public void OnDetachedFromHand(Hand hand)
        {
            m_attachmentState = HandAttachments.None;

            ChangeBackToInitialSynchronization();
        }

        private void ChangeBackToInitialSynchronization()
        {
            m_SynchronizePosition = m_registeredSynchronizePosition;
            m_SynchronizeRotation = m_registeredSynchronizeRotation;
            m_SynchronizeScale = m_registeredSynchronizeScale;
        }
        
        /// <summary>
        /// The writer and the reader must run the same branches in the same order, or stream values
        /// are read into the wrong fields.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            HandAttachments attachment;
            int playerId;

            #region synchro step 1 : attachment state and position
            if (stream.IsWriting)
            {
                attachment = m_attachmentState;
                stream.SendNext((byte)attachment);

                // Handshake on the writer side. The first call after a grab only sets the flag and
                // clears m_wasDetached. The second call finds the flag set and sends
                // transform.position once.
                if (m_attachmentState != HandAttachments.None && m_wasDetached)
                {
                    m_waitForNextCallToReadWriteTheCorrectPosition = true;
                    m_wasDetached = false;
                }
                else if (m_waitForNextCallToReadWriteTheCorrectPosition)
                {
                    Vector3 pos = transform.position;
                    stream.SendNext(pos);
                    m_waitForNextCallToReadWriteTheCorrectPosition = false;
                }

                // On release, the writer resets the handshake so the next grab starts it again.
                if (m_attachmentState == HandAttachments.None && !m_wasDetached)
                {
                    m_wasDetached = true;
                    m_waitForNextCallToReadWriteTheCorrectPosition = false;
                }
            }
            else
            {
                attachment = (HandAttachments)(byte)stream.ReceiveNext();
                // Handshake on the reader side. On the first call m_wasDetached is still true, so
                // only the flag is set. AttachToPlayerHand in step 2 then clears m_wasDetached, so
                // the next call reads the position and matches the writer's second call.
                if (attachment != HandAttachments.None && m_wasDetached)
                {
                    m_waitForNextCallToReadWriteTheCorrectPosition = true;
                }
                else if(m_waitForNextCallToReadWriteTheCorrectPosition)
                {
                    m_firstOnAttachGlobalPosition = (Vector3)stream.ReceiveNext();
                    UpdatePositionInHand(m_firstOnAttachGlobalPosition);
                    m_waitForNextCallToReadWriteTheCorrectPosition = false;
                }
            }

            #endregion

            #region synchro step 2 : avatar owner

            playerId = info.Sender.ActorNumber;

            // A mismatch between the received and the stored attachment is the signal to reparent.
            // The owner skips this because its own state is already correct.
            if (attachment != m_attachmentState && !m_photonView.IsMine)
            {
                AttachToPlayerHand(playerId, attachment);
            }
            
            #endregion

            #region synchro step 3 : syncronize position if not attached, syncronize rotation if attached

            // If the sync flags disagree with the attachment state, the call logs and returns. No
            // transform fields are exchanged and OwnerId is not updated on that call.
            if ((m_attachmentState == HandAttachments.None) && !m_SynchronizePosition)
            {
                Debug.LogErrorFormat("[DEBUG_PHOTON] PhotonNetworkInteractableTransformView :: Error while OnPhotonSerializeView :: Should synchronize position if not attached :: attachment State is {0}, isMine is {1}, SynchronizePosition is {2}, SynchronizeRotation is {3}", m_attachmentState, m_photonView.IsMine, m_SynchronizePosition, m_SynchronizeRotation);
                return;
            }

            if ((m_attachmentState != HandAttachments.None) && m_SynchronizePosition)
            {
                Debug.LogErrorFormat("[DEBUG_PHOTON] PhotonNetworkInteractableTransformView :: Error while OnPhotonSerializeView :: Should not synchronize position if attached :: attachment State is {0}, isMine is {1}, SynchronizePosition is {2}, SynchronizeRotation is {3}", m_attachmentState, m_photonView.IsMine, m_SynchronizePosition, m_SynchronizeRotation);
                return;
            }
            #endregion
            
            try
            {
                // Skips the transform fields when the stream holds no entries.
                if (stream.Count > 0)
                {
                    OldOnPhotonSerializeViewAdapted(stream, info);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("[TryCatch][PhotonBaseSerialization] :: " + exception);
            }

            #region synchro step last
            OwnerId = playerId;
            #endregion
        }

        protected override void Update()
        {
            // Only non-owned copies are moved. Each frame moves the copy toward the network
            // targets by a fixed share of the last measured gap. For example, with m_Distance of 1
            // and SerializationRate of 10, each Update moves 0.2 units, reaching the target in
            // about five frames regardless of frame time.
            if (m_photonView && !m_photonView.IsMine)
            {
                    Transform t = transform;
                    if (m_UseLocal)
                    {
                        if (m_SynchronizePosition)
                            t.localPosition = Vector3.MoveTowards(t.localPosition, m_NetworkPosition,
                                m_Distance * (2f / PhotonNetwork.SerializationRate));
                        if (m_SynchronizeRotation)
                            t.localRotation = Quaternion.RotateTowards(t.localRotation, m_NetworkRotation,
                                m_Angle * (2f / PhotonNetwork.SerializationRate));
                    }
                    else
                    {

                        if (m_SynchronizePosition)
                            t.position = Vector3.MoveTowards(t.position, m_NetworkPosition,
                                m_Distance * (2f / PhotonNetwork.SerializationRate));
                        if (m_SynchronizeRotation)
                            t.rotation = Quaternion.RotateTowards(t.rotation, m_NetworkRotation,
                                m_Angle * (2f / PhotonNetwork.SerializationRate));
                    }

                if (m_SynchronizeScale)
                {
                    // Scale moves up to 5 units per frame toward m_scale, so most changes apply in
                    // a single frame.
                    t.localScale = Vector3.MoveTowards(t.localScale, m_scale, 5f);
                }
            }
        }

        #endregion

        private void AttachToPlayerHand(int actorNumber, HandAttachments target)
        {
            if (!m_networkManager)
            {
                m_networkManager = PhotonNetworkManager.Instance;
            }

            // Saves the parent only on a transition from free to held, so a switch between hands
            // keeps the true original parent.
            if (m_attachmentState == HandAttachments.None && target != HandAttachments.None)
            {
                m_originalParent = transform.parent;
            }

            NetworkOtherUserBehaviour player = null;
            // Finds the avatar whose Id equals the sender's actor number. Null entries are
            // skipped.
            foreach (NetworkOtherUserBehaviour item in m_networkManager.PhotonNetworkInstance.m_players)
            {
                if (item && item.Id == actorNumber)
                {
                    player = item;
                    break;
                }
            }

            // Even when no avatar is found, the state is recorded. Later serializations then
            // compare against the received value and do not retry the attach every call.
            if (!player)
            {
                Debug.LogErrorFormat("PhotonNetworkInteractableTransformView :: On Attach To Player Hand :: Couldn't find player with id {0}", actorNumber);
                m_attachmentState = target;
                return;
            }
            
            Transform t = transform;
            switch (target)
            {
                case HandAttachments.RightHand:
                    t.parent = player.RightHandHolder;
                    // Rotation is reset to the holder's orientation. Position is fixed one
                    // serialization later by UpdatePositionInHand.
                    t.localRotation = Quaternion.identity;
                    m_wasDetached = false;
                    break;
                case HandAttachments.LeftHand:
                    t.SetParent(player.LeftHandHolder);
                    t.localRotation = Quaternion.identity;
                    m_wasDetached = false;
                    break;
                case HandAttachments.None:
                    // The object returns to the parent it had before the remote grab.
                    t.SetParent(m_originalParent);
                    m_wasDetached = true;
                    break;
            }

            m_attachmentState = target;

            if (m_attachmentState != HandAttachments.None)
            {
                // A held object is moved by its parent, so physics must not push it. On release,
                // detectCollisions and the kinematic mode set here are restored.
                if (m_rigidbody && !m_rigidbody.isKinematic)
                {
                    m_rigidbody.isKinematic = true;
                    m_rigidbody.detectCollisions = false;
                    m_madeKinematicOnAttach = true;
                }

                ChangeToHeldSynchronization();
                m_UseLocal = m_registeredUseLocal;
            }
            else
            {
                // Network targets are reset to the current transform. Without this, Update would
                // pull the released object back toward targets left over from before the grab.
                m_UseLocal = m_registeredUseLocal;
                if (m_UseLocal)
                {
                    m_NetworkPosition = t.localPosition;
                    m_NetworkRotation = t.localRotation;
                }
                else
                {
                    m_NetworkPosition = t.position;
                    m_NetworkRotation = t.rotation;
                }

                if (m_rigidbody)
                {
                    m_rigidbody.detectCollisions = true;
                    if (m_madeKinematicOnAttach)
                    {
                        m_rigidbody.isKinematic = false;
                        m_madeKinematicOnAttach = false;
                    }
                }

                ChangeBackToInitialSynchronization();
            }

            // The interactable is notified only on the first held attach ever seen on this client,
            // and only if the component exists.
            if (m_isFirstTimeEverAttached && m_attachmentState != HandAttachments.None)
            {
                m_photonInteractable?.NetworkAttach(true);
                m_isFirstTimeEverAttached = false;
            }
        }
        
        /// <summary>
        /// Converts the owner's world position into the current parent's space. The object
        /// therefore appears where the owner sees it and then follows the remote hand holder. The
        /// object must already have a parent.
        /// </summary>
        private void UpdatePositionInHand(Vector3 targetWorldPosition)
        {
            Transform t = transform;
            t.localPosition = t.parent.InverseTransformPoint(targetWorldPosition);
        }
        
        /// <summary>
        /// Overrides the view used for ownership checks.
        /// </summary>
        public void SetPhotonView(PhotonView linkedPhotonView)
        {
            m_photonView = linkedPhotonView;
        }
        
        /// <summary>
        /// Values are cast to byte on the wire, so the numbers must stay within 0 to 255 and match
        /// on every client.
        /// </summary>
        private enum HandAttachments
        {
            None = 0,
            RightHand = 1,
            LeftHand = 2
        }
        #region OLD ON PHOTON SERIALIZE VIEW

        /// <summary>
        /// Writes and reads position, rotation and scale according to the current sync flags, in
        /// that fixed order.
        /// </summary>
        private void OldOnPhotonSerializeViewAdapted(PhotonStream stream, PhotonMessageInfo info)
        {
            Transform t = transform;
            if (stream.IsWriting)
            {
                if (m_SynchronizePosition)
                {
                    if (m_UseLocal)
                    {
                        Vector3 Pos = t.localPosition;
                        // Direction is the position change since the previous write. Readers use
                        // it to extrapolate for latency.
                        m_Direction = Pos - m_StoredPosition;
                        m_StoredPosition = Pos;
                        stream.SendNext(Pos);
                        stream.SendNext(m_Direction);
                    }
                    else
                    {
                        Vector3 Pos = t.position;
                        m_Direction = Pos - m_StoredPosition;
                        m_StoredPosition = Pos;
                        stream.SendNext(Pos);
                        stream.SendNext(m_Direction);
                    }
                }

                if (m_SynchronizeRotation)
                {
                    if (m_UseLocal)
                    {
                        stream.SendNext(t.localRotation);
                    }
                    else
                    {
                        stream.SendNext(t.rotation);
                    }
                }

                if (m_SynchronizeScale)
                {
                    stream.SendNext(t.localScale);
                }
            }
            else
            {
                if (m_SynchronizePosition)
                {
                    m_NetworkPosition = (Vector3) stream.ReceiveNext();
                    m_Direction = (Vector3) stream.ReceiveNext();
                    // The first received packet snaps the object directly and zeroes the distance,
                    // so Update does not interpolate from the spawn pose.
                    if (m_firstTake)
                    {
                        if (m_UseLocal)
                        {
                            t.localPosition = m_NetworkPosition;
                        }
                        else
                        {
                            t.position = m_NetworkPosition;
                        }

                        m_Distance = 0f;
                    }
                    else
                    {
                        // Extrapolates by message age. For example, a direction of (0.1,0,0) with
                        // a lag of 0.05 s shifts the target by 0.005 on x. The remaining gap is
                        // stored in m_Distance to set Update's step size.
                        float lag = Mathf.Abs((float) (PhotonNetwork.Time - info.SentServerTime));
                        m_NetworkPosition += (m_Direction * lag);
                        if (m_UseLocal)
                        {
                            m_Distance = Vector3.Distance(t.localPosition, m_NetworkPosition);
                        }
                        else
                        {
                            m_Distance = Vector3.Distance(t.position, m_NetworkPosition);
                        }
                    }
                }

                if (m_SynchronizeRotation)
                {
                    m_NetworkRotation = (Quaternion) stream.ReceiveNext();
                    if (m_firstTake)
                    {
                        m_Angle = 0f;
                        if (m_UseLocal)
                        {
                            t.localRotation = m_NetworkRotation;
                        }
                        else
                        {
                            t.rotation = m_NetworkRotation;
                        }
                    }
                    else
                    {
                        if (m_UseLocal)
                        {
                            // Angle to the target rotation, used in Update as the base for the
                            // per-frame rotation step.
                            m_Angle = Quaternion.Angle(t.localRotation, this.m_NetworkRotation);
                        }
                        else
                        {
                            m_Angle = Quaternion.Angle(t.rotation, this.m_NetworkRotation);
                        }
                    }
                }

                if (m_SynchronizeScale)
                {
                    m_scale = (Vector3)stream.ReceiveNext();
                }

                // Cleared only after all fields of the first packet are read, so position and
                // rotation both snap on that packet.
                if (m_firstTake)
                {
                    m_firstTake = false;
                }
            }
        }

        #endregion
    }
}
