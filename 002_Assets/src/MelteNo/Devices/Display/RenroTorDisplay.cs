/*
 * Base for a display reached over WinUSB that may depend on a paired steering wheel. The USB
 * constructor creates a WinUSB communicator and a display communication service around this
 * instance, and two properties cast the base fields back to those types. Initialize runs on a
 * background task: it requests the serial number, waits for a wheel when RequiresWheel is set,
 * then queries frame skip count, brightness and touch input before moving the device to the
 * connected list. Touch updates raise TouchInput property events. PrepareForDispose halts
 * communication and waits for image sending to stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.Display;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Display;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using MadWizard.WinUSBNet;

namespace Race_Hub_Scripts.MelteNo.Devices.Display
{
    public abstract class RenroTorDisplay : RenroTorDevice, IRenroTorWinUsbDevice
    {
        protected string FirmwareString;
        public uint frameSkipCount = new();
        public abstract bool RequiresWheel { get; }
        public abstract RenroTorDisplayIdentifier GetDisplayIdentifier();

        /// <summary>
        /// `new` hides the base member; the cast succeeds only while deviceCommunicator holds a
        /// DeviceUsbCommunicatorWinUsb, as the USB constructor assigns.
        /// </summary>
        public new DeviceUsbCommunicatorWinUsb DeviceCommunicator =>
            (DeviceUsbCommunicatorWinUsb)deviceCommunicator;

        public RenroTorDisplayCommunicationService DisplayCommunicationService =>
            (RenroTorDisplayCommunicationService)communicationService;

        private DisplayTouchStatus _touchInput;


        /// <summary>
        /// Changed only through SetSteeringWheel; Initialize polls it to decide whether a
        /// wheel-dependent display may continue.
        /// </summary>
        public RenroTorSteeringWheelWithDisplay SteeringWheelWithDisplay { get; private set; }

        public override Color DefaultSolidColor { get; }

        public bool ReadyToTransmitImages { get; private set; }
        /// <summary>
        /// Read by the USB constructor to size the touch status, so an override must not rely on
        /// state set in its own constructor body, which has not run yet.
        /// </summary>
        public virtual Vector2 DisplayResolution => new(800, 480);

        public DisplayTypeType DisplayType { get; set; }
        public DisplayTypeType DisplayTypeTemp { get; set; }

        public ushort Brightness { get; private set; }
        public bool BacklightState { get; private set; }

        public DisplayTouchStatus TouchInput => _touchInput;


        public RenroTorDisplay(string USBPath, SafeFileHandle writeHandle,
            SafeFileHandle readHandle, uint bufferSize = 64,
            Dictionary<int, SafeFileHandle>
                gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, 1, null)
        {
        }


        public RenroTorDisplay(USBDevice usbDevice, PidVidHolder pidVidHolder,
            string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        {
            // The service below reaches this communicator through the DeviceCommunicator cast, so
            // the communicator must be assigned first.
            deviceCommunicator = new DeviceUsbCommunicatorWinUsb(usbDevice, this, usbPath, 512, 1, false);
            communicationService = new RenroTorDisplayCommunicationService(DeviceCommunicator, this);
            _touchInput = new DisplayTouchStatus(DisplayResolution);
        }

        public override void Initialize(bool setup = true)
        {
            // Prevents overlapping runs; the flag is cleared only at the end of a successful run.
            if (initializingCurrently)
                return;
            initializingCurrently = true;
            Task.Run(() =>
            {
                try
                {
                    ErrorInformer.AddMessage("Initializing " + GetDeviceName() +
                                             " | Starting initialization");

                    if (setup)
                        SetupForInitialize();

                    // Request simple info
                    DisplayCommunicationService.GetSerialNumberWithAction(5);
                    // Blocks until the serial number request is handled, so SerialNumber is
                    // available for the log message below.
                    DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    if (RequiresWheel)
                    {
                        if (SteeringWheelWithDisplay == null)
                        {
                            ErrorInformer.AddMessage(GetDeviceName() + " Is waiting for wheel" + " | Serial Number " + SerialNumber);
                            DateTime startTime = DateTime.Now;
                            // Polls for up to 5 seconds, re-requesting the serial number every 100
                            // ms (about 50 tries); the loop ends early once SetSteeringWheel
                            // supplies a wheel.
                            while (SteeringWheelWithDisplay == null && (DateTime.Now - startTime).TotalSeconds < 5)
                            {
                                DisplayCommunicationService.GetSerialNumberWithAction(5);
                                System.Threading.Thread.Sleep(100);
                            }

                            if (SteeringWheelWithDisplay == null)
                            {
                                // No wheel after the timeout: the instance is discarded and
                                // Initialized stays false.
                                DiscardDeviceInstance();
                                return;
                            }

                            // Set only when the wheel arrived during the wait; when a wheel was
                            // already set before Initialize, this branch is skipped.
                            ReadyToTransmitImages = true;
                        }
                    }
                    else
                        ReadyToTransmitImages = true;

                    // Following information requires wheel to connect first
                    LogInitializationStart();
                    DisplayCommunicationService.GetFrameSkipCountWithAction(5);
                    DisplayCommunicationService.GetDisplayBrightnessWithAction();
                    DisplayCommunicationService.GetDisplayTouchInputWithAction(false);
                    
                    // Waits for the three replies so that Brightness holds the device's value
                    // before the backlight state is derived from it.
                    DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    // Example: a brightness of 0 gives BacklightState false, and any positive
                    // value gives true.
                    BacklightState = Brightness > 0;
                    // The null-conditional calls let displays without a wheel skip the
                    // factory-mode query and its wait.
                    SteeringWheelWithDisplay?.CommunicationService.GetFactoryModeWithAction();

                    SteeringWheelWithDisplay?.DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();


                    // Check Display Type
                    LogDisplayType();
                    ErrorInformer.AddMessage("Done Initializing " + GetDeviceName());
                    Initialized = true;
                    initializingCurrently = false;
                    // Initialized is set and the in-progress flag cleared before the move, so the
                    // manager receives a finished device.
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception exception)
                {
                    ErrorInformer.AddException(exception);
                    // An exception at any step is logged and the instance is disposed instead of
                    // being left half-initialized.
                    Dispose();
                }
            });
        }

        private void LogDisplayType()
        {
            var displayType = DisplayType;
            // DisplayTypeTemp is appended only for Wave35_DPTM, giving text such as "Wave35_DPTM |
            // " followed by the temporary type.
            string displayTypeString = displayType != DisplayTypeType.Wave35_DPTM ? displayType.ToString() : DisplayType.ToString() + " | " + DisplayTypeTemp;
            // With RequiresWheel set, the wheel's name is used; reaching this point in Initialize
            // implies the wheel is present, because it is never cleared here.
            ErrorInformer.AddMessage(RequiresWheel
                ? SteeringWheelWithDisplay.GetDeviceName() + " display type is " +
                  displayTypeString
                : GetDeviceName() + " display type is " + displayTypeString);
        }

        public void ParseStatusResponse(USB_DISPLAY_STATUS_TYPE status)
        {
            // An event is raised only when SetDataFromTouchStatus returns true.
            if (!_touchInput.SetDataFromTouchStatus(status.TouchStatus))
                return;

            OnPropertyChangedEvent(new DevicePropertyEventArgs(
                DevicePropertyEventType.TouchInput, -1, _touchInput));
        }

        public void SetTouchInput(ushort x, ushort y)
        {
            // Same rule as status parsing: listeners hear about it only when SetTouchCoordinates
            // returns true.
            if (!_touchInput.SetTouchCoordinates(x, y))
                return;

            OnPropertyChangedEvent(new DevicePropertyEventArgs(
                DevicePropertyEventType.TouchInput, -1, _touchInput));
        }

        public override void CheckFirmwareVersionState()
        {
            // Display doesn't do anything with firmware
            _ = RequiresWheel;
        }

        public override string GetFirmwareString()
        {
            return FirmwareString;
        }

        public void SetSteeringWheel(RenroTorSteeringWheelWithDisplay steeringWheelWithDisplay)
        {
            SteeringWheelWithDisplay = steeringWheelWithDisplay;
            // Versions are copied from the wheel at pairing time; later changes on the wheel do
            // not reach the display.
            FirmwareVersion = steeringWheelWithDisplay.FirmwareVersion;
            BootloaderVersion = steeringWheelWithDisplay.BootloaderVersion;
        }

        public void SetImageTransmitReadinessState(bool state)
        {
            ReadyToTransmitImages = state;
        }

        public void SetBrightness(ushort value)
        {
            Brightness = value;
        }

        public void SetBacklightState(bool state)
        {
            BacklightState = state;
        }

        public override void PrepareForDispose()
        {
            // Returns at once; ReadyToDispose becomes true on the background task after
            // HaltCommunication is set and any image in progress finishes, polled every 1 ms.
            Task.Run(() =>
            {
                DisplayCommunicationService.HaltCommunication = true;
                while (DisplayCommunicationService.IsSendingImage)
                    System.Threading.Thread.Sleep(1);
                ReadyToDispose = true;
            });
        }
    }
}
