/*
 * Tests for the camera tool, the desktop screenshot, the zoom camera and the magnifier, each run
 * in a scene driven frame by frame through EngineLoop. Each test builds its scene with helpers
 * from other test classes, fills the behaviours' private fields through Set and Make, runs frames,
 * and then checks the written PNG files, the component states and the camera settings. Every
 * instance gets its own temporary folder, used as the session's current directory, and Dispose
 * deletes it. PngSize reads the pixel size of the written images. Tests that change global state,
 * such as the screen size or the application mode, put it back before they end.
 */
using System;
using System.IO;
using System.Linq;
using Script;
using Script.General.Managers;
using Script.POI;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The camera tool's shots and points of interest, and the desktop screenshots.</summary>
    public class ScreenshotTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder prefixed
        /// "shots-".
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("shots-").FullName;

        /// <summary>
        /// The delete is recursive because the tools create Exports/Screenshots under this folder.
        /// </summary>
        public void Dispose() => Directory.Delete(m_folder, true);

        /// <summary>PNG width and height, read from its header.</summary>
        internal static (int width, int height) PngSize(string file)
        {
            // The whole file is read, although only the first 24 bytes are used.
            byte[] bytes = File.ReadAllBytes(file);
            // Builds a big-endian 32-bit integer from four bytes. For example, 00 00 00 B4 gives
            // 180.
            int Read(int at) => (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
            // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and
            // 4-byte type. That puts the width at offset 16 and the height at offset 20.
            return (Read(16), Read(20));
        }

        /// <summary>
        /// The capture finishes on the next frame. While it is pending, a second request writes
        /// nothing.
        /// </summary>
        [Fact]
        public void TheCameraToolWritesItsViewCroppedToAPngInTheScreenshotsFolder()
        {
            InfoBubbleTests.Scene();
            // Points the session's current directory at the temporary folder, so the export lands
            // in m_folder/Exports/Screenshots.
            Set(GlobalManager.Instance.SessionManager, "CurrentDE", new DirectoryInfo(m_folder));
            var tool = ToolBoxTests.OpenTool<ScreenshotBehaviour>("Camera"); // its lens renders 200 x 100 pixels
            GameObject message = tool.transform.Find("openFolderMsg").gameObject;
            var pile = InfoBubbleTests.Notifications(temporary: false);

            // Both calls come before any frame runs, so the single file found afterwards shows
            // that the second call was refused.
            tool.Screenshot();
            tool.Screenshot(); // refused: the first is still being taken
            EngineLoop.RunFrame();

            // Assert.Single also fails if the refused second shot had written a file.
            string file = Assert.Single(Directory.GetFiles(Path.Combine(m_folder, "Exports", "Screenshots"), "*.png"));
            Assert.Contains("_screen_" + DateTime.Now.ToString("yyyy-MM-dd"), Path.GetFileName(file)); // in the welcome room
            // The lens is 200 x 100. Taking 10 pixels off each side leaves 180, and taking 25 off
            // top and bottom leaves 50.
            Assert.Equal((180, 50), PngSize(file)); // 5% off each side, 25% off top and bottom
            Assert.True(message.activeSelf); // first shot: the folder's message
            Assert.Contains(Path.GetFileName(file), pile.Single().Text);
            // Turns notifications off so the next test does not find this test's ones.
            InfoBubbleTests.NotificationsOff();
        }

        /// <summary>
        /// The new point of interest is placed at the position of the hand that holds the tool.
        /// </summary>
        [Fact]
        public void TheCameraToolAddsAPointOfInterestWhereItLooksToTheTour()
        {
            string project = Directory.CreateDirectory(Path.Combine(m_folder, "project")).FullName;
            GlobalManager global = KeyPlanTests.Start(project);
            // Waits up to 5 seconds for the tour to finish reading the project before points are
            // added to it.
            Assert.True(global.TourManager.InitProcess.Wait(5000)); // as the start waits for it
            VSPlayer.Instance.transform.position = Vector3.zero;
            var hand = VSPlayer.Instance.rightHand;
            // The hand is turned 90 degrees about y, but only its position is checked below.
            hand.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            var tool = PaletteTests.TakeTool("CameraToolPrefab", hand).GetComponent<ScreenshotBehaviour>();
            // Precondition: no user-defined point exists yet, so the Single below can only find
            // the one the tool made.
            Assert.DoesNotContain(global.TourManager.AllPointsOfInterest, p => p is UserDefinedPOI);

            tool.CreateNewPoI();

            var poi = (UserDefinedPOI)Assert.Single(global.TourManager.AllPointsOfInterest, p => p is UserDefinedPOI);
            Assert.Equal(new Vector3(1, 2, 3), poi.Position);
        }
            /// <summary>
            /// The interface is hidden while the screen is captured and must be fully restored
            /// afterwards.
            /// </summary>
            [Fact]
        public void TheDesktopScreenshotWritesTheWholeScreenToAPngAndShowsTheInterfaceAgain()
        {
            // Resets the engine loop before the main scene is built, so nothing from an earlier
            // test runs on these frames.
            EngineLoop.Reset();
            MainScene.Build(); // its shared tooltip, hidden with the interface, is the resources asset's
            Set(GlobalManager.Instance.SessionManager, "CurrentDE", new DirectoryInfo(m_folder));
            // Collects every interface object the behaviour hides, so the test can check later
            // that all of them are active again.
            var interfaceParts = new System.Collections.Generic.List<GameObject>();
            // Creates an interface object, with an Image component when image is true, and records
            // it in interfaceParts.
            GameObject Part(string name, bool image = false)
            {
                var part = image ? new GameObject(name, typeof(UnityEngine.UI.Image)) : new GameObject(name);
                interfaceParts.Add(part);
                return part;
            }
            var camera = new GameObject("Desktop camera").AddComponent<Camera>();
            var tool = Make<DesktopScreenshotBehaviour>("Screenshot", s =>
            {
                Set(s, "m_mainCamera", camera);
                Set(s, "m_cameraOverlay", new GameObject("Overlay camera").AddComponent<Camera>());
                Set(s, "m_openFolderMsg", new GameObject("Open the folder"));
                Set(s, "m_desktopToolbar", Part("Toolbar"));
                Set(s, "m_navOptionsUserScreenshotImage", Part("Nav image", true));
                Set(s, "m_navOptionsUserScreenshotImageImage", Part("Nav image image", true));
                Set(s, "m_navOptionsUserScreenshotEmotesMenu", Part("Emotes"));
                Set(s, "m_navOptionsUserScreenshotRemiseAHauteur", Part("Height"));
                Set(s, "m_navOptionsUserScreenshotToggleDesktopNavMode", Part("Nav mode"));
                Set(s, "m_displayOptions", Part("Display options"));
                Set(s, "m_toggleLobbySiteHolder", Part("Lobby"));
            });
            // The screen size is set here so the expected PNG size is known. It goes back to 1920
            // x 1080 at the end.
            Screen.width = 320;
            Screen.height = 200;
            InfoBubbleTests.Notifications(temporary: false);

            tool.TakeAScreenshot();

            string file = Assert.Single(Directory.GetFiles(Path.Combine(m_folder, "Exports", "Screenshots"), "*.png"));
            // The capture is not cropped: 320 x 200 matches Screen.width and Screen.height.
            Assert.Equal((320, 200), PngSize(file)); // the whole screen
            Assert.All(interfaceParts, part => Assert.True(part.activeSelf));
            // interfaceParts[1] is "Nav image". Besides being active again, its Image component
            // must be enabled again.
            Assert.True(interfaceParts[1].GetComponent<UnityEngine.UI.Image>().enabled);
            // The desktop camera is left without a render texture after the capture.
            Assert.Null(camera.targetTexture);
            // Restores the screen size that other tests assume.
            Screen.width = 1920;
            Screen.height = 1080;
            InfoBubbleTests.NotificationsOff();
        }

        /// <summary>
        /// The field of view follows the slider's linear mapping, the zoom buttons stay within 10,
        /// and a miniature switches off its camera and collider.
        /// </summary>
        [Fact]
        public void TheZoomCameraFollowsItsSliderAndAMiniatureNeitherRendersNorIsHit()
        {
            InfoBubbleTests.Scene(vr: true);
            var tool = new GameObject("Zoom tool", typeof(Rigidbody), typeof(Script.Interaction.SelectionSystem.DefaultSelectionnable), typeof(BoxCollider))
                .AddComponent<VS.Interaction.ToolBehaviour>();
            var mapping = new GameObject("Slider mapping").AddComponent<Valve.VR.InteractionSystem.LinearMapping>();
            var slider = new GameObject("Slider").AddComponent<UnityEngine.UI.Slider>();
            slider.maxValue = 20;
            var camera = new GameObject("Zoom camera").AddComponent<Camera>();
            var zoom = Make<SlideCameraFov>("Zoom", z =>
            {
                Set(z, "m_toolBehaviour", tool);
                Set(z, "m_camera", camera);
                Set(z, "m_linearMapping", mapping);
                Set(z, "m_col", tool.GetComponent<Collider>());
                Set(z, "m_slider", slider);
            });
            // The finally block sets the mode back to WHITE_ROOM, so a failed assert does not
            // leave the point-cloud mode for the next test.
            Script.General.AppState.SetApplicationMode(Script.General.AppState.PossibleStates.POINT_CLOUD_MODE); // the zoom starts in the cloud
            try
            {
                mapping.value = 0.25f;
                // The zoom reads the mapping on a frame, so each new value needs RunFrame before
                // the check.
                EngineLoop.RunFrame();
                // A mapping of 0.25 gives a field of view of 97.5, within three decimal places.
                Assert.Equal(97.5f, camera.fieldOfView, 3);
                Assert.True(camera.enabled);
                mapping.value = 1f; // the slider's end: the zoom stops at 130 less its delta of 60
                EngineLoop.RunFrame();
                Assert.Equal(70f, camera.fieldOfView, 3);

                // The slider's maximum is 20, yet two ZoomPlus calls from 9.5 end at 10.
                slider.value = 9.5f;
                zoom.ZoomPlus();
                zoom.ZoomPlus();
                Assert.Equal(10f, slider.value); // the zoom stops at 10 whatever the slider allows
                zoom.ZoomMinus();
                // One ZoomMinus from 10 gives 9, so each step moves the slider by 1.
                Assert.Equal(9f, slider.value);

                // Turns the layer index into its bit in a culling mask.
                int poiLayer = 1 << LayerMask.NameToLayer("Pano_World");
                Assert.NotEqual(0, camera.cullingMask & poiLayer);
                // Toggling the point-of-interest display clears the Pano_World bit from the
                // camera's culling mask.
                zoom.TogglePOIDisplay();
                Assert.Equal(0, camera.cullingMask & poiLayer);

                // Marking the tool as a miniature takes effect on the next frame.
                tool.m_isMiniature = true;
                EngineLoop.RunFrame();
                Assert.False(camera.enabled);
                Assert.False(tool.GetComponent<Collider>().enabled);

                // Into a panorama and back to the cloud: the zoom shows the models there again.
                Script.General.AppState.SetApplicationMode(Script.General.AppState.PossibleStates.PANORAMIC_VIEW_MODE);
                // One frame runs in each mode, so the zoom sees both changes.
                EngineLoop.RunFrame();
                Script.General.AppState.SetApplicationMode(Script.General.AppState.PossibleStates.POINT_CLOUD_MODE);
                EngineLoop.RunFrame();
                Assert.NotEqual(0, camera.cullingMask & 1 << LayerMask.NameToLayer("3D_Models_World"));
            }
            finally
            {
                // Leaves the application in the white room for the next test.
                Script.General.AppState.SetApplicationMode(Script.General.AppState.PossibleStates.WHITE_ROOM);
            }
        }
            /// <summary>
            /// A miniature magnifier neither renders nor builds a cube. A full-size one builds six
            /// faces of 12 x 12 tiles, hidden outside a panorama.
            /// </summary>
            [Fact]
        public void TheMagnifierBuildsItsCubeOfTwelveByTwelveTilesAFaceAndHidesItOutOfThePanoramas()
        {
            InfoBubbleTests.Scene(vr: true);
            // A quad under the test assets serves as the tile prefab that the magnifier copies for
            // every tile.
            var tile = GameObject.CreatePrimitive(PrimitiveType.Quad);
            tile.transform.SetParent(InfoBubbleTests.Assets, false);
            // Builds a magnifier tool with its renderer as a child and fills the renderer's
            // private fields. The miniature flag is set before the renderer is made.
            MagnifierRenderer Magnifier(bool miniature)
            {
                var tool = new GameObject("Magnifier", typeof(Rigidbody), typeof(Script.Interaction.SelectionSystem.DefaultSelectionnable))
                    .AddComponent<VS.Interaction.ToolBehaviour>();
                tool.m_isMiniature = miniature;
                return Make<MagnifierRenderer>("Renderer", m =>
                {
                    Set(m, "m_toolBehaviour", tool);
                    Set(m, "m_rigidbody", tool.GetComponent<Rigidbody>());
                    Set(m, "m_cam", new GameObject("Magnifier camera").AddComponent<Camera>());
                    Set(m, "m_UHDVignettePrefab", tile);
                }, tool.transform);
            }
            // Reads the miniature renderer's private camera through reflection, because the test
            // only holds the renderer.
            var miniatureCamera = (Camera)typeof(MagnifierRenderer).GetField("m_cam", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Magnifier(true));
            EngineLoop.RunFrame();
            Assert.False(miniatureCamera.enabled);
            // A miniature never builds its cube.
            Assert.Null(GameObject.Find("UHDCube"));

            Magnifier(false);
            EngineLoop.RunFrame();
            // Looks through inactive objects too, because the cube is hidden outside a panorama.
            Transform cube = UnityEngine.Object.FindObjectsOfType<Transform>(true).Single(t => t.name == "UHDCube");
            // 6 faces x 12 x 12 tiles = 864 children.
            Assert.Equal(6 * 12 * 12, cube.childCount);
            // Tiles sit one unit apart, so the 12 of a row run from -5.5 to 5.5. The front face
            // lies at z = 6.
            Assert.Equal(new Vector3(-5.5f, 5.5f, 6f), cube.Find("FRONT_0_0").position);
            // The up face lies at y = 6. Its tile 0_11 ends at z = -5.5, and the distance check
            // allows for float rounding.
            Assert.True(Vector3.Distance(new Vector3(5.5f, 6f, -5.5f), cube.Find("UP_0_11").position) < 1e-4f); // the top face, turned up from the front
            Assert.Equal(LayerMask.NameToLayer("UHDZoom"), cube.Find("BACK_3_4").gameObject.layer);
            Assert.False(cube.gameObject.activeSelf); // shown only in a panorama
        }
    }
}
