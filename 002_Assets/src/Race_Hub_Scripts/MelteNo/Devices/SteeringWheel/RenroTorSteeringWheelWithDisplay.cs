using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// A steering wheel with a display built in. The display is a device of its own (WinUSB) with the wheel's serial
	/// number; the wheel finds it after its own initialization and tells it which wheel it belongs to.
	/// </summary>
	public abstract class RenroTorSteeringWheelWithDisplay : RenroTorSteeringWheel
	{
		private const int DisplayMatchTimeoutMs = 5000;
		private const int DisplayMatchIntervalMs = 100;

		/// <summary>The display of this wheel, once found.</summary>
		public RenroTorDisplay WheelDisplay { get; private set; }

		public IFirmwareVersion DisplayFirmwareVersion { get; private set; }

		public new SteeringWheelWithDisplayCommunicationService CommunicationService =>
			(SteeringWheelWithDisplayCommunicationService)communicationService;

		protected RenroTorSteeringWheelWithDisplay(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
			uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
			: base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
		{
		}

		/// <summary>Takes wheel, bootloader and display versions from the extended firmware version reply.</summary>
		public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESPONSE_EXTENDED firmwareVersionStruct)
		{
			FirmwareVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.FirmwareVersion);
			BootloaderVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.BootloaderVersion);
			DisplayFirmwareVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.DisplayFirmwareVersion);
		}

		protected override void PostInitialize()
		{
			base.PostInitialize();
			Task.Run(FindDisplay);
		}

		/// <summary>Looks for the display with this wheel's serial number for a while, and links the two.</summary>
		private async Task FindDisplay()
		{
			DateTime start = DateTime.Now;
			while (connected && WheelDisplay == null && (DateTime.Now - start).TotalMilliseconds < DisplayMatchTimeoutMs)
			{
				if (GlobalDeviceManager.TryFindMatchingDisplay(SerialNumber, out RenroTorDisplay display))
				{
					WheelDisplay = display;
					display.SetSteeringWheel(this);
					return;
				}

				await Task.Delay(DisplayMatchIntervalMs);
			}
		}
	}
}
