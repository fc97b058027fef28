/*
 * Scene light object of the API layer. It mirrors editable settings (type, intensity, range,
 * color, spot angle, name, description) onto a Unity Light, its title and description labels and
 * its sphere. It reports changes to the session manager once a RvDELightItem exists. Property
 * setters only touch the scene, while the Set* methods also call UpdateSession when Item is
 * non-null; ToItem or AddToSession creates Item. Spot lights draw their frustum on each render of
 * the player's camera, gated by m_displayFov, which formation episodes clear through
 * HideRepresentation and restore through ShowRepresentation.
 */
using System.Collections;
using System.Collections.Generic;
using Script.Formation.Data;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interfaces;
using Script.PointCloudDisplay;
using Script.Tools.InfobulleNova;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using UnityEngine;
using Valve.VR.InteractionSystem;
using ViSuSerializing;
using WebSocketSharp;

namespace Script.ViSuAPI
{
    public class APILight : APISavableObject, IAPIContextMenuGizmoable
    {
        [SerializeField] private TMPro.TMP_Text m_tmpTitle;
        [SerializeField] private TMPro.TMP_Text m_tmpDescription;
        [SerializeField] private Light m_light;
        [SerializeField] private Material m_frustumMaterial;
        [SerializeField] private GameObject m_descriptionGo;
        [SerializeField] private MeshRenderer m_sphereMeshRenderer;
        [SerializeField] private DefaultSelectionnable m_defaultSelectionnable;
        [SerializeField] private GameObject m_uiOffsetGo;
        [SerializeField] private GameObject m_canvas;

        [SerializeField] private GameObject m_contextualMenu;
        [SerializeField] private APILightPanelBehaviour m_fastEditionPanel;
        [SerializeField] private PushingButtonBehaviour m_pushingButton;
        [SerializeField] private APIContextualMenuFacePlayerOnEnable m_APIContextualMenuFacePlayerOnEnable;

        [SerializeField] private GameObject m_btnShowGizmo;
        [SerializeField] private GameObject m_btnHideGizmo;
        [SerializeField] private ObjectController m_apiObjectController;

        /// <summary>
        /// Rebuilt on every DrawFov call, so it only holds the frustum of the last drawn frame.
        /// </summary>
        private FrustumDefinition m_frustumDef;
        /// <summary>
        /// Created from m_frustumMaterial on the first spot draw, reused by every later draw, and
        /// destroyed in OnDestroy.
        /// </summary>
        private Material m_frustumMatInstance;
        /// <summary>
        /// Null until ToItem or AddToSession creates it; while it is null, the Set* methods skip
        /// the session update.
        /// </summary>
        public RvDELightItem Item;
        private LightType m_lightType;
        private float m_intensity;
        private float m_maxDistance;
        private Color m_color;
        private bool m_isMiniatureIcon = false;
        private float m_fov;
        private string m_description = "";
        /// <summary>
        /// Gate for drawing the spot frustum; OnEnable, OnDisable, HideRepresentation and
        /// ShowRepresentation all write it.
        /// </summary>
        private bool m_displayFov = true;
        /// <summary>
        /// A single enumerator created in Start and reused by every StartCoroutine and
        /// StopCoroutine call in SetActivationStatus.
        /// </summary>
        private IEnumerator m_flickerCoroutine;
        private bool m_showingGizmo = false;

        /// <summary>
        /// This setter and the other property setters below write straight to the Unity Light and
        /// never notify the session; the matching Set* method adds the session update.
        /// </summary>
        public LightType LightType
        {
            get
            {
                return m_lightType;
            }
            set
            {
                m_lightType = value;
                m_light.type = m_lightType;
            }
        }
        /// <summary>
        /// Unity calls this once per camera render; the checks limit drawing to spot lights, to the
        /// player's current camera, and to times when m_displayFov is set.
        /// </summary>
        void OnRenderObject()
        {
            if (LightType != LightType.Spot) return;
            if (Camera.current != VSPlayer.Instance.GetCurrentCamera()) return;
            if (!m_displayFov) return;

            DrawFov();
        }

