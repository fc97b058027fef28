/*
 * Feeds input-system callback contexts straight into the scene's input manager and reads back the
 * movement values and virtual mouse buttons it derives. Frames are run between steps because a
 * button's down and up last only their frame, and the hardware mouse is expected off while a
 * virtual button is held.
 */
using Script;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Xunit;

namespace Tests
{
    /// <summary>The input manager of the scene: the input system's desktop and gamepad actions it turns into movement and mouse buttons.</summary>
    public class InputTests
    {
        /// <summary>
        /// A context carrying only a phase and an optional value, enough for the manager's
        /// handlers.
        /// </summary>
        private static InputAction.CallbackContext Context(InputActionPhase phase, object value = null) => new InputAction.CallbackContext(phase, value);

        [Fact]
        public void TheSticksAndSprintBecomeTheDesktopMovementAndPinchAndGrabTheVirtualMouseButtons()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            InputManager input = InputManager.Instance;
            Mouse mouse = Mouse.current; // the desktop's, there from the start
            input.SetPlanarMovement(Context(InputActionPhase.Performed, new Vector2(0.5f, 1f)));
            input.SetVerticalMovement(Context(InputActionPhase.Performed, 0.3f));
            input.SetSprint(Context(InputActionPhase.Performed, 1f));
            // A vertical 0.3 comes back as 1 and a sprint of 1 as true.
            Assert.Equal((new Vector2(0.5f, 1f), 1, true), (input.DesktopPlanarInput, input.DesktopVerticalInput, input.IsSprinting));
            // Below the dead zone the vertical input is nothing; down is -1 whatever its strength.
            input.SetVerticalMovement(Context(InputActionPhase.Performed, -0.0005f));
            Assert.Equal(0, input.DesktopVerticalInput);
            input.SetVerticalMovement(Context(InputActionPhase.Performed, -0.2f));
            Assert.Equal(-1, input.DesktopVerticalInput);

            // The gamepad's pinch is the left button: down in its frame only, held after; the hardware mouse waits meanwhile.
            input.OnPinch(Context(InputActionPhase.Started));
            Assert.True(input.GetMouseButtonDown(0));
            // The desktop mouse is disabled while the pinch holds the left button.
            Assert.False(mouse.enabled);
            EngineLoop.RunFrame();
            Assert.False(input.GetMouseButtonDown(0));
            Assert.True(input.GetMouseButton(0));
            input.OnGrab(Context(InputActionPhase.Started));
            Assert.True(input.GetMouseButton(1));
            // Releasing the pinch gives the left button's up, but the mouse stays off while the
            // grab still holds the right button.
            input.OnPinch(Context(InputActionPhase.Canceled));
            Assert.True(input.GetMouseButtonUp(0));
            Assert.False(mouse.enabled);
            input.OnGrab(Context(InputActionPhase.Canceled));
            // The mouse comes back only once both buttons are released.
            Assert.True(mouse.enabled);
            Assert.False(input.GetMouseButton(0) || input.GetMouseButton(1) || input.GetMouseButton(3));
        }

        [Fact]
        public void WithTheVirtualMouseOffThePinchIsNoButtonAndThePanFollowsOnlyWhileTheMiddleButtonIsHeld()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            InputManager input = InputManager.Instance;
            // With the virtual mouse input off, the pinch is expected to press no button.
            input.GetComponent<VirtualMouseInput>().enabled = false;
            input.OnPinch(Context(InputActionPhase.Started));
            Assert.False(input.GetMouseButton(0));

            // A pan before the middle click leaves the pan at zero.
            input.SetPanMovement(Context(InputActionPhase.Performed, new Vector2(1f, 0f)));
            Assert.Equal(Vector2.zero, input.PanMovement);
            input.SetClickMiddle(Context(InputActionPhase.Performed, 1f));
            input.SetPanMovement(Context(InputActionPhase.Performed, new Vector2(1f, 0f)));
            input.SetClickMiddle(Context(InputActionPhase.Canceled, 0f));
            input.SetPanMovement(Context(InputActionPhase.Performed, new Vector2(0f, 1f)));
            // Only the move made while the middle button was held is kept; the (0, 1) after the
            // release is ignored.
            Assert.Equal(new Vector2(1f, 0f), input.PanMovement);
        }
    }
}
