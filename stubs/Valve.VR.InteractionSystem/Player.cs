// Stand-in for Valve.VR.InteractionSystem.Player (SteamVR's Interaction System, for a VR device that is not
// here): the player's rig (the VR rig and the desktop fallback rig), its hands and head. Nothing is tracked:
// head and hands stay where the code or a test puts them.
using System.Collections;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Player : MonoBehaviour
    {
        public Transform trackingOriginTransform;
        public Transform[] hmdTransforms;
        public Hand[] hands;
        public Collider headCollider;
        public GameObject rigSteamVR;
        public GameObject rig2DFallback;
        public Transform audioListener;
        public SteamVR_Action_Boolean headsetOnHead;

        private static Player s_instance;

        public static Player instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<Player>();
                return s_instance;
            }
        }

        public int handCount
        {
            get
            {
                int count = 0;
                foreach (Hand hand in hands)
                    if (hand != null && hand.isActiveAndEnabled) count++;
                return count;
            }
        }

        public virtual Hand leftHand => HandOfType(SteamVR_Input_Sources.LeftHand);
        public virtual Hand rightHand => HandOfType(SteamVR_Input_Sources.RightHand);

        private Hand HandOfType(SteamVR_Input_Sources type)
        {
            foreach (Hand hand in hands)
                if (hand != null && hand.gameObject.activeInHierarchy && hand.handType == type) return hand;
            return null;
        }

        /// <summary>The first active head transform (the VR camera or the fallback one).</summary>
        public virtual Transform hmdTransform
        {
            get
            {
                if (hmdTransforms != null)
                    foreach (Transform hmd in hmdTransforms)
                        if (hmd != null && hmd.gameObject.activeInHierarchy) return hmd;
                return null;
            }
        }

        /// <summary>The height of the head above the tracking origin.</summary>
        public float eyeHeight
        {
            get
            {
                Transform hmd = hmdTransform;
                return hmd != null ? Vector3.Project(hmd.position - trackingOriginTransform.position, trackingOriginTransform.up).magnitude / trackingOriginTransform.lossyScale.x : 0.0f;
            }
        }

        /// <summary>The feet: the head dropped onto the tracking origin's floor plane.</summary>
        public Vector3 feetPositionGuess
        {
            get
            {
                Transform hmd = hmdTransform;
                return hmd != null ? trackingOriginTransform.position + Vector3.ProjectOnPlane(hmd.position - trackingOriginTransform.position, trackingOriginTransform.up) : trackingOriginTransform.position;
            }
        }

        /// <summary>Where the body faces: the head's forward flattened on the floor plane.</summary>
        public Vector3 bodyDirectionGuess
        {
            get
            {
                Transform hmd = hmdTransform;
                if (hmd == null) return Vector3.zero;
                Vector3 direction = Vector3.ProjectOnPlane(hmd.forward, trackingOriginTransform.up);
                if (Vector3.Dot(hmd.up, trackingOriginTransform.up) < 0.0f) direction = -direction;
                return direction;
            }
        }

        protected virtual void Awake()
        {
            s_instance = this;
            if (trackingOriginTransform == null) trackingOriginTransform = transform;
            if (hands == null) hands = new Hand[0];
        }

        /// <summary>No headset ever initializes, so there is nothing to wait for.</summary>
        protected virtual IEnumerator Start()
        {
            yield break;
        }

        protected virtual void Update() { }
    }
}
