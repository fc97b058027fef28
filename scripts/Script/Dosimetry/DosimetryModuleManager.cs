/*
 * Runs the dosimetry module's setup. The constructor registers with the global manager and creates
 * the mission, tool and radiation managers. Initialize starts two independent coroutines on the
 * global manager, each polling every half second. One waits for the room manager, then collects
 * the floor behaviours and initializes radiation. The other waits for sessions, then creates the
 * Missions and Reports folders, loads missions and sets Initialized. IsReadyForInitialization is
 * gated by a license feature flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Script.Dosimetry.Devices;
using Script.Dosimetry.Mission;
using Script.Dosimetry.Radiations;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Licensing.Cryptlex;
using UnityEngine;
using VS.Util;
using Mission = Script.Dosimetry.Mission.Mission;

namespace Script.Dosimetry
{
    [System.Serializable]
    public class DosimetryModuleManager : VSGenericManager
    {
        public const string DEFAULT_RELATIVE_FOLDER = "Dosimétrie";

        private readonly GlobalManager m_globalManager;

        [SerializeField] private Material m_mat2DFill;
        [SerializeField] private ToolManager m_toolManager;
        [SerializeField] private MissionManager m_missionManager;
        [SerializeField] private RadiationManager m_radiationManager;

        private List<RealFloorBehaviour> m_realFloorBehaviours;

        public DirectoryInfo PathToReports { get; set; }
        public DirectoryInfo PathToMissions { get; set; }

        /// <summary>
        /// Registration happens before the sub-managers exist. The mission manager is handed this
        /// instance, so it can reach the module manager from its own constructor.
        /// </summary>
        public DosimetryModuleManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);

            m_missionManager = new MissionManager(this);
            m_toolManager = new ToolManager();
            m_radiationManager = new RadiationManager();
        }

        public ToolManager ToolManager
        {
            get => m_toolManager;
            private set => m_toolManager = value;
        }

        public MissionManager MissionManager
        {
            get => m_missionManager;
            private set => m_missionManager = value;
        }

        public RadiationManager RadiationManager => m_radiationManager;

        public List<RealFloorBehaviour> RealFloorBehaviours
        {
            get => m_realFloorBehaviours;
            set => m_realFloorBehaviours = value;
        }

        public Material Mat2DFill => m_mat2DFill;

        public override bool IsReadyForInitialization()
        {
            // Initialization is allowed only when the licensed feature set has the dosimetry flag.
            return LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag;
        }
        
        public override void Initialize()
        {
            // Initialized is set only by the session coroutine. It can become true before the room
            // coroutine has loaded the floors and initialized radiation.
            GlobalManager.Instance.StartCoroutine(WaitForRoomManagerToLoad(m_globalManager.RoomManager));
            GlobalManager.Instance.StartCoroutine(WaitForSessionsToLoad(GlobalManager.Instance.SessionManager));
        }

        /// <summary>
        /// Does the same two steps as the end of WaitForRoomManagerToLoad. If both run, the floor
        /// list is rebuilt and radiation is initialized twice.
        /// </summary>
        public void RoomManagerPostInitialize()
        {
            LoadRealFloorBehaviour();
            m_radiationManager.Initialize();
        }

        IEnumerator WaitForSessionsToLoad(SessionManager sessionManager)
        {
            while (!sessionManager.m_isDone)
                yield return new WaitForSeconds(0.5f);

            var folder = new DirectoryInfo(sessionManager.GetDosimetryFolderPath());
            // Directory.CreateDirectory returns the existing folder if it is already there, so
            // repeated loads reuse the same Missions and Reports folders.
            PathToMissions = Directory.CreateDirectory(Path.Combine(folder.FullName, "Missions"));
            PathToReports = Directory.CreateDirectory(Path.Combine(folder.FullName, "Reports"));
            MissionManager.LoadMissions(PathToMissions);

            // Set last, so Initialized is true only once both paths exist and missions are loaded.
            Initialized = true;
        }


        IEnumerator WaitForRoomManagerToLoad(RoomManager rm)
        {
            while (!rm.Initialized)
                yield return new WaitForSeconds(0.5f);

            LoadRealFloorBehaviour();
            m_radiationManager.Initialize();
        }

        void LoadRealFloorBehaviour()
        {
            // A new list replaces the old one on each call. Children of the room's first child
            // that lack a RealFloorBehaviour add a null entry, so indexes stay aligned with child
            // order.
            m_realFloorBehaviours = new List<RealFloorBehaviour>();
            foreach (Transform child in GlobalManager.Instance.RoomMainGo.transform.GetChild(0))
            {
                RealFloorBehaviour realFloorBehaviour = child.gameObject.GetComponent<RealFloorBehaviour>();
                m_realFloorBehaviours.Add(realFloorBehaviour);
            }
        }


        public override void Destroy()
        {
        }
    }
}
