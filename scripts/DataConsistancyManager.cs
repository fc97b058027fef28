using System;
using System.Collections.Generic;
using System.IO;
using Script.General.Managers;
using Script.General.Project;

/// <summary>
/// Lists the project's data (point clouds, CAD models, locator plans, rooms) as
/// DataConsistencyStruct entries: name, size and date of each file. The room's participants
/// publish and compare these lists (ConsistencyCheck) to see whether they work on the same data.
/// </summary>
[Serializable]
public class DataConsistancyManager : VSGenericManager
{
    private GlobalManager m_globalManager;

    public List<DataConsistencyStruct> m_dataConsistencyList = new List<DataConsistencyStruct>();

    public DataConsistancyManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    public override void Initialize()
    {
        m_dataConsistencyList.Clear();
        var paths = m_globalManager.ProjectReader?.Paths;
        if (paths != null)
        {
            Add(paths, ProjectReader.ProjectFileNames.PointCloud, ConsistencyDataType.DATA_SIOC);
            Add(paths, ProjectReader.ProjectFileNames.Autoload3D, ConsistencyDataType.DATA_CAD);
            Add(paths, ProjectReader.ProjectFileNames.FilePlanMapping, ConsistencyDataType.DATA_LOCATOR);
            Add(paths, ProjectReader.ProjectFileNames.Premises, ConsistencyDataType.DATA_ROOM);
        }
        Initialized = true;
    }

    /// <summary> One entry a file; a folder gives one entry for each file inside it. </summary>
    private void Add(Dictionary<ProjectReader.ProjectFileNames, List<ProjectReader.ProjectFileInfo>> paths,
        ProjectReader.ProjectFileNames key, ConsistencyDataType type)
    {
        if (!paths.TryGetValue(key, out var files))
            return;
        foreach (var file in files)
        {
            string path = file.GetPath();
            IEnumerable<string> entries = Directory.Exists(path)
                ? Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                : File.Exists(path) ? new[] { path } : Array.Empty<string>();
            foreach (string entry in entries)
            {
                var info = new FileInfo(entry);
                m_dataConsistencyList.Add(new DataConsistencyStruct(m_dataConsistencyList.Count, type,
                    ConsistencyDataState.STATE_UNDEFINED, info.Name, info.Length, info.LastWriteTimeUtc.Ticks));
            }
        }
    }

    public override void Destroy()
    {
        m_dataConsistencyList.Clear();
        Initialized = false;
    }
}
