using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.General.Managers;
using Script.General.Project;
using Script.Learning.Data;
using Script.Licensing.Cryptlex;

/// <summary>
/// The VR-learning packs. Each pack is a folder under one of the learning folders: the user's own
/// folder (the session's VR-Learnings folder, where new packs are made) and the project's learning
/// folders (VRLEARNINGPATH). A pack opens read-only or read-and-write by its rights file, else by
/// the folder it stands in (LearningPack).
/// </summary>
[Serializable]
public partial class LearningManager : VSGenericManager
{
    /// <summary> What the user may do with a learning. </summary>
    public enum LearningAccessMode
    {
        None,
        ReadOnly,
        ReadAndWrite
    }

    public const string NEW_LEARNING_DEFAULT_NAME = "Learning";

    private readonly GlobalManager m_globalManager;

    /// <summary> The user's learning folder; new packs are made in it. </summary>
    public DirectoryInfo PathToLearnings { get; private set; }

    /// <summary> The project's learning folders, whose packs open read-only. </summary>
    public List<ProjectReader.ProjectFileInfo> PathToProjectLearnings { get; private set; } = new();

    public List<LearningPack> AllLearnings { get; } = new();

    public LearningManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    /// <summary>
    /// Lists the packs of the user's folder, then those of the project's folders.
    /// </summary>
    public override void Initialize()
    {
        AllLearnings.Clear();
        if (m_globalManager.SessionManager)
            PathToLearnings = new DirectoryInfo(m_globalManager.SessionManager.GetVrlFolderPath());

        PathToProjectLearnings = new List<ProjectReader.ProjectFileInfo>();
        if (m_globalManager.ProjectReader != null
            && m_globalManager.ProjectReader.Paths.TryGetValue(ProjectReader.ProjectFileNames.VrLearning, out var projectLearnings))
            PathToProjectLearnings = projectLearnings;

        var folders = new List<string>();
        if (PathToLearnings != null) folders.Add(PathToLearnings.FullName);
        folders.AddRange(PathToProjectLearnings.Select(p => p.GetPath()));
        foreach (string folder in folders.Where(Directory.Exists).Distinct())
        {
            foreach (DirectoryInfo packFolder in new DirectoryInfo(folder).GetDirectories().OrderBy(d => d.Name))
                AllLearnings.Add(new LearningPack(packFolder));
        }

        Initialized = true;
    }

    public override void Destroy()
    {
        AllLearnings.Clear();
        Initialized = false;
    }

    /// <summary>
    /// Makes a new pack, read-and-write, in the user's folder under the first free name
    /// "Learning0", "Learning1"…, and adds it at the end of AllLearnings.
    /// </summary>
    public LearningPack CreateNewLearning()
    {
        int index = AllLearnings.Count;
        string path;
        do
        {
            path = Path.Combine(PathToLearnings.FullName, NEW_LEARNING_DEFAULT_NAME + index++);
        } while (Directory.Exists(path));

        var pack = new LearningPack(new DirectoryInfo(path));
        AllLearnings.Add(pack);
        return pack;
    }

    /// <summary>
    /// The learning tools (palette, tools, toolbar cells, named by their object) need the licence's
    /// VR-learning feature.
    /// </summary>
    public bool ObjectHasLicensePermits(string objectName)
    {
        LicenseGlobalManager licence = LicenseGlobalManager.Instance;
        return licence && licence.FeaturesManager != null && licence.FeaturesManager.VrLearningFlag;
    }
}
