/*
 * Queues USB commands for a handbrake on a shared communicator and writes each decoded reply into
 * the handbrake model. Each public "WithAction" method wraps a private worker in a lambda for
 * AddToQueue, so the worker runs only when the communicator executes it. A worker serializes a
 * command struct and sends it with SendDataWithReturn. It checks byte 0 of the reply against
 * CommunicationResult.Success, deserializes the payload at a fixed offset and passes it to a
 * handbrake setter. Failures go to ErrorInformer instead of being thrown.
 * SetHandbrakeInputModeWithAction is the only queuing method that tolerates a null communicator
 * after Dispose, through its null-conditional call.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;
using Mediators.Handbrake;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
	public partial class
		HandbrakeGeneralFunctions : ICommunicationService, IDisposable
	{
		protected DeviceUsbCommunicator deviceUsbCommunicator;
		protected RenroTorHandbrake handbrake;

		/// <summary>
		/// One-element buffer reused by GetAnalogInputsExtended: its length sets how many
		/// PedalAnalogValues structs are copied from a reply, and the same array instance is
		/// overwritten in place and passed to SetAnalogInputs on every read.
		/// </summary>
		private PedalAnalogValues[] HandbrakeAnalogValues = new PedalAnalogValues[1];

		public HandbrakeGeneralFunctions(
			DeviceUsbCommunicator deviceUsbCommunicator, RenroTorHandbrake handbrake)
		{
			this.deviceUsbCommunicator = deviceUsbCommunicator;
			this.handbrake = handbrake;
		}

		/// <summary>
		/// Only drops the two references; the communicator itself is not disposed here, and any
		/// queued lambda that runs afterwards reads these null fields.
		/// </summary>
		public void Dispose()
		{
			deviceUsbCommunicator = null;
			handbrake = null;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Queues the caller's action unchanged, so arbitrary work can be ordered among the device
		/// commands on the same queue.
		/// </summary>
		public void AddDummyCommandToQueue(Action action)
		{
			deviceUsbCommunicator.AddToQueue(action);
		}

		/// <summary>
		/// Get device serial number and active FW version
		/// </summary>
		public void GetDeviceInfoAndStatus()
		{
			// Both requests go through the queue in this order, firmware first with a 1000
			// timeout, then serial; neither runs inside this call.
			GetFirmwareVersionWithAction(1000);
			GetProductSerial();
		}

		/// <summary>
		/// Get serial number from device
		/// </summary>
		public void GetProductSerial()
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				var result = deviceUsbCommunicator.SendDataWithReturn(
					GeneralFunctionsUtilPIC.GetProductSerial());

				// A null result means no reply. Byte 0 is the status, and the serial model is left
				// untouched on any failure.
				if (result != null && result[0] == (byte)CommunicationResult.Success)
				{
					// The range end is exclusive, so bytes 2 through 11 (ten bytes) are decoded as
					// ASCII; byte 1 is skipped.
					string serial =
						System.Text.Encoding.ASCII.GetString(result[2..12]);
					handbrake.SetSerialNumber(serial);
				}

				return;
			});
		}

		/// <summary>
		/// Get Firmware version. Use a delayed custom timeout value to allow command pass, while
		/// Handbrake can still process long running commands until it has a return value
		/// </summary>
		public void GetFirmwareVersionWithAction(int timeout = 1000)
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				GetFirmwareVersion(timeout);
				return;
			});
		}

		/// <summary>
		/// Get firmware version
		/// </summary>
		private void GetFirmwareVersion(int timeout)
		{
			byte[] commandPackage = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
			{
				UsbCollection = (byte)DeviceCollection.General,
				UsbGroupCommand = (byte)GeneralCommands.Get_Firmware_Version
			});

			// The timeout is passed through from the caller so a slow device can still answer
			// before the communicator gives up.
			byte[] returnMessage = deviceUsbCommunicator.SendDataWithReturn(commandPackage,
				DeviceCollection.General, 5, timeout);

			if (returnMessage == null)
			{
				ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version");
				return;
			}

			if (returnMessage[0] == (byte)CommunicationResult.Success)
			{
				// The firmware struct starts at offset 1, directly after the status byte.
				var usbFirmwareVersionResp =
					StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(returnMessage, 1);
				handbrake.ParseFirmwareVersionStruct(usbFirmwareVersionResp);
			}
			else
			{
				ErrorInformer.AddMessageWithTrace(
					"GetFirmwareVersion - communication was not successful. Result is " +
					(CommunicationResult)returnMessage[0], Environment.StackTrace);
			}
		}

		/// <summary>
		/// Calls the worker on the caller's thread immediately, without going through the queue
		/// used by every other command here.
		/// </summary>
		public void EnterBootloaderDirectly()
		{
			EnterBootloader();
		}
		
		private void EnterBootloader()
		{
			// The header is serialized padded to the communicator's buffer size and sent with
			// SendDataNoRead, so no reply or status is checked.
			byte[] commandPackage = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
			{
				UsbCollection = (byte)DeviceCollection.General,
				UsbGroupCommand = (byte)GeneralCommands.JumpToBootloader
			}, deviceUsbCommunicator.UBufferSize);

			deviceUsbCommunicator.SendDataNoRead(commandPackage);
		}

		/// <summary>
		/// Get Game Profile ID.
		/// </summary>
		public void GetGameProfileIDWithAction()
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				GetGameProfileID();
				return;
			});
		}

		/// <summary>
		/// Get Game Profile ID.
		/// </summary>
		private void GetGameProfileID()
		{
			byte[] commandPackage = StructUtil.Serialize(new GetGameProfileIDPackage()
			{
				DeviceCollection = (byte)DeviceCollection.Pedals,
				SubFunctions = (byte)PedalSubFunctions.PedalsGeneral,
				GetAnalogOptions = (byte)PedalGeneralFunctions.Get_Game_Profile_ID
			});

			byte[] returnMessage = deviceUsbCommunicator.SendDataWithReturn(commandPackage,
				DeviceCollection.Pedals);

			if (returnMessage != null && returnMessage[0] == (byte)CommunicationResult.Success)
			{
				// Sixteen bytes starting at offset 2 (indices 2 to 17) form the Guid, in the byte
				// order the Guid(byte[]) constructor uses.
				byte[] byteGuid = returnMessage[2..(2 + 16)];
				Guid profileID;
				try
				{
					profileID = new Guid(byteGuid);
				}
				catch (Exception e)
				{
					ErrorInformer.AddMessageWithTrace(e.Message, e.StackTrace);
					return;
				}

				// Reached only on success; on every failure path currentProfileGuid keeps its
				// previous value.
				handbrake.currentProfileGuid = profileID;
			}
			else
			{
				if (returnMessage != null)
				{
					ErrorInformer.AddErrorMessage(
						$"GetGameProfileID - communication was not successful. Result is {(CommunicationResult)returnMessage[0]}");
				}
				else
				{
					ErrorInformer.AddErrorMessage(
						"GetGameProfileID - communication was not successful. return was null");
				}
			}
		}

		/// <summary>
		/// Set Game Profile ID.
		/// </summary>
		public void SetGameProfileIDWithAction(Guid profileID)
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				SetGameProfileID(profileID);
				return;
			});
		}

		public void GetAnalogInputsWithAction()
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				GetAnalogInputsExtended();
				return;
			});
		}

		private unsafe void GetAnalogInputsExtended()
		{
			byte[] commandPackage = AnalogUtilPIC.CreateGetAnalogInputExtendedDataPackage();

			byte[] returnMessage = deviceUsbCommunicator.SendDataWithReturn(commandPackage,
				DeviceCollection.Pedals);
			if (returnMessage == null || returnMessage[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage("Failed to get pedal analog inputs");
				return;
			}

			// Pinning keeps the reply array at a fixed address while the span reads it through a
			// raw pointer.
			var h3 = System.Runtime.InteropServices.GCHandle.Alloc(returnMessage,
				System.Runtime.InteropServices.GCHandleType.Pinned);

			// Reinterprets reply bytes from index 2 onward as PedalAnalogValues structs. With one
			// element, sizeof(PedalAnalogValues) bytes are copied starting at byte 2.
			var test = new Span<PedalAnalogValues>(
				(System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(
					returnMessage, 2)
					.ToPointer()), HandbrakeAnalogValues.Length);

			test.CopyTo(HandbrakeAnalogValues);

			// Freed only after CopyTo, because the span points into the pinned array and must not
			// be read once the pin is released.
			h3.Free();

			handbrake.SetAnalogInputs(HandbrakeAnalogValues);
		}

		public void SaveAllSettingsWithAction()
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				// The save command is queued like the others but its reply is not read.
				deviceUsbCommunicator.SendDataNoRead(
					GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage());
			});
		}
		
		public void SetHandbrakeButtonThresholdWithAction(ushort threshold)
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				SetHandbrakeButtonThreshold(threshold);
			});
		}

		public void GetHandbrakeButtonThresholdWithAction()
		{
			deviceUsbCommunicator.AddToQueue(() =>
			{
				GetHandbrakeButtonThreshold();
			});
		}
		
		private void GetHandbrakeButtonThreshold()
		{
			var usbCommandPacketHid = new UsbCommandPacketHid()
			{
				id = (byte)DeviceCollection.Pedals,
				usbCommand = (byte)PedalSubFunctions.PedalsGeneral,
				subCommand = (byte)PedalGeneralFunctions.HandbrakeButtonThreshold,
			};

			var rawData = StructUtil.Serialize(usbCommandPacketHid);

			byte[] returnData = deviceUsbCommunicator.SendDataWithReturn(rawData);
			if (returnData[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage(
					$"Get Handbrake threshold failed in device {handbrake.GetDeviceName()} with result: {Enum.GetName(typeof(CommunicationResult), returnData[0])}");
				return;
			}

			// The threshold is read as a 16-bit value at offset 2 of the reply.
			var returnPackage =
				StructUtil.Deserialize<UInt16>(returnData, 2);
		}

		public void SetHandbrakeInputModeWithAction(HandbrakeInputModes mode)
		{
			deviceUsbCommunicator?.AddToQueue(() =>
			{
				SetHandbrakeInputMode(mode);
			});
		}

		private void SetHandbrakeInputMode(HandbrakeInputModes mode)
		{
			var usbCommandPacketHid = new UsbCommandPacketHid()
			{
				id = (byte)DeviceCollection.Pedals,
				usbCommand = (byte)PedalSubFunctions.Set_Analog_Options,
				subCommand = (byte)SetAnalogOptions.Set_Input_Mode,
			};
			// The requested mode travels in the first byte of the packet's fixed data buffer.
			usbCommandPacketHid.data.FixedElementField = (byte)mode;
			
			var rawData =
				StructUtil.Serialize(usbCommandPacketHid);

			// The predicate built from these three enum values is handed to SendDataWithReturn
			// together with the packet.
			var returnData = deviceUsbCommunicator.SendDataWithReturn(rawData,
				FuncUtil.CreateUsbValidationFunc(new Enum[]
				{
					DeviceCollection.General,
					PedalSubFunctions.Set_Analog_Options,
					SetAnalogOptions.Set_Input_Mode
				}));

			if (returnData[0] != (byte)CommunicationResult.Success)
			{
				ErrorInformer.AddErrorMessage(
					$"Set Handbrake Input Mode in progress call failed in device {handbrake.GetDeviceName()} with result: {Enum.GetName(typeof(CommunicationResult), returnData[0])}");
				return;
			}

			// Deserializing from offset 1 lays the echoed packet over the same struct, so the
			// device's mode sits at data.FixedElementField.
			var returnPackage =
				StructUtil.Deserialize<UsbCommandPacketHid>(returnData, 1);


			HandbrakeInputModes returnMode = (HandbrakeInputModes)returnPackage.data.FixedElementField;

			// The model is updated only when the device echoes the requested mode; a mismatch is
			// logged and the previous mode stays.
			if (returnMode != mode)
			{
				ErrorInformer.AddErrorMessage(
					$"Set Pedal Calibration in progress failed - returned mode was {returnMode} instead of {mode}.");
				return;
			}

			handbrake.SetInputMode(returnMode);
		}

		public void GetHandbrakeInputModeWithAction(bool useReplacementQueue = false)
		{
			void Action() => GetHandbrakeInputMode();
			// Both branches queue the same local function; the flag only chooses the queue, with
			// GetMode as the key for the replacement queue.
			if (useReplacementQueue)
				deviceUsbCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetMode, Action);
			else
				deviceUsbCommunicator.AddToQueue(Action);
		}
	}
}
