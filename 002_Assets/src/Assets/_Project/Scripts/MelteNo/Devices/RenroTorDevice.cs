using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Enums;
using Race_Hub_Scripts.MelteNo.Manager;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Events;

namespace Race_Hub_Scripts.MelteNo.Devices {

    /// <summary>
    /// Base class for all Calvelin SimSport devices.
    /// </summary>
    public abstract class RenroTorDevice : IRenroTorDevice, IDisposable {

        // Base properties.
        private string            USBPath;
        /// <summary>
        /// The hash of the USB path is the key GlobalDeviceManager.TryRemoveDevice uses for this
        /// instance, so two instances built from the same path share an id.
        /// </summary>
        private int               hashId;
        protected USBDevice       UsbDevice;
        public    bool            connected;
        protected DeviceUsbCommunicator deviceCommunicator;
        protected ICommunicationService communicationService;
        public    bool            disposed, disposeRunning;
        public    bool            initializingCurrently, AwaitingFirmwareDataAfterUpdate;
        private   Color           rgb;
        public    int             inputDeviceId;


        private IFirmwareVersion firmwareVersion;

        /// <summary>
        /// Event handler for when a device is changed.
        /// </summary>
        public event EventHandler<DevicePropertyEventArgs>        PropertyChangedEvent;

        /// <summary>
        /// Event handler when the firmware state has been changed
        /// </summary>
        public event EventHandler<DeviceFirmwareUpdateStateChangedArgs> UpdateStateChangedEvent;

        public abstract Color DefaultSolidColor { get; }

        // Every device class must override this method.
        public abstract void    CheckFirmwareVersionState();

        // Every device class must override this method.
        public abstract string  GetFirmwareString();

        // Every device class must override this method.
        public abstract string  GetDeviceName();

        // Every device class must override this method.
        public abstract string  GetDeviceUiName();

        // Every device class must override this method.
        public abstract RenroTorDeviceIdentifier GetDeviceIdentifier();

        // Every device class must override this method.
        public abstract List<Enum> GetFirmwareIdentifiers();

        // Every device class must override this method.
        public abstract SimDeviceType GetSupportedDeviceType();


        // Every device class must override this method.
        public abstract bool    HasLeds();

        public PidVidHolder DevicePidVidHolder { get; private set; }

        public CanPidVidHolder CanPidVidHolder { get; }

        public int NUMBER_OF_ANALOG_PINS => 0;

        public IFirmwareVersion FirmwareVersion {
            get => firmwareVersion;
            protected set => firmwareVersion = value;  
        }

        public IFirmwareVersion BootloaderVersion { get; protected set; }

        /// <summary>
        /// True if the device is Self upgradable (i.e, will be upgraded through the install debug api and not through the bootloader)
        /// </summary>
        public virtual bool SelfUpgradable => false;

        /// <summary>
        /// Get the device communicator as an instance of DeviceUsbCommunicator
        /// </summary>
        public virtual DeviceUsbCommunicator DeviceCommunicator => deviceCommunicator;

        /// <summary>
        /// True if the device is ready to be disposed.
        /// </summary>
        public bool ReadyToDispose { get; protected set; }

        /// <summary>
        /// True if the device has been initialized.
        /// </summary>
        public bool Initialized { get; protected set; }

        /// <summary>
        /// List with the leds attached to the device
        /// </summary>
        public List<SimDeviceLed> Leds { get; protected set; }

