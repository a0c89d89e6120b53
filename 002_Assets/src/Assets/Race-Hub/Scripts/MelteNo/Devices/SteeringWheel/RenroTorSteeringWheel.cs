/*
 * Models a steering wheel as an HIO device, keeping its inputs and LEDs in step with the hardware
 * and pushing profile settings to it. The constructors build the HIO model from the wheel's
 * hardware id and count its LEDs. They then create a communicator, over raw HID handles or a CAN
 * host, and a communication service chosen by concrete subtype. PostInitialize queries the
 * descriptor type and status, waits for profile auto-import, applies the default profile, then
 * starts the status thread and the gamepad reader threads. Every reader writes into one shared
 * gamepadHidSingle value and re-expands all of it into button, axis and hat lists for the HIO
 * device. Dispose clears connected so those loops end, then stops the status thread and drops
 * event subscribers.
 */
using Assets.Race_Hub_Scripts.Utils;
using DeepCopy;
using Humanizer;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Race_Hub_Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
    public abstract class RenroTorSteeringWheel : RenroTorDevice
    {
        /// <summary>
        /// Reader threads index this list 0 to 3. Index 0 (collection 1) serves the single-gamepad
        /// layout and report 1, and indexes 1 to 3 (collections 3, 4, 5) serve reports 2, 3 and 4.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int>() { 1, 3, 4, 5 };
        private LED_OVERALL_STATE_TYPE _ledOverallStateType = LED_OVERALL_STATE_TYPE.LED_NO_STATE;
        public byte GlobalLedTimerCount { get; set; } = 10;
        /// <summary>
        /// One slot per multi-gamepad report, slots 0 to 3 for reports 1 to 4. Each holds either
        /// bytes cut from the latest read buffer or the serialized struct a caller passed in.
        /// </summary>
        public byte[][] latestGamepadPackets = new byte[4][];
        /// <summary>
        /// Subclasses fill this in SetFirmwareBehaviorFlags, and missing enum members are then
        /// added as false. Readers index it directly, for example with ButtonCount128, and that
        /// padding keeps the lookup from throwing KeyNotFoundException.
        /// </summary>
        public Dictionary<SteeringWheelFirmwareBehaviorType, bool> FirmwareBehaviorFlags { get; set; } = new Dictionary<SteeringWheelFirmwareBehaviorType, bool>();
        protected string firmwareString;
        /// <summary>
        /// Overwritten with the profile's guid at the start of every ApplyProfile, before any
        /// setting is sent.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        public const int ClutchAnalogIndexLeft = 2;
        public const int ClutchAnalogIndexRight = 5;
        /// <summary>
        /// Period of GetStatusPeriodically, slept off in 100 ms steps so a disconnect ends the
        /// thread within about 100 ms; 1000 ms gives ten sleeps per status request.
        /// </summary>
        public const int PeriodicStatusUpdateSleepTimeMs = 1000;
        /// <summary>
        /// Created in CreateServicesAndInitMembers, started only at the end of PostInitialize, and
        /// joined or aborted in Dispose.
        /// </summary>
        protected Thread _periodicStatusUpdateThread;

        /// <summary>
        /// Called from the constructors before a subclass constructor body runs, so an override can
        /// only use state that exists at that point; its WheelHardwareId selects the HIO model
        /// layout.
        /// </summary>
        public abstract RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier(); 
        public override System.Drawing.Color DefaultSolidColor => System.Drawing.Color.FromArgb(255, 57, 0);

        public HIO_Device HIODevice;
        /// <summary>
        /// Shared accumulator for every reader path. Each report writes only its own fields, so the
        /// value holds the newest data of every report, and ParseHidDataToHIODevice always expands
        /// all of it.
        /// </summary>
        private SteeringWheelGamepadHidSingleV2 gamepadHidSingle;
        /// <summary>
        /// Created lazily in ParseHidDataToHIODevice with 128, 1 and 2 entries respectively, then
        /// reused on every parse.
        /// </summary>
        private List<bool> buttonBits;
        private List<int> hatValues;
        private List<int> axisValues;

        /// <summary>
        /// Holds the highest LED index in the HIO model, not the number of LED entries.
        /// </summary>
        public int LedCountPhysical { get; private set; }
        /// <summary>
        /// Counts only LEDs whose TransmitLed flag is set.
        /// </summary>
        public int LedCountUsed { get; private set; }

        /// <summary>
        /// Any value above zero makes HasShiftLightLeds true.
        /// </summary>
        public int LedCountUsedRev { get; private set; }

        /// <summary>
        /// Any value above zero makes HasFlagLightsLeds true.
        /// </summary>
        public int LedCountUsedFlag { get; private set; }

        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

        public LED_OVERALL_STATE_TYPE LedOverallState { get { return _ledOverallStateType; } set { _ledOverallStateType = value; } }

        public SteeringWheelDescriptorType HidDescriptorType { get; set; }

        /// <summary>
        /// The cast runs on every access and throws InvalidCastException if the inherited
        /// communicator is not of this type.
        /// </summary>
        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;

        protected SteeringWheelCommunicationService _communicationService => (SteeringWheelCommunicationService)communicationService;
        public SteeringWheelCommunicationService CommunicationService => _communicationService;

        public SteeringWheelLedDataHolder LedDataHolder { get; private set; }

        public event EventHandler<HIO_Device> HioDeviceInputChangedEvent;

        public event EventHandler<RenroTorSteeringWheelProfileXML> ProfileAppliedEvent;

        public event EventHandler<List<WheelErrorCodes>> ErrorCodesAddedEvent;

        /// <summary>
        /// Order matters here. HIODevice must exist before InitLedCount reads its LED lists, and
        /// the communicator must exist before CreateServicesAndInitMembers passes
        /// DeviceCommunicator to the new service.
        /// </summary>
        public RenroTorSteeringWheel(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) :
            base(USBPath, writeHandle, readHandle, 1, gamepadSafeFileHandles)
        {
            HIODevice = ServicesAndManagers.HIODeviceFactory.CreateHioDevice<RenroTorWheelHardwareId>(this.GetSteeringWheelIdentifier()
                .WheelHardwareId, this);
            InitLedCount();
            this.deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize, 0);
            CreateServicesAndInitMembers();
        }

        /// <summary>
        /// Follows the same order as the handle-based constructor, but routes the communicator
        /// through the given CAN host and reuses its buffer size.
        /// </summary>
        public RenroTorSteeringWheel(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
        {
            HIODevice = ServicesAndManagers.HIODeviceFactory.CreateHioDevice<RenroTorWheelHardwareId>(this.GetSteeringWheelIdentifier()
                .WheelHardwareId, this);
            InitLedCount();
            this.deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
            CreateServicesAndInitMembers();
        }

        /// <summary>
        /// Only the base is initialised here: HIODevice, the LED counts, the services and the
        /// status thread remain unset.
        /// </summary>
        public RenroTorSteeringWheel(MadWizard.WinUSBNet.USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        {

        }

        /// <summary>
        /// Runs before missing flags are defaulted to false, so any value an override sets here is
        /// kept.
        /// </summary>
        protected virtual void SetFirmwareBehaviorFlags()
        {
        }

        private void InitLedCount()
        {
            // Enumerable.Max throws InvalidOperationException if the HIO model has no LEDs.
            LedCountPhysical = HIODevice.LEDs.Max(x => x.Index);
            LedCountUsed = HIODevice.LEDs.Count(led => led.TransmitLed);
            LedCountUsedRev = HIODevice.LEDsRPM.Count;
            LedCountUsedFlag = HIODevice.LEDsFlag.Count;
        }

        private void CreateServicesAndInitMembers()
        {
            SetFirmwareBehaviorFlags();
            // Default all values to false incase they aren't set yet
            FirmwareBehaviorFlags.PopulateMissingEnumEntriesWithDefault();
            // The service must exist before LedDataHolder is built and before PostInitialize sends
            // its first requests.
            CreateCommunicationService();
            LedDataHolder = new SteeringWheelLedDataHolder(this);
            // The thread is only created here; PostInitialize starts it once the default profile
            // has been applied.
            _periodicStatusUpdateThread = new Thread(GetStatusPeriodically);
        }

        private void CreateCommunicationService()
        {
            // The checks run in order and IsAssignableFrom also matches subclasses, so a display
            // wheel gets the display service even if it also derives from the H503 or H523 type;
            // anything unmatched gets the plain service.
            Type type = this.GetType();
            if (typeof(RenroTorSteeringWheelWithDisplay).IsAssignableFrom(type))
            {
                communicationService = new SteeringWheelWithDisplayCommunicationService(this.DeviceCommunicator, (RenroTorSteeringWheelWithDisplay)this);
            }
            else if (typeof(RenroTorSteeringWheelH503).IsAssignableFrom(type))
            {
                communicationService = new SteeringWheelCommunicationServiceH503(this.DeviceCommunicator, this);
            }
            else if(typeof(RenroTorSteeringWheelH523).IsAssignableFrom(type))
            {
                communicationService = new SteeringWheelCommunicationServiceH523(this.DeviceCommunicator, this);
            }
            else
            {
                communicationService = new SteeringWheelCommunicationService(this.DeviceCommunicator, this);
            }
        }

        protected override void PostInitialize()
        {
            // sets the hid descriptor type variable
            if (GetDeviceIdentifier().DeviceClass == SimDeviceClass.Initium)
            {
                // Initium wheels are fixed to one gamepad collection without asking the device;
                // every other class requests the descriptor type, and
                // ParseHidDescriptorReturnPacket is what stores a valid answer.
                HidDescriptorType = SteeringWheelDescriptorType.OneGamepad;
            }
            else
            {
                CommunicationService.GetHidDescriptorTypeWithAction(3);
            }

            CommunicationService.GetStatusPacketWithAction();

            // Polls every 5 ms with no timeout until auto-import finishes, so the default-profile
            // lookup below sees the imported profiles.
            if (SteeringWheelProfileManager.GetAutoImport())
            {
                while (!SteeringWheelProfileManager.AutoImportComplete)
                {
                    Thread.Sleep(5);
                }
            }

            // Draining the queue lets the descriptor and status requests finish before the profile
            // is applied, and before the reader threads are chosen from HidDescriptorType.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            RenroTorSteeringWheelProfileXML defaultProfileForSteeringWheel =
                SteeringWheelProfileManager.GetDefaultProfileForSteeringWheel(this);

            if (defaultProfileForSteeringWheel != null)
            {
                // Passing false applies the profile synchronously, so it completes before the
                // status thread and the readers start.
                ApplyProfile(defaultProfileForSteeringWheel, false);
            }
            _periodicStatusUpdateThread.Start();
            AddGamepadReaderThreadsToDeviceCommunicator();
            AwaitingFirmwareDataAfterUpdate = ServicesAndManagers.SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);
        }

        /// <summary>
        /// Adds the pollers to the device communicator
        /// </summary>
        protected virtual void AddGamepadReaderThreadsToDeviceCommunicator()
        {
            // Reader threads are created only while DebugManager.IsPlaying and only for non-HiCan
            // connections; otherwise this method adds nothing.
            if (ServicesAndManagers.DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                // If the descriptor answer never arrived or was rejected, only an error is logged
                // and no reader thread starts.
                if (!Enum.IsDefined(typeof(SteeringWheelDescriptorType), HidDescriptorType))
                {
                    ErrorInformer.AddErrorMessage($"HidDescriptorType was not set to a valid value | value: {HidDescriptorType}");
                }
                else
                {
                    if (HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
                    {
                        // Each reader loop runs until connected is cleared, idling in 5 ms steps
                        // while a firmware update is running so its reads do not compete with the
                        // update.
                        DeviceCommunicator.CreateGamepadCollectionThread(() =>
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware)
                                {
                                    Thread.Sleep(5);
                                    continue;
                                }
                                ReadAndParseGamepadCollectionSingle();
                            }
                        }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
                    }
                    else
                    {
                        // Creates report 1
                        DeviceCommunicator.CreateGamepadCollectionThread(() =>
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware)
                                {
                                    Thread.Sleep(5);
                                    continue;
                                }
                                ReadAndParseGamepadCollection1();
                            }
                        }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
                        // Creates report 2
                        DeviceCommunicator.CreateGamepadCollectionThread(() =>
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware)
                                {
                                    Thread.Sleep(5);
                                    continue;
                                }
                                ReadAndParseGamepadCollection2();
                            }
                        }, GamepadCollectionHandles[_gamepadCollectionNumbers[1]], _gamepadCollectionNumbers[1]);
                        // Creates report 3
                        DeviceCommunicator.CreateGamepadCollectionThread(() =>
                        {
                            while (connected)
                            {
                                if (SoftwareUpdateService.IsUpdatingFirmware)
                                {
                                    Thread.Sleep(5);
                                    continue;
                                }
                                ReadAndParseGamepadCollection3();
                            }
                        }, GamepadCollectionHandles[_gamepadCollectionNumbers[2]], _gamepadCollectionNumbers[2]);
                        // Only the fourth report is optional. The first three index
                        // GamepadCollectionHandles directly and throw KeyNotFoundException if
                        // their collection handle is absent.
                        if (GamepadCollectionHandles.ContainsKey(5))
                        {
                            DeviceCommunicator.CreateGamepadCollectionThread(() =>
                            {
                                while (connected)
                                {
                                    if (SoftwareUpdateService.IsUpdatingFirmware)
                                    {
                                        Thread.Sleep(5);
                                        continue;
                                    }
                                    ReadAndParseGamepadCollection4();
                                }
                            }, GamepadCollectionHandles[_gamepadCollectionNumbers[3]], _gamepadCollectionNumbers[3]);
                        }
                    }
                }
            }
        }

        protected void GetStatusPeriodically()
        {
            // For Initium wheels the thread ends at once and no periodic status is requested.
            if (GetDeviceIdentifier().DeviceClass == SimDeviceClass.Initium)
            {
                return;
            }

            int sleepTimeMs = PeriodicStatusUpdateSleepTimeMs;
            // The loop also ends when play stops, and it does not restart by itself afterwards.
            while (connected && ServicesAndManagers.DebugManager.IsPlaying)
            {
                CommunicationService.GetStatusPacketWithAction();
                // Sleeps in 100 ms slices and checks connected before each one; with the 1000 ms
                // period that is ten slices per request.
                for (int i = 0; i < sleepTimeMs; i += 100)
                {
                    if (!connected) return;
                    Thread.Sleep(100);
                }
            }
        }

        public bool HasButtonLeds()
        {
            // Returns true for every wheel, whatever its LED counts.
            return true;
        }

        public bool HasShiftLightLeds()
        {
            return LedCountUsedRev > 0;
        }

        public bool HasFlagLightsLeds()
        {
            return LedCountUsedFlag > 0;
        }

        public virtual void SetAllLedsWithAction(bool useReplacementQueue = true)
        {
            CommunicationService.SetAllLedsWithAction(useReplacementQueue);
        }

        /// <summary>
        /// With useTask true the profile is applied on the thread pool and the call returns at
        /// once. The caller then learns of completion only through ProfileAppliedEvent.
        /// </summary>
        public void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML, bool useTask)
        {
            void applyProfile()
            {
                ApplyProfile(profileXML);
            }

            if (useTask)
            {
                Task.Run(applyProfile);
            }
            else
            {
                applyProfile();
            }
        }

        private void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML)
        {
            // Save profile guid
            currentProfileGuid = profileXML.guid;
            // Encoder modes are sent per index of the profile's rotaryModes. Encoder LED colours
            // come from the first entry of each per-encoder array, covering up to three encoders.
            if (HIODevice.AbsoluteEncoders.Count != 0)
            {
                try
                {
                    for (int i = 0; i < profileXML.rotaryModes.Length; i++)
                    {
                        CommunicationService.SetAbsoluteRotaryModeWithAction(i, profileXML.rotaryModes[i]);
                    }

                    LedDataHolder.SetAbsoluteEncoderLedsColor(0, profileXML.rotaryLeds0[0].activeColor);

                    if (HIODevice.AbsoluteEncoders.Count > 1)
                    {
                        LedDataHolder.SetAbsoluteEncoderLedsColor(1, profileXML.rotaryLeds1[0].activeColor);
                    }
                    if (HIODevice.AbsoluteEncoders.Count > 2)
                    {
                        LedDataHolder.SetAbsoluteEncoderLedsColor(2, profileXML.rotaryLeds2[0].activeColor);
                    }
                }
                catch (Exception e)
                {
                    // Any exception, for example a profile array shorter than expected, skips the
                    // remaining encoder settings; the rest of the profile still applies.
                    ErrorInformer.AddErrorMessage("absolute encoder index out of bounds: " + e);
                }
            }
            

            List<HIO_PaddleClutch> paddleClutches = HIODevice.Clutches;
            // Profile clutch values are copied into the model only when there are exactly two
            // clutches. The loop below sends the model's values for every clutch, so with other
            // counts the current model values are sent unchanged.
            if (paddleClutches.Count == 2)
            {
                paddleClutches[0].SetMode(profileXML.clutchModeLeft);
                paddleClutches[0].SetBitePointRaw(profileXML.clutchBitepointLeft);
                paddleClutches[1].SetMode(profileXML.clutchModeRight);
                paddleClutches[1].SetBitePointRaw(profileXML.clutchBitepointRight);
            }
            try
            {
                for (int i = 0; i < paddleClutches.Count; i++)
                {
                    HIO_PaddleClutch clutch = paddleClutches[i];
                    // The cast keeps only the low 8 bits of BitePointRaw, so a raw value of 300 is
                    // sent as 44.
                    CommunicationService.SetClutchSettingsWithAction(i, clutch.ConnectionState, clutch.Mode, (byte)clutch.BitePointRaw);
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("clutch paddle index out of bounds: " + e);
            }

            LedDataHolder.pitLimiterEnabled = profileXML.pitLimiterEnabled;
            LedDataHolder.ActiveOSPColor = profileXML.activeOSPColor;
            try
            {
                // Walks the model's RPM LEDs and reads rpmLeds at the same index. If the profile
                // is shorter, the exception is logged and the remaining LEDs keep their previous
                // settings.
                for (int i = 0; i < HIODevice.LEDsRPM.Count; i++)
                {
                    HIO_RPMLED hioRPMLED = HIODevice.LEDsRPM[i];
                    var rpmLedXmlData = profileXML.rpmLeds[i];
                    hioRPMLED.SetLimitActive(rpmLedXmlData.activeLimit);
                    hioRPMLED.SetLimitBlink(rpmLedXmlData.blinkLimit);
                    hioRPMLED.SetColorActive(rpmLedXmlData.activeColor.color);
                    hioRPMLED.SetColorBlink(rpmLedXmlData.blinkColor.color);
                    // Runs after the active and blink colours are set on the same LED.
                    hioRPMLED.SetPitLimiterColorsFromIndex();
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("rpm led index out of bounds: " + e);
            }
            LedDataHolder.ProfileOverridesSimControl = profileXML.rpmValuesAutoOverride;
            LedDataHolder.ShiftLightDropdownSetting = profileXML.shiftLightDropdownSetting;
            LedDataHolder.SetSmoothTransitionMode(profileXML.smoothTransitionMode);
            LedDataHolder.OSPAudioVolume = profileXML.ospAudioVolume;
            LedDataHolder.SetOSPMode(profileXML.OSPMode);
            // Called after every profile-derived LED setting above has been assigned.
            LedDataHolder.SetRpmControlModeBasedOnRunningSim();

            try
            {
                for (int i = 0; i < HIODevice.Buttons.Count; i++)
                {
                    // Stops at the shorter of the button list and the profile array, so buttons
                    // beyond the profile keep their colours.
                    if (i >= profileXML.pushButtonLeds.Length)
                    {
                        break;
                    }
                    HIO_Button button = HIODevice.Buttons[i];
                    PushButtonLedXML pushButtonLedXml = profileXML.pushButtonLeds[i];
                    button.SetColorDefault(pushButtonLedXml.inactiveColor.color);
                    button.SetColorPressed(pushButtonLedXml.activeColor.color);
                    
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("pushbutton led index out of bounds: " + e);
            }
            // LaPrima wheels skip push-button modes. For the rest, at most 12 buttons are sent,
            // also bounded by both list lengths.
            if (GetDeviceIdentifier().DeviceClass != SimDeviceClass.LaPrima)
            {
                try
                {
                    for (int i = 0; i < 12; i++)
                    {
                        if(i == HIODevice.Buttons.Count || i == profileXML.pushButtonInfos.Length)
                        {
                            break;
                        }
                        CommunicationService.SetPushButtonModeWithAction(
                            HIODevice.Buttons[i],
                            profileXML.pushButtonInfos[i].mode);
                    }
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage("pushbutton info index out of bounds: " + e);
                }
            }

            // Runs only with exactly two rocker switches and uses the first LED entry of each
            // side. This block is outside any try, so a short array propagates out of ApplyProfile
            // and the applied event is not raised.
            if (HIODevice.RockerSwitches.Count == 2)
            {
                HIODevice.RockerSwitches[0].SetDefaultAndPressedColors(profileXML.switchLedsLeft[0].inactiveColor.color, profileXML.switchLedsLeft[0].activeColor.color);
                HIODevice.RockerSwitches[1].SetDefaultAndPressedColors(profileXML.switchLedsRight[0].inactiveColor.color, profileXML.switchLedsRight[0].activeColor.color);
                CommunicationService.SetRockerSwitchModeWithAction(HIODevice.RockerSwitches[0], profileXML.rockerSwitchInfos[0].modeMinus);
                CommunicationService.SetRockerSwitchModeWithAction(HIODevice.RockerSwitches[1], profileXML.rockerSwitchInfos[1].modeMinus);
            }

            // Waits for every queued setting command. The dummy command then clears
            // profileIsApplying once the queue reaches it, while the event below is raised without
            // waiting for that.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            CommunicationService.AddDummyCommandToQueue(() =>
            {
                MediatorSteeringWheelMaster.profileIsApplying = false;
            });
            OnProfileAppliedEvent(profileXML);
        }

        protected void ReadAndParseGamepadCollectionSingle()
        {
            byte[] responseBuf = DeviceCommunicator.ReadDataWithLoopAndRetries(
                GamepadSingleValidationFunc,
                0,
                GamepadCollectionNumbers[0]);
            // Any first byte other than 2 drops this read silently, and the reader loop simply
            // calls again.
            if (responseBuf[0] != 2)
            {
                return;
            }
            // With ButtonCount128 the V2 layout replaces the whole accumulator. Otherwise the
            // older layout copies only its fields, leaving buttons5 at its previous value.
            if (FirmwareBehaviorFlags[SteeringWheelFirmwareBehaviorType.ButtonCount128])
            {
                SteeringWheelGamepadHidSingleV2 gamepadHidSingle = StructUtil
                    .Deserialize<SteeringWheelGamepadHidSingleV2>(responseBuf, 1);
                ParseGamepadCollectionSingleV2(gamepadHidSingle);
            }
            else
            {
                SteeringWheelGamepadHidSingle gamepadHidSingle = StructUtil
                    .Deserialize<SteeringWheelGamepadHidSingle>(responseBuf, 1);
                ParseGamepadCollectionSingle(gamepadHidSingle);
            }
        }

        /// <summary>
        /// Copies field by field, so buttons5 in the accumulator keeps whatever value it had
        /// before.
        /// </summary>
        public void ParseGamepadCollectionSingle(SteeringWheelGamepadHidSingle gamepadHid)
        {
            gamepadHidSingle.buttons = gamepadHid.buttons;
            gamepadHidSingle.buttons3 = gamepadHid.buttons3;
            gamepadHidSingle.buttons4 = gamepadHid.buttons4;
            gamepadHidSingle.analogX = gamepadHid.analogX;
            gamepadHidSingle.analogY = gamepadHid.analogY;
            gamepadHidSingle.hats = gamepadHid.hats;
            ParseHidDataToHIODevice();
        }

        public void ParseGamepadCollectionSingleV2(SteeringWheelGamepadHidSingleV2 gamepadHid)
        {
            // Replaces the whole accumulator, including buttons5.
            gamepadHidSingle = gamepadHid;
            ParseHidDataToHIODevice();
        }

        private bool GamepadSingleValidationFunc(CommunicationThread communicationThread)
        {
            byte[] advBuffer = communicationThread.Buffer;
            // Accepts a buffer only when its second byte is 1.
            return advBuffer[1] == 1;
        }

        unsafe protected void ReadAndParseGamepadCollection1(SteeringWheelGamepadHid1 hidData = default)
        {
            SteeringWheelGamepadHid1 gamepadHid1;
            // The default argument has id 0 and triggers a device read. A caller can pass a report
            // with a nonzero id to have it parsed and stored without reading.
            if (hidData.id == 0)
            {
                byte[] responseBuf = DeviceCommunicator.ReadDataWithLoopAndRetries<SteeringWheelReportId>(
                SteeringWheelReportId.GamepadCol1, 0, GamepadCollectionNumbers[0]);
                if (responseBuf[0] != 2)
                {
                    return;
                }
                gamepadHid1 = StructUtil.Deserialize<SteeringWheelGamepadHid1>(responseBuf, 1);
                latestGamepadPackets[0] = responseBuf.SubArray(2, sizeof(SteeringWheelGamepadHid1) + 1);
            }
            else
            {
                gamepadHid1 = hidData;
                latestGamepadPackets[0] = StructUtil.Serialize(hidData, 0);
            }
            // Report 1 supplies only the first button word and the two axes; the other fields keep
            // the values from earlier reports.
            gamepadHidSingle.buttons = gamepadHid1.buttons;
            gamepadHidSingle.analogX = gamepadHid1.analogX;
            gamepadHidSingle.analogY = gamepadHid1.analogY;
            ParseHidDataToHIODevice();
        }

        unsafe protected void ReadAndParseGamepadCollection2(SteeringWheelGamepadHid2 hidData = default)
        {
            SteeringWheelGamepadHid2 gamepadHid2;
            if (hidData.id == 0)
            {
                byte[] responseBuf = DeviceCommunicator.ReadDataWithLoopAndRetries<SteeringWheelReportId>(
                    SteeringWheelReportId.GamepadCol2, 0, GamepadCollectionNumbers[1]);
                if (responseBuf[0] != 2)
                {
                    return;
                }
                gamepadHid2 = StructUtil.Deserialize<SteeringWheelGamepadHid2>(responseBuf, 1);
                latestGamepadPackets[1] = responseBuf.SubArray(2, sizeof(SteeringWheelGamepadHid2) + 1);
            }
            else
            {
                gamepadHid2 = hidData;
                latestGamepadPackets[1] = StructUtil.Serialize(hidData, 0);
            }
            // Report 2's button word lands in buttons3, which becomes boolean entries 32 to 63.
            gamepadHidSingle.buttons3 = gamepadHid2.buttons;
            ParseHidDataToHIODevice();
        }

        unsafe protected void ReadAndParseGamepadCollection3(SteeringWheelGamepadHid3 hidData = default)
        {
            SteeringWheelGamepadHid3 gamepadHid3;
            if (hidData.id == 0)
            {
                byte[] responseBuf = DeviceCommunicator.ReadDataWithLoopAndRetries<SteeringWheelReportId>(
                    SteeringWheelReportId.GamepadCol3, 0, GamepadCollectionNumbers[2]);
                if (responseBuf[0] != 2)
                {
                    return;
                }

                gamepadHid3 = StructUtil.Deserialize<SteeringWheelGamepadHid3>(responseBuf, 1);
                latestGamepadPackets[2] = responseBuf.SubArray(2, sizeof(SteeringWheelGamepadHid3) + 1);
            }
            else
            {
                gamepadHid3 = hidData;
                latestGamepadPackets[2] = StructUtil.Serialize(hidData, 0);
            }

            // Report 3 fills buttons4, entries 64 to 95, along with the single hat value.
            gamepadHidSingle.buttons4 = gamepadHid3.buttons;
            gamepadHidSingle.hats = gamepadHid3.hats;
            ParseHidDataToHIODevice();
        }

        unsafe protected void ReadAndParseGamepadCollection4(SteeringWheelGamepadHid2 hidData = default)
        {
            SteeringWheelGamepadHid2 gamepadHid4;
            if (hidData.id == 0)
            {
                byte[] responseBuf = DeviceCommunicator.ReadDataWithLoopAndRetries<SteeringWheelReportId>(
                   SteeringWheelReportId.GamepadCol4, 0, GamepadCollectionNumbers[3]);
                if (responseBuf[0] != 2)
                {
                    return;
                }
                gamepadHid4 = StructUtil
                    .Deserialize<SteeringWheelGamepadHid2>(responseBuf, 1);
                latestGamepadPackets[3] = responseBuf.SubArray(2, sizeof(SteeringWheelGamepadHid2) + 1);
            }
            else
            {
                gamepadHid4 = hidData;
                latestGamepadPackets[3] = StructUtil.Serialize(hidData, 0);
            }
            // Report 4 fills buttons5, entries 96 to 127.
            gamepadHidSingle.buttons5 = gamepadHid4.buttons;
            ParseHidDataToHIODevice();
        }

        private void ParseHidDataToHIODevice()
        {
            // Without an HIO model nothing is parsed and no event is raised.
            if (HIODevice == null)
            {
                return;
            }

            if (buttonBits == null)
            {
                buttonBits = ListUtil.CreatePopulatedList<bool>(128);
            }
            if (hatValues == null)
            {
                hatValues = ListUtil.CreatePopulatedList<int>(1);
            }
            if (axisValues == null)
            {
                axisValues = ListUtil.CreatePopulatedList<int>(2);
            }

            // The four button words are expanded at offsets 0, 32, 64 and 96 into the 128
            // booleans; for example, bit 3 of buttons4 becomes entry 67.
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons, buttonBits, 0);
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons3, buttonBits, 32);
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons4, buttonBits, 64);
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons5, buttonBits, 96);

            axisValues[0] = gamepadHidSingle.analogX;
            axisValues[1] = gamepadHidSingle.analogY;
            hatValues[0] = gamepadHidSingle.hats;

            // The input-changed event fires only when SetHIDInputs reports that the HIO model
            // actually changed.
            if (HIODevice.SetHIDInputs(buttonBits, axisValues, hatValues))
            {
                OnHioDeviceInputChanged();
            }
        }

        public  bool ParseHidDescriptorReturnPacket(byte[] buffer)
        {
            // Byte 2 of the reply holds the descriptor type. Values outside the enum leave
            // HidDescriptorType untouched and return false.
            SteeringWheelDescriptorType hidDescriptorType = (SteeringWheelDescriptorType)buffer[2];
            if (Enum.IsDefined(typeof(SteeringWheelDescriptorType), hidDescriptorType))
            {
                HidDescriptorType = hidDescriptorType;
                ErrorInformer.AddMessage($"{GetDeviceName()} HID descriptor type: {hidDescriptorType.Humanize()} " +
                    $"| Legacy mode: {hidDescriptorType == SteeringWheelDescriptorType.ThreeGamepads}");
                return true;
            }
            return false;
        }

        public void SetLedStandaloneMode()
        {
            USB_SET_LED_RAINBOW_SETTINGS_TYPE config = new USB_SET_LED_RAINBOW_SETTINGS_TYPE()
            {
                UsbCollection = 2,
                UsbGroupCommand = (byte)'R',
                UsbLedCommand = 1,
                hsvValue = 64,
                HueStart = 0,
                HueStop = 10000,
                Speed = -50
            };
            // The 64-byte command is sent and its reply awaited before the overall LED state is
            // recorded as standalone.
            CommunicationService.SendUsbCommandWithReturn(StructUtil.Serialize(config, 64));
            CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposeRunning = true;
                    // Clearing connected first makes the reader loops and the status loop exit.
                    // The status thread then gets 500 ms to finish before it is aborted.
                    connected = false;
                    if (_periodicStatusUpdateThread != null
                        && _periodicStatusUpdateThread.IsAlive
                        && !_periodicStatusUpdateThread.Join(500))
                    {
                        try
                        {
                            _periodicStatusUpdateThread.Abort();
                        }
                        catch (Exception e)
                        {
                            ErrorInformer.AddException(e);
                        }
                    }

                    ProfileAppliedEvent = null;
                    ErrorCodesAddedEvent = null;
                    HioDeviceInputChangedEvent = null;
                    // Event subscribers are dropped before the LED holder is disposed, so no
                    // handler runs during teardown.
                    LedDataHolder.Dispose();
                }
            }
            // Called whether or not this instance was already disposed, which leaves repeat
            // handling to the base.
            base.Dispose(disposing);
        }

        public override void PrepareForDispose()
        {
            // Runs in the background and returns at once. ReadyToDispose becomes true only after
            // both queues are cleared and the communicator is idle.
            Task.Run(() =>
            {
                deviceCommunicator.ClearQueue();
                deviceCommunicator.ClearReplacementQueue();
                if (LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE)
                {
                    SettingsManager.GetBoolSetting(RaceHubSettingsBool.DeviceLedIdleMode);
                }
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
                ReadyToDispose = true;
            });
        }

        public override void CheckFirmwareVersionState()
        {
            // Only version-based firmware is compared against online versions; other firmware
            // types return without checking.
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                return;
            }
            UpdateState previousState = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
            SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);
            // Only a change in the firmware update state raises the event; the bootloader check
            // never triggers it on its own.
            if (previousState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override bool HasLeds()
        {
            return HIODevice.LEDs.Count > 0;
        }

        protected virtual void OnProfileAppliedEvent(RenroTorSteeringWheelProfileXML e)
        {
            ProfileAppliedEvent?.Invoke(this, e);
        }

        protected virtual void OnErrorCodesAddedEvent(List<WheelErrorCodes> errorCodes)
        {
            // Handlers receive a deep copy of the list and a null sender.
            ErrorCodesAddedEvent?.Invoke(null, DeepCopier.Copy(errorCodes));
        }

        public virtual void OnHioDeviceInputChanged()
        {
            HioDeviceInputChangedEvent?.Invoke(this, HIODevice);
        }
    }
}
