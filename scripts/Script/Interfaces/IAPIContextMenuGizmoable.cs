/*
 * Default interface methods let an implementing object show, hide and track a transform gizmo
 * through an ObjectController, using the protected properties the class supplies. Toggling swaps
 * which of the two buttons is active and creates or destroys the gizmo, and the hand update keeps
 * the gizmo on the object while a hand holds it.
 */
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.Tools.InfobulleNova;
namespace Script.Interfaces
{
    /// <summary>
    /// Interface to use on an Interactable object to handle its rotation and translation gizmo.
    /// This is a complete implementation to use in combination with an Interactable (SteamVR) to have a Gizmo available via API context Menu
    /// </summary>
    public interface IAPIContextMenuGizmoable
    {
        #region Gizmo
        protected bool ShowingGizmo { get; set; }
        protected GameObject BtnShowGizmo { get; }
        protected GameObject BtnHideGizmo { get; }
        protected ObjectController ApiObjectController { get; }
        protected GameObject MyselfAsGO { get; }
        #endregion

        void OnToggleShowGizmo();
        void HandAttachedUpdate(Hand hand);

        #region Gizmo Related
        /// <summary>
        /// Implementation to use in OnToggleShowGizmo()
        /// !toggling! showgizmo and delete or instantiate it.
        /// !contextmenu! providers
        /// </summary>
        public void ExecuteToggleShowGizmo()
        {
            // The flag flips first, so the button left visible is the one for the opposite action.
            ShowingGizmo = !ShowingGizmo;
            BtnShowGizmo.SetActive(!ShowingGizmo);
            BtnHideGizmo.SetActive(ShowingGizmo);
            if (ShowingGizmo)
            {
                ShowGizmo();
            }
            else
            {
                DeleteGizmo();
            }
        }

        private void ShowGizmo()
        {
            // Only this object is registered with the controller before the gizmo is created.
            ApiObjectController.InitializeObjects(new System.Collections.Generic.List<GameObject>() { MyselfAsGO });
            ApiObjectController.InitializeGizmo();
        }

        public void DeleteGizmo()
        {
            ApiObjectController.DestroyGizmo();
        }

        public void ExecuteHandAttachedUpdate(Hand hand)
        {
            // Nothing happens unless this particular hand holds this object.
            if (hand.currentAttachedObject == MyselfAsGO)
            {
                ApiObjectController.SetGizmoTransform();
            }
        }
        #endregion
    }
}
