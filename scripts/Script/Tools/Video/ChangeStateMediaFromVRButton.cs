/*
 * Relays hand hover on a button to ChangeStateMediaTablette, in VR mode only. Hover beginning or
 * continuing cancels any pending hide, and hover ending starts the delayed hide, so the media
 * controls stay visible while a hand is on the button.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Tools.Video
{
    public class ChangeStateMediaFromVRButton : MonoBehaviour
    {
        [SerializeField] private ChangeStateMediaTablette m_mediaTabletControl;
        
        public void OnHandHoverEnd(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                m_mediaTabletControl.StartHidingMedia();
            }
        }

        public void OnHandHoverUpdate(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                m_mediaTabletControl.StopHidingMedia();
            }
        }

        public void OnHandHoverBegin(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                m_mediaTabletControl.StopHidingMedia();
            }
        }
    }
}
