using System.Linq;
using Script.General.Managers;
using Script.Tools.Ecrans;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The screens tool: a grid of screen panels, each showing the API camera chosen in its list.</summary>
    public class ScreensTests
    {
        [Fact]
        public void TheScreensShowTheChosenQuantityAndAPanelStreamsTheApiCameraChosenInItsList()
        {
            InfoBubbleTests.Scene();
            Script.NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras.Clear(); // the other users of earlier programs' rooms (a new program starts without)
            APIManager api = GlobalManager.Instance.APIManager;
            var workspace = new ApiWorkspace();
            workspace.Initialize("Session", null);
            workspace.ApiObjectHolder = new GameObject("Session");
            api.CurrentApiWorkspace = workspace;
            var apiCamera = Make<APICamera>("Door camera", c =>
            {
                Set(c, "m_camera", c.gameObject.AddComponent<Camera>());
                Set(c, "m_originalMaterial", new Material(Shader.Find("Unlit/Texture")));
                Set(c, "m_imagePreview", new GameObject("Camera's own preview").AddComponent<RawImage>());
            });
            apiCamera.ToItem().Name = "Porte";
            long id = api.RegisterNewObject(apiCamera, workspace);
            EngineLoop.RunFrame();

            var menu = ToolBoxTests.OpenTool<EcransMenu>("Ecrans");
            var grid = menu.GetComponentInChildren<GridLayoutGroup>();
            var quantity = menu.transform.Find("dropDownSelectionQuantityEcrans").GetComponent<TMP_Dropdown>();

            var screens = grid.GetComponentsInChildren<PanelEcranPrefabBehaviour>(true);
            Assert.Equal(9, screens.Length);
            Assert.Single(screens, s => s.gameObject.activeSelf);
            quantity.value = 1;
            menu.OnDropDownSelectionQuantityEcrans();
            Assert.Equal(4, screens.Count(s => s.gameObject.activeSelf));
            Assert.Equal(new Vector2(144, 90), grid.cellSize);
            Assert.Equal(Vector3.one * 0.5f, screens[0].transform.localScale);

            // The panel's list: no camera, the user, then the scene's cameras.
            var cameras = (TMP_Dropdown)typeof(PanelEcranPrefabBehaviour).GetField("m_dropDownSelectedCamera", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screens[0]);
            Assert.Equal(new[] { "NA", "User", id + " : Porte" }, cameras.options.Select(o => o.text));
            cameras.value = 2;
            screens[0].OnDropDownCameraChange();
            var preview = screens[0].transform.Find("imagePreview").GetComponent<RawImage>();
            Assert.True(preview.gameObject.activeSelf);
            Assert.Same(apiCamera.GetMaterialImagePreview(), preview.material);
            screens[0].OnSliderCameraFov(30);
            Assert.Equal(30, apiCamera.Fov);

            // Enlarged, the panel is alone and the quantity is locked; back, the grid returns.
            screens[0].BtnFocus();
            Assert.Single(screens, s => s.gameObject.activeSelf);
            Assert.False(quantity.interactable);
            Assert.Equal(new Vector2(290, 180), grid.cellSize);
            screens[0].BtnFocus();
            Assert.Equal(4, screens.Count(s => s.gameObject.activeSelf));

            // 'User': the user's own view, at the user's camera as the manager runs behind the gate.
            ApiTests.RunFramesUntil(api, () => api.PlayerApiCamera && api.PlayerApiCamera.transform.position == Script.VSPlayer.Instance.GetCurrentCameraTransform().position);
            cameras.value = 1;
            screens[0].OnDropDownCameraChange();
            Assert.Same(api.PlayerApiCamera.GetMaterialImagePreview(), preview.material);

            cameras.value = 0;
            screens[0].OnDropDownCameraChange();
            Assert.False(preview.gameObject.activeSelf);

            // Another user's camera whose player the room does not list keeps its place, so the scene's camera is still
            // the one chosen at its own place.
            var otherUser = Make<APICamera>("Other user's camera");
            Script.NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras.Add(otherUser);
            api.OnChangeToListSavableObject();
            string[] listed = cameras.options.Select(o => o.text).ToArray();
            cameras.value = 3;
            screens[0].OnDropDownCameraChange();
            Script.NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras.Remove(otherUser);
            Assert.Equal(new[] { "NA", "User", "?", id + " : Porte" }, listed);
            Assert.Same(apiCamera.GetMaterialImagePreview(), preview.material);
        }
    }
}
