/*
 * Extends the SteamVR Teleport so that only the hand or hands allowed by
 * MoveManager.s_allowedTeleportSources can aim and trigger teleports. It also detaches held
 * objects that must not travel, and adds a revert action that fades to black and puts the player
 * back where they were before the last teleport. Awake takes the three input actions from the
 * scene's InputManager, and Start gathers the markers and requires a Player. Update polls the
 * allowed hands every frame. TeleportPlayer stores the tracking origin in m_lastPosition before
 * the base moves the player. InitiateRevertFade then schedules RevertTeleportPlayer by name after
 * the fade, so a revert relies on an earlier teleport having set m_lastPosition and
 * teleportingToMarker.
 */
using System.Collections;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
//I just reused the Teleport and TeleportPointBase codes that I adapted
namespace VS.Interaction.Nav
{
    using Script;
    using Script.Interaction.SelectionSystem;
    using Script.UserMovement;

    public class VSTeleport : Teleport
    {
        /// <summary>
        /// The new keyword hides the base static property, but it returns the same base singleton,
        /// so callers going through VSTeleport get whatever Teleport instance the base registered.
        /// </summary>
        public new static Teleport instance
        {
            get
            {
                return Teleport.instance;
            }
        }

        /// <summary>
        /// Held action that keeps the pointer shown. Awake overwrites it with the InputManager's
        /// action, so any value set in the Inspector is lost.
        /// </summary>
        public SteamVR_Action_Boolean showTeleport;
        /// <summary>
        /// A down press on an allowed hand starts the fade back to the position stored before the
        /// last teleport.
        /// </summary>
        public SteamVR_Action_Boolean revertTeleport;
        protected InputManager m_inputManager;

        private IEnumerator m_teleportingCoroutine;

        //Unity functions override

        protected override void Awake()
        {
            // FindObjectOfType returns null when the scene has no InputManager, and the three
            // assignments below would then throw.
            m_inputManager = FindObjectOfType<InputManager>();
            base.Awake();

            showTeleport = m_inputManager.ChooseTeleport;
            teleportAction = m_inputManager.Teleport;
            revertTeleport = m_inputManager.RevertTeleport;
        }

        protected override void Start()
        {
            // Only markers already present in the scene when Start runs are collected here.
            teleportMarkers = FindObjectsOfType<TeleportMarkerBase>();
            HidePointer();

            player = Player.instance;

            // Without a Player, the component destroys its own GameObject and returns before
            // checking for a spawn point.
            if (player == null)
            {
                Debug.LogError("<b>[SteamVR Interaction]</b> Teleport: No Player instance found in map.", this);
                Destroy(this.gameObject);
                return;
            }

            CheckForSpawnPoint();
        }

        protected override void Update() //Added branch for allowedSource
        {
            Hand oldPointerHand = pointerHand;
            Hand newPointerHand = null;
            foreach (Hand hand in player.hands)
            {
                // Head as the allowed source means no hand may teleport. The pointer is hidden and
                // the whole Update returns, so the activate and deactivate object timers below are
                // also skipped that frame.
                if (MoveManager.s_allowedTeleportSources == SteamVR_Input_Sources.Head)
                {
                    if (visible)
                    {

                        HidePointer();
                    }

                    return;
                }

                // A hand is polled only if it matches the allowed source, or if Any is allowed.
                // For example, with LeftHand allowed, presses on the right hand are ignored.
                if (MoveManager.s_allowedTeleportSources == hand.handType || MoveManager.s_allowedTeleportSources == SteamVR_Input_Sources.Any)
                {
                    // Revert reacts only to the button's down edge, so holding it starts one fade,
                    // not one per frame.
                    if (revertTeleport != null && revertTeleport.GetStateDown(hand.handType))
                    {
                        InitiateRevertFade();
                    }

                    // Teleport fires on the release edge of the teleport action, and only for the
                    // hand that currently owns the visible pointer.
                    if (visible && IsTeleportActionTriggered(hand) && pointerHand == hand)
                    {
                        TryTeleportPlayer();
                    }

                    // If both allowed hands press show in the same frame, the one that comes later
                    // in player.hands ends up in newPointerHand.
                    if (WasShowPointerActionTriggered(hand))
                    {
                        newPointerHand = hand;
                    }
                }
            }

            // An attached object that forbids teleporting keeps the pointer hidden, whatever input
            // arrives.
            if (allowTeleportWhileAttached && !allowTeleportWhileAttached.teleportAllowed)
            {
                HidePointer();
            }
            else if (!visible && newPointerHand != null) //Is only called when Pointer is not visible
            {
                ShowPointer(newPointerHand, oldPointerHand);
            }
            else if (visible)
            {
                // The pointer stays visible while its owning hand still holds show. Releasing show
                // hides it, unless another hand pressed show this frame.
                if (newPointerHand == null && !IsShowPointerActionStillTriggered(pointerHand))
                {
                    HidePointer();
                }
                else if (newPointerHand != null)
                {
                    // A second hand pressing show while the pointer is visible takes the pointer
                    // over from the first.
                    ShowPointer(newPointerHand, oldPointerHand);
                }
            }

            if (visible)
            {
                UpdatePointer();

                if (meshFading)
                {
                    UpdateTeleportColors();
                }

                // The activation object is switched off once activateObjectTime seconds have
                // passed since the pointer was shown.
                if (onActivateObjectTransform.gameObject.activeSelf && Time.time - pointerShowStartTime > activateObjectTime)
                {
                    onActivateObjectTransform.gameObject.SetActive(false);
                }
            }
            else
            {
                // In the same way, the deactivation object is switched off deactivateObjectTime
                // seconds after the pointer was hidden.
                if (onDeactivateObjectTransform.gameObject.activeSelf && Time.time - pointerHideStartTime > deactivateObjectTime)
                {
                    onDeactivateObjectTransform.gameObject.SetActive(false);
                }
            }
        }

