/*
 * Shows or hides a media control panel by scaling it between its original scale and zero.
 * ShouldShow is the wanted state and Showing the applied one, and Update writes the scale only
 * when they differ. On desktop the wanted state comes from a mouse raycast each frame. In VR, hand
 * hover sets it and a two-second coroutine clears it; hover begin and StopHidingMedia cancel that
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Interaction;

namespace Script.Tools.Video
{
    public class ChangeStateMediaTablette : MonoBehaviour
    {
        [SerializeField] public GameObject m_mediaController;
        [SerializeField] public Collider m_colliderToPick;
        [SerializeField] private VSHand m_leftVSHand;
        [SerializeField] private VSHand m_rightVSHand;
        private Vector3 m_displayedSize;
        private bool Showing;
        private bool ShouldShow;
        private Ray ray;
        private RaycastHit[] hits;
        
        private void Awake()
        {
            // The scale the controller has at load time is the one restored each time it is shown.
            m_displayedSize = m_mediaController.transform.localScale;
        }

        private void Update()
        {
            // On desktop, ShouldShow is worked out again each frame from a mouse raycast. In VR, it is
            // set only by hover events and the hide timer.
            if (!VSPlayer.Instance.IsVRMode())
            {
                // Without a mouse or a main camera this returns before the scale check, leaving
                // the panel as it is.
                if (!Input.mousePresent || !Camera.main)
                {
                    return;
                }
                ray = Camera.main.ScreenPointToRay(InputManager.Instance.MousePosition);
                // Every hit up to 1000 units is checked, so the panel counts as pointed at even
                // when another collider is in front.
                hits = Physics.RaycastAll(ray, 1000);
                
                ShouldShow = false;
                for (var i = 0; i < hits.Length; i++)
                {
                    var hit = hits[i];
                    var currentCollider = hit.collider;
                    
                    if (currentCollider == m_colliderToPick || currentCollider.gameObject.name.Contains("PanelVideoPlayerTest"))
                    {
                        ShouldShow = true;
                    }
                }
            }

            // Both flags start false, so the scale is first changed only after ShouldShow becomes
            // true.
            if (ShouldShow && !Showing)
            {
                Showing = true;
                m_mediaController.transform.localScale = m_displayedSize;
            }
            else if (Showing && !ShouldShow)
            {
                Showing = false;
                m_mediaController.transform.localScale = Vector3.zero;
            }        
        }

        public void ChangeStateTablet() 
        {
            ShouldShow = false;
        }

        public void OnHandHoverEnd(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                StartCoroutine(HideMediaController());
            }
        }

        public void OnHandHoverUpdate(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                StopCoroutine(HideMediaController());
            }
        }

        IEnumerator HideMediaController()
        {
            // After two seconds the panel is marked to hide; Update applies the zero scale on the
            // next frame.
            yield return new WaitForSeconds(2f);
            ChangeStateTablet();
        }

        private void OnHandHoverBegin(Hand hand)
        {
            ShouldShow = true;
            // Stops every coroutine on this component; in this class those are only pending hide
            // timers.
            StopAllCoroutines();
        }

        public void StopHidingMedia()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                StopAllCoroutines();
            }
        }

        public void StartHidingMedia()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                StartCoroutine(HideMediaController());
            }
        }
    }
}
