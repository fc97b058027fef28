using System;
using System.Threading.Tasks;
using Script._3DModelDisplay.VsImportItem;
using System.Collections.Generic;
using System.Diagnostics;
using Script.Util;
using VS.Util;
using System.IO;
using Script.General.Project;
using Assets.Script.Util;
using Script.AnalyzingTools;
using Sirenix.Utilities;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Script.General.Managers;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;


/// <summary>
/// This class is used when the user wants to import a file from its computer to analyse it in the ViSu
/// </summary>
public class VSImporter
{
    private const string NAME_OF_IMPORT_FOLDER_VIA_OPEN_JDK = "MS_FC";

    private static ConcurrentDictionary<string, int> s_conversionConcurrentDictionary = new ConcurrentDictionary<string, int>();
    public static ConcurrentDictionary<string, int> ConversionConcurrentDictionary => s_conversionConcurrentDictionary;

    private const string RELATIVE_PATH_TO_CONVERTER_EXE = "PROGRAMDATA/JRE/bin/java.exe";
    private const string RELATIVE_PATH_TO_RULES = "PROGRAMDATA/main.rules";
    private const string NAME_OF_FILE_CONVERTER_JAR = "MySurvey_FileConverter.jar";

    public const string CONVERSION_ADDED_STRING = "_conversion.log";

    public static Action OnNewConversionEvent;
    public static Action OnEndConversionEvent;

