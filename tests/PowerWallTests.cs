using System;
using System.Reflection;
using DTrack;
using Script;
using Script.CONFIGURATION;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The PowerWall behind the licence gate: the main scene's player on desktop, the PowerWall switched on (and off) by
    /// the configuration menu's PowerWall button, and the DTrack glasses and flystick (a device stand-in driven here)
    /// routed by the DTrack source's hub that the manager puts in the scene.
    /// </summary>
    public class PowerWallTests : IDisposable
    {
        public PowerWallTests()
        {
            PlayerTests.ForgetSingletons(inputManager: false);
            PlayerTests.ForgetPlayerEvents(); // the switches' events, which earlier tests' objects subscribed to
            EngineLoop.Reset();
        }

        // The PowerWall mode is the input manager's static state: it is switched off again, and the player's events forgotten.
        public void Dispose()
        {
            if (InputManager.IsPowerWallMode()) InputManager.SetPowerWallMode(false);
            PlayerTests.ForgetPlayerEvents();
        }

        [Fact]
        public void ThePowerWallButtonSwitchesToVrAndStreamsTheVrCameraAndFollowsTheTrackedGlassesAndFlystick()
        {
            GlobalManager global = MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            AvatarTests.PlayerRig(player, vr: false);
            Camera vrCamera = player.GetMainVrCamera();
            SteamVR_Action_Boolean grip = InputManager.Instance.GrabGrip;
            PowerWallManager powerWall = global.PowerWallManager;
            powerWall.Initialize();
            ConfigurationMenu menu = global.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu();
            menu.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            var label = menu.transform.Find("textButtonPowerWall").GetComponent<TMPro.TMP_Text>();

            // On desktop, the configuration menu's PowerWall button switches the player to VR, then the PowerWall on.
            menu.SwitchDesktopVrPowerWall();
            EngineLoop.RunFrames(70);
            Assert.True(player.IsVRMode() && InputManager.IsPowerWallMode());
            Assert.Equal("PowerWall : ON", label.text);

            var stereo = vrCamera.GetComponent<Stereo3D>();
            Assert.True(stereo.enabled && stereo.S3DEnabled && stereo.SecondScreenActive);
            // The plug-in is fed only from the second start on (the first frames of the script feed it).
            Assert.False(stereo.CallingPluginAtEndOfFrames);
            Assert.Equal(Stereo3D.Method.PowerWallSideBySideHalfFractal, stereo.method);
            Assert.False(stereo.matchUserIPD);
            Assert.Equal(9f, stereo.userIPD);
            Assert.Same(powerWall.PowerwallCamHolder, vrCamera.transform.parent);
            Assert.Same(powerWall.GetWindowContainer(), vrCamera.GetComponent<OffAxisCamera>().windowTransform);

            // The wall's tracker, from the DTrack source the manager put in the scene: its hub routes the glasses and the flystick.
            var tracker = GameObject.Find("TSH_PowerWall_Root/DTrack source(Clone)");
            var glasses = tracker.GetComponent<DTrackReceiver6Dof>();
            var flystick = tracker.GetComponent<DTrackReceiverFlystick>();

            glasses.bodyPartTransformUpdateEvent.Invoke((int)EPowerwallBodyParts.Glasses, new Vector3(0.2f, 1.7f, -0.5f), Quaternion.identity);
            Assert.Equal(new Vector3(0.2f, 1.7f, -0.5f), powerWall.PowerwallCamHolder.localPosition);
            // The hand that the flystick does not hold rests beside the user, under the glasses.
            Assert.Equal(new Vector3(0.45f, 1.25f, -0.25f), player.rightHand.transform.localPosition);

            flystick.flystickTransformUpdateEvent.Invoke((int)EPowerWallFlysticks.FlystickOne, new Vector3(-0.3f, 1.2f, 0.4f), Quaternion.identity);
            Assert.Equal(new Vector3(-0.3f, 1.2f, 0.4f), player.leftHand.transform.localPosition);

            // The trigger grips with the flystick's hand.
            flystick.button1ChangedEvent_Trigger.Invoke(1, true, (int)EPowerWallFlysticks.FlystickOne);
            EngineLoop.RunFrames(2);
            Assert.True(grip.GetState(SteamVR_Input_Sources.LeftHand));
            Assert.False(grip.GetState(SteamVR_Input_Sources.RightHand));
            flystick.button1ChangedEvent_Trigger.Invoke(1, false, (int)EPowerWallFlysticks.FlystickOne);
            EngineLoop.RunFrames(2);
            Assert.False(grip.GetState(SteamVR_Input_Sources.LeftHand));

            powerWall.StopPowerWall();
            Assert.False(stereo.enabled || stereo.CallingPluginAtEndOfFrames);
            Assert.Same(player.rigSteamVR.transform, vrCamera.transform.parent);
            powerWall.AddPowerWallScriptsToVRCamera();
            powerWall.TurnOnPowerWallStreaming();
            Assert.True(stereo.enabled && stereo.CallingPluginAtEndOfFrames);

            // Clicked again, it switches back to desktop, which turns the PowerWall off.
            menu.SwitchDesktopVrPowerWall();
            EngineLoop.RunFrames(70);
            Assert.False(player.IsVRMode() || InputManager.IsPowerWallMode() || stereo.enabled);
            Assert.Equal("PowerWall : OFF", label.text);
        }
    }
}
