/*
 * Exercises two on-screen keyboards under the test engine loop. One is KeyboardController, which
 * edits a TMP_InputField or, when it has no field, reports key names through its events. The other
 * is the VRKeys Keyboard, whose child Key components react to trigger entry. Each test starts with
 * EngineLoop.Reset so objects from earlier tests do not leak in. It then builds its GameObjects by
 * hand, drives the keys directly and checks the text, caret, events and key materials.
 */
using TMPro;
using UnityEngine;
using VRKeys;
using Xunit;

namespace Tests
{
    public class KeyboardTests
    {
        [Fact]
        public void KeyboardControllerTypesMovesTheCaretDeletesAndSubmits()
        {
            EngineLoop.Reset();
            var field = new GameObject("field").AddComponent<TMP_InputField>();
            var keyboard = new GameObject("keyboard").AddComponent<KeyboardController>();
            keyboard.SetInputText(field);
            string submitted = null, updated = null;
            // The first callback receives the field text after each edit and the second receives
            // it on Submit; the third, taking no argument, is left empty.
            keyboard.SetListenersForKeyboardEvents(t => updated = t, t => submitted = t, () => { });

            keyboard.WriteLetter("a");
            keyboard.WriteLetter("c");
            // With "ac" and the caret at the end, GoLeft moves it to index 1, so "b" is inserted
            // between the letters and the caret ends at 2.
            keyboard.GoLeft();
            keyboard.WriteLetter("b");
            Assert.Equal("abc", field.text);
            Assert.Equal("abc", updated);
            Assert.Equal(2, field.caretPosition);

            keyboard.GoRight();
            // GoRight brings the caret back to 3, the end of "abc", so this BackSpace removes "c".
            keyboard.BackSpace();
            Assert.Equal("ab", field.text);
            // With "ab" and the caret at 2, GoLeft puts it at 1, so the next BackSpace deletes "a"
            // and leaves the anchor at 0.
            keyboard.GoLeft();
            keyboard.BackSpace();
            Assert.Equal("b", field.text);
            Assert.Equal(0, field.selectionStringAnchorPosition);
            // At position 0 there is nothing before the caret, so BackSpace leaves the text
            // unchanged.
            keyboard.BackSpace();
            Assert.Equal("b", field.text);

            keyboard.Submit();
            Assert.Equal("b", submitted);
        }

        [Fact]
        public void WithoutAFieldTheKeysAreReportedAndSubmitSendsEnter()
        {
            EngineLoop.Reset();
            var keyboard = new GameObject("keyboard").AddComponent<KeyboardController>();
            string pressed = null, submitted = null;
            keyboard.onKeyPressed.AddListener(k => pressed = k);
            keyboard.onSubmit.AddListener(t => submitted = t);
            keyboard.WriteLetter("x");
            Assert.Equal("x", pressed);
            keyboard.BackSpace();
            // With no field, non-letter keys are reported by name: backspace as "Backspace"
            // through onKeyPressed, and Submit sends "Enter" through onSubmit.
            Assert.Equal("Backspace", pressed);
            keyboard.Submit();
            Assert.Equal("Enter", submitted);
        }

        /// <summary>
        /// The key's GameObject is parented under the keyboard and given a MeshRenderer before T is
        /// added; the test below checks that letter.keyboard is that keyboard and reads the key's
        /// materials through meshRenderer.
        /// </summary>
        private static T AddKey<T>(Keyboard keyboard, string name) where T : Key
        {
            var go = new GameObject(name);
            go.transform.SetParent(keyboard.transform);
            go.AddComponent<MeshRenderer>();
            var key = go.AddComponent<T>();
            key.label = new GameObject(name + " label").AddComponent<TextMeshPro>();
            key.activeMat = new Material(Shader.Find("Standard"));
            key.inactiveMat = new Material(Shader.Find("Standard"));
            return key;
        }

        [Fact]
        public void VrKeysTypeLettersShiftedLettersAndSpacesIntoTheirKeyboard()
        {
            EngineLoop.Reset();
            var keyboard = new GameObject("VRKeys").AddComponent<Keyboard>();
            var letter = AddKey<LetterKey>(keyboard, "a");
            letter.shiftedLabel = new GameObject("A label").AddComponent<TextMeshPro>();
            letter.character = "a";
            letter.shiftedChar = "A";
            var shift = AddKey<ShiftKey>(keyboard, "shift");
            var space = AddKey<SpaceKey>(keyboard, "space");
            var locked = AddKey<LockedKey>(keyboard, "lock");
            Assert.Same(keyboard, letter.keyboard);

            // A trigger entry with a null collider is enough to type the letter and switch its
            // mesh to activeMat.
            letter.HandleTriggerEnter(null);
            Assert.Same(letter.activeMat, letter.meshRenderer.sharedMaterial);
            shift.HandleTriggerEnter(null);
            Assert.True(keyboard.shifted);
            // The letter's shifted flag is copied from the keyboard by hand, and only then does
            // its label read "A".
            letter.shifted = keyboard.shifted;
            Assert.Equal("A", letter.label.text);
            // The shifted letter types "A", and the keyboard's shift clears after that single
            // letter, so the text becomes "aA" before the space.
            letter.HandleTriggerEnter(null);
            Assert.False(keyboard.shifted);
            space.HandleTriggerEnter(null);
            Assert.Equal("aA ", keyboard.text);

            locked.HandleTriggerEnter(null);
            Assert.True(keyboard.locked);
            Assert.Same(locked.activeMat, locked.meshRenderer.sharedMaterial);

            // Loading the French layout relabels the space key "Espace".
            space.UpdateLayout(LayoutList.GetLayout(KeyboardLayout.French));
            Assert.Equal("Espace", space.label.text);

            // 40 frames of 0.01 s give 0.4 s of simulated time, after which the letter key's mesh
            // is back on inactiveMat.
            EngineLoop.RunFrames(40, 0.01f);
            Assert.Same(letter.inactiveMat, letter.meshRenderer.sharedMaterial);
        }
    }
}
