/*
 * Drives a shifter over USB: each public WithAction method queues a closure on the
 * DeviceUsbCommunicator, and the closure sends a serialized command, checks byte 0 of the reply
 * for Success, and writes the parsed result into the RenroTorShifter model. GetDeviceInfoAndStatus
 * queues a firmware-version request and then a serial-number request, so they run in that order.
 * Payloads start after the result byte: structs are deserialized from offset 1, while the serial
 * and the profile Guid come from fixed byte ranges. EnterBootloaderDirectly sends at once, without
 * going through the queue, and reads no reply.
 */
using System;
using Mediators.Shifter;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    public partial class ShifterGeneralFunctions : ICommunicationService
    {
        protected DeviceUsbCommunicator deviceUsbCommunicator;
        protected RenroTorShifter shifter;


        PedalAnalogValues[] ShifterAnalogValues = new PedalAnalogValues[1];

        public ShifterGeneralFunctions(DeviceUsbCommunicator deviceUsbCommunicator, RenroTorShifter shifter)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.shifter = shifter;
        }

        /// <summary>
        /// Nulls both references and tells the garbage collector to skip finalization, so the
        /// service must not be used after this call.
        /// </summary>
        public void Dispose()
        {
            this.deviceUsbCommunicator = null;
            this.shifter = null;
            GC.SuppressFinalize(this);
        }

        public void AddDummyCommandToQueue(Action action)
        {
            deviceUsbCommunicator.AddToQueue(action);
        }

        public void GetDeviceInfoAndStatus()
        {
            GetFirmwareVersionWithAction();
            GetProductSerial();
        }


        /// <summary>
        /// Queues a product-serial request with 5 retries and uint.MaxValue as the validation
        /// argument; on Success, bytes 2 to 11 become a 10-character ASCII serial, while a null or
        /// failed reply is ignored without logging.
        /// </summary>
        public void GetProductSerial()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                byte[] payload = deviceUsbCommunicator.SendDataWithReturn(GeneralFunctionsUtilPIC.GetProductSerial(),
                    uint.MaxValue, 5, 100);
                if (payload != null && payload[0] == (int)CommunicationResult.Success)
                {
                    string serial = System.Text.ASCIIEncoding.ASCII.GetString(payload[2..12]);
                    shifter.SetSerialNumber(serial);
                }
            });
        }

        public void GetFirmwareVersionWithAction(int timeout = 1000)
        {
            deviceUsbCommunicator.AddToQueue(() => { GetFirmwareVersion(timeout); });
        }

        /// <summary>
        /// The header is serialized with 0 as the size argument, and the reply is accepted only
        /// when a validator built for General and GET_FIRMWARE_VERSION matches, with 5 retries and
        /// the caller's timeout (1000 by default). A null reply logs an error with a trace, a
        /// non-Success result logs its result code, and on Success the V2 version struct is read
        /// from offset 1.
        /// </summary>
        private void GetFirmwareVersion(int timeout)
        {
            var usbCommandHeader = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (int)USB_Command_tag.USB_COMMAND_GET_FIRMWARE_VERSION
            };

            var command =
                StructUtil.Serialize<USB_COMMAND_HEADER_TYPE>(
                    usbCommandHeader, 0);

            var ret = deviceUsbCommunicator.SendDataWithReturn(command,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General,
                    USB_Command_tag.USB_COMMAND_GET_FIRMWARE_VERSION), 5, timeout);
            if (ret == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version");
                return;
            }

            if (ret[0] == (byte)CommunicationResult.Success)
            {
                var version = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(ret, 1);
                shifter.ParseFirmwareVersionStruct(version);
            }
            else
                ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {(CommunicationResult)ret[0]}", Environment.StackTrace);
        }
        
        public void EnterBootloaderDirectly()
        {
            EnterBootloader();
        }
        
        /// <summary>
        /// Serialized with the communicator's UBufferSize as the size argument, where the other
        /// commands pass 0, and sent with SendDataNoRead, so no reply is awaited.
        /// </summary>
        private void EnterBootloader()
        {
            var usbCommandHeader = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (int)USB_Command_tag.USB_COMMAND_EXIT_APPLICATION
            };

            var command =
                StructUtil.Serialize<USB_COMMAND_HEADER_TYPE>(
                    usbCommandHeader, deviceUsbCommunicator.UBufferSize);

            deviceUsbCommunicator.SendDataNoRead(command);
        }

        public void GetGameProfileIDWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() => { GetGameProfileID(); });
        }


        /// <summary>
        /// Requests the game profile ID through the analog-options Get subfunction with 5 retries;
        /// on Success, bytes 2 to 17 are taken as the 16 bytes of the Guid.
        /// </summary>
        private void GetGameProfileID()
        {
            var getUSBPedalSettings = new GetGameProfileIDPackage
            {
                DeviceCollection = (byte)DeviceCollection.General,
                SubFunctions = (byte)PedalSubFunctions.Get_Analog_Options,
                GetAnalogOptions = (byte)GetAnalogOptions.Game_Profile_ID,
            };

            var command =
                StructUtil.Serialize<GetGameProfileIDPackage>(
                    getUSBPedalSettings, 0);

            var profileGuidReturn = deviceUsbCommunicator.SendDataWithReturn(command,
                DeviceCollection.General, 5, 100);
            if (profileGuidReturn != null && profileGuidReturn[0] == (int)CommunicationResult.Success)
            {
                var profileGuidCommand = profileGuidReturn[2..18];
                Guid receivedGuid;
                // new Guid(byte[]) throws unless it is given exactly 16 bytes; in that case the
                // exception is logged and the shifter's current profile is left as it was.
                try
                {
                    receivedGuid = new Guid(profileGuidCommand);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddMessageWithTrace(e.Message, e.StackTrace);
                    return;
                }

                shifter.currentProfileGuid = receivedGuid;
            }
            else
                ErrorInformer.AddErrorMessage(profileGuidReturn != null
                    ? $"GetGameProfileID - communication was not successful. Result is {(CommunicationResult)profileGuidReturn[0]}"
                    : "GetGameProfileID - communication was not successful. return was null");
        }

        public void SetGameProfileIDWithAction(Guid profileID)
        {
            deviceUsbCommunicator.AddToQueue(() => { SetGameProfileID(profileID); });
        }

        /// <summary>
        /// Queues the save-all-settings package without waiting for a reply.
        /// </summary>
        public void SaveAllSettingsWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                deviceUsbCommunicator.SendDataNoRead(GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage());
            });
        }
        
        public void SetShifterInputModeWithAction(Mediators.Shifter.ShifterInputModes mode)
        {
            deviceUsbCommunicator.AddToQueue(() => { SetShifterInputMode(mode); });
        }

        /// <summary>
        /// Sends Set_Input_Mode with the mode in the first data byte, then reads the packet echoed
        /// at offset 1 of the reply and compares its mode. The shifter's input mode is updated only
        /// when the device echoes the requested value; if one mode is requested and another comes
        /// back, an error is logged and the model is left unchanged.
        /// </summary>
        private void SetShifterInputMode(Mediators.Shifter.ShifterInputModes mode)
        {
            var usbCommandPacket = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.RenroTor_PIC_Device_class,
                usbCommand = (byte)PedalSubFunctions.Set_Analog_Options,
                subCommand = (byte)SetAnalogOptions.Set_Input_Mode
            };
            usbCommandPacket.data.FixedElementField = (byte)mode;

            var command =
                StructUtil.Serialize<UsbCommandPacketHid>(
                    usbCommandPacket);

            var ret = deviceUsbCommunicator.SendDataWithReturn(command,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Set_Analog_Options, SetAnalogOptions.Set_Input_Mode));
            // A null reply and a non-Success result each log an error and return before the echo
            // is read.
            if (ret == null)
            {
                ErrorInformer.AddErrorMessage(
                    $"Set Shifter Input Mode call failed in device {shifter.GetDeviceName()} - return was null");
                return;
            }
            if (!((CommunicationResult)ret[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage(
                    $"Set Shifter Input Mode in progress call failed in device {shifter.GetDeviceName()} with result: " +
                    CommunicationResult.GetName(typeof(CommunicationResult), ret[0]));
                return;
            }

            //verify the data
            var returnPacket = StructUtil.Deserialize<UsbCommandPacketHid>(ret, 1);
            var value = (ShifterInputModes)returnPacket.data.FixedElementField;
            if (value != mode)
            {
                ErrorInformer.AddErrorMessage(
                    $"Set Pedal Calibration in progress failed - returned mode was {value} instead of {mode}.");
                return;
            }

            shifter.SetInputMode(value);
        }

        /// <summary>
        /// Mode reads use the plain queue by default, or the GetMode key of the unique replacement
        /// queue when asked.
        /// </summary>
        public void GetShifterInputModeWithAction(bool useReplacementQueue = false)
        {
            void Action() { GetShifterInputMode(); };
            if (useReplacementQueue)
                deviceUsbCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetMode, Action);
            else
                deviceUsbCommunicator.AddToQueue(Action);
        }
        
        public void GetShifterCalibrationWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() => { GetShifterCalibration(); });
        }


        public void GetShifterCalibrationThresholdWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() => { GetShifterCalibrationThreshold(); });
        }

       
        
    }
}
