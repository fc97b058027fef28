using System;
using UnityEngine;

namespace Script.General.Managers
{
    [Serializable]
    public class PowerWallManager : VSGenericManager
    {
        private GlobalManager m_globalManager;

        [SerializeField]
        private GameObject m_tishLoggerPrefab;

        [SerializeField]
        private GameObject m_dTrackSourcePrefab;

        [SerializeField]
        private GameObject m_windowContainerPrefab;

        [SerializeField]
        private GameObject m_debugKeyboardActionInvokerPrefab;

        [SerializeField]
        private GameObject m_blindCameraSecondScreenPrefab;

        private GameObject m_powerWallGORoot;
        private GameObject m_windowContainerGO;
        private GameObject m_blindCameraSecondScreenGO;

        public bool m_activateDebugLogger = false;
        public bool m_activateDebugKeyboardActionInvoker = false;

        //-------Adjustable variables---------//
        private bool m_stereo3DScriptSwapEyesOrder = true;
        private float m_stereo3DScriptuserIPD = 9f;
        private float m_stereo3DScriptvirtualIPD = 17f;
        private Vector2 m_flystickRotationSpeed = new Vector2(65f, 38f);
        private float m_paletteSpawnDistance = .7f;
        private float m_montreSpawnDistance = .6f;
        private float m_tabletsCurrentMultiplicativeSizeFactor = 1f;
        //In case of using the setter outside unity
        private float m_tabletsOldMultiplicativeSizeFactor = .45f;
        private float m_fileBrowserDoubleClickDeltaTime = 1.5f;
        //--------------------//

        //-------Public Event that's subscribed to by the adjustable menu's sliders-------//
        //This way, both the slider in the adjustable menu and the change via the setters outside of the VE Unity application works, since both call the updates
        public event Action ActionPowerWallManagerIsInitialized;
        public event Action ActionPowerWallRefreshInfos;
        public event Action<float> ActionPowerWallReziseAllTablets;
        public event Action ActionPowerWallUpdateFileBrowerDoubleClickDeltaTime;
        //-------------------------------------------------//

        private bool m_doneOnceStartStereo3D;

        private Camera m_VRCamera;

        private Stereo3D m_stereo3DScript;

        private OffAxisCamera m_offAxisCameraScript;

        private KeyboardActivate3DStereo m_keyboardActivate3DStereoScript;

        private Valve.VR.InteractionSystem.BodyCollider m_bodyColliderScript;

        private Transform m_powerwallCamHolder;

