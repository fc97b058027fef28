/*
 * Manages one recorded dosimetry mission stored as a directory holding a timeline file, a
 * simulated-step file and a description file. StartMission must run before SimulateStep or
 * EndMission: it creates the in-memory lists, creates an empty description file and hands the
 * timeline path to the attached dosimeter. Each simulated step is appended to the step list,
 * referenced in the timeline through the dosimeter, written out with the whole step file, and
 * followed by a full re-read. ReadMission rebuilds SimulatedSteps from disk and recomputes
 * AccumulatedDose, Duration and MaxDoseRateRecorded by replaying the timeline one second at a
 * time. Plot reuses that replay with IsPlotted set so the readers also emit graph points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Script.Dosimetry.Devices;
using Script.Dosimetry.UI;
using Script.Dosimetry.UI.GraphChartAdapter;
using Script.Util;
using UnityEngine;

namespace Script.Dosimetry.Mission
{
    [Serializable]
    public class Mission
    {
        #region Mission files name patterns

        private const string MISSION_TIMELINE_FILENAME = "mission_timeline.txt";
        private const string SIMULATED_STEP_DATA_FILENAME = "simulated_steps.txt";
        private const string DESCRIPTION_FILENAME = "description.txt";

        #endregion

        /// <summary>
        /// Plot points, filled by the timeline readers only while IsPlotted is true; GetDataSeries
        /// creates them fresh and clears them after copying.
        /// </summary>
        private List<Vector2> m_accumulatedDosePlotData;
        private List<Vector2> m_doseRatePlotData;
        private bool IsPlotted;

        #region Properties definitions

        public string Name { get; }
        public int ID { get; }
        public bool IsRecorded { get; private set; }
        public DosimeterBehaviour DosimeterBehaviour { get; set; }
        public string TimeLineFilePath { get; private set; }
        private DirectoryInfo DirectoryPath { get; }
        private string SimulatedStepsFilePath { get; set; }
        public string DescriptionFilePath { get; set; }
        public List<SimulatedStep> SimulatedSteps { get; private set; }
        public List<ExposureNotificationBehaviour> ExposureNotifications { get; private set; }
        public bool CanBeRead { get; private set; } = true;
        public float MaxDoseRateRecorded { get; private set; }
        public float Duration { get; private set; }
        public float AccumulatedDose { get; private set; }
        public string Description { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The directory name must contain an integer after its first underscore, e.g. "Mission_3"
        /// gives ID 3; otherwise int.Parse or the index throws. An existing directory gets its file
        /// paths at once and is read only for MissionInitialState.Loaded; a missing one is created,
        /// and its file paths are set later by StartMission.
        /// </summary>
        public Mission(FileSystemInfo path, MissionInitialState missionInitialState)
        {
            Name = path.Name;
            ID = int.Parse(Name.Split('_')[1]);

            if (path is DirectoryInfo && path.Exists)
            {
                DirectoryPath = (DirectoryInfo) path;

                GetMissionFilePaths();

                if (missionInitialState == MissionInitialState.Loaded)
                {
                    ReadMission();
                }

                return;
            }

            try
            {
                DirectoryPath = Directory.CreateDirectory(path.FullName);
            }
            catch (IOException e)
            {
                Debug.LogError($"[DosimetryManager] Could not create directory at {path.FullName}\n {e}");
                // With CanBeRead false, ReadMission returns at once for the rest of this object's
                // life.
                CanBeRead = false;
            }
        }

        private void GenerateDescriptionFile()
        {
            // FileMode.Create truncates an existing description, so starting a mission always
            // leaves an empty description file.
            FileStream descriptionStream = new FileStream(DescriptionFilePath, FileMode.Create);
            descriptionStream.Close();
        }

        /// <summary>
        /// Builds a summary-only mission with no directory or file paths, carrying totals computed
        /// elsewhere.
        /// </summary>
        public Mission(string name, int id, float accumulatedDose, float duration, float maxDoseRateRecorded,
            bool canBeRead)
        {
            Name = name;
            ID = id;
            AccumulatedDose = accumulatedDose;
            Duration = duration;
            MaxDoseRateRecorded = maxDoseRateRecorded;
            CanBeRead = canBeRead;
        }

        #endregion

        public void SimulateStep(SimulatedStep simulatedStep)
        {
            // Steps outside an active dosimeter mission are dropped without being recorded.
            if (!DosimeterBehaviour.IsInMission) return;
            SimulatedSteps.Add(simulatedStep);
            // The ID is the first list index of this instance, so a fresh step gets the last
            // index; adding an instance twice gives both entries the earlier index.
            simulatedStep.ID = SimulatedSteps.IndexOf(simulatedStep);

            WriteSimulatedStepReferenceInMissionTimeline(simulatedStep);
            WriteSimulatedStepData();

            // Totals come from a complete re-read of both files, so the cost of each step grows
            // with the mission's length.
            RefreshMissionDoseValues();
        }


        /// <summary>
        /// Reads the mission in order to calculate the total duration and accumulated dose.
        /// </summary>
        private void RefreshMissionDoseValues()
        {
            ReadMission();
        }


        #region File read and write

        /// <summary>
        /// Write the mission simulatedSteps to a file in the directory
        /// </summary>
        public void WriteSimulatedStepData()
        {
            // Create truncates the file and every step is rewritten, so the file always mirrors
            // the whole list.
            FileStream file = new FileStream(SimulatedStepsFilePath, FileMode.Create);

            foreach (SimulatedStep simulatedStep in SimulatedSteps)
            {
                // Fields are single-space separated so ReadSimulatedStepFile can pick values at
                // split indexes 2, 4, 6, 8 and 10; numbers are written and parsed in the current
                // culture.
                string row = $"DataSimulatedStep " +
                             $"ID {simulatedStep.ID} " +
                             $"CumulatedDose {simulatedStep.CumulatedDose} " +
                             $"ExposureDuration {simulatedStep.ExposureDuration} " +
                             $"ExposureCoefficient {simulatedStep.ExposureCoefficient} " +
                             $"DoseRate {simulatedStep.DoseRate} \n";

                StreamUtil.AddText(file, row);
            }
            file.Close();
        }

        /// <summary>
        /// Writes the simulated step references in the timeline file
        /// </summary>
        /// <param name="simulatedStep">the simulatedStep</param>
        private void WriteSimulatedStepReferenceInMissionTimeline(SimulatedStep simulatedStep)
        {
            // The leading "S" marks this row as a step reference for ReadMissionTimeLineFile, and
            // the ID sits at split index 1.
            string rowReference = $"SimulatedStepID {simulatedStep.ID}\n";
            DosimeterBehaviour.FillBuffer();
            DosimeterBehaviour.AddSimulatedStepReference(rowReference);
        }

        public void EndMission()
        {
            // IsRecorded is still true during the following ReadMission, so it flushes through the
            // dosimeter, skips the description and pushes final totals to the dosimeter before
            // recording is switched off.
            DosimeterBehaviour.EndMission();

            WriteSimulatedStepData();
            ReadMission();

            IsRecorded = false;
        }

        public void StartMission()
        {
            // Fresh lists here are what SimulateStep appends to; DosimeterBehaviour must be
            // assigned before this call.
            SimulatedSteps = new List<SimulatedStep>();
            ExposureNotifications = new List<ExposureNotificationBehaviour>();
            GetMissionFilePaths();
            GenerateDescriptionFile();

            DosimeterBehaviour.StartMission(TimeLineFilePath);
            IsRecorded = true;
        }

        private void GetMissionFilePaths()
        {
            TimeLineFilePath = Path.Combine(DirectoryPath.FullName, MISSION_TIMELINE_FILENAME);
            SimulatedStepsFilePath = Path.Combine(DirectoryPath.FullName, SIMULATED_STEP_DATA_FILENAME);
            DescriptionFilePath = Path.Combine(DirectoryPath.FullName, DESCRIPTION_FILENAME);
        }

        public void ReadMission()
        {
            if (!CanBeRead) return;

            DateTime startTime = DateTime.Now;

            if (IsRecorded)
            {
                // Runs before either file is read, while a mission is being recorded.
                DosimeterBehaviour.WritingDosimeterData();
            }
            else
            {
                Description = ReadDescriptionFile();
            }

            // The list is replaced by objects parsed from disk, so step instances passed earlier
            // to SimulateStep are no longer the ones held.
            SimulatedSteps = ReadSimulatedStepFile();
            ReadMissionTimeLineFile();

            if (IsRecorded)
                DosimeterBehaviour.UpdateWithMissionValues(AccumulatedDose, Duration);

            TimeSpan deltaTime = DateTime.Now - startTime;

            #region debug

            Debug.Log($"[Dosimetry] {Name} read in : {deltaTime.TotalMilliseconds} milliseconds");

            #endregion
        }

        private string ReadDescriptionFile()
        {
            string description = "";
            // Returns an empty description when the file cannot be opened.
            StreamReader descriptionFileStream = InstantiateStreamReader(DescriptionFilePath);
            if (descriptionFileStream == null) return description;

            description = descriptionFileStream.ReadToEnd();
            descriptionFileStream.Close();
            return description;
        }

        public void CreateCsvReport()
        {
            // The report receives the totals from the most recent ReadMission.
            Report report = new Report(Duration, AccumulatedDose, MaxDoseRateRecorded, this.TimeLineFilePath,
                this.SimulatedSteps);
            report.CreateCsvReport();
        }

        /// <summary>
        /// Read the simulated step file and return the list of simulated steps.
        /// </summary>
        /// <returns>Returns a list of simulated steps.</returns>
        private List<SimulatedStep> ReadSimulatedStepFile()
        {
            StreamReader simulatedStepFileStream = InstantiateStreamReader(SimulatedStepsFilePath);
            var simulatedStepList = new List<SimulatedStep>();
            if (simulatedStepFileStream == null)
                return simulatedStepList;

            while (!simulatedStepFileStream.EndOfStream)
            {
                string simulatedStepFileLine = simulatedStepFileStream.ReadLine();
                if (simulatedStepFileLine == null) continue;

                // Each line is split again for every field; a line missing any field throws out of
                // ReadMission.
                var id = int.Parse(simulatedStepFileLine.Split(" ")[2]);
                float cumulatedDose = float.Parse(simulatedStepFileLine.Split(" ")[4]);
                float exposureDuration = float.Parse(simulatedStepFileLine.Split(" ")[6]);
                float exposureCoefficient = float.Parse(simulatedStepFileLine.Split(" ")[8]);
                float doseRate = float.Parse(simulatedStepFileLine.Split(" ")[10]);

                var simulatedStep =
                    new SimulatedStep(id, cumulatedDose, exposureDuration, exposureCoefficient, doseRate);
                simulatedStepList.Add(simulatedStep);
            }

            simulatedStepFileStream.Close();
            return simulatedStepList;
        }

        private void ReadMissionTimeLineFile()
        {
            // Totals are reset so every read recomputes them from the start of the timeline.
            AccumulatedDose = 0f;
            Duration = 0f;
            MaxDoseRateRecorded = 0f;
            StreamReader missionTimeLineFileStream = InstantiateStreamReader(TimeLineFilePath);
            if (missionTimeLineFileStream == null)
                return;
            int i = 0;
            while (!missionTimeLineFileStream.EndOfStream)
            {
                (string line, int i) value = (missionTimeLineFileStream.ReadLine(), i);

                // Lines starting with "S" are step references; every other line, including a null
                // one, is treated as one second of live data.
                if (value.line?[..1] == "S")
                {
                    ReadSimulatedStepReference(value);
                }
                else
                {
                    ReadLiveValue(value);
                }

                i++;

                // Stops at the first unreadable live line; CanBeRead then stays false.
                if (!CanBeRead) break;
            }

            missionTimeLineFileStream.Close();
        }

        private StreamReader InstantiateStreamReader(string path)
        {
            // Any failure to open is logged and reported as null, which callers treat as an empty
            // file.
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(path);
            }
            catch (Exception e)
            {
                Debug.Log($"[Dosimetry] Mission could not read at {path}\n {e}");
            }

            return streamReader;
        }

        private void ReadSimulatedStepReference((string line, int i) value)
        {
            var simulatedStepId = int.Parse(value.line.Split(" ")[1]);
            // References to steps not present in the step file are skipped without touching
            // totals.
            if (SimulatedSteps.Count == 0 || simulatedStepId >= SimulatedSteps.Count) return;

            CheckIfIsMaxDoseRate(SimulatedSteps[simulatedStepId].DoseRate);

            // The start time is the number of seconds replayed before this reference.
            SimulatedSteps[simulatedStepId].TimeWhenExposureStarts = Duration;
            SimulatedSteps[simulatedStepId].HasTimeLineReference = true;

            // ExposureDuration is multiplied by 60 to count seconds, e.g. 2.5 gives 150
            // iterations.
            float durationInSeconds = SimulatedSteps[simulatedStepId].ExposureDuration * 60;

            //Replaces the equivalent for each second
            for (int i = 1; i <= durationInSeconds; i++)
            {
                // Each second adds DoseRate/3600, so a rate of 36 over 150 seconds adds 0.01 per
                // step and 1.5 in total; the loop counts whole seconds only.
                AccumulatedDose += SimulatedSteps[simulatedStepId].DoseRate / (60 * 60);
                if (IsPlotted)
                {
                    m_accumulatedDosePlotData.Add(new Vector2((Duration + i), AccumulatedDose));
                    m_doseRatePlotData.Add(new Vector2((Duration + i), SimulatedSteps[simulatedStepId].DoseRate));
                }
            }

            Duration += durationInSeconds;
        }

        /// <summary>
        /// Reads the dose rate of a live value line and adds it to the mission values.
        /// </summary>
        /// <param name="value">The line that we want to check and convert, with its index.</param>
        private void ReadLiveValue((string line, int i) value)
        {
            var doseRate = 0f;
            try
            {
                // The dose rate is the third space-separated field; a missing or non-numeric field
                // disables further reading.
                doseRate = float.Parse(value.line.Split(" ")[2]);
            }
            catch (Exception e)
            {
                Debug.Log($"[Dosimetry] Could not read doserate at line : {value.i} of {Name} \n {e}");
                CanBeRead = false;
            }

            if (!CanBeRead) return;

            // One live line is one second, e.g. a rate of 7.2 adds 0.002 to the dose and 1 to
            // Duration.
            AccumulatedDose += doseRate / (60 * 60);
            if (IsPlotted)
            {
                m_accumulatedDosePlotData.Add(new Vector2(Duration, AccumulatedDose));
                m_doseRatePlotData.Add(new Vector2(Duration, doseRate));
            }

            CheckIfIsMaxDoseRate(doseRate);
            Duration += 1;
        }

        private void CheckIfIsMaxDoseRate(float doseRate)
        {
            if (doseRate > MaxDoseRateRecorded) MaxDoseRateRecorded = doseRate;
        }

        #endregion

        #region Plotting methods

        private (List<Vector2> doseRateList, List<Vector2> accumulatedDoseList) GetDataSeries()
        {
            m_accumulatedDosePlotData = new List<Vector2>();
            m_doseRatePlotData = new List<Vector2>();
            // ReadMission fills the plot lists because Plot has set IsPlotted before calling this.
            ReadMission();
            var returnValue = (new List<Vector2>(m_doseRatePlotData), new List<Vector2>(m_accumulatedDosePlotData));
            m_doseRatePlotData.Clear();
            m_accumulatedDosePlotData.Clear();

            return returnValue;
        }
        /// <summary>
        /// Fills the two texts in graphs and plots the mission values graphically.
        /// </summary>
        /// <param name="doseRateGraphFeeder"></param>
        /// <param name="accumulatedDoseGraphFeeder"></param>
        public void Plot(GraphFeeder doseRateGraphFeeder, GraphFeeder accumulatedDoseGraphFeeder)
        {
            // A zero Duration means nothing has been read yet, so nothing is drawn.
            if (Duration == 0f) return;
            IsPlotted = true;
            (List<Vector2> doseRateList, List<Vector2> accumulatedDoseList) mySeries = GetDataSeries();

            // Each graph gets its series plus Duration and the peak value of that series.
            doseRateGraphFeeder.Draw(mySeries.doseRateList, "DoseRate", Duration, MaxDoseRateRecorded);
            accumulatedDoseGraphFeeder.Draw(mySeries.accumulatedDoseList, "Dose", Duration, AccumulatedDose);
            IsPlotted = false;
        }

        #endregion
    }
}
