/*
 * Adds a PhotonView reference to the full-screen plan behaviour and fills it from the same
 * GameObject in Start when none is assigned. The detach and destroy overrides only forward to the
 * base class.
 */
using Photon.Pun;
using Script.IHM.Plan;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Network.Photon
{
    public class DisplayPlanOnFullScreenPhotonFriendlyBehaviour : DisplayPlanOnFullScreenBehaviour
    {
        [SerializeField]
        private PhotonView m_photonView;

        protected override void Start()
        {
            base.Start();

            if (!m_photonView)
            {
                m_photonView = GetComponent<PhotonView>();
            }
        }

        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
