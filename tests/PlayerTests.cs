using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RootMotion.FinalIK;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.Network.Voice;
using Script.UserMovement;
using TMPro;
using UnityEngine;
using Valve.VR;
using VS.Util;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The player rig of the main scene: its start in desktop or VR, the licence's desktop flag and the headset.</summary>
    public class PlayerTests : IDisposable
    {
        // The user's avatar history, which earlier tests' avatars fill: each test here is a first connection (no last avatar).
        private readonly string m_avatarHistory = Path.Combine(SessionManager.MyDocuments, "Visu", "Avatars", "AvatarTraceability.txt");
        private readonly string[] m_previousHistory;

        public PlayerTests()
        {
            if (File.Exists(m_avatarHistory))
            {
                m_previousHistory = File.ReadAllLines(m_avatarHistory);
                File.Delete(m_avatarHistory);
            }
            EngineLoop.Reset();
            // Singletons and static events of the players and managers an earlier test built.
            ForgetSingletons();
            ForgetPlayerEvents();
            IHMManager.Instance = null;
        }

        /// <summary>The singletons of the player, the notification overlay, the licence gate and (unless told not to) the input manager that an earlier test built.</summary>
        internal static void ForgetSingletons(bool inputManager = true)
        {
            foreach (Type singleton in new[] { typeof(NotificationManager), typeof(VSPlayer), typeof(LicenseGlobalManager), typeof(InputManager) }.Take(inputManager ? 4 : 3))
                singleton.GetField(singleton == typeof(NotificationManager) ? "_notificationManager" : "_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>The player's static events, which the objects of earlier tests subscribed to (a new program starts without).</summary>
        internal static void ForgetPlayerEvents()
        {
            foreach (FieldInfo e in typeof(VSPlayer).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.FieldType == typeof(UnityEngine.Events.UnityAction)))
                e.SetValue(null, null);
        }

        public void Dispose()
        {
            if (m_previousHistory != null) File.WriteAllLines(m_avatarHistory, m_previousHistory);
            else File.Delete(m_avatarHistory);
            InputManager.ActivateAllDesktopInput(true);
            SteamVR.initializedState = SteamVR.InitializedStates.None;
            ForgetPlayerEvents();
            IHMManager.Instance = null;
        }

        [Fact]
        public void WithoutSteamVRThePlayerStartsOnDesktopAndWithoutTheLicencesDesktopFlagDesktopIsDisabledAndTheUserTold()
        {
            GlobalManager global = MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            EngineLoop.RunFrame();
            // Behind the gate, the user manager initializes the player (the licence stand-in refuses: no desktop flag).
            player.Initialize();
            EngineLoop.RunFrames(7, 1f);

            Assert.False(player.IsVRMode());
            Assert.True(player.rig2DFallback.activeSelf);
            Assert.False(player.rigSteamVR.activeSelf);
            Assert.Same(player.GetMainDesktopCamera().transform, player.hmdTransform);
            Assert.Same(player.GetMainDesktopCamera().transform, player.audioListener.parent); // the sounds are heard from the desktop camera
            // No headset: the user is told (the notification waits in the queue of the GlobalManager, switched
            // off since), then the desktop is refused by the licence.
            NotificationManager.Get().TryEmptyQueue();
            Assert.Contains(Object.FindObjectsOfType<NotificationBehaviour>(true), n => n.Text.text == "CantUseVRCheckIfHMDConnected");
            Assert.False(InputManager.MoveInputActivated);
            Assert.False(player.GetMainDesktopCamera().GetComponent<VSFallBackCameraController>().enabled);
            Assert.False(player.GetDesktopOverlayCamera().enabled);
            GameObject noDesktop = Object.FindObjectOfType<LoadingScreenNoLicenseDesktop>(true).gameObject;
            Assert.True(noDesktop.activeSelf);
            Assert.Equal("NoDesktopModeChangeToVRMode", noDesktop.GetComponentInChildren<TextMeshProUGUI>(true).text);
            Assert.False(global.gameObject.activeSelf);
            // A first connection: the player wears the stock avatar (full-bodied), the avatar picker before it, and its start ends.
            Assert.Equal("https://api.readyplayer.me/v1/avatars/stock.glb", global.AvatarManager.LastAvatarLoaderInstance.LastAvatarPath);
            Assert.Same(GameObject.Find("UsersAvatar"), player.AvatarAnimator.gameObject);
            Assert.NotNull(GameObject.Find("Avatar picker(Clone)"));
            Assert.True(player.IsInitialized);
        }

        [Fact]
        public void TheStockAvatarsHandsAreMappedWhenTheUserSwitchesToVr()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            EngineLoop.RunFrame();
            player.Initialize();
            EngineLoop.RunFrames(7, 1f);

            // The stock avatar that a first connection wears on desktop is rigged again in VR: each hand's skeleton maps the hand and its fingers' bones.
            player.SwitchBetweenVrAndDesktop();
            EngineLoop.RunFrames(2);
            foreach (string side in new[] { "Left", "Right" })
            {
                var skeleton = player.AvatarAnimator.transform.FindDeepChild(side + "Hand").GetComponent<Script.Avatars.SteamVrOverride.VsSteamVrBehaviourSkeleton>();
                Assert.Equal(side + "Hand", skeleton.wrist.name);
                Assert.Equal(side + "HandPinky4", skeleton.pinkyTip.name);
            }
        }

        [Fact]
        public void TheFullBodyAvatarIsScaledToTheUsersHeightWithItsFeetOnTheFloor()
        {
            MainScene.Build();
            // Toes to head 1.6, head to eye 0.1 (twice, for the top of the skull): the avatar measures 1.8.
            var avatar = new GameObject("Avatar", typeof(Animator));
            Transform Bone(string name, Transform parent, float y)
            {
                var bone = new GameObject(name).transform;
                bone.SetParent(parent, false);
                bone.localPosition = new Vector3(0f, y, 0f);
                return bone;
            }
            Bone("LeftLeg", avatar.transform, 0.9f);
            Bone("LeftToes", avatar.transform, 0f);
            Bone("LeftEye", Bone("Head", avatar.transform, 1.6f), 0.1f);
            VSPlayer player = VSPlayer.Instance;
            EquipmentTests.Set(player, "m_currentAvatar", avatar);
            EquipmentTests.Set(player, "m_avatarAnimator", avatar.GetComponent<Animator>());
            avatar.transform.SetParent(player.transform, false);
            avatar.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            int described = 0;
            player.OnUserDescriptionChanged += () => described++;

            player.UserHeight = 1.62f;
            EngineLoop.RunFrames(2);
            Assert.Equal(0.9f, avatar.transform.localScale.y, 4);
            Assert.Equal(0f, avatar.transform.localPosition.y);
            Assert.Equal(1, described);

            // A height out of bounds leaves the avatar as it is.
            player.UserHeight = 12f;
            EngineLoop.RunFrames(2);
            Assert.Equal(0.9f, avatar.transform.localScale.y, 4);
        }

        [Fact]
        public void TakingTheHeadsetOffIdlesTheAvatarAndPuttingItBackOnDrivesItAgain()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            SteamVR_Action_Boolean headset = player.headsetOnHead;
            var avatar = new GameObject("Avatar", typeof(Animator), typeof(VRIK));
            EquipmentTests.Set(player, "m_currentAvatar", avatar);
            EquipmentTests.Set(player, "m_avatarAnimator", avatar.GetComponent<Animator>());
            EquipmentTests.Set(player, "m_vrIkAvatar", avatar.GetComponent<VRIK>());
            SteamVR.initializedState = SteamVR.InitializedStates.InitializeSuccess;
            headset.SetStatePowerwall(SteamVR_Input_Sources.Head, true);
            EngineLoop.RunFrames(2);
            Assert.True(avatar.GetComponent<VRIK>().enabled);

            headset.SetStatePowerwall(SteamVR_Input_Sources.Head, false);
            EngineLoop.RunFrame();
            Assert.False(avatar.GetComponent<VRIK>().enabled);
            headset.SetStatePowerwall(SteamVR_Input_Sources.Head, true);
            EngineLoop.RunFrame();
            Assert.True(avatar.GetComponent<VRIK>().enabled);

            // Without SteamVR the headset is not read.
            SteamVR.initializedState = SteamVR.InitializedStates.InitializeFailure;
            headset.SetStatePowerwall(SteamVR_Input_Sources.Head, false);
            EngineLoop.RunFrame();
            Assert.True(avatar.GetComponent<VRIK>().enabled);
        }
    }
}
