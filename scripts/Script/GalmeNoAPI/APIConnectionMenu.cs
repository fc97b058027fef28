/*
 * Drives the API connection menu: connect and disconnect inputs that follow the API manager's
 * connection state, a licence gate on three tabs, lists of copied vignettes filtered by per-type
 * flags, a list of special library models, and a scaled miniature preview. Start reads the current
 * state once and then subscribes to manager, library, launch, vignette and Photon events so later
 * changes repaint the menu. The library and launch handlers unsubscribe themselves after running,
 * and OnDestroy removes the rest. Each list refresh destroys the previous copies before cloning
 * fresh ones from the vignette manager's pools. Inside a network room, only the master client sees
 * the accessible panel.
 */
using System;
using System.Collections.Generic;
using Script.General.Managers;
using Script.Library3d;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.UI;
using Script.IHM;
using Script.IHM.Library3d;
using Script.Vignettes;
using Sirenix.Utilities;
using TMPro;
using UnityEngine.Networking;
using Script.ViSuAPI;

namespace Script.GalmeNoAPI
{
    public class APIConnectionMenu : AbstractClasses.MenuVignettable
    {
        [SerializeField] CustomButtonBoolean m_sendApiCollisionButton;
        [SerializeField] private Button m_connectionMenuGo;
        [SerializeField] private Button m_gestionMenuGo;
        [SerializeField] private Button m_bibliothequeMenuGo;
        [SerializeField] private Button m_creationMenuGo;
        [SerializeField] private MenuWithTabsGenerator m_creationMenuTabsGenerator;
        [SerializeField] private MenuWithTabsGenerator m_menuWithTabsGenerator;
        /// <summary>
        /// Clones of the API object instance vignettes; emptied and refilled by
        /// RefreshListObjectInstanced.
        /// </summary>
        private List<GameObject> m_objectInstancedList = new();

        [SerializeField] private GameObject m_objectCreatedContent;
        /// <summary>
        /// Clones of the API game object vignettes; they share m_objectCreatedContent as parent
        /// with the instanced list.
        /// </summary>
        private readonly List<GameObject> m_gameObjectList = new();
        /// <summary>
        /// Rows created by RefreshLibrary, one per special library model.
        /// </summary>
        private readonly List<GameObject> m_modelItem = new();

        [SerializeField] private Button m_connectButton, m_disconnectButton;
        [SerializeField] private TMP_InputField m_ipInput, m_portInput;
        [SerializeField] private Image m_connectionStatus;
        [SerializeField] private GameObject m_accessiblePanel, m_nonAccessiblePanel;

        [SerializeField] private GameObject m_libraryContent;
        [SerializeField] private TMP_Text m_apiPathDisplay;

        [SerializeField] private GameObject m_apiModelItemPrefab;

        [SerializeField] private BoxCollider m_miniatureHolderBoxCollider;
        [SerializeField] private GameObject m_transparentBoundingBoxPrefab;

        /// <summary>
        /// The previewed model, parented under the miniature holder by SetMiniature and destroyed
        /// by UnSelectMiniature.
        /// </summary>
        private GameObject m_currentMiniature;
        private GameObject m_goTransparentBoundingBox;

        [SerializeField] APISensorPanelBehaviour m_sensorCreationPanel;
        [SerializeField] APISignalPanelBehaviour m_signalCreationPanel;
        [SerializeField] APICameraPanelBehaviour m_cameraPanel;
        [SerializeField] APILightPanelBehaviour m_lightPanel;
        [SerializeField] SoundEditionMenu m_soundPanel;

        /// <summary>
        /// Every flag starts true; each Toggle method sets one flag and rebuilds both lists.
        /// m_showModels hides the whole instanced list, while the others filter game object
        /// vignettes by API type.
        /// </summary>
        private bool m_showModels = true;
        private bool m_showText = true;
        private bool m_showPhysicalData = true;
        private bool m_showSensor = true;
        private bool m_showSignal = true;
        private bool m_showSounds = true;
        private bool m_showCamera = true;
        private bool m_showLight = true;

