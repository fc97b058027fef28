/*
 * File-extension constants that include the leading dot, groups of supported formats, and FileInfo
 * helpers. The helpers test extensions without regard to case, map image files to alternative
 * extensions and search directory trees. Keeping the dot matters because the values are compared
 * against FileInfo.Extension, which includes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Script.Util
{
    public static class ExtensionUtil
    {

        public static readonly string ScenarioFile = ".vssc";
        public static readonly string InteractionFile = ".vsig";

        public static readonly string JPEG = ".jpeg";
        public static readonly string PNG = ".png";
        public static readonly string JPG = ".jpg";
        public static readonly string OBJ = ".obj";
        public static readonly string PDF = ".pdf";
        public static readonly string AVI = ".avi";
        public static readonly string MP3 = ".mp3";
        public static readonly string MP4 = ".mp4";

        public static readonly string MYG = ".myg";
        public static readonly string MYJ = ".myj";

        

        public static readonly string SCN = ".scnvr"; // deprecated

        public static readonly string PDT = ".pdt";

        public static readonly string VYP = ".vyp";

        public static readonly string XML = ".xml";
        public static readonly string XMLX = ".xmlx";

        public static readonly string MSB = ".msb";
        public static readonly string MSZ = ".msz";

        public static readonly string VSZ = ".vsz";

        /// <summary>
        /// LOC and LIC hold the same string, so checks against either of them agree.
        /// </summary>
        public static readonly string LOC = ".lic";
        public static readonly string LOC_CRYPTO = ".myl";

        /// <summary>
        /// Written in upper case; Is and IsModel ignore case, so ".step" files match as well.
        /// </summary>
        public static readonly string STEP = ".STEP";

        public static readonly string IFC = ".ifc";

        public static readonly string FBX = ".fbx";

        public static readonly string RVM = ".rvm";

        public static readonly string SLDPRT = ".sldprt";
        public static readonly string SLDASM = ".sldasm";

        public static readonly string STP = ".stp";

        public static readonly string LIC = ".lic";

        public static readonly string SCENE = ".scene";


        /// <summary>
        /// Swaps the extension on the path only, e.g. "C:/img/a.JPG" becomes "C:/img/a.myj" and a
        /// .png becomes .myg. Any other file is returned as it is, and nothing on disk changes.
        /// </summary>
        public static FileInfo Crypted(this FileInfo imageFile)
        {
            string normalPath = imageFile.FullName;
            // Cuts off exactly the length of the extension, dot included, from the full path.
            string normalPathSansExt = normalPath.Substring(0, normalPath.Length - imageFile.Extension.Length);
            
            if (Is(imageFile, JPG) || Is(imageFile, JPEG))
            {
                return new FileInfo(normalPathSansExt + MYJ);
            }
            else if (Is(imageFile, PNG))
            {
                return new FileInfo(normalPathSansExt + MYG);
            }

            return imageFile;
        }

        /// <summary>
        /// Static initializers run in the order they are written, so these arrays must stay below
        /// the constants they reference or they would capture nulls.
        /// </summary>
        public static readonly string[] SupportedAssetBundlesFormats = new string[] { SCENE };
        public static readonly string[] Supported3DModelsFormats = new string[] { RVM, OBJ, MSZ, MSB, VSZ, STEP, IFC, FBX, STP, SLDPRT, SLDASM };
        public static readonly string[] ImportedDocumentsFormats = new string[] { PDF, JPG, PNG, AVI, MP3, MP4 };
        public static readonly string[] ImportedImageFormats = new string[] { JPG, PNG };
        public static readonly string[] ImportedVideoFormats = new string[] { AVI, MP3, MP4 };
        public static readonly string[] ImportedFileFormats = new string[] { PDF };
        public static readonly string LOG = ".log";
        

        /// <summary>
        /// Uses an ordinal, case-insensitive comparison, e.g. "a.PNG" matches PNG.
        /// </summary>
        public static bool Is(this FileInfo file, string targetExtension) => file.Extension.Equals(targetExtension, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true if the file is a direct object that could be imported on secondary softwares (obj, rvm, msz, ...)
        /// </summary>
        public static bool IsModel(this FileInfo file)
        {
            // Walks Supported3DModelsFormats and stops at the first case-insensitive match.
            foreach (var model in Supported3DModelsFormats)
                if (file.Extension.Equals(model, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static bool IsJPG(this FileInfo file) => Is(file, JPG) || Is(file, JPEG);

        public static bool IsPNG(this FileInfo file) => Is(file, PNG);

        public static bool IsMYJ(this FileInfo file) => Is(file, MYJ);

        public static bool IsMYG(this FileInfo file) => Is(file, MYG);

        /// <summary>
        /// Tests only the SCN extension.
        /// </summary>
        public static bool Is4DScenario(this FileInfo file) => Is(file, SCN);


        /// <summary>
        /// Returns first element of a collection if any, else a default value.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, TSource defVal)
        {
            // Any and First each enumerate the source, so a lazy sequence runs twice; an empty
            // source returns defVal.
            if (source.Any())
                return source.First();
            return defVal;
        }


        /// <summary>
        /// Returns the files with the given extensions found in the directory and its subdirectories
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> FindFilesOfTypes(this DirectoryInfo dir, params string[] extensions)
        {
            // Each extension is searched recursively with the pattern "*" + ext; results are
            // grouped in the order of the extensions, and a file matched by two extensions appears
            // twice.
            var list = new List<FileInfo>();

            foreach (var ext in extensions)
                list.AddRange(dir.GetFiles("*" + ext, SearchOption.AllDirectories));

            return list;
        }


        /// <summary>
        /// Delegates to Path.ChangeExtension, e.g. "a/b.txt" with ".pdf" gives "a/b.pdf".
        /// </summary>
        public static string ReplaceExtension(this string path, string newExtension) => Path.ChangeExtension(path, newExtension);

        /// <summary>
        /// Builds a new FileInfo for the changed path; the file on disk is not renamed.
        /// </summary>
        public static FileInfo ReplaceExtension(this FileInfo file, string newExtension) => new FileInfo(file.FullName.ReplaceExtension(newExtension));
    }
}
