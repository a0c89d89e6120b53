/*
 * Describes one wheelbase model to the shared RenroTorWheelbase base. It supplies fixed identity
 * values, a 64-byte buffer size, no LED strips, torque and slew limits, and a feature table.
 * Several answers depend on IsUpgraded, which reads the addr_max_motor_current setting through the
 * base indexer and compares it with 9000. The torque constant, the slew-rate limit and the
 * reported hardware type all branch on that one test, so they change together whenever that
 * setting changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Mediators.LedRendering;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    public class RenroTorWheelbaseInitium : RenroTorWheelbase
    {
        private const uint BufferSize = 64;

        /// <summary>
        /// Used while IsUpgraded is false; once upgraded, GetTorqueConstant switches to
        /// TorqueConstant below.
        /// </summary>
        private const float TorqueConstantLowPower = 0.775f;
        private const float TorqueConstant = 0.710f;

        private static string Name => "Initium Wheelbase";
        private static string UiName => "Initium";

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// A strip count and length of zero, together with the empty side dictionary below, mean
        /// this model exposes no LED strips.
        /// </summary>
        public override int LedStripCount => 0;

        public override int LedStripLength => 0;

        public override bool SelfUpgradable => true;

        /// <summary>
        /// Expression-bodied, so each read builds a new one-element array.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new[]
        {
            new HidPidVidHolder(9267, 62212, (uint) 10000.0D, ushort.MinValue, UsbRevisionType.USB2_0, -1, Guid.Empty),
        };

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);

        public override float MaxTorqueNm => 8f;
        public override float MaxSafeTorqueNm => 5f;
        protected override float MaxSlewRateNmS => 2000f;
        /// <summary>
        /// Not an override; only GetSlewRateMax below reads it.
        /// </summary>
        protected float MaxSlewRateNmSUpgraded => 2500f;

        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } =
            new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>());

        public RenroTorWheelbaseInitium(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, BufferSize, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Lets a caller pass the base a buffer size other than 64, but GetBufferSize still returns
        /// the BufferSize constant.
        /// </summary>
        public RenroTorWheelbaseInitium(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null, uint bufferSize = BufferSize) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }

        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>
        {
            SimDeviceType.Wheelbase,
            SimDeviceClass.Initium
        };

        public override string GetDeviceName()
        {
            return Name;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        /// <summary>
        /// Example: a setting of 8999 gives 0.775, while 9000 or more gives 0.710.
        /// </summary>
        public override float GetTorqueConstant()
        {
            if(!IsUpgraded())
                return TorqueConstantLowPower;

            return TorqueConstant;
        }

        public override uint GetBufferSize()
        {
            return BufferSize;
        }

        public override bool IsUpgraded()
        {
            // The threshold is inclusive, so 9000 counts as upgraded.
            return this[WheelbaseHardwareSettings.addr_max_motor_current] >= 9000;
        }

        public override float GetSlewRateMax()
        {
            if(!IsUpgraded())
                return MaxSlewRateNmS;

            return MaxSlewRateNmSUpgraded;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // With originalType true, the result is Initium even on an upgraded unit, which gives
            // callers the base model.
            if (!IsUpgraded() || originalType)
                return WheelbaseHardwareType.Initium;
            
            return WheelbaseHardwareType.InitiumPlus;
        }

        protected override void SetSupportedFeatures()
        {
            // Switches HighTorqueMode and iRacing360Hz off and CANSupport on; feature entries not
            // named here are not touched by this method.
            supportedFeatures[WheelbaseFeatureType.HighTorqueMode] = false;
            supportedFeatures[WheelbaseFeatureType.iRacing360Hz] = false;
            supportedFeatures[WheelbaseFeatureType.CANSupport] = true;
        }
    }
}
