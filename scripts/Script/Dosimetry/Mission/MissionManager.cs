/*
 * Keeps the list of missions found under the missions folder, plus the one currently being
 * recorded. LoadMissions must run before CreateNewMission, since it creates the list. Each new
 * mission is added with folder Mission_N, where N is the list size plus one. StartMissionRecord
 * ties the new mission to the current dosimeter from ToolManager and starts it; StopMissionRecord
 * ends it and clears RecordedMission.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


namespace Script.Dosimetry.Mission
{
    [Serializable]
    public class MissionManager
    {
        private DosimetryModuleManager m_dmm;
        [SerializeReference] private List<Mission> m_allMissions;

        public MissionManager(DosimetryModuleManager instance)
        {
            m_dmm = instance;
        }

        public List<Mission> AllMissions
        {
            get => m_allMissions;
            private set => m_allMissions = value;
        }

        public Mission RecordedMission { get; private set; }

        public int StartMissionRecord()
        {
            RecordedMission = CreateNewMission();
            RecordedMission.DosimeterBehaviour = m_dmm.ToolManager.CurrentDosimeterBehaviour;
            RecordedMission.StartMission();
            return RecordedMission.ID;
        }

        public void StopMissionRecord()
        {
            RecordedMission.EndMission();
            RecordedMission = null;
        }


        public Mission CreateNewMission()
        {
            var newMission = new Mission(
                new DirectoryInfo(m_dmm.PathToMissions.FullName + String.Format("\\Mission_{0}", m_allMissions.Count + 1)),
                MissionInitialState.Created);
            m_allMissions.Add(newMission);

            return newMission;
        }

        public void LoadMissions(DirectoryInfo pathToMission)
        {
            m_allMissions = new List<Mission>();

            foreach (var missionDir in pathToMission.GetDirectories())
            {
                Mission mission = new Mission(missionDir, MissionInitialState.Loaded);
                m_allMissions.Add(mission);
            }

            SortMissions();
        }

        private void SortMissions()
        {
            List<Mission> allMissionsSorted = new List<Mission>();
            // Collects missions by ID from 1 to the list size, so IDs 3, 1, 2 come out as 1, 2, 3.
            for (int i = 1; i <= m_allMissions.Count; ++i)
            {
                allMissionsSorted.AddRange(m_allMissions.Where(mission => mission.ID == i));
            }

            // A mission whose ID lies outside 1 to N is never collected, so the counts differ and
            // the directory order is kept.
            if (m_allMissions.Count != allMissionsSorted.Count)
            {
                return;
            }

            m_allMissions = allMissionsSorted;
        }

        public Mission GetMission(string mName)
        {
            Mission mission = null;

            // The last mission with a matching name wins; the result is null if none matches.
            foreach (var m in m_allMissions.Where(mission => mission.Name == mName))
            {
                mission = m;
            }

            return mission;
        }

        public int GetMissionIndex(string mName)
        {
            var missionIndex = -1; 
            for (int i = 0; i < m_allMissions.Count; i++)
            {
                if (mName == m_allMissions[i].Name)
                {
                    // There is no break, so the last matching index is returned, or -1 when no
                    // name matches.
                    missionIndex = i;
                }
            }

            return missionIndex;
        }
    }
}