    public static readonly Progress<(string, float)> NO_OP = new Progress<(string, float)>(f => { });
    /// <summary>
    /// This method will take care of importing the file(s) (single file or folder) located at the specified path (filePath). If the path corresponds to a folder, multiple import items will be created.
    /// </summary>
    /// <param name="filePath">The path of the file or directory to import. The import will automatically check if its a file or a folder.</param>
    /// <param name="keepOpen">Only works if the file of on the path is a single file : Sets if we should keep the imported data in RAM. If a dataset will be saved, all imported data should be set to keep open. If not, it's better to let the program close the data once imported to clear RAM. In any way, data will probably be reloaded upon selecting the added dataset again.</param>
    /// <param name="vsItemDataType">Sets the type of the file. If a project is being loaded, project. If the file is what the user selected (and may be converted), it is a user file.</param>
    /// <param name="canAddToModelDB">Should always be true, unless for Unit Tests.</param>
    /// <param name="progress">A progress report for this function. The first value of the tuple will be a message, and the second a percentage completion (0 to 1).</param>
    /// <param name="tags">A list of all the tags corresponding to the file currently being imported. To be used if vsItemDataType is set to project or demo.</param>
    /// <returns></returns>
    public static async Task<List<VsImportItem>> ImportItems(string filePath, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {

        if (progress == null)
        {
            progress = NO_OP;
        }
        Debug.Log("[LOADING] starting load of " + filePath);

        List<VsImportItem> vsImportItems = new List<VsImportItem>();

        bool isDirectory = Directory.Exists(filePath);
        bool isFile = File.Exists(filePath);

        if (isDirectory)
        {
            var multiImport = await MultiImportItems(filePath, true, keepOpen, vsItemDataType, true, canAddToModelDB, progress, tags, loaderAnalyzer);
            if (multiImport != null)
            {
                vsImportItems.AddRange(multiImport);
            }
        }
        else if (isFile)
        {
            loaderAnalyzer?.StartCounting(Analyzable.GlobalImportTime);
            var singleImport = await SingleImportItem(filePath, true, keepOpen, vsItemDataType, true, canAddToModelDB, progress, tags, loaderAnalyzer);
            if (singleImport != null)
            {
                vsImportItems.Add(singleImport);
            }
            loaderAnalyzer?.EndCounting(Analyzable.GlobalImportTime);

        }
        else
        {
            Debug.LogError("Invalid Path during the object loading :" + filePath);
        }

        return vsImportItems;
    }

    /// <summary>
    /// This method will take care of importing a single file located at the specified path (filePath).
    /// </summary>
    /// <param name="filePath">The path of the file to import. The file should exist.</param>
    /// <param name="addToConsistencyList">Should always be true. Only used for debug.</param>
    /// <param name="keepOpen">Sets if we should keep the imported data in RAM. If a dataset will be saved, all imported data should be set to keep open. If not, it's better to let the program close the data once imported to clear RAM. In any way, data will probably be reloaded upon selecting the added dataset again.</param>
    /// <param name="vsItemDataType">Sets the type of the file. If a project is being loaded, project. If the file is what the user selected (and may be converted), it is a user file.</param>
    /// <param name="allowConversion">Sets if we should try converting the file to .vsz, or if not. Only set to false for vsz files.</param>
    /// <param name="canAddToModelDB">Should always be true, unless for Unit Tests.</param>
    /// <param name="progress">A progress report for this function. The first value of the tuple will be a message, and the second a percentage completion (0 to 1).</param>
    /// <param name="tags">A list of all the tags corresponding to the file currently being imported. To be used if vsItemDataType is set to project or demo.</param>
    /// <returns></returns>
    public static async Task<VsImportItem> SingleImportItem(string filePath, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
        if (progress == null)
        {
            progress = NO_OP;
        }

        VsImportItem vsImportItem = null;

        FileInfo pathInfo = new FileInfo(filePath);
        if (!pathInfo.Exists)
        {
            return null;
        }
        SessionManager session = GlobalManager.Instance.SessionManager;
        // Starts from the case where a new file may be added to the store: conversion allowed,
        // database writes allowed and a user file. The checks below can only narrow it.
        bool needToCreateImportItem = (allowConversion & canAddToModelDB & vsItemDataType == VsImportItem.VSItemDataType.User);
        bool needToDuplicateFile = false;
        FileInfo fileInfoToLoad = pathInfo;
        if (allowConversion)
        {
            // When the file is already known, fileInfoToLoad is replaced by the stored copy, so
            // the extension test below applies to that copy and not to the selected file.
            bool fileIsNotYetKnown = !session.GetResPackFile().GetDefaultRes().CheckIfFileAlreadyKnown(pathInfo, vsItemDataType, out fileInfoToLoad);
            needToCreateImportItem &= fileIsNotYetKnown;


            DirectoryInfo internalFolder = new DirectoryInfo(session.GetInternalObjectsFolderPath());
            // A plain string comparison of full paths: any difference in case or form counts as
            // being outside the internal folder.
            bool fileIsNotInInternalObjectsFolder = !string.Equals(pathInfo.Directory.FullName, internalFolder.FullName);
            needToCreateImportItem &= fileIsNotInInternalObjectsFolder;

            // even if the model is already known but external, we should still instanciate a new VsImportItem
            needToDuplicateFile = fileIsNotInInternalObjectsFolder && (vsItemDataType == VsImportItem.VSItemDataType.User | fileIsNotYetKnown); 
        }


        // Files already in the native format, or any file when conversion is off, skip the
        // external converter.
        if (Path.GetExtension(fileInfoToLoad.FullName).ToLower().Equals(ExtensionUtil.VSZ) || !allowConversion)
        {
            if (needToCreateImportItem)
            {
                // The copy is loaded rather than the original, so later moves of the user's file
                // do not affect the workspace.
                fileInfoToLoad = DuplicateFileInDatabaseFolder(session, fileInfoToLoad);
            }
            loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime);
            // fileInfoToLoad gives the path that is loaded, and pathInfo is kept as the origin
            // path.
            vsImportItem = CreateSingleImportItem(keepOpen, tags, fileInfoToLoad, pathInfo, vsItemDataType, canAddToModelDB & needToDuplicateFile, loaderAnalyzer);
        }
        else
        {
            vsImportItem = await ConnectToConverterModuleAndLoadImportItemForConvertedModel(keepOpen, progress, fileInfoToLoad, vsItemDataType, canAddToModelDB & needToDuplicateFile, tags, loaderAnalyzer);
        }

        return vsImportItem;
    }

    /// <summary>
    /// This method will take care of importing multiples files located in a folder. The Folder path should be specified.
    /// </summary>
    /// <param name="path">This path is the path to the folder.</param>
    /// <param name="addToConsistencyList">Should always be true. Only used for debug.</param>
    /// <param name="keepOpen">Sets if we should keep the imported data in RAM. If a dataset will be saved, all imported data should be set to keep open. If not, it's better to let the program close the data once imported to clear RAM. In any way, data will probably be reloaded upon selecting the added dataset again.</param>
    /// <param name="vsItemDataType">Sets the type of the file. If a project is being loaded, project. If the file is what the user selected (and may be converted), it is a user file.</param>
    /// <param name="allowConversion">Sets if we should try converting the file to .vsz, or if not. Only set to false for vsz files.</param>
    /// <param name="addToModelDB">Should always be true, unless for Unit Tests.</param>
    /// <param name="progress">A progress report for this function. The first value of the tuple will be a message, and the second a percentage completion (0 to 1).</param>
    /// <param name="tags">A list of all the tags corresponding to the file currently being imported. To be used if vsItemDataType is set to project or demo.</param>
    /// <returns></returns>
    public static async Task<List<VsImportItem>> MultiImportItems(string path, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool addToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        return await MultiImportItems(new[] { path }, addToConsistencyList, keepOpen, vsItemDataType, allowConversion, addToModelDB, progress, new List<List<ProjectReader.ProjectFileTags>> { tags }, loaderAnalyzer);
    }