        /// <summary>
        /// Registers itself with the global manager at construction, before Initialize is called.
        /// </summary>
        public PowerWallManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);
        }

        //-------Getters-------//
        public Vector2 FlystickRotationSpeed
        {
            get { return m_flystickRotationSpeed; }
        }

        public Transform PowerwallCamHolder
        {
            get { return m_powerwallCamHolder; }
        }

        public float PaletteSpawnDistance
        {
            get { return m_paletteSpawnDistance; }
        }

        public float MontreSpawnDistance
        {
            get { return m_montreSpawnDistance; }
        }

        public float TabletsCurrentMultiplicativeSizeFactor
        {
            get { return m_tabletsCurrentMultiplicativeSizeFactor; }
        }

        public float FileBrowserDoubleClickDeltaTime
        {
            get { return m_fileBrowserDoubleClickDeltaTime; }
        }
        //-------------------//

        public override void Initialize()
        {
            CreationOfGOs();

            Initialized = true;

            // If the player has already started, its start event will not fire again, so notify at
            // once instead of subscribing.
            if (VSPlayer.Instance.IsInitialized)
            {
                OnVSPlayerInitiated();
            }
            else
            {
                VSPlayer.OnAfterStart += OnVSPlayerInitiated;
            }
        }

        private void OnVSPlayerInitiated()
        {
            //Notify that I'm fully initialized
            ActionPowerWallManagerIsInitialized?.Invoke();
        }

        public override void Destroy()
        {
            // Unsubscribing is harmless when Initialize notified directly and never subscribed.
            VSPlayer.OnAfterStart -= OnVSPlayerInitiated;

            Initialized = false;
        }

        private void CreationOfGOs()
        {
            //Creation of supplementary debug logger GO (that will be put in the inspector of the next line)
            m_powerWallGORoot = new GameObject("TSH_PowerWall_Root");

            //For debug: Activate Debug Logger that prints to the powerwall
            if (m_activateDebugLogger)
            {
                GameObject.Instantiate(m_tishLoggerPrefab, m_powerWallGORoot.transform);
            }

            //Creation of mandatory GOs of Power Wall functionality
            // Droplet prefab is found and needed by the window container
            GameObject.Instantiate(m_dTrackSourcePrefab, m_powerWallGORoot.transform);
            // Instantiated under the root; later moved under the rig when the power wall starts.
            m_windowContainerGO = GameObject.Instantiate(m_windowContainerPrefab, m_powerWallGORoot.transform);
            m_blindCameraSecondScreenGO = GameObject.Instantiate(m_blindCameraSecondScreenPrefab, m_powerWallGORoot.transform);
            // Kept inactive until the power wall starts, and deactivated again on stop.
            m_blindCameraSecondScreenGO.SetActive(false);

            //For debug: Keyboard-based input instead of relying on the flystick (useful when being in the office)
            if (m_activateDebugKeyboardActionInvoker)
            {
                GameObject.Instantiate(m_debugKeyboardActionInvokerPrefab, m_powerWallGORoot.transform);
            }
        }

        /// <summary>
        /// Can be called again after StopPowerWall; the existing holder is reused rather than
        /// created again.
        /// </summary>
        public void AddPowerWallScriptsToVRCamera()
        {
            //Create a new GO that holds an offset to put the camera at. This is used since the CAVE system origin is facing another direction compared to the unity origin.
            if (m_powerwallCamHolder == null)
            {
                m_powerwallCamHolder = new GameObject("PowerWallCamHolder").transform;
            }

            //Get the VRCamera from the VSPlayer
            m_VRCamera = VSPlayer.Instance.GetMainVrCamera();

            //Copy the values from the original camera position in the hierarchy to save position for when exiting Power Wall mode
            Transform camOriginalGOTransform = m_VRCamera.transform;
            //Place itself in the original cam place
            m_powerwallCamHolder.parent = VSPlayer.Instance.rigSteamVR.transform;
            // The holder takes the camera's current local pose before the camera is reparented
            // under it, so the camera keeps its place on the rig.
            m_powerwallCamHolder.SetLocalPositionAndRotation(camOriginalGOTransform.localPosition, camOriginalGOTransform.localRotation);

            // Parent of the original camera is now the camera holder
            m_VRCamera.transform.parent = m_powerwallCamHolder;

            //Refer to the body collider script of the Vr camera, and reattach it to the camera holder 
            m_bodyColliderScript = VSPlayer.Instance.rigSteamVR.GetComponentInChildren<Valve.VR.InteractionSystem.BodyCollider>();
            // The body collider follows the holder while in power wall mode; StopPowerWall points
            // it back at the head.
            m_bodyColliderScript.TrackedTransform = m_powerwallCamHolder;

            //Copy the following configuration from the OffAxisPerspective Monobehaviour:
            m_VRCamera.allowHDR = false;
            m_VRCamera.usePhysicalProperties = true;
            m_VRCamera.focalLength = 16.6861f; // Lower value => higher FOV (perspective vs PowerWall)

            //This MUST be active and added to the used main VR camera, since otherwise the SteamVR camera rendering the non-stereo only left eye will not render the HUD for it!
            //(It won't render all other GOs labeled as HUD either, but these are currently too unimportant to bother dealing with.)
            int hudMask = LayerMask.NameToLayer("HUDOverlay");
            // NameToLayer returns -1 when the layer is not defined; shifting by -1 would set the
            // wrong bit.
            if (hudMask != -1)
            {
                // Only adds the HUD bit; the other layers already in the mask stay as they are.
                m_VRCamera.cullingMask = m_VRCamera.cullingMask | (1 << hudMask); // adds 'HUD' layer to all that are currently supposed to render
            }

            //Add the Stereo3D script and set values, most of them are hard-coded since when working with power wall, the Monobehaviour script should not be included...
            m_stereo3DScript = m_VRCamera.gameObject.GetComponent<Stereo3D>();
            //Activate the 3D streaming
            m_stereo3DScript.S3DEnabled = true;
            //Use this 3D mode
            m_stereo3DScript.method = Stereo3D.Method.PowerWallSideBySideHalfFractal;
            // 96dpi (Defaultwert für Windows, MacOs hat ein anderes aber sehr ähnliches System für eine höher Qualität 100dpi)
            m_stereo3DScript.PPI = 96f;
            //Deal with user editable values
            UpdateStereo3DUserEditableValues();

            //Parenting of animated GO to parent GO
            m_windowContainerGO.transform.parent = VSPlayer.Instance.rigSteamVR.transform;

            //Set animated GO to position
            Vector3 newPosition = new Vector3(0f, 1.6f, 0);
            Quaternion newRotation = Quaternion.identity;
            m_windowContainerGO.transform.SetLocalPositionAndRotation(newPosition, newRotation);
            // Zero depth on the window container; the x and y values set the window width and
            // height used by the off-axis camera.
            m_windowContainerGO.transform.localScale = new Vector3(4.269f, 2.402f, 0);

            //Add OffAxisPerspective script to the main system
            m_offAxisCameraScript = m_VRCamera.gameObject.GetComponent<OffAxisCamera>();
            //Check if there is allready an offAxis script, if there is none we create one to replace the script
            if (m_offAxisCameraScript == null)
                m_offAxisCameraScript = m_VRCamera.gameObject.AddComponent<OffAxisCamera>();
            //If the off-axis Script is not enabled, we enable it again
            if(!m_offAxisCameraScript.enabled)
            {
                m_offAxisCameraScript.enabled = true;
            }
            //Set the anchor object to the created GO
            m_offAxisCameraScript.windowTransform = m_windowContainerGO.transform;

            //Add Allow Keyboard activation for S3D script
            m_keyboardActivate3DStereoScript = m_VRCamera.gameObject.GetComponent<KeyboardActivate3DStereo>();
            //Check if there is allready a KeyboardActive Script, if there is none we create one to replace the script
            if (m_keyboardActivate3DStereoScript == null)
                m_keyboardActivate3DStereoScript = m_VRCamera.gameObject.AddComponent<KeyboardActivate3DStereo>();

            m_keyboardActivate3DStereoScript.ScriptStereo3D = m_stereo3DScript;

            //Initialize the blind second Camera
            m_blindCameraSecondScreenGO.SetActive(true);
            m_stereo3DScript.BlindCameraSecondScreen = m_blindCameraSecondScreenGO.GetComponent<Camera>();
            // The blind camera must be active and assigned before the second screen is activated.
            m_stereo3DScript.ActivateSecondScreen();
        }

        public Transform GetWindowContainer()
        {
           return m_windowContainerGO.transform; 
        }

        public void StopPowerWall()
        {
            m_blindCameraSecondScreenGO.SetActive(false);

            // The update middleware is stopped
            TurnOffPowerWallStreaming();

            // Disable the script for lerping if it was not destroyed
            if (m_offAxisCameraScript != null)
            {
                m_offAxisCameraScript.enabled = false;
            }

            //Set back animated GO to base position
            if (m_windowContainerGO != null)
            {
                m_windowContainerGO.transform.parent = VSPlayer.Instance.rigSteamVR.transform;
                m_windowContainerGO.transform.localRotation = Quaternion.identity;
            }

            //Set back the default rendering camera to default parent
            if(m_VRCamera != null)
            {
                //Adjustment of it's Components to default selection
                m_VRCamera.allowHDR = true;
                m_VRCamera.usePhysicalProperties = false;

                //Deativate the HUD layer of the VR camera
                int hudMask = LayerMask.NameToLayer("HUDOverlay");
                if (hudMask != -1)
                {
                    // Clears only the HUD bit, undoing the OR used when the power wall starts.
                    m_VRCamera.cullingMask = m_VRCamera.cullingMask & ~(1 << hudMask); // removes 'HUD' layer 
                }
       
                //Replace the VR camera to it's main place
                m_VRCamera.transform.parent = VSPlayer.Instance.rigSteamVR.transform;
                m_VRCamera.transform.localRotation = Quaternion.identity;
                // Cleared so a second stop skips restoring a camera that is no longer in power
                // wall mode.
                m_VRCamera = null;
            }

            //Reposition the holder of the Camera & the Body collider
            if (m_powerwallCamHolder != null)
            {
                m_powerwallCamHolder.parent = VSPlayer.Instance.rigSteamVR.transform;
                m_powerwallCamHolder.localRotation = Quaternion.identity;
            }
            if(m_bodyColliderScript != null)
            {
                m_bodyColliderScript.TrackedTransform = m_bodyColliderScript.head;
            }
            
            //Set back to standing position after using the PowerWall
            VSPlayer.Instance.rigSteamVR.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            VSPlayer.Instance.ResetVerticalOrientationPowerWall();
        }

        public void TurnOnPowerWallStreaming()
        {
            // Assumes AddPowerWallScriptsToVRCamera has already run, since the Stereo3D reference
            // is null until then.
            m_stereo3DScript.enabled = true;

            //If it's the first time, the script hasn't yet been calculated once for FPS feeding...
            //Then it would call this script ouside the DLL and get confused...
            //Since we LATE enable this script.
            if (m_doneOnceStartStereo3D)
            {
                m_stereo3DScript.StartCoroutineCallPluginAtEndOfFrames();
            }
            else
            {
                m_doneOnceStartStereo3D = true;
            }
            
            UpdateStereo3DUserEditableValues();
        }

        public void TurnOffPowerWallStreaming()
        {
            // Assumes AddPowerWallScriptsToVRCamera has already set the Stereo3D reference; before
            // that this throws.
            m_stereo3DScript.StopCoroutineCallPluginAtEndOfFrames();
            m_stereo3DScript.enabled = false;
        }

        public void ChangeUserIPD(float newUserIPDValue)
        {
            m_stereo3DScriptuserIPD = newUserIPDValue;
            UpdateStereo3DUserEditableValues();
        }

        public void ChangeVirtualIPD(float newVirtualIPDValue)
        {
            m_stereo3DScriptvirtualIPD = newVirtualIPDValue;
            UpdateStereo3DUserEditableValues();
        }

        public void ChangeSwapEyesOrder(bool isOn)
        {
            m_stereo3DScriptSwapEyesOrder = isOn;
            UpdateStereo3DUserEditableValues();
        }

        private void UpdateStereo3DUserEditableValues()
        {
            // Values set before the camera is prepared are only stored, and are applied once the
            // Stereo3D reference is set.
            if (m_stereo3DScript != null)
            {
                // Fixed off so the stored userIPD value is the one in use.
                m_stereo3DScript.matchUserIPD = false;
                m_stereo3DScript.swapLR = m_stereo3DScriptSwapEyesOrder;
                m_stereo3DScript.userIPD = m_stereo3DScriptuserIPD;
                m_stereo3DScript.virtualIPD = m_stereo3DScriptvirtualIPD;
            }
        }

        public void ChangeVerticalRotationSpeed(float newVerticalRotationSpeedValue)
        {
            m_flystickRotationSpeed.y = newVerticalRotationSpeedValue;
        }

        public void ChangeHorizontalRotationSpeed(float newHorizontalRotationSpeedValue)
        {
            m_flystickRotationSpeed.x = newHorizontalRotationSpeedValue;
        }

        public void ChangePaletteDistance(float newPaletteZDistanceValue)
        {
            m_paletteSpawnDistance = newPaletteZDistanceValue;
        }

        public void ChangeMontreDistance(float newMontreZDistanceValue)
        {
            m_montreSpawnDistance = newMontreZDistanceValue;
        }

        public void ChangeFingerSizeMultiplierMontreDistance(float newMultiplier)
        {
            VSPlayer vsPlayer = VSPlayer.Instance;

            //Casted to VSHand to avoid the need for users to include the dll in their projects
            VS.Interaction.VSHand rightHand = vsPlayer.rightHand as VS.Interaction.VSHand;
            VS.Interaction.VSHand leftHand = vsPlayer.leftHand as VS.Interaction.VSHand;

            // Throws if either hand is not a VSHand, since the cast then yields null.
            rightHand.SetFingerJointHoverRadiusMultiplier(newMultiplier);
            leftHand.SetFingerJointHoverRadiusMultiplier(newMultiplier);
        }

        public void ChangeTabletsSizeMultiplierMontreDistance(float newMultiplier)
        {
            m_tabletsCurrentMultiplicativeSizeFactor = newMultiplier;
            
            // The factor passed on is relative, new over previous, so tablets already scaled by
            // the old factor reach the new one. Example: old 0.45, new 0.9 gives 2, doubling each
            // tablet. A zero multiplier would make the next division by zero.
            ActionPowerWallReziseAllTablets?.Invoke(m_tabletsCurrentMultiplicativeSizeFactor / m_tabletsOldMultiplicativeSizeFactor);
            // Must follow the invoke, otherwise the ratio sent would always be 1.
            m_tabletsOldMultiplicativeSizeFactor = m_tabletsCurrentMultiplicativeSizeFactor;
        }

        public void ChangeFileBrowserDoubleClickDeltaTime(float newDeltaTime)
        {
            m_fileBrowserDoubleClickDeltaTime = newDeltaTime;
            ActionPowerWallUpdateFileBrowerDoubleClickDeltaTime?.Invoke();
        }

        public void InvokeActionPowerWallRefreshInfos()
        {
            ActionPowerWallRefreshInfos?.Invoke();
        }
    }
}
