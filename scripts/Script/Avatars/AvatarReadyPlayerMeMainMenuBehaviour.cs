/*
 * Drives a menu panel for picking, importing and previewing avatars, and for editing the player's
 * height. The panel state (body type, custom or predefined list, target scroll view) is set by the
 * ChangeTo* methods, and RegenerateListOfAvatars then reads it to fill a scroll view with one
 * button per avatar folder. Clicking a button, or running an import, hands a path to AvatarManager
 * with two callbacks. A looping loading bar runs until the loaded callback stops it or it times
 * out, and the loaded callback also swaps the preview instance under the placeholder. A file
 * browser, shown in world space in VR and as an overlay on desktop, fills the local import path,
 * and switches between VR and desktop tear down any open browser.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Nova;

using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;
using VS;

using TMPro;
using Script.General.Managers;
using ReadyPlayerMe;
using System.IO;
using Script.IHM.SimpleFileBrowser;
using System.Globalization;
using SimpleFileBrowser;
using Script.Network.Photon;
using Sirenix.Utilities;

namespace Script.Avatars
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;
    public class AvatarReadyPlayerMeMainMenuBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField m_heightInputField;

        [SerializeField]
        private Transform m_avatarPlaceHolder;

        [SerializeField]
        private GameObject m_avatarAvailableWithPreviewPrefab;

        [SerializeField]
        private GameObject m_avatarAvailableWithoutPreviewPrefab;

        [SerializeField]
        private ScrollRect m_sharedTargetedScrollRect;
        [FormerlySerializedAs("m_targetedScrollRect")]
        [SerializeField]
        private ScrollRect m_localTargetedScrollRect;
        /// <summary>
        /// Scroll view that RegenerateListOfAvatars fills. Start sets it to the local one, and
        /// ChangeToPartage switches it to the shared one.
        /// </summary>
        private ScrollRect m_usedTargetedScrollRect;

        /// <summary>
        /// Vertical gap between two list buttons, in the same units as the button height read from
        /// the prefab.
        /// </summary>
        [SerializeField]
        private int m_stepBetweenRoomsUis = 20;
        /// <summary>
        /// Running loading-bar enumerator, kept so that AvatarLoadedCallbackForUi can stop it. Each
        /// new load overwrites it.
        /// </summary>
        IEnumerator m_loadingCoroutine = null;

        [SerializeField]
        private GameObject m_loadingBarGo;
        [SerializeField]
        private Image m_loadingBarImageToFill;

        [SerializeField]
        private Toggle m_showFemaleToggle;
        [SerializeField]
        private Toggle m_showMaleToggle;

        [SerializeField]
        private GameObject m_customAvailableGameObject;
        [SerializeField]
        private GameObject m_predefinedAvailableGameObject;

        [SerializeField]
        private GameObject m_displayedPreview;

        [SerializeField]
        private GameObject m_customNotUsableOfflineMessage;

        private AvatarManager m_avatarManager;

        [SerializeField]
        private Button m_chooseFullBodyTypeButton;
        [SerializeField]
        private Button m_chooseHalfBodyTypeButton;

        [SerializeField]
        private GameObject m_simpleFileBrowserOverlayPrefab;
        [SerializeField]
        private GameObject m_simpleFileBrowserWorldPrefab;
        [SerializeField]
        private Transform m_fileBrowserParent;
        [SerializeField]
        private GameObject m_fileBrowserSubMenuToHide;

        /// <summary>
        /// Buttons this panel instantiated for the current list. CreateAvatarStructAndDisplay
        /// destroys them all before building a new list.
        /// </summary>
        private List<GameObject> m_avatarsButtons = new List<GameObject>();
        /// <summary>
        /// Holds the browser instance from the last open, world or overlay, so
        /// ResetImportPanelToStandardUse can destroy it.
        /// </summary>
        private GameObject m_instanceOfWorldFileBrowser;

        [SerializeField]
        private Toggle m_saveFromUrlToPrivateToggle;
        [SerializeField]
        private Toggle m_saveFromUrlToSharedToggle;
        [SerializeField]
        private Toggle m_saveFromLocalToPrivateToggle;
        [SerializeField]
        private Toggle m_saveFromLocalToSharedToggle;

        [SerializeField]
        private TMP_InputField m_importFromUrlAsNameInputField;
        [SerializeField]
        private TMP_InputField m_importFromLocalAsNameInputField;
        [SerializeField]
        private TMP_InputField m_urlInputField;
        [SerializeField]
        private TMP_InputField m_importFromLocalInputField;
        [SerializeField]
        private GameObject m_importFromLocalKeyboard;
        [SerializeField]
        private TMP_InputField m_partagedFolderInputField;

        private TypeBody m_typeBody = TypeBody.FullBody;

        /// <summary>
        /// The checks run in order: an active custom object gives true, then an active predefined
        /// object gives false, then the shared scroll view being in use gives false. When none of
        /// these match, the getter logs an error, activates the custom object and returns true, so
        /// reading it can change the scene.
        /// </summary>
        private bool IsCustom
        {
            get
            {
                if (m_customAvailableGameObject.activeInHierarchy)
                    return true;
                if (m_predefinedAvailableGameObject.activeInHierarchy)
                    return false;

                if (m_sharedTargetedScrollRect == m_usedTargetedScrollRect)
                    return false;

                Debug.LogError($"[DEBUG] {nameof(IsCustom)} :: Undefined value. Both GameObjects are disabled");
                m_customAvailableGameObject.SetActive(true);
                return true;
            }
        }

        void Start()
        {
            VSPlayer.OnAfterSwitchingToDesktop += ResetImportPanelToStandardUse;
            VSPlayer.OnAfterSwitchingToVr += ResetImportPanelToStandardUse;

            // Has to be assigned before UpdateAllowedBodyTypes below, which reads it.
            m_avatarManager = GlobalManager.Instance.AvatarManager;

            if (!m_avatarPlaceHolder)
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: Start :: no avatar placeholder defined. Will be placed on (0;0;0)");
            }

            VSPlayer.OnAfterSwitchingToVr += UpdateAvatarWhenChangingPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop += UpdateAvatarWhenChangingPlayerMode;

            ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
            configurationManager.OnUserConfigurationUpdated += UpdateUserHeightFromConfigManager;
            // Called once right away so the height field shows the current value before any update
            // event fires.
            UpdateUserHeightFromConfigManager(configurationManager);

            UpdateAllowedBodyTypes();

            if (m_partagedFolderInputField)
            {
                m_partagedFolderInputField.text = configurationManager.FolderSharedAvatars;
            }
            // Start defaults to the local list until ChangeToPartage picks the shared one.
            m_usedTargetedScrollRect = m_localTargetedScrollRect;
        }

        private void UpdateAvatarWhenChangingPlayerMode()
        {
            UpdateAllowedBodyTypes();
        }

        /// <summary>
        /// Only toggles the Button components, not their GameObjects. Net result per value: Full
        /// enables only the full-body button, Half enables only the half-body button, None disables
        /// both, and All enables both.
        /// </summary>
        private void UpdateAllowedBodyTypes()
        {
            if (!m_chooseFullBodyTypeButton || !m_chooseHalfBodyTypeButton)
            {
                Debug.LogError("[Avatar Chooser] The type chooser buttons are not referenced. Can't update Allowed Body Types");
                return;
            }

            bool isFullBody = true;
            bool isHalfBody = true;
            switch (m_avatarManager.GetAllowedModelTypes())
            {
                case AvatarManager.AllowedModelTypes.Full: 
                    isFullBody = false;
                    break;
                case AvatarManager.AllowedModelTypes.Half:
                    isHalfBody = false;
                    break;
                case AvatarManager.AllowedModelTypes.None:
                    isFullBody = false;
                    isHalfBody = false;
                    break;
                case AvatarManager.AllowedModelTypes.All:
                    break;
            }

            m_chooseFullBodyTypeButton.enabled = isHalfBody;
            m_chooseHalfBodyTypeButton.enabled = isFullBody;
        }

        public void ChangeToHalfBody()
        {
            m_typeBody = TypeBody.HalfBody;
            // Half-body avatars have no gender split, so the gender toggles are made
            // non-interactive. RegenerateListOfAvatars ignores them for this type.
            m_usedTargetedScrollRect = m_localTargetedScrollRect;

            m_showFemaleToggle.enabled = false;
            m_showMaleToggle.enabled = false;
        }

        public void ChangeToFullBody()
        {
            m_typeBody = TypeBody.FullBody;
            m_usedTargetedScrollRect = m_localTargetedScrollRect;

            m_showFemaleToggle.enabled = true;
            m_showMaleToggle.enabled = true;
        }

        /// <summary>
        /// Gathers folders from AvatarManager based on IsCustom, m_typeBody and, for full body, the
        /// two gender toggles. With both toggles on, female folders come before male ones, but the
        /// coroutine sorts them anyway. Partage reads the same shared source whichever branch runs,
        /// and null or empty sources add nothing.
        /// </summary>
        public void RegenerateListOfAvatars()
        {
            List<DirectoryInfo> filesToDisplay = new List<DirectoryInfo>();
            if (IsCustom)
            {
                switch (m_typeBody)
                {
                    case TypeBody.FullBody:

                        if (m_showFemaleToggle.isOn)
                        {
                            var customFemaleFiles = m_avatarManager.CustomFemaleFullBodyFiles;
                            if (!customFemaleFiles.IsNullOrEmpty())
                                filesToDisplay.AddRange(customFemaleFiles);
                        }

                        if (m_showMaleToggle.isOn)
                        {
                            var customMaleFiles = m_avatarManager.CustomMaleFullBodyFiles;
                            if (!customMaleFiles.IsNullOrEmpty())
                                filesToDisplay.AddRange(customMaleFiles);
                        }
                        break;

                    case TypeBody.HalfBody:

                        var customHalfFiles = m_avatarManager.CustomHalfBodyFiles;
                        if (!customHalfFiles.IsNullOrEmpty())
                            filesToDisplay.AddRange(customHalfFiles);

                        break;

                    case TypeBody.Partage:
                        var partagedFiles = m_avatarManager.PartageAvatarFiles;
                        if (!partagedFiles.IsNullOrEmpty())
                            filesToDisplay.AddRange(partagedFiles);

                        break;
                }

                // The return keeps the predefined switch below from also running and starting a
                // second coroutine.
                StartCoroutine(CreateAvatarStructAndDisplay(filesToDisplay));
                return;
            }

            switch (m_typeBody)
            {
                case TypeBody.FullBody:

                    if (m_showFemaleToggle.isOn)
                    {
                        var predefinedFemaleFiles = m_avatarManager.PredefinedFemaleFullBodyFiles;
                        if (!predefinedFemaleFiles.IsNullOrEmpty())
                            filesToDisplay.AddRange(predefinedFemaleFiles);
                    }

                    if (m_showMaleToggle.isOn)
                    {
                        var predefinedMaleFiles = m_avatarManager.PredefinedMaleFullBodyFiles;
                        if (!predefinedMaleFiles.IsNullOrEmpty())
                            filesToDisplay.AddRange(predefinedMaleFiles);
                    }

                    break;

                case TypeBody.HalfBody:

                    var predefinedHalfFiles = m_avatarManager.PredefinedHalfBodyFiles;
                    if (!predefinedHalfFiles.IsNullOrEmpty())
                        filesToDisplay.AddRange(predefinedHalfFiles);
                    

                    break;

                case TypeBody.Partage:
                    var partagedFiles = m_avatarManager.PartageAvatarFiles;
                    if (!partagedFiles.IsNullOrEmpty())
                        filesToDisplay.AddRange(partagedFiles);


                    break;
            }

            StartCoroutine(CreateAvatarStructAndDisplay(filesToDisplay));
        }

        public void ChangeToPartage()
        {
            m_typeBody = TypeBody.Partage;
            // Only the shared type routes the list into the shared scroll view. Both other types
            // use the local one.
            m_usedTargetedScrollRect = m_sharedTargetedScrollRect;

            m_showFemaleToggle.enabled = true;
            m_showMaleToggle.enabled = true;
        }

        /// <summary>
        /// Fills the current scroll view with one button per folder, sorted by name, stacked
        /// top-down and centred on the content. IsCustom and the online state are checked after the
        /// one-frame wait, not when the list was built.
        /// </summary>
        IEnumerator CreateAvatarStructAndDisplay(List<DirectoryInfo> files)
        {
            //Destroy previous buttons
            foreach (var avatarButton in m_avatarsButtons)
            {
                VS.Util.GameObjectUtil.Destroy(avatarButton);
            }
            m_avatarsButtons.Clear();

            // Waits one frame after the destroy calls before the new buttons are added.
            yield return new WaitForEndOfFrame();

            // While PhotonNetworkManager.CanUseUrl is false, the list stays empty and only the
            // offline message is shown, for the custom lists.
            if (!PhotonNetworkManager.CanUseUrl && IsCustom)
            {
                m_customNotUsableOfflineMessage.SetActive(true);
                yield break;
            }
            else
            {
                m_customNotUsableOfflineMessage.SetActive(false); 
            }

            if (files.IsNullOrEmpty())
                yield break;

            // Ordinal sort is case-sensitive by character code, so "Zed" comes before "anna".
            files.Sort((directoryInfo1, directoryInfo2) => string.Compare(directoryInfo1.Name, directoryInfo2.Name, System.StringComparison.Ordinal));

            RectTransform contentTransform = m_usedTargetedScrollRect.content;

            float buttonHeight = 0;
            int numberOfItems = files.Count;
            bool isFirstItem = true;
            float totalHeight = 0;

            for (int i = 0; i < numberOfItems; i++)
            {
                DirectoryInfo currentDirectory = files[i];

                GameObject instantiated = null;
                // A cached preview sprite, keyed by the folder's full path, selects the prefab
                // that has an image slot.
                if (m_avatarManager.AvatarPreviewImageDictionary != null && m_avatarManager.AvatarPreviewImageDictionary.TryGetValue(currentDirectory.FullName, out var sprite))
                {
                    instantiated = Instantiate(m_avatarAvailableWithPreviewPrefab, contentTransform, false);
                    var images = instantiated.GetComponentsInChildren<Image>();
                    if (images != null && images.Length > 1 && images[1] != null)
                    {
                        // Index 1 is the second Image found in the button's hierarchy. The root's
                        // own Image, if it has one, comes first in that list.
                        images[1].sprite = sprite;
                    }
                }
                else
                {
                    instantiated = Instantiate(m_avatarAvailableWithoutPreviewPrefab, contentTransform, false);
                }
                RectTransform instantiatedTransform = instantiated.GetComponent<RectTransform>();

                if (isFirstItem)
                {
                    // The first button's height is used for the spacing of every button, including
                    // buttons from the other prefab. The total adds one extra button height as
                    // padding. Example: height 50, step 20, 3 items gives 3*70+50 = 260.
                    buttonHeight = instantiatedTransform.rect.height;
                    totalHeight = numberOfItems * (buttonHeight + m_stepBetweenRoomsUis) + buttonHeight;
                    isFirstItem = false;
                }

                // Positions step down from the top half of the content. With the numbers above,
                // 260/2 = 130, so the three buttons sit at y = 60, -10 and -80.
                instantiatedTransform.anchoredPosition = Vector3.up * (totalHeight / 2 - (i + 1) * (m_stepBetweenRoomsUis + buttonHeight));
                instantiatedTransform.localRotation = Quaternion.identity;

                m_avatarsButtons.Add(instantiated);

                TextMeshProUGUI textField = instantiated.GetComponentInChildren<TextMeshProUGUI>();
                if (textField)
                {
                    textField.text = currentDirectory.Name;
                }

                var visualButton = instantiated.GetComponent<VRButton>();
                if (visualButton)
                {
                    // currentDirectory is declared inside the loop body, so each lambda captures
                    // its own folder path.
                    visualButton.onClick.AddListener(() => LoadFromLocal(currentDirectory.FullName));
                }
            }

            // Sizes the content to the total height so scrolling covers all the buttons. It stays
            // unchanged when the method exits early for an empty list.
            contentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        }

        /// <summary>
        /// Accepts an existing file or an existing directory. The loading bar starts before the
        /// load call, and AvatarLoadedCallbackForUi hides it again.
        /// </summary>
        public void LoadFromLocal(string path)
        {
            if (!IsUrlCorrect(path, false))
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: OnLoad :: Url is invalid.");
                return;
            }

            // A 10-second limit: if no loaded callback arrives by then, the bar hides itself and
            // logs a timeout.
            m_loadingCoroutine = LoadingCoroutine(10.0f);
            StartCoroutine(m_loadingCoroutine);

            GlobalManager.Instance.AvatarManager.LoadAvatarFromLocalFile(path, AvatarImportedCallbackForUi, AvatarLoadedCallbackForUi);
        }

        public void ImportFromWebsite()
        {
            if (!IsUrlCorrect(m_urlInputField.text, true))
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: OnLoad :: Url is invalid.");
                return;
            }

            // An empty name is passed on when the name field is not assigned.
            string nameToSaveAt = "";
            if (m_importFromUrlAsNameInputField)
            {
                nameToSaveAt = m_importFromUrlAsNameInputField.text;
            }

            m_loadingCoroutine = LoadingCoroutine(10.0f);
            StartCoroutine(m_loadingCoroutine);
            
            if(GlobalManager.Instance)
                GlobalManager.Instance.AvatarManager.ImportAvatarAndSaveAt(m_urlInputField.text, "", nameToSaveAt, AvatarImportedCallbackForUi, AvatarLoadedCallbackForUi);
            else
            {
                Debug.LogError($"[RPM] No avatarManager found");
            }
        }

        /// <summary>
        /// Reads the path that OnSuccess or the user put into the import field. Unlike
        /// LoadFromLocal, this method only accepts a file, not a directory.
        /// </summary>
        public void ImportFromLocalFile() 
        {
            if (!File.Exists(m_importFromLocalInputField.text))
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: OnLoadFromLocalFile :: No file exists at {m_importFromLocalInputField.text}.");
                return;
            }

            string nameToSaveAt = "";
            if (m_importFromLocalAsNameInputField)
            {
                nameToSaveAt = m_importFromLocalAsNameInputField.text;
            }

            m_loadingCoroutine = LoadingCoroutine(10.0f);
            StartCoroutine(m_loadingCoroutine);
            
            if(GlobalManager.Instance)
                GlobalManager.Instance.AvatarManager.ImportAvatarFromLocalFileAndSaveAt(m_importFromLocalInputField.text, "", nameToSaveAt, AvatarImportedCallbackForUi, AvatarLoadedCallbackForUi);
            else
            {
                Debug.LogError($"[RPM] No avatarManager found");
            }
        }

        
        /// <summary>
        /// Tints the path field red for a missing path and white for an existing one, then has
        /// AvatarManager re-read the shared folder. It does not rebuild the displayed list.
        /// </summary>
        public void LoadFromNewPartagedFolder() 
        {
            if (!m_partagedFolderInputField)
                return;
            
            if (!IsUrlCorrect(m_partagedFolderInputField.text, false))
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: OnLoad :: Url is invalid.");
                m_partagedFolderInputField.transform.GetComponent<Image>().color = new Color(0.8f,0.1f, 0.1f);
                return;
            }
            
            m_partagedFolderInputField.transform.GetComponent<Image>().color = Color.white;
            m_avatarManager.ReParsePartagedAvatarFiles(m_partagedFolderInputField.text);
        }

        /// <summary>
        /// Web mode delegates to AvatarManager.IsUrlAWebUrl. Local mode only checks that a
        /// directory or file exists at the path. An empty string fails both.
        /// </summary>
        private bool IsUrlCorrect(string path, bool isHttpsUrl)
        {
            var localPath = path;
            if (localPath.IsEmpty())
            {
                Debug.LogError($"{nameof(AvatarLoader)} :: Url invalid :: string is empty.");
                return false;
            }

            if (isHttpsUrl)
                return AvatarManager.IsUrlAWebUrl(path);

            return System.IO.Directory.Exists(localPath)
                || System.IO.File.Exists(localPath);
        }

        /// <summary>
        /// Replaces the previous preview with a copy of the loaded avatar, so the object passed in
        /// is not re-parented. Under a placeholder the copy takes the placeholder's position,
        /// rotation and scale. Without one it sits at the world origin.
        /// </summary>
        protected virtual void OnAvatarInstantiation(GameObject avatarGo, AvatarMetadata metaData)
        {
            ClearDisplayedPreview();

            var instantiated = Instantiate(avatarGo);
            var instantiatedTransform = instantiated.transform;
            if (!m_avatarPlaceHolder)
            {
                instantiatedTransform.position = Vector3.zero;
            }
            else
            {
                instantiatedTransform.SetParent(m_avatarPlaceHolder);
                instantiatedTransform.localPosition = Vector3.zero;
                instantiatedTransform.localRotation = Quaternion.identity;
                instantiatedTransform.localScale = Vector3.one;
            }

            m_displayedPreview = instantiated;
        }

        private void AvatarImportedCallbackForUi(GameObject avatar)
        {
            Debug.Log("Avatar Imported!");
        }

        /// <summary>
        /// After a timeout the field still holds the finished enumerator. Stopping it then has no
        /// effect, and the bar is simply hidden again.
        /// </summary>
        private void AvatarLoadedCallbackForUi(GameObject avatar, AvatarMetadata metaData)
        {
            OnAvatarInstantiation(avatar, metaData);
            if (m_loadingCoroutine != null)
            {
                StopCoroutine(m_loadingCoroutine);
                m_loadingCoroutine = null;

                m_loadingBarGo.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the fill back and forth between 0 and 1 at one unit per second, reversing
        /// direction and fill side at each end. Example: at 60 fps one sweep takes about 60 frames,
        /// so a 10-second limit shows about ten sweeps. Image clamps the small overshoot past 0 or
        /// 1.
        /// </summary>
        IEnumerator LoadingCoroutine(float maxTime)
        {
            // Without its bar references the coroutine ends at once, and no timeout is logged.
            if (!m_loadingBarGo || !m_loadingBarImageToFill)
                yield break;

            m_loadingBarGo.gameObject.SetActive(true);

            float currentTime = 0;
            float fillAmount = 0;
            float sign = 1;
            while (currentTime < maxTime)
            {
                m_loadingBarImageToFill.fillAmount = fillAmount;

                yield return new WaitForEndOfFrame();

                float deltaTime = Time.deltaTime;
                currentTime += deltaTime;

                fillAmount += sign * deltaTime;

                if (Mathf.Abs(fillAmount) >= 1 || fillAmount <= 0)
                {
                    sign *= -1;
                    m_loadingBarImageToFill.fillClockwise = !m_loadingBarImageToFill.fillClockwise;
                }
            }

            m_loadingBarGo.gameObject.SetActive(false);
            Debug.LogError($"{nameof(AvatarLoader)} :: While loading : error, timeout.");
        }

        protected virtual void OnDestroy()
        {
            ClearDisplayedPreview();

            // The config manager is only reached when GlobalManager still exists. The VSPlayer
            // events below are static and are unsubscribed either way.
            if (GlobalManager.Instance)
            {
                ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
                configurationManager.OnUserConfigurationUpdated -= UpdateUserHeightFromConfigManager;
            }

            VSPlayer.OnAfterSwitchingToVr -= UpdateAvatarWhenChangingPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop -= UpdateAvatarWhenChangingPlayerMode;

            // Without these removals, a destroyed panel would still be invoked on the next mode
            // switch.
            VSPlayer.OnAfterSwitchingToDesktop -= ResetImportPanelToStandardUse;
            VSPlayer.OnAfterSwitchingToVr -= ResetImportPanelToStandardUse;
        }

        public void ClearDisplayedPreview()
        {
            if (!m_displayedPreview)
                return;

            VS.Util.GameObjectUtil.Destroy(m_displayedPreview);
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.75" gives 1.75 while "1,75" fails. Any failed
        /// parse stores 0 as the player height.
        /// </summary>
        public void SetUserHeight()
        {
            if (!float.TryParse(m_heightInputField.text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var height))
                height = 0;

            GlobalManager.Instance.ConfigManager.PlayerHeight = height;
        }

        /// <summary>
        /// Cuts the invariant text to its first four characters, which truncates rather than
        /// rounds. For example, 1.789 shows as "1.78" and 1.8 stays "1.8".
        /// </summary>
        void UpdateUserHeightFromConfigManager(ConfigurationManager configurationManager)
        {
            string formatedHeight = configurationManager.PlayerHeight.ToString(CultureInfo.InvariantCulture);
            if (formatedHeight.Length > 4)
            {
                formatedHeight = formatedHeight.Substring(0, 4);
            }
            m_heightInputField.text = formatedHeight;
        }


        /// <summary>
        /// The reset runs first, so any earlier browser instance is destroyed before a new one is
        /// made. In VR the world browser goes under m_fileBrowserParent and the import sub-menu is
        /// hidden. On desktop the whole panel is deactivated behind the overlay, which also stops
        /// any coroutine running on this component, such as the loading bar.
        /// </summary>
        public void OpenFileBrowser()
        {
            ResetImportPanelToStandardUse();

            if (VSPlayer.Instance.IsVRMode())
            {
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateWorldFileBrowser(m_fileBrowserParent);

                //Position it manually for now
                m_instanceOfWorldFileBrowser.transform.localPosition = new Vector3(0,-100,0);
                // Scales relative to the prefab's own scale, so this multiplies whatever scale the
                // prefab already has.
                m_instanceOfWorldFileBrowser.transform.localScale *= 1.5f;

                m_fileBrowserSubMenuToHide.SetActive(false);

                VsFileBrowser vsFileBrowser = m_instanceOfWorldFileBrowser.GetComponentInChildren<VsFileBrowser>();
                if (vsFileBrowser)
                {
                    // Gives the world browser a button that moves the dialog to the overlay.
                    vsFileBrowser.DefineToOverlayButtonAction(SwitchFromWorldToOverlay);
                }
            }
            else
            {
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();
                gameObject.SetActive(false);
            }

            // Cancelling restores the panel. A selection goes to OnSuccess.
            InitializeFileBrowser(OnSuccess, ResetImportPanelToStandardUse);        
        }

        /// <summary>
        /// The dialog shows only .glb files, because the all-files filter is turned off. It allows
        /// one file at a time, with no starting folder or file name, and uses a localized title
        /// with "Select" as the confirm label.
        /// </summary>
        private void InitializeFileBrowser(FileBrowser.OnSuccess onSuccess, FileBrowser.OnCancel onCancel)
        {
            string textToDisplay = LocalizationUtil.GetLocalizedString("Tablette", "Choosefilesimport");
            FileBrowser.SetFilters(false, ".glb");
            FileBrowser.ShowLoadDialog(
                onSuccess,
                onCancel,
                FileBrowser.PickMode.Files,
                false,
                null,
                null,
                textToDisplay,
                "Select"
            );
        }

        /// <summary>
        /// Only fills the import path field. The import itself still needs ImportFromLocalFile.
        /// Multi-select is off in the dialog, but if several paths arrive only the first is used.
        /// </summary>
        void OnSuccess(string[] files)
        {
            if (files.IsNullOrEmpty())
            {
                Debug.LogError($"[AvatarUI] Via browser :: no item selected.");
                return;
            }

            if(files.Length > 1)
            {
                Debug.LogWarning($"[AvatarUI] Via browser :: selected more than one item. Is not possible at the moment.");
            }

            m_importFromLocalInputField.text = files[0];

            ResetImportPanelToStandardUse();
        }
        
        
        /// <summary>
        /// Subscribed to both mode-switch events, so a browser open during a VR/desktop switch is
        /// destroyed and the panel shown again. It also serves as the cancel and finish step of the
        /// browser flow.
        /// </summary>
        private void ResetImportPanelToStandardUse()
        {
            gameObject.SetActive(true);
            m_fileBrowserSubMenuToHide.SetActive(true);
            
            if(m_instanceOfWorldFileBrowser)
            {
                VS.Util.GameObjectUtil.Destroy(m_instanceOfWorldFileBrowser);
            }
        }

        /// <summary>
        /// Moves from the world browser to the overlay one. The cancel callback here is
        /// OpenFileBrowser, so cancelling reopens the browser for the current mode instead of
        /// simply closing it. The notification asks the user to take off the headset.
        /// </summary>
        void SwitchFromWorldToOverlay()
        {
            ResetImportPanelToStandardUse();

            m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();
            gameObject.SetActive(false);

            InitializeFileBrowser(OnSuccess, OpenFileBrowser);
            NotificationManager.Get().CreateTemporaryNotification("Veuillez retirer votre casque afin d'interagir avec la fenêtre d'import d'avatars", 10);
        }
        
        /// <summary>
        /// Partage selects the shared list and scroll view, while FullBody and HalfBody use the
        /// local scroll view.
        /// </summary>
        private enum TypeBody
        {
            FullBody = 0,
            HalfBody = 1,
            Partage = 2
        }
    }
}