        /// <summary>
        /// Changes the rgb-color of every SimDeviceLed representative in the Leds list. Does not update the wheel.
        /// </summary>
        public Color RGB {
            get => rgb;
            set {
                rgb = value;
                // The event fires on every set, even when the color is unchanged. Only the stored
                // value changes here; nothing is written to the device.
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.RGB, -1, value));
            }
        }
        
        /// <summary>
        /// Get and Set the device SerialNumber
        /// </summary>
        public string SerialNumber { get; protected set; } = string.Empty;

        /// <summary>
        /// Each instance gets its own dictionary. The Win32 constructor copies handles into it, and
        /// Dispose(true) closes and disposes every handle in it.
        /// </summary>
        protected Dictionary<int, SafeFileHandle> GamepadCollectionHandles { get; set; } = new Dictionary<int, SafeFileHandle>();

        /// <summary>
        /// This list is static, so it is shared by every device instance rather than kept per
        /// device.
        /// </summary>
        protected static List<int> GamepadCollectionNumbers { get; } = new List<int>();

        public bool SerialNumberValid { get; protected set; }

        public SimDeviceUsbConnectionType UsbConnectionType { get; private set; }

        public virtual ReadOnlyDictionary<PlatformType, bool> SupportedPlatforms { get; protected set; } = new ReadOnlyDictionary<PlatformType, bool>(new Dictionary<PlatformType, bool>() {
            { PlatformType.PC, true },
            { PlatformType.Xbox, false },
            { PlatformType.Playstation, false }
        });

        /// <summary>
        /// RenroTorDevice constructor
        /// </summary>
        public RenroTorDevice(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint hidReportId = 1, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null)
        {
            connected        = true;
            this.USBPath     = USBPath;
            // Pid and vid are parsed from the USB path string itself, not read from the device.
            DevicePidVidHolder = new HidPidVidHolder();
            ((HidPidVidHolder)DevicePidVidHolder).SetDataFromUsbDeviceId(USBPath);
            hashId           = USBPath.GetHashCode();
            UsbConnectionType = SimDeviceUsbConnectionType.Win32;

            // Without gamepad handles, GamepadCollectionHandles stays empty and Dispose has no
            // handles to close.
            if (gamepadCollectionHandles == null) {
                return;
            }

            // The source is a dictionary, so its keys are unique and Add cannot throw on a
            // duplicate in this fresh per-instance dictionary.
            foreach (KeyValuePair<int, SafeFileHandle> keyValuePair in gamepadCollectionHandles) {
                GamepadCollectionHandles.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// RenroTorDevice constructor
        /// </summary>
        public RenroTorDevice(USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath) {

            // The WinUsb path keeps the USBDevice for Dispose. CanPidVidHolder stays null on every
            // path except HiCan.
            connected        = true;

            USBPath          = usbPath;
            hashId           = USBPath.GetHashCode();
            UsbDevice        = usbDevice;
            DevicePidVidHolder = pidVidHolder;
            UsbConnectionType = SimDeviceUsbConnectionType.WinUsb;
        }

        /// <summary>
        /// RenroTorDevice constructor HiCan
        /// </summary>
        public RenroTorDevice(string usbPath, CanPidVidHolder pidVidHolder) {

            connected          = true;

            USBPath            = usbPath;
            hashId             = USBPath.GetHashCode();
            DevicePidVidHolder = pidVidHolder;
            // The same holder serves as both the generic and the CAN holder. The HiCan connection
            // type later makes Dispose detach this device from its host wheelbase.
            CanPidVidHolder    = pidVidHolder;
            UsbConnectionType  = SimDeviceUsbConnectionType.HiCan;
        }

        /// <summary>
        /// Get the device HashID
        /// </summary>
        public int GetDeviceHashId() {
            return hashId;
        }
        
        /// <summary>
        /// Get USB path to device
        /// </summary>
        public string GetDeviceUSBPath() {
            // Callers get an empty string instead of null.
            return USBPath == null ? "": USBPath;
        }

        /// <summary>
        /// Set the serial number
        /// </summary>
        /// <param name="serial"></param>
        public virtual bool SetSerialNumber(string serial) {
            // Only a serial of exactly 10 characters is stored. Any other length leaves the
            // previous SerialNumber unchanged and marks it invalid.
            if (serial.Length != 10) {
                SerialNumberValid = false;
                return false;
            }

            SerialNumber      = serial;
            SerialNumberValid = true;
            return true;
        }

        /// <summary>
        /// Save the USB_FIRMWARE_VERSION into two instances of VersionBasedFirmwareVersion
        /// </summary>
        /// <param name="firmwareVersionStruct"></param>
        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP firmwareVersionStruct) {
            FirmwareVersion   = new VersionBasedFirmwareVersion(firmwareVersionStruct.Version.MAJOR,            firmwareVersionStruct.Version.MINOR,            firmwareVersionStruct.Version.BUILD);
            // The bootloader version carries no build number here, so its third field is always 0.
            BootloaderVersion = new VersionBasedFirmwareVersion(firmwareVersionStruct.BootloaderVersion.MAJOR, firmwareVersionStruct.BootloaderVersion.MINOR, 0);
        }

        /// <summary>
        /// Save the USB_FIRMWARE_VERSION into two instances of VersionBasedFirmwareVersion.
        /// </summary>
        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP_V2 firmwareVersionStruct) {
            FirmwareVersion   = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.FirmwareVersion);
            BootloaderVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.BootloaderVersion);
        }

        /// <summary>
        /// Save the USB_FIRMWARE_VERSION into instance of DateBasedFirmwareVersion.
        /// </summary>
        public void ParseDateBasedFirmwareVersion(string firmwareString) {
            FirmwareVersion   = DateBasedFirmwareVersion.FromSTMDateTimeMacro(firmwareString);
        }

        /// <summary>
        /// Log the device state into plain text
        /// </summary>
        protected void LogInitializationStart() {
            // The null-conditionals let this log line run even when a version was never parsed.
            ErrorInformer.AddMessage($"Initializing {GetDeviceName()} | FW version {FirmwareVersion?.PresentableString} | BL version {BootloaderVersion?.PresentableString} | Serial Num {SerialNumber}");
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        public virtual void Initialize(bool setup = true) {
            // A second call while initialization is running is ignored. The flag is cleared only
            // when the firmware-state stop is reached or initialization completes; the discard
            // paths leave it set.
            if (initializingCurrently) {
                return;
            }

            initializingCurrently = true;
            // The work runs on the thread pool and Initialize returns at once. Completion shows
            // only through Initialized and the move to the connected list.
            Task.Run(() => {
                try {
                    ErrorInformer.AddMessage($"Initializing {GetDeviceName()} | Starting initialization");
                    if (setup) {
                        SetupForInitialize();
                    }

                    // This polls every 5 ms with no timeout. It blocks until no firmware update is
                    // running and the update service has initialized.
                    while (SoftwareUpdateService.IsUpdatingFirmware || !SoftwareUpdateService.Initialized) {
                        Thread.Sleep(5);
                    }

                    // Each request batch is drained before the next step, so data such as
                    // FirmwareVersion is populated before PreInitialize and before the null check.
                    communicationService.GetDeviceInfoAndStatus();
                    deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    PreInitialize();
                    deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    // A device that never reported a firmware version is removed rather than kept
                    // half-initialized.
                    if (FirmwareVersion == null) {
                        ErrorInformer.AddErrorMessage($"{GetDeviceName()} firmware version was null - discarding");
                        DiscardDeviceInstance();
                        return;
                    }

                    LogInitializationStart();

                    // Only version-based firmware is checked. A date-based version keeps whatever
                    // UpdateState it was created with.
                    if (FirmwareVersion != null && FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion)) {
                        CheckFirmwareVersionState();
                    }

                    // Corrupt or outdated firmware still moves the device to the connected list,
                    // but with Initialized false and PostInitialize skipped.
                    if(FirmwareVersion?.UpdateState is UpdateState.Corrupt or UpdateState.OutDated) {
                        initializingCurrently = false;
                        Initialized           = false;
                        ErrorInformer.AddErrorMessage($"{GetDeviceName()} firmware is {FirmwareVersion.UpdateState} - stopping initialization");
                        try {
                            GlobalDeviceManager.MoveFromInitializingToConnected(this);
                        } catch (Exception e) {
                            ErrorInformer.AddException(e);
                            // If the move fails, the instance is discarded so it does not stay
                            // stuck in the initializing state.
                            DiscardDeviceInstance();
                        }

                        return;
                    }

                    PostInitialize();

                    initializingCurrently = false;
                    Initialized           = true;

                    ErrorInformer.AddMessage($"Done Initializing {GetDeviceName()}");

                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                } catch (Exception e) {
                    ErrorInformer.AddException(e);
                    DiscardDeviceInstance();
                }
            });
        }

        protected virtual void SetupForInitialize() { }
        protected virtual void PreInitialize() { }

        protected virtual void PostInitialize() { }

        public virtual void UpdateFirmware() {
            SoftwareUpdateService.UpdateRenroTorDeviceFirmware(this);
        }

        public virtual void EnterBootloaderMode() {
            communicationService.EnterBootloaderDirectly();
            // Entering the bootloader ends this session with the device, so the instance is
            // discarded right after the command.
            DiscardDeviceInstance();
        }

        /// <summary>
        /// Discards the device instance.
        /// </summary>
        public virtual bool DiscardDeviceInstance() {
            RenroTorDevice dummy;
            // Only a call that actually removes the device from the manager schedules Dispose.
            // Later calls return false and schedule nothing.
            if (GlobalDeviceManager.TryRemoveDevice(GetDeviceHashId(), out dummy)) {
                // Dispose runs on the thread pool, so it may still be running after this method
                // returns.
                Task.Run(Dispose);
                ErrorInformer.AddErrorMessage($"Discarded {GetDeviceName()}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Standard Dispose
        /// </summary>
        public void Dispose() {
            // This skips a second Dispose while Dispose(true) is in progress on another call.
            if (disposeRunning) {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual Dispose with boolean input.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    try {
                        disposeRunning = true;
                        connected = false;
                        // HiCan devices are registered on their host wheelbase, so they are
                        // removed from it before their communicator is disposed.
                        if (UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
                        {
                            ((RenroTorWheelbase)((DeviceUsbCommunicatorHiCan)deviceCommunicator).DeviceUsbCommunicatorCanHost.Device).RemoveCanDevice(this);
                        }
                        deviceCommunicator?.Dispose();
                        communicationService?.Dispose();
                        UsbDevice?.Dispose();
                        if (GamepadCollectionHandles != null) {
                            foreach (KeyValuePair<int, SafeFileHandle> keyValuePair in GamepadCollectionHandles) {
                                keyValuePair.Value.Close();
                                keyValuePair.Value.Dispose();
                            }
                        }

                        // Clearing the subscribers drops the references to handlers once the
                        // device is gone.
                        PropertyChangedEvent     = null;
                        UpdateStateChangedEvent  = null;

                        disposeRunning           = false;
                        disposed                 = true;
                    } catch (Exception e) {
                        ErrorInformer.AddErrorMessage($"Error during disposal of {GetDeviceName()}");
                        ErrorInformer.AddException(e);
                    }
                }
            }

            // This runs on both the dispose and finalizer paths, and even when already disposed,
            // so the WinUsb device list is updated on every call.
            if (UsbConnectionType == SimDeviceUsbConnectionType.WinUsb) {
                USBDeviceService.RemoveExistingWinUsbDevice(this);
            }
        }

        /// <summary>
        /// Prepares for a safe dispose.
        /// USED ONLY IF USB Disconnect WHILE INITIALIZING
        /// </summary>
        public virtual void PrepareForDispose() {
            // This only sets the flag; it releases nothing.
            ReadyToDispose = true;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RenroTorDevice() {
            // The finalizer passes false, so managed members are left alone and only the WinUsb
            // removal can run.
            Dispose(false);
        }

        /// <summary>
        /// Invoke PropertyChangedEvent event handler.
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnPropertyChangedEvent(DevicePropertyEventArgs e) {
            PropertyChangedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Invoke UpdateStateChangedEvent event handler.
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnFirmwareUpdateStateChanged(DeviceFirmwareUpdateStateChangedArgs e) {
            UpdateStateChangedEvent?.Invoke(this, e);
        }
    }
}
