using Script;
using UnityEngine;
using Valve.VR;
using Xunit;

namespace Tests
{
    /// <summary>The human-height tool behind the licence gate: the main scene's VR player is set back on the floor found under the headset.</summary>
    public class HumanHeightTests
    {
        [Fact]
        public void TheHumanHeightActionPutsTheHeadAtTheUsersHeightAboveTheFloorPickedUnderTheHeadset()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            AvatarTests.PlayerRig(player, vr: true);
            Transform head = player.GetMainVrCamera().transform;
            head.localPosition = new Vector3(0f, 1.7f, 0f);
            EngineLoop.RunFrame();
            player.transform.position = new Vector3(0f, 5f, 0f);

            var floor = new GameObject("floor model");
            floor.layer = LayerMask.NameToLayer("3D_Models_World");
            floor.AddComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 4f);
            EngineLoop.RunFrame();

            // The controller's human-height button, pressed and let go.
            SteamVR_Action_Boolean action = InputManager.Instance.HumanHeightAction;
            action.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrame();
            action.SetStatePowerwall(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrames(3);

            // The floor's top is at 0.1: the head stands 1.7 above it.
            Assert.Equal(1.8f, head.position.y, 3);
            Assert.Equal(0.1f, player.transform.position.y, 3);
        }
    }
}
