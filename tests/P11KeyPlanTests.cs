using System;
using System.IO;
using System.Reflection;
using Script.Pov.IO;
using Script;
using Script.General;
using Script.General.Managers;
using Script.POI;
using Script.General.Project;
using Script.IHM.Plan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The key plan behind the licence gate: the project's floors drawn from their plan images and calibration pairs.</summary>
    public class P11KeyPlanTests : IDisposable
    {
        private readonly string m_project = Directory.CreateTempSubdirectory("p11-keyplan-").FullName;

        public void Dispose() => Directory.Delete(m_project, true);

        /// <summary>
        /// A project of three floors, each with a 40x20 plan image whose calibration pairs put pixels
        /// (10, 10) and (30, 10) on the world points (2, 4) and (12, 4): half a unit a pixel; floor i
        /// stands at altitude 3 i.
        /// </summary>
        internal static void WriteFloors(string project)
        {
            string floors = "";
            for (int i = 0; i < 3; i++)
            {
                string folder = Directory.CreateDirectory(Path.Combine(project, "DATA", "STRUCTURE", "N" + i)).FullName;
                File.WriteAllBytes(Path.Combine(folder, "plan.png"), new Texture2D(40, 20).EncodeToPNG());
                floors += $"<SiteNode><name>Level {i}</name><path>N{i}</path><Map><planImageFile>plan.png</planImageFile><mapAltitudeRef>{3 * i}</mapAltitudeRef>" +
                          "<realCoordOne>2 4 0</realCoordOne><pixelCoordOne>10 10 0</pixelCoordOne>" +
                          "<realCoordTwo>12 4 0</realCoordTwo><pixelCoordTwo>30 10 0</pixelCoordTwo></Map></SiteNode>";
            }
            File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"),
                $"<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>{floors}</SiteStructure>");
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "FileVersion::1\nROOMPATH::relative\n");
            File.WriteAllText(Path.Combine(project, "ViSu.vyp"), "<NorbeLor VYPversion=\"5\"><Project><name>Plans</name></Project></NorbeLor>");
        }

        /// <summary>The main scene with the project read: the tour manager builds the plans, the room manager finds them.</summary>
        internal static GlobalManager Start(string project)
        {
            EngineLoop.Reset();
            WriteFloors(project);
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrame();
            // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
            typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            global.ProjectReader = new ProjectReader(new DirectoryInfo(project));
            global.TourManager.Initialize();
            global.RoomManager.Initialize();
            return global;
        }

        [Fact]
        public void ACalibrationTurnedInTheImageTurnsAndScalesThePlan()
        {
            // The second pixel lies 20 pixels up the image from the first, the world points 10 units along x.
            Vector4 result = AnchorPlan.TransformPlan(new Vector2(40, 20), new Vector4(0, 0, 0.5f, 1f), new Vector4(10, 0, 0.5f, 0f));
            Assert.Equal(0.5f, result.z, 4);
            Assert.Equal(90f, result.w, 3);
        }

        [Fact]
        public void AStationsMiniatureOnThePlanTeleportsThePlayerThereWhenClicked()
        {
            EngineLoop.Reset();
            MainScene.Build();
            EngineLoop.RunFrame();
            VSPlayer player = VSPlayer.Instance;
            Transform head = player.GetMainVrCamera().transform;
            head.localPosition = new Vector3(0.2f, 1.7f, 0f);
            Set(player, "m_vrMainCamera", head.GetComponent<Camera>());
            var miniature = Make<MiniaturePlanPovBehaviour>("Station miniature", m => m.gameObject.AddComponent<MeshRenderer>());
            miniature.node = new UserDefinedPOI(new Vector3(5f, 1.7f, 5f), Vector3.forward, 60f);
            try
            {
                miniature.OnRaycastHoverClick(default);
                Assert.True(Vector3.Distance(new Vector3(4.8f, 0f, 5f), player.transform.position) < 1e-4f); // the head lands on the station
                Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
            }
            finally
            {
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }
    }
}
