/*
 * Sends a pedal's general commands over USB and reads back the replies: saving settings, factory
 * defaults, serial number, firmware version, hardware id, reboot and bootloader entry, mechanical
 * overrides and layout, ABS valve settings and the game profile id. Most public methods do their
 * work inside a lambda handed to the communicator's AddToQueue, so the packet is built, sent and
 * its reply handled inside that queued action rather than in the caller. EnterBootloaderDirectly
 * and GetDeviceInfoAndStatus queue nothing themselves. Replies are byte arrays whose first byte is
 * checked against CommunicationResult; the payload is deserialized from offset 1 or sliced at
 * fixed offsets. Results are written onto the shared RenroTorPedal, sometimes followed by a
 * property-changed event, and the firmware read is virtual so a subclass can change the request
 * and reply format.
 */
using System;
using System.Linq;
using System.Text;
using DeviceProgramming;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.Services.GeneralFunctions
{
    public partial class PedalGeneralFunctionsService : ICommunicationService, IDisposable
    {
        /// <summary>
        /// Sender id attached to both DevicePropertyEventArgs raised in this class, the firmware
        /// version event and the mech overrides event.
        /// </summary>
        private const int PedalPropertyEventId = 173;

        /// <summary>
        /// Protected so subclasses can send through it. Most requests here use it, but
        /// GetProductSerial sends through the pedal's analog service instead, and Dispose sets it
        /// to null.
        /// </summary>
        protected DeviceUsbCommunicator deviceUsbCommunicator;
        protected RenroTorPedal pedal;

        public PedalGeneralFunctionsService(
            DeviceUsbCommunicator deviceUsbCommunicator,
            RenroTorPedal pedal)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.pedal = pedal;
        }

        public void SaveAllSettingsWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                var data = GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage();

                deviceUsbCommunicator.SendDataNoRead(data);
            });
        }

        /// <summary>
        /// The hardware id is logged before the packet is built. The reboot request does not go out
        /// as a separate send: two extra bytes are appended to the same packet, so one
        /// SendDataNoRead carries both.
        /// </summary>
        public void SetFactoryDefaults(byte deviceDefaultType, bool rebootDevice = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                ErrorInformer.AddMessage("Setting Pedal hardware id to " +
                                         ((RenroTorPedalHardwareId)deviceDefaultType));

                var packedData = GeneralFunctionsUtilPIC.SetFactoryDefaults(deviceDefaultType);
                if (rebootDevice)
                {
                    var rebootCommand = new byte[] { 1, Byte.MaxValue };
                    packedData = packedData.Concat(rebootCommand).ToArray();
                }

                deviceUsbCommunicator.SendDataNoRead(packedData);
            });

        }

        public void SetProductSerial(string serial)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // The serial must encode to exactly 10 ASCII bytes. For example, "AB12345678"
                // passes, while a 9-character string is logged and nothing is sent. The 10-byte
                // size matches the data[2..12] slice in GetProductSerial.
                byte[] serialBytes = Encoding.ASCII.GetBytes(serial);
                if (serialBytes.Length != 10)
                {
                    ErrorInformer.AddMessageWithTrace($"Incorrect serial number lenght: {serialBytes.Length} - should be 10",
                        Environment.StackTrace);
                    return;
                }

                var data = deviceUsbCommunicator.SendDataWithReturn(
                    GeneralFunctionsUtilPIC.SetProductSerial(serialBytes)
                );
                if (data[0] != (byte)CommunicationResult.Success)
                {
                    ErrorInformer.AddMessageWithTrace("Error while sending serial number",
                        Environment.StackTrace);
                }
                // The serial is stored on the pedal after the send, and this runs even when the
                // device returns a non-success result.
                pedal.SetSerialNumber(serial);
            });

        }

        public void GetProductSerial()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // This uses the analog service's DAO rather than deviceUsbCommunicator, although
                // the action is still queued on the communicator.
                var data = pedal.analogService.DAO.SendDataWithReturn(
                    GeneralFunctionsUtilPIC.GetProductSerial()
                );

                if (data != null && data[0] == (byte)CommunicationResult.Success)
                {
                    // Bytes 2 through 11 are decoded as the 10-character ASCII serial. When the
                    // reply is null or not a success, the pedal's serial is left untouched and
                    // nothing is logged.
                    string serial = Encoding.ASCII.GetString(data[2..12]);
                    pedal.SetSerialNumber(serial);
                }
            });
        }

        public void GetFirmwareVersionWithAction(int timeout = 1000)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetFirmwareVersion(timeout);
            });
        }

        /// <summary>
        /// Virtual so that the H503 variant can change the request overload and the reply struct.
        /// It must run inside a queued action, which is why it is wrapped by
        /// GetFirmwareVersionWithAction.
        /// </summary>
        protected virtual void GetFirmwareVersion(int timeout)
        {
            byte[] data = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
            {
                UsbCollection = (byte)DeviceCollection.PedalCollection,
                UsbGroupCommand = (byte)PedalSubFunctions.GetFirmwareVersion
            });
            var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data, 
                uint.MaxValue, 5, timeout);

            if (returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace(pedal.GetDeviceName() +
                    " | GetFirmwareVersion - communication was not successful. return buffer null", 
                    Environment.StackTrace);
                return;
            }

            if (returnBuffer[0] == (byte)CommunicationResult.Success)
            {
                // The response struct starts after the result byte at index 0. The parsed firmware
                // and bootloader versions are then published together as a tuple in one property
                // event.
                var firmwareVersion = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(returnBuffer, 1);
                pedal.ParseFirmwareVersionStruct(firmwareVersion);
                pedal.OnPropertyChangedEvent(
                    new DevicePropertyEventArgs(DevicePropertyEventType.FirmwareVersion, 
                        PedalPropertyEventId,
                        (pedal.FirmwareVersion, pedal.BootloaderVersion)));
            }
            else
            {
                ErrorInformer.AddErrorWithTrace("GetFirmwareVersion - communication was not successful. " +
                    $"Result is {(CommunicationResult)returnBuffer[0]}",
                    Environment.StackTrace);
            }
        }

        /// <summary>
        /// Unlike the other commands, this one is not queued. It is sent at once with the highest
        /// priority and no reply is read.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            byte[] data = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE()
            {
                UsbCollection = (byte)DeviceCollection.PedalCollection,
                UsbGroupCommand = (byte)PedalSubFunctions.ResetMCU,
            });
            // After serialization, index 2 is overwritten with the reset target, so the header
            // struct must serialize to at least three bytes.
            data[2] = (byte)EmbeddedResetLocation.BOOT_LOADER;
            deviceUsbCommunicator.SendDataNoRead(data, (uint)CommandPriority.Highest);
        }

        public void GetHardwareIdWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                var command = GeneralFunctionsUtilPIC.GetFactoryDefaults();

                var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(command,
                    DeviceCollection.PedalCollection);

                // The reply is accepted only when byte 0 is Success and byte 1 echoes
                // Get_Factory_Defaults. The hardware id is then read from byte 3 into HwIdActual.
                if (returnBuffer[0] == (byte)CommunicationResult.Success &&
                    returnBuffer[1] == (byte)PedalSubFunctions.Get_Factory_Defaults)
                {
                    pedal.MechOverridesContainer.HwIdActual = (RenroTorPedalHardwareId)returnBuffer[3];
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace("GetHardwareId - communication was not successful. " +
                        $"Result is {(CommunicationResult)returnBuffer[0]}", 
                        null);
                }
            });
        }

        public void RebootDeviceWithAction(bool discardDevice = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                var data = GeneralFunctionsUtilPIC.RebootDevice();
                if (!deviceUsbCommunicator.SendDataNoRead(data, (uint)CommandPriority.Highest))
                {
                    ErrorInformer.AddErrorWithTrace("Error while rebooting pedals", null);
                }

                // The pedal instance is discarded after the reboot send whether or not that send
                // succeeded. The null-conditional call tolerates a service that has already been
                // disposed.
                if (discardDevice)
                {
                    pedal?.DiscardDeviceInstance();
                }
            });
        }


        public void SetMechOverrideWithAction(MechOverridePropertyType overridePropertyType, byte value,
            bool useBooleanTypeOverride = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // Convert.ToByte turns the flag into 0 or 1 for the packet. Apart from the result
                // check, the reply is not parsed, so the local override container is not updated
                // here; GetMechOverridesWithAction refreshes it.
                byte[] data = StructUtil.Serialize(new USB_SET_MECH_OVERRIDES_COMMAND_TYPE()
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = PedalSubFunctions.Set_Mech_Overrides,
                    OverrideType = overridePropertyType,
                    OverrideValue = value,
                    UseBooleanTypeOverride = Convert.ToByte(useBooleanTypeOverride),
                });
                var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data);

                if (returnBuffer[0] != (byte)CommunicationResult.Success)
                {
                    ErrorInformer.AddErrorWithTrace("Error while sending Mech Override",
                        null);
                }
            });
        }

        public void GetMechOverridesWithAction(bool logOverrides = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                byte[] data = StructUtil.Serialize(new USB_GET_MECH_OVERRIDES_COMMAND_TYPE()
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = PedalSubFunctions.Get_Mech_Overrides
                });
                var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data);

                if (returnBuffer[0] != (byte)CommunicationResult.Success)
                {
                    ErrorInformer.AddMessageWithTrace("Error while getting Mech Override", null);
                    return;
                }

                // The reply payload is read back into the same struct type used for the request.
                // The container is filled and overridesLoaded is set before SetActualMechLayout
                // runs, so the layout calculation sees the loaded overrides. Listeners are
                // notified last, once that calculation is done.
                var resp = StructUtil.Deserialize<USB_GET_MECH_OVERRIDES_COMMAND_TYPE>(returnBuffer, 1);
                pedal.MechOverridesContainer.SetValuesFromOverrides(resp.Overrides);
                pedal.MechOverridesContainer.overridesLoaded = true;
                pedal.SetActualMechLayout();

                if (logOverrides)
                    ErrorInformer.AddMessage($"Pedal Mech Overrides: {pedal.MechOverridesContainer}");
                pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.DeviceOverrides,
                    PedalPropertyEventId,
                    pedal.MechOverridesContainer));
            });
        }

        public void GetMechLayoutWithAction(bool logLayout = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // The request reuses the overrides command struct with the Get_Mech_Layout
                // sub-command, but the reply is read as USB_GET_MECH_LAYOUT_COMMAND_TYPE. The
                // layout container is replaced and SetActualMechLayout is rerun, as in
                // GetMechOverridesWithAction, so the layout is recalculated whichever of the two
                // replies arrives last.
                byte[] data = StructUtil.Serialize(new USB_GET_MECH_OVERRIDES_COMMAND_TYPE()
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = PedalSubFunctions.Get_Mech_Layout
                });
                var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data);

                if (returnBuffer[0] != (byte)CommunicationResult.Success)
                {
                    ErrorInformer.AddMessageWithTrace("Error while getting Mech Override", null);
                    return;
                }

                var resp = StructUtil.Deserialize<USB_GET_MECH_LAYOUT_COMMAND_TYPE>(returnBuffer, 1);
                pedal.MechLayout = new PedalMechLayoutContainer(resp.Layout);
                pedal.SetActualMechLayout();

                if (logLayout)
                    ErrorInformer.AddMessage($"Pedal Mech Layout: {pedal.MechLayout}");
            });
        }

        public void SetAbsSettingWithAction(PedalAbsCommand absCommand, byte value, PedalAbsValve valve = PedalAbsValve.AbsValveIn,
            uint kalmanMeasureError = 0u, float kalmanQ = float.MinValue)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetAbsSetting(absCommand, value, valve, kalmanMeasureError, kalmanQ);
            });
        }

        /// <summary>
        /// Pedals without the AbsModule feature return silently with nothing sent. For
        /// KalmanSettings, the value and valve arguments are ignored and only the measurement error
        /// and Q value are packed. Every other command packs the valve and the byte value.
        /// </summary>
        private void SetAbsSetting(PedalAbsCommand absCommand, byte value, PedalAbsValve valve,
            uint kalmanMeasureError = 0u, float kalmanQ = float.MinValue)
        {
            if (!pedal.SupportedFeatures[PedalFeatureType.AbsModule])
            {
                return;
            }

            byte[] data;
            if (absCommand == PedalAbsCommand.KalmanSettings)
            {
                data = StructUtil.Serialize(new PedalUSBAbsKalmanCommandPacket()
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = PedalSubFunctions.Set_Abs_State,
                    AbsCommand = absCommand,
                    MeasurementError = kalmanMeasureError,
                    QValue = kalmanQ,
                });
            }
            else
            {
                data = StructUtil.Serialize(new PedalUSBAbsCommandPacket()
                {
                    UsbCollection = DeviceCollection.General,
                    UsbGroupCommand = PedalSubFunctions.Set_Abs_State,
                    AbsCommand = absCommand,
                    Valve = valve,
                    Value = value
                });
            }

            // The reply must match the General / Set_Abs_State validation function; the other two
            // arguments are 5 and 1000. After ValidateReturnBuffer passes, the echoed packet is
            // parsed back into the pedal, so local state follows the device's reply rather than
            // the requested value.
            var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data,
                FuncUtil.CreateUsbValidationFunc(new Enum[] {DeviceCollection.General, PedalSubFunctions.Set_Abs_State}),
                5,
                1000);
            if (!UsbCommunicationUtil.ValidateReturnBuffer(returnBuffer, pedal, false))
            {
                return;
            }

            if (absCommand == PedalAbsCommand.KalmanSettings)
            {
                var resp = StructUtil.Deserialize<PedalUSBAbsKalmanCommandPacket>(returnBuffer, 1);
                // Kalman replies carry no valve or value, so 0 and AbsValveIn are passed as
                // fillers.
                pedal.ParseAbsData(resp.AbsCommand, 0, PedalAbsValve.AbsValveIn, resp.MeasurementError, resp.QValue);
            }
            else
            {
                var resp = StructUtil.Deserialize<PedalUSBAbsCommandPacket>(returnBuffer, 1);
                pedal.ParseAbsData(resp.AbsCommand, resp.Value, resp.Valve);
            }
        }

        public void GetAbsSettingWithAction(PedalAbsCommand absCommand, PedalAbsValve valve)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetAbsSetting(absCommand, valve);
            });
        }
        
        /// <summary>
        /// This is the read counterpart of SetAbsSetting. It uses the same feature guard and reply
        /// parsing, but sends the Get_Abs_State sub-command through the plain SendDataWithReturn
        /// overload.
        /// </summary>
        private void GetAbsSetting(PedalAbsCommand absCommand, PedalAbsValve valve)
        {
            if (!pedal.SupportedFeatures[PedalFeatureType.AbsModule])
            {
                return;
            }

            byte[] data = StructUtil.Serialize(new PedalUSBAbsCommandPacket()
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Get_Abs_State,
                AbsCommand = absCommand,
                Valve = valve,
            });

            var returnBuffer = deviceUsbCommunicator.SendDataWithReturn(data);
            if (!UsbCommunicationUtil.ValidateReturnBuffer(returnBuffer, pedal, false))
                return;

            if (absCommand == PedalAbsCommand.KalmanSettings)
            {
                var resp = StructUtil.Deserialize<PedalUSBAbsKalmanCommandPacket>(returnBuffer, 1);
                pedal.ParseAbsData(resp.AbsCommand, 0, PedalAbsValve.AbsValveIn, resp.MeasurementError, resp.QValue);
            }
            else
            {
                var resp = StructUtil.Deserialize<PedalUSBAbsCommandPacket>(returnBuffer, 1);
                pedal.ParseAbsData(resp.AbsCommand, resp.Value, resp.Valve);
            }
        }

        public void GetAllAbsSettingsWithAction()
        {
            // All eight reads run one after another inside a single queued action: the state, then
            // duty cycle, frequency and offset for the inlet valve, then the same three for the
            // outlet valve, and finally the Kalman settings. Each read repeats the feature check
            // and returns early on its own.
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetAbsSetting(PedalAbsCommand.State, PedalAbsValve.AbsValveIn);

                GetAbsSetting(PedalAbsCommand.DutyCycle, PedalAbsValve.AbsValveIn);
                GetAbsSetting(PedalAbsCommand.Frequency, PedalAbsValve.AbsValveIn);
                GetAbsSetting(PedalAbsCommand.Offset, PedalAbsValve.AbsValveIn);

                GetAbsSetting(PedalAbsCommand.DutyCycle, PedalAbsValve.AbsValveOut);
                GetAbsSetting(PedalAbsCommand.Frequency, PedalAbsValve.AbsValveOut);
                GetAbsSetting(PedalAbsCommand.Offset, PedalAbsValve.AbsValveOut);
                GetAbsSetting(PedalAbsCommand.KalmanSettings, PedalAbsValve.AbsValveIn);
            });
        }

        public void GetGameProfileIDWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetGameProfileID();
            });
        }


        private void GetGameProfileID()
        {
            var data = StructUtil.Serialize(new GetGameProfileIDPackage()
            {
                DeviceCollection = (byte)DeviceCollection.PedalCollection,
                SubFunctions = (byte)PedalSubFunctions.FFBExtendedSetting,
                GetAnalogOptions = (byte)FFBExtendedOptions.CurrentAnalogIndex
            });

            var result =
                deviceUsbCommunicator.SendDataWithReturn(data, DeviceCollection.PedalCollection);

            if (result != null && result[0] == 2)
            {
                // Bytes 2 through 17 form the 16-byte array that Guid(byte[]) requires. If
                // construction throws, the exception is logged and currentProfileGuid keeps its
                // previous value.
                var profileChars = result[2..18];
                Guid profileId;
                try
                {
                    profileId = new Guid(profileChars);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddMessageWithTrace(e.Message, e.StackTrace);
                    return;
                }
                pedal.currentProfileGuid = profileId;
            }
            else
            {
                // The log text distinguishes a null reply from a reply with an unexpected first
                // byte, and in the second case shows that byte as a CommunicationResult.
                ErrorInformer.AddErrorMessage(result != null
                    ? $"GetGameProfileID - communication was not successful. Result is {(CommunicationResult) result[0]}"
                    : "GetGameProfileID - communication was not successful. return was null");
            }
        }

        public void SetGameProfileIDWithAction(Guid profileID)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetGameProfileID(profileID);
            });
        }

        /// <summary>
        /// Queues two separate actions, the firmware read with a 1000 ms timeout followed by the
        /// serial read, in that order.
        /// </summary>
        public void GetDeviceInfoAndStatus()
        {
            GetFirmwareVersionWithAction(1000);

            GetProductSerial();
        }

        /// <summary>
        /// The service only drops its references to the communicator and the pedal; it does not
        /// dispose either of them.
        /// </summary>
        public void Dispose()
        {
            deviceUsbCommunicator = null;
            pedal = null;
            GC.SuppressFinalize(this);
        }
    }
}
