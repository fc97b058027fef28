/*
 * Offers a seat in the SteamVR Interaction System that moves the user's viewpoint onto itself when
 * a hovering hand pinches. Hover begin shows the hint and fills its tooltip with a localized
 * prompt that depends on whether the user is in VR or desktop mode. While the hand hovers, a pinch
 * picks the VR or desktop anchoring path, and both paths target the same seat position. Hover end
 * hides the hint again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.Sit_mode
{
    /// <summary>
    /// The Interactable is what lets a SteamVR Hand send the hover messages handled below to this
    /// object.
    /// </summary>
    [RequireComponent(typeof(Valve.VR.InteractionSystem.Interactable))]
    public class Sittable : MonoBehaviour
    {
        private Player m_player;

        [SerializeField]
        private GameObject hint;

        [SerializeField]
        private GameObject sitAnchor;
        
        [SerializeField]
        private TextMeshPro m_uiText;

        public bool IsBusy { get; private set; }

        // Start is called before the first frame update
        void Start()
        {
            m_player = Player.instance;
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void DebugHello()
        {
            Debug.Log("Hello?");
        }

        public void ToggleActive()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        private void OnHandHoverBegin(Hand hand)
        {
            if (hint)
            {
                hint.SetActive(true);

                if (m_uiText)
                {
                    // Selects the tooltip key by mode, so VR and desktop users each see
                    // instructions for their own controls.
                    if (VSPlayer.Instance.IsVRMode())
                    {
                        m_uiText.SetText(LocalizationUtil.GetLocalizedString("Tooltips", "Click To Use_VR"));
                        // The LocalizeStringEvent gets the same key so that a later locale change
                        // re-renders this prompt, not whatever key it held before; RefreshString
                        // applies it immediately.
                        m_uiText.gameObject.GetComponent<LocalizeStringEvent>().StringReference =  new LocalizedString("Tooltips", "Click To Use_VR");
                        m_uiText.gameObject.GetComponent<LocalizeStringEvent>().RefreshString();
                    }
                    else
                    {
                        m_uiText.SetText(LocalizationUtil.GetLocalizedString("Tooltips", "Click To Use_Desktop"));
                        m_uiText.gameObject.GetComponent<LocalizeStringEvent>().StringReference = new LocalizedString("Tooltips", "Click To Use_Desktop");
                        m_uiText.gameObject.GetComponent<LocalizeStringEvent>().RefreshString();
                    }
                }
            }
        }

        private void HandHoverUpdate(Hand hand)
        {
            // This checks the current grab state rather than a grab start, so anchoring repeats on
            // every hovered frame while the pinch is held.
            if (hand.GetBestGrabbingType(GrabTypes.Pinch, false) == GrabTypes.Pinch)
            {
                var camera = hand.noSteamVRFallbackCamera;
                // Only the desktop fallback hand carries this camera, so a missing camera means
                // the user is in VR.
                if (!camera)
                {
                    AnchorPlayerOnSittableVR();
                }
                else
                {
                    AnchorPlayerOnSittableDesktop(camera.transform);
                }

            }
        }

        private void AnchorPlayerOnSittableVR()
        {
            // Falls back to this object's own position when no sitAnchor is assigned.
            UserManager.SetUserHMDPositionToSpecificPosition(sitAnchor? sitAnchor.transform.position : gameObject.transform.position);
        }

        private void AnchorPlayerOnSittableDesktop(Transform desktopCamera)
        {
            UserManager.SetUserHMDPositionToSpecificPosition(desktopCamera,sitAnchor? sitAnchor.transform.position : gameObject.transform.position);
        }


        private void OnHandHoverEnd(Hand hand)
        {
            hint?.SetActive(false);
        }
    }
}
