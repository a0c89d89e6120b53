/*
 * Describes the Forte 18 Nm wheelbase: its USB id, names and identifiers, a 61-byte report buffer
 * passed to the wheelbase base class, and a fixed torque constant and slew limit. Both
 * constructors build the LED list after the base constructor has run, as four strips of 21 LEDs
 * laid out strip by strip. A side map groups strip indexes into left, top and right. It never
 * reports itself as upgraded and always reports the Forte hardware type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Enums;
using System.Collections.ObjectModel;
using Mediators.LedRendering;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase {
    /// <summary>
    /// RenroTor Forte 18NM wheelbase.
    /// </summary>
    public class RenroTorWheelbaseForte : RenroTorWheelbase {

        /// <summary>
        /// Standard Report buffer size.
        /// Internal buffer is multiple by 64 after alignment.
        /// </summary>
        private const    uint    BufferSize = 61;
        /// <summary>
        /// GetTorqueConstant returns this value in every case, since nothing here switches on an
        /// upgraded state.
        /// </summary>
        private const    float   TorqueConstant = 0.78f;
        private static   string Name => "Forte Wheelbase";
        private static   string UiName => "Forte";
        private static   SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static   SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// A new one-entry array is built on each read.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds {
            get {
                return new HidPidVidHolder[] {
                    new HidPidVidHolder(9267, 62209, 10000, 0, UsbRevisionType.USB2_0) // Calvelin Forte
                };
            }
        }
        public override float MaxTorqueNm => 18f;
        protected override float MaxSlewRateNmS => 6700f;
        /// <summary>
        /// Together these size the Leds list: 4 × 21 = 84 entries.
        /// </summary>
        public override int LedStripCount => 4;
        public override int LedStripLength => 21;

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Only the wheelbase type is listed here, unlike the class-specific device identifier
        /// above.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Wheelbase };

        /// <summary>
        /// Keys cover three sides using strip indexes 0 to 3. These match the loop counter in
        /// InitializeLedStrips, not the one-based strip number given to each LED.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } = new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>() {
            {WheelbaseLedStripSide.Left, new List<int>() { 0 } },
            {WheelbaseLedStripSide.Top, new List<int>() { 1, 2 } },
            {WheelbaseLedStripSide.Right, new List<int>() { 3 } }
        });


        /// <summary>
        /// Constructor
        /// </summary>
        public RenroTorWheelbaseForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize: BufferSize, gamepadSafeFileHandles: gamepadSafeFileHandles) {
            InitializeLedStrips();
        }
        
        /// <summary>
        /// Same as the constructor above, but with a caller-chosen buffer size that defaults to 61;
        /// it also fills the LED list.
        /// </summary>
        public RenroTorWheelbaseForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null, uint bufferSize = BufferSize) : base(USBPath, writeHandle, readHandle, bufferSize: bufferSize, gamepadSafeFileHandles: gamepadSafeFileHandles) {
            InitializeLedStrips();
        }

        /// <summary>
        /// Replaces Leds with a new list that has capacity for every LED on every strip, so the
        /// adds below do not grow it.
        /// </summary>
        private void InitializeLedStrips()
        {
            // Populate LED strips list
            Leds = new List<SimDeviceLed>(LedStripCount * LedStripLength);
            for (int stripNumber = 0; stripNumber < LedStripCount; stripNumber++) {
                for (int ledNumber = 0; ledNumber < LedStripLength; ledNumber++) {
                    // LED numbers start at 0 and strip numbers at 1. For example, stripNumber 2
                    // with ledNumber 5 makes LED 5 of strip 3, stored at list position 2 × 21 + 5
                    // = 47.
                    WheelbaseLed led = new WheelbaseLed(ledNumber, stripNumber + 1, LedStripLength);
                    Leds.Add(led);
                }
            }
        }
        
        public override string GetDeviceName() {
            return Name;
        }

        public override string GetDeviceUiName() {
            return UiName;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() {
            return DeviceIdentifier;
        }

        public override List<Enum> GetFirmwareIdentifiers() {
            return FirmwareIdentifiers;
        }
        
        public override SimDeviceType GetSupportedDeviceType() {
            return SimDeviceType;
        }

        public override float GetTorqueConstant() {
            return TorqueConstant;
        }

        public override uint GetBufferSize() {
            return BufferSize;
        }

        public override bool IsUpgraded() {
            return false;
        }

        /// <summary>
        /// originalType has no effect here; the result is Forte either way.
        /// </summary>
        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false) {
            return WheelbaseHardwareType.Forte;
        }
    }
}
