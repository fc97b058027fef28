using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using ReadyPlayerMe;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using UnityEngine;
using VS.Util;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Script.Avatars;
using Script.IHM.Desktop.Toolbar;
using UnityEngine.UI;
using VS.Interaction;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Avatars behind the licence gate: the main scene's player, and AvatarManager initialised as the
    /// program does after the gate, on avatar folders of this test.
    /// </summary>
    public class AvatarTests : IDisposable
    {
        private readonly string m_root = Directory.CreateTempSubdirectory("avatars-").FullName;

        public AvatarTests()
        {
            PlayerTests.ForgetSingletons(inputManager: false);
            EngineLoop.Reset();
        }

        public void Dispose() => Directory.Delete(m_root, true);

        /// <summary>A half-bodied avatar as a .glb in this folder: its node tree (the skinned mesh, the head with its eyes, the hands).</summary>
        internal static string HalfBodyModel(string folder, string name) => Glb(folder, name,
            new { name = "Armature", children = new[] { 1, 7 } },
            new { name = "Hips", translation = new[] { 0f, 1f, 0f }, children = new[] { 2, 5, 6 } },
            new { name = "Head", translation = new[] { 0f, 0.6f, 0f }, children = new[] { 3, 4 } },
            new { name = "LeftEye", translation = new[] { 0.03f, 0.05f, 0.1f } },
            new { name = "RightEye", translation = new[] { -0.03f, 0.05f, 0.1f } },
            new { name = "LeftHand", translation = new[] { 0.3f, 0.2f, 0f } },
            new { name = "RightHand", translation = new[] { -0.3f, 0.2f, 0f } },
            new { name = "Wolf3D_Avatar", mesh = 0, skin = 0 });

        /// <summary>A full-bodied avatar as a .glb: the spine up to the head with its eyes, and the left leg down to the toes.</summary>
        private string FullBodyModel(string name) => Glb(m_root, name,
            new { name = "Armature", children = new[] { 1, 11 } },
            new { name = "Hips", translation = new[] { 0f, 1f, 0f }, children = new[] { 2, 8 } },
            new { name = "Spine", translation = new[] { 0f, 0.1f, 0f }, children = new[] { 3 } },
            new { name = "Spine1", translation = new[] { 0f, 0.15f, 0f }, children = new[] { 4 } },
            new { name = "Spine2", translation = new[] { 0f, 0.15f, 0f }, children = new[] { 5 } },
            new { name = "Head", translation = new[] { 0f, 0.3f, 0f }, children = new[] { 6, 7 } },
            new { name = "LeftEye", translation = new[] { 0.03f, 0.05f, 0.1f } },
            new { name = "RightEye", translation = new[] { -0.03f, 0.05f, 0.1f } },
            new { name = "LeftUpLeg", translation = new[] { 0.1f, 0f, 0f }, children = new[] { 9 } },
            new { name = "LeftLeg", translation = new[] { 0f, -0.5f, 0f }, children = new[] { 10 } },
            new { name = "LeftToes", translation = new[] { 0f, -0.45f, 0.1f } },
            new { name = "Wolf3D_Avatar", mesh = 0, skin = 0 });

        private static string Glb(string folder, string name, params object[] nodes)
        {
            var json = JsonConvert.SerializeObject(new { scene = 0, scenes = new[] { new { nodes = new[] { 0 } } }, nodes });
            byte[] chunk = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
            var glb = new MemoryStream();
            var writer = new BinaryWriter(glb);
            writer.Write(Encoding.ASCII.GetBytes("glTF"));
            writer.Write(2u);
            writer.Write((uint)(20 + chunk.Length));
            writer.Write((uint)chunk.Length);
            writer.Write(0x4E4F534Au);
            writer.Write(chunk);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, glb.ToArray());
            return path;
        }

        /// <summary>The main scene's player started in VR or on desktop (its rig on), its cameras at a standing user's height.</summary>
        internal static void PlayerRig(VSPlayer player, bool vr)
        {
            player.rigSteamVR.SetActive(vr);
            player.rig2DFallback.SetActive(!vr);
            player.GetMainDesktopCamera().transform.localPosition = new Vector3(0, 1.7f, 0);
            player.GetMainVrCamera().transform.localPosition = new Vector3(0, 1.6f, 0);
            EquipmentTests.Set(player, "m_currentCameraMode", vr ? 0 : 1);
        }

        /// <summary>The main scene, its player started in VR (or on desktop) and standing at the origin, its hands put aside.</summary>
        internal static VSPlayer StandingPlayer(bool vr = true)
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            PlayerRig(player, vr);
            // The start parks the player away until a project is loaded: it stands at the origin here.
            EngineLoop.RunFrame();
            player.transform.position = Vector3.zero;
            foreach (Hand hand in player.hands) hand.transform.position = new Vector3(0f, 10f, 0f);
            return player;
        }

        private AvatarManager Avatars(bool vr = false)
        {
            GlobalManager global = MainScene.Build();
            PlayerRig(VSPlayer.Instance, vr);
            EngineLoop.RunFrames(2);
            AvatarManager avatars = global.AvatarManager;
            EquipmentTests.Set(avatars, "m_mainCustomFolderAssetPath", Path.Combine(m_root, "ReadyPlayerMe"));
            EquipmentTests.Set(avatars, "m_mainPredefinedFolderAssetPath", Path.Combine(m_root, "RPM"));
            avatars.Initialize();
            return avatars;
        }

        [Fact]
        public void AnAvatarImportedFromALocalFileIsSavedWithItsMetadataAndWornByThePlayer()
        {
            AvatarManager avatars = Avatars();
            string chosen = null;
            avatars.OnAvatarChosen += url => chosen = url;
            GameObject loaded = null;
            avatars.ImportAvatarFromLocalFileAndSaveAt(HalfBodyModel(m_root, "64f1a.glb"), null, "Alice", null, (go, meta) => loaded = go);
            EngineLoop.RunFrames(2);

            // Saved under the custom half-bodied avatars, by its name: the model, its metadata and its key.
            string saved = Path.Combine(m_root, "ReadyPlayerMe", "Custom", "HalfBodied", "Alice");
            Assert.True(File.Exists(Path.Combine(saved, "64f1a.glb")));
            Assert.Equal(BodyType.HalfBody, JsonConvert.DeserializeObject<AvatarMetadata>(File.ReadAllText(Path.Combine(saved, "metaData.json"))).BodyType);
            Assert.Equal("https://api.readyplayer.me/v1/avatars/64f1a.glb", chosen);
            Assert.Contains(chosen, File.ReadAllText(Path.Combine(saved, "Extra.json")));
            Assert.Equal(saved.Replace('\\', '/'), avatars.AvatarFinderDictionary[chosen].Replace('\\', '/'));

            // The player wears it: its head 10 cm under and behind the desktop camera, its hands set beside it.
            Assert.Equal("UsersAvatar", loaded.name);
            Transform camera = VSPlayer.Instance.hmdTransform;
            Transform head = loaded.transform.FindDeepChild("Head");
            Assert.True(Vector3.Distance(camera.position - new Vector3(0, 0.1f, 0.1f), head.position) < 1e-4f);
            Assert.Equal(new Vector3(0.25f, 0, 0), loaded.transform.FindDeepChild("RightHand").localPosition);
            // The desktop body collider goes with the avatar.
            Assert.Same(loaded.transform, VSPlayer.Instance.BodyCollider.transform.parent);
        }

        [Fact]
        public void InVrTheHeadControllerKeepsTheAvatarsEyesAtTheHeadsetAndTurnsItsBodyAfterTheHead()
        {
            AvatarManager avatars = Avatars(vr: true);
            GameObject loaded = null;
            avatars.ImportAvatarFromLocalFileAndSaveAt(HalfBodyModel(m_root, "64f1a.glb"), null, "Alice", null, (go, meta) => loaded = go);
            EngineLoop.RunFrames(2);
            Transform head = loaded.transform.FindDeepChild("Head");
            Assert.NotNull(head.GetComponent<AvatarHeadController>());
            Transform headset = VSPlayer.Instance.hmdTransform;
            Vector3 Eyes() => (head.Find("LeftEye").position + head.Find("RightEye").position) / 2;
            Assert.True(Vector3.Distance(headset.position - headset.forward * 0.05f, Eyes()) < 1e-4f);
            // The hands go to the player's hand targets.
            Assert.Equal(Vector3.zero, VSPlayer.Instance.VrIkRightArmTarget.Find("RightHand").localPosition);
            Assert.Null(loaded.transform.FindDeepChild("RightHand"));
            // The player's VR hands are drawn by the avatar's: each hand's render model is on its arm.
            foreach (VSHand hand in new[] { VSPlayer.Instance.leftHand, VSPlayer.Instance.rightHand })
                Assert.NotNull(hand.RenderModelInstance.GetComponent<Script.Avatars.SteamVrOverride.VsRenderModel>());

            // The head is turned (as its aim constraint does, every frame): by 20 degrees the body stays, by 90 it follows.
            void TurnHead(float yaw, int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    head.rotation = Quaternion.Euler(0, yaw, 0);
                    EngineLoop.RunFrame();
                }
            }
            TurnHead(20, 30);
            Assert.Equal(0f, loaded.transform.eulerAngles.y, 3);
            TurnHead(90, 120);
            Assert.Equal(90f, loaded.transform.eulerAngles.y, 1);
            Assert.True(Vector3.Distance(headset.position - headset.forward * 0.05f, Eyes()) < 1e-3f);
        }

        [Fact]
        public void AWebAvatarCantBeFetchedHereAndAFileThatIsNoGlbIsRefused()
        {
            AvatarManager avatars = Avatars();
            GameObject loaded = null;
            avatars.ImportAvatarAndSaveAt("https://models.readyplayer.me/64f1a.glb", null, "Bob", null, (go, meta) => loaded = go);
            string model = HalfBodyModel(m_root, "64f1a.gltf");
            avatars.ImportAvatarFromLocalFileAndSaveAt(model, null, "Carl", null, (go, meta) => loaded = go);
            EngineLoop.RunFrames(2);

            Assert.Null(loaded);
            Assert.Empty(Directory.GetFiles(Path.Combine(m_root, "ReadyPlayerMe"), "*", SearchOption.AllDirectories));
            Assert.Null(GameObject.Find("UsersAvatar"));
        }

        [Fact]
        public void AnEmoteOfTheDesktopMenuPlaysOnTheFullBodiedAvatarAndIsNotRestartedWhilePlaying()
        {
            AvatarManager avatars = Avatars();
            avatars.ImportAvatarFromLocalFileAndSaveAt(FullBodyModel("64f1b.glb"), null, "Dan", null, null);
            var wave = new AnimationClip { name = "Wave" };
            var emotes = ScriptableObject.CreateInstance<EmotesResources>();
            EquipmentTests.Set(emotes, "m_emotes", new List<EmoteStruct> { new EmoteStruct { AnimationClip = wave } });
            // The menu's button prefab (an asset, out of the scene's life): its image, and the border image as its third child.
            var button = new GameObject("Emote button", typeof(RectTransform), typeof(Image));
            foreach (string part in new[] { "Icon", "Label", "Border" })
                new GameObject(part, typeof(RectTransform), typeof(Image)).transform.SetParent(button.transform, false);
            button.transform.SetParent(new GameObject("Prefabs").transform, false);
            button.transform.parent.gameObject.SetActive(false);
            var menu = EquipmentTests.Make<DesktopEmotesMenu>("Emotes menu", m =>
            {
                EquipmentTests.Set(m, "m_emotesResources", emotes);
                EquipmentTests.Set(m, "m_emoteItemPrefab", button.AddComponent<DesktopEmoteItem>());
            });
            EngineLoop.RunFrame(0.5f);

            // The avatar stands in its desktop controller's first state.
            Animator animator = VSPlayer.Instance.AvatarAnimator;
            Assert.Same(animator, GameObject.Find("UsersAvatar").GetComponent<Animator>());
            Assert.Equal("Idle", animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);

            DesktopEmoteItem item = menu.GetComponentInChildren<DesktopEmoteItem>();
            item.PlayAnimation();
            EngineLoop.RunFrames(2);
            Assert.Same(wave, animator.GetCurrentAnimatorClipInfo(0)[0].clip);
            // Pressed again while the emote plays (half a second later): it is not restarted.
            EngineLoop.RunFrame(0.5f);
            item.PlayAnimation();
            Assert.Same(wave, animator.GetCurrentAnimatorClipInfo(0)[0].clip);

            // The desktop rig switched off and on again (as on a trip to VR and back): the desktop camera keeps the avatar.
            VSPlayer.Instance.rig2DFallback.SetActive(false);
            VSPlayer.Instance.rig2DFallback.SetActive(true);
            EngineLoop.RunFrame();
            Assert.True(animator);
        }

    }
}
