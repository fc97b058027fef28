using System.Collections.Generic;
using Script.Tools.InfobulleNova;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interfaces
{
    /**
     * Interface providing gizmo pinning and unpinning behaviour upon context menu toggle.
     */
    public interface IContextMenuGizmoable
    {
        /// <summary>
        /// Default members of an interface let any implementer reuse the show and hide gizmo logic.
        /// The implementer supplies the state and the objects.
        /// </summary>
        protected bool ShowingGizmo { get ; set; } 
        
        /**
         * Links games objects for gizmo manipulation when clicked on context menu show gizmo.
         */
        protected GameObject BtnShowGizmo { get; } 
        protected GameObject BtnHideGizmo { get; } 
        protected ObjectController ObjectController { get; } 
        protected GameObject MyselfAsGO { get; } 

        void OnToggleShowGizmo();
        void HandAttachedUpdate(Hand hand);


        /// <summary>
        /// Flips the state and the two buttons together, so exactly one of show and hide is active
        /// after each call.
        /// </summary>
        public void ExecuteToggleShowGizmo()
        {
            ShowingGizmo = !ShowingGizmo;
            BtnShowGizmo.SetActive(!ShowingGizmo);
            BtnHideGizmo.SetActive(ShowingGizmo);
            if (ShowingGizmo)
            {
                ShowGizmo();
                return;
            }

            DeleteGizmo();
        }

        /**
         * Creates and links the gizmo to the item.
         */
        private void ShowGizmo()
        {
            ObjectController.InitializeObjects(new List<GameObject> { MyselfAsGO });
            ObjectController.InitializeGizmo();
        }


        /**
         * Deletes the gizmo in and unlinks the item.
         */
        public void DeleteGizmo()
        {
            ObjectController.DestroyGizmo();
        }
        

        /// <summary>
        /// Moves the gizmo only while this object is the one held in the given hand.
        /// </summary>
        public void ExecuteHandAttachedUpdate(Hand hand)
        {
            if (hand.currentAttachedObject != MyselfAsGO) return;
            ObjectController.SetGizmoTransform();
        }


        /**
         * Forces gizmo to close when the item's context menu is closed.
         */
        public void ForceCloseGizmo()
        {
            // Goes through the toggle so that the buttons and the state are reset along with the
            // gizmo.
            if(ShowingGizmo) ExecuteToggleShowGizmo();
        }
    }
}
