// Stand-in for Unity's Input System package (UnityEngine.InputSystem and its .Controls, .Layouts, .LowLevel,
// .Utilities, .HID parts as used; .Users is imported, nothing of it called). There is no OS input here: the keyboard and mouse exist with no key
// down; Press/Release play the user, and devices come and go through AddDevice/RemoveDevice.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged }

    public class InputControl
    {
        public string name { get; internal set; } = string.Empty;
        public string displayName { get; internal set; } = string.Empty;
        public string path { get; internal set; } = string.Empty;
        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public class InputDevice : InputControl
    {
        public virtual void MakeCurrent() { }
    }

    public class InputValue
    {
        private readonly object _value;
        public InputValue(object value) { _value = value; }
        /// <summary>
        /// A value of another type gives default here, where Unity throws.
        /// </summary>
        public TValue Get<TValue>() where TValue : struct => _value is TValue v ? v : default;
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> Devices = new List<InputDevice>();
        private static readonly List<(Type type, InputDeviceMatcher? matches)> Layouts = new List<(Type, InputDeviceMatcher?)>();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>
        /// The name is ignored and the recorded layouts are never used to create devices, unlike
        /// Unity, which builds a device when a matching one connects.
        /// </summary>
        public static void RegisterLayout<T>(string name = null, InputDeviceMatcher? matches = null) where T : InputControl =>
            Layouts.Add((typeof(T), matches));

        public static void AddDevice(InputDevice device)
        {
            // The same device can be added twice, so it is listed twice and Added fires again,
            // where Unity throws for a device that is already added.
            Devices.Add(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            // A device that was never added is ignored silently, and Keyboard.current or
            // Mouse.current still point to a removed device, while Unity clears current when that
            // device is removed.
            if (Devices.Remove(device)) onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// A keyboard exists from the start without being in the device list or raising
        /// onDeviceChange, whereas in Unity current is null until a keyboard is added (the same
        /// holds for Mouse.current).
        /// </summary>
        public static Keyboard current { get; private set; } = new Keyboard();

        private KeyControl Key(string keyName) => new KeyControl { name = keyName, displayName = keyName, path = "/Keyboard/" + keyName };

        public Keyboard()
        {
            name = displayName = "Keyboard";
            path = "/Keyboard";
            enterKey = Key("enter"); numpadEnterKey = Key("numpadEnter"); escapeKey = Key("escape"); deleteKey = Key("delete");
            leftCtrlKey = Key("leftCtrl"); leftAltKey = Key("leftAlt"); upArrowKey = Key("upArrow"); downArrowKey = Key("downArrow");
            f2Key = Key("f2"); f11Key = Key("f11"); f12Key = Key("f12");
            cKey = Key("c"); dKey = Key("d"); hKey = Key("h"); lKey = Key("l"); nKey = Key("n"); oKey = Key("o"); rKey = Key("r");
        }

        public override void MakeCurrent() => current = this;

        public KeyControl enterKey { get; }
        public KeyControl numpadEnterKey { get; }
        public KeyControl escapeKey { get; }
        public KeyControl deleteKey { get; }
        public KeyControl leftCtrlKey { get; }
        public KeyControl leftAltKey { get; }
        public KeyControl upArrowKey { get; }
        public KeyControl downArrowKey { get; }
        public KeyControl f2Key { get; }
        public KeyControl f11Key { get; }
        public KeyControl f12Key { get; }
        public KeyControl cKey { get; }
        public KeyControl dKey { get; }
        public KeyControl hKey { get; }
        public KeyControl lKey { get; }
        public KeyControl nKey { get; }
        public KeyControl oKey { get; }
        public KeyControl rKey { get; }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; } = new Mouse();

        public Mouse()
        {
            name = displayName = "Mouse";
            path = "/Mouse";
            leftButton = new ButtonControl { name = "leftButton", displayName = "Left Button", path = "/Mouse/leftButton" };
        }

        public override void MakeCurrent() => current = this;

        public ButtonControl leftButton { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool _down;
        private int _pressedFrame = -1;

        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down && _pressedFrame == Time.frameCount;
        public bool IsPressed() => _down;

        /// <summary>The user pressing the button (held until Release).</summary>
        public void Press()
        {
            if (_down) return;
            _down = true;
            _pressedFrame = Time.frameCount;
        }

        public void Release() => _down = false;
    }

    public class KeyControl : ButtonControl { }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class InputControlAttribute : Attribute
    {
        public string name { get; set; }
        public string layout { get; set; }
        public string format { get; set; }
        public uint offset { get; set; }
        public uint bit { get; set; }
        public uint sizeInBits { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class InputControlLayoutAttribute : Attribute
    {
        public Type stateType { get; set; }
    }

    public struct InputDeviceMatcher
    {
        private List<KeyValuePair<string, object>> _patterns;

        private InputDeviceMatcher With(string key, object value)
        {
            var list = _patterns == null ? new List<KeyValuePair<string, object>>() : new List<KeyValuePair<string, object>>(_patterns);
            list.Add(new KeyValuePair<string, object>(key, value));
            return new InputDeviceMatcher { _patterns = list };
        }

        public InputDeviceMatcher WithInterface(string pattern) => With("interface", pattern);
        public InputDeviceMatcher WithCapability<TValue>(string path, TValue value) => With("capabilities/" + path, value);
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct FourCC
    {
        private readonly int _code;

        public FourCC(char a, char b = ' ', char c = ' ', char d = ' ')
        {
            _code = (a << 24) | (b << 16) | (c << 8) | d;
        }

        public override string ToString() =>
            $"{(char)(_code >> 24)}{(char)((_code >> 16) & 0xff)}{(char)((_code >> 8) & 0xff)}{(char)(_code & 0xff)}";
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    using UnityEngine.InputSystem.Utilities;

    public interface IInputStateTypeInfo
    {
        FourCC format { get; }
    }
}

namespace UnityEngine.InputSystem.HID
{
    public static class HID
    {
        public enum UsagePage { Undefined = 0, GenericDesktop = 1 }
        public enum GenericDesktop { Undefined = 0, Pointer = 1, Mouse = 2, Joystick = 4, Gamepad = 5, Keyboard = 6, Keypad = 7 }
    }
}

namespace UnityEngine.InputSystem.Users
{
    internal struct InputUser { }
}
