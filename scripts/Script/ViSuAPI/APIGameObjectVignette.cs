/*
 * Turns one API object (sensor, signal, camera, light or audio source) into a list entry with
 * edit, teleport, delete and visibility buttons. SetObjectReference finds the object's IApiObject
 * and labels the entry "id : name". For the five savable types it binds TargetObject to the
 * serializable item and subscribes to its name and visibility events. Pool copies made through
 * SetPoolReference reuse the pooled entry's holder but skip the visibility subscription. Deletion
 * is disabled for objects that belong to a network workspace.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Script.General.Managers;
using Script.Vignettes;
using Script.AbstractClasses;
using ViSuSerializing;
using Script.Formation.Data;
using Script.Interfaces;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class APIGameObjectVignette : ViewportVignettes
    {
        [SerializeField]
        private GameObject m_eyeEnabledIcon;

        [SerializeField]
        private GameObject m_eyeDisabledIcon;

        [SerializeField]
        private VRButton m_deleteButton;

        public APIGameObjectVignette RefPoolAPIGameObjectVignette
        {
            get => m_refPoolAPIGameObjectVignette;
            set => m_refPoolAPIGameObjectVignette = value;
        }

        private APIGameObjectVignette m_refPoolAPIGameObjectVignette;
        private Script.Vignettes.GameObjectHolderForVignette m_objectHolder;
        private IApiObject m_apiObject;

        public IApiObject ApiObject => m_apiObject;

        public GameObjectHolderForVignette ObjectHolder => m_objectHolder;

        public void ButtonEditTarget()
        {
            // Editing works only when the owning menu is an APIConnectionMenu; otherwise the
            // button does nothing.
            if (m_menu is APIConnectionMenu apiMenu)
            {
                apiMenu.OpenEditionTab(m_apiObject);
            }
        }

        public void SetVisibility(bool isVisible)
        {
            // Sets the eye icons directly and does nothing if either icon is unassigned.
            if (m_eyeDisabledIcon != null && m_eyeEnabledIcon != null)
            {
                m_eyeEnabledIcon.SetActive(isVisible);
                m_eyeDisabledIcon.SetActive(!isVisible);
            }
        }

        /// <summary>
        /// With a collider, the spot is computed from its bounds and the player faces the bounds'
        /// center. Without one, the player stands 1.5 units behind the object along its forward
        /// axis: an object at (0,0,0) facing +Z puts the player at (0,0,-1.5).
        /// </summary>
        public override void ButtonTeleportToTarget()
        {
            Collider col = m_objectHolder.GOReference.GetComponent<Collider>();
            if (col)
            {
                Bounds bounds = col.bounds;
                var bestPosition = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(bounds, bounds.center);
                GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(bestPosition, bounds.center, m_objectHolder.GOReference.gameObject, m_labelVignetteNameToDisplay.text, m_apiObject.GetAppState());
                return;
            }

            var position = m_objectHolder.GOReference.transform.position;
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(position - m_objectHolder.GOReference.transform.forward.normalized * 1.5f, position, m_objectHolder.GOReference.gameObject, m_labelVignetteNameToDisplay.text, m_apiObject.GetAppState());
        }

        public override void ConfirmDeleteTarget()
        {
            // Session removal and world cleanup run before the GameObject is destroyed, and only
            // for savable objects.
            APISavableObject apiSavableObject = m_objectHolder.GOReference.GetComponent<APISavableObject>();
            
            if (apiSavableObject)
            {
                apiSavableObject.RemoveFromSessionManager();
                apiSavableObject.OnWorldDestruction();
            }

            Destroy(m_objectHolder.GOReference);
        }

        public void SetObjectReference(GameObjectHolderForVignette target)
        {
            m_objectHolder = target;
            // Searches children first and falls back to the root object itself.
            m_apiObject = m_objectHolder.GOReference.GetComponentInChildren<IApiObject>() ?? m_objectHolder.GOReference.GetComponent<IApiObject>();

            // Produces labels such as "3 : Camera 3".
            SetLabelName(m_apiObject.GetId() + " : " + m_objectHolder.GOReference.name);
            APISavableObject apiSavableObject = null;
            // Any other type leaves apiSavableObject null, and the raw API object becomes the
            // target.
            switch (m_apiObject.GetAPIType())
            {
                case APIObjectType.Sensor:
                    apiSavableObject = (APISensor)m_apiObject;
                    break;
                case APIObjectType.Signal:
                    apiSavableObject = (APISignal)m_apiObject;
                    break;
                case APIObjectType.Camera:
                    apiSavableObject = (APICamera)m_apiObject;
                    break;
                case APIObjectType.Light:
                    apiSavableObject = (APILight)m_apiObject;
                    break;
                case APIObjectType.AudioSource:
                    apiSavableObject = (AudioSourceObjectBehaviour)m_apiObject;
                    break;
            }

            if (apiSavableObject != null)
            {
                RvDEItemAPI tempItem = apiSavableObject.ToItem();
                tempItem.OnNameChanged += RefreshName;
                // Only the entry that is not the pool copy follows visibility events; a pool copy
                // refreshes its icons in OnEnable.
                if (this != RefInPool)
                {
                    tempItem.OnVisibilityChange += RefreshEyeIcons;
                }

                TargetObject = tempItem;
            }
            else
            {
                TargetObject = m_apiObject;
            }

            // Objects from a network workspace cannot be deleted from this entry.
            m_deleteButton.interactable = !(m_apiObject.ApiWorkspaceV2 is NetworkApiWorkspace);
        }

        public override void SetInteractableButtons(bool areInteractable)
        {
            foreach (var button in m_listButtonsToBlockOnConfirmationWindowPresent)
            {
                if (button == null) continue;

                // An open confirmation window disables every listed button. Otherwise the buttons
                // follow areInteractable, but delete stays off for network objects.
                if (m_isConfirmationWindowPresent)
                {
                    button.interactable = false;
                }
                else
                {
                    button.interactable = areInteractable && (button != m_deleteButton || !(m_apiObject.ApiWorkspaceV2 is NetworkApiWorkspace));
                }
            }
        }

        public void SetMenu(MenuVignettable newMenu)
        {
            m_menu = newMenu;
        }

        public void SetPoolReference(APIGameObjectVignette vignetteInPool)
        {
            // The pool reference must be set before SetObjectReference, which compares against
            // RefInPool to skip the visibility subscription.
            RefInPool = vignetteInPool;
            SetObjectReference(vignetteInPool.ObjectHolder);
        }

        /// <summary>
        /// Resyncs the label and eye icons every time the entry is shown.
        /// </summary>
        void OnEnable()
        {
            RefreshName();
            RefreshEyeIcons();
        }

        void RefreshName()
        {
            // Only savable objects are relabelled, and the label is rewritten only when the text
            // actually differs.
            if (m_apiObject is APISavableObject apiWaypointSavableObject)
            {
                string newName = apiWaypointSavableObject.GetId() + " : " + apiWaypointSavableObject.name;
                if (m_labelVignetteNameToDisplay.text != newName)
                {
                    SetLabelName(newName);
                }
            }
        }

        private void OnDestroy()
        {
            // Both handlers are removed; removing the visibility handler a pool copy never added
            // does nothing.
            if (TargetObject is RvDEItemAPI api)
            {
                api.OnNameChanged -= RefreshName;
                api.OnVisibilityChange -= RefreshEyeIcons;
            }
        }

        void RefreshEyeIcons()
        {
            var b = this;
            // Unity's null check is true for a destroyed vignette still subscribed. It
            // unsubscribes itself and returns before touching its icons.
            if (!b)
            {
                MonoBehaviour.print("[Vignette] Should not be "+b+", "+TargetObject);
                if (TargetObject is RvDEItemAPI target)
                {
                    target.OnVisibilityChange -= RefreshEyeIcons;
                }
                return;
            }
            if (TargetObject is RvDEItemAPI target2)
            {
                m_eyeEnabledIcon.SetActive(target2.Visible);
                m_eyeDisabledIcon.SetActive(!target2.Visible);
            }
        }

        public override void ButtonToggleTargetVisibility()
        {
            if (TargetObject is RvDEItemAPI target)
            {
                var visibilityHolder = target.GetGameObject();
                // Toggles only while the item's GameObject exists; the icons update through
                // OnVisibilityChange.
                if (visibilityHolder)
                {
                    target.Visible = !target.Visible;
                }
            }
        }
    }
}
