/*
 * Edits an existing audio source object or creates a new one from a form of inputs, sliders and
 * toggles, and can preview the chosen sound locally. OnEnable rebuilds the sound dropdown from
 * FileLoaderManager's imported sound paths. It then copies CurrentItem's values into the widgets
 * (edit mode) or calls Reset (create mode). Option 0 of the dropdown is a placeholder, so option i
 * stands for ImportedSoundPath[i - 1]; RefreshDropDown, GetAudioNameBasedOnDropdownValue and
 * OnSuccess all depend on that offset. Save writes the widgets back into CurrentItem and calls
 * UpdateSession, while CreateSource passes the same values to the API manager. OpenBrowser hides
 * m_uiToHide and opens a file browser; a picked file is copied into the session's imported
 * documents folder, added to the import list and selected.
 */
using Script.Formation.Data;
using Script.Formation.IHM;
using Script.General;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.SimpleFileBrowser;
using Script.Tools.Import;
using Script.Util;
using SimpleFileBrowser;
using Sirenix.Utilities;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Script.ViSuAPI;

namespace Script.GalmeNoAPI
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;

    /// <summary>
    /// CurrentItem must be assigned before the panel is enabled, because OnEnable reads it once to
    /// choose between edit and create mode.
    /// </summary>
    public class SoundEditionMenu : MonoBehaviour, IPanelBehaviour<AudioSourceObjectBehaviour>
    {
        [SerializeField] private TMP_InputField m_nameInput;
        [SerializeField] private TMP_InputField m_descriptionInput;
        [SerializeField] private VrDropDown m_defaultSoundDropdown;
        [SerializeField] private VRButton m_importButton;
        [SerializeField] private VRButton m_playSoundButton;
        [SerializeField] private VRButton m_stopSoundButton;
        [SerializeField] private Slider m_volumeSlider;
        [SerializeField] private TMP_Text m_volumeText;
        [SerializeField] private Toggle m_loopToggle;
        [SerializeField] private Toggle m_spatialToggle;
        [SerializeField] private Toggle m_playOnStartToggle;
        [SerializeField] private Slider m_maxDistanceSlider;
        [SerializeField] private TMP_Text m_maxDistanceText;
        /// <summary>
        /// Used only for previews from this menu; settings are copied onto it from the sliders and
        /// toggles each time PlaySound or PlayClip runs.
        /// </summary>
        [SerializeField] private AudioSource m_audioSource;
        [SerializeField] private VRButton m_createButton;
        [SerializeField] private VRButton m_saveButton;
        [SerializeField] private VRButton m_cancelButton;

        /// <summary>
        /// Can be left unset; in that case edit mode hides the cancel button and SaveEdition skips
        /// tab navigation.
        /// </summary>
        [SerializeField] private MenuWithTabsGenerator m_menuTabs;
        [SerializeField] private GameObject m_gestionTab;
        /// <summary>
        /// Hidden while the file browser is open, and shown again by CloseFileBrowser and by
        /// OnEnable.
        /// </summary>
        [SerializeField] private GameObject m_uiToHide;

        /// <summary>
        /// Assigned through SetFormationMenu and used by CancelFormationMenu, so SetFormationMenu
        /// has to run first.
        /// </summary>
        private FormationMenu m_formationMenu;

        public AudioSourceObjectBehaviour CurrentItem { get; set; }

        /// <summary>
        /// The keyboard comes from the VrInputfield on the name input; OnDisable uses it to hide
        /// the keyboard when the panel closes.
        /// </summary>
        private KeyboardController m_keyboardController => m_nameInput.GetComponent<VrInputfield>().m_keyboard;

        /// <summary>
        /// Holds the browser created by OpenBrowser until CloseFileBrowser destroys it.
        /// </summary>
        private GameObject m_instanceFileBrowser;

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so turning the panel on and off repeatedly
            // does not stack handlers.
            FileLoaderManager.ImportListUpdated += RefreshDropDown;
            // The options must be rebuilt before the dropdown value is set below, because that
            // index is looked up in the new option list.
            RefreshDropDown();

            m_uiToHide.SetActive(true);

            if (CurrentItem != null)
            {
                m_nameInput.text = CurrentItem.ObjectName;
                m_descriptionInput.text = CurrentItem.Description;
                m_defaultSoundDropdown.value = CurrentItem.DefaultAudioGlobalPath != null ? GetDropdownIndexBasedOnAudioName() : 0;
                m_volumeSlider.value = CurrentItem.Volume;
                // The labels are refreshed explicitly so they show the loaded values, e.g. a
                // volume of 80 displays "80%".
                SetVolumeText(m_volumeSlider.value);
                m_maxDistanceSlider.value = CurrentItem.MaxDistance;
                SetDistanceText(m_maxDistanceSlider.value);
                m_loopToggle.isOn = CurrentItem.IsLooping;
                m_spatialToggle.isOn = CurrentItem.Is3D;
                m_playOnStartToggle.isOn = CurrentItem.PlayOnStart;

                m_createButton.gameObject.SetActive(false);
                m_saveButton.gameObject.SetActive(true);
                // Cancel is only offered when tab navigation exists to return to the management
                // tab.
                m_cancelButton.gameObject.SetActive(m_menuTabs != null);
            }
            else
            {
                Reset();
            }
            // Runs in both modes, after the values are loaded, so the lock state follows the
            // current item.
            InitializeUnmodifiableParameters();
        }

        /// <summary>
        /// The fields are locked only when the item's data is a FormationStep; a null CurrentItem
        /// or a null Item passes the "is not" pattern, so both count as editable. Description,
        /// volume, distance and the toggles stay editable in every case.
        /// </summary>
        private void InitializeUnmodifiableParameters()
        {
            // Should the internal parameters be accessible and editable ?
            bool editable = CurrentItem == null ||
                            CurrentItem.Item is not { FormationData: FormationStep };

            m_defaultSoundDropdown.interactable = editable;
            m_nameInput.interactable = editable;
            m_importButton.interactable = editable;
            m_playSoundButton.interactable = editable;
        }

        /// <summary>
        /// Returns the first option whose text appears inside the stored path, e.g. a path ending
        /// in "bell.wav" matches the option "bell.wav". 0 means no item, no path or no match, which
        /// is the same index as the placeholder.
        /// </summary>
        private int GetDropdownIndexBasedOnAudioName()
        {
            if (!CurrentItem || CurrentItem.DefaultAudioGlobalPath == null)
            {
                return 0;
            }

            for (int i = 0; i < m_defaultSoundDropdown.options.Count; i++)
            {
                TMP_Dropdown.OptionData opt = m_defaultSoundDropdown.options[i];

                if (CurrentItem.DefaultAudioGlobalPath.Contains(opt.text))
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the offset of one, e.g. a dropdown value of 3 returns ImportedSoundPath[2]; the
        /// placeholder returns "".
        /// </summary>
        private string GetAudioNameBasedOnDropdownValue()
        {
            if (m_defaultSoundDropdown.value == 0)
            {
                return "";
            }
            return FileLoaderManager.Instance.ImportedSoundPath[m_defaultSoundDropdown.value - 1];
        }

        /// <summary>
        /// Restores the creation defaults (volume 100, distance 50, spatial on, loop and
        /// play-on-start off) and clears CurrentItem, so the next OnEnable also starts in create
        /// mode.
        /// </summary>
        private void Reset()
        {
            m_nameInput.text = "";
            m_descriptionInput.text = "";
            m_defaultSoundDropdown.value = 0;
            m_volumeSlider.value = 100;
            SetVolumeText(m_volumeSlider.value);
            m_maxDistanceSlider.value = 50;
            SetDistanceText(m_maxDistanceSlider.value);
            m_loopToggle.isOn = false;
            m_spatialToggle.isOn = true;
            m_playOnStartToggle.isOn = false;

            m_createButton.gameObject.SetActive(true);
            m_saveButton.gameObject.SetActive(false);
            m_cancelButton.gameObject.SetActive(false);
            CurrentItem = null;
        }

        private void OnDisable()
        {
            // Mirrors the subscription made in OnEnable.
            FileLoaderManager.ImportListUpdated -= RefreshDropDown;
            m_keyboardController?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the placeholder followed by the last path segment of each imported path, in list
        /// order, so each option's index is its path index plus one.
        /// </summary>
        private void RefreshDropDown()
        {
            m_defaultSoundDropdown.ClearOptions();

            var list = new System.Collections.Generic.List<string>{"Default : N/A"};

            foreach (string s in FileLoaderManager.Instance.ImportedSoundPath)
            {
                var split = s.Split(Path.DirectorySeparatorChar);
                list.Add(split[^1]);
            }
            m_defaultSoundDropdown.AddOptions(list);

            if (GetDropdownIndexBasedOnAudioName() == 0 && CurrentItem != null && CurrentItem.DefaultAudioGlobalPath != null)
            {
                var options = m_defaultSoundDropdown.options;
                var split = CurrentItem.DefaultAudioGlobalPath.Split(Path.DirectorySeparatorChar);
                options[0] = new("Missing : " + split[^1]);
                m_defaultSoundDropdown.RefreshShownValue();
            }
            
        }

        /// <summary>
        /// Reset the values of the variable and displays element in the list for the menu
        /// </summary>
        public void Cancel()
        {
            // With CurrentItem cleared, the next time the panel opens it is in create mode.
            CurrentItem = null;
            m_menuTabs.Navigate(m_gestionTab.gameObject);
        }

        public void SaveEdition()
        {
            // Reset runs only after a successful save, so a failed save leaves the user's input in
            // the form.
            if (!Save()) return;

            Reset();

            if (m_menuTabs)
            {
                m_menuTabs.Navigate(m_gestionTab.gameObject);
            }
        }

        public void SaveEditionFormationMenu()
        {
            // The formation variant closes the panel and shows the element list instead of
            // switching tabs.
            if (!Save()) return;

            CancelFormationMenu();
        }

        /// <summary>
        /// CurrentItem must be non-null here. The sound counts as changed when the selected index
        /// differs from the index the stored path maps to, e.g. stored matches option 2 and the
        /// user picks 4.
        /// </summary>
        private bool Save()
        {
            bool changedDefaultAudioClip = GetDropdownIndexBasedOnAudioName() != m_defaultSoundDropdown.value;
            string defaultAudioPath = CurrentItem.DefaultAudioGlobalPath;
            // Short-circuit evaluation means the file is registered only when the sound changed,
            // and only then does the out value replace the stored path. On failure the method
            // returns before any field is written, so the item stays untouched.
            if (changedDefaultAudioClip && !CurrentItem.Item.TryAddAudioSourceExternalFileFromPath(GetAudioNameBasedOnDropdownValue(), out defaultAudioPath))
            {
                return false;
            }

            CurrentItem.ObjectName = m_nameInput.text;
            CurrentItem.Description = m_descriptionInput.text;
            CurrentItem.DefaultAudioGlobalPath = defaultAudioPath;
            CurrentItem.Volume = m_volumeSlider.value;
            CurrentItem.IsLooping = m_loopToggle.isOn;
            CurrentItem.Is3D = m_spatialToggle.isOn;
            CurrentItem.PlayOnStart = m_playOnStartToggle.isOn;
            CurrentItem.MaxDistance = m_maxDistanceSlider.value;
            // Runs once after every field is assigned, so the session receives the complete set of
            // edits.
            CurrentItem.UpdateSession();
            return true;
        }

        public void SetFormationMenu(FormationMenu menu)
        {
            m_formationMenu = menu;
        }

        public void CancelFormationMenu()
        {
            gameObject.SetActive(false);
            // Depends on SetFormationMenu having been called beforehand.
            m_formationMenu.GetGestionElementList().SetActive(true);
        }

        public void SetActiveCancelButton()
        {
            m_cancelButton.gameObject.SetActive(true);
        }

        public void CreateSource()
        {
            // Creation needs an imported sound, so it is refused while the placeholder is selected
            // and a notification is shown instead.
            if (m_defaultSoundDropdown.options.IsNullOrEmpty() || m_defaultSoundDropdown.value == 0)
            {
                NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Information", "NoSoundFiles"));
                return;
            }

            // The arguments are passed positionally: name, description, sound path, volume, loop,
            // 3D, play-on-start, then max distance.
            GlobalManager.Instance.APIManager.CreateAudioSource(
                m_nameInput.text,
                m_descriptionInput.text,
                GetAudioNameBasedOnDropdownValue(),
                m_volumeSlider.value,
                m_loopToggle.isOn,
                m_spatialToggle.isOn,
                m_playOnStartToggle.isOn,
                m_maxDistanceSlider.value
                );

            // The form returns to its defaults once the request has been handed to the API
            // manager.
            Reset();
        }

        /// <summary>
        /// Set the volume text on the slider value change
        /// </summary>
        /// <param name="f"></param>
        public void SetVolumeText(float f)
        {
            // The cast truncates rather than rounds, e.g. 99.7 displays "99%".
            m_volumeText.text = ((int)f) + "%";
        }

        /// <summary>
        /// Set the distance text on the slider value change
        /// </summary>
        /// <param name="f"></param>
        public void SetDistanceText(float f)
        {
            // Truncates the same way, e.g. 12.9 displays "12m".
            m_maxDistanceText.text = ((int)f) + "m";
        }

        /// <summary>
        /// Open the file browser to import sound file
        /// </summary>
        public void OpenBrowser()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                // In VR the browser is placed in the world under this panel's parent and scaled to
                // 60% of its size; otherwise it is shown as a screen overlay.
                m_instanceFileBrowser = VsFileBrowser.InstantiateWorldFileBrowser(transform.parent);
                m_instanceFileBrowser.transform.localScale *= 0.6f;
            }
            else
            {
                m_instanceFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();
            }

            // Hidden before the dialog opens and shown again by CloseFileBrowser, which is both
            // the cancel callback and the last step of OnSuccess.
            m_uiToHide.SetActive(false);

            FileBrowser.SetFilters(false, new FileBrowser.Filter("Sound Files", ".mp3", ".wav"));
            // The dialog allows multiple selection, but OnSuccess imports a file only when exactly
            // one is picked.
            FileBrowser.ShowLoadDialog(OnSuccess, CloseFileBrowser,
                                       FileBrowser.PickMode.Files, true,
                                       null, null, "Choisir les fichiers à importer", "Ajouter");
        }

        private void CloseFileBrowser()
        {
            Destroy(m_instanceFileBrowser);
            m_uiToHide.SetActive(true);
        }


        /// <summary>
        /// An empty pick logs an error and a pick of several files closes the browser without
        /// importing anything; both paths still run CloseFileBrowser.
        /// </summary>
        private void OnSuccess(string[] files)
        {
            if (files.IsNullOrEmpty())
            {
                Debug.LogError("[SoundEditionMenu] Import via browser :: no item selected.");
                CloseFileBrowser();
                return;
            }

            if (files.Length != 1)
            {
                CloseFileBrowser();
                return;
            }

            var destination = GlobalManager.Instance.SessionManager.GetImportedDocumentsFolder();
            // An empty string from TryCopyFileInDestination means a file with that name already
            // exists in the destination folder.
            string copiedPath = TryCopyFileInDestination(destination, files[0]);

            // File is already present : select it on the dropdown.
            if (copiedPath == "")
            {
                // Looks for an option whose text exactly equals the picked file's name.
                var split = files[0].Split(Path.DirectorySeparatorChar);
                string soundName = split[^1];
                int index = 0;
                for (; index < m_defaultSoundDropdown.options.Count; index++)
                {
                    if (m_defaultSoundDropdown.options[index].text == soundName)
                    {
                        break;
                    }
                }
                
                CloseFileBrowser();
                
                m_defaultSoundDropdown.value = index;
                return;
            }

            // Describes the copied file as a Sound document so the vignette manager can create an
            // import vignette for it.
            var doc = new DocumentStruct
            {
                FilePath = copiedPath,
                Type = DocumentType.Sound
            };

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
                VignetteGestionManager.TypeVignette.ImportDocument,
                null,
                doc
            );

            // The path is added only if it is not already present, so the list never holds
            // duplicates.
            if (!FileLoaderManager.Instance.ImportedSoundPath.Contains(doc.FilePath))
                FileLoaderManager.Instance.ImportedSoundPath.Add(doc.FilePath);

            // Subscribers, including this panel since OnEnable, rebuild their dropdowns; a new
            // path is appended at the end of the list and so becomes the last option.
            FileLoaderManager.ImportListUpdated?.Invoke();

            CloseFileBrowser();

            // Selects the option built from the path appended above.
            m_defaultSoundDropdown.value = m_defaultSoundDropdown.options.Count - 1;
        }

        /// <summary>
        /// Try copying source files to destination folder
        /// </summary>
        /// <param name="destinationFolder"></param>
        /// <param name="filePath"></param>
        /// <returns>If the file is already present returns an empty string, else the path of the copied file</returns>
        private string TryCopyFileInDestination(string destinationFolder, string filePath)
        {
            // The destination is the folder plus the source file name, e.g. "C:/in/a.wav" into "D"
            // gives "D/a.wav".
            var fileName = Path.GetFileName(filePath);
            var destPath = Path.Combine(destinationFolder, fileName);

            // An existing file is never overwritten; the user gets a temporary notification and ""
            // is returned.
            if (File.Exists(destPath))
            {
                NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("ImportMenu", "FileAlreadyExists"), 6);
                return "";
            }

            File.Copy(filePath, destPath);
            return destPath;
        }

        public void PlaySound()
        {
            // The slider value is divided by 200, e.g. 100 gives a preview volume of 0.5.
            m_audioSource.volume = m_volumeSlider.value / 200;
            m_audioSource.maxDistance = m_maxDistanceSlider.value;

            PlayAudioClipInDropdown();
        }

        /// <summary>
        /// With the placeholder selected, the item's own clip plays only when its stored path
        /// matches no option. Otherwise the imported path whose file name equals the selected
        /// option text is loaded and played.
        /// </summary>
        private async void PlayAudioClipInDropdown()
        {
            if (m_defaultSoundDropdown.value == 0)
            {
                // This object has the basemodule soundtrack or other
                if (CurrentItem != null && GetDropdownIndexBasedOnAudioName() == 0)
                {
                    PlayClip(CurrentItem.m_clipToPlay);
                }
                return;
            }

            string path = "";

            foreach (string s in FileLoaderManager.Instance.ImportedSoundPath)
            {
                if (Path.GetFileName(s) == Path.GetFileName(m_defaultSoundDropdown.options[m_defaultSoundDropdown.value].text))
                {
                    path = s;
                    break;
                }
            }

            if (path != "")
            {
                var file = new FileInfo(path);
                // The clip is loaded asynchronously; the usage taken by GetClipAndAddUsage is
                // released as soon as playback has started.
                PlayClip(await FileLoaderManager.Instance.GetClipAndAddUsage(file.FullName));
                FileLoaderManager.Instance.RemoveClipUsage(file.FullName);
            }
        }

        /// <summary>
        /// Swaps the play and stop buttons. A non-looping clip schedules StopClip after its length;
        /// the timer is found by method name through Invoke, so renaming StopClip breaks it.
        /// </summary>
        private void PlayClip(AudioClip clip)
        {
            m_audioSource.clip = clip;
            m_audioSource.loop = m_loopToggle.isOn;
            m_audioSource.Play();

            m_playSoundButton.gameObject.SetActive(false);
            m_stopSoundButton.gameObject.SetActive(true);


            if (!m_loopToggle.isOn)
                Invoke("StopClip", m_audioSource.clip.length);
        }

        /// <summary>
        /// Called by the timer that PlayClip schedules; it puts the buttons back, stops playback
        /// and clears looping.
        /// </summary>
        public void StopClip()
        {
            m_playSoundButton.gameObject.SetActive(true);
            m_stopSoundButton.gameObject.SetActive(false);
            m_audioSource.Stop();
            m_audioSource.loop = false;
        }

        /// <summary>
        /// The explicit interface implementation exposes this component's GameObject to the panel
        /// interface.
        /// </summary>
        GameObject IPanelBehaviour<AudioSourceObjectBehaviour>.gameObject => gameObject;
    }

}