        public void Start()
        {
            // The current state is applied before subscribing, so the inputs are right even if the
            // connection was opened before this menu started.
            if (GlobalManager.Instance.APIManager.IsConnected)
            {
                ChangeInputToConnected();
            }

            else
            {
                ChangeInputToDisconnected();
            }

            GlobalManager.Instance.APIManager.OnAPIConnect += ChangeInputToConnected;
            GlobalManager.Instance.APIManager.OnAPIDisconnect += ChangeInputToDisconnected;

            // If the special library is already loaded it is listed now; otherwise RefreshLibrary
            // waits on the import event and removes itself from it after its first run.
            if (GlobalManager.Instance.Library3dManager.SpecialLibraryLoaded)
            {
                RefreshLibrary();
            }
            else
            {
                Library3dManager.SpecialLibraryImport += RefreshLibrary;
            }

            // Same pattern as the library: CheckAPILicense unsubscribes itself, so it runs once
            // through the event.
            if (LaunchingBehaviour.InitialLoadingEnded)
            {
                CheckAPILicense();
            }
            else
            {
                LaunchingBehaviour.OnEndInitialLoadingAction += CheckAPILicense;
            }

            RefreshLists();
            VignetteGestionManager.OnChangeToListAPIObjectInstance += RefreshLists;
            VignetteGestionManager.OnChangeToListAPIGameObject += RefreshLists;
            GlobalManager.Instance.APIManager.OnSendCollisionBoolChanged += RefreshSendCollisionButton;

            // Instance may be null, hence the null-conditional call. If the room was already
            // joined, the join event will not fire again, so the handler is called directly.
            PhotonNetworkManager.Instance?.RegisterToRoomEvents(OnJoinedNetworkRoom, OnLeftNetworkRoom);
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                OnJoinedNetworkRoom();
            }
        }

        /// <summary>
        /// Joining a room closes any open API connection and re-evaluates panel access. It also
        /// listens for other players leaving, because the master client can change then.
        /// </summary>
        private void OnJoinedNetworkRoom()
        {
            SetNetworkUsability(true);
            CloseConnection();
            PhotonNetworkManager.Instance.PhotonNetworkInstance.OnOtherLeavingRoomDelayed += OnOtherUserLeavingRoom;
        }

        private void OnLeftNetworkRoom()
        {
            SetNetworkUsability(false);
        }

        /// <summary>
        /// Another player leaving can make this client the master, so access is checked again with
        /// inRoom true.
        /// </summary>
        private void OnOtherUserLeavingRoom(Photon.Realtime.Player otherPlayer)
        {
            SetNetworkUsability(true);
        }

        private void UnsubscribeToNetworkEvents()
        {
            // Unity's bool conversion also treats a destroyed manager as absent, so a torn-down
            // manager is skipped.
            if (!PhotonNetworkManager.Instance)
            {
                return;
            }

            PhotonNetworkManager.Instance.RemoveFromRoomEvents(OnJoinedNetworkRoom, OnLeftNetworkRoom);
            if (PhotonNetworkManager.Instance.PhotonNetworkInstance)
            {
                PhotonNetworkManager.Instance.PhotonNetworkInstance.OnOtherLeavingRoomDelayed -= OnOtherUserLeavingRoom;
            }
        }

        private void OnEnable()
        {
            // Rebuilds the lists and resyncs the button and panels each time the object becomes
            // active.
            RefreshLists();
            RefreshSendCollisionButton();
            SetNetworkUsability(PhotonNetworkManager.IsConnectedToRoom);
        }

        /// <summary>
        /// Only a non-master client inside a room gets the blocked panel. For example, inRoom true
        /// with IsMasterClient false shows m_nonAccessiblePanel, while inRoom false shows
        /// m_accessiblePanel whatever the master status.
        /// </summary>
        private void SetNetworkUsability(bool inRoom)
        {
            if (inRoom && !Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                m_nonAccessiblePanel.SetActive(true);
                m_accessiblePanel.SetActive(false);
                return;
            }

            m_nonAccessiblePanel.SetActive(false);
            m_accessiblePanel.SetActive(true);
        }

        private void RefreshSendCollisionButton()
        {
            // The collision button is an optional reference, so a missing one is skipped.
            if(m_sendApiCollisionButton != null)
            {
                m_sendApiCollisionButton.SetState(GlobalManager.Instance.APIManager.SendCollisionMsg);
            }
        }

        public void ChangeSendCollision()
        {
            // Writes the inverse of the button's current State into the manager. The button is
            // resynced through RefreshSendCollisionButton, which Start subscribed to the manager's
            // change event.
            GlobalManager.Instance.APIManager.SendCollisionMsg = !m_sendApiCollisionButton.State;
        }

        private void RefreshLists()
        {
            RefreshListObjectInstanced();
            RefreshListGameObject();
            // Re-applied after the rebuild so the panel matches the current room and master state.
            SetNetworkUsability(PhotonNetworkManager.IsConnectedToRoom);
        }

