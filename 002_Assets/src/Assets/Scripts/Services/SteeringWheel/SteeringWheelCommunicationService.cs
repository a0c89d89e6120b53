/*
 * Wraps one steering wheel's USB command set around a shared DeviceUsbCommunicatorAsync and the
 * wheel model held in csa. Most public *WithAction methods only enqueue a lambda on the
 * communicator's queue, so they return at once and the work runs later in queue order. The private
 * worker builds a command struct, serializes it, sends it, and treats a reply whose byte 0 equals
 * DeviceCollection.General as success. Only then does it write the result into csa, raising
 * OnHioDeviceInputChanged when an input mode really changed; failures go to ErrorInformer. The LED
 * path is sized once by the constructor and then streams colors from the LED mediator to the wheel
 * in chunks.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using UtilsGeneric;

namespace Race_Hub_Scripts.Services.SteeringWheel {
    public unsafe partial class SteeringWheelCommunicationService : ICommunicationService, IDisposable {
        //Internal
        protected DeviceUsbCommunicatorAsync deviceUsbCommunicator;
        /// <summary>
        /// Wheel model that every successful reply is written into (serial, firmware, modes, LED
        /// state, clutches); set by the constructor and cleared by Dispose.
        /// </summary>
        protected RenroTorSteeringWheel csa;

        /// <summary>
        /// Reusable chunk of LED colors for one HiCan message; stays null unless the connection
        /// type is HiCan, and is overwritten in place for every message.
        /// </summary>
        private COLOR_LED_STRUCT_NO_INTENSITY_TYPE[] ledColorStructs = null;
        /// <summary>
        /// Byte length of the whole ledColorStructs array; every HiCan message copies exactly this
        /// many bytes, even when fewer slots were filled.
        /// </summary>
        private int ledColorStructsSize;
        /// <summary>
        /// Header fields stay fixed after InitLedFields; only Data is rewritten per message, with
        /// the offset/flag byte at Data[0] and colors from Data[1].
        /// </summary>
        private USB_SET_LED_COMMAND_TYPE ledCommand;
        private SteeringWheelLedServerSequenceData ledColorStructLedServer;
        private SteeringWheelLedServerCommand ledServerCommand;
        readonly int ledsPerPacketCANLedServer = 18;
        uint hostBufferSize;
        private DateTime timeLastLedTransmission = DateTime.MinValue;

        /// <summary>
        /// Both fields must be assigned before InitLedFields runs, because it reads
        /// csa.UsbConnectionType and the communicator's PayloadSize.
        /// </summary>
        public SteeringWheelCommunicationService(DeviceUsbCommunicatorAsync deviceUsbCommunicator, RenroTorSteeringWheel steeringWheel) {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.csa = steeringWheel;
            InitLedFields();
        }

        #region Device Communication

        /// <summary>
        /// Sizes the LED chunk so that one message's colors fit the payload after a 4-byte header.
        /// If a struct were 3 bytes with PayloadSize 64, usable space is 60: 16 LEDs (48 bytes) get
        /// a 16-slot array, while 24 LEDs (72 bytes) get 60 / 3 = 20 slots and are sent over two
        /// messages. Exactly 60 bytes takes the else branch but still yields 20 slots.
        /// </summary>
        private void InitLedFields()
        {
            if (csa.UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
            {
                int singleLedSize = Marshal.SizeOf(new COLOR_LED_STRUCT_NO_INTENSITY_TYPE());
                int totalLedSize = csa.LedCountUsed * singleLedSize;
                int usablePayloadSize = deviceUsbCommunicator.PayloadSize - 4; // -4 for header
                if (totalLedSize < usablePayloadSize)
                {
                    ledColorStructs = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[csa.LedCountUsed];
                }
                else
                {
                    int colorStructsPerMessage = usablePayloadSize / singleLedSize;
                    ledColorStructs = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[colorStructsPerMessage];
                }
                // size of that array of structs - used for memmove
                ledColorStructsSize = ledColorStructs.Length * singleLedSize;

                // Built once here and reused by SetAllLedColorsOnWheelHiCan, so only Data needs to
                // change between messages.
                ledCommand = new USB_SET_LED_COMMAND_TYPE
                {
                    UsbCollection = (byte)DeviceCollection.General,
                    UsbGroupCommand = (byte)GeneralGroupCommands.LedCommands,
                    UsbLedCommand = (byte)LedCommands.Led_Sequence
                };

                ledServerCommand = new SteeringWheelLedServerCommand()
                {
                    Id = 107,
                    Command = (byte)CAN_FRAME_COMMAND_ID.LED_SERVER_COMMAND,
                    LedServerCommand = (byte)ServerLedSequenceCommand.End,
                    ledData = ledColorStructLedServer
                };

                // The cast requires that a HiCan connection type always comes with a
                // DeviceUsbCommunicatorHiCan; any other communicator type throws
                // InvalidCastException here, inside the constructor.
                hostBufferSize = ((DeviceUsbCommunicatorHiCan)deviceUsbCommunicator).DeviceUsbCommunicatorCanHost.UBufferSize;
            }
        }

        #region General description
        /// <summary>
        /// requests general description from HID
        /// gets: firmware with action
        /// gets: status packet with action
        /// gets: product serial with action
        /// </summary>
        public virtual void GetDeviceInfoAndStatus() {
            // Each call only enqueues its request; the status request goes through the unique
            // replacement queue, while the other two use the plain queue.
            GetFirmwareVersionWithAction();
            GetStatusPacketWithAction();
            GetProductSerialWithAction();
        }
        #endregion

        /// <summary>
        /// Runs later on the communicator's queue; this method returns immediately, and the value
        /// produced by SendDataWithReturn stays inside the lambda.
        /// </summary>
        public void SendUsbCommandWithReturn(byte[] buffer) {
            // sends manual proprietary command and returns response
            deviceUsbCommunicator.AddToQueue(() => {
                deviceUsbCommunicator.SendDataWithReturn(buffer, uint.MaxValue, 5);
            });
        }

        /// <summary>
        /// Lets callers place their own action in the same queue, so it runs in order with the
        /// device commands queued around it.
        /// </summary>
        public void AddDummyCommandToQueue(Action action) {
            deviceUsbCommunicator.AddToQueue(action);
        }

        /// <summary>
        /// With rebootWheel set, two extra bytes are appended after the factory-default payload
        /// (reboot flag 1, then 0xff), giving a payload two bytes longer.
        /// </summary>
        public void SetFactoryDefaults(RenroTorWheelHardwareId id, bool rebootWheel = false) {
            deviceUsbCommunicator.AddToQueue(() => {
                byte[] data = GeneralFunctionsUtilPIC.SetFactoryDefaults((byte)id);
                if (rebootWheel) {
                    data = data.Append((byte)1).ToArray(); // reboot
                    data = data.Append((byte)0xff).ToArray(); // bootloader timeout
                }

                // Here byte 0 of the reply is read as a CommunicationResult and compared with
                // Success, unlike most methods in this class, which compare it with
                // DeviceCollection.General.
                CommunicationResult result = (CommunicationResult)deviceUsbCommunicator.SendDataWithReturn(data, uint.MaxValue, 5)[0];
                if (result != CommunicationResult.Success) {
                    ErrorInformer.AddMessageWithTrace($"Factory Default not set - communication error: {result}", Environment.StackTrace);
                }
            });
        }

        /// <summary>
        /// Fire-and-forget: no reply is read, and an error is logged only if SendDataNoRead itself
        /// reports false.
        /// </summary>
        public void RebootDeviceWithAction() {
            deviceUsbCommunicator.AddToQueue(() => {
                var data = GeneralFunctionsUtilPIC.RebootDevice();

                if (!deviceUsbCommunicator.SendDataNoRead(data, 0)) {
                    ErrorInformer.AddMessageWithTrace("Steering Wheel was not rebooted", Environment.StackTrace);
                }
            });
        }

        /// <summary>
        /// The retry count is cast to uint without a check, so a negative value wraps, e.g. -1
        /// becomes 4294967295.
        /// </summary>
        public virtual void GetProductSerialWithAction(int retries = 1) {
            deviceUsbCommunicator.AddToQueue(() => { ActionUtil.ExecuteActionWithRetries(GetProductSerial, (uint)retries); });
        }

        /// <summary>
        /// Returns a bool so the retry helper can see each attempt's outcome; false for no reply or
        /// a wrong first byte, otherwise whatever csa.SetSerialNumber returns.
        /// </summary>
        private bool GetProductSerial() {
            var data = GeneralFunctionsUtilPIC.GetProductSerial();
            byte[] buffer = deviceUsbCommunicator.SendDataWithReturn(data, (DeviceCollection)(byte)DeviceCollection.General, 5, 1000);

            if (buffer == null || buffer[0] != (byte)DeviceCollection.General) { return false; }
            // The range 2..12 excludes its end, so this reads the 10 bytes at indexes 2 to 11,
            // matching the 10-byte length SetProductSerial enforces; a reply shorter than 12 bytes
            // makes the slice throw.
            string serial = Encoding.ASCII.GetString(buffer[2..12]);
            return csa.SetSerialNumber(serial);
        }

        public void SetProductSerial(string serial) {
            deviceUsbCommunicator.AddToQueue(() => {
                byte[] serialBytes = Encoding.ASCII.GetBytes(serial);
                // ASCII encoding gives one byte per character for plain ASCII text, so this
                // effectively requires a 10-character serial.
                if (serialBytes.Length != 10) {
                    ErrorInformer.AddMessageWithTrace($"Incorrect serial number lenght: {serialBytes.Length} - should be 10", Environment.StackTrace);
                    return;
                }

                var data = GeneralFunctionsUtilPIC.SetProductSerial(serialBytes);
                byte[] response = deviceUsbCommunicator.SendDataWithReturn(data, uint.MaxValue, 5);
                if (response[0] != (byte)DeviceCollection.General) {
                    ErrorInformer.AddMessageWithTrace("Error while sending serial number", Environment.StackTrace);
                }
                csa.SetSerialNumber(serial);
            });
        }

        public void SetHidDescriptorTypeWithAction(SteeringWheelDescriptorType type) {
            deviceUsbCommunicator.AddToQueue(() => { SetHidDescriptorType(type); });
        }

        /// <summary>
        /// Data[0] carries the requested descriptor type. After a successful send, csa.connected is
        /// set to false; nothing in this method sets it back.
        /// </summary>
        private void SetHidDescriptorType(SteeringWheelDescriptorType type) {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.SetHidDescriptorCommand
            };
            command.Data[0] = (byte)type;
            // Serialized to the communicator's UBufferSize, like most commands here;
            // SetLedOverallState uses a fixed 64 instead.
            byte[] serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            bool sent = deviceUsbCommunicator.SendDataNoRead(serializedCommand);

            if (sent) {
                csa.connected = false;
            }
        }

        public void GetHidDescriptorTypeWithAction(uint retries = 1) {
            // The only method here that uses ?. on the communicator, so it does nothing instead of
            // throwing when Dispose has already run.
            deviceUsbCommunicator?.AddToQueue(() => { ActionUtil.ExecuteActionWithRetries(GetHidDescriptorType, retries); });
        }

        private bool GetHidDescriptorType() {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.GetHidDescriptorCommand
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);
            // Short-circuit order matters: ParseHidDescriptorReturnPacket runs only on a non-null
            // reply that starts with General, and its bool becomes this attempt's result.
            return response != null && response[0] == (byte)DeviceCollection.General && csa.ParseHidDescriptorReturnPacket(response);
        }

        public void GetStatusPacketWithAction() {
            // Goes through the replacement queue keyed by GetStatus rather than the plain queue
            // used by most other requests.
            deviceUsbCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () => { GetStatusPacket(); });
        }

		public void GetFirmwareVersionWithAction() {
            deviceUsbCommunicator.AddToQueue(GetFirmwareVersion);
        }

        /// <summary>
        /// Calls the worker on the caller's thread, bypassing the queue, so it is not ordered with
        /// queued commands.
        /// </summary>
        public void GetFirmwareVersionDirectly() {
            GetFirmwareVersion();
        }

        /// <summary>
        /// Virtual, so derived services can replace the firmware query; both the queued and the
        /// direct entry points call through this override.
        /// </summary>
        protected virtual void GetFirmwareVersion() {
            byte[] serializedCommand = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.FirmwareVersionCommand
            }, deviceUsbCommunicator.UBufferSize);

            byte[] buffer = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General, 5, 1000);
            if (buffer == null) {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version", null);
                return;
            }
            if (buffer[0] == (byte)DeviceCollection.General) {
                // Deserializes from offset 1, skipping the status byte that was just checked.
                var response = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(buffer, 1);
                csa.ParseFirmwareVersionStruct(response);
                return;
            }
            // Any other first byte is cast to CommunicationResult only to name it in the log
            // message.
            ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {(CommunicationResult)buffer[0]}", Environment.StackTrace);
        }
        #endregion

        #region Input Configuration

        public void GetAbsoluteRotaryModeWithAction(int rotaryIndex) {
            deviceUsbCommunicator.AddToQueue(() => { GetAbsoluteRotaryMode(rotaryIndex); });
        }

        /// <summary>
        /// rotaryIndex goes into Data[0] as a byte and is also used to index
        /// HIODevice.AbsoluteEncoders; the mode applied to the model is the one the device reports
        /// back, not a requested one.
        /// </summary>
        private void GetAbsoluteRotaryMode(int rotaryIndex) {
            var command = new USB_SET_BUTTON_COMMAND_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsGetCommands,
                UsbButtonCommand = (byte)ButtonCommand.GetRotaryConfigState
            };
            command.Data[0] = (byte)rotaryIndex;
            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);

            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);
            if (response == null) {
                ErrorInformer.AddMessageWithTrace("GetAbsoluteRotaryMode - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                var responseStruct = StructUtil.Deserialize<USB_SET_ROTARY_STATE_TYPE>(response, 1);
                // SetMode's bool decides whether listeners are notified, so an unchanged mode
                // raises no input-changed event.
                if (csa.HIODevice.AbsoluteEncoders[rotaryIndex].SetMode((AbsoluteEncoderMode) responseStruct.RotaryMode)) {
                    csa.OnHioDeviceInputChanged();
                }
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"GetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult)response[0]}", Environment.StackTrace);
            }
        }

        public void SetAbsoluteRotaryModeWithAction(int rotaryIndex, AbsoluteEncoderMode mode) {
            deviceUsbCommunicator.AddToQueue(() => { SetAbsoluteRotaryMode(rotaryIndex, mode); });
        }

        /// <summary>
        /// Only negative indexes are rejected; larger values are truncated by the byte cast, e.g.
        /// 300 becomes 44 in the command while the model lookup still uses 300.
        /// </summary>
        private void SetAbsoluteRotaryMode(int rotaryIndex, AbsoluteEncoderMode mode) {
            if (rotaryIndex < 0) {
                ErrorInformer.AddMessageWithTrace("SetAbsoluteRotaryMode - rotary index was less than 0. This is not a valid index", Environment.StackTrace);
                return;
            }

            var command = new USB_SET_ROTARY_STATE_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsCommands,
                UsbButtonCommand = (byte)ButtonCommand.SetRotaryConfigState,
                RotaryIndex = (byte)rotaryIndex,
                RotaryMode = (byte)mode
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("SetAbsoluteRotaryMode - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                // The model is updated with the requested mode only after the device acknowledges
                // with General.
                if (csa.HIODevice.AbsoluteEncoders[rotaryIndex].SetMode(mode)) {
                    csa.OnHioDeviceInputChanged();
                }
            }
            else {
                ErrorInformer.AddMessageWithTrace($"SetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult)response[0]}", Environment.StackTrace);
            }
        }

        public void SetPushButtonModeWithAction(HIO_Button hioButton, ButtonMode mode) {
            deviceUsbCommunicator.AddToQueue(() => { SetPushButtonMode(hioButton, mode); });
        }

        /// <summary>
        /// An unsupported mode is logged and replaced by the first entry of SupportedButtonModes;
        /// with an empty list nothing is sent. The index check comes after this, so a negative
        /// index can log both the mode message and the index message.
        /// </summary>
        private void SetPushButtonMode(HIO_Button hioButton, ButtonMode mode) {
            if (hioButton == null) {
                ErrorInformer.AddMessage("Button is null in SetPushButtonMode");
                return;
            }

            // Mode commands address buttons by InputMapping.Index, whereas ActivateButton uses
            // HidButton.HIDMapping.Index.
            var buttonIndex = hioButton.InputMapping.Index;
            if (!hioButton.SupportedButtonModes.Contains(mode)) {
                ErrorInformer.AddMessage($"{mode} Button mode is not supported for button index {buttonIndex}");
                if (hioButton.SupportedButtonModes.Count == 0) {
                    return;
                }

                mode = hioButton.SupportedButtonModes.First();
            }

            if (buttonIndex < 0) {
                ErrorInformer.AddMessageWithTrace("SetPushButtonMode - button index was less than 0. This is not a valid index", Environment.StackTrace);
                return;
            }

            var command = new USB_SET_PUSH_BUTTON_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsCommands,
                UsbButtonCommand = (byte)ButtonCommand.SetPushButtonState,
                ButtonIndex = (byte)buttonIndex,
                PushMode = mode
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("SetPushButtonMode - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                if (hioButton.SetMode(mode)) {
                    csa.OnHioDeviceInputChanged();
                }
            }
            else {
                ErrorInformer.AddMessageWithTrace($"SetPushButtonMode - communication was not successful. Result is {(CommunicationResult)response[0]}", Environment.StackTrace);
            }
        }

        public void SetRockerSwitchModeWithAction(HIO_RockerSwitch hioRockerSwitch, ButtonMode mode) {
            deviceUsbCommunicator.AddToQueue(() => { SetRockerSwitchMode(hioRockerSwitch, mode); });
        }

        /// <summary>
        /// Unlike SetPushButtonMode, no supported-mode check is made; the requested mode is sent as
        /// given.
        /// </summary>
        private void SetRockerSwitchMode(HIO_RockerSwitch hioRockerSwitch, ButtonMode mode) {
            if (hioRockerSwitch == null) {
                ErrorInformer.AddMessage("RockerSwitch is null in SetRocketSwitchMode");
                return;
            }

            var rockerSwitchIndex = hioRockerSwitch.InputMapping.Index;

            if (rockerSwitchIndex < 0) {
                ErrorInformer.AddMessageWithTrace("SetRockerSwitchMode - switch index was less than 0. This is not a valid index", Environment.StackTrace);
                return;
            }

            var command = new USB_SET_SWITCH_BUTTON_STATE_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsCommands,
                UsbButtonCommand = (byte)ButtonCommand.SetSwitchButtonState,
                SwitchIndex = (byte)rockerSwitchIndex,
                PushMode = mode
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("SetRockerSwitchMode - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                if (hioRockerSwitch.SetMode(mode)) {
                    csa.OnHioDeviceInputChanged();
                }
            }
            else {
                ErrorInformer.AddMessageWithTrace($"SetRockerSwitchMode - communication was not successful. Result is {(CommunicationResult)response[0]}", Environment.StackTrace);
            }
        }

        public void ActivateButtonWithAction(HIO_Button hioVirtualButton, int activeTimeMs) {
            deviceUsbCommunicator.AddToQueue(() => { ActivateButton(hioVirtualButton, activeTimeMs); });
        }

        /// <summary>
        /// Only the device's acknowledgement is checked; no model state changes. A negative
        /// activeTimeMs wraps in the uint cast, e.g. -1 becomes 4294967295.
        /// </summary>
        private void ActivateButton(HIO_Button hioVirtualButton, int activeTimeMs) {
            if (hioVirtualButton == null) {
                ErrorInformer.AddMessage("VirtualButton is null in ActivateVirtualButton");
                return;
            }

            var buttonIndex = hioVirtualButton.HidButton.HIDMapping.Index;

            if (buttonIndex < 0) {
                ErrorInformer.AddMessageWithTrace("VirtualButton index was less than 0. This is not a valid index", Environment.StackTrace);
                return;
            }

            var command = new USB_ACTIVATE_VIRTUAL_BUTTON_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsCommands,
                UsbButtonCommand = (byte)ButtonCommand.ActivateDigitalButton,
                ButtonIndex = (byte)buttonIndex,
                ActiveTimeMs = (uint)activeTimeMs
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("ActivateVirtualButton - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] != (byte)DeviceCollection.General) {
                ErrorInformer.AddMessageWithTrace($"ActivateVirtualButton - communication was not successful. Result is {(CommunicationResult)response[0]}", Environment.StackTrace);
            }
        }

        public void GetClutchBitePointWithAction(int clutchIndex) {
            deviceUsbCommunicator.AddToQueue(() => { GetClutchBitePoint(clutchIndex); });
        }

        /// <summary>
        /// Maps clutch 0 to PaddleIndex.Clutch and 1 to PrimaryClutch2; any other index returns
        /// silently without sending.
        /// </summary>
        private void GetClutchBitePoint(int clutchIndex) {
            byte unitIndex;
            if (clutchIndex == 0) {
                unitIndex = (byte)PaddleIndex.Clutch;
            }
            else if (clutchIndex == 1) {
                unitIndex = (byte)PaddleIndex.PrimaryClutch2;
            }
            else {
                return;
            }

            var command = new USB_SET_BUTTON_COMMAND_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsGetCommands,
                UsbButtonCommand = (byte)ButtonCommand.GetPaddleConfigValues
            };
            command.Data[0] = unitIndex;

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            // Only the first byte of the reply is read, and nothing is written to the wheel model
            // here.
            byte response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General)[0];
        }

        public void SetClutchSettingsWithAction(int clutchIndex, ANALOG_CONNECTION connectionState, PaddleMode mode, byte bitePoint) {
            deviceUsbCommunicator.AddToQueue(() => { SetClutchSettings(clutchIndex, connectionState, mode, bitePoint); });
        }

        /// <summary>
        /// Uses the same 0/1 paddle mapping as GetClutchBitePoint; clutchIndex also indexes
        /// HIODevice.Clutches, so the mapping and that list must agree.
        /// </summary>
        private void SetClutchSettings(int clutchIndex, ANALOG_CONNECTION connectionState, PaddleMode mode, byte bitePoint) {
            byte unitIndex;
            switch (clutchIndex) {
                case 0:
                    unitIndex = (byte)PaddleIndex.Clutch;
                    break;
                case 1:
                    unitIndex = (byte)PaddleIndex.PrimaryClutch2;
                    break;
                default:
                    return;
            }

            var command = new USB_SET_UNIT_STATE_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.ButtonsCommands,
                UsbButtonCommand = (byte)ButtonCommand.SetPaddleConfigValues,
                UsbUnitIndex = unitIndex,
                Connection = connectionState,
                Mode = mode,
                Bitepoint = bitePoint
            };

            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);
            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, uint.MaxValue, 5);
            if (response == null) {
                ErrorInformer.AddMessageWithTrace("SetClutchSettings - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                // Connection state, mode and raw bite point are all applied locally only after the
                // device acknowledges with General.
                var clutch = csa.HIODevice.Clutches[clutchIndex];
                clutch.SetConnectionState(connectionState);
                clutch.SetMode(mode);
                clutch.SetBitePointRaw(bitePoint);
            }
            else {
                ErrorInformer.AddMessage($"Clutch settings were not set. " +
                                         $"Communication result was: {(CommunicationResult)response[0]}");
            }
        }
        #endregion

        #region LEDs

        /// <summary>
        /// Public and not queued: it runs on the caller's thread and stores the device-reported
        /// state in csa.LedOverallState.
        /// </summary>
        public void GetLedOverallState() {
            var command = new USB_SET_LED_OVERALL_STATE_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.LedGetCommands,
                UsbLedCommand = (byte)LedCommands.Led_GetOverallLedState
            };
            var serializedCommand = StructUtil.Serialize(command, deviceUsbCommunicator.UBufferSize);

            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, (DeviceCollection)(byte)DeviceCollection.General);

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("GetLedOverallState - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                var responseStruct = StructUtil.Deserialize<USB_SET_LED_OVERALL_STATE_TYPE>(response, 1);
                csa.LedOverallState = responseStruct.UsbOverallState;
            }
            else {
                ErrorInformer.AddMessage("Overall Led state was not set" +
                                         $"Communication result was: {(CommunicationResult)response[0]}");
            }
        }

        public void SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE state) {
            deviceUsbCommunicator.AddToQueue(() => { SetLedOverallState(state); });
        }

        /// <summary>
        /// Uses a validation function from FuncUtil instead of a bare collection value. A
        /// non-General reply leaves csa.LedOverallState unchanged and logs nothing.
        /// </summary>
        private void SetLedOverallState(LED_OVERALL_STATE_TYPE state) {
            var command = new USB_SET_LED_OVERALL_STATE_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.LedCommands,
                UsbLedCommand = (byte)LedCommands.Led_SetOverallLedState,
                UsbOverallState = state
            };
            // Command to set overall global state always fits in a single 64 byte packet
            var serializedCommand = StructUtil.Serialize(command, 64);

            var response = deviceUsbCommunicator.SendDataWithReturn(serializedCommand, FuncUtil.CreateUsbValidationFunc((DeviceCollection)(byte)DeviceCollection.General));

            if (response == null) {
                ErrorInformer.AddMessageWithTrace("SetLedOverallState - no response from device", Environment.StackTrace);
                return;
            }
            if (response[0] == (byte)DeviceCollection.General) {
                csa.LedOverallState = state;
            }
        }

        public void SetAllLedsWithAction(bool useReplacementQueue = true) {
            // A single local function is shared by both branches, so the same work runs whichever
            // queue is chosen.
            void Action() => SetAllLeds();

            if (useReplacementQueue) {
                // The default path hands the action to SendAllLeds instead of the plain queue.
                deviceUsbCommunicator.SendAllLeds(Action);
            }
            else {
                deviceUsbCommunicator.AddToQueue(Action);
            }
        }

        private void SetAllLeds() {
            // Only a warning: the colors are still sent when the wheel is not in external-control
            // state.
            if (csa.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL) {
                ErrorInformer.AddMessage(csa.GetDeviceName() + " | Steering wheel led state is not set to external control!");
            }

            if (csa.UsbConnectionType == SimDeviceUsbConnectionType.HiCan) {
                SetAllLedColorsOnWheelHiCan();
            }
            else {
                SetAllLedColorsOnWheel();
            }
        }
        #region Usb_On_HiCan

        /// <summary>
        /// Takes the mediator's pending buffer for this device (null means nothing to send), copies
        /// its colors by position into the wheel's LEDs, clears isBeingTransmitted, then streams
        /// them in chunks of ledColorStructs.Length. The mediator buffer must hold at least as many
        /// entries as HIODevice.LEDs.
        /// </summary>
        protected unsafe void SetAllLedColorsOnWheelHiCan() {
            var buffer = LedMediatorSteeringWheel.GetBufferForTransmission(csa.GetDeviceHashId());
            if (buffer == null) { return; }

            var hioDeviceLeds = csa.HIODevice.LEDs;
            var ledbufferLeds = buffer.GetBuffer();

            //set up color bytes
            for (var i = 0; i < hioDeviceLeds.Count; i++) {
                var led = ledbufferLeds[i];
                hioDeviceLeds[i].SetColor(led.Color);
            }

            buffer.isBeingTransmitted = false;

            // Without this firmware flag, gaps in LED indexes are filled with black slots so slot
            // positions match device indexes. previousLedIndex starts at 0, so LEDs indexed 0, 1,
            // 4 get two black slots (for 2 and 3), while a first LED indexed 2 gets only one.
            var useMissingIndexesSpan = !csa.FirmwareBehaviorFlags[SteeringWheelFirmwareBehaviorType.LedSequenceCommandHandlesMissingIndexes];
            var parsedLeds = 0;
            var previousLedIndex = 0;
            var missingLedsCount = 0;
            while (parsedLeds < hioDeviceLeds.Count) {
                // important for non linear leds with holes
                var ledCountCurrentMessage = parsedLeds + missingLedsCount;

                for (var i = 0; i < ledColorStructs.Length; i++) {
                    if (parsedLeds >= hioDeviceLeds.Count) {
                        break;
                    }

                    var hioLed = hioDeviceLeds[parsedLeds];
                    if (useMissingIndexesSpan && (hioLed.Index - previousLedIndex > 1)) {
                        // fill in missing index in span with black
                        ledColorStructs[i].SetColor(Color.black);
                        previousLedIndex++;
                        missingLedsCount++;
                    }
                    else {
                        // An LED with TransmitLed false is consumed without taking a slot: i--
                        // cancels the loop increment, so the next LED reuses the slot, and
                        // updating previousLedIndex keeps it from being treated as a gap.
                        if (!hioLed.TransmitLed) {
                            parsedLeds++;
                            previousLedIndex = hioLed.Index;
                            i--;  // reset the index in the same loop.
                            continue;
                        }
                        var color = hioLed.Color;

                        color = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);

                        ledColorStructs[i].SetColor(color);
                        parsedLeds++;
                        previousLedIndex = hioLed.Index;
                    }
                }

                // Set once every LED has been consumed; this decides the flag bit and whether the
                // send loop ends.
                var lastMessage = parsedLeds >= hioDeviceLeds.Count;

                //this a special function to set the led colors in the most effective way
                ledCommand.Data[0] = (byte)((ledCountCurrentMessage << 1) + Convert.ToInt32(lastMessage));

                unsafe {
                    //this looks complicated but this way we copy the struct data manually as it is a variable length struct
                    //this way it is much faster than using a serializer because it is almost like a memory copy

                    fixed (byte* data = ledCommand.Data) {
                        GCHandle led = GCHandle.Alloc(ledCommand, GCHandleType.Pinned);
                        nint pLed = (nint)(data + 1);
                        GCHandle colorHandle = GCHandle.Alloc(ledColorStructs, GCHandleType.Pinned);
                        // Copies the entire pinned color array into Data starting at byte 1, after
                        // the offset/flag byte. A shorter final message therefore also carries
                        // leftover colors from the previous message in its unused slots.
                        Buffer.MemoryCopy((void*)Marshal.UnsafeAddrOfPinnedArrayElement(ledColorStructs, 0), (void*)pLed, ledColorStructsSize, ledColorStructsSize);
                        led.Free();
                        colorHandle.Free();
                    }
                }
                var result = StructUtil.Serialize(ledCommand, deviceUsbCommunicator.UBufferSize);

                var sent = deviceUsbCommunicator.SendDataNoRead(result);

                // A failed send is logged and the loop continues with the next chunk; a successful
                // last message returns. A failed last message is logged, and the loop then ends
                // because every LED has been consumed.
                if ((!sent || lastMessage)) {
                    if (sent) {
                        return;
                    }

                    ErrorInformer.AddErrorMessage("Error while sending steering wheel LED colors by sequence");
                }
            }
        }
        #endregion
        #endregion LEDs

        #region Device update

        public void EnterBootloaderWithAction() {
            deviceUsbCommunicator.AddToQueue(() => { EnterBootloader(); });
        }

        public void EnterBootloaderDirectly() {
            EnterBootloader();
        }

        /// <summary>
        /// Sent without reading a reply, and the result of SendDataNoRead is discarded, so failure
        /// is not reported here.
        /// </summary>
        private void EnterBootloader() {
            byte[] serializedCommand = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE() {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralGroupCommands.LaunchBootloader
            }, deviceUsbCommunicator.UBufferSize);

            deviceUsbCommunicator.SendDataNoRead(serializedCommand);
        }
        #endregion

        /// <summary>
        /// Clears both references; afterward every method except GetHidDescriptorTypeWithAction
        /// dereferences a null field, so queued or new calls must not run after this.
        /// </summary>
        public virtual void Dispose() {
            csa = null;
            deviceUsbCommunicator = null;
        }
    }
}