    /// <summary>
    /// This method will take care of importing multiples files located in a folder. The Folder path should be specified.
    /// </summary>
    /// <param name="paths">These paths are the paths to the folders or files.</param>
    /// <param name="addToConsistencyList">Should always be true. Only used for debug.</param>
    /// <param name="keepOpen">Sets if we should keep the imported data in RAM. If a dataset will be saved, all imported data should be set to keep open. If not, it's better to let the program close the data once imported to clear RAM. In any way, data will probably be reloaded upon selecting the added dataset again.</param>
    /// <param name="vsItemDataType">Sets the type of the file. If a project is being loaded, project. If the file is what the user selected (and may be converted), it is a user file.</param>
    /// <param name="allowConversion">Sets if we should try converting the file to .vsz, or if not. Only set to false for vsz files.</param>
    /// <param name="canAddToModelDB">Should always be true, unless for Unit Tests.</param>
    /// <param name="progress">A progress report for this function. The first value of the tuple will be a message, and the second a percentage completion (0 to 1).</param>
    /// <param name="tags">A list of all the tags corresponding to the file currently being imported. To be used if vsItemDataType is set to project or demo.</param>
    /// <returns></returns>
    public static async Task<List<VsImportItem>> MultiImportItems(string[] paths, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<List<ProjectReader.ProjectFileTags>> tags = null, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
        // Tags are matched to paths by index, so a non-empty list must have exactly one entry per
        // path. A null or empty list means no tags.
        if (!tags.IsNullOrEmpty() && tags.Count != paths.Length)
        {
            throw new ArgumentException("Number of tags inconsistent with the number of paths");
        }
        List<VsImportItem> vsImportItemList = new List<VsImportItem>();

        var supportedFiles = new List<(FileInfo path, List<ProjectReader.ProjectFileTags> tags)>();
        for (int i = 0; i < paths.Length; i++) // For each elements, we need to get the list of supported files inside
        {
            var path = paths[i];
            if (FileUtil.IsDirectory(path))
            {
                foreach (var file in new DirectoryInfo(path).FindFilesOfTypes(ExtensionUtil.Supported3DModelsFormats))
                {
                    // Every file found in a folder gets the tags of that folder's path.
                    supportedFiles.Add((file, tags?[i]));
                }
            }
            else //we are dealing with a file
            {
                var file = new FileInfo(path);
                // A file that matches several formats in the list would be added once for each
                // match.
                foreach (var supportedFormat in ExtensionUtil.Supported3DModelsFormats)
                {
                    if (file.Is(supportedFormat))
                    {
                        supportedFiles.Add((file, tags?[i]));
                    }
                }
            }
        }
        int filesNumber = supportedFiles.Count;
        // Each file's progress is weighted by its size in bytes. For example, files of 100 and 300
        // bytes at 50% and 0% give 50 / 400 = 0.125 overall. When all files are empty, totalLength
        // is 0 and the reported ratio is NaN. A missing file weighs 0 and is left to SingleImportItem's check.
        double[] lengths = supportedFiles.Select(file => file.path.Exists ? 1.0 * file.path.Length : 0).ToArray();
        double totalLength = lengths.Sum();
        double[] totalProgress = new double[filesNumber];
        loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime);
        for (int i = 0; i < filesNumber; i++)
        {
            loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
            var readProgress = NO_OP;
            // The loop variable is copied so that each progress callback writes to its own slot.
            int index = i;
            if (progress != null)
            {
                readProgress = new Progress<(string, float)>((pair) =>
                {
                    totalProgress[index] = pair.Item2 * lengths[index];
                    progress.Report((pair.Item1, (float)(totalProgress.Sum() / totalLength)));
                });
            }
            var (file, fileTags) = supportedFiles[i];
            loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime); //we stop the timer as a measure of convenience, the effect will not exactly be, most likely, the time taken for single import
            loaderAnalyzer?.StartCounting(Analyzable.GlobalImportTime);
            // A failing file is logged and skipped, so the remaining files are still imported.
            try
            {
                VsImportItem item = await SingleImportItem(file.FullName, addToConsistencyList, keepOpen, vsItemDataType, allowConversion, canAddToModelDB, readProgress, fileTags, loaderAnalyzer); //do not relaunch an analyzer
                if (item != null)
                {
                    vsImportItemList.Add(item);
                }
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, "[VSImporter] Single Import : Couldn't import file " + file.FullName + ". Error is : " + e.Message);
            }
            loaderAnalyzer?.EndCounting(Analyzable.GlobalImportTime); // we should restart the global timer, as it's, in any way, used in the single import
        }

        return vsImportItemList;
    }

    
    private static VsImportItem CreateSingleImportItem(bool keepOpen, List<ProjectReader.ProjectFileTags> tags,
        FileInfo fileToLoad, FileInfo sourceFile, VsImportItem.VSItemDataType vsItemDataType, bool addToModelDB, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {

        string originDataPath = sourceFile.FullName;
        // User items store only the file name, which is resolved against the internal store. Other
        // types keep the full path.
        string dataPathToLoad = vsItemDataType != VsImportItem.VSItemDataType.User ? fileToLoad.FullName : fileToLoad.Name;


        var importItem = CreateImportItemWithoutData(dataPathToLoad, originDataPath, vsItemDataType, addToModelDB, keepOpen);
        importItem.SetTags(tags);

        return importItem;
    }
    private static async Task<VsImportItem> ConnectToConverterModuleAndLoadImportItemForConvertedModel(bool keepOpen, IProgress<(string, float)> progress,
        FileInfo pathInfo, VsImportItem.VSItemDataType vsItemDataType, bool addToModelDB, List<ProjectReader.ProjectFileTags> tags = null, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        string arguments = CreateConverterPathsAndArguments(pathInfo, out string sourcePath, out string resultingPath, out string pathToExe, out string pathToWorkingDirectory);
        Debug.Log("[VSImporter] Arguments sent to CLI : " + arguments);
        // The timeout is 3,600,000 ms, which is one hour. When the process exceeds it,
        // StartProcess throws and no result check is made.
        await StartProcess(pathToExe, arguments, true, true, 3600000, System.Diagnostics.ProcessWindowStyle.Minimized, false, pathToWorkingDirectory); //since it uses many ressources, I set the limit at 1 hour

        // Success is judged only by whether the output file exists, not by the exit code.
        if (!CheckConversionResult(resultingPath, sourcePath, out var convertedFileInfo))
        {
            return null;
        }
        Debug.Log("[CONVERTER] Successfully converted " + sourcePath + " to " + resultingPath);

        var singleImportItem = CreateSingleImportItem(keepOpen, tags, convertedFileInfo, pathInfo, vsItemDataType, addToModelDB, loaderAnalyzer);

        if (CleanIfCancelled(convertedFileInfo))
        {
            return null;
        }

        return singleImportItem;
    }

    #region Converter Path creation
    /// <summary>
    /// Builds the java command line that converts the source file to the native format inside the
    /// internal objects folder.
    /// </summary>
    private static string CreateConverterPathsAndArguments(FileInfo pathInfo, out string sourcePath, out string resultingPath, out string pathToExe, out string pathToWorkingDirectory)
    {
        var session = GlobalManager.Instance.SessionManager;
        var streamingAssetFolder = new DirectoryInfo(Application.streamingAssetsPath);
        // This only logs; the paths below are built even when the folder is missing.
        if (!streamingAssetFolder.Exists)
        {
            Debug.LogError("[CONVERTER][CLI] Couldn't find the streaming asset folder at " + streamingAssetFolder.FullName);
        }
        var importFolder = Path.Combine(streamingAssetFolder.FullName, NAME_OF_IMPORT_FOLDER_VIA_OPEN_JDK);
        pathToExe = Path.Combine(importFolder, RELATIVE_PATH_TO_CONVERTER_EXE);
        var pathToJar = Path.Combine(importFolder, NAME_OF_FILE_CONVERTER_JAR);
        var pathToRules = Path.Combine(importFolder, RELATIVE_PATH_TO_RULES);


        pathToWorkingDirectory = session.GetInternalObjectsFolderPath();
        var directoryForLog = Path.Combine(pathToWorkingDirectory, "CLI_Logs");

        sourcePath = pathInfo.FullName;
        string extension = pathInfo.Extension;
        // Drops the leading dot. A file with no extension makes Remove throw.
        extension = extension.Remove(0, 1);
        StringBuilder resultingPathBuilder = new StringBuilder(Path.GetFileNameWithoutExtension(pathInfo.Name));
        // For example, "part.step" becomes "part_step" followed by the native extension. The
        // original format is kept in the name so that files with the same stem do not collide.
        resultingPathBuilder.Append("_").Append(extension).Append(ExtensionUtil.VSZ);
        resultingPath = Path.Combine(pathToWorkingDirectory, resultingPathBuilder.ToString());
        // Picks a free name, so an earlier conversion result is never overwritten.
        resultingPath = FileUtil.CheckIfAlreadyExistsAndIncrementIfNeedBe(resultingPath);

        StringBuilder args = new StringBuilder();
        // -Xmx sets the maximum heap size of the JVM to 60 GB.
        args.Append("-Xmx60G ") // ensures that we take as much as we can
        .Append("-jar ") //kinda intuitive
        .Append("\"").Append(pathToJar).Append("\"") // "path to jar"
        .Append(" -s \"").Append(sourcePath).Append("\"") // -s "path to source"
        .Append(" -vsz -d \"").Append(resultingPath).Append("\"") // -vsz -d "path to destination"
        .Append(" -visu") // -visu
        .Append(" -rules \"").Append(pathToRules).Append("\"") // -rules "path to rules""
        .Append(" -l \"").Append(directoryForLog).Append("\"") // -l "path to logging dir"
        .Append(" -quiet"); // -quiet

        return args.ToString();
    }
    #endregion


    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.ImportItems). This method will soon be removed.")]
    public static async Task<List<RvDEItemGroup>> import(string filePath, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        if(progress == null)
        {
            progress = NO_OP;
        }
        Debug.Log("[LOADING] starting load of " + filePath);

        List<RvDEItemGroup> groups = new List<RvDEItemGroup>();

        bool isDirectory = Directory.Exists(filePath);
        bool isFile = System.IO.File.Exists(filePath);

        if (isDirectory)
        {
            var multiImportResult = await multiImport(filePath, true, keepOpen, vsItemDataType, true, canAddToModelDB, progress, tags, cancellationToken, loaderAnalyzer);
            if (multiImportResult != null)
            {
                groups.AddRange(multiImportResult);
            }
        }
        else if (isFile)
        {
            loaderAnalyzer?.StartCounting(Analyzable.GlobalImportTime);
            var singleImportResult = await singleImport(filePath, true, keepOpen, vsItemDataType, true, canAddToModelDB, progress, tags, cancellationToken, loaderAnalyzer);
            if (singleImportResult != null)
            {
                groups.Add(singleImportResult);
            }
            loaderAnalyzer?.EndCounting(Analyzable.GlobalImportTime);

        }
        else
        {
            UnityEngine.Debug.LogError("Invalid Path during the object loading :" + filePath);
        }

        // Returns null rather than a partial list when cancelled, even when some files have
        // already been loaded.
        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        return groups;
    }

    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.SingleImportItem). This method will soon be removed.")]
    public static async Task<RvDEItemGroup> singleImport(string filePath, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
        if (progress == null)
        {
            progress = NO_OP;
        }

        RvDEItemGroup resultingGroup = null;

        FileInfo pathInfo = new FileInfo(filePath);
        if (!pathInfo.Exists)
        {
            return null;
        }
        SessionManager session = GlobalManager.Instance.SessionManager;
        bool needToCreateImportItem = (allowConversion & canAddToModelDB & vsItemDataType == VsImportItem.VSItemDataType.User);
        bool needToDuplicateFile = false;
        FileInfo fileInfoToLoad = pathInfo;
        if (allowConversion)
        {
            bool fileIsNotYetKnown = !session.GetResPackFile().GetDefaultRes().CheckIfFileAlreadyKnown(pathInfo, vsItemDataType, out fileInfoToLoad);
            needToCreateImportItem &= fileIsNotYetKnown;


            DirectoryInfo internalFolder = new DirectoryInfo(session.GetInternalObjectsFolderPath());
            bool fileIsNotInInternalObjectsFolder = !string.Equals(pathInfo.Directory.FullName, internalFolder.FullName);
            needToCreateImportItem &= fileIsNotInInternalObjectsFolder;

            // even if the model is already known but external, we should still instanciate a new VsImportItem
            needToDuplicateFile = fileIsNotInInternalObjectsFolder && (vsItemDataType == VsImportItem.VSItemDataType.User | fileIsNotYetKnown); 
        }


        if (Path.GetExtension(fileInfoToLoad.FullName).ToLower().Equals(ExtensionUtil.VSZ) || !allowConversion)
        {
            if (needToCreateImportItem)
            {
                fileInfoToLoad = DuplicateFileInDatabaseFolder(session, fileInfoToLoad);
            }
            loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime);
            resultingGroup = await SingleVszImport(keepOpen, progress, tags, fileInfoToLoad, cancellationToken, loaderAnalyzer);
        }
        else
        {

            resultingGroup = await ConnectToConverterModuleAndLoadConvertedModel(keepOpen, progress, fileInfoToLoad, tags, cancellationToken, loaderAnalyzer);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // The legacy path only creates database entries for non-user types, after the data has
        // been loaded. A null group creates no entry.
        if (canAddToModelDB & needToDuplicateFile && vsItemDataType != VsImportItem.VSItemDataType.User && resultingGroup != null) 
        {
            _ = CreateImportItem(resultingGroup.getFilePath(), pathInfo.FullName, resultingGroup, vsItemDataType);
        }

        return resultingGroup;
    }

    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.CreateSingleImportItem). This method will soon be removed.")]
    private static async Task<RvDEItemGroup> SingleVszImport(bool keepOpen, IProgress<(string, float)> progress, List<ProjectReader.ProjectFileTags> tags, FileInfo pathInfo, CancellationToken cancellationToken, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {

        VSImportMSZ singleImport = new VSImportMSZ(keepOpen, progress);
        // TimedTask wraps the load, and the message names the file it reports on.
        return await AsyncUtil.TimedTask(singleImport.load(pathInfo, loaderAnalyzer, tags, cancellationToken), $"loading file {pathInfo}");
    }
    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.ConnectToConverterModuleAndLoadImportItemForConvertedModel). This method will soon be removed.")]
    private static async Task<RvDEItemGroup> ConnectToConverterModuleAndLoadConvertedModel(bool keepOpen, IProgress<(string, float)> progress, FileInfo pathInfo, List<ProjectReader.ProjectFileTags> tags = null, CancellationToken cancellationToken = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {


        string arguments = CreateConverterPathsAndArguments(pathInfo, out string sourcePath, out string resultingPath, out string pathToExe, out string pathToWorkingDirectory);
        Debug.Log("[VSImporter] Arguments sent to CLI : " + arguments);
        await StartProcess(pathToExe, arguments, true, true, 3600000, System.Diagnostics.ProcessWindowStyle.Minimized, false, pathToWorkingDirectory); //since it uses many ressources, I set the limit at 1 hour

        if (!CheckConversionResult(resultingPath, sourcePath, out var convertedFileInfo))
        {
            return null;
        }
        Debug.Log("[CONVERTER] Successfully converted " + sourcePath + " to " + resultingPath);

        RvDEItemGroup modelToLoadGroup = await SingleVszImport(keepOpen, progress, tags, convertedFileInfo, cancellationToken, loaderAnalyzer);

        if (CleanIfCancelled(convertedFileInfo))
        {
            return null;
        }

        return modelToLoadGroup;
    }

    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.MultiImportItems). This method will soon be removed.")]
    public static async Task<List<RvDEItemGroup>> multiImport(string path, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool addToModelDB, IProgress<(string, float)> progress = null, List<ProjectReader.ProjectFileTags> tags = null, CancellationToken token = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        return await multiImport(new[] { path }, addToConsistencyList, keepOpen, vsItemDataType, allowConversion, addToModelDB, progress, new List<List<ProjectReader.ProjectFileTags>> { tags }, token, loaderAnalyzer);
    }


    [Obsolete("For import, please use, if possible, the equivalents methods using the VsImportItem (VsImporter.MultiImportItems). This method will soon be removed.")]
    public static async Task<List<RvDEItemGroup>> multiImport(string[] paths, bool addToConsistencyList, bool keepOpen, VsImportItem.VSItemDataType vsItemDataType, bool allowConversion, bool canAddToModelDB, IProgress<(string, float)> progress = null, List<List<ProjectReader.ProjectFileTags>> tags = null, CancellationToken token = default, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
        if(!tags.IsNullOrEmpty() && tags.Count != paths.Length)
        {
            throw new ArgumentException("Number of tags inconsistent with the number of paths");
        }
        List<RvDEItemGroup> resultingGroup = new List<RvDEItemGroup>();

        var supportedFiles = new List<(FileInfo path, List<ProjectReader.ProjectFileTags> tags)>();
        for (int i = 0; i < paths.Length; i++) // For each elements, we need to get the list of supported files inside
        {
            var path = paths[i];
            if (FileUtil.IsDirectory(path))
            {
                foreach (var file in new DirectoryInfo(path).FindFilesOfTypes(ExtensionUtil.Supported3DModelsFormats))
                {
                    supportedFiles.Add((file, tags?[i]));
                }
            }
            else //we are dealing with a file
            {
                var file = new FileInfo(path);
                foreach (var supportedFormat in ExtensionUtil.Supported3DModelsFormats)
                {
                    if (file.Is(supportedFormat))
                    {
                        supportedFiles.Add((file, tags?[i]));
                    }
                }
            }
        }
        int filesNumber = supportedFiles.Count;
        double[] lengths = supportedFiles.Select(file => 1.0 * file.path.Length).ToArray();
        double totalLength = lengths.Sum();
        double[] totalProgress = new double[filesNumber];
        loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime);
        for (int i = 0; i < filesNumber; i++)
        {
            loaderAnalyzer?.StartCounting(Analyzable.OtherThanParsingBinaryImportTime);
            var readProgress = NO_OP;
            int index = i;
            if (progress != null)
            {
                readProgress = new Progress<(string, float)>((pair) =>
                {
                    totalProgress[index] = pair.Item2 * lengths[index];
                    progress.Report((pair.Item1, (float)(totalProgress.Sum() / totalLength)));
                });
            }
            var (file, fileTags) = supportedFiles[i];
            loaderAnalyzer?.EndCounting(Analyzable.OtherThanParsingBinaryImportTime); //we stop the timer as a measure of convenience, the effect will not exactly be, most likely, the time taken for single import
            loaderAnalyzer?.StartCounting(Analyzable.GlobalImportTime);
            try
            {
                RvDEItemGroup group = await singleImport(file.FullName, addToConsistencyList, keepOpen, vsItemDataType, allowConversion, canAddToModelDB, readProgress, fileTags, token, loaderAnalyzer); //do not relaunch an analyzer
                if (group != null)
                {
                    resultingGroup.Add(group);
                }
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, "[VSImporter] Single Import : Couldn't import file " + file.FullName + ". Error is : " + e.Message);
            }
            loaderAnalyzer?.EndCounting(Analyzable.GlobalImportTime); // we should restart the global timer, as it's, in any way, used in the single import
        }

        return resultingGroup;
    }

    private static FileInfo DuplicateFileInDatabaseFolder(SessionManager sessionManager, FileInfo fileToDuplicate)
    {
        //the undertext is that we use the duplicate for usage, the original file may be anywhere.
        FileInfo destination = new FileInfo(Path.Combine(sessionManager.GetInternalObjectsFolderPath(), fileToDuplicate.Name));
        // When the name is taken, a numbered name is tried. If that one also exists, the error is
        // logged but the copy is still attempted and CopyTo will throw.
        if (destination.Exists)
        {
            destination = new FileInfo(FileUtil.CheckIfAlreadyExistsAndIncrementIfNeedBe(destination.FullName));
            if (destination.Exists)
            {
                Debug.LogError("[VsImporter] Can't duplicate file " + fileToDuplicate.FullName + ", because it already exists at " + destination.FullName);
            }

        }
        fileToDuplicate.CopyTo(destination.FullName);
        return destination;
    }

    private static bool CheckConversionResult(string resultingPath, string sourcePath, out FileInfo convertedFileInfo)
    {
        convertedFileInfo = new FileInfo(resultingPath);
        if (!convertedFileInfo.Exists)
        {
            DebugUtil.Log(LogType.Error, "[CONVERTER] Error while trying to convert " + sourcePath + " to " + resultingPath);
            return false;
        }
        Debug.Log("[CONVERTER] Successfully converted " + sourcePath + " to " + resultingPath);
        return true;
    }

    /// <summary>
    /// Always returns false, so callers always keep the result.
    /// </summary>
    private static bool CleanIfCancelled(FileInfo convertedFileInfo)
    {
        return false;
    }

    private static VsImportItem CreateImportItemWithoutData(string fileToLoad, string originPath, VsImportItem.VSItemDataType vsItemDataType, bool addToModelDB, bool keepOpen)
    {
        return new VsImportItem(fileToLoad, originPath, vsItemDataType, addToModelDB, keepOpen);
    }

    private static VsImportItem CreateImportItem(string fileToLoad, string originPath, RvDEItemGroup convertedGroup, VsImportItem.VSItemDataType vsItemDataType)
    {

        return new VsImportItem(fileToLoad, originPath, convertedGroup, vsItemDataType);
    }

    #region Process handling

    /// <summary>
    /// Execute the specified command and return the exit code.
    /// </summary>
    /// <param name="filename">The name of the file to execute.</param>
    /// <param name="arguments">The command line arguments.</param>
    /// <param name="showWindow">True to show the window</param>
    /// <param name="useShellExecute">Use the OS shell to start the command or not (use if credentials needed)</param>
    /// <param name="windowStyle">ProcessWindowStyle</param>
    /// <param name="errorDialog">Show Error Dialog when errors occur</param>
    /// <returns>Task containing the exit code.</returns>
    public static async Task<int> StartProcess(string filename,
                                          string arguments,
                                          bool showWindow = false,
                                          bool useShellExecute = false,
                                          int? timeout = default(int?),
                                          ProcessWindowStyle windowStyle = ProcessWindowStyle.Minimized,
                                          bool errorDialog = false,
                                          string workingDirectory = null)
    {
        using (var process = new Process())
        {
            process.StartInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                FileName = filename,
                CreateNoWindow = !showWindow,
                WindowStyle = windowStyle,
                ErrorDialog = errorDialog,
                UseShellExecute = useShellExecute,
                WorkingDirectory = workingDirectory ?? string.Empty
            };

            // The timeout is in milliseconds; with no timeout the source is never cancelled, so
            // the wait lasts until the process exits.
            CancellationTokenSource cancellationTokenSource = timeout.HasValue ?
                new CancellationTokenSource(timeout.Value) : new CancellationTokenSource();

            process.Start();

            var taskList = new List<Task>(1)
            {
                WaitForExitAsync(process, cancellationTokenSource.Token)
            };

            // Registered only after the process has started, and removed after the wait ends, so
            // the dictionary counts conversions that are running. Keyed by the argument string,
            // which always contains a fresh destination path; TryAdd would silently skip a key
            // that is already present.
            s_conversionConcurrentDictionary.TryAdd(arguments, 1);
            OnNewConversionEvent?.Invoke();
            // When the timeout fires, WaitForExitAsync ends in a cancelled task, so this await
            // throws. The process is then stopped, the entry is removed and OnEndConversionEvent
            // fires before the exception propagates.
            try
            {
                await Task.WhenAll(taskList);
            }
            catch (OperationCanceledException)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                throw;
            }
            finally
            {
                s_conversionConcurrentDictionary.TryRemove(arguments, out _);
                OnEndConversionEvent?.Invoke();
            }
            // Reached only after the Exited event, so the exit code is available here. The
            // conversion callers ignore it and judge success by whether the output file exists.
            return process.ExitCode;

        }
    }

    public static Task WaitForExitAsync(Process process,
    CancellationToken cancellationToken = default)
    {
        // Without EnableRaisingEvents the Exited event is never raised and the returned task would
        // never complete.
        process.EnableRaisingEvents = true;

        var taskCompletionSource = new TaskCompletionSource<object>();

        EventHandler handler = null;
        // The handler detaches itself, and TrySet is used because the exit and the cancellation
        // may both fire; only the first one wins.
        handler = (sender, args) =>
        {
            process.Exited -= handler;
            taskCompletionSource.TrySetResult(null);
        };
        process.Exited += handler;

        // A default token can never be cancelled, so registering on it would be pointless.
        if (cancellationToken != default(CancellationToken))
        {
            cancellationToken.Register(() =>
            {
                process.Exited -= handler;
                taskCompletionSource.TrySetCanceled();
            });
        }

        return taskCompletionSource.Task;
    }

    /// <summary>
    /// Copies each line of a redirected output stream to the writer until the stream ends or the
    /// token is cancelled.
    /// </summary>
    public static Task ReadAsync(
        Action<DataReceivedEventHandler> addHandler,
        Action<DataReceivedEventHandler> removeHandler,
        TextWriter textWriter,
        CancellationToken cancellationToken = default)
    {
        var taskCompletionSource = new TaskCompletionSource<object>();

        DataReceivedEventHandler handler = null;
        handler = (sender, e) =>
        {
            // A null Data marks the end of the redirected stream; only then does the task
            // complete.
            if (e.Data == null)
            {
                removeHandler(handler);
                taskCompletionSource.TrySetResult(null);
            }
            else
            {
                textWriter.WriteLine(e.Data);
            }
        };
        addHandler(handler);

        if (cancellationToken != default(CancellationToken))
        {
            cancellationToken.Register(() =>
            {
                removeHandler(handler);
                taskCompletionSource.TrySetCanceled();
            });
        }

        return taskCompletionSource.Task;
    }

    #endregion
}
