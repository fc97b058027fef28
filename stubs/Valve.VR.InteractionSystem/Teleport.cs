// Stand-in for Valve.VR.InteractionSystem.Teleport (SteamVR's Interaction System, for a VR device that is
// not here): the teleport pointer. A hand shows the pointer, which casts a ray along the hand's forward axis
// against the colliders; on release over an unlocked marker the view fades (a plain effect) and the player's
// tracking origin is moved so that the feet land on the marker (or the point hit).
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Teleport : MonoBehaviour
    {
        public static SteamVR_Events.Event<float> ChangeScene = new SteamVR_Events.Event<float>();

        public SteamVR_Action_Boolean teleportAction;
        public LayerMask traceLayerMask = -1;
        public float arcDistance = 10.0f;
        public float teleportFadeTime = 0.1f;
        public bool meshFading = true;
        public float meshFadeTime = 0.2f;
        public Transform onActivateObjectTransform;
        public Transform onDeactivateObjectTransform;
        public float activateObjectTime = 1.0f;
        public float deactivateObjectTime = 1.0f;
        public AudioSource headAudioSource;
        public AudioClip teleportSound;

        protected TeleportMarkerBase[] teleportMarkers;
        protected Player player;
        protected Hand pointerHand;
        protected bool visible;
        protected bool teleporting;
        protected float currentFadeTime;
        protected float pointerShowStartTime;
        protected float pointerHideStartTime;
        protected TeleportMarkerBase teleportingToMarker;
        protected TeleportMarkerBase pointedAtTeleportMarker;
        protected Vector3 pointedAtPosition;
        protected AllowTeleportWhileAttachedToHand allowTeleportWhileAttached;

        private static Teleport s_instance;

        public static Teleport instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<Teleport>();
                return s_instance;
            }
        }

        protected virtual void Awake()
        {
            s_instance = this;
        }

        protected virtual void Start()
        {
            teleportMarkers = FindObjectsOfType<TeleportMarkerBase>();
            HidePointer();
            player = Player.instance;
            if (player == null)
            {
                Debug.LogError("Teleport: No Player instance found in map.", this);
                Destroy(gameObject);
                return;
            }
            CheckForSpawnPoint();
        }

        protected virtual void Update()
        {
            Hand newPointerHand = null;
            foreach (Hand hand in player.hands)
            {
                if (visible && pointerHand == hand && IsEligibleForTeleport(hand) && teleportAction != null && teleportAction.GetStateUp(hand.handType))
                    TryTeleportPlayer();
                if (IsEligibleForTeleport(hand) && teleportAction != null && teleportAction.GetStateDown(hand.handType))
                    newPointerHand = hand;
            }
            if (!visible && newPointerHand != null) ShowPointer(newPointerHand, pointerHand);
            else if (visible && (pointerHand == null || teleportAction == null || !teleportAction.GetState(pointerHand.handType))) HidePointer();
            if (visible) UpdatePointer();
        }

        /// <summary>Moves the player to a spawn marker, if the scene has one. None is marked here.</summary>
        protected void CheckForSpawnPoint() { }

        protected void ShowPointer(Hand newPointerHand, Hand oldPointerHand)
        {
            if (!visible)
            {
                pointedAtTeleportMarker = null;
                pointerShowStartTime = Time.time;
                visible = true;
                if (onActivateObjectTransform != null) onActivateObjectTransform.gameObject.SetActive(true);
            }
            pointerHand = newPointerHand;
            if (pointerHand != null)
            {
                GameObject held = pointerHand.currentAttachedObject;
                allowTeleportWhileAttached = held != null ? held.GetComponent<AllowTeleportWhileAttachedToHand>() : null;
            }
        }

        protected void HidePointer()
        {
            if (visible) pointerHideStartTime = Time.time;
            visible = false;
            if (pointedAtTeleportMarker != null) pointedAtTeleportMarker.Highlight(false);
            pointedAtTeleportMarker = null;
            pointerHand = null;
            if (onDeactivateObjectTransform != null) onDeactivateObjectTransform.gameObject.SetActive(visible == false && pointerHideStartTime > 0);
        }

        /// <summary>Casts the pointer ray from the hand and keeps the marker and point it hits.</summary>
        protected void UpdatePointer()
        {
            if (pointerHand == null) return;
            TeleportMarkerBase hitMarker = null;
            // Casts a straight ray of length arcDistance. The SteamVR class traces a curved arc
            // (its TeleportArc) instead, so the point and marker it reaches can differ.
            if (Physics.Raycast(new Ray(pointerHand.transform.position, pointerHand.transform.forward), out RaycastHit hit, arcDistance, traceLayerMask))
            {
                hitMarker = hit.collider.GetComponentInParent<TeleportMarkerBase>();
                pointedAtPosition = hit.point;
            }
            if (pointedAtTeleportMarker != hitMarker)
            {
                if (pointedAtTeleportMarker != null) pointedAtTeleportMarker.Highlight(false);
                pointedAtTeleportMarker = hitMarker;
                if (hitMarker != null) hitMarker.Highlight(true);
            }
        }

        /// <summary>Fades the markers in while the pointer shows: with no marker art here, they only get their alpha.</summary>
        protected void UpdateTeleportColors()
        {
            float alphaPercent = meshFadeTime > 0 ? Mathf.Clamp01((Time.time - pointerShowStartTime) / meshFadeTime) : 1.0f;
            if (teleportMarkers == null) return;
            foreach (TeleportMarkerBase marker in teleportMarkers)
                if (marker != null) marker.SetAlpha(1.0f, alphaPercent);
        }

        protected bool IsEligibleForTeleport(Hand hand)
        {
            if (hand == null || !hand.gameObject.activeInHierarchy) return false;
            if (hand.hoveringInteractable != null) return false;
            GameObject held = hand.currentAttachedObject;
            if (held == null) return true;
            AllowTeleportWhileAttachedToHand allow = held.GetComponent<AllowTeleportWhileAttachedToHand>();
            return allow != null && allow.teleportAllowed;
        }

        /// <summary>Starts a teleport to the marker pointed at: fade out, then TeleportPlayer after the fade.</summary>
        protected void TryTeleportPlayer()
        {
            if (!visible || teleporting || pointedAtTeleportMarker == null || pointedAtTeleportMarker.locked) return;
            teleportingToMarker = pointedAtTeleportMarker;
            teleporting = true;
            currentFadeTime = teleportFadeTime;
            TeleportPoint teleportPoint = teleportingToMarker as TeleportPoint;
            if (teleportPoint != null && teleportPoint.teleportType == TeleportPoint.TeleportPointType.SwitchToNewScene)
            {
                currentFadeTime *= 3.0f;
                ChangeScene.Send(currentFadeTime);
            }
            SteamVR_Fade.Start(Color.clear, 0);
            SteamVR_Fade.Start(Color.black, currentFadeTime);
            if (headAudioSource != null) PlayAudioClip(headAudioSource, teleportSound);
            Invoke("TeleportPlayer", currentFadeTime);
        }

        /// <summary>Moves the tracking origin so the player's feet land on the target, and keeps held objects in hand.</summary>
        protected virtual void TeleportPlayer()
        {
            teleporting = false;
            SteamVR_Fade.Start(Color.clear, currentFadeTime);

            TeleportPoint teleportPoint = teleportingToMarker as TeleportPoint;
            Vector3 teleportPosition = teleportPoint != null ? teleportPoint.transform.position : pointedAtPosition;
            // There is no else branch here. In this stub a marker that does not move the player is
            // never asked to teleport it, a SwitchToNewScene point loads no scene, and no
            // Teleport.Player event is sent. The SteamVR class does all three.
            if (teleportingToMarker.ShouldMovePlayer())
            {
                Vector3 playerFeetOffset = player.trackingOriginTransform.position - player.feetPositionGuess;
                player.trackingOriginTransform.position = teleportPosition + playerFeetOffset;
                foreach (Hand hand in player.hands)
                {
                    if (hand != null && hand.currentAttachedObjectInfo.HasValue)
                        hand.ResetAttachedTransform(hand.currentAttachedObjectInfo.Value);
                }
            }
        }

        protected void PlayAudioClip(AudioSource source, AudioClip clip)
        {
            source.clip = clip;
            source.Play();
        }
    }
}
