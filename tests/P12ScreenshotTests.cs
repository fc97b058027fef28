using System;
using System.IO;
using System.Linq;
using Script.General.Managers;
using Script.POI;
using UnityEngine;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>The camera tool's shots and points of interest, and the desktop screenshots.</summary>
    public class P12ScreenshotTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateTempSubdirectory("p12-shots-").FullName;

        public void Dispose() => Directory.Delete(m_folder, true);

        /// <summary>PNG width and height, read from its header.</summary>
        internal static (int width, int height) PngSize(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            int Read(int at) => (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
            return (Read(16), Read(20));
        }

        [Fact]
        public void TheCameraToolWritesItsViewCroppedToAPngInTheScreenshotsFolder()
        {
            P12InfoBubbleTests.Scene();
            Set(GlobalManager.Instance.SessionManager, "CurrentDE", new DirectoryInfo(m_folder));
            var camera = new GameObject("Tool camera").AddComponent<Camera>();
            camera.targetTexture = new RenderTexture(200, 100, 24);
            var message = new GameObject("Open the folder");
            message.SetActive(false);
            var tool = Make<ScreenshotBehaviour>("Camera tool", s =>
            {
                Set(s, "m_mainCamera", camera);
                Set(s, "m_openFolderMsg", message);
            });
            var pile = P12InfoBubbleTests.Notifications(temporary: false);

            tool.Screenshot();
            tool.Screenshot(); // refused: the first is still being taken
            EngineLoop.RunFrame();

            string file = Assert.Single(Directory.GetFiles(Path.Combine(m_folder, "Exports", "Screenshots"), "*.png"));
            Assert.Contains("_screen_" + DateTime.Now.ToString("yyyy-MM-dd"), Path.GetFileName(file)); // in the welcome room
            Assert.Equal((180, 50), PngSize(file)); // 5% off each side, 25% off top and bottom
            Assert.True(message.activeSelf); // first shot: the folder's message
            Assert.Contains(Path.GetFileName(file), pile.Single().Text);
            P12InfoBubbleTests.NotificationsOff();
        }

        [Fact]
        public void TheCameraToolAddsAPointOfInterestWhereItLooksToTheTour()
        {
            string project = Directory.CreateDirectory(Path.Combine(m_folder, "project")).FullName;
            GlobalManager global = P11KeyPlanTests.Start(project);
            EngineLoop.RunFrames(2);
            var camera = new GameObject("Tool camera").AddComponent<Camera>();
            camera.fieldOfView = 40;
            camera.transform.position = new Vector3(1, 2, 3);
            camera.transform.rotation = Quaternion.Euler(0, 90, 0);
            var tool = camera.gameObject.AddComponent<ScreenshotBehaviour>();
            Assert.DoesNotContain(global.TourManager.AllPointsOfInterest, p => p is UserDefinedPOI);

            tool.CreateNewPoI();

            var poi = (UserDefinedPOI)Assert.Single(global.TourManager.AllPointsOfInterest, p => p is UserDefinedPOI);
            Assert.Equal(new Vector3(1, 2, 3), poi.Position);
        }
    }
}
