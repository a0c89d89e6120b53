/*
 * Models a pedal device with three analog axes (throttle, brake, clutch), holding its latest input
 * values, calibration and ABS state and its mechanical layout, and raising property-changed events
 * as these change. A constructor picks a HID or CAN communicator. SetupForInitialize then builds
 * the general-functions, analog and LED services on it, and PostInitialize queues reads of the
 * device settings, waits for them, starts a gamepad reader thread in play mode and reconciles the
 * device with the default profile. Communication code pushes results back through the
 * SetAnalogInputs overloads, ParseGamepadData, ParseAbsData and the Set methods, which update
 * shared state such as latestInput, AbsValves and ActualMechLayout. Commands are queued on the
 * services, and WaitForQueueToEmptyAndTasksToFinish is the point where their effects are expected
 * to be in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Assets.Race_Hub_Scripts.Utils;
using DeepCopy;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.GeneralFunctions;
using Race_Hub_Scripts.Services.LED;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UtilsGeneric;
using Color = System.Drawing.Color;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    /// <summary>
    /// Subclasses supply the pedal identifier and may override SetSupportedFeatures, the LED strip
    /// lengths and GetUpgradeHardwareId; the rest of the device behaviour is shared here.
    /// </summary>
    public abstract class RenroTorPedal : RenroTorDevice
    {
        public const ushort DeadzoneMaxValue = 45;

        protected string firmwareString;

        public int NUMBER_OF_ANALOG_PINS => 3; //Throttle, brake, clutch

        public List<byte> flashContents;
        public AnalogSettings analogSettings;

        public PedalAnalogService analogService { get; private set; }
        public LEDService LedService { get; private set; }

        protected bool clutchConnected;

        /// <summary>
        /// Casts communicationService, which CreateCommunicationServices sets to a
        /// PedalGeneralFunctionsService or a subclass of it, so the cast holds once services are
        /// created.
        /// </summary>
        public PedalGeneralFunctionsService PedalGeneralFunctionsService => (PedalGeneralFunctionsService)communicationService;

        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;

        /// <summary>
        /// Only the first entry is used, both as the key into GamepadCollectionHandles and as the
        /// collection number for the reader thread and the read calls.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int> { 1 };
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

        public abstract RenroTorPedalIdentifier GetPedalIdentifier();

        public bool ClutchConnected
        {
            get => clutchConnected;
            set
            {
                if (clutchConnected == value) return;
                clutchConnected = value;
                // Index 2 in the event marks the clutch axis, matching the throttle, brake, clutch
                // order of the analog pins; other events here pass -1.
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ClutchConnection, 2, clutchConnected));
            }
        }

        public AnalogSettings AnalogSettings => analogSettings;

        public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);

        private PedalCalibrationModeType _calibrationMode;
        /// <summary>
        /// The setter is private, so the mode changes only through SetCalibrationType, which first
        /// checks that the mode is supported; the Mode event fires only on an actual change.
        /// </summary>
        public PedalCalibrationModeType CalibrationMode
        {
            get => _calibrationMode;
            private set
            {
                if (_calibrationMode == value) return;
                _calibrationMode = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.Mode, -1, _calibrationMode));
            }
        }

        /// <summary>
        /// The default strip lengths give 22 + 11 = 33 LEDs, created with ids 0 to 32 in
        /// CreateServicesAndInitMembers.
        /// </summary>
        public virtual int LedStripLenghtBase => 22;
        public virtual int LedStripLenghtClutch => 11;


        private bool absStateDesired;
        /// <summary>
        /// ParseAbsData sets this from a State reply; AbsState and AbsPumpRunning are not set
        /// anywhere in this class. Each of the three setters raises its event only when the value
        /// actually changes.
        /// </summary>
        public bool AbsStateDesired
        {
            get => absStateDesired;
            set
            {
                if (absStateDesired == value) return;
                absStateDesired = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AbsStateDesired, -1, absStateDesired));
            }
        }
        private bool absState;
        public bool AbsState
        {
            get => absState;
            set
            {
                if (absState == value) return;
                absState = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AbsState, -1, absState));
            }
        }
        private bool absPumpRunning;
        public bool AbsPumpRunning
        {
            get => absPumpRunning;
            set
            {
                if (absPumpRunning == value) return;
                absPumpRunning = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AbsPumpRunning, -1, absPumpRunning));
            }
        }

        /// <summary>
        /// A KalmanSettings reply in ParseAbsData is the only place in this class that sets these
        /// two, and it sets them together.
        /// </summary>
        public uint AbsKalmanMeasureError { get; private set; }
        public float AbsKalmanQ { get; private set; }


        /// <summary>
        /// It is set through SetCalibrationInProgress and, unlike CalibrationMode, raises no event.
        /// </summary>
        public bool CalibrationInProgress { get; private set; }

        /// <summary>
        /// This holds one holder per axis in throttle, brake, clutch order. GetPedalInputHolder
        /// indexes it by PedalPin, and the SetAnalogInputs overloads and ParseGamepadData write
        /// into it.
        /// </summary>
        protected PedalInputHolder[] latestInput = ArrayUtil.CreateArrayAndPopulateWithDefault<PedalInputHolder>(3);

        /// <summary>
        /// It starts empty. ValidateProfileAndApplyMismatchingData compares it with the default
        /// profile's GUID and with the production-tester GUID.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        /// <summary>
        /// Overrides and the base layout are kept apart. SetActualMechLayout merges them into
        /// ActualMechLayout, which HasLEDs, UsesBar, PostInitialize and ApplyProfile read.
        /// </summary>
        public PedalMechOverridesContainer MechOverridesContainer = new PedalMechOverridesContainer();
        public PedalMechLayoutContainer MechLayout = new PedalMechLayoutContainer();
        public PedalMechOverridesContainer ActualMechLayout { get; private set; } = new PedalMechOverridesContainer();

        /// <summary>
        /// ParseAbsData indexes these two valves by casting the PedalAbsValve value to int.
        /// </summary>
        public List<AbsValve> AbsValves { get; } = new List<AbsValve>
        {
            new AbsValve(),
            new AbsValve()
        };

        /// <summary>
        /// These are defaults. The constructors then call PopulateMissingEnumEntriesWithDefault for
        /// the unlisted enum values, so lookups such as CalibrationModes in PostInitialize read
        /// that default unless SetSupportedFeatures changes it.
        /// </summary>
        public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new Dictionary<PedalFeatureType, bool>
        {
            { PedalFeatureType.CalibrationModeManual, true },
            { PedalFeatureType.PedalMaps, true },
            { PedalFeatureType.Leds, true },
            { PedalFeatureType.AbsModule, true },
            { PedalFeatureType.ClutchRuntimeDetection, true },
        };

        /// <summary>
        /// On the HID path the communicator uses the given handles and buffer size. The gamepad
        /// handles go to the base class, where PostInitialize later looks up the gamepad collection
        /// handle.
        /// </summary>
        protected RenroTorPedal(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 1, gamepadSafeFileHandles)
        {
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize);
        }

        /// <summary>
        /// On the CAN path no gamepad handles are given, and PostInitialize skips the gamepad
        /// reader when the connection type is HiCan.
        /// </summary>
        protected RenroTorPedal(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
        {
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
            deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
        }

        protected virtual void SetSupportedFeatures()
        {
        }

        /// <summary>
        /// SetSupportedFeatures runs first, so the feature flags are settled before anything else
        /// is built. analogSettings must exist before CreateCommunicationServices, which hands it
        /// to the analog service.
        /// </summary>
        private void CreateServicesAndInitMembers()
        {
            //Set which features this pedal supports
            SetSupportedFeatures();
            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this); //All pedals have throttle, brake and clutch
            CreateCommunicationServices();
            flashContents = new List<byte>();

            int nLeds = LedStripLenghtBase + LedStripLenghtClutch;

            Leds = new List<SimDeviceLed>(nLeds);

            // A byte counter covers the default 33 LEDs, and each LED gets its loop index as its
            // id.
            for (byte i = 0; i < nLeds; i++)
            {
                Leds.Add(new SimDeviceLed(i));
            }
        }

        private void CreateCommunicationServices()
        {
            Type pedalType = GetType();
            // The specialized general-functions and analog services are chosen when the runtime
            // type is the pedal subclass tested here or derives from it; every other pedal gets
            // the base services, and the LED service is the same for all.
            bool isPedalH503 = typeof(RenroTorPedalH503).IsAssignableFrom(pedalType);
            communicationService = isPedalH503 ? new PedalGeneralFunctionsServiceH503(DeviceCommunicator, this) : new PedalGeneralFunctionsService(DeviceCommunicator, this);
            analogService = isPedalH503 ? new PedalAnalogServiceH503(DeviceCommunicator, AnalogSettings, this) : new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
            LedService = new LEDService(DeviceCommunicator, this);
        }

        public bool HasLEDs()
        {
            // This checks the merged mechanical layout for a full LED layout, unlike HasLeds,
            // which only counts entries in Leds.
            return ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutFull;
        }

        public bool UsesBar()
        {
            return ActualMechLayout.BrakeType == PedalBrakeType.BrakeTypeHydraulic;
        }

        protected override void SetupForInitialize()
        {
            CreateServicesAndInitMembers();
        }

        protected override void PostInitialize()
        {
            // These steps queue reads of the hardware id, mechanical overrides and layout, game
            // profile id, ABS settings and peripheral connection, then the calibration, deadzone
            // and response curve of each axis. Calibration-in-progress is cleared on the device
            // before the calibration mode is read.
            PedalGeneralFunctionsService.GetHardwareIdWithAction();
            PedalGeneralFunctionsService.GetMechOverridesWithAction(true);
            PedalGeneralFunctionsService.GetMechLayoutWithAction(true);
            PedalGeneralFunctionsService.GetGameProfileIDWithAction();
            PedalGeneralFunctionsService.GetAllAbsSettingsWithAction();
            analogService.GetPeripheralConnectionState();

            for (int i = 0; i < NUMBER_OF_ANALOG_PINS; i++)
            {
                analogService.GetCalibrationsAndDeadzonesWithAction(i);
                analogService.GetResponseCurveWithAction(i);
            }

            analogService.SetPedalCalibrationInProgressWithAction(false);
            analogService.GetPedalCalibrationModeWithAction();

            // The wait lets every queued request above finish before ActualMechLayout and
            // CalibrationMode are consulted below.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

            if (ActualMechLayout.LedLayout != PedalLedLayoutType.LedLayoutNone) LedService.GetRGB();

            // A pedal found in automatic calibration mode is switched to manual, but only when the
            // CalibrationModes feature flag is true.
            if (SupportedFeatures[PedalFeatureType.CalibrationModes] && CalibrationMode == PedalCalibrationModeType.Automatic)
                analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);



            analogService.GetPedalPositionsWithAction();
            // When the ABS module is supported, its settings are requested a second time, after
            // the position request.
            if (SupportedFeatures[PedalFeatureType.AbsModule]) PedalGeneralFunctionsService.GetAllAbsSettingsWithAction();

            // Only in play mode and not over HiCan, a thread loops until connected turns false,
            // reading one gamepad report per pass. While a firmware update runs, it sleeps in 5 ms
            // steps instead of reading.
            if (ServicesAndManagers.DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan) // Gamepad axis visualizer
            {
                ((DeviceUsbCommunicatorHidV2)deviceCommunicator).CreateGamepadCollectionThread(() =>
                {
                    while (connected)
                    {
                        // Stops reading data from the device while updating the firmware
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

            // The default colour is run through the LED colour mapping before it is compared with
            // RGB. If they differ, the unmapped DefaultSolidColor (255, 123, 0) is what goes to
            // SetRGB.
            Color rgbDefaultLedColor = ConverterUtil.ConvertUnityColorToSystemColor(ColorUnityColorToLEDConversionUtil.GetLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(DefaultSolidColor)));
            if (RGB != rgbDefaultLedColor) LedService.SetRGB(DefaultSolidColor);

            // This blocks the initializing thread, polling every 5 ms with no timeout, until the
            // profile manager reports auto-import complete, so the default-profile lookup below
            // runs after import.
            while (!PedalProfileManager.GetAutoImportComplete())
            {
                Thread.Sleep(5);
            }
            RenroTorPedalProfileXML profileXML = PedalProfileManager.GetDefaultProfileForPedal(this);
            // With no default profile, the settings read from the device are left as they are.
            if (profileXML != null)
            {
                ValidateProfileAndApplyMismatchingData(profileXML);
            }
            AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);
        }

        private void ValidateProfileAndApplyMismatchingData(RenroTorPedalProfileXML profileXML)
        {
            // Case outcomes: if the GUID and data match and the GUID is not the production
            // tester's, nothing is written. If only the GUID differs, the profile GUID is sent and
            // settings are saved. If the data differs, the profile is applied first. If the GUID
            // is the production tester's, the profile GUID is sent, the profile is not applied, UI
            // curves are reset and settings are saved.
            bool guidsMatches = currentProfileGuid == profileXML.guid;
            bool guidIsFromProductionTest = currentProfileGuid == PedalProfileManager.GuidProductionTester;
            if (!guidsMatches || guidIsFromProductionTest)
            {
                ErrorInformer.AddErrorMessage($"Pedal profile GUIDs didn't match | FW {currentProfileGuid} | Profile {profileXML.guid}");
                PedalGeneralFunctionsService.SetGameProfileIDWithAction(profileXML.guid);
            }

            // The list evaluates all three checks before All runs, so every check executes and
            // logs its own mismatch. The curve check also overwrites each axis's
            // responseCurveUiData with the profile's points.
            bool profileIsMatching = new List<bool>
            {
                ValidateResponseCurvesVersusProfile(profileXML),
                ValidateResponseCurveActiveStateVersusProfile(profileXML),
                ValidateDeadzoneDataVersusProfile(profileXML)
            }.All(val => val);
            if (!profileIsMatching && !guidIsFromProductionTest)
            {
                ErrorInformer.AddErrorMessage($"Pedal profile {profileXML.guid} didn't match pedal profile {currentProfileGuid} - Applying profile to pedals");
                // The wait makes the queued profile commands finish before the save below stores
                // the settings.
                ApplyProfile(profileXML);
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }

            if (guidIsFromProductionTest)
            {
                ErrorInformer.AddErrorMessage("Pedal profile is from production test - Overriding default profile with this");
                foreach (AnalogPin analogPin in AnalogSettings.AnalogPins)
                {
                    // Every axis gets AnalogPin.DefaultResponseCurveEntries as its UI curve data,
                    // replacing whatever the curve check just assigned.
                    analogPin.responseCurveUiData = AnalogPin.DefaultResponseCurveEntries;
                }
            }

            if ((!guidsMatches || !profileIsMatching) || guidIsFromProductionTest)
            {
                // Any mismatch or a production-test GUID stores the current settings under the
                // profile GUID and queues a device-side save of all settings, then waits for it.
                PedalProfileManager.SetSettingsToProfileAndSave(profileXML.guid, this);
                PedalGeneralFunctionsService.SaveAllSettingsWithAction();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }
        }

        // Getter methods + setter methods called from deviceCommunication..........................

        public void RunInitialize()
        {
            // An error message is logged before Initialize runs, so each call from here leaves a
            // trace.
            ErrorInformer.AddErrorMessage("Initialize called on " + GetDeviceName() + " from outside of constructor!");
            Initialize();
        }

        public void SetAnalogInputs(PedalInputHolder[] inputHolders)
        {
            // This replaces the array itself, so later field-by-field updates write into the
            // caller's array.
            latestInput = inputHolders;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        public void SetAnalogInputs(Byte[] returnedData)
        {
            for (int i = 0; i < analogSettings.AnalogPins.Length; i++)
            {
                // Each field is a block of three big-endian ushorts, one per axis: raw at bytes
                // 2-7, calibrated 8-13, deadzone 14-19, response curve 20-25 and linearized 26-31.
                // For the brake (i = 1), raw is bytes 4 and 5, so 0x12 and 0x34 give 0x1234 =
                // 4660.
                latestInput[i].raw = (ushort)(returnedData[2 + (i * 2)] << 8 | returnedData[3 + (i * 2)] & 0xff);
                latestInput[i].calibrated = (ushort)(returnedData[8 + (i * 2)] << 8 | returnedData[9 + (i * 2)] & 0xff);
                latestInput[i].deadzone = (ushort)(returnedData[14 + (i * 2)] << 8 | returnedData[15 + (i * 2)] & 0xff);
                latestInput[i].responseCurve = (ushort)(returnedData[20 + (i * 2)] << 8 | returnedData[21 + (i * 2)] & 0xff);
                latestInput[i].linearized = (ushort)(returnedData[26 + (i * 2)] << 8 | returnedData[27 + (i * 2)] & 0xff);
            }
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        public void SetAnalogInputs(PedalAnalogValues[] analogValuesArray)
        {
            for (int i = 0; i < analogSettings.AnalogPins.Length; i++)
            {
                // Unlike the byte overload, this one also fills filtered, sensorMax and sensorMin;
                // the gamepad value is left unchanged by both.
                latestInput[i].raw = analogValuesArray[i].raw;
                latestInput[i].linearized = analogValuesArray[i].linear;
                latestInput[i].filtered = analogValuesArray[i].filtered;
                latestInput[i].calibrated = analogValuesArray[i].calibrated;
                latestInput[i].deadzone = analogValuesArray[i].deadzone;
                latestInput[i].responseCurve = analogValuesArray[i].mapped;
                latestInput[i].sensorMax = analogValuesArray[i].sensorMax;
                latestInput[i].sensorMin = analogValuesArray[i].sensorMin;
            }
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        public void SetCalibrationType(PedalCalibrationModeType mode)
        {
            // The mode is mapped to its feature flag. An unsupported mode logs an error and leaves
            // CalibrationMode unchanged.
            PedalFeatureType correspondingFeatureType = EnumUtil.PedalCalibrationModeToPedalFeature(mode);
            if (!SupportedFeatures[correspondingFeatureType])
            {
                ErrorInformer.AddErrorMessage($"The selected calibration mode is not supported on this pedal \n{GetDeviceIdentifier()}.");
                return;
            }
            CalibrationMode = mode;
        }

        public void SetCalibrationInProgress(bool inProgress)
        {
            CalibrationInProgress = inProgress;
        }



        public PedalInputHolder GetPedalInputHolder(PedalPin pin)
        {
            // The PedalPin value is used directly as the array index, so it has to lie within 0 to
            // 2.
            return latestInput[(int)pin];
        }

        // Read-only getters and methods called from deviceCommunication...........................

        public override void CheckFirmwareVersionState()
        {
            UpdateState oldState = FirmwareVersion.UpdateState;
            // The version type is compared exactly with GetType, so a subclass of either version
            // type falls into neither branch.
            if (FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
                SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);

                // Only the version-based branch raises the update-state event, and only when the
                // state differs from the one recorded before the online checks.
                if (oldState != FirmwareVersion.UpdateState) OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
            else if (FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                DateBasedFirmwareVersion dateBasedFirmwareVersion = (DateBasedFirmwareVersion)FirmwareVersion;
                // Date-based firmware older than this fixed minimum is marked unsupported and
                // updateable. Newer dates leave the state untouched, and this branch raises no
                // event.
                DateTime minDateOfFirmware = new DateTime(2023, 6, 16);
                if (dateBasedFirmwareVersion.Date < minDateOfFirmware)
                {
                    FirmwareVersion.SetUpdateState(UpdateState.UnsupportedTooOld);
                    FirmwareVersion.Updateable = true;
                }
            }
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType.Pedal;
        }

        public override bool HasLeds()
        {
            // This is true whenever Leds has entries, which CreateServicesAndInitMembers gives it
            // from the strip lengths regardless of the mechanical layout.
            return Leds.Count > 0;
        }

        public virtual RenroTorPedalHardwareId GetUpgradeHardwareId()
        {
            // By default the upgrade target is the pedal's own hardware id.
            return GetPedalIdentifier().PedalHardwareId;
        }

        public void ApplyProfile(RenroTorPedalProfileXML profileXML)
        {
            bool pedalMapState = profileXML.pedalMapToggleState;
            // Every PedalPin gets the same response-curve active state, the profile's single
            // toggle.
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                analogService.SetResponseCurveActiveState(EnumUtil.EnumToInt(pin), pedalMapState);
            }

            // Apply axis
            ApplyProfileToAxis(profileXML.throttle, PedalPin.Throttle);
            ApplyProfileToAxis(profileXML.brake, PedalPin.Brake);
            ApplyProfileToAxis(profileXML.clutch, PedalPin.Clutch);

            // Apply response-curve
            ApplyResponseCurveFromProfileToAxis(profileXML.throttleMapData, PedalPin.Throttle);
            ApplyResponseCurveFromProfileToAxis(profileXML.brakeMapData, PedalPin.Brake);
            ApplyResponseCurveFromProfileToAxis(profileXML.clutchMapData, PedalPin.Clutch);

            // Apply additional calibration data (Type specific limitations)
            if (GetDeviceIdentifier().DeviceClass == profileXML.DeviceClass && profileXML.brakeVariant == ActualMechLayout.BrakeVariant)
            {
                // The brake calibration maximum is copied only when the profile's device class and
                // brake variant match this pedal; otherwise the brake keeps its device value.
                analogService.SetCalibrationMax(EnumUtil.EnumToInt(PedalPin.Brake), profileXML.brakeCalibrationMax);
            }

            // The dummy command sits behind all the commands queued above, so profileIsApplying is
            // cleared once they have been processed in queue order.
            analogService.AddDummyCommandToQueue(() => MediatorPedalsMaster.profileIsApplying = false);
        }

        private void ApplyProfileToAxis(PedalAxisXML axisXML, PedalPin pin)
        {
            int pinInt = EnumUtil.EnumToInt(pin);

            // The profile's deadzone values are cast to ushort before they are sent, maximum
            // first, then minimum.
            analogService.SetDeadzoneMax(pinInt, (ushort)axisXML.deadzoneMaximum);
            analogService.SetDeadzoneMin(pinInt, (ushort)axisXML.deadzoneMinimum);
        }

        private void ApplyResponseCurveFromProfileToAxis(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            ushort[] profileResponseCurveData = GetResponseCurveDataFromProfile(mapDataXML, pin);
            analogService.SetFullResponseCurveWithAction((int)pin, profileResponseCurveData);
        }

        private ushort[] GetResponseCurveDataFromProfile(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            // The profile's points are converted to as many curve points as the axis's current
            // ResponseCurve holds. Assigning the UI data is a side effect that every caller
            // triggers, including the validation path.
            AnalogPin analogPin = analogSettings.AnalogPins[(int)pin];
            List<AwesomeCharts.LineEntry> lineEntries = mapDataXML.GetLineEntries();
            analogPin.responseCurveUiData = lineEntries;
            int nCurvePoints = analogPin.ResponseCurve.Length;
            return MediatorPedalsMaster.GetPedalMapDataFromUiData(lineEntries, nCurvePoints);
        }

        private bool ValidateResponseCurvesVersusProfile(RenroTorPedalProfileXML profileXML)
        {
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                // Each pin's map data is taken from DictPedalMapData, so every PedalPin must have
                // an entry there.
                ushort[] responseCurveFromProfile = GetResponseCurveDataFromProfile(profileXML.DictPedalMapData[pin], pin);
                ushort[] deviceReceivedResponseCurve = analogSettings.AnalogPins[(int)pin].ResponseCurve;

                // The first differing length or value logs which pin and index failed and returns
                // false at once. For example, device 500 against profile 480 at index 3 of the
                // brake stops the check there.
                if (responseCurveFromProfile.Length != deviceReceivedResponseCurve.Length)
                {
                    ErrorInformer.AddErrorMessage($"Pedal response curve length for {pin} did not between profile and backend");
                    return false;
                }
                for (int i = 0; i < responseCurveFromProfile.Length; i++)
                {
                    ushort profileValue = responseCurveFromProfile[i];
                    ushort deviceValue = deviceReceivedResponseCurve[i];
                    if (deviceValue != profileValue)
                    {
                        ErrorInformer.AddErrorMessage($"Pedal response curves did not match for index {i} on {pin} | FW: {deviceValue} | Profile {profileValue}");
                        return false;
                    }
                }
            }
            return true;
        }

        private bool ValidateResponseCurveActiveStateVersusProfile(RenroTorPedalProfileXML profileXML)
        {
            List<bool> boolList = new List<bool>();
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                // Each axis must have its active flag equal to the profile's single toggle; one
                // differing axis makes the result false.
                boolList.Add(analogSettings.AnalogPins[(int)pin].ResponseCurveActive == profileXML.pedalMapToggleState);
            }
            return boolList.All(val => val);
        }

        private bool ValidateDeadzoneDataVersusProfile(RenroTorPedalProfileXML profileXML)
        {
            // Pins 0, 1 and 2 are taken as throttle, brake and clutch, and their deadzone
            // percentages must equal the profile values exactly.
            return new List<bool>
            {
                analogSettings.AnalogPins[0].DeadzoneMinPercent == profileXML.throttle.deadzoneMinimum,
                analogSettings.AnalogPins[0].DeadzoneMaxPercent == profileXML.throttle.deadzoneMaximum,
                analogSettings.AnalogPins[1].DeadzoneMinPercent == profileXML.brake.deadzoneMinimum,
                analogSettings.AnalogPins[1].DeadzoneMaxPercent == profileXML.brake.deadzoneMaximum,
                analogSettings.AnalogPins[2].DeadzoneMinPercent == profileXML.clutch.deadzoneMinimum,
                analogSettings.AnalogPins[2].DeadzoneMaxPercent == profileXML.clutch.deadzoneMaximum,
            }.All(val=> val);
        }

        private void ReadAndParseGamepadCollection()
        {
            // This reads one report from the gamepad collection, using the first configured
            // collection number.
            byte[] returnedData = DeviceCommunicator.ReadDataWithLoopAndRetries<DeviceCollection>(DeviceCollection.Gamepad, 0, _gamepadCollectionNumbers[0]);
            // A failed read or a report that is not an input report is skipped, and the reader
            // loop simply tries again.
            if (returnedData == null || returnedData[0] != (byte)ReportType.Input) return; //Errors reported to console in the functions above
            // Deserialization starts at offset 1, skipping the report id byte.
            PedalGamepadHid gamepadHid = StructUtil.Deserialize<PedalGamepadHid>(returnedData, 1); //First byte is report ID which we don't need
            ParseGamepadData(gamepadHid);
        }

        public void ParseGamepadData(PedalGamepadHid gamepadHid)
        {
            bool anyChanged = false;
            // Gamepad x, y and z map to throttle, brake and clutch. The AnalogInput event fires
            // only if at least one of them changed, which keeps the fast reader loop from flooding
            // listeners.
            if (latestInput[0].gamepad != gamepadHid.x)
            {
                latestInput[0].gamepad = gamepadHid.x;
                anyChanged = true;
            }
            if (latestInput[1].gamepad != gamepadHid.y)
            {
                latestInput[1].gamepad = gamepadHid.y;
                anyChanged = true;
            }
            if (latestInput[2].gamepad != gamepadHid.z)
            {
                latestInput[2].gamepad = gamepadHid.z;
                anyChanged = true;
            }
            if (!anyChanged) return;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }
        public void ParseAbsData(PedalAbsCommand command, byte value, PedalAbsValve valve, uint kalmanMeasureError = 0, float kalmanQ = float.MinValue)
        {
            switch (command)
            {
                case PedalAbsCommand.State:
                    // The device's nonzero or zero byte becomes the desired ABS state; only the
                    // Kalman case uses the two optional parameters.
                    AbsStateDesired = Convert.ToBoolean(value);
                    break;
                case PedalAbsCommand.Frequency:
                    // The valve enum is cast to an index into the two-entry AbsValves list.
                    AbsValves[(int)valve].Frequency = value;
                    break;
                case PedalAbsCommand.DutyCycle:
                    AbsValves[(int)valve].DutyCycle = value;
                    break;
                case PedalAbsCommand.Offset:
                    AbsValves[(int)valve].Offset = value;
                    break;
                case PedalAbsCommand.KalmanSettings:
                    AbsKalmanMeasureError = kalmanMeasureError;
                    AbsKalmanQ = kalmanQ;
                    break;
                default:
                    // An unknown command throws rather than being ignored.
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }
        }

        public void SetActualMechLayout()
        {
            // The overrides are deep-copied, so filling in the non-overridden values from
            // MechLayout changes only the copy and leaves MechOverridesContainer as it was.
            ActualMechLayout = DeepCopier.Copy(MechOverridesContainer);
            ActualMechLayout.SetNonOverriddenValues(MechLayout);
        }
    }
}
