namespace Script.General
{
    /// <summary>
    /// Static class containing versions of every other class or file, mostly serializable, in the project
    /// Can be used to ensure consistency during the reading of files in the project
    /// </summary>
    public static class FileVersionning
    {
        //
        // Launch file
        //
        public static readonly string[] LaunchFileVersions = new string[] { "1.0.0" };

        ///<see cref="LaunchFile.Serializable"/> <seealso cref="LaunchFileVersions"/>
        public static ViSuVersion LatestLaunchFile => ViSuVersion.ReadVersion(LaunchFileVersions[LaunchFileVersions.Length - 1]);

        //
        // Project settings
        //
        public static readonly string[] ProjectSettingsVersions = new string[] { "1.0.0" };

        ///<see cref="VsProjectSettings.Serializable"/> <seealso cref="ProjectSettingsVersions"/>
        public static ViSuVersion LatestProjectSettings => ViSuVersion.ReadVersion(ProjectSettingsVersions[ProjectSettingsVersions.Length - 1]);

        //
        // VrLearning
        //
        public const string VR_LEARNING_VERSION_V0_0_0 = "0.0.0";
        public const string VR_LEARNING_VERSION_V1_0_0 = "1.0.0";
        public const string VR_LEARNING_VERSION_V1_1_0 = "1.1.0";
        public const string VR_LEARNING_VERSION_V2_0_0 = "2.0.0";
        public const string VR_LEARNING_VERSION_V2_0_1 = "2.0.1";

        /// <summary>
        /// It allows to have a history of the last format used.
        /// 
        /// 2022/11/24: V1.1.0 -> Supports the recuperation of polygons information for both formats
        /// </summary>
        public const string VR_LEARNING_VERSION_V2_1_0 = "2.1.0";

        /// <summary>
        /// The list of all the possible file versions.
        /// </summary>
        public static readonly ViSuVersion[] VrLearningVersions = new ViSuVersion[] { new ViSuVersion(VR_LEARNING_VERSION_V1_0_0), new ViSuVersion(VR_LEARNING_VERSION_V1_1_0), new ViSuVersion(VR_LEARNING_VERSION_V2_0_0), new ViSuVersion(VR_LEARNING_VERSION_V2_0_1), new ViSuVersion(VR_LEARNING_VERSION_V2_1_0) };

        /// <summary>
        /// Gets the latest supported version of the .vrl format.
        /// </summary>
        public static ViSuVersion LatestVrLearning => VrLearningVersions[VrLearningVersions.Length - 1];

        /// <summary>
        /// Gets the latest supported version of the .vrl format in the from of a string.
        /// </summary>
        public static string LatestVrLearningAsString => VrLearningVersions[VrLearningVersions.Length - 1].ToString();

        /// <summary>
        /// Compares only major and minor; patch is ignored, so "2.0.1" and "2.0.0" count as equal.
        /// Example: "2.1.0" against "2.0.5" is true, "1.9" against "2.0" is false.
        /// </summary>
        public static bool IsVersionSuperiorOrEqualTo(this string firstVersion, string secondVersion)
        {
            // A string without a dot has one part, so reading index 1 below throws
            // IndexOutOfRangeException once majors match.
            string[] split1 = firstVersion.Split(".");
            string[] split2 = secondVersion.Split(".");

            // An unparsable part logs and returns false, whichever side it is on.
            if (!int.TryParse(split1[0], out int f1))
            {
                UnityEngine.Debug.LogError("[IMPORT_ITEM] Invalid version error for version : " + firstVersion);
                return false;
            }

            if (!int.TryParse(split2[0], out int s1))
            {
                UnityEngine.Debug.LogError("[IMPORT_ITEM] Invalid version error for version : " + secondVersion);
                return false;
            }

            if (f1 > s1)
            {
                return true;
            }
            else if (f1 < s1)
            {
                return false;
            }

            if (!int.TryParse(split1[1], out f1))
            {
                UnityEngine.Debug.LogError("[IMPORT_ITEM] Invalid version error for version : " + firstVersion);
                return false;
            }
            if (!int.TryParse(split2[1], out s1))
            {
                UnityEngine.Debug.LogError("[IMPORT_ITEM] Invalid version error for version : " + secondVersion);
                return false;
            }

            // Majors are equal here, so equal minors make the versions count as equal.
            if (f1 >= s1)
            {
                return true;
            }

            return false;
        }
    }
}
