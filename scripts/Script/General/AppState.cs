/*
 * Holds the application's current display mode in one static field and switches it, running side
 * effects for each mode. SetApplicationMode changes the skybox for point-cloud and white-room
 * modes and prepares the player for panoramic mode. It raises the photo-mode exit event when
 * leaving panoramic mode, then stores the new mode, raises OnChange and has the player send its
 * latest description. Listeners of OnChange therefore already see the new value through
 * GetApplicationMode. The two initialization methods only log, before and after the first scene
 * loads.
 */
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Script.General
{
    public static class AppState
    {
        public enum PossibleStates { IDLING, POINT_CLOUD_MODE, WHITE_ROOM, PANORAMIC_VIEW_MODE, WHITE_ROOM_TARGET_LOAD, DETECTED_SURFACE_TARGET_LOAD, UndefinedOrNone }

        public static event Action OnChange;
        public static event Action OnEnterPhotoMode;

        public static event Action OnExitPhotoMode;

        /// <summary>
        /// Starts in WHITE_ROOM without going through SetApplicationMode, so the initial value
        /// causes no skybox change and raises no events.
        /// </summary>
        private static PossibleStates s_mode = PossibleStates.WHITE_ROOM;
        public static readonly string s_nameOfLifeSizePremises = "Locaux Reel";
        public static readonly string s_nameOfMiniaturePremises = "Locaux Miniature";

        public static PossibleStates GetApplicationMode()
        {
            return s_mode;
        }

        public static PossibleStates GetApplicationModeInRealTime(GameObject go)
        {
            // The mode is judged by distance alone. Any position farther than 50 units from this
            // fixed point counts as point-cloud mode, and anything within it counts as the white
            // room. No other mode is ever returned.
            Vector3 origin = new Vector3(-974.2588f, -999.4799f, -990.4f);

            if (Vector3.Distance(go.transform.position, origin) > 50f)
            {
                return PossibleStates.POINT_CLOUD_MODE;
            }
            else
            {
                return PossibleStates.WHITE_ROOM;
            }
        }

        public static void SetApplicationMode(PossibleStates newState, bool changeSkyboxMaterial = true, Material skybox = null)
        {
            if (newState == PossibleStates.POINT_CLOUD_MODE)
            {
                if (changeSkyboxMaterial)
                {
                    RenderSettings.skybox = skybox;
                }
            }
            else if (newState == PossibleStates.WHITE_ROOM)
            {
                RenderSettings.skybox = GlobalManager.Instance.DefaultHomeSkybox;
            }
            else if (newState == PossibleStates.PANORAMIC_VIEW_MODE)
            {
                // The entry event is raised before the player is locked and its ghost position is
                // started at the current position.
                OnEnterPhotoMode?.Invoke();
                VSPlayer.Instance.RestartPhotoModeFaderCamera();
                VSPlayer.Instance.OverrideTutorialLandmarkMaxRadiusAllowedWhenFixed = true;
                VSPlayer.Instance.LockAtCurrentPosition();
                VSPlayer.Instance.StartGhostPositionAtCurrentPosition();
            }

            // s_mode still holds the old mode here, so the exit event fires only on a real
            // transition out of panoramic mode. Setting panoramic mode again repeats the entry
            // steps but not the exit.
            if (newState != PossibleStates.PANORAMIC_VIEW_MODE && s_mode == PossibleStates.PANORAMIC_VIEW_MODE)
            {
                OnExitPhotoMode?.Invoke();
            }

            s_mode = newState;

            OnChange?.Invoke();

            VSPlayer.Instance.SendUserLatestDescription();
        }

        //
        // AUTO-LAUNCHERS
        //



        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void AppInitialization()
        {
            Debug.Log("App initialization...");
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void SceneInitialization()
        {
            Debug.Log("Scene initialization...");
        }
    }
}
