/*
 * Loads three JSON level-of-detail tables (low, medium and high) from StreamingAssets and exposes
 * the one matching the global LOD optimisation level as DisplayList. LodGroupUpdater.RefreshAll
 * refreshes each updater, which asks ParameterLodGroup for the table entry whose volume is closest
 * to its own. Awake loads the tables and subscribes a reload to the F6 key and to desktop and VR
 * switches; OnDestroy removes those handlers. Save writes DisplayList back to the chosen level's
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script;
using Script.DayCycle;
using Script.General.Managers;
using UnityEngine;

public class ModelLODConfig : MonoBehaviour
{
    /// <summary>
    /// The JSON shape of one configuration file: a major and minor version pair plus the list of
    /// volume entries.
    /// </summary>
    [Serializable]
    public struct MLConfig
    {
        public MLConfig(int versionMajor, int versionMinor, params Data[] data)
        {
            this.versionMajor = versionMajor;
            this.versionMinor = versionMinor;
            // ToList copies the params array, so later changes to the caller's array do not reach
            // Datas.
            Datas = data.ToList();
        }

        public int versionMajor;
        public int versionMinor;
        public List<Data> Datas;
    }

    [Serializable]
    public struct Data
    {
        public Data(string name, float volume, float threshold)
        {
            Name = name;
            Volume = volume;
            Threshold = threshold;
        }

        public string Name;
        public float Volume;
        public float Threshold;
    }

    private enum LodConfigLevel
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// These paths are resolved under Application.streamingAssetsPath once, when the type is
    /// initialised; the FileInfo fields below are built from them for each instance.
    /// </summary>
    private static readonly string s_lowConfPath =
        Path.Combine(Application.streamingAssetsPath, "ML/ML_Low.conf");

    private static readonly string s_mediumConfPath =
        Path.Combine(Application.streamingAssetsPath, "ML/ML_Medium.conf");

    private static readonly string s_highConfPath =
        Path.Combine(Application.streamingAssetsPath, "ML/ML_High.conf");

    private readonly FileInfo m_lowConfigFile = new FileInfo(s_lowConfPath);
    private readonly FileInfo m_mediumConfigFile = new FileInfo(s_mediumConfPath);
    private readonly FileInfo m_highConfigFile = new FileInfo(s_highConfPath);

    /// <summary>
    /// These fields are nullable so an unloaded level can be told apart. ReadConfig fills all three
    /// level fields, and the rest of the class reads .Value, which throws if a level was never
    /// loaded.
    /// </summary>
    private MLConfig? m_currentConfig;
    private MLConfig? m_lowConfig;
    private MLConfig? m_mediumConfig;
    private MLConfig? m_highConfig;

    /// <summary>
    /// Holds the entries of the active level; ParameterLodGroup picks from this list and Save
    /// writes it back.
    /// </summary>
    public List<Data> DisplayList = new List<Data>();
    public const float MAX_VOLUME_TO_ADDED_LOD = 0.000343f;
    public const int MAX_VERTICES_TO_ADDED_LOD = 48;

    private void Awake()
    {
        ReloadLodConfig();
        InputManager.OnKeyF6IsDown += ReloadLodConfig;
        VSPlayer.OnAfterSwitchingToDesktop += ReloadLodConfig;
        VSPlayer.OnAfterSwitchingToVr += ReloadLodConfig;
    }

    public void UpdateLodConfig(WorldLightingOptimizator.LodOptimizationInput optimizationConfig)
    {
        switch (optimizationConfig)
        {
            case WorldLightingOptimizator.LodOptimizationInput.Low:
                m_currentConfig = m_lowConfig;
                break;
            case WorldLightingOptimizator.LodOptimizationInput.Medium:
                m_currentConfig = m_mediumConfig;
                break;
            case WorldLightingOptimizator.LodOptimizationInput.High:
                m_currentConfig = m_highConfig;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(optimizationConfig), optimizationConfig, null);
        }

        // Only switches among tables already in memory; the files are not re-read, so changes on
        // disk need ReloadLodConfig.
        DisplayList = m_currentConfig.Value.Datas;
        RefreshAllWithNewParameters();
    }

    private void ReadConfig(LodConfigLevel level)
    {
        // All three files are read on every call, whatever the level. A missing or unreadable file
        // throws out of this method, since nothing here catches it.
        StreamReader lowReader = m_lowConfigFile.OpenText();
        string lastLowConfig = lowReader.ReadToEnd();
        m_lowConfig = JsonUtility.FromJson<MLConfig>(lastLowConfig);
        lowReader.Dispose();

        StreamReader mediumReader = m_mediumConfigFile.OpenText();
        string lastMediumConfig = mediumReader.ReadToEnd();
        m_mediumConfig = JsonUtility.FromJson<MLConfig>(lastMediumConfig);
        mediumReader.Dispose();

        StreamReader highReader = m_highConfigFile.OpenText();
        string lastHighConfig = highReader.ReadToEnd();
        m_highConfig = JsonUtility.FromJson<MLConfig>(lastHighConfig);
        highReader.Dispose();

        switch (level)
        {
            case LodConfigLevel.Low:
                m_currentConfig = m_lowConfig;
                break;
            case LodConfigLevel.Medium:
                m_currentConfig = m_mediumConfig;
                break;
            case LodConfigLevel.High:
                m_currentConfig = m_highConfig;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }

        DisplayList = m_currentConfig.Value.Datas;
    }

    private void Save(LodConfigLevel level)
    {
        switch (level)
        {
            case LodConfigLevel.Low:
                m_currentConfig = m_lowConfig;
                break;
            case LodConfigLevel.Medium:
                m_currentConfig = m_mediumConfig;
                break;
            case LodConfigLevel.High:
                m_currentConfig = m_highConfig;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }

        if (m_currentConfig == null)
            return;

        // MLConfig is a struct, so the edited copy is stored only in m_currentConfig; m_lowConfig
        // and the other level fields keep their own values.
        MLConfig config = m_currentConfig.Value;
        config.Datas = DisplayList;
        m_currentConfig = config;

        FileInfo fileInfo;
        switch (level)
        {
            case LodConfigLevel.Low:
                fileInfo = m_lowConfigFile;
                break;
            case LodConfigLevel.Medium:
                fileInfo = m_mediumConfigFile;
                break;
            case LodConfigLevel.High:
                fileInfo = m_highConfigFile;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }

        try
        {
            // CreateText creates or truncates the file, and the JSON is written pretty-printed.
            // Write failures are logged instead of thrown.
            using (StreamWriter sw = fileInfo.CreateText())
            {
                SaveFile(sw, m_currentConfig.Value);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    private void RefreshAllWithNewParameters()
    {
        LodGroupUpdater.RefreshAll(this);
    }

    public void ParameterLodGroup(LodGroupUpdater lodGroupUpdater)
    {
        // Sorts by absolute volume difference and takes the first entry, so ties go to the earlier
        // entry and an empty list makes First throw. For example, volumes 0.001, 0.01 and 0.1 with
        // an updater volume of 0.02 give differences of 0.019, 0.01 and 0.08, so 0.01 is picked.
        lodGroupUpdater.Category = DisplayList.OrderBy(x => Math.Abs(lodGroupUpdater.Volume - x.Volume)).First();
    }

    public void UpdateModel()
    {
        Debug.Log("Updated");
    }

    private void SaveFile(StreamWriter stream, MLConfig config)
    {
        string json = JsonUtility.ToJson(config, true);
        stream.Write(json);
    }

    void ReloadLodConfig()
    {
        // The level comes from the global lighting optimiser; any value other than Low, Medium or
        // High throws.
        switch (GlobalManager.Instance.LightingOptimizator.CurrentLodOptimization)
        {
            case WorldLightingOptimizator.LodOptimizationInput.Low:
                ReadConfig(LodConfigLevel.Low);
                DisplayList = m_lowConfig.Value.Datas;
                break;
            case WorldLightingOptimizator.LodOptimizationInput.Medium:
                ReadConfig(LodConfigLevel.Medium);
                DisplayList = m_mediumConfig.Value.Datas;
                break;
            case WorldLightingOptimizator.LodOptimizationInput.High:
                ReadConfig(LodConfigLevel.High);
                DisplayList = m_highConfig.Value.Datas;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        RefreshAllWithNewParameters();
    }

    private void OnDestroy()
    {
        // These events are reached through their types, so without this each handler added in
        // Awake would keep the destroyed component referenced and still called.
        InputManager.OnKeyF6IsDown -= ReloadLodConfig;
        VSPlayer.OnAfterSwitchingToDesktop -= ReloadLodConfig;
        VSPlayer.OnAfterSwitchingToVr -= ReloadLodConfig;
    }
}
