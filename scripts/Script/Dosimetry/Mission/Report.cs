/*
 * Builds a CSV exposure report from a mission's timeline file. CreateCsvReport writes the dose
 * table to one temporary file and a header with duration, accumulated dose and peak rate to
 * another. It merges them header first into a timestamped CSV in the reports folder, then passes
 * the folder and the file to Process.Start. Live timeline lines become one row each. A line
 * starting with S expands into one simulated row per second of the referenced SimulatedStep, and
 * the running clock and accumulated dose carry through both kinds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Script.Util;
using UnityEngine;
using VS.Util;
using Debug = UnityEngine.Debug;

namespace Script.Dosimetry.Mission
{
    public class Report
    {
        private string m_csvReportPath;
        private string m_csvReportHeaderTempFilePath;
        private string m_csvReportDoseTableTempFilePath;
        private float m_durationToBeWritten = 0;
        private float m_cumulatedDoseToBeWritten = 0;
        private string m_lineOfMissionTimelineFile;
        private FileStream m_fileStreamReportTemp;

        /// <summary>
        /// Stays null when the constructor receives no steps.
        /// </summary>
        private readonly List<SimulatedStep> m_simulatedSteps;

        private readonly float m_duration;
        private readonly float m_cumulatedGlobalDose;
        private readonly float m_maxDoseRateRecordedDuringMission;
        private readonly string m_missionFilePath;
        private StreamReader m_missionTimelineStreamReader;

        public Report(float duration, float cumulatedGlobalDose, float maxDoseRateRecordedDuringMission,
            string missionFilePath, List<SimulatedStep> simulatedSteps = null)
        {
            m_duration = duration;
            m_cumulatedGlobalDose = cumulatedGlobalDose;
            m_maxDoseRateRecordedDuringMission = maxDoseRateRecordedDuringMission;
            m_missionFilePath = missionFilePath;

            if (simulatedSteps == null)
            {
                return;
            }

            m_simulatedSteps = new List<SimulatedStep>();
            m_simulatedSteps = simulatedSteps;
        }

        public void CreateCsvReport()
        {
            DirectoryInfo reportsDirectory = Script.General.Managers.GlobalManager.Instance.DosimetryModuleManager.PathToReports;
            GeneratePaths(reportsDirectory.FullName);

            // The table is written before the header, but the merge puts the header file first in
            // the output.
            WriteCsvReportDoseTable();
            WriteCsvReportHeader();
            FileUtil.MergeFiles(m_csvReportHeaderTempFilePath, m_csvReportDoseTableTempFilePath, m_csvReportPath);

            OpenReportInExplorerWindow(reportsDirectory.FullName);
            OpenReport();
        }

        private static string GenerateCsvReportName(string rootPath)
        {
            // The name carries the local date and time to the second, so each report gets a new
            // file.
            return $"{rootPath}\\dosreport_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.csv";
        }

        private void GeneratePaths(string reportsDirectoryPath)
        {
            m_csvReportPath = GenerateCsvReportName(reportsDirectoryPath);
            // Fixed temporary names, overwritten through FileMode.Create on every report.
            m_csvReportDoseTableTempFilePath =
                Path.Combine(reportsDirectoryPath, "DoseValuesTemp.txt");
            m_csvReportHeaderTempFilePath = Path.Combine(reportsDirectoryPath, "HeaderTemp.txt");
        }

        private static void OpenReportInExplorerWindow(string reportsDirectoryPath)
        {
            try
            {
                // Only IOException is caught and logged; other exceptions from Process.Start
                // propagate.
                Process.Start(reportsDirectoryPath);
            }
            catch (IOException ioException)
            {
                Debug.LogError(ioException);
            }
        }

        private void OpenReport()
        {
            try
            {
                Process.Start(m_csvReportPath);
            }
            catch (IOException ioException)
            {
                Debug.LogError(ioException);
            }
        }

        private void WriteCsvReportDoseTable()
        {
            // Rows start at time 1, and the dose accumulates afresh for each table.
            m_durationToBeWritten = 1;
            m_cumulatedDoseToBeWritten = 0;

            // Concaténation des deux fichiers de données
            m_fileStreamReportTemp = new FileStream(m_csvReportDoseTableTempFilePath, FileMode.Create);
            // Nested finally blocks close the reader and the temporary stream even if parsing
            // throws.
            try
            {
                m_missionTimelineStreamReader = new StreamReader(m_missionFilePath);
                try
                {
                    StreamUtil.AddText(m_fileStreamReportTemp, "Temps;DoseRate µSv/h;DoseCumulée µSv;Enregistrement\n");
                    while (!m_missionTimelineStreamReader.EndOfStream)
                    {
                        CombineData();
                    }
                }
                finally
                {
                    m_missionTimelineStreamReader.Close();
                }
            }
            finally
            {
                m_fileStreamReportTemp.Close();
            }
        }

        private void WriteCsvReportHeader()
        {
            //Entête du rapport : Duree totale;Valeur;	Dose cumulée;Valeur;	Dose max atteinte;valeur;
            var fileStreamReportHeader = new FileStream(m_csvReportHeaderTempFilePath, FileMode.Create);
            var header = "Exposure report\n" + 
                         "Duration;" + m_duration + ";" + "secondes\n" +
                         "Buildup dose;" + m_cumulatedGlobalDose + ";" + "μSv\n" +
                         "Max dose rate;" + m_maxDoseRateRecordedDuringMission + ";" + "μSv/h\n\n";
            StreamUtil.AddText(fileStreamReportHeader, header);
            fileStreamReportHeader.Close();
        }

        private void CombineData()
        {
            m_lineOfMissionTimelineFile = m_missionTimelineStreamReader.ReadLine();
            // Timeline lines written by DosimeterBehaviour start with a number; a line starting
            // with S references a simulated step by the index in its second space-separated token.
            if (m_lineOfMissionTimelineFile?[..1] == "S")
            {
                var indexOfSimulatedStepToBeReferenced = int.Parse(m_lineOfMissionTimelineFile.Split(" ")[1]);
                
                var exposureDurationInSeconds =
                    m_simulatedSteps[indexOfSimulatedStepToBeReferenced].ExposureDuration * 60;
                // The bound is inclusive, so 120 seconds writes 121 rows; each adds DoseRate
                // divided by 3600, one second at an hourly rate.
                for (int t = 0; t <= exposureDurationInSeconds; t++)
                {
                    m_cumulatedDoseToBeWritten += m_simulatedSteps[indexOfSimulatedStepToBeReferenced].DoseRate / 3600f;
                    var lineToBeWritten = (m_durationToBeWritten + t) + ";" + m_simulatedSteps[indexOfSimulatedStepToBeReferenced].DoseRate + ";" +
                                          m_cumulatedDoseToBeWritten + ";Simulé" + "\n";
                    StreamUtil.AddText(m_fileStreamReportTemp, lineToBeWritten);
                }

                // Together with the increment below, the clock moves past the whole step. For
                // example, 5 + 120 + 1 gives 126.
                m_durationToBeWritten += exposureDurationInSeconds;
                m_durationToBeWritten++;
                return;
            }
            else if (m_lineOfMissionTimelineFile is not null)
            {
                // Live lines read duration, DoseRate, rate, so the rate is token 2; the recorded
                // duration is ignored and the report's own clock is used.
                var doseRate = float.Parse(m_lineOfMissionTimelineFile.Split(" ")[2]);
                
                m_cumulatedDoseToBeWritten += doseRate / 3600f;
                var lineToBeWritten = m_durationToBeWritten + ";" + doseRate + ";" +
                                      m_cumulatedDoseToBeWritten + ";Live" + "\n";
                StreamUtil.AddText(m_fileStreamReportTemp, lineToBeWritten);
            }

            // Each live line advances the clock by one second.
            m_durationToBeWritten++;
        }
    }
}
