// Stand-in for UnityEngine.InputSystem.InputSystem (the Unity engine is not here): the devices known
// to the input system. As on a desktop, the mouse and the keyboard are there from the start; no other
// device is found by itself: the host or a test adds them, and adding, removing, enabling and
// disabling raise onDeviceChange.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        private static readonly List<InputDevice> s_devices = new List<InputDevice> { Mouse.current, new Keyboard() };

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static IReadOnlyList<InputDevice> devices => s_devices.ToArray();

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            s_devices.Add(device);
            if (device is Mouse mouse) Mouse.current = mouse;
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!s_devices.Remove(device)) return;
            if (Mouse.current == device) Mouse.current = null;
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        public static void EnableDevice(InputDevice device)
        {
            device.enabled = true;
            onDeviceChange?.Invoke(device, InputDeviceChange.Enabled);
        }

        public static void DisableDevice(InputDevice device)
        {
            device.enabled = false;
            onDeviceChange?.Invoke(device, InputDeviceChange.Disabled);
        }
    }
}
