/*
 * Drives one belt slot through hovering, release and exit by sending its trigger messages
 * directly. At each step it checks the slot's material and the tool's hooked state, parent and
 * position. One engine frame runs before any interaction, and the tool's selectionnable and
 * collider are read only after that frame.
 */
using Script;
using Script.General.Managers;
using Script.Interaction.Belt;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using Valve.VR;
using VS.Interaction;
using VS.Interaction.SelectionSystem;
using Xunit;

namespace Tests
{
    /// <summary>A belt slot behind the licence gate: it hooks the tool that is let go inside it (the physics engine's trigger calls are driven here).</summary>
    public class SlotTests
    {
        [Fact]
        public void ASlotLightsUpUnderAHeldToolAndHooksItWhenItIsLetGo()
        {
            // The player and the global manager come from this helper, and every hold and release
            // below goes through that manager's user manager.
            AvatarTests.StandingPlayer();
            GlobalManager global = GlobalManager.Instance;
            // There are two distinct material objects, so Assert.Same tells the hovered look from
            // the idle one by reference rather than by appearance.
            var hovered = new Material(Shader.Find("Standard")) { name = "hovered" };
            var idle = new Material(Shader.Find("Standard")) { name = "idle" };
            var slot = EquipmentTests.Make<SlotBehaviour>("belt slot", s =>
            {
                // The slot's collider is a trigger, which is why the test sends OnTriggerStay and
                // OnTriggerExit rather than collision messages.
                s.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                s.gameObject.AddComponent<MeshRenderer>();
                s.m_hoveredSlotMaterial = hovered;
                s.m_defaultSlotMaterial = idle;
            });
            // The tool must end at exactly this point, (0.2, 1, 0), once it is hooked.
            slot.transform.position = new Vector3(0.2f, 1f, 0f);
            var tool = EquipmentTests.Make<ToolSlotable>("measuring tape", t =>
            {
                // The tool's collider is the argument each trigger message passes to the slot.
                t.gameObject.AddComponent<BoxCollider>();
                t.gameObject.AddComponent<Rigidbody>();
            });
            EngineLoop.RunFrame();
            var selectionnable = tool.GetComponent<DefaultSelectionnable>();
            var collider = tool.GetComponent<Collider>();

            // While the right hand holds the tool, a stay inside the trigger only lights the slot
            // with the hovered material and leaves the tool unhooked.
            global.UserManager.InteractWithObject(selectionnable, SteamVR_Input_Sources.RightHand, SelectionInfo.State.Attached);
            slot.SendMessage("OnTriggerStay", collider);
            Assert.Same(hovered, slot.GetComponent<Renderer>().sharedMaterial);
            Assert.False(((ISlotable)tool).IsSloted());

            // Going back to Idling lets the tool go. The next stay hooks it: the tool is parented
            // to the slot, moved onto it, and the slot returns to its idle material.
            global.UserManager.InteractWithObject(selectionnable, SteamVR_Input_Sources.RightHand, SelectionInfo.State.Idling);
            slot.SendMessage("OnTriggerStay", collider);
            Assert.True(((ISlotable)tool).IsSloted());
            Assert.Same(slot.transform, tool.transform.parent);
            Assert.Equal(slot.transform.position, tool.transform.position);
            Assert.Same(idle, slot.GetComponent<Renderer>().sharedMaterial);

            // Leaving the trigger unhooks the tool again.
            slot.SendMessage("OnTriggerExit", collider);
            Assert.False(((ISlotable)tool).IsSloted());
        }
    }
}
