/*
 * Represents one recorded step stored in its own folder, which holds an actions file, an extras
 * file, voice .wav files, and Avatars and Images subfolders. The constructor fixes the file paths,
 * and ReadyToRecord and ReadyToRead hand the caller an open stream on the actions file.
 * SerializeExtras writes a BinaryFormatter header whose layout depends on whether a version object
 * leads it, and DeserializeExtras reads the header back in the matching order; each read falls
 * back to a default and rewinds the stream on failure. Deserializing also starts loading
 * annotation images without waiting for them and rebuilds the avatar url-to-folder map.
 * TeleportToAvatarStartPosition then uses the header's position and mode, plus the first buffered
 * client state, to place and orient the user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Script.General;
using Script.General.Managers;
using Script.Learning.GH;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using WebSocketSharp;
using static Script.General.AppState;
using Debug = UnityEngine.Debug;

namespace Script.Learning.Data
{
    /// <summary>
    ///     Class where are stored all information from one learning step.
    /// </summary>
    [Serializable]
    public class LearningStep
    {
        /// <summary>
        /// SerializeExtras reads StartPoint from this zone, so it must be set before saving;
        /// DeserializeFlag rebuilds it from the stored position.
        /// </summary>
        public RecordingZone Zone;

        public bool HasLoaded;

        /// <summary>
        /// Application mode the step was recorded in. It defaults to IDLING when the extras file is
        /// empty or unreadable and selects the teleport branch in TeleportToAvatarStartPosition.
        /// </summary>
        public PossibleStates m_initialState;

        /// <summary>
        /// Read as the first object of the extras file. Null means the header was written without a
        /// leading version, which selects the legacy read order in VrLearningVersionDeserialize.
        /// </summary>
        private ViSuVersion m_vrLearningVersion;

        /// <summary>
        /// Null after a failed read; both serialization paths create an empty message before
        /// writing one.
        /// </summary>
        private LearningInitializationMessage m_initializationMessage;

        /// <summary>
        /// These are appended to DirPath.FullName by string concatenation rather than Path.Combine,
        /// so their leading and trailing slashes are what separate the path parts.
        /// </summary>
        public const string AVATAR_RELATIVE_FOLDER_PATH = "/Avatars/";
        public const string IMAGES_RELATIVE_FOLDER_PATH = "/Images/";

        /// <summary>
        /// m_isLoadingImages is true only while LoadAnnotationsImages awaits. m_hasLoadedImages
        /// becomes true only after at least one image was imported, so a step without images starts
        /// a new load on each GetImage call.
        /// </summary>
        private bool m_isLoadingImages = false;
        private bool m_hasLoadedImages = false;
        public DirectoryInfo DirPath { get; private set; }

        public bool HasZone => Zone;

        public LearningData data;
        public string Name;

        /// <summary>
        /// Filled asynchronously by GetAudioClipFromFile coroutines. GetAudioClips replaces this
        /// list with a new instance.
        /// </summary>
        public List<AudioClip> m_audioClips = new List<AudioClip>();

        /// <summary>
        /// FormerlySerializedAs lets Unity restore data saved under the older field name. Null() is
        /// the "no position" sentinel tested with IsNull.
        /// </summary>
        [FormerlySerializedAs("m_flagTransformStructure")]
        public LearningTransformStructure InitialPosition = LearningTransformStructure.Null();

        public bool HasLoadedImages => m_hasLoadedImages;

        public Sprite[] Images { get; private set; }

        public LearningInitializationMessage InitializationMessage => m_initializationMessage;

        public LearningPack ParentLearningPack { get; private set; }

        public ViSuVersion Version => m_vrLearningVersion;

        #region DownloadOnDesktop

        /// <summary>
        /// The first entry of its ClientStateBuffer supplies the head position that the user is
        /// turned to face after teleporting.
        /// </summary>
        public LearningSerializationHandler Handler = new LearningSerializationHandler();

        /// <summary>
        /// Starts at "0". A failed read sets it to "", and serialization replaces an empty value
        /// with Application.version.
        /// </summary>
        private string m_unityProjectVersion = "0";

        /// <summary>
        /// Maps an avatar url to its folder under Avatars. DeserializeExtras rebuilds it, and
        /// SaveRpmAvatarIntoStep adds to it or overwrites an entry.
        /// </summary>
        private Dictionary<string, string> m_avatarDictionaryUrlToFolder = new Dictionary<string, string>();

        #endregion

        /// <summary>
        ///     Constructor : Stores the step's directory and the paths of its data files.
        /// </summary>
        /// <param name="dir"></param>
        public LearningStep(DirectoryInfo dir)
        {
            Name = dir.Name;
            DirPath = dir;
            // VoicePath is the step folder itself; the voice clips are the .wav files inside it.
            data = new LearningData()
            {
                ActionPath = Path.Combine(DirPath.FullName, "Actions.json"),
                VoicePath = DirPath.FullName,
                ExtrasPath = Path.Combine(DirPath.FullName, "Extras.json")
            };
            DirPath.GetFiles().ForEach(file => { });
        }

        public LearningStep(DirectoryInfo dir, LearningPack learningPack) : this(dir)
        {
            // ReadyToRead checks this pack's OpeningMode, so steps that will be read are built
            // through this constructor.
            ParentLearningPack = learningPack;
        }


        /// <summary>
        ///     Check if the step is readyToRecord (not already blocked by external soft)
        ///     The file is not deleted on problem in order to concat to existing one if possible.
        /// </summary>
        /// <returns>True if the record on the step is possible.</returns>
        public FileStream ReadyToRecord()
        {
            try
            {
                // OpenOrCreate creates the actions file when it is missing and keeps any existing
                // bytes. An IOException, such as another process holding the file, is logged and
                // turned into null. The caller owns the returned stream and must dispose it.
                return File.Open(data.ActionPath, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite);
            }
            catch (IOException e)
            {
                Debug.LogError(e.ToString());
                return null;
            }
        }

        public FileStream ReadyToRead()
        {
            // A pack opened in None mode allows no reading, so no stream is returned.
            if (ParentLearningPack.OpeningMode == LearningManager.LearningAccessMode.None)
            {
                return null;
            }

            // A missing actions file is logged as information rather than as an error and yields
            // null.
            if (!File.Exists(data.ActionPath))
            {
                Debug.LogFormat("[VrL] LearningStep : ReadyToRead() : File at {0} doesn't exists at the moment.",
                    data.ActionPath);
                return null;
            }


            try
            {
                // FileMode.Open never creates the file, and read-only access lets other readers
                // share it.
                return File.Open(data.ActionPath, FileMode.Open,
                    FileAccess.Read);
            }
            catch (IOException e)
            {
                Debug.LogError(e.ToString());
                return null;
            }
        }

        public void TeleportToAvatarStartPosition()
        {
            // Without a stored start position there is nowhere to teleport to, so the user is not
            // moved or turned.
            if (InitialPosition.IsNull())
            {
                return;
            }

            UserManager userManager = GlobalManager.Instance.UserManager;
            Vector3 userHMDTeleportPosition = InitialPosition.Position.ToVector3();
            Vector3 userHMDFacingPosition = Vector3.zero;
            // if the learningStep has data then adapt the user hmd position relative to his initial orientation.
            if (Handler != null &&
                Handler.ClientStateBuffer.IsNullOrEmpty() == false)
            {
                // The recorded head position of the first buffered state is used later as the
                // look-at target.
                userHMDFacingPosition = Handler.ClientStateBuffer[0].PlayerUpdateState.SerializedHead.Position
                    .ToVector3();
                // Example: teleport point (2,0,3) and head at (2,0.3,3.2) are about 0.36 apart,
                // which is under 0.5, so the teleport point moves one unit along -Z to (2,0,2). A
                // head at (2,1.6,3.2) is about 1.61 away and leaves the point unchanged.
                if (Vector3.Distance(userHMDFacingPosition, userHMDTeleportPosition) < 0.5f)
                {
                    userHMDTeleportPosition -= Vector3.forward;
                }
            }

            // Handle when LearningStep initial state != Current Initialized State
            PossibleStates currentState = AppState.GetApplicationMode();
            // When the recorded mode matches the running mode, moving the headset is enough; no
            // scene switch is needed.
            if (m_initialState == currentState)
            {
                UserManager.SetUserHMDPositionToSpecificPosition(userHMDTeleportPosition);
            }
            else // Some states need to be handled
            {
                // Modes that are not listed below and differ from the current mode lead to no
                // teleport, although the user may still be turned to face the head position.
                switch (m_initialState)
                {
                    // For state IDLING => just teleport the user and hits the start.
                    case PossibleStates.IDLING:
                        UserManager.SetUserHMDPositionToSpecificPosition(userHMDTeleportPosition);
                        break;
                    // For state WHITE_ROOM_MODE
                    case PossibleStates.WHITE_ROOM:
                        // teleport the player in white room at position.
                        userManager.TeleportPlayerToWhiteRoom(userHMDTeleportPosition);
                        break;
                    // In these two modes the stored position is used as is. If the app is also in
                    // one of them, the headset is moved in place; otherwise the player is sent
                    // back to the world at that position.
                    case PossibleStates.POINT_CLOUD_MODE:
                    case PossibleStates.PANORAMIC_VIEW_MODE:
                        // Only available in recording
                        // if LearningStep is read from POINT_CLOUD_MODE or PANORAMIC_VIEW_MODE
                        // Use the position as the initial position for the user (i.e. ignore the Flag position)
                        // This will ignore the possibility to resynchronize the user position to the BIG TRACKING ZONE.
                        if (currentState == PossibleStates.PANORAMIC_VIEW_MODE ||
                            currentState == PossibleStates.POINT_CLOUD_MODE)
                        {
                            UserManager.SetUserHMDPositionToSpecificPosition(userHMDTeleportPosition);
                        }
                        else
                        {
                            userManager.TeleportPlayerBackToWorld(userHMDTeleportPosition);
                        }

                        break;
                }
            }

            // Facing happens only when a head position was found. A recorded head exactly at the
            // origin is also treated as absent.
            if (userHMDFacingPosition.Equals(Vector3.zero) == false)
            {
                UserManager.FacePosition(userHMDFacingPosition);
            }
        }

        public void SetInitializationMessage(LearningInitializationMessage initializationMessage)
        {
            m_initializationMessage = initializationMessage;
        }

        public void SerializeExtras(bool globalSerialization)
        {
            // The stored position always comes from the zone's start point with identity rotation,
            // replacing any earlier value.
            InitialPosition = new LearningTransformStructure(Zone.StartPoint, Quaternion.identity);

            // On a global save the recorded mode is kept unless it is IDLING. A non-global save
            // always takes the current mode.
            if (m_initialState == PossibleStates.IDLING || globalSerialization == false)
            {
                m_initialState = AppState.GetApplicationMode();
            }

            using (FileStream fileStream = File.Open(data.ExtrasPath, FileMode.OpenOrCreate))
            {
                // Writing starts at offset 0 so the reader finds the header at the start of the
                // file.
                fileStream.Position = 0;
                BinaryFormatter formatterD = new BinaryFormatter();

                // In global serialization, save images and change version
                if (globalSerialization)
                {
                    // Save images into the step
                    SaveImagesFolderIntoStep();


                    Debug.Log("[VrL] Changing version (begin/end recording)");
                    // Save VrLearning version
                    m_vrLearningVersion = FileVersionning.LatestVrLearning;
                    // The version goes first because DeserializeExtras reads it before anything
                    // else.
                    formatterD.Serialize(fileStream, m_vrLearningVersion);
                }
                else
                {
                    Debug.Log("[VrL]  Not changing version on existing vrLearning (on flag position change)");
                    // On a non-global save the latest version is adopted only when the step has
                    // neither a version nor an initialization message.
                    if (m_vrLearningVersion == null && m_initializationMessage == null)
                    {
                        m_vrLearningVersion = FileVersionning.LatestVrLearning;
                    }

                    // If the version is still null, no version object is written and the legacy
                    // layout below follows it.
                    if (m_vrLearningVersion != null)
                    {
                        formatterD.Serialize(fileStream, m_vrLearningVersion);
                    }
                }

                // Serialize Header
                if (globalSerialization == false && m_vrLearningVersion == null)
                {
                    // Legacy layout: position, mode, project version (left out when empty), then
                    // message. This is the order VrLearningVersionDeserialize reads when the
                    // version is null, and an absent project version is covered there by a rewind.
                    if (m_initializationMessage == null)
                    {
                        m_initializationMessage = new LearningInitializationMessage();
                    }

                    // Serialize position

                    formatterD.Serialize(fileStream, InitialPosition);

                    // Serialize Application mode
                    formatterD.Serialize(fileStream, m_initialState);

                    // Serialize Project Version
                    if (m_unityProjectVersion.IsNullOrEmpty() == false)
                    {
                        formatterD.Serialize(fileStream, m_unityProjectVersion);
                    }


                    // Serialize Learning Initialization Message
                    formatterD.Serialize(fileStream, m_initializationMessage);
                    // Returning here keeps the versioned layout from being appended after the
                    // legacy one.
                    return;
                }

                // Serialize Header : Edition mode / Global Serialization : Version dependent.
                VrLearningVersionSerialization(globalSerialization, formatterD, fileStream);
            } // End of Using fileStream
        }

        private void VrLearningVersionSerialization(bool editionMode, BinaryFormatter bf, FileStream stream)
        {
            // Every listed version and the default case write the same layout; the default case
            // also logs an error for an unknown version string.
            switch (m_vrLearningVersion.ToString())
            {
                // these versions all serialize the same way.

                case "1.0.0":
                case "1.1.0":
                case "2.0.0":
                case "2.0.1":
                case "2.1.0":
                    // editionMode receives SerializeExtras' globalSerialization flag. A global
                    // save always stamps the running Application.version, while other saves keep
                    // the stored project version unless it is empty.
                    if (editionMode)
                    {
                        m_unityProjectVersion = Application.version;
                        // Serialize Project Version
                        bf.Serialize(stream, m_unityProjectVersion);
                    }
                    else
                    {
                        if (m_unityProjectVersion.IsNullOrEmpty())
                        {
                            m_unityProjectVersion = Application.version;
                        }

                        // Serialize Project Version
                        bf.Serialize(stream, m_unityProjectVersion);
                    }

                    if (m_initializationMessage == null)
                    {
                        m_initializationMessage = new LearningInitializationMessage();
                    }

                    // Serialize Learning Initialization Message
                    bf.Serialize(stream, m_initializationMessage);

                    // Versioned order: project version, message, position, mode.
                    // ProcessDeserializationOfLearningVersion reads the same order.
                    bf.Serialize(stream, InitialPosition);
                    // Serialize Application mode
                    bf.Serialize(stream, m_initialState);
                    break;
                default:
                    DebugUtil.Log(LogType.Error, "[VrLearning] Error :: VrLearning Version not recognized :: " +
                                                 m_vrLearningVersion.ToString());
                    if (editionMode)
                    {
                        m_unityProjectVersion = Application.version;
                        // Serialize Project Version
                        bf.Serialize(stream, m_unityProjectVersion);
                    }
                    else
                    {
                        if (m_unityProjectVersion.IsNullOrEmpty())
                        {
                            m_unityProjectVersion = Application.version;
                        }

                        // Serialize Project Version
                        bf.Serialize(stream, m_unityProjectVersion);
                    }

                    if (m_initializationMessage == null)
                    {
                        m_initializationMessage = new LearningInitializationMessage();
                    }

                    // Serialize Learning Initialization Message
                    bf.Serialize(stream, m_initializationMessage);

                    bf.Serialize(stream, InitialPosition);
                    // Serialize Application mode
                    bf.Serialize(stream, m_initialState);
                    break;
            }
        }

        public void DeserializeExtras()
        {
            // Image loading is started but not awaited, so images become available later through
            // GetImage.
            if (m_hasLoadedImages == false && m_isLoadingImages == false)
            {
                LoadAnnotationsImages();
            }

            // OpenOrCreate turns a missing extras file into an empty one, and the empty case
            // applies the defaults below.
            using (FileStream fileStream = File.Open(data.ExtrasPath, FileMode.OpenOrCreate))
            {
                if (fileStream.Length == 0)
                {
                    Debug.LogFormat("[VrL] LearningStep: DeserializeExtras(): Empty stream.");
                    InitialPosition = LearningTransformStructure.Null();
                    m_initialState = PossibleStates.IDLING;
                    InitializeAvatarFolderDictionary();
                    return;
                }

                fileStream.Position = 0;

                // The binder limits deserialization to the types listed in s_extrasTypes.
                BinaryFormatter formatterD = new BinaryFormatter { Binder = new LearningSerializationHandler.WrittenTypesBinder("an extras file", s_extrasTypes) };

                // *** Deserialize with handling of inconsisting versions of Lbjects *** //

                long position = 0;
                // The cast can fail after the formatter has already consumed an object, such as a
                // legacy file whose first object is a position. The catch rewinds to offset 0 so
                // the legacy readers see that object again.
                try
                {
                    // The first object to deserialize is the VrLearning version.
                    m_vrLearningVersion = (ViSuVersion)formatterD.Deserialize(fileStream);
                    Debug.LogFormat("[VrLearning] VrLearning Version of the Step {0} is : {1}", Name,
                        m_vrLearningVersion);
                }
                catch (Exception e)
                {
                    Debug.LogWarningFormat("[VrL] LearningStep: DeserializeExtras(): CatchException on deserializing VrLearning version: {0}.",
                        e);
                    // continue serializing like before.
                    m_vrLearningVersion = null;
                    fileStream.Position = position;
                }

                VrLearningVersionDeserialize(fileStream, formatterD);

                // The avatar map is rebuilt after the header on both the empty path and the normal
                // path.
                InitializeAvatarFolderDictionary();
            }
        }

        private void VrLearningVersionDeserialize(FileStream stream, BinaryFormatter bf)
        {
            // The legacy order (position, mode, project version, message) mirrors the legacy
            // branch of SerializeExtras.
            if (m_vrLearningVersion == null)
            {
                DeserializeFlag(stream, bf);
                DeserializeInitialState(stream, bf);
                DeserializeGalmeNoProjectVersion(stream, bf);
                // "" is what DeserializeGalmeNoProjectVersion sets when no project version could
                // be read.
                if (m_unityProjectVersion == "")
                {
                    Debug.LogWarning("[VrL] It's possible that this LearningStep was created prior to versioning: Project version 5.0.2 and before.");
                }

                DeserializeInitializationMessage(stream, bf);
            }
            else
            {
                ProcessDeserializationOfLearningVersion(stream, bf);
            }
        }

        private void ProcessDeserializationOfLearningVersion(FileStream stream, BinaryFormatter bf)
        {
            // The order project version, message, position, mode mirrors
            // VrLearningVersionSerialization; unknown versions are logged and read the same way.
            switch (m_vrLearningVersion.ToString())
            {
                // These version deserialize the same way.
                case "1.0.0":
                case "1.1.0":
                case "2.0.0":
                case "2.0.1":
                case "2.1.0":
                    DeserializeGalmeNoProjectVersion(stream, bf);
                    DeserializeInitializationMessage(stream, bf);
                    DeserializeFlag(stream, bf);
                    DeserializeInitialState(stream, bf);
                    break;

                default:
                    // problem
                    DebugUtil.Log(LogType.Error, "[VrLearning] Error :: VrLearning Version not recognized :: " +
                                                 m_vrLearningVersion.ToString());
                    // attempt to deserialize this way
                    DeserializeGalmeNoProjectVersion(stream, bf);
                    DeserializeInitializationMessage(stream, bf);
                    DeserializeFlag(stream, bf);
                    DeserializeInitialState(stream, bf);
                    break;
            }
        }

        /// <summary>
        /// The four readers share one pattern: save the position, read one object, and on failure
        /// set a default and rewind. The next reader then sees the same bytes. For example, if a
        /// legacy file left out the project version, the string read fails and the message reader
        /// still finds the message.
        /// </summary>
        private void DeserializeInitializationMessage(FileStream stream, BinaryFormatter bf)
        {
            // Backup the current steam position.
            long position = stream.Position;
            try
            {
                // Deserialize the next item in the stream (assuming this is for the initialization message).
                m_initializationMessage = (LearningInitializationMessage)bf.Deserialize(stream);
            }
            catch (Exception e)
            {
                m_initializationMessage = null;
                Debug.LogErrorFormat("[VrL] LearningStep: DeserializeExtras(): CatchException on deserializing initialization message: {0}",
                    e);
                // Return the steam to the last know good position
                stream.Position = position;
            }
        }

        private void DeserializeGalmeNoProjectVersion(FileStream stream, BinaryFormatter bf)
        {
            // Backup the current steam position.
            long position = stream.Position;
            try
            {
                // Deserialize the next item in the stream (assuming this is for the GalmeNoProject Version).
                m_unityProjectVersion = (string)bf.Deserialize(stream);
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("[VrL] LearningStep: DeserializeExtras(): CatchException on deserializing Project version: {0}.",
                    e);
                // "" marks a missing project version and triggers the warning in the legacy path.
                m_unityProjectVersion = "";
                // Return the steam to the last know good position
                stream.Position = position;
            }
        }

        private void DeserializeInitialState(FileStream stream, BinaryFormatter bf)
        {
            long position = stream.Position;
            // Backup the current steam position.
            try
            {
                // Deserialize the next item in the stream (assuming this is for the application mode).
                m_initialState = (PossibleStates)bf.Deserialize(stream);
            }
            catch (Exception e)
            {
                // IDLING is the fallback mode, the same as for an empty extras file.
                m_initialState = PossibleStates.IDLING;
                Debug.LogErrorFormat("[VrL] LearningStep: DeserializeExtras(): CatchException on deserializing application Mode: {0}",
                    e);
                // Return the steam to the last know good position
                stream.Position = position;
            }
        }

        private void DeserializeFlag(FileStream stream, BinaryFormatter bf)
        {
            // Backup the current steam position.
            long position = stream.Position;
            try
            {
                // Deserialize the next item in the stream (assuming this is for the initial position).
                InitialPosition = (LearningTransformStructure)bf.Deserialize(stream);
                // The zone is rebuilt only on success; on failure the position becomes the Null
                // sentinel and Zone keeps its previous value.
                Zone = new RecordingZone(InitialPosition.Position.ToVector3());
            }
            catch (Exception e)
            {
                InitialPosition = LearningTransformStructure.Null();
                Debug.LogErrorFormat("[VrL] LearningStep: DeserializeExtras(): CatchException on deserializing flagTransformStruct: {0}",
                    e);
                // Return the steam to the last know good position
                stream.Position = position;
            }
        }

        /// <summary>
        /// Loads VRLearningVoice{counter}.wav from the step folder as a WAV clip through
        /// UnityWebRequest. The file name depends only on the counter, not on the file that was
        /// found.
        /// </summary>
        private IEnumerator GetAudioClipFromFile(int counter)
        {
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(Path.Combine(DirPath.FullName,
                       "VRLearningVoice" + counter + ".wav"), AudioType.WAV))
            {
                yield return www.SendWebRequest();
                // Only ConnectionError is treated as a failure here; any other result goes on to
                // read the content.
                if (www.result == UnityWebRequest.Result.ConnectionError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    // The name is set so that the sort below can order the clips.
                    DownloadHandlerAudioClip.GetContent(www).name = "VRLearningVoice " + counter;
                    m_audioClips.Add(DownloadHandlerAudioClip.GetContent(www));

                    // Sorting by name length first, then ordinally, gives numeric order. For
                    // example "VRLearningVoice 10", "VRLearningVoice 2" and "VRLearningVoice 1"
                    // sort as 1, 2, 10. Sorting after each add keeps the order independent of
                    // which request finishes first.
                    m_audioClips.Sort(delegate(AudioClip a, AudioClip b)
                        { return a.name.Length != b.name.Length ? a.name.Length.CompareTo(b.name.Length) : string.CompareOrdinal(a.name, b.name); }
                    );

                    // GetAudioClips set Capacity to the number of files in the folder, so this log
                    // fires only once that many clips have been added.
                    if (m_audioClips.Count == m_audioClips.Capacity)
                    {
                        Debug.Log("[VrL] Ended");
                    }
                }
            }
        }

        public void DeleteAudioClips()
        {
            m_audioClips.Clear();
            // Clears the in-memory clips and removes the .wav files from the step folder.
            SaveAudioRecording.DeleteAudioFilesInDirectory(DirPath.FullName, ".wav");
        }

        public List<AudioClip> GetAudioClips()
        {
            m_audioClips.Clear();

            string[] audioFilesPath = Directory.GetFiles(DirPath.FullName);
            // The new list replaces the one held before, so callers holding the old list see no
            // further clips.
            m_audioClips = new List<AudioClip>(audioFilesPath.Length);

            int counter = 0;
            for (int i = 0; i < audioFilesPath.Length; i++)
            {
                // Each .wav file found starts one coroutine; the nth one loads
                // VRLearningVoice{n}.wav, with n counted from 0.
                if (audioFilesPath[i].EndsWith(".wav"))
                {
                    GlobalManager.StartChildCoroutine(GetAudioClipFromFile(counter));
                    counter++;
                }
            }

            // The list is returned before the coroutines finish and fills in over later frames.
            return m_audioClips;
        }

        public string GetRpmAvatarFolderPathBasedOnUrl(string url)
        {
            // An unknown url is logged and gives "" rather than null.
            if (m_avatarDictionaryUrlToFolder.TryGetValue(url, out string res) == false)
            {
                Debug.LogError($"[VRL] Error while trying to get folder's path for avatar's url : {url}");
                return "";
            }

            return res;
        }

        public void SaveRpmAvatarIntoStep()
        {
            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;
            // The subfolder is named after the local avatar folder when that folder exists,
            // otherwise after the url itself.
            string avatarUrl = VSPlayer.Instance.AvatarIdentifier;
            string initAvatarPath = GlobalManager.Instance.AvatarManager.GetLocalPath(avatarUrl);
            string avatarFolderName = avatarUrl;
            if (Directory.Exists(initAvatarPath))
            {
                avatarFolderName = new DirectoryInfo(initAvatarPath).Name;
            }

            DirectoryInfo avatarsFolder = new DirectoryInfo(DirPath.FullName + AVATAR_RELATIVE_FOLDER_PATH);
            if (avatarsFolder.Exists == false)
            {
                avatarsFolder.Create();
            }

            string savePath = DirPath.FullName + AVATAR_RELATIVE_FOLDER_PATH + avatarFolderName;
            avatarManager.CopyFileTo(avatarUrl, savePath);
            // Saving the same url again replaces its folder path instead of adding a second entry.
            if (m_avatarDictionaryUrlToFolder.ContainsKey(avatarUrl))
            {
                m_avatarDictionaryUrlToFolder[avatarUrl] = savePath;
            }
            else
            {
                m_avatarDictionaryUrlToFolder.Add(avatarUrl, savePath);
            }
        }


        private void InitializeAvatarFolderDictionary()
        {
            m_avatarDictionaryUrlToFolder.Clear();
            // Each subfolder of Avatars is mapped from the url stored in its extras data;
            // subfolders without a url are skipped.
            DirectoryInfo avatarsFolder = new DirectoryInfo(DirPath.FullName + AVATAR_RELATIVE_FOLDER_PATH);
            if (avatarsFolder.Exists == false)
            {
                return;
            }

            foreach (DirectoryInfo avatarDir in avatarsFolder.GetDirectories())
            {
                string url = AvatarManager.GetExtrasData(avatarDir);
                if (url.IsNullOrEmpty() == false)
                {
                    m_avatarDictionaryUrlToFolder.Add(url, avatarDir.FullName);
                }
            }
        }


        public void DeleteStoredAvatars()
        {
            DirectoryInfo avatarsFolder = new DirectoryInfo(DirPath.FullName + AVATAR_RELATIVE_FOLDER_PATH);
            if (avatarsFolder.Exists == false)
            {
                Debug.Log("[VRL] Step : Avatars' folder doesn't exist");
                return;
            }

            // Every subfolder is removed recursively, while the Avatars folder itself and files
            // directly inside it remain.
            foreach (DirectoryInfo dir in avatarsFolder.GetDirectories())
            {
                dir.Delete(true);
            }

            m_avatarDictionaryUrlToFolder.Clear();
        }

        /// <summary>
        /// Called only during a global save; it replaces the Images folder contents with the
        /// application images and the imported images.
        /// </summary>
        private void SaveImagesFolderIntoStep()
        {
            // Get the path of the destination folder
            string destFolder = DirPath.FullName + IMAGES_RELATIVE_FOLDER_PATH;
            DirectoryInfo destDir = new DirectoryInfo(destFolder);
            // Create the destination directory if it doesn't exist
            if (destDir.Exists == false)
            {
                destDir.Create();
            }
            // Delete the stored Images if it already exists
            else if (destDir.GetFiles().Length != 0)
            {
                // Existing files are removed first so that images from earlier saves do not
                // remain.
                DeleteStoredImages();
            }

            // Get the path of the images folder in the application
            List<FileInfo> imagesToCopy = AnnotationImages.GetAllApplicationImagesPath();
            imagesToCopy.AddRange(GlobalManager.Instance.FileLoaderManager.GetAllImportedImagesPaths());

            // Copy each image into destinationFolder
            foreach (FileInfo file in imagesToCopy)
            {
                // Files are matched by name only. When both sources hold the same name, the first
                // one copied is kept, and application images are copied first.
                string destFilePath = destFolder + file.Name;
                // Copy the file to the destination folder if not already exists
                if (File.Exists(destFilePath) == false)
                {
                    File.Copy(file.FullName, destFilePath);
                }
            }
        }

        /// <summary>
        /// Returns null when the folder is missing and the version is null, 2.x or unknown.
        /// Versions 1.0.0 and 1.1.0 fall back to the application images.
        /// </summary>
        private List<FileInfo> GetAllImagesPath()
        {
            List<FileInfo> imagesPath = new List<FileInfo>();
            // Get the path of the destination folder
            string imagesFolder = DirPath.FullName + IMAGES_RELATIVE_FOLDER_PATH;
            DirectoryInfo destDir = new DirectoryInfo(imagesFolder);
            // Handle the case where the images directory doesn't exist
            if (destDir.Exists == false)
            {
                if (m_vrLearningVersion == null)
                {
                    return null;
                }

                switch (m_vrLearningVersion.ToString())
                {
                    case "1.0.0":
                    case "1.1.0":
                        Debug.Log(
                            $"[VRL] Step : Images : No images folder at {imagesFolder} but as expected because the LearningStep is an older version. Version is {m_vrLearningVersion} but Images only appeared for version 2.0.0 and higher. Returning user's images folder.");
                        return AnnotationImages.GetAllApplicationImagesPath();
                    case "2.0.0":
                    case "2.0.1":
                    case "2.1.0":
                        Debug.LogError(
                            $"[VRL] Error : Step : Images : No images folder at {imagesFolder} but version is {m_vrLearningVersion} and thus the LearningStep should contain an Images folder.");
                        return null;
                    default:
                        Debug.LogError("[VRL] Error : Step : Images : Not implemented for version " +
                                       m_vrLearningVersion);
                        break;
                }

                return null;
            }

            foreach (var file in destDir.GetFiles())
            {
                // Only JPG and PNG files are kept; other files in the folder are ignored.
                if (file.IsJPG() || file.IsPNG())
                {
                    imagesPath.Add(file);
                }
            }

            return imagesPath;
        }

        private void DeleteStoredImages()
        {
            DirectoryInfo imagesFolder = new DirectoryInfo(DirPath.FullName + IMAGES_RELATIVE_FOLDER_PATH);
            if (imagesFolder.Exists == false)
            {
                Debug.LogError("[VRL] Step : Images' folder doesn't exist");
                return;
            }

            foreach (FileInfo file in imagesFolder.GetFiles())
            {
                File.Delete(file.FullName);
            }
        }

        /// <summary>
        /// Callers do not await this method; the two flags are what report its progress.
        /// </summary>
        private async Task<bool> LoadAnnotationsImages()
        {
            m_isLoadingImages = true;
            // A null or empty list skips the import and leaves m_hasLoadedImages false.
            FileInfo[] images = GetAllImagesPath()?.ToArray();
            if (images != null && images.Length > 0)
            {
                Images = await VSImageReader.ImportImageAsSprites(images);
                m_hasLoadedImages = true;
            }

            m_isLoadingImages = false;
            return true;
        }

        /// <summary>
        /// Returns null while images are not loaded and starts a load if none is running. The index
        /// follows the order of the files passed to ImportImageAsSprites; out-of-range indexes give
        /// null.
        /// </summary>
        public Sprite GetImage(int index)
        {
            if (m_hasLoadedImages == false)
            {
                if (m_isLoadingImages == false)
                {
                    LoadAnnotationsImages();
                }

                return null;
            }

            if (Images.IsNullOrEmpty())
            {
                return null;
            }

            if (index < 0 || index >= Images.Length)
            {
                return null;
            }

            return Images[index];
        }

        /// <summary>
        /// Same loading rule as the index overload; searches linearly and returns the first sprite
        /// whose name matches exactly.
        /// </summary>
        public Sprite GetImage(string name)
        {
            if (m_hasLoadedImages == false)
            {
                if (m_isLoadingImages == false)
                {
                    LoadAnnotationsImages();
                }

                return null;
            }

            if (Images.IsNullOrEmpty())
            {
                return null;
            }

            foreach (Sprite sprite in Images)
            {
                if (sprite.name.Equals(name))
                {
                    return sprite;
                }
            }

            return null;
        }

        public void Delete()
        {
            // Recursive delete removes the whole step folder, including actions, extras, voice
            // files, avatars and images.
            DirPath.Delete(true);
        }

        /// <summary>
        ///     The types SerializeExtras writes (and those they hold), the only ones an extras file is read with.
        /// </summary>
        private static readonly Type[] s_extrasTypes =
        {
            typeof(ViSuVersion), typeof(LearningInitializationMessage), typeof(List<int>), typeof(LearningTransformStructure),
            typeof(Serialization.StandardSerialization.SerializableVector3),
            typeof(Serialization.StandardSerialization.SerializableQuaternion), typeof(PossibleStates)
        };

        /// <summary>
        /// Holds the step's file paths; the constructor fills them from the step folder.
        /// </summary>
        [Serializable]
        public struct LearningData
        {
            public string VoicePath;
            public string ActionPath;
            public string ExtrasPath;
        }
    }
}
