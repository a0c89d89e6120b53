/*
 * Describes the DD10 wheelbase: its fixed USB id, names, identifiers and limits, plus a 64-byte
 * report buffer handed to the wheelbase base class. Most values depend on whether the unit is
 * upgraded. That is read from the max motor current hardware setting at each call, so the torque
 * constant, slew rate and hardware type all switch once that setting reaches 11000. It has no LED
 * strips, turns off high torque mode and the iRacing 360 Hz feature, and turns on CAN support.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32.SafeHandles;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Enums;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase {
    /// <summary>
    /// RenroTor DD10 wheelbase.
    /// </summary>
    public class RenroTorWheelbaseDD10 : RenroTorWheelbase {

        /// <summary>
        /// Standard Report buffer size.
        /// Set to 64 because USBD_RANGE2 is multiple by 64 after alignment on microcontroller.
        /// </summary>
        private const    uint    BufferSize = 64;
        /// <summary>
        /// Torque constant returned while IsUpgraded is false; the 1.052 constant below applies
        /// once it is true.
        /// </summary>
        private const float      TorqueConstantLowPower      = 1.0417f;
        private const float      TorqueConstant              = 1.052f;
        private static   string Name                         => "DD10 Wheelbase";
        private static   string UiName                         => "DD10";
        private static   SimDeviceType SimDeviceType               => DeviceIdentifier.DeviceType;
        private static   SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        public override int    LedStripCount                       => 0;
        public override int    LedStripLength                      => 0;
        /// <summary>
        /// Set to true, device can upgrade via USB.
        /// </summary>
        public override bool SelfUpgradable          => true;
        /// <summary>
        /// Builds a new one-entry array on every read, so a caller that changes it does not affect
        /// later reads.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds {
            get {
                return new HidPidVidHolder[] {
                    new HidPidVidHolder(9267, 62213, 10000, 0, UsbRevisionType.USB2_0)
                };
            }
        }
        /// <summary>
        /// MaxSafeTorqueNm sits 2 Nm below the 10 Nm maximum.
        /// </summary>
        public override float MaxTorqueNm => 10f;
        public override float MaxSafeTorqueNm => 8f;
        /// <summary>
        /// Slew limit for the standard unit; GetSlewRateMax returns the 5700 value below only when
        /// the unit is upgraded.
        /// </summary>
        protected override float MaxSlewRateNmS => 5000f;
        protected float MaxSlewRateNmSUpgraded => 5700f;

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Firmware identifiers name both the wheelbase type and the Initium class.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Wheelbase, SimDeviceClass.Initium };

        /// <summary>
        /// Empty map, in line with the zero strip count and strip length above.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } = new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>());


        /// <summary>
        /// Constructor
        /// </summary>
        public RenroTorWheelbaseDD10(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize: BufferSize, gamepadSafeFileHandles: gamepadSafeFileHandles) { }

        /// <summary>
        /// Same as the constructor above, but lets the caller pass another buffer size, which
        /// defaults to 64.
        /// </summary>
        public RenroTorWheelbaseDD10(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null, uint bufferSize = BufferSize) : base(USBPath, writeHandle, readHandle, bufferSize: bufferSize, gamepadSafeFileHandles: gamepadSafeFileHandles) { }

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
            if (!IsUpgraded()) return TorqueConstantLowPower;

            return TorqueConstant;
        }

        public override uint GetBufferSize() {
            return BufferSize;
        }

        /// <summary>
        /// Reads the motor current setting through the indexer on every call. For example, 11000 or
        /// more gives true and 10999 gives false, and that result drives the torque constant, slew
        /// rate and hardware type.
        /// </summary>
        public override bool IsUpgraded() {
            return this[WheelbaseHardwareSettings.addr_max_motor_current] >= 11000;
        }

        public override float GetSlewRateMax() {
            if (!IsUpgraded()) return MaxSlewRateNmS;

            return MaxSlewRateNmSUpgraded;
        }

        /// <summary>
        /// originalType forces DD10 even on an upgraded unit, so callers can ask for the base
        /// model; otherwise an upgraded unit reports DD10Plus.
        /// </summary>
        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false) {
            if (!IsUpgraded() || originalType) return WheelbaseHardwareType.DD10;

            return WheelbaseHardwareType.DD10Plus;
        }

        /// <summary>
        /// Writes three flags into the inherited supportedFeatures map; any other feature keeps
        /// whatever value the map already holds.
        /// </summary>
        protected override void SetSupportedFeatures() {
            supportedFeatures[WheelbaseFeatureType.HighTorqueMode]        = false;
            supportedFeatures[WheelbaseFeatureType.iRacing360Hz]          = false;
            supportedFeatures[WheelbaseFeatureType.CANSupport]            = true;
        }
    }
}
