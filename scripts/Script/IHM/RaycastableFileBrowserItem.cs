/*
 * Lets a file browser entry react to VR hands. Hand hover messages and hand raycast callbacks
 * become the inherited pointer enter, click and exit calls, each with a new PointerEventData on
 * the current EventSystem. Every handler returns early when the component is disabled, the object
 * is inactive in the hierarchy, or the player is not in VR mode, so these paths do nothing on
 * desktop. A click comes either from a pinch ending during a hand hover or from a raycast click,
 * and both are sent as left-button clicks.
 */
using SimpleFileBrowser;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using UnityEngine.EventSystems;
using Valve.VR.InteractionSystem;

namespace Script.IHM
{
    /// <summary>
    /// will make the hover highlight work when the button is an element of a scroll view
    /// </summary>
    [RequireComponent(typeof(DefaultSelectionnable))]
    [RequireComponent(typeof(BoxCollider))]
    public class RaycastableFileBrowserItem : FileBrowserItem
    {
        protected virtual void OnHandHoverBegin(Hand hand)
        {
            if (!enabled || !gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }
            
            OnPointerEnter(new PointerEventData(EventSystem.current));
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            if(!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!enabled || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            // GetGrabEnding reports the pinch only on the frame it is released, so holding a pinch
            // over the item gives one click, on release.
            if (hand.GetGrabEnding(GrabTypes.Pinch) == GrabTypes.Pinch)
            {
                PointerEventData clickEvent = new PointerEventData(EventSystem.current)
                {
                    button = PointerEventData.InputButton.Left,
                };

                OnPointerClick(clickEvent);
            }
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            if (!enabled || !gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            OnPointerExit(new PointerEventData(EventSystem.current));
        }

        public virtual void OnRaycastHoverBegin()
        {
            if (!enabled || !gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            OnPointerEnter(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// The raycast data is not read, so any raycast click on an enabled item in VR counts as a
        /// left click.
        /// </summary>
        public virtual void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            if (!enabled || !gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            PointerEventData clickEvent = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
            };

            OnPointerClick(clickEvent);
        }
        public virtual void OnRaycastHoverEnd()
        {
            if (!enabled || !gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            OnPointerExit(new PointerEventData(EventSystem.current));
        }
    }
}
