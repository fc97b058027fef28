using System;
using System.IO;
using System.Reflection;
using Script.Pov.IO;
using Script.General.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The white room's miniature of the project's point cloud, behind the licence gate.</summary>
    public class CloudMiniatureTests : IDisposable
    {
        private readonly string m_streamingAssets = Application.streamingAssetsPath;
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "cloud-miniature-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Application.streamingAssetsPath = m_streamingAssets;
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TheMiniatureShowsTheCloudCentredWithTheFirstFloorAtItsOrigin()
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = Path.Combine(m_folder, "StreamingAssets");
            GlobalManager global = MainScene.Build();
            PointCloudManager manager = global.PointcloudManager;
            manager.IsCameraHasToBeInitialized = false;
            manager.Run();
            try
            {
                // The octree's box runs from (-4, 0, 0) to (0, 4, 4); the first floor starts at 3 m.
                manager.Initialize(OctreeFolder.Write(Path.Combine(m_folder, "cloud")));
                string project = Path.Combine(m_folder, "project");
                Directory.CreateDirectory(Path.Combine(project, "DATA"));
                File.WriteAllText(Path.Combine(project, "DATA", "Site_Structure.xml"),
                    "<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>" +
                    "<SiteNode><name>Level 1</name><path>N1</path><Map><mapAltitudeMin>3</mapAltitudeMin></Map></SiteNode>" +
                    "<SiteNode><name>Level 0</name><path>N0</path><Map><mapAltitudeMin>0</mapAltitudeMin></Map></SiteNode>" +
                    "</SiteStructure>");
                // The window-title hook calls Windows (user32/Kernel32) when a project is read: no such window here.
                typeof(ProjectRoot).GetField(nameof(ProjectRoot.OnProjectRootCreated), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                Assert.True(global.TourManager.ReadProject(project));

                var miniature = new GameObject("Cloud miniature").AddComponent<WhiteRoomCloudMiniature>();
                miniature.transform.position = new Vector3(10, 1, 0);
                EngineLoop.RunFrame();

                // The miniature's own octree context, named after its scoring type, under the miniature.
                Transform holder = miniature.transform.Find("Octree_Miniature");
                Assert.True(holder.TransformPoint(new Vector3(-2, 3, 2)) == miniature.transform.position);
            }
            finally
            {
                manager.Quit();
            }
        }
    }
}
