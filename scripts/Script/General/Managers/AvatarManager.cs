/*
 * Discovers avatar folders on disk and indexes them, keeps a small file that ranks recently used
 * custom avatars, and loads avatars onto the player. Custom avatars live under the session's
 * avatar folder, predefined ones under streaming assets, and shared ones in the folder set in
 * ConfigManager. Each folder is indexed by the URL key read from its Extra.json (created when
 * absent), giving a key-to-folder dictionary and a folder-to-preview-sprite dictionary. Initialize
 * must run first: it reads the traceability file, scans folders, and subscribes to player events
 * so the last used avatar reloads after start and after each VR/desktop switch. A finished load
 * rescans folders, updates traceability through OnAvatarChosen, then rigs the avatar with VRIK (VR
 * full body) or Animation Rigging, depending on mode and body type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ReadyPlayerMe;
using RootMotion.FinalIK;
using Script.Avatars;
using Script.Avatars.FinalIKVR;
using Script.Network.Photon;
using Script.Network.RefactoNetwork;
using Script.Util;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Events;
using UnityEngine.Rendering;
using VS.Util;
using Valve.VR;
using WebSocketSharp;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Script.General.Managers
{
    [System.Serializable]
    public class AvatarManager : VSGenericManager
    {
        /// <summary>
        /// Appended to the session's avatar folder to locate the traceability text file read in
        /// Initialize and rewritten on each avatar choice and in Destroy.
        /// </summary>
        private const string AVATAR_TRACEABILITY_PATH_COMPLEMENT = "/AvatarTraceability.txt";
        /// <summary>
        /// UpdateAnimatorIndex cycles the Index parameter through MAX_INDEX_INTERACTION + 1 values,
        /// so 0, 1 and 2 with the current value.
        /// </summary>
        private static readonly int MAX_INDEX_INTERACTION = 2;
        /// <summary>
        /// Used both as the ± limit of the head aim constraints and as the pitch threshold in
        /// IsHeadRotationLimitCrossed.
        /// </summary>
        public static readonly float LIMIT_ANGLE_AROUND_RIGHT_AXIS = 60f;
        public static readonly float LIMIT_ANGLE_AROUND_UP_AXIS = 30f;
        /// <summary>
        /// Parameter hashes are computed once so animator calls skip string lookups. The names must
        /// match parameters in the assigned controllers, or the Set/Get calls have no effect.
        /// </summary>
        private static readonly int Interact = Animator.StringToHash("Interact");
        private static readonly int Seated = Animator.StringToHash("Seated");
        /// <summary>
        /// SetAnimatorMovementInputValue writes input.x into this "VelocityZ" parameter and input.y
        /// into the "VelocityX" one.
        /// </summary>
        public static readonly int DESKTOP_FORWARD_VELOCITY = Animator.StringToHash("VelocityZ");
        public static readonly int DESKTOP_SIDE_VELOCITY = Animator.StringToHash("VelocityX");
        public static readonly int VRIK_MOVING = Animator.StringToHash("VRIK_IsMoving");
        private static readonly int InteractionsSubState = Animator.StringToHash("Base.Interactions");
        private static readonly int SitPositionsSubState = Animator.StringToHash("Base.SitPositions");
        private static readonly int IndexParameter = Animator.StringToHash("Index");
        /// <summary>
        /// Assigned to the VRIK locomotion standOffset in SetFullBodyAvatar.
        /// </summary>
        private static readonly Vector2 VRIK_STAND_OFFSET = new(0, -0.08f);
        /// <summary>
        /// GetPositionDisplacementToApplyToAvatarBasedOnCamera leaves the eye midpoint this far
        /// behind the camera along its forward vector.
        /// </summary>
        public static readonly float AVATAR_REPOSITION_FROM_CAM_COEF = 0.05f;

        /// <summary>
        /// Caps both the traced avatar scores and the number of saved-avatar lines written to the
        /// traceability file.
        /// </summary>
        private const int MAX_CUSTOM_MODELS_SAVED_ALLOWED = 5;

        /// <summary>
        /// True until a last-used avatar key is read from the traceability file or set by
        /// UpdateTraceabilityFile.
        /// </summary>
        private bool m_isFirstTimeConnect => string.IsNullOrEmpty(m_lastUsedAvatarRef);

        public static readonly float ROTATION_SPEED = 5f;
        /// <summary>
        /// ResizeAvatar ignores target heights outside [MIN_AVATAR_SIZE, MAX_AVATAR_SIZE].
        /// </summary>
        public static readonly float MAX_AVATAR_SIZE = 10f;
        public static readonly float MIN_AVATAR_SIZE = 0.01f;
        /// <summary>
        /// ResizeAvatar leaves the scale alone when the measured height is already within this
        /// distance of the target.
        /// </summary>
        public static readonly float MAX_SIZE_ERROR_ALLOWED = 0.01f;
        /// <summary>
        /// Field separator in traceability lines, e.g. "Saved Avatar :: &lt;key&gt; :: 3". Padding
        /// spaces around parts are trimmed when read back.
        /// </summary>
        private const string SEPARATOR = " :: ";
        
        /// <summary>
        /// Predefined paths are built as streaming assets + this + "/P" + "/FB" or "/HB" + "/M" or
        /// "/F" for the gendered full-body folders.
        /// </summary>
        private const string ASSET_PATH_COMPLEMENT = "/RPM";
        private const string PREDEFINED_PATH_COMPLEMENT = "/P";
        private const string MALE_PATH_COMPLEMENT = "/M";
        private const string FEMALE_PATH_COMPLEMENT = "/F";
        private const string FULLBODIED_PATH_COMPLEMENT = "/FB";
        private const string HALFBODIED_PATH_COMPLEMENT = "/HB";
        
        /// <summary>
        /// Custom paths are built as the user avatar folder + this + "/Custom" + "/FullBodied" or
        /// "/HalfBodied" + "/Male" or "/Female" for full bodies.
        /// </summary>
        private const string ASSET_CUSTOM_PATH_COMPLEMENT = "/ReadyPlayerMe";
        private const string CUSTOM_PATH_COMPLEMENT = "/Custom";
        private const string MALE_CUSTOM_PATH_COMPLEMENT = "/Male";
        private const string FEMALE_CUSTOM_PATH_COMPLEMENT = "/Female";
        private const string FULLBODIED_CUSTOM_PATH_COMPLEMENT = "/FullBodied";
        private const string HALFBODIED_CUSTOM_PATH_COMPLEMENT = "/HalfBodied";
        
        /// <summary>
        /// First-field tags that ProcessTraceabilityFile switches on. Lines with any other tag are
        /// skipped.
        /// </summary>
        private const string LAST_USED_AVATAR_TAG = "Last Used Avatar";
        private const string SAVED_AVATAR_TAG = "Saved Avatar";
        /// <summary>
        /// JSON file inside each avatar folder holding an AvatarIdentifier. Its AvatarUrl is the
        /// folder's key in m_avatarFinderDictionary.
        /// </summary>
        public const string EXTRA_DATA_PATH = "/Extra.json";
        /// <summary>
        /// Serialized with JsonUtility, so the public field name AvatarUrl is the JSON key.
        /// </summary>
        public struct AvatarIdentifier
        {
            public string AvatarUrl;
        }

        /// <summary>
        /// A value type, so an entry edited from m_listOfTracedAvatars must be written back by
        /// index for the change to stick.
        /// </summary>
        private struct AvatarTraceability
        {
            public string Name;
            public int NumberOfUses;
        }
        /// <summary>
        /// Extension-less file in an avatar folder from the older layout. CheckForOldExtraFormat
        /// reads a string from it and then deletes it.
        /// </summary>
        public const string OLD_EXTRA_DATA_PATH = "/Extra";
        /// <summary>
        /// Folder under streaming assets that Destroy deletes recursively.
        /// </summary>
        public const string UNSAVED_AVATARS_FOLDER_COMPLEMENT = "/Temp";
        /// <summary>
        /// Prefix joined with a .glb file name to form a key when a folder has neither Extra.json
        /// nor the old extra file.
        /// </summary>
        public const string RPM_API_URL_COMPLEMENT = "https://api.readyplayer.me/v1/avatars/";

        /// <summary>
        /// Body types allowed per mode, returned by GetAllowedModelTypes from the VR or desktop
        /// field.
        /// </summary>
        public enum AllowedModelTypes
        {
            All,
            Half,
            Full,
            None
        }

        /// <summary>
        /// Instantiated in front of the HMD when no last-used avatar is known. SetUiPrefab can
        /// replace it.
        /// </summary>
        [SerializeField] private GameObject m_mainReadyPlayerMeUiPrefab = null;
        /// <summary>
        /// Controllers swapped onto the avatar's Animator in SetFullBodyAvatar: desktop uses root
        /// motion, VR is driven by VRIK locomotion.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController m_desktopRuntimeAnimatorController = null;
        [SerializeField] private RuntimeAnimatorController m_vrRuntimeAnimatorController = null;

        [SerializeField] private AllowedModelTypes m_vrAllowedModelTypes = AllowedModelTypes.All;
        /// <summary>
        /// Inspector values are overwritten by GetResources from the AnimationCurvesResources asset
        /// before they reach VRIK.
        /// </summary>
        [SerializeField] private AnimationCurve m_armAnimationStretchCurve = null;
        [SerializeField] private AnimationCurve m_legAnimationStretchCurve = null;
        [SerializeField] private AnimationCurve m_stepHeightAnimationCurve = null;
        [SerializeField] private AnimationCurve m_heelHeightAnimationCurve = null;


        /// <summary>
        /// Distance along the HMD forward at which the avatar UI is spawned.
        /// </summary>
        [SerializeField] private float m_distanceToPlayerCenter = 1.5f;
        /// <summary>
        /// Both values feed animator.speed in SetAnimatorMovementInputValue.
        /// </summary>
        [SerializeField] private float m_animationSpeedCoefficient = 0.6f;
        [SerializeField] private float m_maxAnimationSpeed = 3f;

        [SerializeField] private AllowedModelTypes m_desktopAllowedModelTypes =
            AllowedModelTypes.Full;

        [SerializeField] private List<AnimationClip> m_seatedAnimations = new();
        [SerializeField] private List<AnimationClip> m_interactionAnimations = new();

        /// <summary>
        /// Any descendant with this name marks an avatar as full body in IsAvatarFullBody.
        /// </summary>
        private const string FullBodyRef = "LeftLeg";

        private GlobalManager m_globalParameters;
        /// <summary>
        /// Ranked custom avatars: Name holds a finder-dictionary key, NumberOfUses a rank score
        /// from 1 to 5 after ReorderScoring.
        /// </summary>
        private List<AvatarTraceability> m_listOfTracedAvatars = new();

        /// <summary>
        /// Key into m_avatarFinderDictionary, not a folder path. It is written as the first line of
        /// the traceability file.
        /// </summary>
        private string m_lastUsedAvatarRef = "";
        /// <summary>
        /// Filled on the first Initialize and kept on later ones, so a re-initialize does not move
        /// these roots.
        /// </summary>
        private string m_mainCustomFolderAssetPath;
        private string m_mainPredefinedFolderAssetPath;

        private GameObject m_nonStaticReadyPlayerMeUiInstance;
        private const string PATH_TO_ANIMATION_CURVES = "AnimationCurves/AvatarAnimationCurves";

        /// <summary>
        /// When you search an avatar reference (url or glb backed up) you get a path as a result
        /// </summary>
        private Dictionary<string, string> m_avatarFinderDictionary;

        /// <summary>
        /// Key is the file path of the assets inside of the Avatar File, value is the sprite (pic of the avatar)
        /// </summary>
        private Dictionary<string, Sprite> m_avatarPreviewImageDictionary;

        /// <summary>
        /// Replaced by CreateAvatarLoader on every load or import call, so LastAvatarPath always
        /// reflects the most recent request.
        /// </summary>
        private Script.Avatars.VsAvatarLoaderRuntime m_lastAvatarLoaderInstance;
        public Script.Avatars.VsAvatarLoaderRuntime LastAvatarLoaderInstance => m_lastAvatarLoaderInstance;

        public bool IsFirstTimeConnect => m_isFirstTimeConnect;
        public Dictionary<string, string> AvatarFinderDictionary => m_avatarFinderDictionary;
        public Dictionary<string, Sprite> AvatarPreviewImageDictionary => m_avatarPreviewImageDictionary;
        public List<DirectoryInfo> CustomHalfBodyFiles => m_customHalfBodyFiles;
        public List<DirectoryInfo> CustomMaleFullBodyFiles => m_customMaleFullBodyFiles;
        public List<DirectoryInfo> CustomFemaleFullBodyFiles => m_customFemaleFullBodyFiles;
        public List<DirectoryInfo> PredefinedHalfBodyFiles => m_predefinedHalfBodyFiles;
        public List<DirectoryInfo> PredefinedMaleFullBodyFiles => m_predefinedMaleFullBodyFiles;
        public List<DirectoryInfo> PredefinedFemaleFullBodyFiles => m_predefinedFemaleFullBodyFiles;
        public List<DirectoryInfo> PartageAvatarFiles => m_partageAvatarFiles;


        /// <summary>
        /// Each list may be null: ParseExistingAvatars returns null for a missing folder or one
        /// with no subfolders.
        /// </summary>
        private List<DirectoryInfo> m_customHalfBodyFiles = new();
        private List<DirectoryInfo> m_customMaleFullBodyFiles = new();
        private List<DirectoryInfo> m_customFemaleFullBodyFiles = new();
        private List<DirectoryInfo> m_predefinedHalfBodyFiles = new();
        private List<DirectoryInfo> m_predefinedMaleFullBodyFiles = new();
        private List<DirectoryInfo> m_predefinedFemaleFullBodyFiles = new();
        private List<DirectoryInfo> m_partageAvatarFiles = new();

        /// <summary>
        /// Invoked with the loader's LastAvatarPath after each successful load. Initialize
        /// subscribes UpdateTraceabilityFile here.
        /// </summary>
        public UnityAction<string> OnAvatarChosen;

        // Avatar Offsets
        [SerializeField] private Vector3 m_desktopLeftHandLocalPosition = new(-0.25f, 0f, 0f);
        /// <summary>
        /// Local offsets applied to the half-body hands on desktop by PositionDesktopAvatarHands.
        /// </summary>
        [SerializeField] private Vector3 m_desktopRightHandLocalPosition = new(0.25f, 0f, 0f);

        /// <summary>
        /// Quaternion constructed from raw x, y, z, w components, then assigned as the left hand's
        /// local rotation.
        /// </summary>
        [SerializeField]
        private Quaternion m_desktopLeftHandLocalRotation = new(0f, 90f, 90f, 0f);

        [SerializeField]
        private Quaternion m_desktopRightHandLocalRotation = new(0f, -90f, -90f, 0f);

        // Animation Constants
        private const float LegacySpineDistance = 0.34f;

        // Bones Hierarchy
        private const string Armature = "Armature/";
        /// <summary>
        /// Fallback bone paths for rigs whose Hips sit at the root rather than under "Armature/".
        /// </summary>
        private const string HipsWithoutArmature = "Hips";
        private const string SpineWithoutArmature = "Hips/Spine/Spine1/Spine2";

        /// <summary>
        /// Leaves m_globalParameters unset. Initialize or Register assigns it later.
        /// </summary>
        public AvatarManager()
        {
        }

        /// <summary>
        /// Also registers this manager with the given GlobalManager, unlike Register below, which
        /// only stores the reference.
        /// </summary>
        public AvatarManager(GlobalManager manager)
        {
            m_globalParameters = manager;
            m_globalParameters.Register(this);
        }

        public void Register(GlobalManager manager)
        {
            m_globalParameters = manager;
        }

        public override void Update()
        {
        }

        /// <summary>
        /// Safe to call more than once: handlers are removed before they are added again, and
        /// existing dictionaries and root paths are kept.
        /// </summary>
        public override void Initialize()
        {
            // Removing first keeps a second Initialize from subscribing the traceability handler
            // twice.
            if (Initialized) OnAvatarChosen -= UpdateTraceabilityFile;
            OnAvatarChosen += UpdateTraceabilityFile;

            m_globalParameters = GlobalManager.Instance;
            // Loads the VRIK stretch and step curves that SetFullBodyAvatar assigns.
            GetResources();

            m_avatarFinderDictionary ??= new Dictionary<string, string>();
            m_avatarPreviewImageDictionary ??= new Dictionary<string, Sprite>();

            var mainFolderUserPath = m_globalParameters.SessionManager.GetAvatarFolder();
            var streamingAssetsPath = Application.streamingAssetsPath;
            
            m_mainCustomFolderAssetPath = string.IsNullOrEmpty(m_mainCustomFolderAssetPath)
                ? mainFolderUserPath + ASSET_CUSTOM_PATH_COMPLEMENT
                : m_mainCustomFolderAssetPath;
            
            m_mainPredefinedFolderAssetPath = string.IsNullOrEmpty(m_mainPredefinedFolderAssetPath)
                ? streamingAssetsPath + ASSET_PATH_COMPLEMENT
                : m_mainPredefinedFolderAssetPath;

            //Check at each start of the app
            CheckIfFolderExists(m_mainCustomFolderAssetPath);
            CheckIfFolderExists(m_mainPredefinedFolderAssetPath);

            // Read before the folder scan so m_lastUsedAvatarRef and the traced list are ready. On
            // first run an empty file is created instead.
            var traceabilityCreationResult = CheckAndReadIfTraceabilityFileExists(mainFolderUserPath + AVATAR_TRACEABILITY_PATH_COMPLEMENT);

            InitializeFiles();

            // Correction compares traced keys with the finder dictionary, so it must follow
            // InitializeFiles. It only runs when a file already existed.
            if(traceabilityCreationResult)
            {
                CorrectTraceabilityFileIfNeeded();
            }

            // Unsubscribe then subscribe, so repeated Initialize calls leave exactly one handler
            // per player event.
            VSPlayer.OnAfterStart -= InitializeAvatarAfterStart;
            VSPlayer.OnAfterSwitchingToVr -= LoadLastUsedAvatar;
            VSPlayer.OnAfterSwitchingToDesktop -= LoadLastUsedAvatar;
            VSPlayer.OnAfterStart += InitializeAvatarAfterStart;
            VSPlayer.OnAfterSwitchingToVr += LoadLastUsedAvatar;
            VSPlayer.OnAfterSwitchingToDesktop += LoadLastUsedAvatar;

            InitializeNetworkEvents();

            Initialized = true;
        }

        /// <summary>
        /// Runs after the player starts. With no remembered key it loads the default avatar and
        /// shows the chooser UI; otherwise it reloads the last avatar.
        /// </summary>
        private void InitializeAvatarAfterStart()
        {
            if (string.IsNullOrEmpty(m_lastUsedAvatarRef))
            {
                Debug.Log($"[{nameof(AvatarManager)}] No last avatar reference found");
                InstantiateAvatarUiPrefabInFrontOfUser();
                return;
            }

            LoadLastUsedAvatar();
        }

        /// <summary>
        /// Does nothing when the remembered key has no folder in the dictionary, for example after
        /// its folder was deleted.
        /// </summary>
        private void LoadLastUsedAvatar()
        {
            // Try to get the last Avatar used
            if(m_avatarFinderDictionary.TryGetValue(m_lastUsedAvatarRef, out string localPath))
            {
                LoadAvatarFromLocalFile(localPath);
            }
        }

        /// <summary>
        /// Requires an AnimationCurvesResources asset at PATH_TO_ANIMATION_CURVES. Curve indices 0
        /// to 3 map to leg stretch, arm stretch, heel height and step height.
        /// </summary>
        private void GetResources()
        {
            var ccurveForSteps = Resources.Load<AnimationCurvesResources>(PATH_TO_ANIMATION_CURVES);

            m_legAnimationStretchCurve = ccurveForSteps.GetAnimationCurve(0);
            m_armAnimationStretchCurve = ccurveForSteps.GetAnimationCurve(1);
            m_heelHeightAnimationCurve = ccurveForSteps.GetAnimationCurve(2);
            m_stepHeightAnimationCurve = ccurveForSteps.GetAnimationCurve(3);
        }

        #region Init Files & Folders

        /// <summary>
        /// Custom folders are scanned first, then predefined ones. The dictionary is then built
        /// with predefined entries included, which only happens here.
        /// </summary>
        private void InitializeFiles()
        {
            ParseCustomFiles();
            ParsePredefinedFiles(m_mainPredefinedFolderAssetPath);

            GenerateAvatarFinderDictionary(true);
        }

        /// <summary>
        /// Unlike ParseCustomFiles, this creates no folders, so a missing predefined subfolder just
        /// leaves its list null.
        /// </summary>
        private void ParsePredefinedFiles(string mainFolderAssetPath,
            VsAvatarLoaderRuntime loaderRuntime = null)
        {
            //Male Avatar
            var maleAssetFolderPath = "";
            maleAssetFolderPath = mainFolderAssetPath + PREDEFINED_PATH_COMPLEMENT + FULLBODIED_PATH_COMPLEMENT +
                                  MALE_PATH_COMPLEMENT;
            m_predefinedMaleFullBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Half Avatar
            maleAssetFolderPath = mainFolderAssetPath + PREDEFINED_PATH_COMPLEMENT + HALFBODIED_PATH_COMPLEMENT;
            m_predefinedHalfBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Female Avatar
            maleAssetFolderPath = mainFolderAssetPath + PREDEFINED_PATH_COMPLEMENT + FULLBODIED_PATH_COMPLEMENT +
                                  FEMALE_PATH_COMPLEMENT;
            m_predefinedFemaleFullBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Partage
            maleAssetFolderPath = m_globalParameters.ConfigManager.FolderSharedAvatars;
            m_partageAvatarFiles = ParseExistingAvatars(maleAssetFolderPath);
        }

        /// <summary>
        /// Each custom subfolder is created when missing before it is listed, so these lists are
        /// null only when a folder holds no avatar subfolders.
        /// </summary>
        private void ParseCustomFiles()
        {
            //Male Avatar
            var maleAssetFolderPath = m_mainCustomFolderAssetPath + CUSTOM_PATH_COMPLEMENT +
                                      FULLBODIED_CUSTOM_PATH_COMPLEMENT + MALE_CUSTOM_PATH_COMPLEMENT;
            CheckIfFolderExists(maleAssetFolderPath);
            m_customMaleFullBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Half Avatar
            maleAssetFolderPath = m_mainCustomFolderAssetPath + CUSTOM_PATH_COMPLEMENT +
                                  HALFBODIED_CUSTOM_PATH_COMPLEMENT;
            CheckIfFolderExists(maleAssetFolderPath);
            m_customHalfBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Female Avatar
            maleAssetFolderPath = m_mainCustomFolderAssetPath + CUSTOM_PATH_COMPLEMENT +
                                  FULLBODIED_CUSTOM_PATH_COMPLEMENT + FEMALE_CUSTOM_PATH_COMPLEMENT;
            CheckIfFolderExists(maleAssetFolderPath);
            m_customFemaleFullBodyFiles = ParseExistingAvatars(maleAssetFolderPath);

            //Partage
            maleAssetFolderPath = m_globalParameters.ConfigManager.FolderSharedAvatars;
            m_partageAvatarFiles = ParseExistingAvatars(maleAssetFolderPath);
        }

        /// <summary>
        /// Stores the new shared path in ConfigManager and indexes the folders found there.
        /// Dictionary entries added earlier from the old shared folder are kept.
        /// </summary>
        public void ReParsePartagedAvatarFiles(string newPartagePath)
        {
            m_globalParameters.ConfigManager.FolderSharedAvatars = newPartagePath;

            var maleAssetFolderPath = m_globalParameters.ConfigManager.FolderSharedAvatars;
            this.m_partageAvatarFiles = ParseExistingAvatars(maleAssetFolderPath);

            AddToAvatarFinderDictionary(m_partageAvatarFiles);
        }
        

        /// <summary>
        /// Returns the immediate subfolders whose names do not contain ".meta". It returns null,
        /// never an empty list, for an empty argument, a missing folder or no subfolders.
        /// </summary>
        public List<DirectoryInfo> ParseExistingAvatars(string overridePath = "")
        {
            if (string.IsNullOrEmpty(overridePath))
            {
                Debug.LogWarning($"[AVATARS RPM] Warning : overriding path to parse for avatars is null or empty");
                return null;
            }

            if (!Directory.Exists(overridePath))
            {
                return null;
            }

            DirectoryInfo folderAvatars = new(overridePath);
            var existingAvatars = folderAvatars.GetDirectories().Where(d => !d.Name.Contains(".meta")).ToList();

            return existingAvatars.IsNullOrEmpty() ? null : existingAvatars;
        }

        /// <summary>
        /// Later additions overwrite earlier ones with the same key. The shared list is added after
        /// the custom lists and, when predefined lists are included, again after those, so a shared
        /// folder wins a duplicate key.
        /// </summary>
        private void GenerateAvatarFinderDictionary(bool generatePredefinedAlso = false)
        {
            AddToAvatarFinderDictionary(m_customMaleFullBodyFiles);
            AddToAvatarFinderDictionary(m_customHalfBodyFiles);
            AddToAvatarFinderDictionary(m_customFemaleFullBodyFiles);
            AddToAvatarFinderDictionary(m_partageAvatarFiles);
            if (!generatePredefinedAlso) return;

            AddToAvatarFinderDictionary(m_predefinedMaleFullBodyFiles);
            AddToAvatarFinderDictionary(m_predefinedHalfBodyFiles);
            AddToAvatarFinderDictionary(m_predefinedFemaleFullBodyFiles);
            AddToAvatarFinderDictionary(m_partageAvatarFiles);
        }

        /// <summary>
        /// For each folder, reads or creates its key via GetExtrasData and maps it to the folder's
        /// full path, overwriting any earlier path for that key. The first JPG or PNG found becomes
        /// the folder's preview sprite, loaded only once per path.
        /// </summary>
        public void AddToAvatarFinderDictionary(List<DirectoryInfo> directoryInfos)
        {
            if (directoryInfos.IsNullOrEmpty()) return;

            foreach (var folder in directoryInfos)
            {
                //Check for extrafile to see if we had a prefab previously
                var keyValue = GetExtrasData(folder);

                var pathToFolder = folder.FullName;

                //Populate dictionary
                if (!m_avatarFinderDictionary.ContainsKey(keyValue))
                    m_avatarFinderDictionary.Add(keyValue, pathToFolder);
                else m_avatarFinderDictionary[keyValue] = pathToFolder;


                //Also populate image dictionary
                if (!m_avatarPreviewImageDictionary.ContainsKey(pathToFolder))
                {
                    // The key mapping above has already run for this folder. Only the preview step
                    // is skipped.
                    if (!folder.Exists)
                    {
                        Debug.LogError($"[Avatar] Directory {folder.FullName} doesn't exist.");
                        continue;
                    }

                    // Takes the first image in GetFiles order and stops at it. A folder without
                    // images gets no preview entry and is tried again on the next call.
                    foreach (var file in folder.GetFiles())
                    {
                        if (!file.IsJPG() && !file.IsPNG()) continue;

                        //We are not instantiating the image and the texture resources for each in our two dictionaries
                        var data = File.ReadAllBytes(file.FullName);
                        // The 2x2 size is a placeholder: LoadImage replaces the texture's size and
                        // pixels with the decoded image.
                        var texture2D = new Texture2D(2, 2, TextureFormat.RGB24, false);
                        texture2D.LoadImage(data);
                        // Pivot (0.5, 0) puts the sprite's origin at its bottom centre, at one
                        // pixel per world unit.
                        var sprite = Sprite.Create(texture2D,
                            new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0), 1.0f);
                        m_avatarPreviewImageDictionary.Add(pathToFolder, sprite);

                        //file is ok
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// A folder counts as stock when its path lies under the stock predefined folder.
        /// </summary>
        private bool IsPredefined(string keyValue)
        {
            // Compares full paths case-insensitively. The trailing "/" keeps a sibling such as
            // "<root>/RPM/Px" from matching "<root>/RPM/P/". Keys missing from the dictionary
            // count as not predefined.
            return m_avatarFinderDictionary.TryGetValue(keyValue, out var value) &&
                   Path.GetFullPath(value).StartsWith(
                       Path.GetFullPath(m_mainPredefinedFolderAssetPath + PREDEFINED_PATH_COMPLEMENT + "/"),
                       StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the URl of the avatar inside the folder content. Creates the extraFile if it doesn't exist.
        /// </summary>
        /// <param name="folder">Temp directory where avatar assets are expected to be</param>
        /// <returns>the URl of the avatar</returns>
        public static string GetExtrasData(DirectoryInfo folder)
        {
            // Static, so callers outside the manager can read a folder's key. A missing folder
            // returns an empty string.
            if (!folder.Exists)
            {
                Debug.LogError($"[AvatarLoaderRuntime] No folder at {folder.FullName}");
                return "";
            }

            //Check for extrafile to see if we had a prefab previously
            var pathToFileExtra = folder.FullName + EXTRA_DATA_PATH;
            var keyValue = "";

            // A missing Extra.json is created here, so this read can write to disk.
            if (!File.Exists(pathToFileExtra))
                keyValue = CreateExtraBasedOnModelIfNotPresent(folder, pathToFileExtra);
            else
                keyValue = JsonUtility.FromJson<AvatarIdentifier>(File.ReadAllText(pathToFileExtra)).AvatarUrl;
            
            return keyValue;
        }
        
        /// <summary>
        /// Writes an Extra.json for a folder that lacks one. The URL comes from the old extra file
        /// if present; otherwise a folder holding "abc.glb" gets RPM_API_URL_COMPLEMENT +
        /// "abc.glb". The URL is returned even if the write fails.
        /// </summary>
        public static string CreateExtraBasedOnModelIfNotPresent(DirectoryInfo folder, string extrasPath)
        {
            Debug.LogWarning($"[AvatarLoaderRuntime] No extras file at {extrasPath}. Forcing the creation of the Extra.json");
                
            var avatarUrl = CheckForOldExtraFormat(folder.FullName);
            if (string.IsNullOrEmpty(avatarUrl))
            {
                // LINQ First throws InvalidOperationException when the folder holds no .glb file.
                var glb = folder.GetFiles().First(x => x.Extension == ".glb");
                //now check the name of the glb wich containt the url of the avatar
                avatarUrl = RPM_API_URL_COMPLEMENT + glb.Name;
            }

            var json = JsonUtility.ToJson(new AvatarIdentifier {AvatarUrl = avatarUrl});

            try
            {
                File.WriteAllText(extrasPath, json);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return avatarUrl;
        }


        /// <summary>
        /// Returns null when there is no old extra file. Otherwise it decodes a string from the
        /// start of the file with Message.ReadString and deletes the file once the stream has been
        /// handled.
        /// </summary>
        public static string CheckForOldExtraFormat(string folderPath)
        {
            string url = null;
            string oldExtraFilePath = folderPath + OLD_EXTRA_DATA_PATH;

            if (!File.Exists(oldExtraFilePath))
            {
                return url;
            }

            try
            {
                using (FileStream fs = new FileStream(oldExtraFilePath, FileMode.Open, FileAccess.Read))
                {
                    if (fs.CanRead)
                    {
                        // The whole file is read in one buffer, sized by its length cast to int;
                        // reads repeat until the buffer is full.
                        int length = (int) fs.Length;
                        byte[] buffer = new byte[length];
                        StreamUtil.ReadFully(fs, buffer, length);

                        // Receives the end offset from ReadString, which only the URL result is
                        // needed from.
                        int t = 0;
                        url = Message.ReadString(buffer, 0, out t);
                    }
                    else Debug.LogError("[DEBUG AVATARS] VsAvatarLoader :: stream can't read");

                    fs.Close();

                    //Delete the old one anyways after
                    File.Delete(oldExtraFilePath);
                    
                    return url;
                }
            }
            catch (Exception e)
            {
                // Any read or delete failure is logged, and the method returns whatever URL was
                // read before the exception, possibly null.
                Debug.LogError(e.Message);
            }
            
            return url;
        }
        #endregion

        #region Manage Traceability

        /// <summary>
        /// Returns true after parsing an existing file. On first run it creates an empty file and
        /// returns false, so no correction pass runs.
        /// </summary>
        private bool CheckAndReadIfTraceabilityFileExists(string path)
        {
            if (File.Exists(path)) // 2nd time 
            {
                string[] avatarTraceabilityDataLines = File.ReadAllLines(path);
                ProcessTraceabilityFile(avatarTraceabilityDataLines);
                return true;
            }

            // 1st time 
            File.Create(path).Dispose();
            return false;
        }

        /// <summary>
        /// Only keys that are not predefined get scored. A new or re-chosen avatar gets the top
        /// score: with scores {5,4,3}, max is 5, newScore 6 exceeds the cap, so all drop to {4,3,2}
        /// and the chosen one gets 5. ReorderScoring then renumbers by rank. The last-used key is
        /// updated for predefined keys too.
        /// </summary>
        private void UpdateTraceabilityFile(string pathOfAvatar)
        {
            bool containsPath = false;
            int max = 0;
            int indexOfAvatarAlreadyPresentIfFound = 0;
            if (!IsPredefined(pathOfAvatar))
            {
                AvatarTraceability newTraceability = new();

                for (int i = 0; i < m_listOfTracedAvatars.Count; ++i)
                {
                    var tracedAvatar = m_listOfTracedAvatars[i];
                    max = Math.Max(max, tracedAvatar.NumberOfUses);
                    // Keys are matched by exact, case-sensitive string equality.
                    if (tracedAvatar.Name.Equals(pathOfAvatar))
                    {
                        containsPath = true;
                        indexOfAvatarAlreadyPresentIfFound = i;
                        newTraceability = tracedAvatar;
                    }
                }

                var newScore = max + 1;
                // Decrementing everyone keeps the chosen avatar on top once its score is clamped
                // to the cap below.
                if (newScore > MAX_CUSTOM_MODELS_SAVED_ALLOWED)
                {
                    for (int i = 0; i < m_listOfTracedAvatars.Count; ++i)
                    {
                        var tracedAvatar = m_listOfTracedAvatars[i];
                        tracedAvatar.NumberOfUses -= 1;
                        m_listOfTracedAvatars[i] = tracedAvatar;
                    }
                }

                newScore = Math.Min(MAX_CUSTOM_MODELS_SAVED_ALLOWED, newScore);
                if (!containsPath)
                {
                    newTraceability = new AvatarTraceability()
                    {
                        Name = pathOfAvatar,
                        NumberOfUses = newScore
                    };
                    m_listOfTracedAvatars.Add(newTraceability);
                }
                else
                {
                    newTraceability.NumberOfUses = newScore;
                    //because it's a struct
                    m_listOfTracedAvatars[indexOfAvatarAlreadyPresentIfFound] = newTraceability;
                }
            }

            // Saved as the first line of the file, so LoadLastUsedAvatar picks this avatar on the
            // next start or mode switch.
            m_lastUsedAvatarRef = pathOfAvatar;

            ReorderScoring();

            SaveTraceabilityFile();
        }

        /// <summary>
        /// Rebuilds the traced list from file lines such as "Last Used Avatar :: key" and "Saved
        /// Avatar :: key :: 3". Lines without the separator, or saved lines with fewer than three
        /// fields, are logged and skipped.
        /// </summary>
        private void ProcessTraceabilityFile(string[] data)
        {
            m_listOfTracedAvatars = new List<AvatarTraceability>();
            foreach (var currentLine in data)
            {
                // Splits on the whole " :: " string, not on single characters.
                var currentLineSplit = currentLine.Split(SEPARATOR);

                if (currentLineSplit.Length <= 1)
                {
                    Debug.LogError($"[{nameof(AvatarManager)}] Error while reading avatar's traceability file. Line '{currentLine}' is not in the correct format. Missing separator.");
                    continue;
                }

                var firstName = currentLineSplit[0].Trim();
                switch (firstName)
                {
                    case LAST_USED_AVATAR_TAG:
                    {
                        m_lastUsedAvatarRef = currentLineSplit[1].Trim();
                        break;
                    }
                    case SAVED_AVATAR_TAG:
                    {
                        if (currentLineSplit.Length <= 2)
                        {
                            Debug.LogError($"[{nameof(AvatarManager)}] Error while reading avatar's traceability file. Line representing saved avatar '{currentLine}' is not in the correct format. Missing information.");
                            continue;
                        }

                        // An unreadable score defaults to 1 instead of dropping the line.
                        if (!int.TryParse(currentLineSplit[2].Trim(), out var usage))
                            usage = 1;

                        var avatarTraceability = new AvatarTraceability()
                        {
                            Name = currentLineSplit[1].Trim(),
                            NumberOfUses = usage,
                        };

                        m_listOfTracedAvatars.Add(avatarTraceability);
                        break;
                    }
                }
            }

            // Without a last-used line, the first saved entry in file order becomes the avatar to
            // reload.
            if (string.IsNullOrEmpty(m_lastUsedAvatarRef) &&
                !m_listOfTracedAvatars.IsNullOrEmpty())
            {
                m_lastUsedAvatarRef = m_listOfTracedAvatars[0].Name;
            }
        }

        /// <summary>
        /// Skips writing when there is nothing to record, unless forced.
        /// CorrectTraceabilityFileIfNeeded forces it so a file whose entries were all dropped is
        /// still rewritten.
        /// </summary>
        private void SaveTraceabilityFile(bool writeEvenIfEmpty = false)
        {
            var isListEmpty = m_listOfTracedAvatars.IsNullOrEmpty();
            //If nothing to write or inserted and we don't want it to be written forcibly
            if (isListEmpty && string.IsNullOrEmpty(m_lastUsedAvatarRef) && !writeEvenIfEmpty) return;

            var mainFolderUserPath = m_globalParameters.SessionManager.GetAvatarFolder();
            m_listOfTracedAvatars = isListEmpty
                ? new List<AvatarTraceability>()
                : m_listOfTracedAvatars.OrderByDescending(traceability => traceability.NumberOfUses).ToList();

            // Entries whose score reached 0 or less, such as the sixth entry after ReorderScoring,
            // are removed before writing.
            List<AvatarTraceability> usageToRemove = new();
            foreach (var traceability in m_listOfTracedAvatars)
            {
                if (traceability.NumberOfUses <= 0)
                    usageToRemove.Add(traceability);
            }

            foreach (var avatarToRemove in usageToRemove)
            {
                m_listOfTracedAvatars.Remove(avatarToRemove);
            }

            var length = m_listOfTracedAvatars.Count;
            if (length > MAX_CUSTOM_MODELS_SAVED_ALLOWED)
            {
                Debug.LogError(
                    $"[{nameof(AvatarTraceability)}] Error while cleaning avatar traceability files. The known avatars are too many even though we've cleaned them up.");
            }

            // One last-used line plus at most five saved lines. With 7 traced entries, 6 lines are
            // written and the two lowest-ranked entries are left out of the file.
            var allLines = new string[Math.Min(1 + length, 6)];
            allLines[0] = $"{LAST_USED_AVATAR_TAG}{SEPARATOR}{m_lastUsedAvatarRef}";

            for (int i = 1; i < allLines.Length; ++i)
            {
                var traceability = m_listOfTracedAvatars[i - 1];
                allLines[i] = $"{SAVED_AVATAR_TAG}{SEPARATOR}{traceability.Name}{SEPARATOR}{traceability.NumberOfUses}";
            }

            // WriteAllLines replaces the whole file each time.
            File.WriteAllLines(mainFolderUserPath + AVATAR_TRACEABILITY_PATH_COMPLEMENT, allLines);
        }

        /// <summary>
        /// Deletes the folder of each listed avatar that is in the dictionary and whose path does
        /// not contain the predefined complement with its slashes trimmed. It drops those keys,
        /// then rescans the custom folders.
        /// </summary>
        private void RemoveFiles(List<AvatarTraceability> avatarsToRemove)
        {
            foreach (var avatar in avatarsToRemove)
            {
                if (m_avatarFinderDictionary.TryGetValue(avatar.Name, out var avatarFolderPath) &&
                    !avatarFolderPath.Contains(PREDEFINED_PATH_COMPLEMENT.Trim('/')))
                {
                    Directory.Delete(avatarFolderPath, true);
                    m_avatarFinderDictionary.Remove(avatar.Name);
                }
            }

            ParseCustomFiles();
        }

        /// <summary>
        /// Drops traced entries whose key no longer has a folder in the dictionary, renumbers the
        /// rest and rewrites the file even if it ends up empty.
        /// </summary>
        private void CorrectTraceabilityFileIfNeeded()
        {
            List<AvatarTraceability> avatarsTracedButNotFoundInFiles = new List<AvatarTraceability>();
            foreach (var avatarTraceability in m_listOfTracedAvatars)
            {
                if (!m_avatarFinderDictionary.ContainsKey(avatarTraceability.Name))
                    avatarsTracedButNotFoundInFiles.Add(avatarTraceability);
            }

            // Contains on a struct list compares Name and NumberOfUses by value, so only entries
            // collected above are removed.
            m_listOfTracedAvatars.RemoveAll(traceability => avatarsTracedButNotFoundInFiles.Contains(traceability));
            ReorderScoring();
            SaveTraceabilityFile(true);
        }

        /// <summary>
        /// Sorts by score, then replaces each score by rank: with 4 entries the scores become
        /// 4,3,2,1; with 6 they become 5,4,3,2,1,0, and SaveTraceabilityFile drops the 0.
        /// </summary>
        private void ReorderScoring()
        {
            m_listOfTracedAvatars = m_listOfTracedAvatars.OrderByDescending(traceability => traceability.NumberOfUses)
                .ToList();

            var length = Math.Min(m_listOfTracedAvatars.Count, MAX_CUSTOM_MODELS_SAVED_ALLOWED);
            for (int i = 0; i < m_listOfTracedAvatars.Count; ++i)
            {
                var traceability = m_listOfTracedAvatars[i];
                traceability.NumberOfUses = length - i;
                m_listOfTracedAvatars[i] = traceability;
            }
        }

        /// <summary>
        /// Creates the folder, including missing parents, when absent. Returns whether it already
        /// existed.
        /// </summary>
        private bool CheckIfFolderExists(string path)
        {
            if (Directory.Exists(path)) return true;

            DirectoryInfo mainFolder = Directory.CreateDirectory(path);
            return false;
        }

        #endregion

        #region Avatar Loading RefactorBuild

        /// <summary>
        /// A fresh loader is built for every request with the custom root and its male, female and
        /// half-body subfolders as targets.
        /// </summary>
        private void CreateAvatarLoader()
        {
            var mainCustomPath = m_mainCustomFolderAssetPath + CUSTOM_PATH_COMPLEMENT;
            var subCustomPath = mainCustomPath + FULLBODIED_CUSTOM_PATH_COMPLEMENT;
            var subCustomPathHalf = mainCustomPath + HALFBODIED_CUSTOM_PATH_COMPLEMENT;
            
            m_lastAvatarLoaderInstance = new(mainCustomPath,
                subCustomPath + MALE_CUSTOM_PATH_COMPLEMENT,
                subCustomPath + FEMALE_CUSTOM_PATH_COMPLEMENT,
                subCustomPathHalf);
        }

        /// <summary>
        /// Each wrapper runs the caller's callback first and the manager's own callback second, so
        /// caller code sees the avatar before it is registered and rigged.
        /// </summary>
        public void LoadAvatarFromLocalFile(string path, UnityAction<GameObject> actionOnImport = null,
            UnityAction<GameObject, AvatarMetadata> actionOnLoaded = null)
        {
            CreateAvatarLoader();
            m_lastAvatarLoaderInstance.LoadAvatarFromLocalFile(path, go =>
            {
                actionOnImport?.Invoke(go); AvatarImportedCallback(go);
            }, (go, metaData) =>
            {
                actionOnLoaded?.Invoke(go, metaData); AvatarLoadedCallback(go, metaData);
            });
        }

        public void ImportAvatarAndSaveAt(string url, string pathToSaveAs, string name,
            UnityAction<GameObject> actionOnImport = null, UnityAction<GameObject, AvatarMetadata> actionOnLoaded = null)
        {
            CreateAvatarLoader();
            m_lastAvatarLoaderInstance.ImportAvatarAndSaveAt(url, pathToSaveAs, name,
                go =>
                {
                    actionOnImport?.Invoke(go); AvatarImportedCallback(go);
                },
                (go, metaData) =>
                {
                    actionOnLoaded?.Invoke(go, metaData); AvatarLoadedCallback(go, metaData);
                });
        }

        public void ImportAvatarFromLocalFileAndSaveAt(string url, string pathToSaveAs, string name,
            UnityAction<GameObject> actionOnImport = null, UnityAction<GameObject, AvatarMetadata> actionOnLoaded = null)
        {
            CreateAvatarLoader();
            m_lastAvatarLoaderInstance.ImportAvatarFromLocalModelFileAndSaveAt(url, pathToSaveAs, name,
                go =>
                {
                    actionOnImport?.Invoke(go);
                    AvatarImportedCallback(go);
                }, (go, metaData) =>
                {
                    actionOnLoaded?.Invoke(go, metaData);
                    AvatarLoadedCallback(go, metaData);
                });
        }

        private void AvatarImportedCallback(GameObject avatar)
        {
            Debug.Log("Avatar Imported!");
        }

        /// <summary>
        /// Rescans custom folders and indexes them without predefined ones. If the loader reports
        /// no path, the avatar is destroyed; otherwise traceability is updated before the avatar
        /// gets probe settings, eye animation and is linked to the player.
        /// </summary>
        private void AvatarLoadedCallback(GameObject avatar, AvatarMetadata metaData)
        {
            ParseCustomFiles();
            GenerateAvatarFinderDictionary();
            if (string.IsNullOrEmpty(LastAvatarLoaderInstance.LastAvatarPath))
            {
                Debug.LogError($"[{nameof(AvatarManager)}] On avatar loaded :: couldn't find the last avatar path used. Need to destroy the avatar");
                GameObjectUtil.Destroy(avatar);
                return;
            }

            OnAvatarChosen?.Invoke(LastAvatarLoaderInstance.LastAvatarPath);
            SetProbeUsageForAvatar(avatar);
            avatar.AddComponent<EyeAnimationHandler>();
            LinkAvatarToPlayer(avatar, metaData);
        }

        /// <summary>
        /// Copies the whole folder behind a dictionary key. An unknown key is logged and nothing is
        /// copied.
        /// </summary>
        public void CopyFileTo(string avatarUrl, string destinationDir)
        {
            if (m_avatarFinderDictionary.TryGetValue(avatarUrl, out string tempLocalDir))
            {
                CopyDirectory(tempLocalDir, destinationDir, true);
                return;
            }

            Debug.LogError($"[AvatarManager] Couldn't copy avatar files to {destinationDir}");
        }

        /// <summary>
        /// Returns without copying when the destination already exists and throws
        /// DirectoryNotFoundException when the source is missing. Subfolders copy recursively into
        /// newly created paths.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            if (Directory.Exists(destinationDir))
            {
                Debug.LogWarning(
                    $"[AvatarManager] Copying avatar to {destinationDir}, but directory already exists");
                return;
            }

            var dir = new DirectoryInfo(sourceDir);

            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            DirectoryInfo[] dirs = dir.GetDirectories();

            Directory.CreateDirectory(destinationDir);

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(temppath);
            }

            if (recursive)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destinationDir, subdir.Name);
                    this.CopyDirectory(subdir.FullName, temppath, recursive);
                }
            }
        }

        /// <summary>
        /// Uses the first predefined male folder's name as the dictionary key; the indexer throws
        /// KeyNotFoundException when that key is absent.
        /// </summary>
        public string GetDefaultAvatarLocalPath()
        {
            // Default male avatar in dictionary
            return m_avatarFinderDictionary[m_predefinedMaleFullBodyFiles[0].Name];
        }

        public static bool IsUrlAWebUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Length < 12)
            {
                Debug.LogError("AvatarLoader :: Url invalid :: url doesn't starts or ends the expected way. Should start with 'https://' and end with '.glb'.");
                return false;
            }
            
            string urlBeginning = url.Substring(0, 8);
            string urlEnding = url.Substring(url.Length - 4, 4);

            if (!urlBeginning.Equals("https://") || !urlEnding.Equals(".glb"))
            {
                Debug.Log(
                "AvatarLoader :: Url invalid :: url doesn't starts or ends the expected way. Should start with 'https://' and end with '.glb'.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns light probes off and sets reflection probes to blend with the skybox on every
        /// skinned mesh.
        /// </summary>
        public static void SetProbeUsageForAvatar(GameObject avatar)
        {
            foreach (var skinnedMeshRenderer in avatar.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                var meshRenderer = (Renderer) skinnedMeshRenderer;
                meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbesAndSkybox;
                meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            }
        }

        #endregion

        #region General Scripts for Avatars

        /// <summary>
        /// The full-body flag tells the player which rigging path to take for this avatar.
        /// </summary>
        private void LinkAvatarToPlayer(GameObject avatar, AvatarMetadata metaData)
        {
            avatar.name = "UsersAvatar";
            VSPlayer.Instance.SetCurrentAvatar(avatar, IsAvatarFullBody(avatar));
        }

        #region Avatar FullBody

        /// <summary>
        /// ikTargets is (head, right hand, left hand). VR parents the avatar to the given rig and
        /// drives it with VRIK. Desktop parents it beside the head target, enables root motion,
        /// adds a head-aim rig and repositions it to the camera. vrIk stays null on desktop.
        /// </summary>
        public void SetFullBodyAvatar(Transform avatarTr, Transform parentOfAvatar, Transform targetedHeadTr,
            Animator animator, bool isVr, (Transform, Transform, Transform) ikTargets, out VRIK vrIk)
        {
            if (!Initialized)
            {
                // Before Initialize the curves have not been loaded yet, so they are fetched here
                // for VRIK.
                GetResources();
            }
            
            vrIk = null;
            if (isVr)
            {
                var avatar = avatarTr.gameObject;
                avatarTr.SetParent(parentOfAvatar);
                avatarTr.localPosition = Vector3.zero;
                avatarTr.localRotation = Quaternion.identity;

                vrIk = avatar.AddComponent<VRIK>();
                avatar.AddComponent<VRIKGeneralController>();
                // References must be detected before the solver's targets and curves are set
                // below.
                vrIk.AutoDetectReferences();

                animator.enabled = true;
                animator.runtimeAnimatorController = m_vrRuntimeAnimatorController;

                vrIk.solver.locomotion.mode = IKSolverVR.Locomotion.Mode.Animated;
                // Rebind makes the Animator pick up the newly assigned controller and bones.
                animator.Rebind();

                var solver = vrIk.solver;
                solver.leftArm.target = ikTargets.Item3;
                solver.rightArm.target = ikTargets.Item2;

                solver.spine.headTarget = ikTargets.Item1;
                // Hand orientations are guessed after the arm targets are set, since the guess is
                // made relative to them.
                vrIk.GuessHandOrientations();

                vrIk.fixTransforms = true;

                vrIk.solver.locomotion.maxLegStretch = 0.95f;
                vrIk.solver.locomotion.standOffset = VRIK_STAND_OFFSET;
                vrIk.solver.spine.maintainPelvisPosition = 0.2f;
                vrIk.solver.plantFeet = false;
                vrIk.solver.leftLeg.stretchCurve = m_legAnimationStretchCurve;
                vrIk.solver.rightLeg.stretchCurve = m_legAnimationStretchCurve;
                vrIk.solver.leftArm.stretchCurve = m_armAnimationStretchCurve;
                vrIk.solver.rightArm.stretchCurve = m_armAnimationStretchCurve;
                vrIk.solver.locomotion.heelHeight = m_heelHeightAnimationCurve;
                vrIk.solver.locomotion.stepHeight = m_stepHeightAnimationCurve;
            }
            else
            {
                avatarTr.SetParent(targetedHeadTr.parent);

                animator.runtimeAnimatorController = m_desktopRuntimeAnimatorController;
                animator.applyRootMotion = true;
                animator.enabled = true;
                animator.Rebind();

                avatarTr.gameObject.AddComponent<DesktopAnimationController>().LinkAnimator(animator);

                SetAnimationRiggingForDesktop(avatarTr, animator, ikTargets);
                ResetPositionOfFullBodiedAvatar(animator, targetedHeadTr);
            }
        }

        /// <summary>
        /// Builds a one-layer rig whose MultiAimConstraint turns the head bone toward
        /// ikTargets.Item1, limited to ±60 degrees. The RigBuilder must be built and the Animator
        /// rebound for the constraint to run.
        /// </summary>
        private void SetAnimationRiggingForDesktop(Transform avatarTr, Animator animator, (Transform, Transform, Transform) ikTargets)
        {
            var rigBuilder = avatarTr.gameObject.AddComponent<RigBuilder>();
            rigBuilder.layers.Clear();

            var rig = new GameObject("Rig");
            rig.transform.SetParent(avatarTr);

            var aimGO = new GameObject("HeadAim");
            aimGO.transform.SetParent(rig.transform);

            // Head Aim Constraint
            var aimConstraint = aimGO.AddComponent<MultiAimConstraint>();
            // Reset fills the constraint data with defaults before the fields below override them.
            aimConstraint.Reset();
            aimConstraint.data.constrainedObject = animator.GetBoneTransform(HumanBodyBones.Head);
            aimConstraint.data.aimAxis = MultiAimConstraintData.Axis.Z;
            aimConstraint.data.upAxis = MultiAimConstraintData.Axis.Y;
            aimConstraint.data.worldUpType = MultiAimConstraintData.WorldUpType.SceneUp;
            aimConstraint.data.limits =
                new Vector2(-LIMIT_ANGLE_AROUND_RIGHT_AXIS, LIMIT_ANGLE_AROUND_RIGHT_AXIS);
            var headSourceObjects = new WeightedTransformArray()
            {
                new(ikTargets.Item1, 1f)
            };
            aimConstraint.data.sourceObjects = headSourceObjects;

            var rigLayer = rig.AddComponent<Rig>();
            rigBuilder.layers.Add(new RigLayer(rigLayer));

            rigBuilder.Build();

            if (animator) animator.Rebind();
        }

        /// <summary>
        /// Same head-aim rig as on desktop, but the constrained head is passed in because half-body
        /// avatars are found by name rather than through humanoid bones.
        /// </summary>
        private void SetAnimationRiggingForHalfVr(Transform avatarTr, Animator animator, Transform currentAvatarHeadTr,
            Transform headTarget)
        {
            var rigBuilder = avatarTr.gameObject.AddComponent<RigBuilder>();
            rigBuilder.layers.Clear();

            var rig = new GameObject("Rig");
            rig.transform.SetParent(avatarTr);

            var aimGO = new GameObject("HeadAim");
            aimGO.transform.SetParent(rig.transform);

            // Head Aim Constraint
            var aimConstraint = aimGO.AddComponent<MultiAimConstraint>();
            aimConstraint.Reset();
            aimConstraint.data.constrainedObject = currentAvatarHeadTr;
            aimConstraint.data.aimAxis = MultiAimConstraintData.Axis.Z;
            aimConstraint.data.upAxis = MultiAimConstraintData.Axis.Y;
            aimConstraint.data.worldUpType = MultiAimConstraintData.WorldUpType.SceneUp;
            aimConstraint.data.limits =
                new Vector2(-LIMIT_ANGLE_AROUND_RIGHT_AXIS, LIMIT_ANGLE_AROUND_RIGHT_AXIS);

            var headSourceObjects = new WeightedTransformArray()
            {
                new(headTarget, 1f)
            };
            aimConstraint.data.sourceObjects = headSourceObjects;

            var rigLayer = rig.AddComponent<Rig>();
            rigBuilder.layers.Add(new RigLayer(rigLayer));

            rigBuilder.Build();
            animator.Rebind();
        }

        /// <summary>
        /// Does nothing when no eyes are found. Rotation is applied before displacement because the
        /// eye positions used for the displacement change with the rotation.
        /// </summary>
        public void ResetPositionOfFullBodiedAvatar(Animator animator, Transform targetHeadTr)
        {
            if (!TryGetEyesOfFullBodiedAvatar(animator, out var leftEyeTr, out var rightEyeTr))
            {
                return;
            }

            var hmd = targetHeadTr;

            var rotationToApply = GetRotationToApplyToAvatarBasedOnCamera(hmd);
            animator.transform.rotation = rotationToApply;

            var displacementToApply = GetPositionDisplacementToApplyToAvatarBasedOnCamera(hmd, leftEyeTr, rightEyeTr);
            animator.transform.position += displacementToApply;
        }

        /// <summary>
        /// Example: camera at (0, 1.7, 0) facing (0, 0, 1), eye midpoint at (0, 1.6, 0.1): result
        /// (0, 0.1, -0.15), which leaves the eyes at (0, 1.7, -0.05), 0.05 behind the camera.
        /// </summary>
        public static Vector3 GetPositionDisplacementToApplyToAvatarBasedOnCamera(Transform camTr, Transform leftEyeTr,
            Transform rightEyeTr)
        {
            var camForward = camTr.forward;
            var eyesPosition = (leftEyeTr.position + rightEyeTr.position) * 0.5f;
            return camTr.position - eyesPosition - camForward * AVATAR_REPOSITION_FROM_CAM_COEF;
        }

        /// <summary>
        /// Keeps only the camera's yaw. When the camera looks straight up or down the projection is
        /// zero, and Quaternion.LookRotation then returns identity.
        /// </summary>
        public static Quaternion GetRotationToApplyToAvatarBasedOnCamera(Transform camTr)
        {
            var projectedForwardVector = Vector3.ProjectOnPlane(camTr.forward, Vector3.up).normalized;
            return Quaternion.LookRotation(projectedForwardVector, Vector3.up);
        }

        /// <summary>
        /// Humanoid eye bones are tried first, then direct children of the head whose names contain
        /// "LeftEye" or "RightEye"; the last matching child wins. With bothEyes false only the left
        /// eye is required.
        /// </summary>
        public static bool TryGetEyesOfFullBodiedAvatar(Animator animator, out Transform leftEyeTr, out Transform rightEyeTr,
            bool bothEyes = true)
        {
            var headTr = animator.GetBoneTransform(HumanBodyBones.Head);
            leftEyeTr = animator.GetBoneTransform(HumanBodyBones.LeftEye);
            rightEyeTr = animator.GetBoneTransform(HumanBodyBones.RightEye);

            if (!headTr)
            {
                Debug.LogError("No avatar head found.");
                return false;
            }

            if (!leftEyeTr || (!rightEyeTr && bothEyes))
            {
                for (int i = 0; i < headTr.childCount; ++i)
                {
                    Transform child = headTr.GetChild(i);
                    if (child.name.Contains("LeftEye"))
                    {
                        leftEyeTr = child;
                    }
                    else if (bothEyes && child.name.Contains("RightEye"))
                    {
                        rightEyeTr = child;
                    }
                }

                if (!leftEyeTr || (!rightEyeTr && bothEyes))
                {
                    Debug.LogError("No avatar left or right eye found.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With VRIK, forearm and hand come from its references. Without it, the forearm is the
        /// player's arm IK target and the hand a deep child named "LeftHand" or "RightHand". A
        /// missing part returns (null, null).
        /// </summary>
        public (Transform, Transform) GetForearmAndHand(VRIK vrik, SteamVR_Input_Sources handtype)
        {
            bool isLeft = handtype == SteamVR_Input_Sources.LeftHand;
            Transform forearm = vrik ?
                (isLeft ? vrik.references.leftForearm : vrik.references.rightForearm) :
                isLeft ? VSPlayer.Instance.VrIkLeftArmTarget : VSPlayer.Instance.VrIkRightArmTarget;
            if (!forearm)
            {
                Debug.LogError("[AVATAR RPM] Error while initializing leftForeArm. Couldn't find it.");
                return (null, null);
            }

            Transform hand = vrik ? isLeft ? vrik.references.leftHand : vrik.references.rightHand : forearm.FindDeepChild(isLeft ? "LeftHand" : "RightHand");
            if (!hand)
            {
                Debug.LogError("[AVATAR RPM] Error while initializing leftHand. Couldn't find it.");
                return (null, null);
            }

            return (forearm, hand);
        }

        #endregion

        #region Avatar HalfBody

        /// <summary>
        /// In VR the avatar is shifted so its head sits at the parent's origin, and its hands are
        /// re-parented onto the right (Item2) and left (Item3) targets. On desktop the head is
        /// placed against the target head and the hands get fixed offsets.
        /// </summary>
        public void SetHalfBodyAvatar(Transform avatarTr, Transform parentOfAvatar, Transform targetedHeadTr,
            bool isVr, (Transform, Transform, Transform) targets)
        {
            if (isVr)
            {
                avatarTr.SetParent(parentOfAvatar);
                avatarTr.localPosition = Vector3.zero;
                avatarTr.localRotation = Quaternion.identity;

                var currentAvatarHeadTr = avatarTr.FindDeepChild("Head");
                // Example: a head at local (0, 1.6, 0.05) in parent space moves the avatar to
                // local (0, -1.6, -0.05), putting the head on the parent origin.
                avatarTr.localPosition -= parentOfAvatar.InverseTransformPoint(currentAvatarHeadTr.position);

                var leftHand = avatarTr.FindDeepChild("LeftHand");
                var rightHand = avatarTr.FindDeepChild("RightHand");
                leftHand.SetParent(targets.Item3);
                leftHand.localPosition = Vector3.zero;
                leftHand.localRotation = Quaternion.identity;

                rightHand.SetParent(targets.Item2);
                rightHand.localPosition = Vector3.zero;
                rightHand.localRotation = Quaternion.identity;

                // The head controller receives the avatar root and the targeted head, presumably
                // to move the body with the head.
                currentAvatarHeadTr.gameObject.AddComponent<AvatarHeadController>().Initialize(avatarTr, targetedHeadTr);

                var animator = avatarTr.gameObject.AddComponent<Animator>();
                SetAnimationRiggingForHalfVr(avatarTr, animator, currentAvatarHeadTr, targets.Item1);
            }
            else
            {
                var currentAvatarHeadTr = SetHalfBodyHeadPositionAndReturnHead(avatarTr, targetedHeadTr);
                var animator = avatarTr.gameObject.AddComponent<Animator>();
                SetAnimationRiggingForHalfVr(avatarTr, animator, currentAvatarHeadTr, targets.Item1);
                PositionDesktopAvatarHands(avatarTr);
            }
        }

        /// <summary>
        /// Keeps only the yaw of the target head's local rotation. After the shift the avatar's
        /// head sits at the target position minus 0.1 along its forward and 0.1 along its up axis,
        /// i.e. slightly behind and below it.
        /// </summary>
        public static Transform SetHalfBodyHeadPositionAndReturnHead(Transform avatarTr, Transform targetedHeadTr)
        {
            var parent = targetedHeadTr.parent;
            var previousRotation = targetedHeadTr.localRotation.eulerAngles;
            avatarTr.SetParent(parent);

            avatarTr.localPosition = Vector3.zero;
            avatarTr.localRotation = Quaternion.Euler(0f, previousRotation.y, 0f);

            //Find head transform
            var currentAvatarHeadTr = avatarTr.FindDeepChild("Head");
            //Move avatar body to head
            // => copy head
            var correctedLocation = currentAvatarHeadTr.forward * 0.1f + currentAvatarHeadTr.up * 0.1f;
            avatarTr.position -= currentAvatarHeadTr.position - targetedHeadTr.position + correctedLocation;

            return currentAvatarHeadTr;
        }

        /// <summary>
        /// Throws NullReferenceException if either hand cannot be found by name.
        /// </summary>
        private void PositionDesktopAvatarHands(Transform mainTransform)
        {
            // Find both hands
            var leftHand = mainTransform.FindDeepChild("LeftHand");
            var rightHand = mainTransform.FindDeepChild("RightHand");

            leftHand.localPosition = m_desktopLeftHandLocalPosition;
            leftHand.localRotation = m_desktopLeftHandLocalRotation;

            rightHand.localPosition = m_desktopRightHandLocalPosition;
            rightHand.localRotation = m_desktopRightHandLocalRotation;
        }

        #endregion

        #region AnimatorControl

        /// <summary>
        /// While Interact stays true, sets Index to 0, 1, 2, 0, 1 and so on, one value per second.
        /// It ends on the first check after Interact becomes false.
        /// </summary>
        private IEnumerator UpdateAnimatorIndex(Animator animator)
        {
            if (!animator)
            {
                yield break;
            }

            var currentIndex = 0;

            while (animator.GetBool(Interact))
            {
                var indexCount = MAX_INDEX_INTERACTION + 1;
                var randIndex = currentIndex;
                randIndex %= indexCount;
                animator.SetInteger(IndexParameter, randIndex);

                yield return new WaitForSeconds(1);

                currentIndex = randIndex + 1;
            }
        }

        /// <summary>
        /// In VR a call without an explicit animator does nothing. Otherwise it falls back to the
        /// player's avatar animator and starts the index cycle when input is true.
        /// </summary>
        public void SetAnimatorInteractValue(bool input, Animator animator = null)
        {
            if (!animator && VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            animator = animator ? animator : VSPlayer.Instance.AvatarAnimator;

            if (!animator)
            {
                return;
            }

            animator.SetBool(Interact, input);

            if (input)
                GlobalManager
                    .StartChildCoroutine(UpdateAnimatorIndex(animator));
            else
                GlobalManager
                    .StopChildCoroutine(UpdateAnimatorIndex(animator));
        }

        public void SetAnimatorSeatedValue(Animator animator, bool input)
        {
            animator.SetBool(Seated, input);
        }

        /// <summary>
        /// Example with max speed 3 and coefficient 0.6: input magnitude 6 gives speed 2 × 0.6 =
        /// 1.2, while any magnitude up to 3 gives 0.6.
        /// </summary>
        public void SetAnimatorMovementInputValue(Animator animator, Vector2 input)
        {
            if (!animator || !animator.enabled) return;

            var velocityMagnitude = input.magnitude / m_maxAnimationSpeed;
            animator.speed = velocityMagnitude > 1
                ? velocityMagnitude * m_animationSpeedCoefficient
                : m_animationSpeedCoefficient;

            animator.SetFloat(DESKTOP_FORWARD_VELOCITY, input.x);
            animator.SetFloat(DESKTOP_SIDE_VELOCITY, input.y);
        }

        /// <summary>
        /// The player's own avatar reports zero movement in VR, where VRIK rather than these
        /// parameters drives it.
        /// </summary>
        public Vector2 GetAnimatorMovementInputValue(Animator animator, bool isSelf)
        {
            if (!animator || !animator.enabled || (isSelf && VSPlayer.Instance.IsVRMode())) return Vector2.zero;
            return new Vector2(animator.GetFloat(DESKTOP_FORWARD_VELOCITY),
                animator.GetFloat(DESKTOP_SIDE_VELOCITY));
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns false for non-web URLs or when offline, even if the key is known. With
        /// deleteFromDictionary it removes the key, and optionally the folder too, and still
        /// returns true.
        /// </summary>
        public bool CheckIfAvatarUrlLoadedFromWebsiteAlreadyExisted(string url, bool deleteFromDictionary = false,
            bool deleteFromLocalFiles = false)
        {
            if (!IsUrlAWebUrl(url) || Application.internetReachability == NetworkReachability.NotReachable)
            {
                return false;
            }

            if (m_avatarFinderDictionary.ContainsKey(url))
            {
                if (!deleteFromDictionary) return true;

                var path = m_avatarFinderDictionary[url];
                if (deleteFromLocalFiles && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }

                m_avatarFinderDictionary.Remove(url);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects the head's forward onto the body's side plane to isolate pitch, then compares
        /// its absolute angle with 60 degrees.
        /// </summary>
        public static bool IsHeadRotationLimitCrossed(Transform bodyTr, Transform headControllerTr)
        {
            var bodyForward = bodyTr.forward;
            var headForward = headControllerTr.forward;
            var bodyRight = bodyTr.right;

            var headProjected = Vector3.ProjectOnPlane(headForward, bodyRight);
            return Mathf.Abs(Vector3.SignedAngle(bodyForward, headProjected, bodyRight)) >
                   LIMIT_ANGLE_AROUND_RIGHT_AXIS;
        }

        #endregion

        #region First Time Connection PUT INTO AVATAR MANAGER

        /// <summary>
        /// Replaces the prefab that is spawned on first connection.
        /// </summary>
        public void SetUiPrefab(GameObject prefab, bool simulateAbsenceOfAvatars)
        {
            m_mainReadyPlayerMeUiPrefab = prefab;
        }

        /// <summary>
        /// Loads the first predefined male avatar through its key, then, if a prefab is set, spawns
        /// the chooser UI in front of the HMD.
        /// </summary>
        private void InstantiateAvatarUiPrefabInFrontOfUser()
        {
            //First ever connection
            var localPath = GetExtrasData(m_predefinedMaleFullBodyFiles[0]);
            LoadAvatarFromLocalFile(m_avatarFinderDictionary[localPath]);

            //Get the prefab to show
            if (!m_mainReadyPlayerMeUiPrefab) return;

            m_nonStaticReadyPlayerMeUiInstance = UnityEngine.Object.Instantiate(m_mainReadyPlayerMeUiPrefab);
            var camForward = VSPlayer.Instance.hmdTransform.forward;
            var positionToSpawnAt =
                VSPlayer.Instance.hmdTransform.position + camForward * m_distanceToPlayerCenter;

            m_nonStaticReadyPlayerMeUiInstance.transform.position = positionToSpawnAt;
            // Pointing the UI's forward opposite the camera makes it face the user.
            m_nonStaticReadyPlayerMeUiInstance.transform.forward = -camForward;
        }

        public AllowedModelTypes GetAllowedModelTypes()
        {
            if (!VSPlayer.Instance.IsVRMode())
                return m_desktopAllowedModelTypes;
            
            return m_vrAllowedModelTypes;
        }

        #endregion

        #region Size Change

        /// <summary>
        /// Coroutine, run only for full-body avatars. VRIK is disabled and one frame is awaited so
        /// the solver does not move bones during measurement. Example: localScale.x 1, measured 1.6
        /// m, target 1.8 m gives scale 1.125, applied uniformly.
        /// </summary>
        public IEnumerator ResizeAvatar(float heightInMeters, Animator animator, VRIK vrik, bool isForTest = false)
        {
            if (!animator || heightInMeters < MIN_AVATAR_SIZE || heightInMeters > MAX_AVATAR_SIZE) yield break;
            if (!IsAvatarFullBody(animator.gameObject)) yield break;

            if (vrik) vrik.enabled = false;
            yield return new WaitForEndOfFrame();

            var originalHeight = CalculatePathFromToesToTopOfHead(animator, vrik);

            // A height of 0 or less, including the -1 error value, aborts the resize and turns
            // VRIK back on.
            if (Mathf.Abs(originalHeight - heightInMeters) < MAX_SIZE_ERROR_ALLOWED || originalHeight <= 0)
            {
                if (vrik) vrik.enabled = true;
                yield break;
            }

            var animatorTransform = animator.transform;

            var newScale = animatorTransform.localScale.x * heightInMeters / originalHeight;

            animatorTransform.localScale = Vector3.one * newScale;

            if (vrik)
            {
                vrik.enabled = true;
                vrik.solver.Reset();
            }
        }

        /// <summary>
        /// The transform stored in pelvis is the left toes bone. Height is the mean of the
        /// straight-line and vertical-only lengths of toes-to-head plus twice head-to-left-eye.
        /// Example: 1.5 + 2×0.08 = 1.66 and 1.45 + 2×0.06 = 1.57 average to 1.615. A missing
        /// animator or left eye gives -1.
        /// </summary>
        public static float CalculatePathFromToesToTopOfHead(Animator animator, VRIK vrik)
        {
            if (!animator)
            {
                return -1;
            }
            Transform pelvis = null;
            Transform head = null;
            pelvis = animator.GetBoneTransform(HumanBodyBones.LeftToes);
            head = animator.GetBoneTransform(HumanBodyBones.Head);

            if (!TryGetEyesOfFullBodiedAvatar(animator, out var leftEyeTr, out var rightEyeTr, false))
            {
                Debug.LogError("[AVATAR MANAGER] Error while calculating size; Left Eye wasn't found!");
                return -1;
            }

            var absoluteDistanceTransformTriangleSide1 = GetAbsoluteDistBetweenTwoBones(pelvis, head, Color.blue);
            var absoluteDistanceTransformTriangleSide2 =
                2 * GetAbsoluteDistBetweenTwoBones(head, leftEyeTr, Color.blue);
            var absoluteDistance = absoluteDistanceTransformTriangleSide1 + absoluteDistanceTransformTriangleSide2;

            var projectedDistTransformTriangleSide1 =
                GetProjectedDistBetweenTwoBones(pelvis, head, Vector3.up, Color.blue);
            var projectedDistTransformTriangleSide2 =
                2 * GetProjectedDistBetweenTwoBones(head, leftEyeTr, Vector3.up, Color.blue);
            var projectedDist = projectedDistTransformTriangleSide1 + projectedDistTransformTriangleSide2;



            return (absoluteDistance + projectedDist) * 0.5f;
        }

        /// <summary>
        /// Vertical-only distance from the toes to the pelvis.
        /// </summary>
        private static float GetDistBetweenToesToHips(Transform pelvis, Transform leftToes)
        {
            float dist = 0;
            var col = Color.green;

            dist += GetProjectedDistBetweenTwoBones(leftToes, pelvis, Vector3.up, col);
            return dist;
        }

        /// <summary>
        /// Straight pelvis-to-head distance plus twice the head-to-left-eye offset measured along
        /// the eye's up axis. Returns 0 when no left eye is found.
        /// </summary>
        private static float GetDistBetweenHipsToTopOfHead(Transform pelvis, Transform head, Animator animator)
        {
            float dist = 0;
            if (!TryGetEyesOfFullBodiedAvatar(animator, out var leftEyeTr, out var rightEyeTr, false)) return dist;

            var col = Color.red;

            //pelvis to head
            dist += GetAbsoluteDistBetweenTwoBones(pelvis, head, col);

            //head to eyes
            dist += 2 * GetProjectedDistBetweenTwoBones(head, leftEyeTr, leftEyeTr.up, col);
            return dist;
        }

        private static float GetAbsoluteDistBetweenTwoBones(Transform startingBone, Transform endingBone,
            Color debugColor)
        {
            var fromBone = startingBone.position;
            return (endingBone.position - fromBone).magnitude;
        }

        /// <summary>
        /// Projecting onto the normal keeps only the component along it; with Vector3.up that is
        /// the height difference.
        /// </summary>
        private static float GetProjectedDistBetweenTwoBones(Transform startingBone, Transform endingBone,
            Vector3 normalOfProjection, Color debugColor)
        {
            var fromBone = startingBone.position;
            return Vector3.Project(endingBone.position - fromBone, normalOfProjection).magnitude;
        }

        #endregion

        #region NetWorkEvents

        /// <summary>
        /// Skipped when no PhotonNetworkManager instance exists. Otherwise registers with both
        /// handler arguments null.
        /// </summary>
        private void InitializeNetworkEvents()
        {
            if (!PhotonNetworkManager.Instance) return;

            PhotonNetworkManager.Instance.RegisterToRoomEvents(null, null);
            PhotonNetworkManager.Instance.RegisterToLobbyEvents(null, null);
        }

        #endregion

        #region Getter Setters

        /// <summary>
        /// Null until the first load or import has created a loader.
        /// </summary>
        public string GetAvatarUrl()
        {
            return m_lastAvatarLoaderInstance?.LastAvatarPath;
        }

        public bool ContainsUrl(string url)
        {
            return m_avatarFinderDictionary.ContainsKey(url);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown URL; check ContainsUrl first.
        /// </summary>
        public string GetLocalPath(string url)
        {
            return m_avatarFinderDictionary[url];
        }

        #endregion

        #region VRIK

        /// <summary>
        /// VRIK is disabled while idling and re-enabled otherwise; VRIK_IsMoving is cleared in both
        /// cases.
        /// </summary>
        public static void SetVrIkIdleAnimation(Animator animator, VRIK vrik, bool idlingState)
        {
            vrik.enabled = !idlingState;
            animator.SetBool(VRIK_MOVING, false);
        }

        #endregion

        /// <summary>
        /// The implicit Transform-to-bool conversion makes this true when a descendant named
        /// "LeftLeg" exists.
        /// </summary>
        public static bool IsAvatarFullBody(GameObject avatar)
        {
            return avatar.transform.FindDeepChild(FullBodyRef);
        }

        /// <summary>
        /// Tries bones under "Armature/" first, then at the root. Missing bones return None. A
        /// Hips-to-Spine2 distance above 0.34, e.g. 0.36, gives Masculine; otherwise Feminine.
        /// </summary>
        public static OutfitGender GetGenderByEvaluatingTheAvatar(GameObject avatar)
        {
            var pelvis = avatar.transform.Find(Armature + "Hips");
            var spine = avatar.transform.Find(Armature + "Hips/Spine/Spine1/Spine2");

            if (!pelvis || !spine)
            {
                pelvis = avatar.transform.Find(HipsWithoutArmature);
                spine = avatar.transform.Find(SpineWithoutArmature);

                if (!pelvis || !spine)
                {
                    Debug.Log($"[{nameof(AvatarManager)}] Couldn't find the necessary bones to evaluate the gender. Probably means that it's a halfBody type.");
                    return OutfitGender.None;
                }
            }

            var pelvisPosition = pelvis.transform.position;
            var spinePosition = spine.transform.position;
            var spineDistance = Vector3.Distance(pelvisPosition, spinePosition);

            return spineDistance > LegacySpineDistance ? OutfitGender.Masculine : OutfitGender.Feminine;
        }

        /// <summary>
        /// Toggles every skinned mesh renderer. Logs and returns when the avatar has none.
        /// </summary>
        public static void DisplayAvatar(GameObject avatar, bool needToDisplay)
        {
            var skinnedMeshRenderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderers.IsNullOrEmpty())
            {
                Debug.LogError($"[AVATAR MANAGER] {nameof(DisplayAvatar)} :: No skinnedMeshRenderer found in gameObject or children of {avatar.name}");
                return;
            }
            
            foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
            {
                skinnedMeshRenderer.enabled = needToDisplay;
            }
        }

        #endregion

        #region On Destroy

        /// <summary>
        /// Runs only in play mode: saves traceability, deletes the Temp folder under streaming
        /// assets, and unsubscribes the player event handlers added in Initialize.
        /// </summary>
        public override void Destroy()
        {
            if (!Application.isPlaying) return;

            SaveTraceabilityFile();

            var unsavedAvatarsFolder = new DirectoryInfo(Application.streamingAssetsPath + UNSAVED_AVATARS_FOLDER_COMPLEMENT);
            if (unsavedAvatarsFolder.Exists)
            {
                unsavedAvatarsFolder.Delete(true);
            }

            VSPlayer.OnAfterStart -= InitializeAvatarAfterStart;
            VSPlayer.OnAfterSwitchingToVr -= LoadLastUsedAvatar;
            VSPlayer.OnAfterSwitchingToDesktop -= LoadLastUsedAvatar;
        }

        #endregion
    }
}
