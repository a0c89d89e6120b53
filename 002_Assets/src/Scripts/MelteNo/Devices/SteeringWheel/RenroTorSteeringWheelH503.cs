/*
 * Abstract base for H503-platform wheels. It adds nothing but firmware behaviour flags and
 * forwards both constructors unchanged to RenroTorSteeringWheel.
 */
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
    public abstract class RenroTorSteeringWheelH503 : RenroTorSteeringWheel
    {
        /// <summary>
        /// bufferSize defaults to 64, though RenroTorSteeringWheelInitiumGT passes 64 explicitly
        /// anyway.
        /// </summary>
        protected RenroTorSteeringWheelH503(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64, Dictionary<int, SafeFileHandle>? gamepadSafeFileHandles = null) : base(USBPath,
            writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        { }

        protected RenroTorSteeringWheelH503(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost) {}

        /// <summary>
        /// Sets only the missing-index LED flag, by indexer assignment, so a repeated call just
        /// rewrites the same entry. The base implementation is not called.
        /// </summary>
        protected override void SetFirmwareBehaviorFlags()
        {
            FirmwareBehaviorFlags[SteeringWheelFirmwareBehaviorType.LedSequenceCommandHandlesMissingIndexes] = true;
        }
    }
}
