/*
 * Streams rendered frames and status queries to a display over WinUSB, wrapping every device
 * exchange in an action handed to the communicator's queues. Each frame is taken from the display
 * mediator's transmission buffer and split into 47 packets of up to 16384 bytes, each with a
 * 4-byte header, then sent as one buffer. The reply updates timing fields on MediatorDisplayMaster
 * and the display's status. TransmissionFrameTimeKeeper paces frames to the FPS target divided by
 * the camera's SyncSkip, sleeping before each send. The command methods share _usbCommand and
 * _returnBuffer: each send overwrites _returnBuffer, and ValidateReturnBuffer checks it for a
 * non-null reply, a Success byte 0 and the expected command in byte 1.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using CameraRendering;
using Mediators.Display;
using Optimization;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.DataObjects.Display;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using UnityEngine;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Debug = UnityEngine.Debug;

namespace Race_Hub_Scripts.Services.Display
{
    public partial class RenroTorDisplayCommunicationService : ICommunicationService
    {
        public const int MaxUsbPacketSize = 512;
        public const int MaxUsbPacketSizeImage = 16384;
        /// <summary>
        /// The transmission buffer and the packet count are both sized from this byte count: 2560 ×
        /// 4 × 75 = 768000.
        /// </summary>
        public const int ByteCountForFullFrame = 2560 * 4 * 75; // 768000;
        public const int ImagePacketHeaderSize = 4;
        /// <summary>
        /// Payload carried by each image packet: 16384 − 4 = 16380 bytes.
        /// </summary>
        public const int ImagePacketSizeWithoutHeader = MaxUsbPacketSizeImage - ImagePacketHeaderSize;
        /// <summary>
        /// 768000 / 16380 is 46 in integer division (the exact value is 46.88), so the +1 gives 47
        /// packets, and the last one is only partly filled.
        /// </summary>
        public const int PacketCountFullFrame = ByteCountForFullFrame / ImagePacketSizeWithoutHeader + 1; //47;

        private DeviceUsbCommunicatorWinUsb _deviceCommunicator;
        private RenroTorDisplay _display;
        /// <summary>
        /// When set, a frame is still packed and its texture released, but nothing is sent to the
        /// device.
        /// </summary>
        public bool HaltCommunication = false;
        private CameraRendererCamera displayCameraRendererCamera;
        
        private int _returnedBufferByteCount;
        /// <summary>
        /// Overwritten by every SendDataWithReturn call, and read by ValidateReturnBuffer and by
        /// the deserialization that follows it, so each check has to come directly after its own
        /// send.
        /// </summary>
        private byte[] _returnBuffer = new byte[MaxUsbPacketSize];
        /// <summary>
        /// Holds all packets back to back: 768000 payload bytes plus 47 × 4 header bytes gives
        /// 768188, so packet i starts at i × 16384.
        /// </summary>
        private byte[] transmissionBuffer = new byte[ByteCountForFullFrame + ImagePacketHeaderSize * PacketCountFullFrame];
        /// <summary>
        /// Replaced on each frame by a reference to the mediator's buffer, so the array allocated
        /// here is only the value before the first frame.
        /// </summary>
        protected byte[] tempImageBuffer = new byte[ByteCountForFullFrame];
        public readonly TransmissionFrameTimeKeeper TransmissionFrameTimeKeeper = new TransmissionFrameTimeKeeper();
        
        //led transmissions
        private DisplayUsbCommand _usbCommand;
        private DisplayUsbCommand _usbCommandReturn;

        private USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE _ledTransmitCommand = new USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE
        {
            UsbGroupCommand = (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_SET_LED_INDEXED,
            UsbLedCommand = (byte)DisplayLedCommands.Set_LED_Colors
        };

        private DateTime timeLastLedTransmission = DateTime.MinValue;
        int syncSkip;
        int fpsTarget;
        public bool logTransmitTimes;
        /// <summary>
        /// True from the start of packing a frame until its reply has been handled, or until the
        /// halt flag aborts the send.
        /// </summary>
        public bool IsSendingImage { get; private set; }
        
        /// <summary>
        /// Looks up the display camera and seeds the frame pacer from its SyncSkip; with an FPS
        /// target of 60 and a SyncSkip of 2, the pacer is given 60 / 2 = 30 (integer division).
        /// </summary>
        public RenroTorDisplayCommunicationService(DeviceUsbCommunicatorWinUsb deviceCommunicator,
            RenroTorDisplay display)
        {
            _deviceCommunicator = deviceCommunicator;
            _display = display;
            
            displayCameraRendererCamera = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTDisplay);
            
            syncSkip = displayCameraRendererCamera.SyncSkip;
            fpsTarget = FPSTarget.Target;
            TransmissionFrameTimeKeeper.SetFrameTimeTargetAndBufferSize(fpsTarget / syncSkip, PacketCountFullFrame);
        }

        public void AddDummyCommandToQueue(Action action)
        {
            _deviceCommunicator.AddToQueue(action);
        }

        /// <summary>
        /// By default the status query goes under the GetStatus key of the unique replacement
        /// queue; when useReplacementQueue is false it goes into the plain queue instead, and with
        /// no communicator nothing is queued.
        /// </summary>
        public void GetStatusWithAction(bool useReplacementQueue = true)
        {
            void Action() { GetStatus(); };
            if (useReplacementQueue)
                _deviceCommunicator?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, Action);
            else
                _deviceCommunicator?.AddToQueue(Action);
        }

        /// <summary>
        /// Sends GET_STATUS with 3 retries, and on a valid reply deserializes the status struct
        /// from offset 1, past the result byte, into the display; an invalid reply is logged by
        /// ValidateReturnBuffer and ignored.
        /// </summary>
        private void GetStatus()
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_STATUS;
            byte[] command = StructUtil.Serialize<DisplayUsbCommand>(
                _usbCommand);
            _returnBuffer = _deviceCommunicator.SendDataWithReturn(command,
                DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_STATUS, 3, 100);

            if (!ValidateReturnBuffer(_usbCommand.UsbCommand)) return;

            var displayStatus = StructUtil.Deserialize<USB_DISPLAY_STATUS_TYPE>(_returnBuffer, 1);

            _display.ParseStatusResponse(displayStatus);
        }

        /// <summary>
        /// Returns without doing anything when there is no communicator or the communicator's
        /// LedActionSet flag is set; otherwise it hands the whole frame job as a callback to
        /// SendAllLeds.
        /// </summary>
        public void SendImageToDisplayWithAction()
        {
            if (_deviceCommunicator == null) return;
            if(_deviceCommunicator.LedActionSet) return;

            //add led transmission first;
            _deviceCommunicator.SendAllLeds(() =>
                {
                    // A frame is skipped while debugging unless the mediator's test flag allows
                    // render transmission, while paused, and until the display reports it is
                    // ready.
                    if (DebugManager.IsDebugging && !MediatorDisplayMaster.GetTestDisplayRenderTransmission()) return;
                    if (DebugManager.IsPaused) return;

                    if (!_display.ReadyToTransmitImages) return;
                    
                    // Re-seeds the pacer only when the camera's SyncSkip has changed since the
                    // last frame, and re-reads the FPS target at the same time.
                    if (displayCameraRendererCamera.SyncSkip != syncSkip)
                    {
                        syncSkip = displayCameraRendererCamera.SyncSkip;
                        fpsTarget = FPSTarget.Target;
                        TransmissionFrameTimeKeeper.SetFrameTimeTargetAndBufferSize(fpsTarget / syncSkip, PacketCountFullFrame);
                    }
                    
                    // Blocks the running thread until the pacer's next start time; a result of 0
                    // or less sends at once.
                    sleepTimesForNextFrame = TransmissionFrameTimeKeeper.GetSleepTimeUntilNextTransmissionStart();
                    if(sleepTimesForNextFrame > 0)
                        System.Threading.Thread.Sleep((int)sleepTimesForNextFrame);
                        
                    TransmissionFrameTimeKeeper.RestartStopwatchTotalTime();
                    
                    
                    var timeLastTransmit = DateTime.Now;
                    IsSendingImage = true;

                    var displayCameraTexture =
                        MediatorDisplayMaster.GetBufferForTransmission();
                    // The mediator's buffer is taken by reference, and the texture's
                    // isBeingTransmitted flag is cleared only after all packets have been copied
                    // out of it.
                    tempImageBuffer = displayCameraTexture.GetBuffer();

                    for (int i = 0; i < PacketCountFullFrame; i++)
                    {
                        // Each packet header is byte 0 the General collection, byte 1 IMG_PART (or
                        // IMG_LAST for packet 46), and bytes 2–3 the packet index, low byte first.
                        int indexOutput = i * MaxUsbPacketSizeImage;

                        transmissionBuffer[indexOutput] = (byte)DeviceCollection.General;
                        transmissionBuffer[indexOutput + 1] = (i < PacketCountFullFrame - 1)
                            ? (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMG_PART
                            : (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMG_LAST;
                        transmissionBuffer[indexOutput + 2] = (byte)(i & 0xFF);
                        transmissionBuffer[indexOutput + 3] = (byte)((i >> 8) & 0xFF);


                        // The source offset skips the headers: i × 16384 − i × 4 = i × 16380, so
                        // packet 1 reads from 16380 and packet 46 from 753480.
                        var indexTotal = indexOutput - (i * ImagePacketHeaderSize);

                        // Up to 16384 bytes are copied, which is 4 more than a packet's payload,
                        // so each copy reaches into the next packet's header slot; the header
                        // written at the top of the next iteration overwrites those bytes, so the
                        // header must stay ahead of the copy. With a 768000-byte image, packet 46
                        // has 753480 + 16384 past the end, so only 768000 − 753480 = 14520 bytes
                        // are copied, ending exactly at byte 768188.
                        int index;
                        if (indexTotal + MaxUsbPacketSizeImage > tempImageBuffer.Length)
                            index = tempImageBuffer.Length - indexTotal;
                        else
                            index = MaxUsbPacketSizeImage;

                        Array.Copy(tempImageBuffer, indexTotal, transmissionBuffer, indexOutput + ImagePacketHeaderSize, index);
                    }

                    // Releases the texture once its pixels are copied, even when the halt flag
                    // below stops the send.
                    displayCameraTexture.isBeingTransmitted = false;

                    if (HaltCommunication)
                    {
                        IsSendingImage = false;
                        return;
                    }
                    else
                    {
                        // The start time is stamped right before the send and given to both the
                        // mediator and the pacer.
                        timeLastTransmit = DateTime.Now;
                        MediatorDisplayMaster.TimeLastDisplayTransmissionStart = timeLastTransmit;
                        TransmissionFrameTimeKeeper.SetTransmissionTimeStart(timeLastTransmit);
                        // Sends all 47 packets as one buffer with a retry count of 0; the reply is
                        // accepted only when DisplayTransmissionValidationFunc finds Success
                        // followed by IMGNEXT.
                        _returnBuffer = _deviceCommunicator.SendDataWithReturn(transmissionBuffer,
                            DisplayTransmissionValidationFunc, 0, 50);
                        var timePassedTotal = DateTime.Now - timeLastTransmit;
                        
                        // Checked with errors suppressed, so a missing or wrong reply just skips
                        // the status update; a measured elapsed time of zero skips it as well.
                        if (ValidateReturnBuffer(DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGNEXT, true) && timePassedTotal.TotalMilliseconds != 0)
                        {
                            // The completion reply carries the display's buffer-swap time and
                            // selected buffer alongside a regular status struct; the first two go
                            // to the mediator and the status goes to the display.
                            var displayStatus = StructUtil.Deserialize<USB_DISPLAY_IMAGE_COMPLETE_STATUS_TYPE>(_returnBuffer, 1);

                            MediatorDisplayMaster.timeSinceLastDisplayBufferSwap = displayStatus.TimeSinceBufferSwap;
                            MediatorDisplayMaster.displayBufferSelect = displayStatus.BufferSelect;
                            
                            TransmissionFrameTimeKeeper.SetTransmissionTimeTotal();
                            TransmissionFrameTimeKeeper.SetTransmissionTimeEnd(DateTime.Now);
                            MediatorDisplayMaster.transmitTimeLastImage = timePassedTotal.TotalMilliseconds;

                            MediatorDisplayMaster.TimeLastDisplayTransmissionEnd = DateTime.Now;
                            MediatorDisplayMaster.TimeSpanLastDisplayTransmissionEnd = MediatorDisplayMaster.TimeLastDisplayTransmissionEnd - MediatorDisplayMaster.TimeLastDisplayTransmissionStart;

                            _display.ParseStatusResponse(displayStatus.DisplayStatus);
                        }
                    }

                    IsSendingImage = false;

                    //This is for logging max frametransmit time
                    if (logTransmitTimes)
                    {
                        _countThisSec++;
                        // The first counted frame opens the window, because the field starts at
                        // its default value.
                        if (timeLastSecondStart == default)
                            timeLastSecondStart = DateTime.Now;

                        if ((DateTime.Now - timeLastSecondStart).TotalSeconds >= 1)
                        {
                            ErrorInformer.AddMessage($"Display FPS: {_countThisSec}");
                            timeLastSecondStart = DateTime.Now;
                            _countThisSec = 0;
                            TransmissionFrameTimeKeeper.CalculateAndLogTotalTransmissionTimes("Display transmit times");
                            
                        }
                    }

                });
        }
        
        public static readonly byte[] DisplayReturnExpectedCommand = new byte[] { (byte)CommunicationResult.Success, (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGNEXT };
        private DateTime timeLastSecondStart;
        private int _countThisSec;
        private long sleepTimesForNextFrame;

        /// <summary>
        /// Compares bytes 1 and 2 of the communication thread's buffer with Success followed by
        /// IMGNEXT; the range 1..3 takes exactly as many bytes as the expected array holds.
        /// </summary>
        private bool DisplayTransmissionValidationFunc(CommunicationThread communicationThread)
        {
            return DisplayReturnExpectedCommand.SequenceEqual(communicationThread.Buffer[1..(DisplayReturnExpectedCommand.Length + 1)]);
        }

        public void SetAllLedsWithAction()
        {
            // LED updates are queued under the SetAllLeds key of the unique replacement queue
            // rather than the plain queue.
            _deviceCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetAllLeds, () =>
            {
                SetAllLeds();
            });
        }

        public void GetSerialNumberWithAction(uint retries = 1)
        {
            _deviceCommunicator?.AddToQueue(() => { GetSerialNumber(retries); });
        }

        /// <summary>
        /// Sends the product-serial request to the device class with the caller's retry count and
        /// 1000 as the timeout; on Success, bytes 2 to 11 of the reply are read as a 10-character
        /// ASCII serial.
        /// </summary>
        private void GetSerialNumber(uint retries)
        {
            var productSerialCommand = new byte[]
                { (byte)DeviceCollection.RenroTor_PIC_Device_class, (byte)ProductSerial.Product_serial };
            _returnBuffer =
                _deviceCommunicator.SendDataWithReturn(productSerialCommand.ToArray(), ProductSerial.Product_serial,
                    retries,
                    1000);
            if (_returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for serial number from display");
                return;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage(
                    $"{_display.GetDeviceName()} | Error while getting serial number: {(CommunicationResult)_returnBuffer[0]}");
                return;
            }

            string serial = System.Text.Encoding.ASCII.GetString(_returnBuffer[2..12]);

            _display.SetSerialNumber(serial);
        }

        /// <summary>
        /// Runs GetFrameSkipCount through ActionUtil.ExecuteActionWithRetries with the given count;
        /// GetFrameSkipCount returns false whenever one of its checks fails.
        /// </summary>
        public void GetFrameSkipCountWithAction(uint retries = 1)
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                ActionUtil.ExecuteActionWithRetries(GetFrameSkipCount, retries);
            });
        }

        /// <summary>
        /// Sends a FRAME_SKIP_COUNT Get request and checks the reply inline in the same order as
        /// ValidateReturnBuffer (null, result byte, command byte); the count itself is read from
        /// byte 3.
        /// </summary>
        private bool GetFrameSkipCount()
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT;
            _usbCommand.SubCommand = (byte)DisplaySubFunctionType.Get;
            byte[] command = StructUtil.Serialize<DisplayUsbCommand>(
                _usbCommand);

            _returnBuffer = _deviceCommunicator.SendDataWithReturn(command,
                DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT, 3, 100);

            if (_returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for frame skip count from display");
                return false;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage(
                    $"{_display.GetDeviceName()} | Error while getting frame skip count: {(CommunicationResult)_returnBuffer[0]}");
                return false;
            }

            if (_returnBuffer[1] != (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT)
            {
                ErrorInformer.AddErrorMessage(_display.GetDeviceName() +
                                              " | Returned packet didn't have the correct command for get frame skip: " +
                                              (DisplayUsbCommandType)_returnBuffer[1]);
                return false;
            }

            _display.frameSkipCount = _returnBuffer[3];

            return true;
        }

        
        public void GetDisplayBrightnessWithAction()
        {
            _deviceCommunicator.AddToQueue(() => { GetDisplayBrightness(); });
        }

        public void SetDisplayBrightnessWithAction(ushort value)
        {
            _deviceCommunicator.AddToQueue(() => { SetDisplayBrightness(value); });
        }

        public void SetDisplayBacklightStateWithAction(bool on)
        {
            _deviceCommunicator.AddToQueue(() => { SetDisplayBacklightState(on); });
        }

        /// <summary>
        /// Touch input reads use the plain queue by default, or the GetInput key of the replacement
        /// queue when asked.
        /// </summary>
        public void GetDisplayTouchInputWithAction(bool useReplacementQueue = false)
        {
            void Action() { GetDisplayTouchInput(); };
            if (useReplacementQueue)
                _deviceCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, Action);
            else
                _deviceCommunicator.AddToQueue(Action);
        }

        #region Private

        /// <summary>
        /// Checks _returnBuffer in three steps: not null, byte 0 equal to Success, and byte 1 equal
        /// to the expected command converted to a byte. Each failure returns false and, unless
        /// suppressErrors is set, logs the calling method's name, taken from the stack frame above
        /// this one, along with the result code or the received command.
        /// </summary>
        private bool ValidateReturnBuffer<T>(T expectedReturnCommand, bool suppressErrors = false) where T : Enum
        {
            if (_returnBuffer == null)
            {
                if (suppressErrors) return false;
            
                var stackTrace = new StackTrace();
                var function = stackTrace.GetFrame(1).GetMethod().Name;

                ErrorInformer.AddErrorWithTrace(_display.GetDeviceName() + " | Didn't get return message for " + function);
                return false;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.Success)
            {
                if (suppressErrors) return false;
             
                var stackTrace = new StackTrace();
                var function = stackTrace.GetFrame(1).GetMethod().Name;

                ErrorInformer.AddErrorMessage(
                    $"{_display?.GetDeviceName()} | Error with response during {function}: {(CommunicationResult)_returnBuffer[0]}");
                return false;
            }

            if (_returnBuffer[1] != EnumUtil.EnumToByte(expectedReturnCommand))
            {
                if (suppressErrors) return false;
              
                var stackTrace = new StackTrace();
                var function = stackTrace.GetFrame(1).GetMethod().Name;
                var received = Enum.GetName(typeof(T), _returnBuffer[1]);
                if (received == string.Empty)
                    received = _returnBuffer[1].ToString();

                ErrorInformer.AddErrorMessage(
                    _display.GetDeviceName() + " | Returned packet didn't have the correct command for " + function +
                    ": " + received);
                return false;
            }

            return true;
        }

        #endregion

        #region cleanup

        /// <summary>
        /// Drops the communicator, display and camera references. Afterwards, the methods that
        /// null-check the communicator (GetStatusWithAction, GetSerialNumberWithAction,
        /// SendImageToDisplayWithAction) queue nothing, while the other WithAction methods
        /// dereference it directly.
        /// </summary>
        public void Dispose()
        {
            _deviceCommunicator = null;
            _display = null;
            displayCameraRendererCamera = null;
        }

        public void GetDeviceInfoAndStatus()
        {
        }

        public void EnterBootloaderDirectly()
        {
        }
        #endregion
    }
}
