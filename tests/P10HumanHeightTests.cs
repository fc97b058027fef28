using Script;
using Script.General.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The human-height tool behind the licence gate: the VR player is set back on the floor found under the headset.</summary>
    public class P10HumanHeightTests
    {
        [Fact]
        public void TheHeadIsPutAtTheUsersHeightAboveTheFloorPickedUnderTheHeadset()
        {
            EngineLoop.Reset();
            new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var player = P03EquipmentTests.Make<VSPlayer>("Player");
            P03EquipmentTests.Set(player, "m_currentCameraMode", 0);
            var head = new GameObject("VR camera").AddComponent<Camera>();
            head.transform.SetParent(player.transform, false);
            head.transform.localPosition = new Vector3(0f, 1.7f, 0f);
            P03EquipmentTests.Set(player, "m_vrMainCamera", head);
            player.transform.position = new Vector3(0f, 5f, 0f);

            var floor = new GameObject("floor model");
            floor.layer = LayerMask.NameToLayer("3D_Models_World");
            floor.AddComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 4f);
            EngineLoop.RunFrame();

            VSHumainHeightBehaviour.SetUserHeadToHumanHeightViaAutomaticPicking(10f, true, head.transform.position);
            EngineLoop.RunFrames(2);

            // The floor's top is at 0.1: the head stands 1.7 above it.
            Assert.Equal(1.8f, head.transform.position.y, 3);
            Assert.Equal(0.1f, player.transform.position.y, 3);
        }
    }
}
