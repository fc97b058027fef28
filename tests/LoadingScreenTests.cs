/*
 * Follows the main scene's loading screen through a point cloud load. The Initialization Camera
 * stays on and the percent text reads "0.00%" until PointCloudManager reports that it is loaded,
 * and then a finalising message shows. After further frames the player's desktop and VR cameras
 * come on and LoadingImage hides. xUnit creates a new instance for each test, so each gets its own
 * temp folder. Dispose restores the streaming assets path and deletes that folder.
 */
using System;
using System.IO;
using Script.General.Managers;
using Script.Interaction.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The main scene's loading screen while the point cloud loads, behind the licence gate.</summary>
    public class LoadingScreenTests : IDisposable
    {
        /// <summary>
        /// Captured at construction so that Dispose can restore it after a test overrides it.
        /// </summary>
        private readonly string m_streamingAssets = Application.streamingAssetsPath;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance has its own
        /// folder name.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "loading-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Application.streamingAssetsPath = m_streamingAssets;
            if (Directory.Exists(m_folder)) Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TheLoadingScreenShowsTheCloudsRatioThenSwitchesToTheUserCameras()
        {
            EngineLoop.Reset();
            // Redirects the streaming assets path into m_folder, which Dispose deletes before
            // restoring the original path.
            Application.streamingAssetsPath = Path.Combine(m_folder, "StreamingAssets");
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrame();
            Camera Camera(string name) => GameObject.Find(name).GetComponent<Camera>();
            Camera initialization = Camera("LoadingImage/Initialization Camera"), desktop = Script.VSPlayer.Instance.GetMainDesktopCamera();
            GameObject loading = GameObject.Find("LoadingImage");
            TMP_Text percent = GameObject.Find("LoadingImage/Progress bar/Percent").GetComponent<TMP_Text>();
            Assert.True(initialization.enabled);
            Assert.False(desktop.enabled);

            PointCloudManager manager = global.PointcloudManager;
            manager.IsCameraHasToBeInitialized = false;
            manager.Run();
            try
            {
                // OctreeFolder.Write creates the cloud under m_folder and hands Initialize what it
                // returns.
                manager.Initialize(OctreeFolder.Write(Path.Combine(m_folder, "cloud")));
                // Forty engine frames without any manager update leave the progress at "0.00%" and
                // the desktop camera off.
                EngineLoop.RunFrames(40);
                Assert.Equal("0.00%", percent.text);
                Assert.False(desktop.enabled);

                // The manager's updates end the load (the static levels are read at once).
                for (int i = 0; i < 100 && !manager.IsLoaded; i++)
                {
                    try { manager.Update(); }
                    catch (Exception e) { Debug.LogException(e); } // as the engine logs an Update that throws
                    System.Threading.Thread.Sleep(2);
                }
                Assert.True(manager.IsLoaded);
                EngineLoop.RunFrames(40);
                Assert.Equal("Ouverture en cours de finalisation...", percent.text);
                Assert.False(desktop.enabled);

                // 3 * 60 = 180 frames, after which the cameras have switched and the loading image
                // is hidden.
                EngineLoop.RunFrames(3 * 60);
                Assert.False(initialization.enabled);
                Assert.True(desktop.enabled && Script.VSPlayer.Instance.GetMainVrCamera().enabled);
                Assert.False(loading.activeSelf);
                Assert.True(LaunchingBehaviour.InitialLoadingEnded);
            }
            finally
            {
                // Quit sits in finally so the manager is stopped even when an assertion above
                // fails.
                manager.Quit();
            }
        }

        [Fact]
        public void WithoutACloudInTheProjectTheUserCamerasComeOnAtOnce()
        {
            EngineLoop.Reset();
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrame();
            Camera desktop = Script.VSPlayer.Instance.GetMainDesktopCamera();
            Assert.False(desktop.enabled);

            // With no cloud in the project, IsReadyForInitialization returns false, and that call
            // alone turns the desktop camera on and hides LoadingImage, as the next assertions
            // show.
            Assert.False(global.PointcloudManager.IsReadyForInitialization());
            Assert.True(desktop.enabled);
            Assert.False(GameObject.Find("LoadingImage")); // hidden
        }
    }
}
