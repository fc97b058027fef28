/*
 * Finds 4D scenario files in the project's animated-objects folder and owns the resulting
 * Scenario4D list and a ScenarioDriver. The constructor registers the manager with the
 * GlobalManager. IsReadyForInitialization checks that the project info resolves to an
 * animated-objects path, and Initialize scans that directory, wraps each qualifying file in a
 * Scenario4D and initializes the driver. Destroy unloads every scenario and empties the list.
 */
using System.Collections.Generic;
using System.IO;
using Script.General.Managers;
using static Script.General.Project.ProjectReader;
using Script.My4D.Refacto;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.My4D
{
    //It is recommended for a manager to own its subpart even if it is a C# class.
    public class Manager4D : VSGenericManager
    {
        
        /// <summary>
        /// All Scenario4D instances.
        /// </summary>
        public List<Scenario4D> Scenarios { get; } = new();
        /// <summary>
        /// Set by the constructor and overwritten with GlobalManager.Instance in Initialize.
        /// </summary>
        private GlobalManager m_globalManager;
        private GameObject m_featureManager;

        /// <summary>
        /// Driver for 4D scenario playing.
        /// </summary>
        public readonly ScenarioDriver ScenarioDriver = new();

        public Manager4D(GlobalManager manager)
        {
            m_globalManager = manager;
            m_globalManager.Register(this);
        }

        /// <summary>
        /// Returns true only when the AnimatedObjects project info and its resolved path list are
        /// both non-empty, taking the first resolved path. Otherwise it logs and returns false: at
        /// Warning level when no Root path resolves either, and at Error level when a Root path
        /// exists.
        /// </summary>
        public override bool IsReadyForInitialization()
        {
            string animatedFile = null;
            if (!m_globalManager.GetProjectInfos(ProjectFileNames.AnimatedObjects).IsNullOrEmpty() &&
                !m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.AnimatedObjects)).IsNullOrEmpty())
            {
                animatedFile = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.AnimatedObjects))[0];
            }
            if (animatedFile == null)
            {
                string root = null;
                if (!m_globalManager.GetProjectInfos(ProjectFileNames.Root).IsNullOrEmpty() && 
                    !m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.Root)).IsNullOrEmpty())
                {
                    root = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.Root))[0];

                }

                DebugUtil.Log(root == null ? LogType.Warning : LogType.Error, "[Manager Initialization] No animated file found: "+animatedFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initialize scenarios objects in scenario manager.
        /// </summary>
        public override void Initialize()
        {
            m_globalManager = GlobalManager.Instance;
            string animatedFile = null;
            if (!m_globalManager.GetProjectInfos(ProjectFileNames.AnimatedObjects).IsNullOrEmpty() &&
                !m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(ProjectFileNames.AnimatedObjects)).IsNullOrEmpty())
            {
                animatedFile = m_globalManager.GetProjectPathName(m_globalManager.GetProjectInfos(
                    ProjectFileNames.AnimatedObjects))[0];
            }

            // Directory.Exists returns false for a null path, so a missing AnimatedObjects entry
            // also ends here, leaving Initialized unset.
            if (!Directory.Exists(animatedFile))
            {
                Debug.LogWarning("Warning: No animated obj Path");
                return;
            }

            DirectoryInfo info = new DirectoryInfo(animatedFile);

            // Go through all files composing 4D scenarios.
            foreach (FileInfo curFileInfo in info.GetFiles())
            {
                // Only files for which Is4DScenario returns true become scenarios, and subfolders
                // are not searched.
                if (curFileInfo.Is4DScenario())
                {
                    Scenario4D scenario = new Scenario4D(curFileInfo);
                    Scenarios.Add(scenario);
                }
            }

            Debug.Log(string.Format("[4D] {0} scenario(s) found.", Scenarios.Count));
            
            List<Scenario4D> loadedScenarios = new List<Scenario4D>();
            
            ScenarioDriver.Initialize(loadedScenarios);

            Initialized = true;
        }

        public override void Destroy()
        {
            // Each scenario is unloaded before the list is cleared, so a later Initialize starts
            // from an empty list.
            Scenarios.ForEach(scen => scen.UnloadScenario());
            Scenarios.Clear();
        }
    }
}
