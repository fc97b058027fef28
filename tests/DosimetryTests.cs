using System;
using System.IO;
using Script.Dosimetry.UI;
using Script.Dosimetry.UI.DosimetryCenter;
using Script.Dosimetry.UI.MeanDosePerRoomPlan;
using Script.General.Managers;
using Script.General.Project;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary> The dosimetry's mean dose per room on the key plan, behind the licence gate. </summary>
    public class DosimetryTests : IDisposable
    {
        private readonly string m_project = Directory.CreateTempSubdirectory("dose-").FullName;
        private GlobalManager m_global;

        public void Dispose()
        {
            PremisesRoomTests.Stop(m_global);
            Directory.Delete(m_project, true);
        }

        [Fact]
        public void TheRadiationsMenusToggleColoursTheShownFloorsRoomsByTheirMeanDoseOnTheScaleOfTheHighest()
        {
            // Four offices on the shown floor; the project's dosimetry gives three of them a mean dose, and one to a room
            // that the project has not, which is left out of the scale.
            PremisesRoomTests.WriteOffices(m_project, "Bureau 102", "Bureau 103", "Bureau 104");
            m_global = KeyPlanTests.Start(m_project);
            ScenarioTests.RunFramesUntil(() => m_global.RoomManager.RoomFlatList.Count == 4);
            m_global.EventAppInitialized.Invoke();
            string dose = Directory.CreateDirectory(Path.Combine(m_project, "Dose")).FullName;
            File.AppendAllText(Path.Combine(m_project, "DATA", "project.conf"), $"DOSIMETRYPATH::absolute|{dose}\n");
            File.WriteAllText(Path.Combine(dose, "meanDosePerRoom.csv"), "Local;Dose\nBureau 101;4\nBureau 102;8\nBureau 103;0\nLocal 999;50\n");
            m_global.ProjectReader = new ProjectReader(new DirectoryInfo(m_project));

            // Past the gate the dosimetry module waits for the rooms, then reads the project's dosimetry.
            m_global.DosimetryModuleManager.Initialize();
            ScenarioTests.RunFramesUntil(() => m_global.DosimetryModuleManager.RadiationManager.RoomMeanDoseEmitters != null);

            // The key plan with its mean dose display and the display's colour scale caption.
            TextMeshPro Label(string name) => new GameObject(name).AddComponent<TextMeshPro>();
            TextMeshPro max = Label("max");
            var caption = Make<MeanDoseColorCaption>("Caption", c => { Set(c, "m_minMeanDoseRate", Label("min")); Set(c, "m_maxMeanDoseRate", max); });
            caption.gameObject.SetActive(false);
            var keyPlan = Make<KeyPlanBehaviour>("Key plan", k =>
            {
                Set(k, "m_planName", Label("name")); Set(k, "m_nextPlanName", Label("next")); Set(k, "m_previousPlanName", Label("previous"));
                Set(k, "m_slider", new GameObject("zoom").AddComponent<Slider>()); Set(k, "m_linearMapping", k.gameObject.AddComponent<LinearMapping>());
                Set(k.gameObject.AddComponent<MeanDose2DDisplayBehaviour>(), "m_meanDoseColorCaption", caption);
            });
            // The dosimetry centre's features menu opens its radiations panel: the mean dose table, a row a room after
            // its header, and the toggle of the plan's colours.
            var row = Make<TableLine>("Row", r => { r.RoomCellText = Label("room"); r.DoseRateCellText = Label("rate"); });
            var toggle = new GameObject("Mean dose 2D").AddComponent<Toggle>();
            var table = new GameObject("Table").transform;
            new GameObject("Header").transform.SetParent(table, false);
            var menu = Make<DCRadiationsMenuPanel>("Radiations", m =>
            {
                Set(m, "m_meanDosePerRoomDataText", Label("no data"));
                Set(m, "m_tableHolder", table);
                Set(m, "m_tableLine", row.gameObject);
                Set(m, "m_toggleMeanDose2DDisplay", toggle);
                Set(m, "m_meanDose2DDisplayBehaviour", keyPlan.GetComponent<MeanDose2DDisplayBehaviour>());
                m.gameObject.SetActive(false);
            });
            toggle.onValueChanged.AddListener(_ => menu.OnToggleValueChanged());
            Make<DCFeaturesMenuPanel>("Features", f =>
            {
                Set(f, "m_dosimeterPanel", new GameObject("Dosimeter"));
                Set(f, "m_radiationPanel", menu.gameObject);
                Set(f, "m_missionPanel", new GameObject("Mission"));
            }).RadiationBClick();
            EngineLoop.RunFrames(2);
            Assert.Equal(4, table.childCount);

            // The rooms' surfaces are hidden until the toggle shows them in the colour of their dose: 4 of a highest 8 is
            // half way, yellow; the highest red, 0 green. A room with no mean dose is not shown.
            MeshRenderer[] rooms = Array.ConvertAll(new[] { "Bureau 101", "Bureau 102", "Bureau 103", "Bureau 104" }, n => GameObject.Find(n).GetComponent<MeshRenderer>());
            Assert.All(rooms, r => Assert.False(r.enabled));
            toggle.isOn = true;
            Assert.Equal(new[] { true, true, true, false }, Array.ConvertAll(rooms, r => r.enabled));
            Assert.Equal(new Color(1f, 0.92f, 0.016f, 0.15f), rooms[0].material.color);
            Assert.Equal(new Color(1f, 0f, 0f, 0.15f), rooms[1].material.color);
            Assert.Equal(new Color(0f, 1f, 0f, 0.15f), rooms[2].material.color);
            Assert.Equal((true, "8"), (caption.gameObject.activeSelf, max.text));

            toggle.isOn = false;
            Assert.All(rooms, r => Assert.False(r.enabled));
            Assert.False(caption.gameObject.activeSelf);
        }

        [Fact]
        public void TheDoseGridsNeighbourCellsOfAPositionHaveTheirOwnIndexesInAFourByFourByFourGrid()
        {
            // x steps by 1, y by 4, z by 16: (1.5, 2.5, 1.5) lies between cell 1 + 8 + 16 and cell 2 + 12 + 32.
            var cii = Script.Dosimetry.Radiations.DoseGrid3d.ComputeCiiIndexes(new Vector3(1.5f, 2.5f, 1.5f), 4, 4);
            Assert.Equal((25, 26, 29, 41, 46), (cii.C000, cii.C100, cii.C010, cii.C001, cii.C111));
        }
    }
}
