/*
 * Shared base of the shifters. It builds the communication, analog and LED services, asks the
 * device for its stored settings, and keeps the latest gear inputs in one array of eight holders.
 * Both constructors choose the transport, HID handles or a CAN host, and fill the holders straight
 * away. PostInitialize uses the services that SetupForInitialize creates, queues the settings
 * reads, and on HID with a handle for collection 1 starts a thread that polls the gamepad report.
 * Button bits from that thread and values passed to SetAnalogInputs both land in latestInput and
 * go out as AnalogInput events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Mediators.Shifter;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Assets.Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.GeneralFunctions;
using Race_Hub_Scripts.Services.LED;
using Race_Hub_Scripts.Services.SoftwareUpdate;

namespace Race_Hub_Scripts.MelteNo.Devices.Shifter
{
	/// <summary>
	/// Base of the shifters: an H-pattern or sequential shifter built on the pedal electronics, with one analog
	/// value a gear position and one button a gear in its gamepad report.
	/// </summary>
	public abstract class RenroTorShifter : RenroTorDevice
	{
		public const int NUMBER_OF_ANALOG_PINS = 8;
		/// <summary>
		/// Collection 1 carries the gamepad report; entry 0 keys the handle dictionary, tags the
		/// polling thread and is read on each poll.
		/// </summary>
		private static readonly List<int> _gamepadCollectionNumbers = new List<int> { 1 };

		/// <summary>Bit of the analog position mask that marks each gear of the H pattern (reverse last).</summary>
		public static readonly ushort[] ShiftHpatternAdcvalMask = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };

		protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

		/// <summary>
		/// One holder per analog pin; holder 0 also keeps the eight gear button states, each 0 or
		/// 1, from the gamepad report.
		/// </summary>
		private readonly ShifterInputHolder[] latestInput = new ShifterInputHolder[NUMBER_OF_ANALOG_PINS];

		public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);
		public AnalogSettings analogSettings;
		public AnalogSettings AnalogSettings => analogSettings;
		public PedalAnalogService analogService { get; private set; }
		public LEDService LedService { get; private set; }
		public ShifterGeneralFunctions ShifterGeneralFunctions => (ShifterGeneralFunctions)communicationService;
		public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;
		public ShifterInputModes InputMode { get; private set; }
		public bool CalibrationInProgress { get; private set; }
		public Guid currentProfileGuid = Guid.Empty;
		/// <summary>Features of the pedal electronics that the shifter has: calibration runs, nothing else.</summary>
		public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new Dictionary<PedalFeatureType, bool>
		{
			{ PedalFeatureType.CalibrationInProgressState, true }
		};

		protected RenroTorShifter(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64u,
			Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null)
			: base(USBPath, writeHandle, readHandle, 1u, gamepadCollectionHandles)
		{
			// DeviceCommunicator casts to this type, so the HID path must create a HidV2
			// communicator here.
			deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize);
			InitInputHolders();
		}

		protected RenroTorShifter(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost)
			: base(usbPath, pidVidHolder)
		{
			// Takes its buffer size from the CAN host, so the host must not be null.
			deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
			InitInputHolders();
		}

		private void InitInputHolders()
		{
			DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
			for (var i = 0; i < latestInput.Length; i++)
			{
				// Eight button slots per holder; the gamepad parser indexes holder 0's slots by
				// gear, 0 to 7.
				latestInput[i] = new ShifterInputHolder { buttons = new int[NUMBER_OF_ANALOG_PINS] };
			}
		}

		protected override void SetupForInitialize()
		{
			communicationService = new ShifterGeneralFunctions(DeviceCommunicator, this);
			// Eight pins, matching latestInput, because SetAnalogInputs reads calibration min and
			// max of AnalogPins at the same index.
			analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);
			analogService = new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
			LedService = new LEDService(DeviceCommunicator, this);
			// nine LEDs, as its LED mediator's base layer and gear patterns hold them
			Leds = new List<SimDeviceLed>();
			for (var i = 0; i < 9; i++)
			{
				Leds.Add(new SimDeviceLed(i));
			}
		}

		protected override void PostInitialize()
		{
			// These reads are queued; the wait at the end holds PostInitialize until the
			// communicator's queue is empty and its tasks are done.
			ShifterGeneralFunctions.GetGameProfileIDWithAction();
			ShifterGeneralFunctions.GetShifterInputModeWithAction();
			ShifterGeneralFunctions.GetShifterCalibrationWithAction();
			ShifterGeneralFunctions.GetShifterCalibrationThresholdWithAction();

			// CAN links, and HID links without a handle for collection 1, get no polling thread.
			if (UsbConnectionType != SimDeviceUsbConnectionType.HiCan && GamepadCollectionHandles.ContainsKey(_gamepadCollectionNumbers[0]))
			{
				DeviceCommunicator.CreateGamepadCollectionThread(() =>
				{
					while (connected)
					{
						// While firmware is being updated, the loop sleeps 5 ms a turn and sends
						// no reads.
						if (SoftwareUpdateService.IsUpdatingFirmware)
						{
							Thread.Sleep(5);
							continue;
						}

						ReadAndParseGamepadCollection();
					}
				}, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
			}

			deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
		}

		private void ReadAndParseGamepadCollection()
		{
			// Byte 0 of the reply is the result code; the gamepad report starts at offset 1.
			var gamepadCollection = DeviceCommunicator.ReadDataWithLoopAndRetries((DeviceCollection)1, 0, _gamepadCollectionNumbers[0], 100);
			// A null or failed read is dropped, leaving the last button states in place.
			if (gamepadCollection == null || gamepadCollection[0] != (byte)CommunicationResult.Success) return;

			var gamepadHid = StructUtil.Deserialize<ShifterGamepadHid>(gamepadCollection, 1);
			var changed = false;
			for (var gear = 0; gear < latestInput[0].buttons.Length; gear++)
			{
				// Bit number gear of the button mask: buttons 0b101 gives gears 0 and 2 as 1 and
				// the rest as 0.
				var pressed = (int)((gamepadHid.buttons >> gear) & 1);
				if (latestInput[0].buttons[gear] == pressed) continue;
				latestInput[0].buttons[gear] = pressed;
				changed = true;
			}

			// The event fires only when a bit changed since the last poll, not on every read.
			if (changed)
			{
				OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
			}
		}

		/// <summary>Takes the analog values of the gear positions, as read and as compensated by the firmware.</summary>
		public void SetAnalogInputs(ushort[] analogValues, ushort[] analogValuesCompensated)
		{
			// Stops at the shorter of latestInput and analogValues; analogValuesCompensated and
			// AnalogPins must cover the same indexes.
			for (var i = 0; i < latestInput.Length && i < analogValues.Length; i++)
			{
				latestInput[i].raw = analogValues[i];
				latestInput[i].calibrated = analogValuesCompensated[i];
				latestInput[i].sensorMin = analogSettings.AnalogPins[i].CalibrationMin;
				latestInput[i].sensorMax = analogSettings.AnalogPins[i].CalibrationMax;
			}

			// Raised on every call, even when no value changed.
			OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
		}

		public ShifterInputHolder GetShifterInputHolder(int gear)
		{
			// Valid gears are 0 to 7, the holder indexes; outside that range an error is logged
			// and null returned.
			if (gear < 0 || gear >= latestInput.Length)
			{
				ErrorInformer.AddErrorMessage($"{GetDeviceName()} - Invalid gear {gear}");
				return null;
			}

			return latestInput[gear];
		}

		public void SetCalibrationInProgress(bool inProgress)
		{
			CalibrationInProgress = inProgress;
		}

		public void SetInputMode(ShifterInputModes inputMode)
		{
			// An equal mode returns early, so Mode events come only on a change.
			if (inputMode == InputMode) return;
			InputMode = inputMode;
			OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.Mode, -1, InputMode));
		}

		public override void CheckFirmwareVersionState()
		{
			// The cast throws if FirmwareVersion holds a type other than
			// VersionBasedFirmwareVersion.
			SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (DataObjects.FirmwareVersions.VersionBasedFirmwareVersion)FirmwareVersion);
		}

		public override string GetFirmwareString()
		{
			return FirmwareVersion?.PresentableString ?? string.Empty;
		}

		public override bool HasLeds()
		{
			return Leds != null && Leds.Count > 0;
		}
	}
}
