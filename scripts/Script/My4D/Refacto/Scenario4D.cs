using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.UI;
using ViSuSerializing;

namespace Script.My4D.Refacto
{
    /// <summary>
    /// One 4D scenario file: a kinematic whose children are animated project objects, followed by
    /// its compiled data (one matrix per child every 10 ms). Reading parses the file; loading
    /// shows the animated objects, found among the project's models by name; UpdateState moves
    /// them to a given date.
    /// </summary>
    public class Scenario4D
    {
        private readonly FileInfo m_file;
        private My4DDynKinematic m_kinematic;
        private GameObject m_root;

        public string Name { get; }
        /// <summary>True once the file has been read without error.</summary>
        public bool IsValid { get; private set; }
        public bool IsLoaded { get; private set; }
        /// <summary>The display contexts of the objects the scenario moves, once loaded.</summary>
        public List<VSDisplayContext> drivenObjects { get; } = new List<VSDisplayContext>();

        public long StartTimeMillisec => m_kinematic?.StartTimeMillisec ?? 0;
        public long EndTimeMillisec => m_kinematic?.EndTimeMillisec ?? 0;

        public Scenario4D(FileInfo file)
        {
            m_file = file;
            Name = Path.GetFileNameWithoutExtension(file.Name);
        }

        public static implicit operator bool(Scenario4D scenario) => scenario != null;

        /// <summary>
        /// Reads the file away from the main thread, the toggle locked meanwhile, then loads the
        /// scenario and calls onRead; a file that can't be read turns the toggle off.
        /// </summary>
        public async void ReadScenario(Toggle toggle, Action onRead)
        {
            toggle.interactable = false;
            IsValid = await Task.Run(Read);
            toggle.interactable = true;
            if (!IsValid)
            {
                toggle.isOn = false;
                return;
            }
            LoadScenario();
            onRead?.Invoke();
        }

        private bool Read()
        {
            try
            {
                using BinaryReaderFromJava dis = new BinaryReaderFromJava(File.ReadAllBytes(m_file.FullName));
                My4DDynKinematic kinematic = new My4DDynKinematic();
                kinematic.ImportBinaryVR(dis, "");
                if (!kinematic.ReadCompiledData(dis)) return false;
                m_kinematic = kinematic;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[4D] Can't read scenario {m_file.FullName}: {e.Message}");
                return false;
            }
        }

        /// <summary>Shows each animated object, taken from the project models of the same name.</summary>
        public void LoadScenario()
        {
            if (!IsValid || IsLoaded) return;
            m_root = new GameObject($"4D {Name}");
            List<RvDEItem> projectItems = new List<RvDEItem>();
            foreach (VsImportItem importItem in GlobalManager.Instance.Manager3D.GetProjectImportItems())
            {
                if (importItem.ItemGroupLinked != null) projectItems.AddRange(importItem.ItemGroupLinked.getItemFlatList());
            }
            foreach (My4DDynObject animated in m_kinematic.Children)
            {
                RvDEItem item = projectItems.Find(candidate => animated.TryInitialize(candidate, m_root));
                if (item != null) drivenObjects.Add(animated.AnimatedObject);
                else Debug.LogWarning($"[4D] {Name}: no project object named like {animated.Name}");
            }
            IsLoaded = true;
        }

        public void UnloadScenario()
        {
            foreach (VSDisplayContext context in drivenObjects)
            {
                context.Cancel();
                context.Destroy();
            }
            drivenObjects.Clear();
            if (m_root) UnityEngine.Object.Destroy(m_root);
            m_root = null;
            IsLoaded = false;
        }

        /// <summary>Moves the loaded objects to where they are at that date (ms).</summary>
        public void UpdateState(long dateMilliSec)
        {
            if (IsLoaded) m_kinematic.UpdateState(dateMilliSec);
        }
    }
}