        void OnDisable()
        {
            // While formation hides the representation, enabling or disabling the component must
            // leave the frustum off; ShowRepresentation recomputes the flag instead.
            if (m_isRepresentationHidden)
            {
                return;
            }
            m_displayFov = false;
        }

        void OnEnable()
        {
            // Same rule as in OnDisable: a hidden representation keeps the frustum off.
            if (m_isRepresentationHidden)
            {
                return;
            }
            m_displayFov = true;
        }

        private void DrawFov()
        {
            // A new frustum definition is built every rendered frame; heavy
            // edits here cost per frame.
            m_frustumDef = new FrustumDefinitionDesktop(m_light, 0f);
            if (m_lightType == LightType.Spot)
            {
                // ??= makes the material copy once and reuses it on later frames, so drawing uses
                // a copy rather than m_frustumMaterial itself.
                Material frustumMat = m_frustumMatInstance ??= new Material(m_frustumMaterial);
                // The drawn cone runs from 0.1 out to m_maxDistance, so its length follows the
                // range set through MaxDistance.
                m_frustumDef.DrawInGame(frustumMat, 0.1f, m_maxDistance);
                m_frustumDef.Draw(Color.white, Color.gray);
            }
        }

        public float Intensity
        {
            get
            {
                return m_intensity;
            }
            set
            {
                m_intensity = value;
                m_light.intensity = m_intensity;
            }
        }
        public float MaxDistance
        {
            get
            {
                return m_maxDistance;
            }
            set
            {
                m_maxDistance = value;
                m_light.range = m_maxDistance;
            }
        }
        public Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
                m_light.color = m_color;
                // Tints a fresh copy of the sphere's shared material, so other renderers using
                // that shared material keep their own color.
                m_sphereMeshRenderer.material = new Material(m_sphereMeshRenderer.sharedMaterial);
                m_sphereMeshRenderer.material.color = m_color;
            }
        }
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;

                m_tmpDescription.text = m_description;

                // Null or empty text hides the description object; any other text shows it.
                if (!m_description.IsNullOrEmpty())
                {
                    m_descriptionGo.SetActive(true);
                }
                else
                {
                    m_descriptionGo.SetActive(false);
                }
            }
        }
        public bool IsMiniatureIcon
        {
            get
            {
                return m_isMiniatureIcon;
            }
            set
            {
                m_isMiniatureIcon = value;
            }
        }

        private void Start()
        {
            // Falls back to the component on the same GameObject when the serialized reference is
            // unset, because UpdateSession and HandleFormationInitialization dereference it.
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
            }

            m_flickerCoroutine = Flickering();

            // Static events: this light's visuals are hidden while a formation episode runs and
            // shown again when it stops; OnDestroy unsubscribes both handlers.
            FormationUnit.OnFormationEpisodeLaunched += HideRepresentation;
            FormationUnit.OnFormationEpisodeStopped += ShowRepresentation;

            HandleFormationInitialization();
        }

        /// <summary>
        /// Only items carrying formation data get the Default trash type; other lights keep
        /// whatever trash type was already set.
        /// </summary>
        public override void HandleFormationInitialization()
        {
            RvDELightItem item = Item;
            if (item != null && item.FormationData != null)
            {
                m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Default;
            }
        }

        /// <summary>
        /// Rename followed by a session update once Item exists.
        /// </summary>
        public void SetName(string s)
        {
            Rename(s);
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public float Fov
        {
            get
            {
                return m_fov;
            }
            set
            {
                m_fov = value;
                m_light.spotAngle = m_fov;
            }
        }

        /// <summary>
        /// Sets the object name and the title text, and renames Item's vignettes when Item exists;
        /// it sends no session update.
        /// </summary>
        public void Rename(string s)
        {
            name = s;
            if (Item != null)
            {
                Item.SetNameAndUpdateVignettes(s);
            }
            gameObject.name = s;
            m_tmpTitle.text = s;
        }

        /// <summary>
        /// Each Set* method below assigns its property, which already updates the Light, and then
        /// reports an UPDATE or REMOVE to the session if Item exists.
        /// </summary>
        public void SetFov(float f)
        {
            Fov = f;
            m_light.spotAngle = f;

            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetDescription(string s)
        {
            Description = s;
            m_descriptionGo.SetActive(true);
            m_tmpDescription.text = Description;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetIntensity(float i)
        {
            Intensity = i;
            m_light.intensity = Intensity;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetMaxDistance(float i)
        {
            MaxDistance = i;
            m_light.range = MaxDistance;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetColor(Color i)
        {
            Color = i;
            m_light.color = Color;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        public void SetLightType(LightType i)
        {
            LightType = i;
            m_light.type = LightType;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        /// <summary>
        /// Stores the flag without changing any visual and reports it to the session when Item
        /// exists.
        /// </summary>
        public void SetMiniature(bool b)
        {
            IsMiniatureIcon = b;
            if (Item != null)
            {
                UpdateSession();
            }
        }

        /// <summary>
        /// Private, but reached by name as a SteamVR Interaction System hand message, so renaming
        /// it stops the session update sent after the light is released.
        /// </summary>
        private void OnDetachedFromHand()
        {
            UpdateSession();
        }

        /// <summary>
        /// Unregisters the ID from its workspace, deletes the vignette, and unhooks the static
        /// formation events so they no longer call into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            ApiWorkspaceV2.RemoveApiObject(ID);
            OnWorldDestruction();

            FormationUnit.OnFormationEpisodeLaunched -= HideRepresentation;
            FormationUnit.OnFormationEpisodeStopped -= ShowRepresentation;

            // A material made with new Material is not destroyed along with the GameObject, so the
            // frustum copy is freed here.
            if (m_frustumMatInstance != null)
            {
                Destroy(m_frustumMatInstance);
            }
        }

        public override APIObjectType GetAPIType()
        {
            return APIObjectType.Light;
        }

        public override void OnWorldDestruction()
        {
            //Destroy vignette if any
            if (gameObject != null && GlobalManager.Instance)
            {
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(this.gameObject);
            }
        }

        public override RvDEItemAPI ToItem()
        {
            // Builds Item from this light on the first call and returns the same instance on every
            // later call.
            return Item ??= new RvDELightItem(this);
        }

        public override void UpdateSession()
        {
            // Sends REMOVE when m_defaultSelectionnable.IsDestroyed() is true and UPDATE
            // otherwise; Item is passed as it is, so it is expected to exist.
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, m_defaultSelectionnable.IsDestroyed() ? SessionManager.ActionType.REMOVE : SessionManager.ActionType.UPDATE);
        }

        public void AddToSession()
        {
            // ToItem makes sure Item is non-null before the ADD is sent.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.ADD);
        }
        
        public override void RemoveFromSessionManager(bool saveSession = true)
        {
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.REMOVE);
        }

        public override void HideRepresentation()
        {
            // Setting this flag stops OnEnable and OnDisable from turning m_displayFov back on
            // while formation hides the light.
            m_isRepresentationHidden = true;
            m_uiOffsetGo.SetActive(false);
            m_canvas.SetActive(false);
            m_sphereMeshRenderer.enabled = false;
            m_displayFov = false;
        }

        public override void ShowRepresentation()
        {
            m_isRepresentationHidden = false;
            m_uiOffsetGo.SetActive(true);
            m_canvas.SetActive(true);
            m_sphereMeshRenderer.enabled = true;
            // Turns the frustum back on only if the component is active and enabled, which is the
            // value OnEnable or OnDisable would have set while the light was hidden.
            m_displayFov = isActiveAndEnabled;
        }

        public void SetAppState(AppState.PossibleStates appState)
        {
            m_apiState = appState;
        }

        /// <summary>
        /// Casts any byte straight to the enum; a value with no named state is stored as it is.
        /// </summary>
        public void SetAppState(byte state)
        {
            m_apiState = (AppState.PossibleStates)state;
        }

        public void SetActivationStatus(LightActivationStatus newStatus, bool overrideStatusLocked)
        {
            // A locked status ignores every change unless the caller passes overrideStatusLocked.
            if (m_isStatusLocked && !overrideStatusLocked)
            {
                return;
            }

            switch (newStatus)
            {
                case LightActivationStatus.On:
                    // Stopping the flicker first keeps it from toggling the light after the light
                    // has been forced on or off.
                    StopCoroutine(m_flickerCoroutine);
                    m_light.enabled = true;
                    break;
                case LightActivationStatus.Off:
                    StopCoroutine(m_flickerCoroutine);
                    m_light.enabled = false;
                    break;
                case LightActivationStatus.Flickering:
                    // Starts the shared enumerator; after an earlier stop, it carries on with its
                    // loop instead of starting fresh.
                    StartCoroutine(m_flickerCoroutine);
                    break;
                default:
                    break;
            }
        }

        private IEnumerator Flickering()
        {
            while (true)
            {
                // Waits a random 0.1 to 0.5 seconds and then inverts the light's enabled state;
                // the loop ends only when the coroutine is stopped or the object stops running
                // coroutines.
                yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
                m_light.enabled = !m_light.enabled;
            }
        }

        public void OpenEdition()
        {
            // Acts only while the contextual menu is showing. Invoke finds the method by its
            // string name, so renaming DelayedOpenEdition breaks this call without a compile
            // error.
            if (m_contextualMenu.activeInHierarchy)
            {
                m_pushingButton.enabled = false;
                Invoke("DelayedOpenEdition", .1f);
            }
        }

        private void DelayedOpenEdition()
        {
            m_contextualMenu.SetActive(false);
            // CurrentItem has to be set before the panel is activated, because the panel's
            // OnEnable reads it to fill its fields.
            m_fastEditionPanel.CurrentItem = this;
            m_fastEditionPanel.gameObject.SetActive(true);
        }

        public void CloseEdition()
        {
            if (m_fastEditionPanel.gameObject.activeInHierarchy)
            {
                m_contextualMenu.SetActive(true);
                m_fastEditionPanel.gameObject.SetActive(false);
                // Turns the push button back on 0.1 s after the menu reappears; the string has to
                // match DelayEnablePushingMenu.
                Invoke("DelayEnablePushingMenu", .1f);
            }
        }

        private void DelayEnablePushingMenu()
        {
            m_pushingButton.enabled = true;
        }

        public void ToggleContextualMenu()
        {
            // Opening moves the menu in front of the user; closing returns it to its default
            // position.
            if (!m_contextualMenu.activeInHierarchy)
            {
                m_contextualMenu.SetActive(true);
                m_APIContextualMenuFacePlayerOnEnable.SetPositionInFrontOfUser();
            }
            else
            {
                m_contextualMenu.SetActive(false);
                m_APIContextualMenuFacePlayerOnEnable.SetPositionToDefault();
            }
        }

        /// <summary>
        /// Explicit interface members hand this light's gizmo buttons, controller and GameObject to
        /// the shared gizmo logic.
        /// </summary>
        bool IAPIContextMenuGizmoable.ShowingGizmo { get => m_showingGizmo; set => m_showingGizmo = value; }
        GameObject IAPIContextMenuGizmoable.BtnShowGizmo => m_btnShowGizmo;
        GameObject IAPIContextMenuGizmoable.BtnHideGizmo => m_btnHideGizmo;
        ObjectController IAPIContextMenuGizmoable.ApiObjectController => m_apiObjectController;
        GameObject IAPIContextMenuGizmoable.MyselfAsGO => gameObject;

        /// <summary>
        /// Calls through the interface so that the shared ExecuteToggleShowGizmo logic runs on this
        /// light's members.
        /// </summary>
        public void OnToggleShowGizmo()
        {
            (this as IAPIContextMenuGizmoable)?.ExecuteToggleShowGizmo();
        }

        /// <summary>
        /// Passes each attached-hand update on to the shared gizmo handling.
        /// </summary>
        public void HandAttachedUpdate(Hand hand)
        {
            (this as IAPIContextMenuGizmoable)?.ExecuteHandAttachedUpdate(hand);
        }
    }

}