        //To detach hands
        Vector3 m_lastPosition;

        /// <summary>
        /// Saves the tracking origin in m_lastPosition for RevertTeleportPlayer before the base
        /// moves the player. Objects whose DefaultSelectionnable disallows travelling are detached
        /// first, so they stay behind. An attached object without a DefaultSelectionnable is logged
        /// and left in the hand.
        /// </summary>
        protected override void TeleportPlayer()
        {
            m_lastPosition = player.trackingOriginTransform.position;
            foreach (Hand hand in player.hands)
            {
                if (hand && hand.gameObject.activeInHierarchy)
                {
                    GameObject attachedObject = hand.currentAttachedObject;
                    if (attachedObject)
                    {
                        DefaultSelectionnable ds = attachedObject.GetComponent<DefaultSelectionnable>();
                        if (!ds)
                        {
                            Debug.LogError("[TELEPORT] The object " + attachedObject.name + " is attached to Hand but has no DefaultSelectionnable, which shouldn't be happening.");
                        }
                        else if (!ds.CanBeTeleportedWhileAttachedToHand)
                        {
                            hand.DetachObject(attachedObject);
                        }
                    }
                }
            }

            // The player is moved only after the detach pass, so the released objects keep their
            // old world positions.
            base.TeleportPlayer();
            
        }

        /// <summary>
        /// Mirrors the teleport fade. With a SwitchToNewScene marker the fade time is tripled (0.5
        /// becomes 1.5) and sent through ChangeScene. Because Invoke uses the method name as a
        /// string, renaming RevertTeleportPlayer stops the revert from ever running.
        /// </summary>
        protected virtual void InitiateRevertFade()
        {
            // Begin to fade out
            teleporting = true;
            currentFadeTime = teleportFadeTime;
            TeleportPoint teleportPointMarker = teleportingToMarker as TeleportPoint;
            if (teleportPointMarker != null && teleportPointMarker.teleportType == TeleportPoint.TeleportPointType.SwitchToNewScene)
            {
                currentFadeTime *= 3;
                ChangeScene.Send(currentFadeTime);
            }

            // Snaps the fade to clear first, then fades to black over currentFadeTime, so the fade
            // always starts from a clear screen.
            SteamVR_Fade.Start(Color.clear, 0);
            SteamVR_Fade.Start(Color.black, currentFadeTime);
            // The audio source is parented to the headset at local zero, so the sound plays at the
            // user's head.
            headAudioSource.transform.SetParent(player.hmdTransform);
            headAudioSource.transform.localPosition = Vector3.zero;
            PlayAudioClip(headAudioSource, teleportSound);

            // Need to teleport while the screen is black
            Invoke("RevertTeleportPlayer", currentFadeTime);
        }

        /// <summary>
        /// Runs while the screen is black and fades back to clear over the same duration. The
        /// origin is moved so that the feet guess lands on m_lastPosition. For example, origin
        /// (0,0,0) and feet guess (1,0,2) give an offset of (-1,0,-2); with m_lastPosition (5,0,5)
        /// the new origin is (4,0,3), which puts the feet at (5,0,5).
        /// </summary>
        protected virtual void RevertTeleportPlayer()
        {
            teleporting = false;
            SteamVR_Fade.Start(Color.clear, currentFadeTime);

            if (teleportingToMarker.ShouldMovePlayer())
            {
                Vector3 headOnGround = player.trackingOriginTransform.position - player.feetPositionGuess;
                player.trackingOriginTransform.position = m_lastPosition + headOnGround;
                // Objects held in either hand get their attached transform reset, so they follow
                // the hands to the new position.
                if(player.leftHand.currentAttachedObjectInfo.HasValue)
                {
                    player.leftHand.ResetAttachedTransform(player.leftHand.currentAttachedObjectInfo.Value);
                }
                if(player.rightHand.currentAttachedObjectInfo.HasValue)
                {
                    player.rightHand.ResetAttachedTransform(player.rightHand.currentAttachedObjectInfo.Value);
                }
            }
        }

        //Methods

        private bool IsTeleportActionTriggered(Hand hand)
        {
            // In keyboard fallback mode, releasing T stands in for the teleport action. The three
            // helpers below differ only in the edge they test: release here, held next, press
            // last.
            if (IsEligibleForTeleport(hand)) //Modified to allow more than one hand.
            {
                if (hand.noSteamVRFallbackCamera != null)
                {
                    return Input.GetKeyUp(KeyCode.T);
                }
                else
                {
                    return teleportAction.GetStateUp(hand.handType);
                }
            }

            return false;
        }

        private bool IsShowPointerActionStillTriggered(Hand hand)
        {
            // Keyboard fallback: holding T keeps the pointer shown, matching GetState on the show
            // action.
            if (IsEligibleForTeleport(hand)) //Modified to allow more than one hand.
            {
                if (hand.noSteamVRFallbackCamera != null)
                {
                    return Input.GetKey(KeyCode.T);
                }
                else
                {
                    return showTeleport.GetState(hand.handType);
                }
            }

            return false;
        }

        private bool WasShowPointerActionTriggered(Hand hand) //Modified to allow more than one hand.
        {
            // Keyboard fallback: the frame T goes down counts as the show press, matching
            // GetStateDown.
            if (IsEligibleForTeleport(hand))
            {
                if (hand.noSteamVRFallbackCamera != null)
                {
                    return Input.GetKeyDown(KeyCode.T);
                }
                else
                {
                    return showTeleport.GetStateDown(hand.handType);
                }
            }

            return false;
        }
    }
}
