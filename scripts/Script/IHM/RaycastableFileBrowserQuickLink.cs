/*
 * Lets a file-browser quick link respond to VR hand hovering and raycast hovering by replaying
 * them as the pointer enter, click and exit calls its base class already handles. Every hook
 * returns early unless the component is enabled, its object is active in the hierarchy and the
 * player reports VR mode. Hover begin maps to enter and hover end maps to exit. A pinch released
 * while hovering, or a raycast click, becomes a left-button click.
 */
using Script.Interaction.SelectionSystem;
using UnityEngine;
using SimpleFileBrowser;
using UnityEngine.EventSystems;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;

namespace Script.IHM
{
    /// <summary>
    /// Unity adds both required components when this one is attached, so the object always carries
    /// them.
    /// </summary>
    [RequireComponent(typeof(DefaultSelectionnable))]
    [RequireComponent(typeof(BoxCollider))]
    public class RaycastableFileBrowserQuickLink : FileBrowserQuickLink
    {
        #region IHandHoverable implementation

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            if (!this.enabled || !this.gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
                return;

            // A new PointerEventData tied to the current event system is built on each call and
            // carries no position data.
            this.OnPointerEnter(new PointerEventData(EventSystem.current));
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            if (!this.gameObject.activeInHierarchy || !this.enabled || !VSPlayer.Instance.IsVRMode())
                return;

            // GetGrabEnding reports Pinch only on the frame the pinch is released, so holding a
            // pinch yields one click rather than one per frame.
            if (hand.GetGrabEnding(GrabTypes.Pinch) == GrabTypes.Pinch)
            {
                // The button is set to Left so the synthetic event reads as a primary click.
                PointerEventData eventData = new(EventSystem.current) { button = PointerEventData.InputButton.Left };

                // Call OnPointerClick
                this.OnPointerClick(eventData);
            }
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {

            if (!this.enabled || !this.gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
                return;

            this.OnPointerExit(new PointerEventData(EventSystem.current));
        }

        #endregion
        #region IRaycastHoverable implementation

        public virtual void OnRaycastHoverBegin()
        {    
            if (!this.enabled || !this.gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
                return;

            this.OnPointerEnter(new PointerEventData(EventSystem.current));

        }

        public virtual void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            if (!this.enabled || !this.gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
                return;

            PointerEventData eventData = new(EventSystem.current) { button = PointerEventData.InputButton.Left };

            // Call OnPointerClick
            this.OnPointerClick(eventData);
        }

        public virtual void OnRaycastHoverEnd()
        {
            if (!this.enabled || !this.gameObject.activeInHierarchy || !VSPlayer.Instance.IsVRMode())
                return;    
            
            this.OnPointerExit(new PointerEventData(EventSystem.current));

        }
        #endregion
    }
}
