/*
 * Drives the hand selecter on the main scene's right hand against pilotable objects. Trigger
 * presses or releases the grab through the InputManager and runs two frames so the selecter sees
 * the change. The hand is placed at z = 15 looking down +z at objects at z = 20, so its ray meets
 * them. The first test follows the whole cycle: hover, select, drag, release, and a click on empty
 * space that clears everything. The second checks that a constrained handle moves its turned
 * parent carriage according to the hand's move.
 */
using Script;
using UnityEngine;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    public class PilotageTests
    {
        [Fact]
        public void TheHostsHandHoversSelectsAndDragsAPilotableObjectWhichShowsItsStateAndAxes()
        {
            // The main scene's right hand and its selecter; the build's Resources hold the label, the axis arrow and its materials.
            Hand hand = AvatarTests.StandingPlayer().rightHand;
            var selecter = hand.GetComponent<HandObjectSelecter>();
            // Two frames pass after the input change, so the selecter sees the new grab state
            // before any check.
            void Trigger(bool pressed)
            {
                InputManager.Instance.Grab.SetStatePowerwall(hand.handType, pressed);
                EngineLoop.RunFrames(2);
            }

            var cube = new GameObject("Cube", typeof(BoxCollider), typeof(MeshRenderer));
            cube.transform.position = new Vector3(0, 0, 20);
            var renderer = cube.GetComponent<MeshRenderer>();
            // The default material is named so the test can tell it apart from the hovered and
            // selected ones.
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "default" };
            var pilotable = cube.AddComponent<PilotageObjectBehaviour>();
            pilotable.isHoverable = pilotable.isSelectable = pilotable.isPilotable = true;
            pilotable.hoveredMaterial = new Material(Shader.Find("Standard")) { name = "hovered" };
            pilotable.selectedMaterial = new Material(Shader.Find("Standard")) { name = "selected" };

            hand.transform.SetPositionAndRotation(new Vector3(0, 0, 15), Quaternion.identity);
            EngineLoop.RunFrames(2);
            Assert.Equal(cube, selecter.hoveredGameObject);
            // Hovering swaps in the hovered material and adds the Etiquette label as a child.
            Assert.Same(pilotable.hoveredMaterial, renderer.sharedMaterial);
            Assert.NotNull(cube.transform.Find("Etiquette(Clone)"));

            // The trigger selects it, and drags it by the hand's moves while held.
            Trigger(true);
            Assert.Equal(cube, selecter.selectedGameObject);
            Assert.Same(pilotable.selectedMaterial, renderer.sharedMaterial);
            Assert.NotNull(cube.GetComponent<DrawAxis>());
            // Material names are compared with the " (Instance)" suffix removed, which Unity adds
            // to a material copied at run time.
            Assert.Equal("AxisX", cube.transform.Find("xAxis").GetComponent<MeshRenderer>().sharedMaterial.name.Replace(" (Instance)", ""));
            hand.transform.position += new Vector3(1, 2, 3);
            EngineLoop.RunFrame();
            // While the trigger is held the cube follows the hand's move one to one: (0, 0, 20)
            // plus (1, 2, 3) gives (1, 2, 23).
            Assert.Equal(new Vector3(1, 2, 23), cube.transform.position);
            Trigger(false);
            Assert.Null(selecter.m_draggedObject);
            hand.transform.position += new Vector3(1, 0, 0);
            EngineLoop.RunFrame();
            // After release the cube no longer follows the hand, but it stays selected, so its
            // axes remain.
            Assert.Equal(new Vector3(1, 2, 23), cube.transform.position);
            Assert.NotNull(cube.GetComponent<DrawAxis>());

            // The trigger with nothing under the ray: back to the default look, label and axes gone.
            hand.transform.position = new Vector3(50, 0, 15);
            Trigger(true);
            Trigger(false);
            Assert.Null(selecter.hoveredGameObject);
            Assert.Null(selecter.selectedGameObject);
            Assert.Equal("default", renderer.sharedMaterial.name.Replace(" (Instance)", ""));
            Assert.Null(cube.GetComponent<DrawAxis>());
            Assert.Null(cube.transform.Find("Etiquette(Clone)"));
        }

        [Fact]
        public void AConstrainedPilotableShowsItsAxesOnSelectionThenMovesItsTurnedCarriageAlongTheHandsMove()
        {
            Hand hand = AvatarTests.StandingPlayer().rightHand;
            var selecter = hand.GetComponent<HandObjectSelecter>();

            // A handle on a carriage turned a quarter round: it moves the carriage, and shows its state and axes.
            var carriage = new GameObject("Carriage");
            // The carriage is turned a quarter round about the vertical axis, and the handle sits
            // at its origin.
            carriage.transform.SetPositionAndRotation(new Vector3(0, 0, 20), Quaternion.Euler(0, 90, 0));
            var handle = new GameObject("Handle", typeof(BoxCollider), typeof(MeshRenderer));
            handle.transform.SetParent(carriage.transform, false);
            var constrained = handle.AddComponent<ConstrainedPilotable>();
            var pilotable = handle.AddComponent<PilotageObjectBehaviour>();
            pilotable.isHoverable = pilotable.isSelectable = pilotable.isConstrained = true;
            // The handle is given this selecter as its hand manager.
            pilotable.SetPilotageHandManager(selecter); // its serialized hand manager

            hand.transform.SetPositionAndRotation(new Vector3(0, 0, 15), Quaternion.identity);
            EngineLoop.RunFrames(2);
            InputManager.Instance.Grab.SetStatePowerwall(hand.handType, true);
            EngineLoop.RunFrames(2);
            Assert.Equal(handle, selecter.m_draggedObject);
            Assert.NotNull(handle.GetComponent<DrawAxis>());

            hand.transform.position += new Vector3(0.3f, 0, 0);
            EngineLoop.RunFrame();
            Vector3 moved = carriage.transform.position - new Vector3(0, 0, 20);
            // After a hand move of 0.3 along x, the carriage must have moved 0.3 times the
            // handle's speed times the frame's delta time along world x, within 1e-5. The failure
            // message prints the actual move to 4 decimals.
            Assert.True(Vector3.Distance(new Vector3(0.3f * constrained.speed * Time.deltaTime, 0, 0), moved) < 1e-5f, moved.ToString("F4"));
            Assert.NotNull(handle.GetComponent<DrawAxis>());
        }
    }
}
