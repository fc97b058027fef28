// Stand-in for UnityEngine.Input (the Unity engine is not here): no device is read; the state is
// whatever the host or a test sets. A key or mouse button set down or up counts as pressed or
// released during the next frame, as the engine reads the devices when a frame begins.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, (bool down, int frame)> s_keys = new Dictionary<KeyCode, (bool down, int frame)>();

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent { get; set; } = true;

        /// <summary>Sets a key (or mouse button: KeyCode.Mouse0…) down or up, as the host's device would.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (s_keys.TryGetValue(key, out var state) && state.down == down) return;
            s_keys[key] = (down, Time.frameCount + 1);
        }

        public static bool GetKey(KeyCode key) => s_keys.TryGetValue(key, out var state) && state.down;
        public static bool GetKeyDown(KeyCode key) => s_keys.TryGetValue(key, out var state) && state.down && state.frame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => s_keys.TryGetValue(key, out var state) && !state.down && state.frame == Time.frameCount;

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }
}
