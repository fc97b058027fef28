using Script;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction.SelectionSystem;
using Xunit;

namespace Tests
{
    /// <summary>The selection system behind the licence gate: selectionnable objects report to the user manager that GlobalManager builds.</summary>
    public class SelectionTests
    {
        private static (UserManager users, DefaultSelectionnable selectionnable) Scene()
        {
            AvatarTests.StandingPlayer();
            GlobalManager global = GlobalManager.Instance;
            var selectionnable = EquipmentTests.Make<DefaultSelectionnable>("valve", s => s.gameObject.AddComponent<BoxCollider>());
            EngineLoop.RunFrame();
            return (global.UserManager, selectionnable);
        }

        [Fact]
        public void AHoveringHandMakesTheObjectHoveredForItsSourceAndLeavingMakesItIdleAgain()
        {
            var (users, selectionnable) = Scene();
            // The main scene's left hand, on the valve.
            Hand hand = VSPlayer.Instance.leftHand;
            hand.transform.position = Vector3.zero;
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second

            SelectionInfo hovered = users.GetSelectionInfo(selectionnable.gameObject);
            Assert.Equal(SelectionInfo.State.Hovering, hovered.state);
            Assert.Equal(SteamVR_Input_Sources.LeftHand, hovered.source);

            // The hand leaves: the object goes back to idle, its record kept for the next interaction.
            hand.transform.position = new Vector3(5f, 0f, 0f);
            EngineLoop.RunFrames(10);
            Assert.Equal(SelectionInfo.State.Idling, users.GetSelectionInfo(selectionnable.gameObject).state);
        }

        [Fact]
        public void TheObjectAcceptsOnlyTheStateChangesItsRulesAllow()
        {
            var (_, selectionnable) = Scene();
            var source = SteamVR_Input_Sources.RightHand;
            // Force (a hand pointing from afar) only from idle.
            Assert.True(selectionnable.ChangeState(source, SelectionInfo.State.Idling, SelectionInfo.State.Force));
            Assert.False(selectionnable.ChangeState(source, SelectionInfo.State.Activated, SelectionInfo.State.Force));
            // While selected, a hover does not take over; once unselected it does.
            selectionnable.Selected = true;
            Assert.False(selectionnable.ChangeState(source, SelectionInfo.State.Selected, SelectionInfo.State.Hovering));
            Assert.True(selectionnable.ChangeState(source, SelectionInfo.State.Forbidden, SelectionInfo.State.Selected));
            selectionnable.Selected = false;
            Assert.True(selectionnable.ChangeState(source, SelectionInfo.State.Selected, SelectionInfo.State.Hovering));
            Assert.False(selectionnable.ChangeState(source, SelectionInfo.State.Forbidden, SelectionInfo.State.Selected));
            // Going idle is always allowed.
            Assert.True(selectionnable.ChangeState(source, SelectionInfo.State.Attached, SelectionInfo.State.Idling));
        }

        [Fact]
        public void AStateChangeTheObjectRefusesLeavesItsRecordAsItWas()
        {
            var (users, selectionnable) = Scene();
            var source = SteamVR_Input_Sources.RightHand;
            Assert.True(users.InteractWithObject(selectionnable, source, SelectionInfo.State.Attached));
            // The hand holding it points from afar: a held object refuses Force.
            Assert.False(users.InteractWithObject(selectionnable, source, SelectionInfo.State.Force));
            Assert.Equal(SelectionInfo.State.Attached, users.GetSelectionInfo(selectionnable.gameObject).state);
        }
    }
}
