/*
 * Reads and writes analog-input and calibration data for one pedal set, handbrake or gear shifter
 * through a HID communicator. Each public ...WithAction method only enqueues work on DAO, either
 * on its queue or on a unique replacement queue keyed by a command, and the private method it
 * wraps runs later from that queue. Those methods serialize a command, send it with a reply
 * validation function, check the result and, on success, decode the reply into the device object
 * or analogSettings. deviceType, fixed by whichever constructor was used, decides every cast of
 * device and which reply layout is read. Preallocated value arrays are refilled on every input
 * read, and PedalAnalogServiceH503 adds the automatic-calibration data download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Utils;
using static StructUtil;

namespace Race_Hub_Scripts.Services.Analog
{
    /// <summary>
    /// One instance serves one device; several methods below cast device straight to RenroTorPedal
    /// and so assume the service was built for a pedal.
    /// </summary>
    public class PedalAnalogService : AnalogService
    {
        /// <summary>
        /// Must remain the kind recorded in deviceType, since casts below are chosen by deviceType
        /// rather than by device's runtime type.
        /// </summary>
        public RenroTorDevice device;

        /// <summary>
        /// Pedal, Handbrake or GearShifter, set once by the constructor overload; it selects the
        /// casts and reply layouts below.
        /// </summary>
        private SimDeviceType deviceType;
        private Type deviceClass;

        // Reserving memory for usb return parsing (avoiding memory allocation during rapid analog calibration) 
        private readonly int sizeOfPedalAnalogValuesArr;
        /// <summary>
        /// Three entries, one per pedal; GetAnalogInputsExtended overwrites them in place and
        /// passes this same array instance to the pedal on each read.
        /// </summary>
        private PedalAnalogValues[] pedalAnalogValues = new PedalAnalogValues[3];
        /// <summary>
        /// One entry: the handbrake reply is read as a single PedalAnalogValues.
        /// </summary>
        private PedalAnalogValues[] handbrakeAnalogValues = new PedalAnalogValues[1];
        /// <summary>
        /// Eight raw shifter readings, copied from the reply starting at byte 4.
        /// </summary>
        private ushort[] shifterAnalogValues = new ushort[8];
        /// <summary>
        /// Eight compensated shifter readings, copied from the bytes right after the raw ones,
        /// starting at byte 4 + 8*2 = 20.
        /// </summary>
        private ushort[] shifterAnalogValuesCompensated = new ushort[8];
        
        /// <summary>
        /// Pedals/Handbrake analog service constructor
        /// </summary>
        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorPedal pedal) : base(DAO, analogSettings)
        {
            device = pedal;
            // The pedal is kept as the general RenroTorDevice; this kind tag is what later code
            // uses to cast it back.
            deviceType = SimDeviceType.Pedal;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * pedalAnalogValues.Length;
        }
        
        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorHandbrake handbrake) : base(DAO, analogSettings)
        {
            device = handbrake;
            deviceType = SimDeviceType.Handbrake;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * handbrakeAnalogValues.Length;
        }
        
        /// <summary>
        /// Shifter analog service constructor
        /// </summary>
        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorShifter shifter) : base(DAO, analogSettings)
        {
            device = shifter;
            deviceType = SimDeviceType.GearShifter;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * handbrakeAnalogValues.Length;
        }
        
        /// <summary>
        /// Checks whether the connected device supports the given feature
        /// </summary>
        protected bool IsFeatureSupported(PedalFeatureType feature)
        {
            // Starts false and only the three kinds the constructors set can change it.
            bool isSupported = false;
            switch (deviceType)
            {
                case SimDeviceType.Pedal:
                    // Each device class has its own SupportedFeatures table indexed by feature, so
                    // the cast must match deviceType.
                    isSupported = ((RenroTorPedal)device).SupportedFeatures[feature];
                    break;
                case SimDeviceType.Handbrake:
                    isSupported = ((RenroTorHandbrake)device).SupportedFeatures[feature];
                    break;
                case SimDeviceType.GearShifter:
                    isSupported = ((RenroTorShifter)device).SupportedFeatures[feature];
                    break;
            }

            return isSupported;
        }
        
        #region Download analog related data (inputs, connection state, calibration mode etc )
        
        /// <summary>
        /// Download analog input state and update device class
        /// </summary>
        public void GetAnalogInputsWithAction()
        {
            // The feature check runs inside the action when the queue executes it, not when the
            // request is queued.
            DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, () =>
            {
                // Devices reporting AnalogValuesExtended get the struct-based reply; others take
                // the older fixed-offset reply, which is parsed only as a pedal.
                if (IsFeatureSupported(PedalFeatureType.AnalogValuesExtended))
                {
                    GetAnalogInputsExtended();
                }
                else
                {
                    GetAnalogInputs();
                }
            });
        }

        public void GetPedalPositionsWithAction()
        {
            // Checked on the caller's thread before anything is queued, by casting to
            // RenroTorPedal directly instead of using IsFeatureSupported; without PedalPosition
            // support nothing is sent.
            if (!((RenroTorPedal)device).SupportedFeatures[PedalFeatureType.PedalPosition])
            {
                return;
            }

            // All three reads run inside one queued action, one request per pedal index 0, 1 and
            // 2, each returning its reply before the next is sent.
            DAO.AddToQueue(() =>
            {
                GetPedalPosition(0);
                GetPedalPosition(1);
                GetPedalPosition(2);
            });
        }

        private void GetPedalPosition(int analogIndex)
        {
            // The request names the General collection, the Get_Pedal_Position sub-function and
            // which pedal to read.
            USB_GET_PEDAL_POSITION_COMMAND_TYPE commandContent = new USB_GET_PEDAL_POSITION_COMMAND_TYPE()
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Get_Pedal_Position,
                AnalogIndex = (byte)analogIndex,
            };

            var requestPackageRaw = Serialize(commandContent, 3);
            
            // The validation function is built from the same collection and sub-function the
            // request uses.
            var returnBufferRaw = DAO.SendDataWithReturn(
                requestPackageRaw,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Pedal_Position));

            // Byte 0 of the returned buffer carries the CommunicationResult; on anything but
            // Success the result name is logged with a trace and analogSettings is left as it was.
            if (returnBufferRaw[0] != (int)CommunicationResult.Success)
            {
                string message = $"Error while getting Pedal Position: {(CommunicationResult)returnBufferRaw[0]}";
                ErrorInformer.AddMessageWithTrace(message);
                return;
            }

            // The position is stored under the index echoed in the reply rather than the requested
            // analogIndex, so each value lands on the pin the device reports.
            var returnContent = Deserialize<USB_GET_PEDAL_POSITION_COMMAND_TYPE>(returnBufferRaw, 1);
            analogSettings.AnalogPins[returnContent.AnalogIndex].PedalPosition = 
                returnContent.PedalPosition;
        }

        /// <summary>
        /// Download analog inputs from HID commands (old version)
        /// </summary>
        private void GetAnalogInputs()
        {
            var commandContent = AnalogUtilPIC.CreateGetAnalogInputsDataPackage();
            var returnBuffer =  DAO.SendDataWithReturn(commandContent, uint.MaxValue);

            // On a failed validation the pedal's inputs and ABS state stay as they were.
            if (!UsbCommunicationUtil.ValidateReturnBuffer(returnBuffer, device, false, DeviceCollection.General))
            {
                return;
            }
            
            // This path always treats device as a pedal, whatever deviceType holds.
            RenroTorPedal pedal = (RenroTorPedal)device;
            pedal.SetAnalogInputs(returnBuffer);
            // ABS fields come from fixed reply bytes only when the pedal has an AbsModule: byte 32
            // is the ABS state, 33 the valve state and 34 pump running, and Convert.ToBoolean
            // makes any nonzero byte true.
            if (pedal.SupportedFeatures[PedalFeatureType.AbsModule])
            {
                pedal.AbsState = Convert.ToBoolean(returnBuffer[32]);
                var state = (AbsValveStateType)returnBuffer[33];

                // The valve event fires only when the state differs from the stored one; AbsState
                // and AbsPumpRunning are assigned without such a comparison.
                if (state != pedal.AbsValves[0].State)
                {
                    pedal.AbsValves[0].State = state;
                    pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AbsValveState, -1, state));
                }

                pedal.AbsPumpRunning = Convert.ToBoolean(returnBuffer[34]);
            }
        }
        
        /// <summary>
        /// Download analog inputs from HID commands (new version)
        /// </summary>
        unsafe private void GetAnalogInputsExtended()
        {
            var commandContent = AnalogUtilPIC.CreateGetAnalogInputExtendedDataPackage();

            byte[] returnBuffer;

            // Only the shifter reply is matched by sub-command; pedals and handbrakes use the
            // collection override below.
            if (deviceType == SimDeviceType.GearShifter)
            {
                returnBuffer = DAO.SendDataWithReturn(commandContent, 
                    FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options,
                        GetAnalogOptions.Get_Analog_Inputs));
            }
            else
            {
                // override collectionID as that is not provided in the here hardcoded report (pedals and handbrakes share a HID id)
                returnBuffer = DAO.SendDataWithReturn(commandContent, (DeviceCollection)2);
            }
            

            // Checked against General for every kind; on failure the preallocated arrays keep
            // their previous values and the device is not updated.
            if (!UsbCommunicationUtil.ValidateReturnBuffer(returnBuffer, device, false, DeviceCollection.General))
            {
                return;
            }
            
            // Pinning keeps returnBuffer's address fixed while the pointer-based Spans read it;
            // each of the three branches frees the handle after copying and before calling into
            // the device.
            var returnArrPtr = GCHandle.Alloc(returnBuffer, GCHandleType.Pinned);  // Pin returnBuffer Data Array (avoid possible Garbage Collection)
            
            if (deviceType == SimDeviceType.Pedal)
            {
                // The pedal block starts at byte 2; the Span reinterprets the bytes from there as
                // 3 PedalAnalogValues, which CopyTo moves into the reused array without
                // allocating. A pointer-based Span does no bounds check, so the reply must hold 2
                // bytes plus three structs.
                var mem = new Span<PedalAnalogValues>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(returnBuffer, 2), pedalAnalogValues.Length);
                mem.CopyTo(pedalAnalogValues);
                returnArrPtr.Free();
                ((RenroTorPedal)device).SetAnalogInputs(pedalAnalogValues);
            }
            else if(deviceType == SimDeviceType.Handbrake)
            {
                // Same layout from byte 2, but only one struct is read for the handbrake.
                var mem = new Span<PedalAnalogValues>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(returnBuffer, 2), handbrakeAnalogValues.Length);
                mem.CopyTo(handbrakeAnalogValues);
                returnArrPtr.Free();
                ((RenroTorHandbrake)device).SetAnalogInputs(handbrakeAnalogValues);
            }
            else if (deviceType == SimDeviceType.GearShifter)
            {
                // Raw shifter values are 8 ushorts starting at byte 4, so they cover bytes 4 to
                // 19.
                var mem = new Span<ushort>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(returnBuffer, 4), shifterAnalogValues.Length);
                mem.CopyTo(shifterAnalogValues);
                // Compensated values follow at offset 4 + 8*2 = 20 and cover bytes 20 to 35, so
                // the reply must be at least 36 bytes long.
                mem = new Span<ushort>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(returnBuffer, 4+shifterAnalogValues.Length*2), shifterAnalogValuesCompensated.Length);
                mem.CopyTo(shifterAnalogValuesCompensated);
                returnArrPtr.Free();
                ((RenroTorShifter)device).SetAnalogInputs(shifterAnalogValues, shifterAnalogValuesCompensated);
            }
        }
        
        /// <summary>
        /// Read analog flash info.
        /// </summary>
        public void ReadFlash(int startAddress, int endAddress)
        {
            // One queued action sends one request per address in [startAddress, endAddress):
            // endAddress itself is not read, and when endAddress <= startAddress the loop is
            // skipped and flashContents becomes an empty list.
            DAO.AddToQueue(() =>
            {
                
                List<byte> buffer = new List<byte>();
                for(int i = startAddress; i < endAddress; i++) {
                    
                    // We must count one by one to get accurate flash EEPROM information!
                    byte HIWord = (byte)((i >> 8) & 0xff);
                    // The address is split high byte first: for i = 0x1234, HIWord is 0x12 and
                    // LOWord is 0x34; bits above 16 are dropped, so addresses past 0xFFFF repeat
                    // earlier ones.
                    byte LOWord = (byte)(i & 0xff);

                    // A fixed 64-byte report with the address in bytes 3 and 4 and zeros after
                    // them.
                    byte[] report =     {
                                            0x02, 0x00, 0x01, HIWord, LOWord, 0x00, 0x00, 0x00, 
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                        };
                    byte[] data = DAO.SendDataWithReturn(report, uint.MaxValue);

                    // Byte 2 of each reply is kept, one byte per address, so reading 0x10 to 0x20
                    // yields 16 bytes in address order.
                    buffer.Add(data[2]);
                } // End of for, contents of EEPROM recorded in buffer

                ((RenroTorPedal)device).flashContents = buffer;
                
                
            });
        }
        
        
        
        /// <summary>
        /// Download peripheral connection state 
        /// </summary>
        public void GetPeripheralConnectionState()
        {
            DAO.AddToQueue(() =>
            {   
                // Check if pedals are connected (currently checking just for the first pedal, as all pedals are connected at once) 
                var renroTorPedal = (RenroTorPedal)device;
                // Only a reply that PeripheralConnectionPackageValidationFunc accepts, one
                // carrying a clutch state in bytes 1 and 2, is taken as the answer.
                var byteAnswer = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetPeripheralConnectionStateDataPackage(),
                    PeripheralConnectionPackageValidationFunc);
                
                // On failure the error names the device's hash id and the result, and the stored
                // clutch state is kept.
                if (byteAnswer[0] != (int)CommunicationResult.Success)
                {
                    ErrorInformer.AddErrorMessage(
                        $"Peripheral connection state call failed in device {renroTorPedal.GetDeviceHashId()} with result: {Enum.GetName(typeof(CommunicationResult), byteAnswer[0])}");

                }
                
                else
                {
                    // Only a byte 2 value of exactly 1 counts as connected here.
                    var clutchConnected = byteAnswer[2] == 1;
                    if (renroTorPedal.ClutchConnected != clutchConnected)
                    {
                        // The first peripheral answer can be inconsistent sometimes, so we reassure the state
                        byteAnswer = DAO.SendDataWithReturn(AnalogUtilPIC.CreateGetPeripheralConnectionStateDataPackage(),
                            PeripheralConnectionPackageValidationFunc);
                        // Unlike the first read, BitConverter.ToBoolean treats any nonzero byte 2
                        // as connected.
                        clutchConnected = BitConverter.ToBoolean(byteAnswer, 2);
                        // The new state is stored only when the confirming read also differs from
                        // the current one; if the two reads disagree, nothing changes.
                        if (renroTorPedal.ClutchConnected != clutchConnected)
                        {
                            renroTorPedal.ClutchConnected = clutchConnected;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Expected clutch-state answers: both pairs share their first byte, and the second byte is
        /// 1 for connected and 0 for not.
        /// </summary>
        public static readonly byte[] ClutchConnectedReturnExpectedCommandTrue = new byte[]{0x02, 0x01};
        public static readonly byte[] ClutchConnectedReturnExpectedCommandFalse = new byte[]{0x02, 0x00};

        /// <summary>
        /// Compares buffer bytes 1 and 2 (range 1..3) with either pair; any other content,
        /// including a clutch byte other than 0 or 1, rejects the reply. The buffer must hold at
        /// least 3 bytes for the range.
        /// </summary>
        private bool PeripheralConnectionPackageValidationFunc(CommunicationThread communicationThread)
        {
            return ClutchConnectedReturnExpectedCommandTrue.SequenceEqual(communicationThread.Buffer[1..(ClutchConnectedReturnExpectedCommandTrue.Length+1)]) ||
                   ClutchConnectedReturnExpectedCommandFalse.SequenceEqual(communicationThread.Buffer[1..(ClutchConnectedReturnExpectedCommandFalse.Length+1)]);
        }
        

        /// <summary>
        /// Download Pedal calibration mode
        /// </summary>
        public void GetPedalCalibrationModeWithAction()
        {
            // Uses AddToQueue rather than the unique replacement queue used for input polling.
            DAO.AddToQueue(() =>
            {
                GetPedalCalibrationMode();
            });
        }

        private void GetPedalCalibrationMode()
        {
            // Devices without CalibrationModes are set to Manual with no USB traffic; a shifter
            // receives no update here.
            if (!IsFeatureSupported(PedalFeatureType.CalibrationModes))
            {
                if (deviceType == SimDeviceType.Pedal)
                {
                    ((RenroTorPedal)device).SetCalibrationType(PedalCalibrationModeType.Manual);
                }
                else if(deviceType == SimDeviceType.Handbrake)
                {
                    ((RenroTorHandbrake)device).SetCalibrationType(PedalCalibrationModeType.Manual);
                }

                return;
            }

            // Addressed to the Pedals collection with Get_Analog_Options and Get_Calibration_Mode,
            // while the reply is validated against General.
            var command = new UsbCommandPacketHid();
            command.id = (byte)DeviceCollection.Pedals;
            command.usbCommand = (byte)PedalSubFunctions.Get_Analog_Options;
            command.subCommand = (byte)GetAnalogOptions.Get_Calibration_Mode;

            var requestPackageRaw = Serialize(command);
            var returnBufferRaw = DAO.SendDataWithReturn(requestPackageRaw,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options,
                    GetAnalogOptions.Get_Calibration_Mode), 
                timeout:1000);

            // Any result other than Success at byte 0 is logged, and the device keeps its previous
            // mode.
            if (((CommunicationResult)returnBufferRaw[0]).Equals(CommunicationResult.Success) == false)
            {
                ErrorInformer.AddErrorMessage(
                    $"Get Pedal Calibration Mode call failed in device {device.GetDeviceHashId()} with result: "+
                    $"{Enum.GetName(typeof(CommunicationResult), (CommunicationResult)returnBufferRaw[0])}");
                  
            }
            else
            {
                var returnBufferContent = Deserialize<UsbCommandPacketHid>(returnBufferRaw, 1);
                // The mode is the first data byte cast to PedalCalibrationModeType; a value
                // outside the enum's members passes through unchanged.
                var calibrationMode = (PedalCalibrationModeType)returnBufferContent.data.FixedElementField;

                ErrorInformer.AddMessage($"{device.GetDeviceName()} Calibration Mode: {calibrationMode}");
                if (deviceType == SimDeviceType.Pedal)
                {
                    ((RenroTorPedal)device).SetCalibrationType(calibrationMode);
                }
                else
                {
                    ((RenroTorHandbrake)device).SetCalibrationType(calibrationMode);
                }
            }
        }
        
        /// <summary>
        /// Upload Pedal calibration mode to device
        /// </summary>
        public void SetPedalCalibrationModeWithAction(PedalCalibrationModeType mode)
        {
            // The mode is captured by the lambda and sent only when the queue reaches the action.
            DAO.AddToQueue(() =>
            {
                SetPedalCalibrationMode(mode);
            });
            
        }
        
        private void SetPedalCalibrationMode(PedalCalibrationModeType mode)
        {
            // Returns without logging when the device lacks CalibrationModes.
            if (!IsFeatureSupported(PedalFeatureType.CalibrationModes))
            {
                return;
            }

            // Each mode maps to the feature flag the device needs for it.
            var requiredFeatureForMode = EnumUtil.PedalCalibrationModeToPedalFeature(mode);

            // Only pedals check the per-mode feature; a handbrake sends any mode once
            // CalibrationModes is supported.
            if (deviceType == SimDeviceType.Pedal && !IsFeatureSupported(requiredFeatureForMode))
            {
                ErrorInformer.AddErrorMessage($"The pedal calibration mode is not supported by this pedal \n{device.GetDeviceIdentifier()}.");
                return;
            }
            
            var command = new UsbCommandPacketHid();
            command.id = (byte)DeviceCollection.Pedals;
            command.usbCommand = (byte)PedalSubFunctions.Set_Analog_Options;
            command.subCommand = (byte)SetAnalogOptions.Set_Calibration_Mode;
            // The mode's numeric value travels in the first data byte.
            command.data.FixedElementField = (byte)mode;
            
            var requestPackageRaw = Serialize(command);
            var returnBufferRaw = DAO.SendDataWithReturn(requestPackageRaw,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Set_Analog_Options,
                    SetAnalogOptions.Set_Calibration_Mode), 
                timeout:1000);

            // On a failed call the device class keeps its old mode.
            if (((CommunicationResult)returnBufferRaw[0]).Equals(CommunicationResult.Success) == false)
            {
                ErrorInformer.AddErrorMessage(
                    "Set Pedal Calibration Mode call failed in device " + device.GetDeviceName() + " with result: " +
                    Enum.GetName(typeof(CommunicationResult), returnBufferRaw[0]));
                  
            }
            else
            {
                var returnBufferContent = Deserialize<UsbCommandPacketHid>(returnBufferRaw, 1);
                var newCalibrationMode = (PedalCalibrationModeType)returnBufferContent.data.FixedElementField;

                // The device echoes the mode it now holds; a mismatch is logged and the local mode
                // stays as it was, so the device class records only a mode the device confirmed.
                if (newCalibrationMode != mode)
                {
                    ErrorInformer.AddErrorMessage($"Set Pedal Calibration mode failed - returned mode was {newCalibrationMode} instead of {mode}.");
                    return;
                }
                
                if (deviceType == SimDeviceType.Pedal)
                {
                    ((RenroTorPedal)device).SetCalibrationType(mode);
                }
                else
                {
                    ((RenroTorHandbrake)device).SetCalibrationType(mode);
                }
            }
        }
                
        /// <summary>
        /// Upload calibration in progress flag to device
        /// </summary>
        public void SetPedalCalibrationInProgressWithAction(bool isInProgress)
        {
            DAO.AddToQueue(() =>
            {
                SetPedalCalibrationInProgress(isInProgress);
                
            });

        }
        
        private void SetPedalCalibrationInProgress(bool isInProgress)
        {
            // Checked for every kind; unlike the calibration mode calls, the shifter is handled
            // below too.
            if (!IsFeatureSupported(PedalFeatureType.CalibrationInProgressState))
            {
                return;
            }
            
            var command = new UsbCommandPacketHid();
            command.id = (byte)DeviceCollection.Pedals;
            command.usbCommand = (byte)PedalSubFunctions.Set_Analog_Options;
            command.subCommand = (byte)SetAnalogOptions.Set_Calibration_In_Progress;
            // true is sent as 1 and false as 0 in the first data byte.
            command.data.FixedElementField = Convert.ToByte(isInProgress);
            
            var requestPackageRaw = Serialize(command, 4);
            var returnBufferRaw = DAO.SendDataWithReturn(requestPackageRaw,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Set_Analog_Options,
                    SetAnalogOptions.Set_Calibration_In_Progress), 
                timeout:1000);

            if (((CommunicationResult)returnBufferRaw[0]).Equals(CommunicationResult.Success) == false)
            {
                ErrorInformer.AddErrorMessage(
                    "Set Pedal Calibration in progress call failed in device " + device.GetDeviceName() + " with result: " +
                    Enum.GetName(typeof(CommunicationResult), returnBufferRaw[0]));
                  
            }
            else
            {
                var returnBufferContent = Deserialize<UsbCommandPacketHid>(returnBufferRaw, 1);
                var inProgressState = Convert.ToBoolean(returnBufferContent.data.FixedElementField);

                // The echoed flag must equal the requested one, with any nonzero reply byte read
                // as true; on a mismatch the device class is left unchanged.
                if (inProgressState != isInProgress)
                {
                    ErrorInformer.AddErrorMessage($"Set Pedal Calibration in progress failed - returned mode was {inProgressState} instead of {isInProgress}.");
                    return;
                }
                
                // Each kind's own SetCalibrationInProgress is called only after the device
                // confirmed the flag.
                if (deviceType == SimDeviceType.Pedal)
                {
                    ((RenroTorPedal)device).SetCalibrationInProgress(isInProgress);
                }
                else if(deviceType == SimDeviceType.Handbrake)
                {
                    ((RenroTorHandbrake)device).SetCalibrationInProgress(isInProgress);
                }
                else if (deviceType == SimDeviceType.GearShifter)
                {
                    ((RenroTorShifter)device).SetCalibrationInProgress(isInProgress);
                }
            }
        }
        
        #endregion
    }
    
    /// <summary>
    /// Extends the base service with automatic-calibration data download; all three constructors
    /// pass straight through to the base.
    /// </summary>
    public class PedalAnalogServiceH503 : PedalAnalogService
    {
        public PedalAnalogServiceH503(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorPedal pedal) : base(DAO, analogSettings, pedal)
        {
            
        }
        
        public PedalAnalogServiceH503(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorHandbrake handbrake) : base(DAO, analogSettings, handbrake)
        {
        }
        
        public PedalAnalogServiceH503(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, RenroTorShifter shifter) : base(DAO, analogSettings, shifter)
        {
            
        }
        
        
        /// <summary>
        /// Downloads all AutoCal data from the device, such as current ADC limits etc and parses them into the device class.
        /// </summary>
        public void GetAutoCalDataWithAction()
        {
            // Keyed as GetAutoCalibrationData in the unique replacement queue; GetAutoCalData runs
            // when the queue reaches it.
            DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetAutoCalibrationData, GetAutoCalData);
        }

        private void GetAutoCalData()
        {
            // Nothing is sent without CalibrationModeAutomatic support.
            if (!IsFeatureSupported(PedalFeatureType.CalibrationModeAutomatic))
            {
                return;
            }
            
            var request = new UsbCommandPacketHid();
            request.id = 0x02;
            request.usbCommand = (byte)PedalSubFunctions.Get_Analog_Options;
            request.subCommand = (byte)GetAnalogOptions.Get_AutoCal_Data;

            var requestPackageRaw = Serialize(request, 4);
            var returnBufferRaw = DAO.SendDataWithReturn(requestPackageRaw,
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options,
                    GetAnalogOptions.Get_AutoCal_Data), 
                timeout:1000);
            
            
            // Validated through ValidateReturnBuffer together with the sub-function and
            // sub-command, rather than by reading byte 0 directly as the calibration calls do.
            var result = UsbCommunicationUtil.ValidateReturnBuffer(returnBufferRaw, device, false, DeviceCollection.General,
                PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_AutoCal_Data);
            
            

            if (!result)
            {
                return;
            }

            // The decoded struct goes to RenroTorPedalH503.ParseAutoCalData, so device must be
            // that class here; the cast, not deviceType, decides.
            USB_GET_AUTOCAL_DATA_COMMAND_TYPE AutoCalData = Deserialize<USB_GET_AUTOCAL_DATA_COMMAND_TYPE>(returnBufferRaw, 1);
            ((RenroTorPedalH503)device).ParseAutoCalData(AutoCalData);
            
        }
    }
}
