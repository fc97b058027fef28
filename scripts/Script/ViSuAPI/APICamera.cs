/*
 * Places an in-world camera that renders into its own 1024x1024 render texture, shows that image
 * on a preview material, and draws its view frustum after the player's current camera renders.
 * Update counts down to the next frame at the API manager's penalized frame rate. When the preview
 * is open or any screen shows this camera, it asks the manager to queue the camera for rendering.
 * SetActivationStatus switches between steady rendering, no rendering with the texture released,
 * and a coroutine that flickers between the two. Name, description, FOV and miniature edits go to
 * the session through Item, which ToItem creates lazily. Formation episode events hide and show
 * the canvas and frustum unless the representation is locked.
 */
using UnityEngine;
using System.Collections;
using System;
using Script.Formation.Data;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interfaces;
using Script.PointCloudDisplay;
using Script.Tools.InfobulleNova;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Valve.VR.InteractionSystem;
using ViSuSerializing;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class APICamera : APISavableObject, IAPIContextMenuGizmoable
    {
        [SerializeField]
        private Camera m_camera;

        [SerializeField]
        private RawImage m_imagePreview;

        [SerializeField]
        private Material m_originalMaterial;

        [SerializeField]
        private GameObject m_contextualMenu;

        [SerializeField]
        private GameObject m_miniature;

        [SerializeField]
        private GameObject m_canvas;

        [SerializeField]
        private DefaultSelectionnable m_defaultSelectionnable;

        [SerializeField]
        private Material m_frustumMaterial;

        [SerializeField]
        private APICameraPanelBehaviour m_fastEditionPanel;

        [SerializeField]
        private PushingButtonBehaviour m_pushingButton;

        [SerializeField]
        private APIContextualMenuFacePlayerOnEnable m_APIContextualMenuFacePlayerOnEnable;

        [SerializeField]
        private GameObject m_btnShowGizmo;

        [SerializeField]
        private GameObject m_btnHideGizmo;

        [SerializeField]
        private ObjectController m_apiObjectController;
        
        /// <summary>
        /// Seconds left before the next render request; Update subtracts deltaTime and adds one
        /// frame period when it reaches zero.
        /// </summary>
        private float m_timeSUntilNextFrame;

        /// <summary>
        /// Per-instance copy of m_originalMaterial made in Start, so binding this camera's render
        /// texture to it leaves the shared material untouched.
        /// </summary>
        private Material m_imageMaterial;

        public bool IsRendering => m_isRendering;

        private FrustumDefinition m_frustumDef;
        private RenderTexture m_renderTexture;

        private float m_fov;

        /// <summary>
        /// Setting Fov updates the Unity camera and raises the static OnFovChanged; it does not
        /// touch the session, which SetFov and the panel's Save do afterwards.
        /// </summary>
        public float Fov { 
            get => m_fov;
            set {
                m_fov = value;
                m_camera.fieldOfView = m_fov;
                OnFovChanged?.Invoke(this);
            }
        }
            
        [SerializeField]
        private bool m_displayFov = true;

        /// <summary>
        /// Serialized default only; Update overwrites it with the manager's penalized rate whenever
        /// the preview or a screen shows this camera.
        /// </summary>
        [SerializeField]
        private float m_frameRate = 5;

        private string m_description;
        /// <summary>
        /// Setting the description notifies the API manager that the savable object list changed,
        /// so listings can refresh.
        /// </summary>
        public string Description { 
            get => m_description;
            set {
                m_description = value;
                GlobalManager.Instance.APIManager.OnChangeToListSavableObject();
            }
        }

        /// <summary>
        /// Serializable session record; stays null until ToItem runs, which is why the Set* methods
        /// skip UpdateSession while it is null.
        /// </summary>
        public RvDECameraItem Item;

        private bool m_isMiniatureIcon;

        public bool IsMiniatureIcon
        {
            get => m_isMiniatureIcon;
            set => m_isMiniatureIcon = value;
        }

        /// <summary>
        /// Starts true; Inactive status clears it and the flicker coroutine toggles it; Update
        /// queues the camera only while it is true.
        /// </summary>
        private bool m_isRendering=true;

        private bool m_showingGizmo = false;

        /// <summary>
        /// While true, HideRepresentation and ShowRepresentation return without changing anything,
        /// so formation events cannot toggle the display.
        /// </summary>
        private bool m_isRepresentationLocked = false;

        /// <summary>
        /// One enumerator created in Start and kept, so StopCoroutine receives the same enumerator
        /// that StartCoroutine ran.
        /// </summary>
        private IEnumerator m_flickerCoroutine;

        /// <summary>
        /// Static, so a single subscription hears FOV changes from every camera, and the sender is
        /// passed as the argument.
        /// </summary>
        public static event Action<APICamera> OnFovChanged;

        /// <summary>
        /// Raised after the render texture is released, including the final release in OnDestroy;
        /// cleared there afterwards.
        /// </summary>
        public UnityAction OnTextureReleased;

        /// <summary>
        /// Raised when rendering resumes (Active status or a flicker step back to rendering); the
        /// texture object itself is not recreated.
        /// </summary>
        public UnityAction OnTextureUnreleased;

        void Start()
        {
            // Falls back to the DefaultSelectionnable on the same GameObject when none is
            // assigned; UpdateSession and HandleFormationInitialization depend on it.
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
            }

            // The material copy and render texture exist only when a camera is assigned; otherwise
            // m_imageMaterial stays null and GetMaterialImagePreview returns null.
            if (m_camera)
            {
                m_imageMaterial = new Material(m_originalMaterial);
                CreateTexture();
                m_imagePreview.material = m_imageMaterial;
            }

            // DrawFov is registered on Unity's global post-render callback; OnDestroy and
            // HideRepresentation unregister it.
            Camera.onPostRender += DrawFov;
            
            // Creating the enumerator does not run it; it only starts when SetActivationStatus
            // receives Flickering.
            m_flickerCoroutine = Flickering();

            FormationUnit.OnFormationEpisodeLaunched += HideRepresentation;
            FormationUnit.OnFormationEpisodeStopped += ShowRepresentation;
            HandleFormationInitialization();
        }

        /// <summary>
        /// Clears any previous texture first, which raises OnTextureReleased. It then builds a
        /// 1024x1024 texture with a 32-bit depth buffer and binds it as both the camera target and
        /// the preview material's main texture.
        /// </summary>
        private void CreateTexture()
        {
            if (m_renderTexture)
            {
                ClearTexture();
            }
            m_renderTexture = new RenderTexture(1024, 1024, 32);
            m_renderTexture.Create();
            m_camera.targetTexture = m_renderTexture;
            m_imageMaterial.mainTexture = m_renderTexture;
        }

        /// <summary>
        /// Only raises OnTextureUnreleased, so listeners know the camera renders again.
        /// </summary>
        private void UnreleasedTexture()
        {
            OnTextureUnreleased?.Invoke();
        }

        public override void HandleFormationInitialization()
        {
            // A camera whose item carries formation data is switched to the Default trash type on
            // its selectable.
            if (Item is { FormationData: { } })
            {
                m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Default;
            }
        }

        void OnDisable()
        {
            // While the representation is hidden, enabling or disabling leaves m_displayFov false;
            // ShowRepresentation recomputes it from isActiveAndEnabled.
            if (m_isRepresentationHidden) return;
            m_displayFov = false;
        }

        void OnEnable()
        {
            if (m_isRepresentationHidden) return;
            m_displayFov = true;
        }

        public void SetName(string s)
        {
            name = s;
            gameObject.name = s;
            // Vignettes and the session are updated only once an item exists; before AddToSession
            // the rename stays local.
            if (Item != null)
            {
                Item.SetNameAndUpdateVignettes(s);
                UpdateSession();
            }
        }

        public void SetDescription(string s)
        {
            Description = s;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        /// <summary>
        /// Integer overload for UI callbacks; the value is converted to float through the Fov
        /// setter.
        /// </summary>
        public void SetFov(int i)
        {
            Fov = i;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetMiniature(bool b)
        {
            IsMiniatureIcon = b;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        /// <summary>
        /// Pushes the object's current state to the session once the hand releases it.
        /// </summary>
        void OnDetachedFromHand()
        {
            UpdateSession();
        }

        /// <summary>
        /// Unity calls this after every camera renders; the check keeps drawing to the player's
        /// current camera only. A new frustum definition is built each call, so it follows the
        /// camera's latest pose and FOV.
        /// </summary>
        void DrawFov(Camera cam)
        {
            if (!m_displayFov) return;
            if (cam != VSPlayer.Instance.GetCurrentCamera() ) return;

            m_frustumDef = new FrustumDefinitionDesktop(m_camera, 0);

            m_frustumDef.DrawInGame(m_frustumMaterial, .1f, .6f);
            m_frustumDef.Draw(Color.white, Color.gray);
        }

        /// <summary>
        /// Example: at a penalized rate of 5 fps the period is 0.2 s. At 0.016 s per frame the
        /// countdown crosses zero after about 13 frames, so the camera is queued about 5 times a
        /// second. A tick where rendering is off, the camera is missing or global FPS is at or
        /// below the manager minimum is used up without queuing.
        /// </summary>
        private void Update()
        {
            // Render requests are made only while the output is visible: the local preview is
            // active or at least one screen displays this camera.
            if (m_imagePreview.gameObject.activeSelf || GlobalManager.Instance.APIManager.GetCameraDisplayedEcransCount(this)>0)
            {
                m_frameRate = GlobalManager.Instance.APIManager.GetCurrentPenalizedFpsForApiCams();
                m_timeSUntilNextFrame -= Time.deltaTime;
                if (m_timeSUntilNextFrame <= 0)
                {
                    // Adding instead of assigning keeps the overshoot: a countdown at -0.01 with a
                    // 0.2 s period becomes 0.19.
                    m_timeSUntilNextFrame += 1f / m_frameRate;
                    if (m_isRendering && m_camera != null && GlobalManager.Instance.APIManager.GetCurrentFPS()> GlobalManager.Instance.APIManager.MinFpsToStopCamerasFromRendering)
                    {
                        GlobalManager.Instance.APIManager.AddCameraToRenderQueue(m_camera);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the object from its workspace and frees the render texture, which raises
        /// OnTextureReleased a last time. It then detaches from every global callback and manager
        /// list so the destroyed component is not called back.
        /// </summary>
        void OnDestroy()
        {
            ApiWorkspaceV2?.RemoveApiObject(ID);
            if (m_renderTexture)
            {
                ClearTexture();
            }
            OnWorldDestruction();
            Camera.onPostRender -= DrawFov;
            GlobalManager.Instance.APIManager.RemoveCameraFromDisplayedList(this);
            FormationUnit.OnFormationEpisodeLaunched -= HideRepresentation;
            FormationUnit.OnFormationEpisodeStopped -= ShowRepresentation;

            // Listeners are dropped last, after ClearTexture has already notified them.
            OnTextureReleased = null;
            OnTextureUnreleased = null;
        }

        /// <summary>
        /// Release the texture of the camera from memory.
        /// </summary>
        private void ReleaseTexture()
        {
            // Frees the texture's GPU memory but keeps the RenderTexture object bound to the
            // camera and material.
            m_renderTexture.Release();
            OnTextureReleased?.Invoke();
        }

        /// <summary>
        /// Release and delete the texture of the camera from memory.
        /// </summary>
        private void ClearTexture()
        {
            // Unlike ReleaseTexture, this also destroys the object and nulls the field, so
            // CreateTexture is needed before rendering again.
            ReleaseTexture();
            Destroy(m_renderTexture);
            m_renderTexture = null;
        }

        public override APIObjectType GetAPIType()
        {
            return APIObjectType.Camera;
        }

        public override void OnWorldDestruction()
        {
            (this as IAPIContextMenuGizmoable).DeleteGizmo();
            // The vignette is removed only while both the GameObject and the GlobalManager still
            // exist.
            if (gameObject != null && GlobalManager.Instance)
            {
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
            }
            GlobalManager.Instance.APIManager.OnChangeToListSavableObject();
        }

        public override RvDEItemAPI ToItem()
        {
            // Creates the item on first call and stores it, so later calls return the same
            // instance.
            return Item ??= new RvDECameraItem(this);
        }

        public override void UpdateSession()
        {
            // The same call reports a DELETE instead of an EDIT once the selectable has been
            // destroyed.
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, m_defaultSelectionnable.IsDestroyed() ? SessionManager.ActionType.DELETE : SessionManager.ActionType.EDIT);
        }

        public void AddToSession()
        {
            // ToItem guarantees Item exists before the ADD is sent.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.ADD);
        }

        public void ModifySession()
        {
            // ToItem guarantees Item exists before the CHANGE is sent.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.CHANGE);
        }

        public override void RemoveFromSessionManager(bool saveSession = true)
        {
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.REMOVE);
        }

        public override void HideRepresentation()
        {
            // Hides the canvas and frustum and unregisters DrawFov; m_isRepresentationHidden makes
            // OnEnable and OnDisable leave the frustum flag alone meanwhile.
            if (m_isRepresentationLocked) return;
            m_isRepresentationHidden = true;
            Camera.onPostRender -= DrawFov;
            m_canvas.SetActive(false);
            m_displayFov = false;
        }

        public override void ShowRepresentation()
        {
            if (m_isRepresentationLocked) return;
            m_isRepresentationHidden = false;
            // Removing before adding keeps repeated Show calls from registering DrawFov twice;
            // removing a handler that is absent does nothing.
            Camera.onPostRender -= DrawFov;
            Camera.onPostRender += DrawFov;
            m_canvas.SetActive(true);
            // The frustum comes back only if the component is active and enabled, matching what
            // OnEnable and OnDisable would have set.
            m_displayFov = isActiveAndEnabled;
        }

        public void LockRepresentation() => m_isRepresentationLocked = true;

        public void UnlockRepresentation() => m_isRepresentationLocked = false;

        public void SetAppState(AppState.PossibleStates appState) => m_apiState = appState;

        /// <summary>
        /// Byte overload casts straight to the enum without a range check.
        /// </summary>
        public void SetAppState(byte state) => m_apiState = (AppState.PossibleStates)state;

        /// <summary>
        /// Show the image preview in place of the contextual menu.
        /// </summary>
        public void OpenVisualization()
        {
            // Swaps only while the contextual menu is visible; otherwise the call does nothing.
            if (m_contextualMenu.activeInHierarchy)
            {
                m_contextualMenu.SetActive(false);
                m_imagePreview.gameObject.SetActive(true);
            }
        }

        public void CloseVisualisation()
        {
            if (m_imagePreview.gameObject.activeInHierarchy)
            {
                m_contextualMenu.SetActive(true);
                m_imagePreview.gameObject.SetActive(false);
            }
        }

        public void ToggleContextualMenu()
        {
            // Three cases: menu hidden and no preview opens the menu in front of the user and
            // hides the miniature. An open preview leaves everything unchanged. A visible menu is
            // closed, moved back to its default position, and the miniature reappears.
            if (!m_contextualMenu.activeInHierarchy)
            {
                if (!m_imagePreview.gameObject.activeInHierarchy)
                {
                    m_contextualMenu.SetActive(true);
                    m_APIContextualMenuFacePlayerOnEnable.SetPositionInFrontOfUser();
                    m_miniature.SetActive(false);
                }
            }
            else
            {
                m_contextualMenu.SetActive(false);
                m_APIContextualMenuFacePlayerOnEnable.SetPositionToDefault();
                m_miniature.SetActive(true);
            }
        }

        /// <summary>
        /// Open the fast edition panel for this camera in place of the contextual menu.
        /// </summary>
        public void OpenEdition()
        {
            // CurrentItem is assigned before the panel is activated because the panel's OnEnable
            // reads it to fill its fields. The pushing button stays disabled until CloseEdition
            // re-enables it.
            if (m_contextualMenu.activeInHierarchy)
            {
                m_pushingButton.enabled = false;
                m_contextualMenu.SetActive(false);
                m_fastEditionPanel.CurrentItem = this;
                m_fastEditionPanel.gameObject.SetActive(true);
            }
        }

        public void SetActivationStatus(CameraActivationStatus newStatus, bool overrideStatusLocked)
        {
            // A locked status ignores changes unless the caller overrides the lock.
            if (m_isStatusLocked && !overrideStatusLocked ) return;
            switch (newStatus)
            {
                case CameraActivationStatus.Active:
                    // Active and Inactive both stop the flicker coroutine first, so the flicker
                    // cannot flip the state they set.
                    StopCoroutine(m_flickerCoroutine);
                    UnreleasedTexture();
                    m_isRendering = true;
                    break;
                case CameraActivationStatus.Inactive:
                    StopCoroutine(m_flickerCoroutine);
                    ReleaseTexture();
                    m_isRendering = false;
                    break;
                case CameraActivationStatus.Flickering:
                    // Flickering starts the coroutine without setting m_isRendering; the first
                    // step inverts whatever the current value is.
                    StartCoroutine(m_flickerCoroutine);
                    break;
            }
        }

        /// <summary>
        /// Each step inverts m_isRendering, releases the texture or raises OnTextureUnreleased to
        /// match, then waits a random 0.1 to 0.5 s. Starting from rendering, the first step stops
        /// rendering and releases the texture.
        /// </summary>
        private IEnumerator Flickering()
        {
            while (true)
            {
                m_isRendering = !m_isRendering;
                if (!m_isRendering)
                {
                    ReleaseTexture();
                }
                else
                {
                    UnreleasedTexture();
                }
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
            }
        }

        public void CloseEdition()
        {
            if (m_fastEditionPanel.gameObject.activeInHierarchy)
            {
                m_contextualMenu.SetActive(true);
                m_fastEditionPanel.gameObject.SetActive(false);
                // The pushing button is re-enabled 0.1 s later through DelayEnablePushingMenu
                // rather than immediately.
                Invoke(nameof(DelayEnablePushingMenu), 0.1f);
            }
        }

        private void DelayEnablePushingMenu() => m_pushingButton.enabled = true;

        public Material GetMaterialImagePreview() => m_imageMaterial;

        #region Gizmo Manager

        /// <summary>
        /// Explicit interface members are reachable only through IAPIContextMenuGizmoable, which is
        /// why the methods below cast this to the interface.
        /// </summary>
        bool IAPIContextMenuGizmoable.ShowingGizmo 
        {
            get => m_showingGizmo; 
            set => m_showingGizmo = value; 
        }

        GameObject IAPIContextMenuGizmoable.BtnShowGizmo => m_btnShowGizmo;

        GameObject IAPIContextMenuGizmoable.BtnHideGizmo => m_btnHideGizmo;

        ObjectController IAPIContextMenuGizmoable.ApiObjectController => m_apiObjectController;

        GameObject IAPIContextMenuGizmoable.MyselfAsGO => this.gameObject;

        /// <summary>
        /// Public entry point for UI events, forwarding to the interface's gizmo toggle.
        /// </summary>
        public void OnToggleShowGizmo()
        {
            (this as IAPIContextMenuGizmoable).ExecuteToggleShowGizmo();
        }

        /// <summary>
        /// Forwards hand-attached updates to the interface's shared handling.
        /// </summary>
        public void HandAttachedUpdate(Hand hand)
        {
            (this as IAPIContextMenuGizmoable).ExecuteHandAttachedUpdate(hand);
        }

        #endregion

    }
}
