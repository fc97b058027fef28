using System.IO;
using System.Linq;
using System.Xml.Linq;
using Script.Util;
using UnityEngine;

namespace Script.General.Project
{
    /// <summary>
    /// A class to represent a .vyp or .myp file in a ViSu project
    /// </summary>
    public class VypFile
    {
        private const string VisuVypFileName = "ViSu.vyp";
        private const string MySurveyMypFileName = "MySurvey.myp";
        
        /// <summary>
        /// Whether the store config file has all the necessary elements. If not, the file is considered incorrect.
        /// Make sure the file is correct before accessing this file's attributes
        /// </summary>
        public bool IsOK { get; private set; }
        
        /// <summary>
        /// The number of stations in the project
        /// </summary>
        public int NumStations { get; private set; }
        
        /// <summary>
        /// The version of visu or ms in which this project was made
        /// </summary>
        public string Version { get; private set; }
        
        /// <summary>
        /// The full name of the project
        /// </summary>
        public string Name { get; private set; }
        
        /// <summary>
        /// The full owner of the project
        /// </summary>
        public string Owner { get; private set; }

        public bool IsMS { get; private set; }

        public string Id { get; private set; }

        public string Palier { get; private set; }

        /// <summary>
        /// Parses the vyp or myp file if it still exists in a given path.
        /// </summary>
        public static bool ParseFileInProject(string projectPath, out VypFile inData)
        {
            // inData is never null on return, even when false is returned; callers must check
            // IsOK.
            inData = new VypFile();
            FileInfo defaultSurvey = InFolder(projectPath, false);
            FileInfo multipleSurveys = InFolder(projectPath, true);

            string versionAttribute = "VYPversion";
            string tag = "NorbeLor";
            FileInfo parseFile = defaultSurvey;
            // When MySurvey.myp exists it wins over ViSu.vyp, and the root tag and version
            // attribute change to match it.
            if (multipleSurveys.Exists)
            {
                parseFile = multipleSurveys;
                tag = "MySurvey";
                versionAttribute = "MYPversion";
            }
            
            if (XML.Parse(parseFile, out XElement root))
            {
                if (root.Name.LocalName != tag)
                {
                    Debug.LogError($"the root at {parseFile} isn't a <{tag}> node !");
                    return false;
                }

                XElement[] projects = root.Elements("Project").ToArray();
                // Exactly one Project element is accepted; zero or several leave IsOK false.
                if (projects.Length > 1)
                {
                    Debug.LogError($"the xml at {parseFile} has multiple projects !");
                    return false;
                }

                if (projects.Length == 0)
                {
                    Debug.LogError($"the xml at {parseFile} doesn't have a project !");
                    return false;
                }

                XElement project = projects.First();
                inData.Version = root.Attribute(versionAttribute)?.Value;
                inData.NumStations = XML.Value(project, "stations", 0);
                inData.Name = XML.Value(project, "name", "");
                inData.Id = XML.Value(project, "id", "");
                inData.Owner = XML.Value(project, "owner", "");
                inData.IsOK = true;
                // True only when the .myp file was the one parsed.
                inData.IsMS = multipleSurveys == parseFile;
                // "NO_PALIER" is used when the element is missing, so <palier> always gets a
                // non-empty value.
                inData.Palier = XML.Value(project, "palier", "NO_PALIER");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Whether the given file path is a .vyp file. Used to know when the file explorer has been opened
        /// on a .vyp file by mistake or not, and to correct
        /// </summary>
        public static bool IsVyp(string vypFilePath)
        {
            FileInfo file = new FileInfo(vypFilePath);
            return file.Exists && file.Is(ExtensionUtil.VYP);
        }

        public static bool VypExists(string projectPath)
        {
            // True if either file exists, which is also when ParseFileInProject is called.
            return InFolder(projectPath, true).Exists || InFolder(projectPath, false).Exists;
        }
        
        public static bool VypExists(DirectoryInfo projectPath)
        {
            return VypExists(projectPath.FullName);
        }
        
        /// <summary>
        /// Returns the vyp or myp file in a given folder
        /// </summary>
        public static FileInfo InFolder(string projectPath, bool bMyp)
        {
            return new FileInfo(bMyp ? MypPath(projectPath) : VypPath(projectPath));
        }

        private static string VypPath(string projectPath)
        {
            return Path.Combine(projectPath, VisuVypFileName);
        }

        private static string MypPath(string projectPath)
        {
            return Path.Combine(projectPath, MySurveyMypFileName);
        }
    }
}