        public void CheckAPILicense()
        {
            // Tabs are only blocked, never unblocked, so a licence flag that turns true later does
            // not reopen them here. Each blocked tab shows the localized message for the
            // ("Licence", "NoAPILicence") key pair.
            if (!LicenseGlobalManager.Instance.FeaturesManager.APIFlag)
            {
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_gestionMenuGo, ("Licence", "NoAPILicence"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_bibliothequeMenuGo, ("Licence", "NoAPILicence"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_creationMenuGo, ("Licence", "NoAPILicence"));
            }

            LaunchingBehaviour.OnEndInitialLoadingAction -= CheckAPILicense;
        }

        private void ChangeInputToConnected()
        {
            m_connectButton.gameObject.SetActive(false);
            m_disconnectButton.gameObject.SetActive(true);
            m_ipInput.interactable = false;
            m_portInput.interactable = false;
            // The status image is optional; when present it is green while connected and red while
            // disconnected.
            if (m_connectionStatus)
            {
                m_connectionStatus.color = Color.green;
            }
        }

        private void ChangeInputToDisconnected()
        {
            m_connectButton.gameObject.SetActive(true);
            m_disconnectButton.gameObject.SetActive(false);
            m_ipInput.interactable = true;
            m_portInput.interactable = true;
            if (m_connectionStatus)
            {
                m_connectionStatus.color = Color.red;
            }
        }

        public void StartListenerViaButton()
        {
            // The licence is checked again here because the connect button is not among the
            // blocked tabs.
            if (!LicenseGlobalManager.Instance.FeaturesManager.APIFlag)
            {
                NotificationManager.Get()?.CreateNotification(
                    LocalizationUtil.GetLocalizedString("Licence", "NoAPILicence")
                );
                return;
            }

            // Int32.Parse throws on empty or non-numeric port text and on values outside the int
            // range.
            GlobalManager.Instance.APIManager.StartListener(m_ipInput.text, Int32.Parse(m_portInput.text));
        }

        public void CloseConnection()
        {
            GlobalManager.Instance.APIManager.CloseConnection();
        }

        public void ChangeCoordinateSystem(bool isUnity)
        {
            GlobalManager.Instance.APIManager.ChangeCoordinateSystem(isUnity);
        }

        /// <summary>
        /// Rebuilds the instanced list. Old clones are destroyed and the list cleared before the
        /// m_showModels check, so hiding models leaves the list empty. Each pooled vignette is
        /// cloned under the content, linked back to its original through SetPoolReference, and
        /// given this menu.
        /// </summary>
        void RefreshListObjectInstanced()
        {
            foreach (GameObject go in m_objectInstancedList)
            {
                Destroy(go);
            }

            m_objectInstancedList.Clear();
            if (!m_showModels) return;

            foreach (APIObjectInstanceVignette obj in GlobalManager.Instance.VignetteGestionManager
                         .GetListAPIObjectInstanceVignettes())
            {
                GameObject go = Instantiate(obj.gameObject, m_objectCreatedContent.transform);
                APIObjectInstanceVignette component = go.GetComponent<APIObjectInstanceVignette>();

                component.SetPoolReference(obj);
                component.Menu = this;
                m_objectInstancedList.Add(go);
            }
        }

        void RefreshListGameObject()
        {
            foreach (GameObject go in m_gameObjectList)
            {
                Destroy(go);
            }

            m_gameObjectList.Clear();

            foreach (APIGameObjectVignette obj in GlobalManager.Instance.VignetteGestionManager
                         .GetListAPIGameObjectVignettes())
            {
                // A vignette whose type flag is off is skipped by continue, which goes to the next
                // loop item. Types with no case here are always shown.
                switch (obj.ApiObject.GetAPIType())
                {
                    case APIObjectType.Text:
                        if (!m_showText) continue;
                        break;
                    case APIObjectType.PhysicalData:
                        if (!m_showPhysicalData) continue;
                        break;
                    case APIObjectType.Sensor:
                        if (!m_showSensor) continue;
                        break;
                    case APIObjectType.Signal:
                        if (!m_showSignal) continue;
                        break;
                    case APIObjectType.AudioSource:
                        if (!m_showSounds) continue;
                        break;
                    case APIObjectType.Camera:
                        if (!m_showCamera) continue;
                        break;
                    case APIObjectType.Light:
                        if (!m_showLight) continue;
                        break;
                }

                GameObject go = Instantiate(obj.gameObject, m_objectCreatedContent.transform);
                APIGameObjectVignette component = go.GetComponent<APIGameObjectVignette>();
                component.SetPoolReference(obj);

                // The clone's visibility is copied from the scene object's activeSelf when the API
                // object and its GameObject exist; otherwise it is left as cloned.
                if (component != null && component.ApiObject != null && component.ApiObject.GetGameObject() != null)
                {
                    component.SetVisibility(component.ApiObject.GetGameObject().activeSelf);
                }

                component.Menu = this;
                m_gameObjectList.Add(go);
            }
        }

        public void ToggleCreationPanel(int i)
        {
            // 0 shows the sensor panel and 1 the signal panel; any other value hides both.
            m_sensorCreationPanel.gameObject.SetActive(i == 0);
            m_signalCreationPanel.gameObject.SetActive(i == 1);
        }

        public void ToggleModels(bool b)
        {
            m_showModels = b;
            RefreshLists();
        }

        public void ToggleText(bool b)
        {
            m_showText = b;
            RefreshLists();
        }

        public void TogglePhysicalData(bool b)
        {
            m_showPhysicalData = b;
            RefreshLists();
        }

        public void ToggleSensor(bool b)
        {
            m_showSensor = b;
            RefreshLists();
        }

        public void ToggleSignal(bool b)
        {
            m_showSignal = b;
            RefreshLists();
        }

        public void ToggleCamera(bool b)
        {
            m_showCamera = b;
            RefreshLists();
        }

        public void ToggleLight(bool b)
        {
            m_showLight = b;
            RefreshLists();
        }

        public void OpenEditionTab(IApiObject apiObject)
        {
            // Picks the edit panel by the object's runtime type, sets that panel's current item,
            // then opens it inside the creation tab. Camera and light navigate to their panel's
            // parent object, while sensor, signal and sound use the panel itself. Any other type
            // does nothing.
            switch (apiObject)
            {
                case APICamera camera:
                    m_cameraPanel.CurrentItem = camera;
                    Navigate(m_creationMenuTabsGenerator.gameObject, m_cameraPanel.transform.parent.gameObject);
                    return;
                case APILight light:
                    m_lightPanel.CurrentItem = light;
                    Navigate(m_creationMenuTabsGenerator.gameObject, m_lightPanel.transform.parent.gameObject);
                    return;
                case APISensor sensor:
                    m_sensorCreationPanel.CurrentSensor = sensor;
                    Navigate(m_creationMenuTabsGenerator.gameObject, m_sensorCreationPanel.gameObject);
                    return;
                case APISignal signal:
                    m_signalCreationPanel.CurrentSignal = signal;
                    Navigate(m_creationMenuTabsGenerator.gameObject, m_signalCreationPanel.gameObject);
                    return;
                case AudioSourceObjectBehaviour sound:
                    m_soundPanel.CurrentItem = sound;
                    Navigate(m_creationMenuTabsGenerator.gameObject, m_soundPanel.gameObject);
                    return;
            }
        }

        private void Navigate(GameObject menu, GameObject subMenu)
        {
            // Each level is navigated only if it is not already displayed. The outer tab is
            // handled first, then the creation sub-tab.
            if (m_menuWithTabsGenerator.CurrentDisplayedMenu.gameObject != menu)
            {
                m_menuWithTabsGenerator.Navigate(menu);
            }

            if (m_creationMenuTabsGenerator.CurrentDisplayedMenu.gameObject != subMenu)
            {
                m_creationMenuTabsGenerator.Navigate(subMenu);
            }
        }

        public void ToggleSounds(bool b)
        {
            m_showSounds = b;
            RefreshLists();
        }

        void RefreshLibrary()
        {
            // Shows the configured library path, then replaces the old rows with one prefab row
            // per special model, each initialized with its model and this menu.
            m_apiPathDisplay.text = GlobalManager.Instance.ConfigManager.ApiLibraryPath;
            foreach (var go in m_modelItem)
            {
                Destroy(go);
            }

            foreach (Library3dModelItem model in GlobalManager.Instance.Library3dManager.FlatListSpecialModel3dItems)
            {
                GameObject go = Instantiate(m_apiModelItemPrefab, m_libraryContent.transform);
                m_modelItem.Add(go);
                go.GetComponent<APIModelItemUiBehaviour>().Initialize(model, this);
            }

            // Removes the import handler so later imports no longer rebuild this list.
            Library3dManager.SpecialLibraryImport -= RefreshLibrary;
        }

        public void UnSelectMiniature()
        {
            // Destroyed objects test false under Unity's bool conversion, so calling this twice
            // does nothing the second time.
            if (m_goTransparentBoundingBox)
            {
                Destroy(m_goTransparentBoundingBox);
                m_goTransparentBoundingBox = null;
            }

            if (m_currentMiniature)
            {
                Destroy(m_currentMiniature);
            }
        }

        public void SetMiniature(GameObject miniature)
        {
            // On desktop the holder is first moved in front of the head before the model is fitted
            // into it.
            if (!VSPlayer.Instance.IsVRMode())
            {
                InitializeMiniatureHolderAsDesktopUser();
            }

            UnSelectMiniature();

            Transform miniatureTransform = miniature.transform;

            // Renderers are searched including inactive children. With none, the miniature is
            // destroyed, so the caller's object is consumed either way.
            Renderer[] renderers = miniature.GetComponentsInChildren<Renderer>(true);
            if (renderers.IsNullOrEmpty())
            {
                Destroy(miniature);
                return;
            }

            // The model's world bounds are the union of every renderer's bounds, starting from the
            // first.
            Bounds modelBounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                modelBounds.Encapsulate(renderers[i].bounds);
            }

            Vector3 modelBoundsSize = modelBounds.size;
            float modelMaxSize = Mathf.Max(modelBoundsSize.x, modelBoundsSize.y, modelBoundsSize.z);

            Vector3 minMiniatureHolderSize = m_miniatureHolderBoxCollider.bounds.size;
            float minMiniatureHolderDimension =
                Mathf.Min(minMiniatureHolderSize.x, minMiniatureHolderSize.y, minMiniatureHolderSize.z);

            // Fits the model's largest side into the holder's smallest side. For example, a holder
            // of 0.5 x 0.5 x 0.3 and a model of 2 x 1 x 0.5 give 0.3 / 2 = 0.15.
            float scaleRatio = minMiniatureHolderDimension / modelMaxSize;

            // The bounds center is converted to the miniature's local space before rescaling and
            // reparenting, so it stays in the same frame as the children's local positions.
            Vector3 modelBoundsLocalCenter = miniatureTransform.InverseTransformPoint(modelBounds.center);

            miniatureTransform.localScale *= scaleRatio;

            // Parent of the GameObject miniature to the parent
            miniatureTransform.SetParent(m_miniatureHolderBoxCollider.transform);

            //fix center the model at 0;
            miniatureTransform.localPosition = Vector3.zero;
            // Shifting each child by that local center puts the bounds center at the holder's
            // origin, because the miniature itself now sits at local zero.
            for (int i = 0; i < miniatureTransform.childCount; i++)
            {
                miniatureTransform.GetChild(i).localPosition -= modelBoundsLocalCenter;
            }

            m_currentMiniature = miniature;

            // The box receives the bounds size measured before scaling.
            DisplayBoundingBoxWithDimensions(miniatureTransform, modelBoundsSize);
        }

