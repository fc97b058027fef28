/*
 * Drives the learning, formation, dosimetry and media-player managers that GlobalManager builds in
 * the main scene, each test writing its projects, missions and reports into its own temporary
 * folder. The constructor clears the engine loop and the singletons before building the scene, so
 * every test gets a fresh GlobalManager, and Dispose deletes the temporary folder with all it
 * holds. Tests point ProjectReader at a generated project whose DATA/project.conf names a
 * learnings or dose folder, then call Initialize on the manager concerned. Frame-driven behaviour
 * such as dose sampling, mission recording and media playback advances through
 * EngineLoop.RunFrames, and the tests' arithmetic takes 60 frames as one second.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.Dosimetry.Devices;
using Script.Dosimetry.Mission;
using Script.Dosimetry.Radiations;
using Script.Dosimetry.UI;
using Script.Dosimetry.UI.AdvancedDosimeter.Panels;
using Script.Formation.Data;
using Script.General.Managers;
using Script.General.Project;
using Script.Learning;
using Script.Learning.Data;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// Training behind the licence gate: the managers GlobalManager builds, driven as the
    /// program does once the gate is open.
    /// </summary>
    public class TrainingTests : IDisposable
    {
        /// <summary>
        /// Created per test instance, since xUnit builds a new TrainingTests for each test, so no
        /// two tests share these folders.
        /// </summary>
        private readonly DirectoryInfo m_root = Directory.CreateTempSubdirectory("training");
        /// <summary>
        /// Built by the constructor and used by every test to reach its managers and its
        /// ProjectReader.
        /// </summary>
        private readonly GlobalManager m_global;

        public TrainingTests()
        {
            // The main scene: the licence stand-in refuses, so GlobalManager does its light start
            // (it finds the scene's holders) and waits behind the gate.
            EngineLoop.Reset();
            // Cleared before Build, so the scene built next holds no singleton left by an earlier
            // test.
            PlayerTests.ForgetSingletons();
            m_global = MainScene.Build();
        }

        /// <summary>
        /// The delete is recursive, so every project, mission and CSV report a test wrote under the
        /// root goes with it.
        /// </summary>
        public void Dispose() => m_root.Delete(true);

        /// <summary> A project whose DATA/project.conf names its VR-learning folder. </summary>
        private DirectoryInfo ProjectWithLearnings(params string[] packs)
        {
            DirectoryInfo project = m_root.CreateSubdirectory("Project");
            DirectoryInfo learnings = m_root.CreateSubdirectory("ProjectLearnings");
            project.CreateSubdirectory("DATA");
            // The conf line has the form KEY::absolute|path, so the learnings folder sits beside
            // the project, not inside it.
            File.WriteAllText(Path.Combine(project.FullName, "DATA", "project.conf"), $"VRLEARNINGPATH::absolute|{learnings.FullName}\n");
            // Each pack gets exactly one step folder, Step0, which is the single step the first
            // test expects to be read.
            foreach (string pack in packs) learnings.CreateSubdirectory(pack).CreateSubdirectory("Step0");
            return project;
        }

        [Fact]
        public void LearningPacksOfTheProjectAreReadOnlyAndNewOnesAreEditableWithTheirSteps()
        {
            m_global.ProjectReader = new ProjectReader(ProjectWithLearnings("Valve maintenance"));
            LearningManager learnings = m_global.LearningManager;
            learnings.Initialize();

            // A pack found in the project's learnings folder opens read-only, with its one Step0
            // folder as its only step.
            LearningPack projectPack = learnings.AllLearnings.Single(p => p.Name == "Valve maintenance");
            Assert.Equal(LearningManager.LearningAccessMode.ReadOnly, projectPack.OpeningMode);
            Assert.Single(projectPack.Steps);

            // CreateNewLearning appends the pack to AllLearnings, makes its folder under
            // PathToLearnings and opens it for writing.
            LearningPack created = learnings.CreateNewLearning();
            try
            {
                Assert.Same(created, learnings.AllLearnings[^1]);
                Assert.Equal(LearningManager.LearningAccessMode.ReadAndWrite, created.OpeningMode);
                Assert.True(Directory.Exists(Path.Combine(learnings.PathToLearnings.FullName, created.Name)));
                // Steps are named from their index: the first is Step0 and the next Step1.
                LearningStep step = created.CreateStep();
                Assert.Equal("Step0", step.Name);
                Assert.Equal("Step1", created.CreateStep().Name);

                // Opened again, the rights file written at creation keeps it editable.
                learnings.Initialize();
                LearningPack reopened = learnings.AllLearnings.Single(p => p.Name == created.Name);
                Assert.Equal(LearningManager.LearningAccessMode.ReadAndWrite, reopened.OpeningMode);
                // The order of Steps after a reload is not relied on, hence the OrderBy before
                // comparing names.
                Assert.Equal(new[] { "Step0", "Step1" }, reopened.Steps.Select(s => s.Name).OrderBy(n => n));
            }
            finally
            {
                // Removed in finally, so a failing assertion leaves no extra pack in the learnings
                // folder.
                Directory.Delete(Path.Combine(learnings.PathToLearnings.FullName, created.Name), true);
            }
        }

        [Fact]
        public void StepExtrasSaveAsBinaryFormatterAndLoadBackEqual()
        {
            m_global.ProjectReader = new ProjectReader(ProjectWithLearnings("Pack"));
            m_global.LearningManager.Initialize();
            LearningPack pack = m_global.LearningManager.AllLearnings.Single(p => p.Name == "Pack");
            LearningStep step = pack.Steps[0];
            // The zone's position is what the save must keep as the step's initial position.
            step.Zone = new RecordingZone(new Vector3(1f, 2f, 3f));
            // Saved as on a change of the start flag (edition mode).
            step.SerializeExtras(false);

            // A separate LearningStep on the same folder and pack, so what it holds after
            // DeserializeExtras can only come from what SerializeExtras wrote.
            var reloaded = new LearningStep(step.DirPath, pack);
            reloaded.DeserializeExtras();
            // Versions are compared through ToString.
            Assert.Equal(step.Version.ToString(), reloaded.Version.ToString());
            Assert.Equal(new Vector3(1f, 2f, 3f), reloaded.InitialPosition.Position.ToVector3());
            Assert.Equal(step.m_initialState, reloaded.m_initialState);
        }
    
        [Fact]
        public void AFormationIsCreatedWithItsEpisodesAndExportedAsItsMsz()
        {
            m_global.SessionManager.Initialize();
            FormationManager formations = m_global.FormationManager;
            formations.Initialize();
            // A GUID keeps the name apart from any formation the manager already lists; the
            // finally block deletes this folder itself, since Dispose only clears the test's root.
            string name = "Formation " + Guid.NewGuid().ToString("N");
            formations.CreateFormation(name);
            FormationUnit unit = formations.FormationUnits.Single(f => f.DirPath.Name == name);
            try
            {
                FormationStep episode = unit.CreateFormationStep("Episode 1");
                Assert.NotNull(episode);
                // A second episode under a name already used gives null rather than a duplicate.
                Assert.Null(unit.CreateFormationStep("Episode 1"));
                // Export writes both resources.vsres and the non-empty msz file named by
                // FORMATION_MSZ_NAME into the formation's own folder.
                unit.ExportAsMsz();
                var msz = new FileInfo(Path.Combine(unit.DirPath.FullName, FormationUnit.FORMATION_MSZ_NAME));
                Assert.True(File.Exists(Path.Combine(unit.DirPath.FullName, "resources.vsres")));
                Assert.True(msz.Exists && msz.Length > 0);
            }
            finally
            {
                unit.DirPath.Delete(true);
            }
        }
    
        private static DoseEmitter Emitter(Vector3 position, float doseRate)
        {
            // A cube primitive is one unit wide and comes with a box collider, so an emitter at x
            // = 10 covers x from 9.5 to 10.5 and a point at 10.2 stands inside it.
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = position;
            DoseEmitter emitter = cube.AddComponent<DoseEmitter>();
            emitter.DoseRate = doseRate;
            return emitter;
        }

        [Fact]
        public void ADosimeterTakesTheDoseRateOfTheEmitterItStandsInAndSoundsItsAlarmOncePastTheThreshold()
        {
            // Emitters ten units apart, so the dosimeter stands in one of them at a time; 7 is
            // above the 5 µSv/h threshold and 1 below it.
            Emitter(new Vector3(10f, 0f, 0f), 7f);
            Emitter(new Vector3(20f, 0f, 0f), 1f);
            var dosimeterGo = new GameObject("Dosimeter") { layer = LayerMask.NameToLayer("Player") };
            dosimeterGo.AddComponent<BoxCollider>();
            AudioSource alarm = dosimeterGo.AddComponent<AudioSource>();
            // A one-sample clip gives the alarm's AudioSource something to play, so isPlaying can
            // show whether it sounded.
            alarm.clip = AudioClip.Create("alarm", 1, 1, 44100, false);
            DosimeterBehaviour dosimeter = dosimeterGo.AddComponent<DosimeterBehaviour>();
            Assert.Equal(5f, m_global.DosimetryModuleManager.ToolManager.CurrentThresholds.MaxDoseRate);

            dosimeterGo.transform.position = new Vector3(10.2f, 0f, 0f);
            // One second of frames for the dosimeter to take the rate of the emitter it stands in.
            EngineLoop.RunFrames(60);
            Assert.Equal(7f, dosimeter.DoseRateValue);
            Assert.True(alarm.isPlaying);

            // Stopped by hand here, so it staying silent below the threshold shows that the
            // reading of 1 did not start it again.
            alarm.Stop();
            dosimeterGo.transform.position = new Vector3(20.2f, 0f, 0f);
            EngineLoop.RunFrames(60);
            Assert.Equal(1f, dosimeter.DoseRateValue);
            Assert.False(alarm.isPlaying);

            // Below the threshold the alarm is armed again for the next crossing.
            dosimeterGo.transform.position = new Vector3(10.2f, 0f, 0f);
            EngineLoop.RunFrames(60);
            Assert.True(alarm.isPlaying);

            // So it is in a cell with no dose.
            Emitter(new Vector3(30f, 0f, 0f), 0f);
            // Stopped again so the crossing after the zero reading is the only thing that can
            // start it.
            alarm.Stop();
            dosimeterGo.transform.position = new Vector3(30.2f, 0f, 0f);
            EngineLoop.RunFrames(60);
            Assert.Equal(0f, dosimeter.DoseRateValue);
            dosimeterGo.transform.position = new Vector3(10.2f, 0f, 0f);
            EngineLoop.RunFrames(60);
            Assert.True(alarm.isPlaying);
        }
    
        [Fact]
        public void AMissionRecordsTheDosimeterEachSecondAndItsReportWritesTheCsv()
        {
            // 36 µSv/h adds 36 / 3600 = 0.01 µSv each second, so three recorded seconds give 0.03,
            // the dose asserted and written in the CSV row.
            Emitter(new Vector3(10f, 0f, 0f), 36f);
            DosimeterToolPanel panel = ToolBoxTests.OpenTool<DosimeterToolPanel>("Dosimetre");
            DosimeterBehaviour dosimeter = panel.DosimeterBehaviour;
            dosimeter.transform.position = new Vector3(10.2f, 0f, 0f);

            var dosimetry = m_global.DosimetryModuleManager;
            // Both folders under the test's root, so Dispose removes the report and the search
            // below sees only this test's CSV.
            dosimetry.PathToMissions = m_root.CreateSubdirectory("Missions");
            dosimetry.PathToReports = m_root.CreateSubdirectory("Reports");
            dosimetry.MissionManager.LoadMissions(dosimetry.PathToMissions);
            // One frame for the tool manager to take the opened panel's dosimeter as its current
            // one.
            EngineLoop.RunFrame();
            Assert.Same(dosimeter, dosimetry.ToolManager.CurrentDosimeterBehaviour);

            // Missions were loaded from an empty folder, so the first record gets id 1.
            int id = dosimetry.MissionManager.StartMissionRecord();
            // 210 frames are three and a half seconds, yet the duration is 3: only whole seconds
            // are recorded.
            EngineLoop.RunFrames(60 * 3 + 30);
            // Taken before StopMissionRecord and still read after it.
            Mission mission = dosimetry.MissionManager.RecordedMission;
            dosimetry.MissionManager.StopMissionRecord();

            Assert.Equal(1, id);
            Assert.Equal(3f, mission.Duration);
            Assert.Equal(36f, mission.MaxDoseRateRecorded);
            // 3 × 36 / 3600 = 0.03, compared to five decimal places.
            Assert.Equal(3 * 36f / 3600f, mission.AccumulatedDose, 5);

            try
            {
                mission.CreateCsvReport();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The report is then shown in the desktop's file explorer, which this machine has not.
            }
            // Single requires exactly one report anywhere under the root.
            string report = File.ReadAllText(Directory.GetFiles(m_root.FullName, "*dosreport_*.csv", SearchOption.AllDirectories).Single());
            // Values are written with a decimal point; the row for second 3 reads time 3, rate 36,
            // dose 0.03, source Live.
            Assert.StartsWith("Exposure report\nDuration;3;", report);
            Assert.Contains("Temps;DoseRate µSv/h;DoseCumulée µSv;Enregistrement\n", report);
            Assert.Contains("3;36;0.03;Live\n", report);
        }

        [Fact]
        public void AReportsClockGoesOnSecondBySecondPastASimulatedStep()
        {
            Emitter(new Vector3(10f, 0f, 0f), 36f);
            DosimeterToolPanel panel = ToolBoxTests.OpenTool<DosimeterToolPanel>("Dosimetre");
            panel.DosimeterBehaviour.transform.position = new Vector3(10.2f, 0f, 0f);
            var dosimetry = m_global.DosimetryModuleManager;
            dosimetry.PathToMissions = m_root.CreateSubdirectory("Missions");
            dosimetry.PathToReports = m_root.CreateSubdirectory("Reports");
            dosimetry.MissionManager.LoadMissions(dosimetry.PathToMissions);
            EngineLoop.RunFrame();

            // Two seconds recorded, a step of one minute simulated, then two seconds more.
            dosimetry.MissionManager.StartMissionRecord();
            EngineLoop.RunFrames(60 * 2 + 30);
            Mission mission = dosimetry.MissionManager.RecordedMission;
            mission.SimulateStep(new SimulatedStep(1f, 1f, 72f));
            EngineLoop.RunFrames(60 * 2);
            dosimetry.MissionManager.StopMissionRecord();
            try
            {
                mission.CreateCsvReport();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The report is then shown in the desktop's file explorer, which this machine has not.
            }

            // Only the rows after the Temps header line, one per recorded or simulated second.
            string[] rows = File.ReadAllLines(Directory.GetFiles(m_root.FullName, "*dosreport_*.csv", SearchOption.AllDirectories).Single())
                .SkipWhile(row => !row.StartsWith("Temps;")).Skip(1).ToArray();
            // At least one row comes from the simulated step.
            Assert.Contains(rows, row => row.EndsWith(";Simulé"));
            // Times run 1, 2, 3 … with no gap and no repeat, so after the simulated step the clock
            // still adds one second per row.
            Assert.Equal(Enumerable.Range(1, rows.Length), rows.Select(row => int.Parse(row.Split(';')[0])));
        }

        [Fact]
        public void TheAdvancedDosimetersStepValidatedAgainWithADurationNotInMinutesAddsNoStepAndTheMissionStops()
        {
            Emitter(new Vector3(10f, 0f, 0f), 36f);
            ToolBoxTests.OpenTool<DosimeterToolPanel>("Dosimetre").DosimeterBehaviour.transform.position = new Vector3(10.2f, 0f, 0f);
            var dosimetry = m_global.DosimetryModuleManager;
            dosimetry.PathToMissions = m_root.CreateSubdirectory("Missions");
            dosimetry.MissionManager.LoadMissions(dosimetry.PathToMissions);
            // The advanced dosimeter's mission panel and its simulated step panel, closed.
            var stepGo = new GameObject("Simulated step panel");
            stepGo.SetActive(false);
            // Make, from EquipmentTests, builds the panel, and the lambda fills its serialized
            // references by field name through Set.
            var missionPanel = Make<ADMissionPanel>("Mission panel", p =>
            {
                foreach (string field in new[] { "m_recordBText", "m_missionIDText" })
                    Set(p, field, new GameObject(field).AddComponent<TMPro.TextMeshProUGUI>());
                foreach (string field in new[] { "m_simulateStepB", "m_recordB" })
                    Set(p, field, new GameObject(field).AddComponent<VRButton>());
                Set(p, "m_recordImg", new GameObject("Record"));
                Set(p, "m_stopImg", new GameObject("Stop"));
                Set(p, "m_simulatedStepPanel", stepGo);
            });
            var duration = new GameObject("Duration").AddComponent<TMPro.TMP_InputField>();
            var stepPanel = stepGo.AddComponent<ADSimulatedStepPanel>();
            Set(stepPanel, "m_adMissionPanel", missionPanel);
            Set(stepPanel, "m_durationInputField", duration);
            Set(stepPanel, "m_accumulatedDose", new GameObject("Dose").AddComponent<TMPro.TextMeshProUGUI>());
            // One frame for the panels' start to run with all their references in place.
            EngineLoop.RunFrame();

            // In a mission, 2 then 1.5 (no whole number of minutes) typed and validated; the panel opened again and validated.
            missionPanel.RecordBClick();
            EngineLoop.RunFrames(60 * 2 + 30);
            missionPanel.OnSimulateStepBClick();
            // Each typed value is recalculated; the last one, 1.5, is the duration left in the
            // field when validating.
            foreach (string typed in new[] { "2", "1.5" })
            {
                duration.text = typed;
                stepPanel.CalculateAccumulatedDose();
            }
            // Validated, opened again and validated once more, all with the same 1.5 in the field.
            stepPanel.OnValidateBClick();
            missionPanel.OnSimulateStepBClick();
            stepPanel.OnValidateBClick();
            Mission mission = dosimetry.MissionManager.RecordedMission;
            missionPanel.RecordBClick();

            // One simulated step only, and the mission has stopped recording.
            Assert.Single(mission.SimulatedSteps);
            Assert.False(mission.IsRecorded);
        }
    

        // A project whose dose folder holds a map of three cells along x, and these hotspots and protection zones.
        private void DoseProject(string hotspots, string alaraZones = null)
        {
            DirectoryInfo project = m_root.CreateSubdirectory("DoseProject");
            DirectoryInfo dose = m_root.CreateSubdirectory("Dose");
            project.CreateSubdirectory("DATA");
            File.WriteAllText(Path.Combine(project.FullName, "DATA", "project.conf"), $"DOSIMETRYPATH::absolute|{dose.FullName}\n");
            // Each line reads x;y;z;rate: three cells half a unit apart along x with rates 12.5, 3
            // and 0.25, written with decimal points for the culture test.
            File.WriteAllText(Path.Combine(dose.FullName, "cartoDose.txt"), "0;0;0;12.5\n0.5;0;0;3\n1;0;0;0.25\n");
            File.WriteAllText(Path.Combine(dose.FullName, "hotspots.csv"), hotspots);
            // The protection-zone file is optional; without it only the map and hotspots are
            // written.
            if (alaraZones != null) File.WriteAllText(Path.Combine(dose.FullName, "alaraZones.csv"), alaraZones);
            m_global.ProjectReader = new ProjectReader(project);
        }

        // The map's cells as read: their rates, the second one's place and their size.
        private void AssertTheDoseMapsThreeCells()
        {
            // Cells are created in file order, which the index 1 and the rate sequence below rely
            // on.
            DoseEmitter[] cells = m_global.DosimetryMainGo.GetComponentsInChildren<DoseEmitter>();
            // Every cell is half a unit across, the spacing of the map's points.
            Assert.Equal(new[] { 12.5f, 3f, 0.25f }, cells.Select(c => c.DoseRate));
            Assert.Equal(new Vector3(0.5f, 0f, 0f), cells[1].transform.position);
            Assert.All(cells, c => Assert.Equal(Vector3.one * 0.5f, c.transform.localScale));
        }

        [Fact]
        public void TheRadiationManagerReadsTheProjectsDoseMapWhoseCellsDoseTheDosimeterHotspotsAndProtectionZones()
        {
            DoseProject("Name;X;Y;Z\nValve A;1;2;3\n", "Name;X;Y;Z\nZone 1;4;5;6\n");

            RadiationManager radiations = m_global.DosimetryModuleManager.RadiationManager;
            radiations.Initialize();

            Assert.True(radiations.CartoDoseDataHasLoaded);
            AssertTheDoseMapsThreeCells();
            // The host's dosimeter, walked into the first cell (past the alarm's 5 µSv/h), reads its rate and sounds its alarm.
            DosimeterBehaviour dosimeter = ToolBoxTests.OpenTool<DosimeterToolPanel>("Dosimetre").DosimeterBehaviour;
            dosimeter.transform.position = new Vector3(-0.6f, 0f, 0f);
            EngineLoop.RunFrames(60);
            Assert.Equal((12.5f, true), (dosimeter.DoseRateValue, dosimeter.GetComponent<AudioSource>().isPlaying));

            // Hotspots go under the child named Hotspot, each named and placed from its CSV row.
            HotspotBehaviour hotspot = Assert.Single(m_global.DosimetryMainGo.transform.Find("Hotspot").GetComponentsInChildren<HotspotBehaviour>());
            Assert.Equal(("Valve A", new Vector3(1f, 2f, 3f)), (hotspot.name, hotspot.transform.position));
            // Zones go under AlaraZone and are built inactive, hence the search that includes
            // inactive objects and the activeSelf of false.
            AlaraZoneBehaviour zone = Assert.Single(m_global.DosimetryMainGo.transform.Find("AlaraZone").GetComponentsInChildren<AlaraZoneBehaviour>(true));
            Assert.Equal(("Zone 1", new Vector3(4f, 5f, 6f), false), (zone.name, zone.transform.position, zone.gameObject.activeSelf));
        }

        [Fact]
        public void OnAMachineWritingDecimalCommasTheDoseMapsDecimalPointsPlaceItsCellsAndHotspots()
        {
            DoseProject("Name;X;Y;Z\nValve A;1.5;2;3\n");
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // French formatting writes decimal commas, so reading the map's decimal points here
            // shows the readers do not follow the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                m_global.DosimetryModuleManager.RadiationManager.Initialize();
            }
            finally
            {
                // Restored in finally so a failure here leaves the thread's culture as it was for
                // other tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            AssertTheDoseMapsThreeCells();
            HotspotBehaviour hotspot = Assert.Single(m_global.DosimetryMainGo.transform.Find("Hotspot").GetComponentsInChildren<HotspotBehaviour>());
            // 1.5 in the hotspot file is read as one and a half, not fifteen.
            Assert.Equal(new Vector3(1.5f, 2f, 3f), hotspot.transform.position);
        }
    
        [Fact]
        public void TheMediaPlayerRecordsATimelineThenPlaysItToItsEnd()
        {
            var playerGo = new GameObject("Media player");
            var slider = new GameObject("Slider").AddComponent<UnityEngine.UI.Slider>();
            MediaPlayerBehaviour player = playerGo.AddComponent<MediaPlayerBehaviour>();
            Set(player, "m_slider", slider);
            // These buttons are public fields, so plain reflection sets them without Set.
            foreach (string button in new[] { "m_pausePlayingButton", "m_stopPlayingButton", "m_unpausePlayingButton", "m_playingChangesButton", "m_playButton", "m_overrideRecordingButton", "m_recordButton", "m_stopRecordingButton" })
                typeof(MediaPlayerBehaviour).GetField(button).SetValue(player, new GameObject(button));
            int played = 0, ended = 0;
            // The scene's serialized events.
            player.OnPlay = new UnityEngine.Events.UnityEvent<double>();
            player.OnPlay.AddListener(_ => played++);
            Action<MediaPlayerBehaviour> onEnded = p => ended++;
            // OnVideoEnded is static, so the handler is removed at the end to keep it from
            // counting other tests' players.
            MediaPlayerBehaviour.OnVideoEnded += onEnded;
            // Initialized without a timeline, the player offers recording first.
            player.Initialize(false);
            Assert.True(player.m_recordButton.activeSelf);

            player.StartRecording();
            // 120 frames are two seconds, so the slider's range grows to about 2.
            EngineLoop.RunFrames(120);
            Assert.Equal(MediaPlayerBehaviour.State.Recording, player.GetCurrentState());
            Assert.Equal(2f, slider.maxValue, 1);
            // StopPlaying also ends a recording, leaving the player stopped.
            player.StopPlaying();
            Assert.Equal(MediaPlayerBehaviour.State.Stopped, player.GetCurrentState());

            player.StartPlaying();
            Assert.Equal(MediaPlayerBehaviour.State.Playing, player.GetCurrentState());
            // Ten seconds of frames, far past the two-second timeline, so it reaches its end and
            // raises OnVideoEnded exactly once.
            EngineLoop.RunFrames(60 * 10);
            Assert.Equal(MediaPlayerBehaviour.State.Ended, player.GetCurrentState());
            Assert.True(played > 0);
            Assert.Equal(1, ended);
            Assert.True(player.m_playButton.activeSelf);

            // Played again from its end, it plays the timeline from its start.
            player.StartPlaying();
            EngineLoop.RunFrames(60);
            Assert.Equal(MediaPlayerBehaviour.State.Playing, player.GetCurrentState());
            Assert.Equal(1, ended);
            MediaPlayerBehaviour.OnVideoEnded -= onEnded;
        }
    }
}
