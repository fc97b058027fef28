/*
 * Drives a two-tab panel: one tab lists info-tooltip vignettes, the other shows a live camera view
 * of one chosen tooltip. Vignettes come from the global vignette manager's list, and each list
 * entry is a copy that points back to its pool original. Opening the Actions tab links a single
 * camera drone to the chosen tooltip. The drone is registered with the pool vignette, which hides
 * the tooltip while any drone is attached, and the camera renders into a RawImage. The manager's
 * change and update events rebuild or refresh the list. Subscriptions and the drone are set up in
 * OnEnable and released in OnDisable and OnDestroy, except when the owning tool is a miniature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityEngine.XR;
using Script.AbstractClasses;
using Script.Interaction.UI;
using VS.Interaction;
using VS.Util;
using static VS.Util.GameObjectUtil;
using button = UnityEngine.UI.Button;
using Managers = Script.General.Managers;

namespace Script.InfoActions
{
    /// <summary>
    /// Extends the vignette menu base so that delete confirmation also locks this menu's tabs and
    /// list entries.
    /// </summary>
    public class InfoActionsMenu : MenuVignettable
    {
        /// <summary>
        /// Tab identifiers used by ChangeTab, GetMenuPanel and GetMenuTabButton.
        /// </summary>
        public enum Sublets
        {
            Gestion,
            Actions
        }

        /// <summary>
        /// Index of the visualized vignette, where -1 means none. ReloadListOfVignettes resets it
        /// to -1 when that index is no longer in the manager's list.
        /// </summary>
        private int m_idCurrentVisualizedVignette = -1;
        /// <summary>
        /// Pool vignette currently shown in the Actions tab. Unlinking removes the drone from this
        /// vignette's drone list.
        /// </summary>
        private InfoActionsVignette m_currentVisualizedVignette;

        /// <summary>
        /// Set only by a visualization started by the user, and reset in OnEnable. While it is
        /// false and nothing is visualized, opening the Actions tab picks the last vignette
        /// automatically.
        /// </summary>
        private bool m_alreadySelectedVisualizedVignette;

        [SerializeField]
        private ToolBehaviour m_toolBehaviour;
        [SerializeField]
        private List<TMPro.TextMeshProUGUI> m_titlesWithColorChanges = new List<TMPro.TextMeshProUGUI>();
        [SerializeField]
        private Script.IHM.MenuWithTabsGenerator m_menuWithTabsGenerator;
        [SerializeField]
        private Sublets m_initialShownSublet;
        [SerializeField]
        private Color m_titlesColor;
        [SerializeField]
        private GameObject m_gestionMenuGo;
        [SerializeField]
        private button m_gestionSublet;
        [SerializeField]
        private Transform m_contentParentTransformOfGestionListe;
        [SerializeField]
        private GameObject m_messageWhenListEmpty;
        [SerializeField]
        private GameObject m_actionsMenuGo;
        [SerializeField]
        private button m_actionsSublet;
        [SerializeField]
        private GameObject m_prefabCameraInfobulleDesktop;
        [SerializeField]
        private RawImage m_rawImageToProjectInto;
        [SerializeField]
        private GameObject m_messageVisualizationEmpty;

        /// <summary>
        ///     Current InfoBulle Specific Camera
        /// </summary>
        private GameObject m_currentCameraInfobulleDesktop;

        /// <summary>
        /// Drone component of m_currentCameraInfobulleDesktop. The two are created together and
        /// checked together before use.
        /// </summary>
        private AttachableCameraDrone m_cameraDrone;


        /// <summary>
        /// When the tool is a miniature, the method returns early, so no events, listeners or drone
        /// are set up. OnDisable and Start take the same early exit.
        /// </summary>
        private void OnEnable()
        {
            /// Fermeture du panel de gestion Des vignettes InfoActions si liés à un outil (Par exemple dans le maintenance).
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
            {
                return;
            }

            // The drone is rebuilt before any tab click can ask to link it.
            RecreateCameraDrone();

            Managers.VignetteGestionManager.OnChangeToListInfoActions += ReloadListOfVignettes;
            Managers.VignetteGestionManager.OnUpdateToSingleInfoActionElement += RefreshInfoOfSingleVignette;
            // Listeners are added before ChangeTab so that the invoked Gestion click reaches
            // QuickUnlinkCameraDrone.
            m_actionsSublet.onClick?.AddListener(AssignVignetteToVisualize);
            m_gestionSublet.onClick?.AddListener(QuickUnlinkCameraDrone);

            // Enabling always starts with no visualized vignette and with automatic selection
            // allowed again.
            m_idCurrentVisualizedVignette = -1;

            m_alreadySelectedVisualizedVignette = false;
            // Overwrites the serialized initial tab, so each enable opens on the Gestion tab.
            m_initialShownSublet = Sublets.Gestion;
            ChangeTab();
            ReloadListOfVignettes();
        }

        /// <summary>
        /// Undoes OnEnable in reverse, with the same miniature early exit. The drone is kept and
        /// only unlinked.
        /// </summary>
        private void OnDisable()
        {

            /// Fermeture du panel de gestion Des vignettes InfoActions si liés à un outil (Par exemple dans le maintenance).
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
            {
                return;
            }

            Managers.VignetteGestionManager.OnChangeToListInfoActions -= ReloadListOfVignettes;
            Managers.VignetteGestionManager.OnUpdateToSingleInfoActionElement -= RefreshInfoOfSingleVignette;

            m_actionsSublet.onClick?.RemoveListener(AssignVignetteToVisualize);
            m_gestionSublet.onClick?.RemoveListener(QuickUnlinkCameraDrone);

            // Passes true for a delayed unlink. Every other unlink in this class passes false.
            UnlinkCameraDrone(true);
        }

        /// <summary>
        /// Falls back to a MenuWithTabsGenerator on the same object. If any tab panel or button is
        /// missing, it prints the hierarchy path from this object up to the root to locate the
        /// broken instance, then logs an error.
        /// </summary>
        private void Awake()
        {
            if (m_menuWithTabsGenerator == null)
            {
                m_menuWithTabsGenerator = GetComponent<Script.IHM.MenuWithTabsGenerator>();
            }

            if (!m_gestionMenuGo || !m_gestionSublet || !m_actionsMenuGo || !m_actionsSublet)
            {
                print("### InfoActionsMenu.Awake");
                for (Transform transform = this.transform; transform != null; transform = transform.parent)
                {
                    print(transform.name);
                }
                Debug.LogError("Missing references for the InfoActions Helper Menu. Can't initialize InfoActions Menu.");
                return;
            }
        }

        /// <summary>
        /// Start runs after the first OnEnable, so at startup it applies the tab from
        /// m_initialShownSublet, which OnEnable has already set to Gestion, and rebuilds the list
        /// again.
        /// </summary>
        private void Start()
        {
            /// Fermeture du panel de gestion Des vignettes InfoActions si liés à un outil (Par exemple dans le maintenance).
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
            {
                return;
            }

            ChangeTab();
            ReloadListOfVignettes();
        }

        private void OnDestroy()
        {
            // Any exception thrown during teardown is logged instead of propagating out of
            // OnDestroy.
            try
            {
                Managers.VignetteGestionManager.OnChangeToListInfoActions -= ReloadListOfVignettes;
                Managers.VignetteGestionManager.OnUpdateToSingleInfoActionElement -= RefreshInfoOfSingleVignette;
                m_actionsSublet.onClick?.RemoveListener(AssignVignetteToVisualize);
                m_gestionSublet.onClick?.RemoveListener(QuickUnlinkCameraDrone);
                UnlinkAndDestroyCameraDrone();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Removes the drone from the visualized pool vignette first, so the tooltip can be
        /// restored, and then destroys the camera object.
        /// </summary>
        private void UnlinkAndDestroyCameraDrone()
        {
           
            if (m_currentVisualizedVignette != null)
            {
                m_currentVisualizedVignette.RefPoolInfoActionsVignette.RemoveCameraDrone(m_cameraDrone);
            }
            if (m_currentCameraInfobulleDesktop != null)
            {
                GameObjectUtil.Destroy(m_currentCameraInfobulleDesktop);
            }
           

        }

        /// <summary>
        /// A new camera is instantiated only when either the camera object or its drone is missing.
        /// It starts inactive until LinkCameraDroneToInfoBulle activates it. The original parent,
        /// the render texture and the enabled state of every Behaviour are reset on each call.
        /// </summary>
        private void RecreateCameraDrone()
        {
            if (m_currentCameraInfobulleDesktop == null || m_cameraDrone == null)
            {
                m_currentCameraInfobulleDesktop = Instantiate(m_prefabCameraInfobulleDesktop, gameObject.transform);
                m_cameraDrone = m_currentCameraInfobulleDesktop.GetComponent<AttachableCameraDrone>();
                m_currentCameraInfobulleDesktop.SetActive(false);
            }

            m_cameraDrone.SetOriginalParent(transform);
            CleanCameraToRawImage();
            // Every component that is a Behaviour is enabled. Other components, such as Transform,
            // are skipped by the type check.
            foreach (Component component in m_currentCameraInfobulleDesktop.GetComponents(typeof(Component)))
            {
                if (ExitGames.Client.Photon.StructWrapping.StructWrapperUtility.IsType<Behaviour>(component))
                    ((Behaviour)component).enabled = true;
            }

        }

        /// <summary>
        /// Selects a tab by invoking its button's onClick, so every listener runs as if the user
        /// had clicked. Gestion runs QuickUnlinkCameraDrone, and Actions runs
        /// AssignVignetteToVisualize.
        /// </summary>
        private void ChangeTab()
        {
            switch (m_initialShownSublet)
            {
                case Sublets.Gestion:
                    m_gestionSublet.onClick?.Invoke();
                    break;
                case Sublets.Actions:
                    m_actionsSublet.onClick?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Returns null for a value outside the two enum members.
        /// </summary>
        public GameObject GetMenuPanel(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.Gestion:
                    return m_gestionMenuGo;

                case Sublets.Actions:
                    return m_actionsMenuGo;
            }

            return null;
        }

        /// <summary>
        /// Same mapping as GetMenuPanel, but for the tab buttons, and also null for unknown values.
        /// </summary>
        public button GetMenuTabButton(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.Gestion:
                    return m_gestionSublet;

                case Sublets.Actions:
                    return m_actionsSublet;
            }

            return null;
        }

        /// <summary>
        ///     Raffraichit toutes les couleurs des titres
        /// </summary>
        private void RebuildGraphics()
        {
            foreach (TMPro.TextMeshProUGUI elem in m_titlesWithColorChanges)
            {
                elem.color = m_titlesColor;
            }
        }

        /// <summary>
        /// Both tabs are toggled together while a delete confirmation is open.
        /// </summary>
        private void ChangeTabsInteractableState(bool areTabsInteractables)
        {
            m_gestionSublet.interactable = areTabsInteractables;
            m_actionsSublet.interactable = areTabsInteractables;
        }

        public void TeleportTo3dModel(ToolTipModel3D tooltip)
        {
            tooltip.TeleportToItem();
        }


        #region _Gestions de la liste des vignettes

        /// <summary>
        /// Destroys every list entry and rebuilds one copy per manager vignette. It then checks
        /// whether the visualized index still exists and updates both empty messages. The drone is
        /// rebuilt last so that its render texture is reinitialized.
        /// </summary>
        private void ReloadListOfVignettes()
        {
            m_contentParentTransformOfGestionListe.ClearChildren();

            bool currentVignetteModified = false;

            // The list is read from the manager on every reload, so the entry order follows the
            // manager's order.
            foreach (InfoActionsVignette currentVignette in Managers.GlobalManager.Instance.VignetteGestionManager.GetListInfoActionsVignettes())
            {
                CreateInstancesVignetteOfGestionInfoActionsPrefab(currentVignette, m_contentParentTransformOfGestionListe);
                // Compares by Index, not by reference, because the list entries are fresh copies.
                if (m_idCurrentVisualizedVignette == currentVignette.Index)
                {
                    currentVignetteModified = true;
                }
            }

            // If the visualized vignette was removed, only the index and the message are reset.
            // m_currentVisualizedVignette keeps its reference.
            if (!currentVignetteModified)
            {

                m_idCurrentVisualizedVignette = -1;
                m_messageVisualizationEmpty.SetActive(true);

            }

            // With an empty list, both messages are shown. With a non-empty list, only the
            // list-empty message is hidden.
            if (Managers.GlobalManager.Instance.VignetteGestionManager.GetListInfoActionsVignettes().Count > 0)
            {
                m_messageWhenListEmpty.SetActive(false);
            }

            else
            {

                m_messageWhenListEmpty.SetActive(true);

                /// Si il n'y a pas de vignette à visualiser, on désactive pas le message de galmeno car il est destiné à indiquer que la visualisation est vide.
                m_messageVisualizationEmpty.SetActive(true);
            }

            RecreateCameraDrone();


        }

        /// <summary>
        /// Clones the vignette's GameObject under the list parent and copies its index, its menu
        /// and its tooltip target. RefInPool is set to the source's pool reference, so actions on
        /// the copy reach the pool vignette that owns the drones.
        /// </summary>
        private void CreateInstancesVignetteOfGestionInfoActionsPrefab(InfoActionsVignette vignette, Transform contentParentTransform)
        {
            InfoActionsVignette instanceOfVignette = Instantiate(vignette.gameObject, contentParentTransform).GetComponent<InfoActionsVignette>();
            instanceOfVignette.Index = vignette.Index;
            instanceOfVignette.Menu = this;
            instanceOfVignette.RefInPool = vignette.RefPoolInfoActionsVignette;
            instanceOfVignette.TargetObject = vignette.RefTooltip3D;
            instanceOfVignette.IsConfirmationWindowPresent = vignette.IsConfirmationWindowPresent;

            // A vignette copied while a delete confirmation is pending starts with its buttons
            // disabled.
            if (instanceOfVignette.IsConfirmationWindowPresent)
            {
                instanceOfVignette.SetInteractableButtons(false);
            }
        }

        /// <summary>
        /// Sets each entry's confirmation flag to the opposite of the interactable state, which
        /// keeps the flag and the button state in step. An entry that is already destroyed is
        /// skipped by the Unity null check.
        /// </summary>
        private void ChangeVignettesInteractable(bool areButtonsInteractables)
        {
            foreach (InfoActionsVignette elem in m_contentParentTransformOfGestionListe.GetComponentsInChildren<InfoActionsVignette>())
            {

                if (elem)
                {
                    elem.IsConfirmationWindowPresent = !areButtonsInteractables;
                    elem.SetInteractableButtons(areButtonsInteractables);
                }

            }


        }

        /// <summary>
        /// Updates only the first entry whose Index matches, in place, without rebuilding the list.
        /// </summary>
        private void RefreshInfoOfSingleVignette(InfoActionsVignette inputVignette)
        {
            foreach (InfoActionsVignette elem in m_contentParentTransformOfGestionListe.GetComponentsInChildren<InfoActionsVignette>())
            {
                if (elem && elem.Index == inputVignette.Index)
                {
                    elem.RefreshInfo(inputVignette.RefTooltip3D);
                    return;
                }

            }
        }

        /// <summary>
        /// Runs the base delete, then disables the tabs and every list entry until CancelDelete
        /// re-enables them.
        /// </summary>
        public override void DeleteTarget(ViewportVignettes vignette, string localeID)
        {
            base.DeleteTarget(vignette, localeID);
            ChangeTabsInteractableState(false);
            ChangeVignettesInteractable(false);
        }

        protected override void CancelDelete()
        {
            base.CancelDelete();
            ChangeTabsInteractableState(true);
            ChangeVignettesInteractable(true);
        }

        /// <summary>
        /// Public entry point for the Gestion tab click and for vignette buttons. It always unlinks
        /// without delay.
        /// </summary>
        public void QuickUnlinkCameraDrone()
        {
            UnlinkCameraDrone(false);
        }

        #endregion _Gestions de la liste des vignettes

        #region _Visualisation d'infobulle

        /// <summary>
        /// Runs on an Actions tab click. It first unlinks the drone, then chooses what to show.
        /// With nothing visualized, a non-empty list and no user choice yet, it shows the last
        /// vignette in the manager's list. Otherwise it re-links the current vignette, or shows the
        /// empty message when there is none.
        /// </summary>
        private void AssignVignetteToVisualize()
        {
            UnlinkCameraDrone(false);

            if (m_idCurrentVisualizedVignette == -1)
            {

                if (Managers.GlobalManager.Instance.VignetteGestionManager?.GetListInfoActionsVignettes().Count > 0 && !m_alreadySelectedVisualizedVignette)
                {
                    // Passes false, so an automatic pick does not block a later automatic pick.
                    ChargeVignetteInVisualization(Managers.GlobalManager.Instance.VignetteGestionManager?.GetListInfoActionsVignettes().Last(), false);
                    return;
                }

            }

            if (m_currentVisualizedVignette != null)
            {

                ChargeVignetteInVisualization(m_currentVisualizedVignette, false);

            }

            else
            {

                m_messageVisualizationEmpty.SetActive(true);

            }

        }

        /// <summary>
        /// Stores the vignette and its index, links the drone to its tooltip, opens the tooltip's
        /// info menu and unfolds it. Only calls started by the user set
        /// m_alreadySelectedVisualizedVignette.
        /// </summary>
        public void ChargeVignetteInVisualization(InfoActionsVignette infoActionsVignette, bool startedByUser)
        {

            if (infoActionsVignette != null)
            {

                m_messageVisualizationEmpty.SetActive(false);
            }
            else
            {

                m_messageVisualizationEmpty.SetActive(true);
            }

            m_currentVisualizedVignette = infoActionsVignette;
            m_idCurrentVisualizedVignette = m_currentVisualizedVignette.Index;

            LinkCameraDroneToInfoBulle();
            // The tool's transform is passed when there is one, and null otherwise.
            m_currentVisualizedVignette.RefTooltip3D.UpdateInfoMenuState(true,
                m_toolBehaviour ? m_toolBehaviour.transform : null);
            m_currentVisualizedVignette.RefTooltip3D.AnchorAndUnfold();

            if (startedByUser)
            {
                m_alreadySelectedVisualizedVignette = true;
            }
        }


        /// <summary>
        /// Cette fonction met en visualisation la vignette appelant.
        /// </summary>
        public void ForceVignetteVisualizationByToolTip3D(ToolTipModel3D tooltip3D)
        {
            UnlinkCameraDrone(false);
            var contextVignetteInfoActions = Managers.GlobalManager.Instance.VignetteGestionManager;

            if (contextVignetteInfoActions == null)
            {

                Debug.LogError("[InfoActionsMenu : ForceVignetteVisualizationByToolTip3D] : VignetteGestionManager is null ");

                return;
            }

            // Picks the first manager vignette whose tooltip is the given one. If none matches,
            // the drone simply stays unlinked.
            foreach (var vignette in contextVignetteInfoActions.GetListInfoActionsVignettes())
            {

                if (vignette && vignette.RefTooltip3D == tooltip3D)
                {
                    ChargeVignetteInVisualization(vignette, true);
                    // Switching to the Actions tab fires AssignVignetteToVisualize, which unlinks
                    // the drone and re-links it to the same vignette, because
                    // m_currentVisualizedVignette is now set.
                    ShowVisualizationMenu();
                    return;
                }

            }
        }

        public void ShowVisualizationMenu()
        {

            // Also changes the tab that later ChangeTab calls select, until OnEnable resets it.
            m_initialShownSublet = Sublets.Actions;
            ChangeTab();
        }

        /// <summary>
        /// The drone is linked to the tooltip's transform before AddCameraDrone runs. On the first
        /// drone, AddCameraDrone moves the tooltip to its hidden position. The camera is placed 0.1
        /// behind on local Z, and its view is sized to the tooltip's collider and measured screen
        /// area.
        /// </summary>
        private void LinkCameraDroneToInfoBulle()
        {
            if (m_currentCameraInfobulleDesktop == null || m_cameraDrone == null)
            {
                RecreateCameraDrone();
            }

            m_currentCameraInfobulleDesktop.SetActive(true);
            m_cameraDrone.LinkToNewParent(m_currentVisualizedVignette.RefTooltip3D.transform);
            m_cameraDrone.SetLocalTransform(new Vector3(0, 0, -0.1f),
                Quaternion.identity, new Vector3(1, 1, 1));

            // The drone is registered with the pool vignette, not with the list copy, because the
            // pool vignette's drone count decides when the tooltip is hidden and restored.
            m_currentVisualizedVignette.RefPoolInfoActionsVignette.AddCameraDrone(m_cameraDrone);
            var resizeCameraViewToFitObjectSize = m_currentCameraInfobulleDesktop.GetComponent<ResizeCameraViewToFitObjectSize>();
            BoxCollider targetCollider = m_currentVisualizedVignette.RefTooltip3D.gameObject.GetComponent<BoxCollider>();
            resizeCameraViewToFitObjectSize.m_targetSize = targetCollider;

            /// Après avoir pris des mesures sur les info-bulles, il s'avère qu'elles mesurent pour la pluspart 1.4999 X 3.06589
            /// Avec une hauteur uniforme d'environ 0,92 m sur les Y
            /// En profondeur (Z) elle fait 0,0100002
            var localScale = m_currentVisualizedVignette.RefTooltip3D.transform.localScale;
            // Example: with a local scale of (2, 1, 1), screenSize is (3, 0.92, 0.01). Depth stays
            // 0.01 whatever the scale.
            var screenSize = new Vector3(1.5f * localScale.x, 0.92f * localScale.y, 0.01f);
            /// x : 0, y : (taille de l'écran (0.92*scaleIB.y) - 0.46) , z : 0.01
            var offsetPosition = new Vector3(0, -0.46f, 0.01f);
            // The offset -0.46 is half of the unscaled 0.92 height and is not multiplied by the
            // scale.
            resizeCameraViewToFitObjectSize.RefreshCameraViewSizeAndPosition(screenSize, offsetPosition);
        }

        /// <summary>
        /// Unlink
        /// </summary>
        private void UnlinkCameraDrone(bool delayedUnlink)
        {
            // Removal comes first so that the pool vignette can restore its tooltip when its drone
            // count reaches zero, and then the drone goes back to its original parent.
            if (m_currentVisualizedVignette != null)
            {
                m_currentVisualizedVignette.RefPoolInfoActionsVignette.RemoveCameraDrone(m_cameraDrone);
            }

            if (m_cameraDrone != null)
            {
                m_cameraDrone.UnlinkAndReturnToOriginalParent(delayedUnlink);
            }
        }

        /// <summary>
        /// Clears and reinitializes the camera's render texture with m_rawImageToProjectInto as its
        /// target. It then gives the raw image's raycaster events component this camera and resets
        /// that component's state.
        /// </summary>
        private void CleanCameraToRawImage()
        {
            /// INITIALISATION CAMERA TEXTURE

            var cameraToRawImage = m_currentCameraInfobulleDesktop.GetComponent<CameraToRawImage>();
            cameraToRawImage.CleanRenderTexture();
            cameraToRawImage.RawImage = m_rawImageToProjectInto;
            cameraToRawImage.InitializeRenderTexture();
            m_rawImageToProjectInto.GetComponent<RawImageCameraRaycasterEvents>().CameraRaycaster = m_currentCameraInfobulleDesktop.GetComponent<Camera>();
            m_rawImageToProjectInto.GetComponent<RawImageCameraRaycasterEvents>().CleanVariables();
        }

        #endregion _Visualisation d'infobulle
    }
}
