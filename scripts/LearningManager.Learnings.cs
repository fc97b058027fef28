using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.General.Managers;
using Script.General.Project;
using Script.Learning.Data;
using Script.Licensing.Cryptlex;
using UnityEngine;
using VS.Util;

/// <summary>
/// The VR-Learnings: those of the project's learning folders (read only) and those of the user's
/// own folder (editable), new ones made in the user's folder, and whether the licence lets the
/// learnings use an object.
/// </summary>
public partial class LearningManager
{
    private const string NEW_LEARNING_NAME = "Learning";

    private readonly GlobalManager m_globalManager;

    public LearningManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    /// <summary> The user's own learnings folder. </summary>
    public DirectoryInfo PathToLearnings { get; private set; }

    /// <summary> The project's learnings folders. </summary>
    public List<ProjectReader.ProjectFileInfo> PathToProjectLearnings { get; private set; } = new List<ProjectReader.ProjectFileInfo>();

    /// <summary> Every learning of those folders. </summary>
    public List<LearningPack> AllLearnings { get; } = new List<LearningPack>();

    public override void Initialize()
    {
        PathToProjectLearnings = m_globalManager.GetProjectInfos(ProjectReader.ProjectFileNames.VrLearning)
                                 ?? new List<ProjectReader.ProjectFileInfo>();
        string userFolder = m_globalManager.SessionManager.GetVrlFolderPath();
        PathToLearnings = string.IsNullOrEmpty(userFolder) ? null : new DirectoryInfo(userFolder);

        AllLearnings.Clear();
        IEnumerable<string> folders = PathToProjectLearnings.Select(info => info.GetPath());
        if (PathToLearnings != null)
            folders = folders.Append(PathToLearnings.FullName);
        foreach (string folder in folders.Where(Directory.Exists).Distinct())
        {
            foreach (DirectoryInfo learning in new DirectoryInfo(folder).GetDirectories())
                AllLearnings.Add(new LearningPack(learning));
        }

        Initialized = true;
    }

    /// <summary> A new learning, in the user's folder, under the first free name. </summary>
    public LearningPack CreateNewLearning()
    {
        string folder = PathToLearnings?.FullName ?? m_globalManager.SessionManager.GetVrlFolderPath();
        string path = FileUtil.CheckIfAlreadyExistsAndIncrementIfNeedBe(Path.Combine(folder, NEW_LEARNING_NAME));
        var learning = new LearningPack(new DirectoryInfo(path));
        AllLearnings.Add(learning);
        return learning;
    }

    /// <summary> The learnings' objects (tools by name) are the licence's VR-Learning feature. </summary>
    public bool ObjectHasLicensePermits(string objectName)
    {
        LicenseGlobalManager licence = LicenseGlobalManager.Instance;
        bool permitted = licence && licence.FeaturesManager != null && licence.FeaturesManager.VrLearningFlag;
        if (!permitted)
            Debug.Log($"[LearningManager] {objectName} needs the VR-Learning licence feature.");
        return permitted;
    }
}
