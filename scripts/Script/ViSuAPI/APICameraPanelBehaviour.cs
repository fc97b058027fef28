/*
 * Drives the camera form used both to create a camera and to edit an existing one. OnEnable fills
 * the fields from CurrentItem and shows Save, or resets to a blank form with Create when there is
 * none. CreateCamera spawns the prefab in front of the headset and orients it. It then registers,
 * names and adds the camera to the session, requests its vignette, sends a creation message over
 * the API socket and resets the form. Save writes the fields back to CurrentItem; the save and
 * cancel methods then return to the management tab or the formation menu.
 */
using Script.Formation.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Script.General.Managers;
using Script.IHM;
using ViSuSerializing;
using Script.GalmeNoAPI;
using Script.General;
using Script.Vignettes;

namespace Script.ViSuAPI
{
    public class APICameraPanelBehaviour : MonoBehaviour,IPanelBehaviour<APICamera>
    {
        [SerializeField]
        private TMP_InputField m_cameraName;

        [SerializeField]
        private TMP_InputField m_cameraDescription;

        [SerializeField]
        private Slider m_cameraSlider;

        [SerializeField]
        private TMP_Text m_cameraSliderValue;

        [SerializeField]
        private VRButton m_cameraCreateButton;

        [SerializeField]
        private VRButton m_cameraSaveButton;

        [SerializeField]
        private VRButton m_cameraCancelButton;

        [SerializeField]
        private MenuWithTabsGenerator m_menuTabs;

        [SerializeField]
        private GameObject m_gestionTab;

        /// <summary>
        /// Looked up on every access from the VrInputfield on the name field.
        /// </summary>
        private KeyboardController m_keyboardController => m_cameraName.GetComponent<VrInputfield>().m_keyboard;

        public APICamera CurrentItem { get; set; }

        void OnEnable()
        {
            if (CurrentItem != null)
            {
                m_cameraName.text = CurrentItem.name;
                m_cameraDescription.text = CurrentItem.Description;
                m_cameraSlider.value = CurrentItem.Fov;
                m_cameraCreateButton.gameObject.SetActive(false);
                m_cameraSaveButton.gameObject.SetActive(true);
                // Cancel is shown only when a tabs menu is assigned, since Cancel navigates
                // through it.
                m_cameraCancelButton.gameObject.SetActive(m_menuTabs);
            }
            else Reset();

            // Runs in both create and edit modes, after the fields are filled.
            InitializeUnmodifiableParameters();
        }

        private void InitializeUnmodifiableParameters()
        {
            // Name editing is disabled only when editing a camera whose item's formation data is a
            // FormationStep.
            var enableNameEdition = CurrentItem == null || CurrentItem.Item is not {FormationData: FormationStep};
            m_cameraName.interactable = enableNameEdition;
        }

        private void OnDisable()
        {
            m_keyboardController?.gameObject.SetActive(false);
        }

        public void Cancel()
        {
            CurrentItem = null;
            m_menuTabs.Navigate(m_gestionTab.gameObject);
        }

        /// <summary>
        /// Restores create mode with empty text, a 60-degree FOV and no current item. Unity also
        /// calls a method named Reset in the editor when the component is added or reset.
        /// </summary>
        void Reset()
        {
            m_cameraName.text = "";
            m_cameraDescription.text = "";
            m_cameraSlider.value = 60;
            m_cameraCreateButton.gameObject.SetActive(true);
            m_cameraSaveButton.gameObject.SetActive(false);
            m_cameraCancelButton.gameObject.SetActive(false);
            CurrentItem = null;
        }

        public void CreateCamera()
        {
            Transform t = VSPlayer.Instance.hmdTransform;
            // The prefab appears one unit along the headset's forward direction with no rotation,
            // then is oriented below.
            GameObject camera = Instantiate(GlobalManager.Instance.GetResources().APICamera, t.position + t.forward,Quaternion.Euler(Vector3.zero));
            camera.transform.parent = GlobalManager.Instance.SessionManager.SessionApiWorkspace.ApiObjectHolder.transform;
            APICamera apiCamera = camera.GetComponent<APICamera>();
            apiCamera.SetDescription(m_cameraDescription.text);
            apiCamera.SetAppState(AppState.GetApplicationMode());
            if (VSPlayer.Instance.IsVRMode())
            {
                Transform cam = camera.transform;
                // In VR the camera first looks at the headset at its own height; the 180-degree
                // turn then makes it face away from the user, horizontally.
                cam.LookAt(new Vector3(t.position.x, cam.position.y, t.position.z));
                cam.Rotate(0, 180, 0);
            }
            else
            {
                camera.transform.forward = t.forward;
            }
            // The slider value is rounded, so 59.6 becomes 60.
            apiCamera.Fov = Mathf.Round(m_cameraSlider.value);
            GlobalManager.Instance.APIManager.RegisterNewObject(apiCamera, GlobalManager.Instance.SessionManager.SessionApiWorkspace);

            // An empty name falls back to the localized word for Camera followed by the ID, for
            // example "Camera 12".
            apiCamera.SetName(RvUtil.IsEmpty(m_cameraName.text) ? $"{LocalizationUtil.GetLocalizedString("Evronex API", "Camera")} {apiCamera.ID}" : m_cameraName.text);
            // The item is created here; the earlier SetDescription skipped its session update
            // because Item was still null.
            apiCamera.AddToSession();
            GlobalManager.Instance.APIManager.OnChangeToListSavableObject();

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(camera));
            CreateCameraMessage msg = new CreateCameraMessage(apiCamera.ID, camera.name);
            GlobalManager.Instance.APIManager.SocketSendMessage(msg);

            // Clears the form for the next creation.
            Reset();
        }

        public void SaveEdition()
        {
            Save();
            Reset();
            if (m_menuTabs)
            {
                m_menuTabs.Navigate(m_gestionTab.gameObject);
            }
        }

        private void Save()
        {
            // Creating the item first makes the Item checks in SetName and SetDescription pass, so
            // both push updates. The final UpdateSession covers the app state and FOV, which are
            // set without one.
            CurrentItem.ToItem();
            CurrentItem.SetName(m_cameraName.text);
            CurrentItem.SetDescription(m_cameraDescription.text);
            CurrentItem.SetAppState(AppState.GetApplicationMode());
            CurrentItem.Fov = Mathf.Round(m_cameraSlider.value);
            CurrentItem.UpdateSession();
        }

        public void SaveEditionFormationMenu()
        {
            Save();
            CancelFormationMenu();
        }

        private Script.Formation.IHM.FormationMenu m_formationMenu = null;

        public void SetFormationMenu(Script.Formation.IHM.FormationMenu menu) => m_formationMenu = menu;

        /// <summary>
        /// Expects SetFormationMenu to have been called first; it hides this panel and reopens the
        /// formation menu's element list.
        /// </summary>
        public void CancelFormationMenu()
        {
            this.gameObject.SetActive(false);
            m_formationMenu.GetGestionElementList().SetActive(true);
        }
        
        public void SetActiveCancelButton() => m_cameraCancelButton.gameObject.SetActive(true);

        /// <summary>
        /// Shows the slider rounded to an integer, matching the FOV that creation and saving apply.
        /// </summary>
        public void UpdateSliderValue() => m_cameraSliderValue.text = Mathf.Round(m_cameraSlider.value).ToString();
    }
}
