/*
 * Treats a directory on disk as a learning pack whose immediate subdirectories are its steps and
 * whose AccessRights.conf file holds the access mode. Opening an existing directory reads that
 * mode, falling back to a rule based on the parent folder, and then wraps each subdirectory in a
 * LearningStep. A missing path is instead created as a new ReadAndWrite pack, and the conf file is
 * written. After construction, CreateStep and DestroyStep keep the Steps list and the step folders
 * in step with each other.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using System.IO;

using Script.Interfaces;
using Script.Network;
using Script.Util;
using Script.General.Managers;

using Sirenix.Utilities;

namespace Script.Learning.Data
{
    [System.Serializable]
    public class LearningPack : IItemVignettable
    {
        /// <summary>
        /// The pack's directory, set only by the constructor; it stays null if the directory could
        /// not be created.
        /// </summary>
        private DirectoryInfo packPath = null;

        [SerializeField]
        private string _name = "";
        public string Name { get => _name; set => _name = value; }

        public const string LEARNING_ACCESS_RIGHTS_FILE_NAME = "AccessRights.conf";
        public const string LEARNING_ACCESS_RIGHTS_COMMENTS = "*** Write 'ReadOnly' or 'ReadAndWrite' in the 'Access Rights' field to change the access mode of the VrLearning ***";
        private const string LEARNING_ACCESS_RIGHTS_KEY = "Access Rights";
        /// <summary>
        /// The marker that GetAccessRights searches for and SetAccessRights writes, giving lines
        /// such as "Access Rights : ReadOnly".
        /// </summary>
        public const string LEARNING_ACCESS_RIGHTS_VALUE_NAME = LEARNING_ACCESS_RIGHTS_KEY + " :";
        /// <summary>
        /// Prefix for step folder names; CreateStep appends a number to it, as in "Step0", "Step1".
        /// </summary>
        public static string STEP_DEFAULT_NAME = "Step";

        public LearningManager.LearningAccessMode OpeningMode { get; private set; }

        private List<LearningStep> m_steps = new();
        public List<LearningStep> Steps { get => m_steps; private set => m_steps = value; }

        /// <summary>
        /// The path may name a directory or a file; only an existing directory is opened, and
        /// anything else goes to Directory.CreateDirectory.
        /// </summary>
        public LearningPack(System.IO.FileSystemInfo path)
        {
            if ((path is DirectoryInfo pathToPack) && path.Exists)
            {
                packPath = pathToPack;

                // The mode is settled before the steps are loaded, so each LearningStep built with
                // this pack sees its final OpeningMode.
                GetAccessRights();

                LoadSteps();
            }
            else
            {
                try
                {
                    packPath = System.IO.Directory.CreateDirectory(path.FullName);

                    // A new pack is always writable, and SetAccessRights saves that choice so that
                    // reopening the pack reads ReadAndWrite back from the file.
                    OpeningMode = LearningManager.LearningAccessMode.ReadAndWrite;
                    SetAccessRights();
                }
                catch (IOException e)
                {
                    // If creation throws an IOException, the constructor returns early, leaving
                    // Name empty, packPath null and Steps empty.
                    Debug.LogError($"[Learnings] Could not create directory at {path.FullName}\n {e}");
                    return;
                }
            }

            Name = path.Name;
        }

        private void LoadSteps()
        {
            // Each subdirectory becomes one step, appended in the order GetDirectories returns
            // them; files in the pack folder are ignored.
            packPath.GetDirectories().ForEach(dir => Steps.Add(new LearningStep(dir, this)));
        }

        /// <summary>
        /// Reads the mode from the first line that holds the marker and a recognised value; if the
        /// file is missing, empty or has no such line, the location rule decides instead.
        /// </summary>
        private void GetAccessRights()
        {
            var path = Path.Combine(packPath.FullName, LEARNING_ACCESS_RIGHTS_FILE_NAME);
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);

                if (lines.IsNullOrEmpty())
                {
                    DebugUtil.Log(LogType.Error, $"[LearningPack] Getting Access Rights' file failed.");
                }
                else
                {
                    foreach (var l in lines)
                    {
                        if (l.Contains(LEARNING_ACCESS_RIGHTS_VALUE_NAME))
                        {
                            // For "Access Rights : ReadOnly", the split gives "Access Rights " and
                            // " ReadOnly", and the second part trims to "ReadOnly".
                            string[] accessRightsSplit = l.Split(':');

                            if (accessRightsSplit.IsNullOrEmpty() || accessRightsSplit.Length < 2)
                            {
                                DebugUtil.Log(LogType.Error, $"[LearningPack] Getting Access Rights' file failed.");
                            }
                            else if (accessRightsSplit[0].Contains(LEARNING_ACCESS_RIGHTS_KEY))
                            {
                                string valueStr = accessRightsSplit[1].Trim();
                                string readAndWriteStr = LearningManager.LearningAccessMode.ReadAndWrite.ToString();
                                string readOnlyStr = LearningManager.LearningAccessMode.ReadOnly.ToString();
                                // The comparison is exact and case-sensitive against the enum
                                // names, so "readonly" is not recognised, and the loop then moves
                                // on to the next line.
                                if (valueStr.Equals(readAndWriteStr))
                                {
                                    OpeningMode = LearningManager.LearningAccessMode.ReadAndWrite;
                                    break;
                                }
                                else if (valueStr.Equals(readOnlyStr))
                                {
                                    OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Reached with the mode still None when the file gave no usable value, so the pack's
            // location decides.
            if (OpeningMode == LearningManager.LearningAccessMode.None)
            {
                GetAccessRightsDependingOnTheSourceFoldersPath();
            }
        }

        /// <summary>
        /// Never overwrites an existing file; otherwise it writes the instruction line followed by
        /// the marker line carrying the current OpeningMode.
        /// </summary>
        private void SetAccessRights()
        {
            var path = Path.Combine(packPath.FullName, LEARNING_ACCESS_RIGHTS_FILE_NAME);
            if (File.Exists(path))
            {
                Debug.Log($"[LearningPack] While setting the access rights, we've found an existing file at {path}. Should we override it ?");
                return;
            }

            string commentsLine = LEARNING_ACCESS_RIGHTS_COMMENTS;
            string accessRightsLine = LEARNING_ACCESS_RIGHTS_VALUE_NAME + " " + OpeningMode.ToString();

            string[] lines = { commentsLine, accessRightsLine };

            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Chooses the mode from the folder that contains the pack. If a manager or the parent
        /// folder is missing, the mode is ReadOnly. If the parent is one of the project's learning
        /// folders, it is ReadOnly. If the parent is the user's local learning folder, it is
        /// ReadAndWrite. Anywhere else, it is ReadOnly.
        /// </summary>
        private void GetAccessRightsDependingOnTheSourceFoldersPath()
        {
            GlobalManager gm = GlobalManager.Instance;
            if (!gm)
            {
                DebugUtil.Log(LogType.Error, "[LearningPack] No GlobalManager! Can't get project's learning path! The learning is by default in ReadOnly mode.");
                OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
                return;
            }

            LearningManager learningManager = gm.LearningManager;
            if (!learningManager)
            {
                DebugUtil.Log(LogType.Error, "[LearningPack] No LearningManager! Can't get project's learning path! The learning is by default in ReadOnly mode.");
                OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
                return;
            }

            var localUserLearningPath = "";

            // The user's learning folder comes from LearningManager.PathToLearnings when it is
            // set, and otherwise from the SessionManager's VRL folder.
            if (learningManager.PathToLearnings == null)
            {
                if (GlobalManager.Instance && GlobalManager.Instance.SessionManager)
                {
                    localUserLearningPath = GlobalManager.Instance.SessionManager.GetVrlFolderPath();
                }
                else
                {
                    localUserLearningPath = "";
                }
            }
            else
            {
                localUserLearningPath = learningManager.PathToLearnings.FullName;
            }

            var parent = packPath.Parent;

            if (parent == null || !parent.Exists)
            {
                DebugUtil.Log(LogType.Error, $"[LearningPack] Parent's folder of '{packPath}' is null or doesn't exists! The learning is by default in ReadOnly mode.");
                OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
                return;
            }

            if (!learningManager.PathToProjectLearnings.IsNullOrEmpty())
            {
                foreach (var proL in learningManager.PathToProjectLearnings)
                {
                    // Paths are matched by plain string equality on full names, so a difference in
                    // trailing separator or letter case means no match.
                    if (parent.FullName == proL.GetPath())
                    {
                        Debug.Log($"[LearningPack] The current learning at '{packPath}' is in the project's learning folder and thus is by default in ReadOnly mode.");
                        OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
                        return;
                    }
                }
            }

            // The project folders are checked first, so a folder that is both a project folder and
            // the local one yields ReadOnly.
            if (parent.FullName == localUserLearningPath)
            {
                Debug.Log($"[LearningPack] The current learning at '{packPath}' is in the user's local learning folder and thus is by default in ReadAndWrite mode.");
                OpeningMode = LearningManager.LearningAccessMode.ReadAndWrite;
                return;
            }

            Debug.Log($"[LearningPack] The current learning at '{packPath}' is in an unknown location and thus is by default in ReadOnly mode.");
            OpeningMode = LearningManager.LearningAccessMode.ReadOnly;
        }

        /// <summary>
        /// Picks the first free name "Step" plus N, with N starting at the step count and
        /// increasing through recursion. Example: with 3 steps, "Step3" is tried first, and if that
        /// folder exists, "Step4" is tried next. It returns null if the pack folder no longer
        /// exists.
        /// </summary>
        public LearningStep CreateStep(int count = 0)
        {
            if (!packPath.Exists)
            {
                Debug.LogError($"[Learnings] Learning is corrupted.");
                return null;
            }

            int fileCount = Steps.Count + count;
            foreach (DirectoryInfo dir in packPath.GetDirectories())
            {
                if (dir.Name == STEP_DEFAULT_NAME + fileCount.ToString())
                {
                    return CreateStep(count + 1);
                }
            }

            // The new step's folder is created on disk before the step is appended to the end of
            // Steps.
            LearningStep newStep = new LearningStep(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(packPath.FullName, STEP_DEFAULT_NAME + fileCount.ToString())), this);

            Steps.Add(newStep);

            return newStep;
        }

        public void DestroyStep(LearningStep step)
        {
            // The step's own Delete runs first, so if it throws, the step stays in Steps.
            step.Delete();
            Steps.Remove(step);
        }
    }
}
