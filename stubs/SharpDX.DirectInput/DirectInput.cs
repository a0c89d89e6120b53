// Stand-in for SharpDX.DirectInput, the DirectInput joystick API for Windows. It finds no device
// unless one is registered with DirectInput.Register; a registered joystick gives back the updates queued on it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput
{
    public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

    public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1 }

    /// <summary>Byte offsets of the fields of DirectInput's DIJOYSTATE2 state.</summary>
    public enum JoystickOffset
    {
        X = 0, Y = 4, Z = 8, RotationX = 12, RotationY = 16, RotationZ = 20, Sliders0 = 24, Sliders1 = 28, PointOfViewControllers0 = 32, PointOfViewControllers1 = 36, PointOfViewControllers2 = 40, PointOfViewControllers3 = 44,
        Buttons0 = 48, Buttons1 = 49, Buttons2 = 50, Buttons3 = 51, Buttons4 = 52, Buttons5 = 53, Buttons6 = 54, Buttons7 = 55, Buttons8 = 56, Buttons9 = 57, Buttons10 = 58, Buttons11 = 59, Buttons12 = 60, Buttons13 = 61, Buttons14 = 62, Buttons15 = 63, Buttons16 = 64, Buttons17 = 65, Buttons18 = 66, Buttons19 = 67, Buttons20 = 68, Buttons21 = 69, Buttons22 = 70, Buttons23 = 71, Buttons24 = 72, Buttons25 = 73, Buttons26 = 74, Buttons27 = 75, Buttons28 = 76, Buttons29 = 77, Buttons30 = 78, Buttons31 = 79, Buttons32 = 80, Buttons33 = 81, Buttons34 = 82, Buttons35 = 83, Buttons36 = 84, Buttons37 = 85, Buttons38 = 86, Buttons39 = 87, Buttons40 = 88, Buttons41 = 89, Buttons42 = 90, Buttons43 = 91, Buttons44 = 92, Buttons45 = 93, Buttons46 = 94, Buttons47 = 95, Buttons48 = 96, Buttons49 = 97, Buttons50 = 98, Buttons51 = 99, Buttons52 = 100, Buttons53 = 101, Buttons54 = 102, Buttons55 = 103, Buttons56 = 104, Buttons57 = 105, Buttons58 = 106, Buttons59 = 107, Buttons60 = 108, Buttons61 = 109, Buttons62 = 110, Buttons63 = 111, Buttons64 = 112, Buttons65 = 113, Buttons66 = 114, Buttons67 = 115, Buttons68 = 116, Buttons69 = 117, Buttons70 = 118, Buttons71 = 119, Buttons72 = 120, Buttons73 = 121, Buttons74 = 122, Buttons75 = 123, Buttons76 = 124, Buttons77 = 125, Buttons78 = 126, Buttons79 = 127, Buttons80 = 128, Buttons81 = 129, Buttons82 = 130, Buttons83 = 131, Buttons84 = 132, Buttons85 = 133, Buttons86 = 134, Buttons87 = 135, Buttons88 = 136, Buttons89 = 137, Buttons90 = 138, Buttons91 = 139, Buttons92 = 140, Buttons93 = 141, Buttons94 = 142, Buttons95 = 143, Buttons96 = 144, Buttons97 = 145, Buttons98 = 146, Buttons99 = 147, Buttons100 = 148, Buttons101 = 149, Buttons102 = 150, Buttons103 = 151, Buttons104 = 152, Buttons105 = 153, Buttons106 = 154, Buttons107 = 155, Buttons108 = 156, Buttons109 = 157, Buttons110 = 158, Buttons111 = 159, Buttons112 = 160, Buttons113 = 161, Buttons114 = 162, Buttons115 = 163, Buttons116 = 164, Buttons117 = 165, Buttons118 = 166, Buttons119 = 167, Buttons120 = 168, Buttons121 = 169, Buttons122 = 170, Buttons123 = 171, Buttons124 = 172, Buttons125 = 173, Buttons126 = 174, Buttons127 = 175,
        VelocityX = 176, VelocityY = 180, VelocityZ = 184, AngularVelocityX = 188, AngularVelocityY = 192, AngularVelocityZ = 196, VelocitySliders0 = 200, VelocitySliders1 = 204, AccelerationX = 208, AccelerationY = 212, AccelerationZ = 216, AngularAccelerationX = 220, AngularAccelerationY = 224, AngularAccelerationZ = 228, AccelerationSliders0 = 232, AccelerationSliders1 = 236, ForceX = 240, ForceY = 244, ForceZ = 248, TorqueX = 252, TorqueY = 256, TorqueZ = 260, ForceSliders0 = 264, ForceSliders1 = 268
    }

    /// <summary>
    /// SharpDX's JoystickUpdate also carries Timestamp and Sequence; here an update has only Offset
    /// and Value.
    /// </summary>
    public struct JoystickUpdate
    {
        public JoystickOffset Offset;
        public int Value;
    }

    /// <summary>
    /// Empty here, so GetCurrentState gives no axes, buttons or point-of-view values, where
    /// SharpDX's JoystickState has fields for each.
    /// </summary>
    public class JoystickState
    {
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public string InstanceName { get; set; } = "";
        public DeviceClass Class { get; set; } = DeviceClass.GameControl;
    }

    public class Capabilities
    {
        public int AxeCount { get; set; }
        public int ButtonCount { get; set; }
        public int PovCount { get; set; }
    }

    public class ObjectProperties
    {
        public int BufferSize { get; set; }
    }

    public class DirectInput : IDisposable
    {
        private static readonly List<(DeviceInstance instance, Capabilities capabilities, Queue<JoystickUpdate> updates)> Registered = new();

        /// <summary>Makes a joystick attached; updates queued on the returned queue are read by GetBufferedData.</summary>
        public static Queue<JoystickUpdate> Register(DeviceInstance instance, Capabilities capabilities)
        {
            var updates = new Queue<JoystickUpdate>();
            lock (Registered) Registered.Add((instance, capabilities, updates));
            return updates;
        }

        public static void Unregister(Guid instanceGuid)
        {
            lock (Registered) Registered.RemoveAll(r => r.instance.InstanceGuid == instanceGuid);
        }

        internal static (DeviceInstance instance, Capabilities capabilities, Queue<JoystickUpdate> updates) Find(Guid guid)
        {
            lock (Registered) return Registered.FirstOrDefault(r => r.instance.InstanceGuid == guid);
        }

        /// <summary>
        /// Lists only devices added with Register and ignores flags, where SharpDX enumerates the
        /// devices on the system.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            lock (Registered)
                return Registered.Where(r => deviceClass == DeviceClass.All || r.instance.Class == deviceClass).Select(r => r.instance).ToList();
        }

        public void Dispose() { }
    }

    public class Joystick : IDisposable
    {
        private readonly Guid _guid;
        private readonly Queue<JoystickUpdate> _updates;
        private bool _acquired;

        public Capabilities Capabilities { get; }
        public ObjectProperties Properties { get; } = new();
        public bool IsDisposed { get; private set; }

        public Joystick(DirectInput directInput, Guid guid)
        {
            var entry = DirectInput.Find(guid);
            // SharpDX signals failures such as this or lost input with SharpDXException; this stub
            // throws InvalidOperationException here and in Poll, so a catch for SharpDXException
            // does not see them.
            if (entry.instance == null) throw new InvalidOperationException("Device not attached: " + guid);
            _guid = guid;
            Capabilities = entry.capabilities;
            _updates = entry.updates;
        }

        public void Acquire() => _acquired = true;
        public void Unacquire() => _acquired = false;

        public void Poll()
        {
            if (!_acquired || DirectInput.Find(_guid).instance == null) throw new InvalidOperationException("Input lost");
        }

        public void GetCurrentState(ref JoystickState state)
        {
            Poll();
            state ??= new JoystickState();
        }

        /// <summary>
        /// Takes at most BufferSize queued updates and leaves the rest for later calls; with
        /// BufferSize at 0 it returns none, where DirectInput refuses an unbuffered device with
        /// DIERR_NOTBUFFERED.
        /// </summary>
        public JoystickUpdate[] GetBufferedData()
        {
            Poll();
            lock (_updates)
            {
                var count = Math.Min(_updates.Count, Properties.BufferSize);
                var data = new JoystickUpdate[count];
                for (var i = 0; i < count; i++) data[i] = _updates.Dequeue();
                return data;
            }
        }

        public void Dispose() => IsDisposed = true;
    }
}
