/*
 * Models a handbrake with one analog axis on top of RenroTorDevice, talking to it over HID or
 * through a CAN host communicator, chosen by the constructor. Setup runs in two stages:
 * SetupForInitialize builds the general-function, analog and LED services around one shared
 * communicator, and PostInitialize queues reads and writes, drains the queue, may start a gamepad
 * polling thread, and then reconciles the device with the default stored profile. Analog values
 * and gamepad reports both write into the shared latestInput array and raise an AnalogInput
 * property event. Public setters hold calibration mode, calibration progress and input mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Mediators.Handbrake;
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
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using AwesomeCharts;

namespace Race_Hub_Scripts.MelteNo.Devices.Handbrake
{
    public abstract class RenroTorHandbrake : RenroTorDevice
    {
        /// <summary>
        /// One analog axis sizes AnalogSettings, and latestInput is also created with one element;
        /// SetAnalogInputs indexes latestInput by the pin count, so the two sizes must stay equal.
        /// </summary>
        public int NUMBER_OF_ANALOG_PINS => 1;
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;
        /// <summary>
        /// The same collection number selects the report to read and the handle passed to the
        /// polling thread in PostInitialize.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int> { 1 };

        public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);
        public const ushort DeadzoneMaxValue = 45;
        public virtual int LedStripLenghtBase => 22;
        protected string firmwareString;
        public AnalogSettings analogSettings;
        public AnalogSettings AnalogSettings => analogSettings;
        
        public bool CalibrationInProgress { get; private set; } = false;
        public PedalCalibrationModeType CalibrationMode { get; private set; }

        public HandbrakeInputModes InputMode { get; private set; }

        public PedalAnalogService analogService { get; private set; }
        public LEDService LedService { get; private set; }

        public HandbrakeGeneralFunctions HandbrakeGeneralFunctions => (HandbrakeGeneralFunctions)communicationService;
        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;
        
        /// <summary>
        /// Holds the game profile GUID reported by the device and stays Guid.Empty until something
        /// assigns it; ValidateProfileAndApplyMismatchingData compares it with the default profile.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        /// <summary>
        /// One holder shared by analog and gamepad updates; the same array instance goes out with
        /// every AnalogInput event, so listeners that keep it see later writes.
        /// </summary>
        protected HandbrakeInputHolder[] latestInput = ArrayUtil.CreateArrayAndPopulateWithDefault<HandbrakeInputHolder>(1);
        
        /// <summary>
        /// Every feature starts enabled; SetSupportedFeatures runs before the services are built so
        /// a subclass can change entries, and SetCalibrationType and PostInitialize index this
        /// dictionary directly.
        /// </summary>
        public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new Dictionary<PedalFeatureType, bool>()
        {
            { PedalFeatureType.CalibrationInProgressState, true },
            { PedalFeatureType.CalibrationModeManual, true },
            { PedalFeatureType.PedalMaps, true },
            { PedalFeatureType.Leds, true },
            { PedalFeatureType.AnalogValuesExtended, true },
            { PedalFeatureType.CalibrationModeAutomatic, true },
            { PedalFeatureType.CalibrationModes, true },
        };

        /// <summary>
        /// HID path: report ID 1 and the given buffer size, which is 64 unless a caller passes
        /// another value.
        /// </summary>
        protected RenroTorHandbrake(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64u, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, hidReportId: 1u, gamepadCollectionHandles: gamepadCollectionHandles)
        {
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize);
        }

        /// <summary>
        /// CAN path: the communicator routes through the shared CAN host and takes that host's
        /// buffer size.
        /// </summary>
        protected RenroTorHandbrake(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
        {
            deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
        }

#region Base Overrides

        /// <summary>
        /// Feature overrides run first; each service is then built around the same communicator,
        /// and analogService needs the AnalogSettings instance created just before it.
        /// </summary>
        private void CreateServicesAndInitMembers()
        {
            SetSupportedFeatures();
            communicationService = new HandbrakeGeneralFunctions(DeviceCommunicator, this);
            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);
            analogService = new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
            LedService = new LEDService(DeviceCommunicator, this);

            // Nine LED entries, indexed 0 to 8.
            int numberOfLeds = 9;
            Leds = new List<SimDeviceLed>(numberOfLeds);
            for (int i = 0; i < numberOfLeds; i++)
            {
                Leds.Add(new SimDeviceLed(i));
            }
        }
        
        /// <summary>
        /// A null read, or a report whose first byte is not 2, is dropped; otherwise the struct is
        /// deserialized from byte 1 onward, past that leading byte.
        /// </summary>
        private void ReadAndParseGamepadCollection()
        {
            var gamepadCollection = DeviceCommunicator.ReadDataWithLoopAndRetries((DeviceCollection)1, 0, _gamepadCollectionNumbers[0], 100);
            
            if(gamepadCollection == null || gamepadCollection[0] != 2)
            {
                return;
            }

            HandbrakeGamepadHid handbrakeGamepadHid = StructUtil.Deserialize<HandbrakeGamepadHid>(gamepadCollection, startIndex: 1);

            ParseGamepadData(handbrakeGamepadHid);
        }

        /// <summary>
        /// Raises AnalogInput only when the axis value or the button mask changed; for example, a
        /// new button mask with the same axis raises one event, and an exact repeat of the last
        /// report raises none.
        /// </summary>
        public void ParseGamepadData(HandbrakeGamepadHid gamepadHid)
        {
            bool newInput = false;

            if(latestInput[0].gamepad != gamepadHid.x)
            {
                latestInput[0].gamepad = gamepadHid.x;
                newInput = true;
            }

            if(latestInput[0].button != gamepadHid.buttons)
            {
                latestInput[0].button = gamepadHid.buttons;
                newInput = true;
            }
            
            if(!newInput)
            {
                return;
            }

            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        /// <summary>
        /// Copies each stage, from raw through mapped output plus the sensor limits, into the
        /// holder for every pin, then always raises one AnalogInput event, even when nothing
        /// changed.
        /// </summary>
        public void SetAnalogInputs(PedalAnalogValues[] analogValuesArray)
        {
            for(int i = 0; i < analogSettings.AnalogPins.Length; i++)
            {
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

        protected override void SetupForInitialize()
        {
            CreateServicesAndInitMembers();
        }

        /// <summary>
        /// Reads are queued first, and calibration is forced off and set to manual; the queue wait
        /// lets those reads and writes finish before the mode is read back.
        /// </summary>
        protected override void PostInitialize()
        {
            HandbrakeGeneralFunctions.GetGameProfileIDWithAction();
            HandbrakeGeneralFunctions.GetHandbrakeInputModeWithAction();
            analogService.GetCalibrationsAndDeadzonesWithAction(0);
            analogService.GetResponseCurveWithAction(0);

            analogService.SetPedalCalibrationInProgressWithAction(false);
            analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

            analogService.GetPedalCalibrationModeWithAction();

            // When automatic calibration is supported but turned off in the feature settings, an
            // automatic mode on the device is switched back to manual.
            if (SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic])
            {
                if (!FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode))
                {
                    if (CalibrationMode == PedalCalibrationModeType.Automatic)
                    {
                        analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);
                    }
                }
            }

            // The polling thread starts only in play mode and only on non-CAN connections; it
            // loops while connected is true and idles in 5 ms steps while firmware is updating, so
            // no reads happen then.
            if (DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                ((DeviceUsbCommunicatorHidV2)deviceCommunicator).CreateGamepadCollectionThread(() =>
                {
                    while (connected)
                    {
                        if (SoftwareUpdateService.IsUpdatingFirmware)
                        {
                            Thread.Sleep(5);
                            continue;
                        }
                        
                        ReadAndParseGamepadCollection();
                    }
                }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
            }
            
            // The analog values are loaded and the queue drained, so device state is current
            // before the profile comparison.
            analogService.GetAnalogInputsWithAction();
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            
            // Polls every 5 ms, with no timeout, until the profile manager finishes its
            // auto-import, because the default profile is looked up next.
            while (!HandbrakeProfileManager.GetAutoImportComplete())
            {
                Thread.Sleep(5);
            }

            RenroTorHandbrakeProfileXML profileXML = HandbrakeProfileManager.GetDefaultProfileForHandbrake(this);

            // With no default profile, the device keeps its current settings.
            if (profileXML != null)
            {
                ValidateProfileAndApplyMismatchingData(profileXML);
            }

            //this is a bool that is set in the firmware update to make sure device doesnt get overridden by profile after upgrade
            AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this, true);
        }

        /// <summary>
        /// Cases: GUIDs equal and all checks pass, not tester, writes nothing. GUID differs but
        /// data matches: only the GUID is written, then settings are saved. Data differs and not
        /// tester: the whole profile is applied and then saved. Device holds the production-tester
        /// GUID: the profile GUID is written, the curve UI data is reset to defaults, no profile is
        /// applied, and settings are saved.
        /// </summary>
        private void ValidateProfileAndApplyMismatchingData(RenroTorHandbrakeProfileXML profileXML)
        {
            bool profileDoesntMatch = !currentProfileGuid.Equals(profileXML.guid);
            bool handbrakeProfileIsTester = currentProfileGuid.Equals(PedalProfileManager.GuidProductionTester);

            if (profileDoesntMatch || handbrakeProfileIsTester)
            {
                ErrorInformer.AddErrorMessage($"Handbrake profile GUIDs didn't match | FW {currentProfileGuid} | Profile {profileXML.guid}");
                HandbrakeGeneralFunctions.SetGameProfileIDWithAction(profileXML.guid);
            }

            // The list initializer runs all four checks before All is evaluated, so every mismatch
            // gets logged instead of stopping at the first.
            List<bool> pedalDataValid = new List<bool>()
            {
                ValidateResponseCurvesVersusProfile(profileXML),
                ValidateResponseCurveActiveStateVersusProfile(profileXML),
                ValidateDeadzoneDataVersusProfile(profileXML),
                ValidateInputModeVersusProfile(profileXML)
            };

            bool allPedalsValid = pedalDataValid.All(val => val);

            if(!allPedalsValid && !handbrakeProfileIsTester)
            {
                //Apply profile to handbrake
                ErrorInformer.AddErrorMessage($"Handbrake profile {profileXML.guid} didn't match handbrake profile {currentProfileGuid} - Applying profile to handbrake");
                ApplyProfile(profileXML);
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }

            if(handbrakeProfileIsTester)
            {
                ErrorInformer.AddErrorMessage("Handbrake profile is from production test - Overriding default profile with this");
                // Tester devices get the default curve points as UI data, replacing the line
                // entries stored during the curve check.
                AnalogSettings.AnalogPins[0].responseCurveUiData = AnalogPin.DefaultResponseCurveEntries;
            }

            // Any correction is copied into the stored profile and then committed on the device;
            // the wait lets those commands finish before PostInitialize moves on.
            if(profileDoesntMatch || !allPedalsValid || handbrakeProfileIsTester)
            {
                //If profile doesn't match game open and do regular teardown to save
                HandbrakeProfileManager.SetSettingsToProfileAndSave(profileXML.guid, this);
                HandbrakeGeneralFunctions.SaveAllSettingsWithAction();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }
        }

        /// <summary>
        /// Builds the expected curve from the profile's brake map entry, which also stores that
        /// entry's points as the pin's UI data. It then compares the curve with the device curve,
        /// returning false and logging on a length difference or at the first unequal index.
        /// </summary>
        private bool ValidateResponseCurvesVersusProfile(RenroTorHandbrakeProfileXML profileXML)
        {
            ushort[] brakeMap = GetResponseCurveDataFromProfile(profileXML.DictPedalMapData[PedalPin.Brake]);

            ushort[] brakeMapDevice = analogSettings.AnalogPins[0].ResponseCurve;

            if(brakeMap.Length != brakeMapDevice.Length)
            {
                ErrorInformer.AddErrorMessage("Handbrake response curve length for brake did not between profile and backend");
                return false;
            }

            for (int i = 0; i < brakeMap.Length; i++)
            {
                ushort profileVal = brakeMap[i];
                ushort deviceVal = brakeMapDevice[i];

                if(deviceVal != profileVal)
                {
                    ErrorInformer.AddErrorMessage($"Handbrake response curves did not match for index {i} on brake | FW: {deviceVal} | Profile {profileVal}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when the device's curve-enabled flag equals the profile's toggle state.
        /// </summary>
        private bool ValidateResponseCurveActiveStateVersusProfile(RenroTorHandbrakeProfileXML profileXML)
        {
            List<bool> responseCurveActiveStates = new List<bool>()
            {
                analogSettings.AnalogPins[0].ResponseCurveActive == profileXML.pedalMapToggleState
            };

            return responseCurveActiveStates.All(val => val);
        }

        /// <summary>
        /// Both deadzone percentages must equal the profile's minimum and maximum exactly.
        /// </summary>
        private bool ValidateDeadzoneDataVersusProfile(RenroTorHandbrakeProfileXML profileXML)
        {
            List<bool> deadzoneDataValues = new List<bool>()
            {
                analogSettings.AnalogPins[0].DeadzoneMinPercent == profileXML.brake.deadzoneMinimum,
                analogSettings.AnalogPins[0].DeadzoneMaxPercent == profileXML.brake.deadzoneMaximum,
            };

            return deadzoneDataValues.All(val => val);
        }

        private bool ValidateInputModeVersusProfile(RenroTorHandbrakeProfileXML profileXML)
        {
            return InputMode.Equals(profileXML.inputMode);
        }

        /// <summary>
        /// Queues writes for curve state, input mode, deadzones and curve. InputMode is assigned
        /// directly, so no Mode event is raised, unlike SetInputMode. Calibration max is written
        /// only when the profile's device class equals this device's class.
        /// </summary>
        public void ApplyProfile(RenroTorHandbrakeProfileXML profileXML)
        {
            bool responseCurvesActive = profileXML.pedalMapToggleState;
            analogService.SetResponseCurveActiveState(0, responseCurvesActive);
            InputMode = profileXML.inputMode;
            HandbrakeGeneralFunctions.SetHandbrakeInputModeWithAction(InputMode);

            ApplyProfileToAxis(profileXML.brake);
            ApplyResponseCurveFromProfileToAxis(profileXML.brakeMapData);

            var deviceFromProfile = profileXML.DeviceClass;
            var seltectedDevice = GetDeviceIdentifier().DeviceClass;

            if(seltectedDevice == deviceFromProfile)
            {
                //Apply brake max calibration value from profile when the correct handbrake device type is connected - based on profile device type
                analogService.SetCalibrationMax(0, profileXML.brakeCalibrationMax);
            }

            // Queued after all the writes, so profileIsApplying clears only when the queue reaches
            // this point.
            analogService.AddDummyCommandToQueue(() => 
            { 
                MediatorHandbrakeMaster.profileIsApplying = false; 
            });
        }

        /// <summary>
        /// The XML deadzone values are cast to ushort; the maximum is sent before the minimum.
        /// </summary>
        private void ApplyProfileToAxis(PedalAxisXML axisXML)
        {
            analogService.SetDeadzoneMax(0, (ushort)axisXML.deadzoneMaximum);
            analogService.SetDeadzoneMin(0, (ushort)axisXML.deadzoneMinimum);
        }

        private void ApplyResponseCurveFromProfileToAxis(PedalMapDataXML mapDataXML)
        {
            var outputValues = GetResponseCurveDataFromProfile(mapDataXML);
            analogService.SetFullResponseCurveWithAction(0, outputValues);
        }

        /// <summary>
        /// Stores the profile's line entries as the pin's UI data as a side effect, then asks the
        /// pedal mediator for a map with as many values as the device's current curve, so the
        /// result lines up with ResponseCurve.
        /// </summary>
        private ushort[] GetResponseCurveDataFromProfile(PedalMapDataXML mapDataXML)
        {
            AnalogPin analogPin = analogSettings.AnalogPins[0];
            List<LineEntry> lineEntries = mapDataXML.GetLineEntries();
            analogPin.responseCurveUiData = lineEntries;
            int expectedNumValuesInMap = analogPin.ResponseCurve.Length;

            return MediatorPedalsMaster.GetPedalMapDataFromUiData(lineEntries, expectedNumValuesInMap);
        }

        /// <summary>
        /// Records the main firmware state before the online checks, so the change event fires only
        /// when a check altered it; a bootloader state change alone raises no event.
        /// </summary>
        public override void CheckFirmwareVersionState()
        {
            UpdateState mainFwState = FirmwareVersion.UpdateState;
            
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
            SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);
            
            if(mainFwState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }

        public override string GetFirmwareString() => firmwareString;

        public override bool HasLeds()
        {
            return true;
        }
#endregion

        public bool UsesBar()
        {
            return false;
        }

        /// <summary>
        /// Maps the mode to its feature key; an unsupported mode is logged and CalibrationMode
        /// keeps its previous value.
        /// </summary>
        public void SetCalibrationType(PedalCalibrationModeType mode)
        {
            PedalFeatureType pedalFeature = EnumUtil.PedalCalibrationModeToPedalFeature(mode);
            bool deviceSupportsFeature = SupportedFeatures[pedalFeature];

            if(!deviceSupportsFeature)
            {
                ErrorInformer.AddErrorMessage("The selected calibration mode is not supported on this handbrake \n" + GetDeviceIdentifier() + ".");
                return;
            }

            CalibrationMode = mode;
        }

        public void SetCalibrationInProgress(bool inProgress)
        {
            this.CalibrationInProgress = inProgress;
        }

        /// <summary>
        /// Raises a Mode event only on a real change, so repeated reports of the same mode stay
        /// silent.
        /// </summary>
        public void SetInputMode(HandbrakeInputModes inputMode)
        {
            if(inputMode == this.InputMode)
            {
                return;
            }
            
            this.InputMode = inputMode;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.Mode, -1, InputMode));
        }

        /// <summary>
        /// The pin is cast to an index; with one holder only index 0 passes, and larger values log
        /// an error and return null.
        /// </summary>
        public HandbrakeInputHolder GetHandbrakeInputHolder(PedalPin pin)
        {
            if((int)pin >= latestInput.Length)
            {
                ErrorInformer.AddErrorMessage($"{GetDeviceName()} - Invalid pin {pin}");
                return null;
            }

            return latestInput[(int)pin];
        }

        /// <summary>
        /// Hook called first in CreateServicesAndInitMembers; the base leaves every feature
        /// enabled.
        /// </summary>
        protected virtual void SetSupportedFeatures()
        {

        }
    }
}
