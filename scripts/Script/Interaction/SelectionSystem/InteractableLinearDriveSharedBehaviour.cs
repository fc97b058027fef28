/*
 * Shares a LinearDrive's slider value over Photon. While a local hand holds the object, each
 * HandAttachedUpdate call sends the current value to the other clients by RPC. Receivers apply it
 * through LinearControl, which also moves the object along the drive. Attaching inside a room
 * looks up the PhotonView once and asks the network helper for control, dropping the object if
 * control is refused; detaching releases control.
 */
using Photon.Pun;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.SelectionSystem
{
    [RequireComponent(typeof(LinearDrive))]
    public class InteractableLinearDriveSharedBehaviour : Interactable, Network.Photon.IPhotonInteractable
    {
        #region Fields
        [SerializeField] private LinearDrive linearDrive;

        private PhotonView m_photonView;
        /// <summary>
        /// Starts true and becomes false once a PhotonView lookup fails, so later attaches skip
        /// networking.
        /// </summary>
        private bool m_hasPhotonView = true;
        private bool m_isInitializedForPhoton;
        private bool m_photonAttached;

        #endregion

        public float LinearControl
        {
            // Setting the value also moves the object by interpolating between the drive's end
            // points: 0.25 puts it a quarter of the way from start to end, and Lerp clamps values
            // outside 0 to 1.
            get => linearDrive.linearMapping.value;
            set
            {
                linearDrive.linearMapping.value = value;
                transform.position = Vector3.Lerp(
                    linearDrive.startPosition.position, linearDrive.endPosition.position,
                    linearDrive.linearMapping.value);
            }
        }

        #region Mono Behaviour Methods

        private void Awake()
        {
            // Falls back to the LinearDrive on this object and removes this component if none
            // exists.
            if (!linearDrive)
            {
                if (!(linearDrive = transform.GetComponent<LinearDrive>()))
                    Destroy(this);
            }
        }

        #endregion

        #region Interactable Methods

        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);
            if (m_isInitializedForPhoton && m_hasPhotonView)
            {
                Network.Photon.PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(this);
            }
        }

        protected override void OnAttachedToHand(Hand hand)
        {
            var previousPoser = skeletonPoser;
            // For a VSHand that should not blend to the poser, the poser is hidden from the base
            // attach and restored right after.
            if (hand is VS.Interaction.VSHand VSHand && !VSHand.BlendToPoserOnAttach)
                skeletonPoser = null;
            base.OnAttachedToHand(hand);
            skeletonPoser = previousPoser;

            if (PhotonNetwork.InRoom && m_hasPhotonView)
            {
                if (!m_isInitializedForPhoton)
                {
                    if (!m_photonView)
                        m_photonView = PhotonView.Get(this);
                    if (!m_photonView)
                    {
                        m_hasPhotonView = false;
                        return;
                    }
                    m_isInitializedForPhoton = true;
                }
                if (!Network.Photon.PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControl(this))
                {
                    hand.DetachObject(gameObject);
                }
            }
        }

        public void HandAttachedUpdate(Hand hand)
        {
            if (!PhotonNetwork.InRoom || !m_photonView) return;
            m_photonView.RPC("OnAttachedUpdate", RpcTarget.Others,LinearControl);
        }
        
        [PunRPC]
        private void OnAttachedUpdate(float value,PhotonMessageInfo info)
        {
            // Drops messages sent by the local player, so a client never applies its own value.
            if (info.Sender.Equals(PhotonNetwork.LocalPlayer))
                return;
            LinearControl=value;
        }
        
        #endregion

        public bool IsNetworkedAttached()
        {
            return m_photonAttached;
        }

        public void NetworkAttach(bool state)
        {
            m_photonAttached = state;
        }

        public PhotonView GetPhotonView()
        {
            return m_photonView;
        }
    }
}
