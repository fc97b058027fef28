/*
 * Builds, for one project folder, a map from each project data category to one or more paths, each
 * carrying a list of tags. The constructor records the root folder and parses the ViSu.vyp or
 * MySurvey.myp descriptor if one is present. It then reads DATA/project.conf, resolving each known
 * key's path against the DATA folder with either the old layout (category folder plus path) or the
 * new layout (path, or a default when empty). Categories that the file never mentions get a
 * default entry, and the plan mapping file is added last. Placeholders such as <PROJECT_PATH> are
 * substituted when a line is read and again whenever Paths is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Script.General.Managers;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.General.Project
{
    /// <summary>
    /// Allow user to get the ViSupath,the name of folders in the ViSuPath and read the project file in /DATA/project.conf
    /// </summary>
    public class ProjectReader
    {
        
        /// <summary>
        /// Tokens substituted by ReplaceProjectVariable; &lt;USER_PATH&gt; is only replaced when
        /// checkProjectDependentValues is true, so in the constructor and in Paths it is left as
        /// written.
        /// </summary>
        private static string s_projectPathVariable = "<PROJECT_PATH>";
        private static string s_palierVariable = "<palier>";
        private static string s_projectNameVariable = "<PROJECT_NAME>";
        private static string s_folderNameVariable = "<FOLDER_NAME>";
        private static string s_applicationPathVariable = "<APPLICATION_PATH>";
        private static string s_hostUserHomePathVariable = "<HOSTUSER_HOMEPATH>";
        private static string s_hostUserNameVariable = "<HOSTUSER_NAME>";
        private static string s_computerNameVariable = "<HOSTCOMPUTER_NAME>";
        private static string s_userPathVariable = "<USER_PATH>";

        /// <summary>
        /// Root always holds exactly the project folder. Other categories can hold several entries:
        /// project.conf can repeat a key, and two keys (for example POINTCLOUDPATH and
        /// POINTCLOUDFOLDER) feed the same category.
        /// </summary>
        private readonly Dictionary<ProjectFileNames, List<ProjectFileInfo>> m_projectFolders =
            new Dictionary<ProjectFileNames, List<ProjectFileInfo>>();

        /// <summary>
        /// Each read builds a new dictionary and new lists, passing every entry through placeholder
        /// substitution with the current PathToProject and Vyp.
        /// </summary>
        public Dictionary<ProjectFileNames, List<ProjectFileInfo>> Paths=>
            m_projectFolders.ToDictionary((entry) => entry.Key, entry=> ReplaceProjectVariable(entry.Value));

        /// <summary>
        /// Ties a project.conf key to its category, its folder name under the old layout
        /// (m_namePath) and its default relative path under the new layout.
        /// </summary>
        private struct ViSuDataStruct
        {
            private readonly string m_namePath;
            public readonly ProjectFileNames ProjectFileName;
            public readonly string DefaultRelativePath;

            public ViSuDataStruct(string namePath, ProjectFileNames projectFileName, string defaultRelativePath = "")
            {
                m_namePath = namePath;
                ProjectFileName = projectFileName;
                DefaultRelativePath = defaultRelativePath;
            }
            
            
            /// Resolves the path based on an old project version or the new one using the file system.
            public string Resolve(string basePath, string readPath, bool isNewVersion)
            {
                // Old layout example: basePath DATA, folder "Nuage de points", readPath "scan"
                // gives DATA/Nuage de points/scan; an empty readPath gives just DATA/Nuage de
                // points.
                if (!isNewVersion)
                {
                    return Path.Combine(basePath, m_namePath, readPath);
                }

                // An empty path in the new layout falls back to the default; categories built
                // without one (point clouds, clash layer, animated objects, dosimetry) then
                // resolve to the DATA folder itself.
                if (string.IsNullOrEmpty(readPath))
                {
                    return Path.Combine(basePath, DefaultRelativePath);
                }
                
                // Path.Combine returns readPath unchanged when it is rooted, so an absolute path
                // survives even without the absolute marker.
                return Path.Combine(basePath, readPath);
            }
        }

        /// <summary>
        /// VYP file extracted at the start
        /// </summary>
        public VypFile Vyp;
        
        public const string DATA_FOLDER = "DATA";
        public const string DEFAULT_SITE_STRUCTURE_FILE = "Site_Structure.xml";
        public const string LOCATORS_BIN_FILE = "locators.bin";
        private const string NAME_OF_POINT_CLOUDS_FR = "Nuage de points";
        private const string NAME_OF_3D_MODELS_AUTOLOAD_FR = "Maquettes 3D projet";
        private const string NAME_OF_3D_MODELS4_SESSION_FR = "Maquettes 3D";
        private const string NAME_OF_ANIMATED_OBJECTS_FR = "Animated Objects";
        public const string NAME_OF_VR_LEARNING_FR = "VR-Learnings";
        public const string NAME_OF_PREMISES_FR = "Locaux";
        private const string PLAN_MAPPING_EXTENSION = "fpm"; // format used by the .ppk to plan mapping

        //ViSu v4
        private const string NAME_OF_CLASH_LAYER_FR = "Layer de clash";
        public const string NAME_OF_DOSIMETRY_FR = "Dosimetry";
        private const string NAME_OF_SITE_STRUCTURE_FILE = "Site_Structure.xml";
        public const string NAME_OF_IMPORTED_IMAGE_FR = "ImportedImages";
        public const string NAME_OF_AVATARS_FR = "Avatars";

        //V5 beta - V5.1.0
        public const string OLD_NAME_OF_3DMODELS_FR = "3DModels";
        public const string NAME_OF_3DMODELS_FR = "InternalObjects";

        //ViSu 4 & V5
        private const string ABSOLUTE_LOCALISATION = "absolute";
        private const string RELATIVE_LOCALISATION = "relative";

        //V5.2.0
        private const string NAME_OF_LEVEL_DESIGN_FR = "Level Design";
        
        //V5.6.0
        public const string NAME_OF_INTERNALOBJECTS_FR = "InternalObjects";
        public const string NAME_OF_FORMATION = "Formations";
        public const string NAME_OF_FORMATION_MSZ = "formation.msz";
        public const string NAME_OF_EXPORTS_FR = "Exports";
        public const string NAME_OF_EXTERNALOBJECTS_FR = "ExternalObjects";
        public const string NAME_OF_IMPORTED_DOCUMENTS_FR = "ImportedDocuments";
        public const string NAME_OF_EXPORTED_MODELS_FR = "SharedModels";
        public const string NAME_OF_SCREENSHOTS_FR = "Screenshots";
        public const string NAME_OF_AUDIORECORDINGS_FR = "AudioRecordings";
        public const string NAME_OF_INTERNALDOCUMENTS_FR = "InternalDocuments";
        
        private struct PathTag
        {
            public string visu, ms;
        }
        /// <summary>
        /// Two spellings of the same key, one per product; both are registered and map to the same
        /// category.
        /// </summary>
        private static PathTag s_pointCloudsTag = new PathTag()
        {
            visu = "POINTCLOUDPATH",
            ms = "POINTCLOUDFOLDER"
        };
        
        private static PathTag s_CADTag = new PathTag()
        {
            visu = "CADPATH",
            ms = "AUTOLOAD_FILES"
        };
        private const string POINT_CLOUDS_CLASH_TAG = "POINTCLOUDCLASHPATH";

        private const string ANIMATED_OBJECTS_TAG = "ANIMATEDOBJPATH";
        private const string PREMISES_TAG = "ROOMPATH";
        private const string PROJECT_VR_LEARNING_TAG = "VRLEARNINGPATH";
        private const string DOSIMETRY_TAG = "DOSIMETRYPATH";
        private const string LEVELDESIGN_TAG = "LEVELDESIGNPATH";
        private const string PROJECT_CONF = "project.conf";
        /// <summary>
        /// A line with this key (any case) switches every later line to new-layout resolution;
        /// earlier lines keep the layout chosen from whether a descriptor exists.
        /// </summary>
        private static readonly string Fileversion = "FileVersion";
        private const string SITE_STRUCTURE_TAG = "SITE_STRUCTURE";

        public enum ProjectFileNames
        {
            Root,
            Premises,
            Autoload3D,
            AnimatedObjects,
            [Obsolete("Has been broken when the project.conf has been implemented. May need to reimplement later.")]
            ModelsForSession,
            PointCloud,
            PointCloudClashes,
            FilePlanMapping,
            VrLearning,
            SiteStructure, 
            Dosimetry,
            LevelDesign
        }

        public enum ProjectFileTags
        {
            Default,
            BehaviorHoveredOnly
        }

        /// <summary>
        /// Contains the relative paths of ViSu data folders
        /// </summary>
        private readonly Dictionary<string, ViSuDataStruct> m_nameToPathDict = new Dictionary<string, ViSuDataStruct>();


        /// <summary>
        /// The path to the root of the project read by this instance.
        /// </summary>
        public static DirectoryInfo PathToProject
        {
            get;
            private set;
        }

        /// <summary>
        /// Trims the name, then matches it case-sensitively; any name not listed, including
        /// "Default" in a different case, falls back to Default.
        /// </summary>
        public ProjectFileTags FindTag(string tagName)
        {
            tagName = tagName.Trim();
            switch (tagName)
            {
                case "default":
                    return ProjectFileTags.Default;
                case "BEHAVIOR_HOVERED_ONLY":
                    return ProjectFileTags.BehaviorHoveredOnly;
                default:
                    return ProjectFileTags.Default;
            }
        }

        /// <summary>
        /// Construct a ProjectReader from the .vyp or .myp path or the folder
        /// </summary>
        /// <param name="pathToProject">directory or vyp path</param>

        public ProjectReader(DirectoryInfo pathToProject)
        {
            // Static, so each new reader replaces the folder seen by the static
            // ReplaceProjectVariable and by Paths on every instance.
            PathToProject = pathToProject;
            // Finding a descriptor both triggers its parsing and makes project.conf start in the
            // new layout.
            bool vyp = VypFile.VypExists(PathToProject);
            if (vyp)
            {
                // The parse result is not checked: with no descriptor Vyp stays null, and when
                // parsing fails Vyp is still assigned, with IsOK false.
                VypFile.ParseFileInProject(pathToProject.FullName, out Vyp); 
            }

            m_projectFolders[ProjectFileNames.Root] = new List<ProjectFileInfo>();
            ProjectFileInfo projectPath = new ProjectFileInfo(pathToProject.FullName);
            m_projectFolders[ProjectFileNames.Root].Add(projectPath);
            // The key table must exist before project.conf is read, because both the line lookup
            // and the default pass use it.
            InitializationOfRelativePathDictionary();
            ProjectFileReading(pathToProject, vyp);
            FpmFileReading(pathToProject);
        }

        /// <summary>
        /// Init the dictionary matching the project.conf tags to their ViSu data folders
        /// </summary>
        private void InitializationOfRelativePathDictionary()
        {
            // Dictionary.Add throws on a repeated key, so this may run only once per instance. A
            // third argument sets the new-layout default; note LevelDesign's default "LEVELDESIGN"
            // differs from its old-layout folder "Level Design".
            m_nameToPathDict.Add(s_pointCloudsTag.visu, new ViSuDataStruct(NAME_OF_POINT_CLOUDS_FR,ProjectFileNames.PointCloud));
            m_nameToPathDict.Add(s_pointCloudsTag.ms, new ViSuDataStruct(NAME_OF_POINT_CLOUDS_FR,ProjectFileNames.PointCloud));
            m_nameToPathDict.Add(s_CADTag.visu, new ViSuDataStruct(NAME_OF_3D_MODELS_AUTOLOAD_FR, ProjectFileNames.Autoload3D, NAME_OF_3D_MODELS_AUTOLOAD_FR));
            m_nameToPathDict.Add(s_CADTag.ms, new ViSuDataStruct(NAME_OF_3D_MODELS_AUTOLOAD_FR, ProjectFileNames.Autoload3D, NAME_OF_3D_MODELS_AUTOLOAD_FR));
            m_nameToPathDict.Add(POINT_CLOUDS_CLASH_TAG, new ViSuDataStruct(NAME_OF_CLASH_LAYER_FR, ProjectFileNames.PointCloudClashes));
            m_nameToPathDict.Add(PREMISES_TAG, new ViSuDataStruct(NAME_OF_PREMISES_FR,ProjectFileNames.Premises, NAME_OF_PREMISES_FR));
            m_nameToPathDict.Add(ANIMATED_OBJECTS_TAG, new ViSuDataStruct(NAME_OF_ANIMATED_OBJECTS_FR, ProjectFileNames.AnimatedObjects));
            m_nameToPathDict.Add(PROJECT_VR_LEARNING_TAG, new ViSuDataStruct(NAME_OF_VR_LEARNING_FR, ProjectFileNames.VrLearning, NAME_OF_VR_LEARNING_FR));
            m_nameToPathDict.Add(SITE_STRUCTURE_TAG, new ViSuDataStruct(NAME_OF_SITE_STRUCTURE_FILE, ProjectFileNames.SiteStructure, NAME_OF_SITE_STRUCTURE_FILE));
            m_nameToPathDict.Add(DOSIMETRY_TAG, new ViSuDataStruct(NAME_OF_DOSIMETRY_FR, ProjectFileNames.Dosimetry));
            m_nameToPathDict.Add(LEVELDESIGN_TAG, new ViSuDataStruct(NAME_OF_LEVEL_DESIGN_FR, ProjectFileNames.LevelDesign, "LEVELDESIGN"));
        }

        /// <summary>
        /// Reading the file  in /DATA/Mapping_Locaux_Plans.fpm which match with premises and plans
        /// </summary>
        /// <param name="path">The current path to the project</param>
        private void FpmFileReading(DirectoryInfo path)
        {
            // The entry is added whether or not the file exists; FileInfo does not require it to
            // exist.
            FileInfo fpmFile = new FileInfo(Path.Combine(path.FullName, DATA_FOLDER, "Mapping_Locaux_Plans.fpm"));
            var fpmFilePaths = new List<ProjectFileInfo>();
            var fpmFilePath = new ProjectFileInfo(fpmFile.FullName);
            fpmFilePaths.Add(fpmFilePath);
            m_projectFolders.Add(ProjectFileNames.FilePlanMapping, fpmFilePaths);
        }


       
        /// <summary>
        /// Reading the file  /DATA/project.conf which match with the name of folder and the ViSu folders
        /// </summary>
        /// <param name="path">The current path to the project</param>
        private void ProjectFileReading(DirectoryInfo path, bool newVersion)
        {
            try
            {
                // Missing DATA/project.conf makes the StreamReader throw, which the outer catch
                // turns into an IOException and so fails the constructor.
                string filePath = Path.Combine(path.FullName, DATA_FOLDER, PROJECT_CONF);
                Debug.Log($"[Project reader] parsing file at {filePath}");
                using StreamReader fileReader = new StreamReader(filePath);
                bool newerVersion = newVersion;
                string dataPath = Path.Combine(path.FullName, DATA_FOLDER);
                while (fileReader.ReadLine() is { } line)
                {
                    // Blank lines and lines starting with '*' are comments and are skipped.
                    if (!RvUtil.IsEmpty(line) && !line.StartsWith('*'))
                    {
                        // Text after "##" is dropped, then the rest splits on "::". Example:
                        // "+CADPATH::models|relative::BEHAVIOR_HOVERED_ONLY ## note" gives
                        // ["+CADPATH", "models|relative", "BEHAVIOR_HOVERED_ONLY "].
                        string[] lineSplit = Regex.Split(Regex.Split(line,"##")[0], "::");
                        List<string> extraParams = new List<string>();
                        if (lineSplit.Length > 1)
                        {
                            // Parts from the third onward are tag names; the second part is the
                            // path.
                            for (int i = 2; i < lineSplit.Length; i++)
                            {
                                extraParams.Add(lineSplit[i]);
                            }
                        }
                        string checkedValue = lineSplit[0].Trim();
                        if (checkedValue.StartsWith('+'))
                        {
                            // A leading '+' is removed so "+CADPATH" matches the same key as
                            // "CADPATH".
                            checkedValue = checkedValue[1..];
                        }

                        if (checkedValue.Equals(Fileversion, StringComparison.OrdinalIgnoreCase))
                        {
                            newerVersion = true;
                        }
                        
                        // Keys not in the table, FileVersion among them, add no entry.
                        if (m_nameToPathDict.TryGetValue(checkedValue, out var value))
                        {
                            // A known key with no "::" part makes the lookup of the second part
                            // throw, which ends the whole read through the outer catch.
                            bool absolute = ExtractPathValueFromLine(lineSplit, out string readPath);
                            // Placeholders are substituted before resolution, so a token can
                            // expand to a rooted path that Path.Combine then keeps as is.
                            readPath = ReplaceProjectVariable(path, Vyp, readPath);
                            string resolvedPath;
                            if (absolute)
                            {
                                resolvedPath = readPath;
                            }
                            else
                            {
                                try
                                {
                                    // When Path.Combine rejects the combined path, that line is
                                    // logged and skipped and reading continues.
                                    resolvedPath = value.Resolve(dataPath, readPath, newerVersion);
                                }
                                catch (ArgumentException)
                                {
                                    Debug.LogError("[Project.conf] Could not resolve path + " + dataPath + " - " + readPath + "\ne");
                                    continue;
                                }
                            }

                            ProjectFileInfo projectFile = new ProjectFileInfo(resolvedPath);
                            // Repeated keys append to the category's list instead of replacing the
                            // earlier entry.
                            if (m_projectFolders.ContainsKey(value.ProjectFileName))
                            {
                                m_projectFolders[value.ProjectFileName].Add(projectFile);
                            }
                            else
                            {
                                var newProjectFileInfo = new List<ProjectFileInfo>();
                                newProjectFileInfo.Add(projectFile);
                                m_projectFolders.Add(value.ProjectFileName, newProjectFileInfo);
                            }

                            // Entries read from the file only get tags listed on their line;
                            // unlike the defaults below, they are not given Default automatically.
                            if (!extraParams.IsNullOrEmpty())
                            {
                                foreach (var parameter in extraParams)
                                {
                                    projectFile.AddTag(FindTag(parameter));
                                }
                            }
                        }

                        
                        
                    }
                }
                // Fills every category project.conf did not mention, using the final layout flag.
                // Example: with no DOSIMETRYPATH line, Dosimetry becomes DATA/Dosimetry in the old
                // layout and DATA in the new one. The second key of a shared category finds the
                // entry already added and adds nothing.
                foreach (var viSuDataStruct in m_nameToPathDict)
                {
                    ViSuDataStruct viSu = viSuDataStruct.Value;
                    if (!m_projectFolders.ContainsKey(viSu.ProjectFileName))
                    {
                        var newProjectFileInfo = new List<ProjectFileInfo>();
                        var projectFileInfo = new ProjectFileInfo(viSu.Resolve(dataPath, "", newerVersion));
                        projectFileInfo.AddTag(ProjectFileTags.Default);
                        newProjectFileInfo.Add(projectFileInfo);
                        m_projectFolders.Add(viSu.ProjectFileName, newProjectFileInfo);
                    }
                }
                
            }
            catch (Exception e)
            {
                // Every failure, including a malformed localisation, is rethrown as an IOException
                // whose message holds the original exception text.
                throw new IOException($"Error During the project.conf file reading: + {e}");
            }
        }

       
        /// <summary>
        /// Extract the line path of project.conf
        /// </summary>
        /// <param name="lineSplit">Line reader in String[]</param>
        /// <param name="readPath">Path after reading in the line</param>
        private static bool ExtractPathValueFromLine(IReadOnlyList<string> lineSplit, out string readPath)
        {
            // The second "::" part is split on '|'. "models" gives "models"; a lone "relative"
            // gives an empty path so Resolve uses the default; "relative|models" gives "models".
            string[] splits = Regex.Split(lineSplit[1], @"\|");
            bool returnValue = splits.Length == 2 && splits[1].Equals(ABSOLUTE_LOCALISATION, StringComparison.OrdinalIgnoreCase);
            if (splits.Length == 1) //Only path
            {
                readPath = splits[0].Trim();
                if (readPath.Equals(RELATIVE_LOCALISATION, StringComparison.OrdinalIgnoreCase))
                {
                    readPath = "";
                    return returnValue;
                }
            }
            else //"[path/relative];[path];..."
            {
                // With two or more parts the first must be absolute or relative (any case),
                // otherwise this throws; only the second part is used as the path and any further
                // parts are ignored.
                string localisation = splits[0].Trim();
                if (!localisation.Equals(ABSOLUTE_LOCALISATION, StringComparison.OrdinalIgnoreCase) && //With relative / absolute
                    !localisation.Equals(RELATIVE_LOCALISATION, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("unknown localisation type : " + localisation +
                                        ". we accept relative(default) and absolute");
                }

                readPath = splits[1].Trim();
            }

            return returnValue;
        }


        
        
        #region Var getter

        /// <summary>
        /// Replacements run in order on the same string. Example: "&lt;PROJECT_PATH&gt;/scans" with
        /// project folder C:/P gives "C:/P/scans". A null path stays null; with a null Vyp,
        /// string.Replace removes &lt;PROJECT_NAME&gt; and &lt;palier&gt; instead of filling them.
        /// </summary>
        private static string ReplaceProjectVariable(DirectoryInfo pathToProject, VypFile vyp, string readPath, bool checkProjectDependentValues = false)
        {
            readPath = readPath?.Replace(s_projectPathVariable, pathToProject?.FullName);
            readPath = readPath?.Replace(s_projectNameVariable, vyp?.Name);
            readPath = readPath?.Replace(s_folderNameVariable, pathToProject?.Name);
            readPath = readPath?.Replace(s_palierVariable, vyp?.Palier);
            readPath = readPath?.Replace(s_applicationPathVariable,Application.persistentDataPath);
            readPath = readPath?.Replace(s_hostUserHomePathVariable, System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            readPath = readPath?.Replace(s_hostUserNameVariable, System.Environment.UserName);
            readPath = readPath?.Replace(s_computerNameVariable, System.Environment.MachineName);
            if (checkProjectDependentValues)
            {
                // Needs GlobalManager's session manager, so it is opt-in and off by default.
                readPath = readPath?.Replace(s_userPathVariable, GlobalManager.Instance.SessionManager.GetCurrentDE().FullName);
            }
            
            return readPath;
        }

        /// <summary>
        /// Uses the static PathToProject and the Vyp of the reader held by GlobalManager, so it
        /// works without a reader instance.
        /// </summary>
        public static string ReplaceProjectVariable(string readPath, bool checkProjectDependentValues = false)
        {
            return ReplaceProjectVariable(PathToProject,GlobalManager.Instance.ProjectReader?.Vyp,readPath,checkProjectDependentValues);
        }
        

        /// <summary>
        /// Returns a new list; each element passes through substitution with this reader's Vyp and
        /// the static PathToProject.
        /// </summary>
        public List<ProjectFileInfo> ReplaceProjectVariable(List<ProjectFileInfo> projectFileInfos)
        {
            List<ProjectFileInfo> newProjectInfo = new List<ProjectFileInfo>();
            foreach (ProjectFileInfo projectInfo in projectFileInfos)
            {
                projectInfo.SetPath(ReplaceProjectVariable(PathToProject, Vyp, projectInfo.GetPath()));
                newProjectInfo.Add(projectInfo);
            }
            return newProjectInfo;
        }
        
        #endregion
        #region operator

        /// <summary>
        /// Two ProjectReader reader are the same if they have the same path
        /// </summary>
        public static bool operator ==(ProjectReader class1, ProjectReader class2)
        {
            // Two nulls are equal and null never equals an instance; otherwise the result comes
            // from Equals.
            if (class1 is null)
            {
                return class2 is null;
            }
            
            return class1.Equals(class2);
        }

        public static bool operator !=(ProjectReader class1, ProjectReader class2)
        {
            return !(class1 == class2);
        }

        /// <summary>
        /// Implicit boolean operator for easier checking that the class has been initialized.
        /// </summary>
        public static implicit operator bool(ProjectReader clazz)
        {
            // Goes through the overloaded !=, so a null reference converts to false.
            return clazz != null;
        }
        #endregion

        /// <summary>
        /// A value type that holds a reference to its tag list: copies share that list, so AddTag,
        /// RemoveTag or ClearTags on a copy changes the tags seen through the original too, while
        /// SetPath and SetTags only change the copy. A default instance has no list, and its tag
        /// methods throw.
        /// </summary>
        public struct ProjectFileInfo
        {
            private string m_path;
            private List<ProjectFileTags> m_tags;

            public ProjectFileInfo(string path)
            {
                m_path = path;
                m_tags = new List<ProjectFileTags>();
            }

            public string GetPath()
            {
                return m_path;
            }

            public void SetPath(string newPath)
            {
                m_path = newPath;
            }

            public List<ProjectFileTags> GetTags()
            {
                return m_tags;
            }

            public void AddTag(ProjectFileTags newTag)
            {
                // Keeps each tag at most once, so repeated tag names on a line add one tag.
                if (m_tags.Contains(newTag))
                    return;
                m_tags.Add(newTag);
            }

            /// <summary>
            /// Swaps the list reference, so copies made earlier keep the old list.
            /// </summary>
            public void SetTags(List<ProjectFileTags> newTagList)
            {
                m_tags = newTagList;
            }

            public void RemoveTag(ProjectFileTags tagToRemove)
            {
                if (m_tags.Contains(tagToRemove))
                    m_tags.Remove(tagToRemove);
            }

            public void ClearTags()
            {
                m_tags.Clear();
            }
            
        }
    }
        
}
