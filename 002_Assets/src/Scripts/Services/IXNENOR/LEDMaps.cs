/*
 * Binds a named DirectInput device, identified by GUID, to a joystick offset and an integer value.
 */
using System;

using Race_Hub_Scripts.Services.SimData;
using SharpDX.DirectInput;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class Mapping
    {
        public string DevName;
        public JoystickOffset Offset;
        public int Value;
        public Guid GUID;
    }
}