        private void DisplayBoundingBoxWithDimensions(Transform holder, Vector3 modelBoundsSize)
        {
            // The box is a child of the miniature, so it follows its scale and placement. Its
            // first child is the cube that is sized to the model and has its collider enabled if
            // one is present.
            m_goTransparentBoundingBox = Instantiate(m_transparentBoundingBoxPrefab, holder);
            GameObject cube = m_goTransparentBoundingBox.transform.GetChild(0).gameObject;
            cube.transform.localScale = modelBoundsSize;

            var cubeCollider = cube.GetComponent<BoxCollider>();
            if (cubeCollider)
            {
                cubeCollider.enabled = true;
            }

            m_goTransparentBoundingBox.transform.localPosition = Vector3.zero;
        }

        void InitializeMiniatureHolderAsDesktopUser()
        {
            Transform miniatureHolder = m_miniatureHolderBoxCollider.transform;
            Transform playerHMD = VSPlayer.Instance.hmdTransform;
            // On desktop the holder is scaled to 5 and placed 0.4 units along the head's forward
            // direction.
            miniatureHolder.localScale = Vector3.one * 5;
            miniatureHolder.position = playerHMD.position + 0.4f * playerHMD.forward;
        }

        private void OnDestroy()
        {
            // Removes the handlers added in Start; the library and launch handlers have already
            // removed themselves when they ran.
            GlobalManager.Instance.APIManager.OnAPIConnect -= ChangeInputToConnected;
            GlobalManager.Instance.APIManager.OnAPIDisconnect -= ChangeInputToDisconnected;
            GlobalManager.Instance.APIManager.OnSendCollisionBoolChanged -= RefreshSendCollisionButton;
            VignetteGestionManager.OnChangeToListAPIObjectInstance -= RefreshLists;
            VignetteGestionManager.OnChangeToListAPIGameObject -= RefreshLists;
            UnsubscribeToNetworkEvents();
        }
    }
}
