/*
 * Holds the live state of a force-feedback wheelbase and turns user changes into queued device
 * commands. Status reply packets enter through ParseStatusReplyPacket, which refreshes the status
 * and fault dictionaries, logs changes against the previous packet, and raises profile,
 * torque-mode and CAN-change notifications. Setters for hardware options and bitfields rebuild the
 * packed registers in _hardwareSettingsDict, which the communication service also holds, and then
 * queue a full hardware-settings send. Profile edits and saves go through the same command queue,
 * and WheelbaseIsReady is recomputed whenever system status, saving or profile loading changes.
 * SupportedFeatures is assigned only in SetupForInitialize, which the base class runs before
 * PostInitialize.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Assets.Race_Hub_Scripts.Utils;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.Services.Wheelbase;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo
{
    public abstract partial class RenroTorWheelbase : RenroTorDevice
    {
        public const uint BufferSize = 61;
        public const ushort ActivateHighTorqueModeChallengeValue = 0x17B7;

        public const uint ReadOnlyProfilesCount = 2;
        public const uint MaxNumberOfProfiles = 100;
        public const uint XboxProfilesCount = 9;
        /// <summary>
        /// Profile slots run from 0 to MaxNumberOfProfiles - 1. The first two are read-only, and
        /// the reserved block starts at 100 - 9 = 91, so ProfileRename accepts only indexes 2
        /// through 90.
        /// </summary>
        public const uint XboxProfilesOffset = MaxNumberOfProfiles - XboxProfilesCount;

        /// <summary>
        /// Mask for the two low bits of the options register that hold the hands-off sensitivity,
        /// which gives the allowed range 0 to 3.
        /// </summary>
        private const int MASK_HANDS_OFF_SENSITIVITY = 3;

        /// <summary>
        /// Keyed by firmware profile index. SaveSettings walks it to send dirty custom profiles,
        /// and the profile setters look entries up in it.
        /// </summary>
        private Dictionary<int, WheelbaseProfile> profiles = new Dictionary<int, WheelbaseProfile>();
        private bool saveInProgress;
        private bool gettingAllProfiles;
        private int _handsOffDetectionLevel;
        private bool _torqueSaturationSoundEnabled;
        private bool _resonanceReductionEnabled;
        private bool _trackingCenterDampingPosition;
        /// <summary>
        /// Starts with two features enabled; the constructor adds the remaining enum entries and
        /// SetSupportedFeatures can adjust them before SupportedFeatures wraps this table.
        /// </summary>
        protected readonly Dictionary<WheelbaseFeatureType, bool> supportedFeatures = new Dictionary<WheelbaseFeatureType, bool>()
        {
            { WheelbaseFeatureType.HighTorqueMode, true },
            { WheelbaseFeatureType.iRacing360Hz, true }
        };
        /// <summary>
        /// Previous status packet and its receive time. ParseStatusReplyPacket and
        /// CheckAndLogStatusPacketErrors compare each new packet against it before replacing it,
        /// and SaveSettings reads its default profile count. Before the first packet every field is
        /// zero, so nonzero faults in the first packet are logged as new.
        /// </summary>
        public (WheelbaseStatusReplyPacket, DateTime) latestPacket;

        public (WheelbaseCalvelin_StatusReplyPacket, DateTime) latestCalvelinPacket;

        public WheelbaseProfileStoreHeader ProfileStoreHeader;
        public byte canDeviceChangeCountLastUsbCheck;

        /// <summary>
        /// One StatusHolderBool per enum value, created in the constructor so the indexers always
        /// find a key. The dictionaries are refilled from the matching packet bitfields on every
        /// status reply.
        /// </summary>
        public readonly ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool> statusBitsDict;
        public readonly ConcurrentDictionary<WheelbaseSimucubeStatusBits2, StatusHolderBool> statusBitsDict2;
        public readonly ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool> motorFaultBitsDict;
        public readonly ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool> SMPFaultsDict;
        /// <summary>
        /// Per-effect flags unpacked from the packet's in-use bitfields; the second dictionary
        /// tracks the effects in active use.
        /// </summary>
        public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInUseDict;
        public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInActiveUseDict;
        /// <summary>
        /// Raw hardware-setting registers keyed by address. The three bitfield registers are not
        /// set directly; they are rebuilt from the bit dictionaries below or from the option
        /// fields.
        /// </summary>
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        private readonly ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool>
            _hardwareSettingsBitsDict;

        private readonly ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool>
            _hardwareSettingsUIBitsDict;

        /// <summary>
        /// Unlike the other dictionaries, this one starts empty, so the int indexer throws
        /// KeyNotFoundException for any key that has not been added yet.
        /// </summary>
        public readonly ConcurrentDictionary<int, int> _smpResultsDict;

        private WheelbaseSystemStatus _systemStatus;

        public (WheelbaseHidButtonReport, DateTime) latestInputReport;
        public short InputActual;
        public ushort InputGamepad;
        public int CurrentTorque;

        /// <summary>
        /// Add and Remove take ConnectedCanDevicesLock; ConnectedCanDevices hands out a read-only
        /// view of this same list.
        /// </summary>
        private List<RenroTorDevice> _connectedCanDevices = new List<RenroTorDevice>();
        private readonly object ConnectedCanDevicesLock = new object();
        public readonly List<CanPidVidHolder> CanPidVidHolders = new List<CanPidVidHolder>();
        public readonly object CanPidVidHoldersLock = new object();

        public RenroTorBootloaderDevice ConnectedCanBootloaderDevice;

        /// <summary>
        /// Set in UTC by RemoveCanDevice on every accepted removal attempt, even when the device
        /// was not found in the list.
        /// </summary>
        public DateTime TimeLastCanDeviceRemoval { get; private set; } = DateTime.MinValue;

        public abstract int LedStripCount { get; }
        public abstract int LedStripLength { get; }
        public abstract ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; }

        public RenroTorWheelbase(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle,
            readHandle, (int)WheelbaseReportIDs.joystick, gamepadSafeFileHandles)
        {
            // Completes the feature table for enum values not listed in the initializer, so later
            // lookups by any feature key find an entry.
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault<WheelbaseFeatureType, bool>(supportedFeatures);
            // The HID communicator is built with the joystick report ID and the caller's buffer
            // size; CommunicationService and DeviceCommunicator both cast back to these concrete
            // types.
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle,
                (int)WheelbaseReportIDs.joystick, this, bufferSize);

            statusBitsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseSimucubeStatusBits, StatusHolderBool>,
                        WheelbaseSimucubeStatusBits, StatusHolderBool>();

            statusBitsDict2 =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseSimucubeStatusBits2, StatusHolderBool>,
                        WheelbaseSimucubeStatusBits2, StatusHolderBool>();

            motorFaultBitsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool>,
                        WheelbaseMotorFaultBits, StatusHolderBool>();

            SMPFaultsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool>,
                        WheelbaseSMPFaults, StatusHolderBool>();

            _hardwareSettingsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseHardwareSettings, uint>,
                        WheelbaseHardwareSettings, uint>();

            _hardwareSettingsBitsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool>,
                        WheelbaseHardwareSettingsBits, StatusHolderBool>();

            _hardwareSettingsUIBitsDict =
                DictionaryUtil
                    .PopulateNewWithDefault<
                        ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool>,
                        WheelbaseHardwareSettingsUIBits, StatusHolderBool>();

            _smpResultsDict = new ConcurrentDictionary<int, int>();

            ffbEffectsInUseDict = DictionaryUtil
                .PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>, FfbUsbEffect, bool>();
            ffbEffectsInActiveUseDict = DictionaryUtil
                .PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>, FfbUsbEffect, bool>();

            // The service receives the same _hardwareSettingsDict instance, so register values
            // written through the indexers are the ones it sends, without any copying.
            communicationService =
                new WheelbaseCommunicationService(DeviceCommunicator, this, _hardwareSettingsDict);

            // A placeholder report with a fixed X value, so latestInputReport holds a usable value
            // before the first real input report arrives.
            WheelbaseHidButtonReport latestInputReportPlaceholder = new WheelbaseHidButtonReport()
            {
                X = 32768
            };
            latestInputReport = new ValueTuple<WheelbaseHidButtonReport, DateTime>(latestInputReportPlaceholder,
                DateTime.Now);

            // LEDs are laid out strip by strip. For example, 2 strips of 10 give 20 entries, where
            // strip 1 LED 3 sits at list position 1 * 10 + 3 = 13.
            Leds = new List<SimDeviceLed>(LedStripCount * LedStripLength);
            for (int stripIndex = 0; stripIndex < LedStripCount; stripIndex++)
            {
                for (int ledIndex = 0; ledIndex < LedStripLength; ledIndex++)
                {
                    WheelbaseLed newLed = new WheelbaseLed(ledIndex, stripIndex, LedStripLength);
                    Leds.Add(newLed);
                }
            }
        }

        public abstract float GetTorqueConstant();
        public abstract uint GetBufferSize();
        public abstract bool IsUpgraded();
        public abstract WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false);

        public WheelbaseCommunicationService CommunicationService =>
            (WheelbaseCommunicationService)this.communicationService;

        public override System.Drawing.Color DefaultSolidColor => System.Drawing.Color.FromArgb(0xff, 0x7b, 0x00);

        /// <summary>
        /// Torque limits in newton-metres, with slew-rate bounds below in newton-metres per second;
        /// derived wheelbases override them.
        /// </summary>
        public virtual float MaxSafeTorqueNm => 8f;
        public virtual float MaxTorqueNm => 27f;
        public virtual float MinTorqueNm => 3f;

        protected virtual float MaxSlewRateNmS => 9500f;

        protected virtual float MinSlewRateNmS => 100f;

        public event EventHandler<int> ProfileChangedEvent;
        public event EventHandler<bool> HighTorqueModeChangedEvent;

        /// <summary>
        /// True from the moment SaveSettings queues its work until the save reply callback runs,
        /// which stops a second save from being stacked on the first.
        /// </summary>
        public bool SaveCommandInQueue { get; private set; }

        /// <summary>
        /// The setter acts only on an actual change, and every change recomputes WheelbaseIsReady.
        /// </summary>
        public bool SaveInProgress
        {
            get { return this.saveInProgress; }
            private set
            {
                if (this.saveInProgress == value)
                {
                    return;
                }

                this.saveInProgress = value;
                CheckWheelbaseIsReady();
            }
        }

        public bool GettingAllProfiles
        {
            get { return gettingAllProfiles; }
            set
            {
                if (this.gettingAllProfiles == value)
                {
                    return;
                }

                this.gettingAllProfiles = value;
                CheckWheelbaseIsReady();
            }
        }

        /// <summary>
        /// True only while the system status is operational, no save is being polled, and profiles
        /// are not being fetched.
        /// </summary>
        public bool WheelbaseIsReady { get; private set; }

        public int HandsOffDetectionLevel
        {
            get { return _handsOffDetectionLevel; }
            set
            {
                // Out-of-range values are logged and dropped without touching the stored level or
                // sending anything.
                if (value < 0 || value > MASK_HANDS_OFF_SENSITIVITY)
                {
                    ErrorInformer.AddMessageWithTrace(
                        "Incorrect value for hands off detection - must be between 0 - 3", Environment.StackTrace);
                    return;
                }

                // SendHardwareSettings repacks this level into the options register before the
                // send.
                _handsOffDetectionLevel = value;
                SendHardwareSettings();
            }
        }

        public bool TorqueSaturationSoundEnabled
        {
            get { return _torqueSaturationSoundEnabled; }
            // The setters of these boolean options have no equality check, so each assignment
            // queues a full hardware-settings send even when the value is unchanged.
            set
            {
                _torqueSaturationSoundEnabled = value;
                SendHardwareSettings();
            }
        }

        public bool ResonanceReductionEnabled
        {
            get { return _resonanceReductionEnabled; }
            set
            {
                _resonanceReductionEnabled = value;
                SendHardwareSettings();
            }
        }

        public bool TrackingCenterDampingPosition
        {
            get { return _trackingCenterDampingPosition; }
            set
            {
                _trackingCenterDampingPosition = value;
                SendHardwareSettings();
            }
        }

        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)this.deviceCommunicator;

        public WheelbaseLedSettings LedSetting { get; private set; }

        /// <summary>
        /// The read-only indexers look up the pre-populated dictionaries, so any enum value
        /// resolves to its current StatusHolderBool.
        /// </summary>
        public StatusHolderBool this[WheelbaseSimucubeStatusBits setting] =>
            this.statusBitsDict[setting];

        public StatusHolderBool this[WheelbaseSimucubeStatusBits2 setting] =>
            this.statusBitsDict2[setting];

        public StatusHolderBool this[WheelbaseMotorFaultBits setting] =>
            this.motorFaultBitsDict[setting];

        public StatusHolderBool this[WheelbaseSMPFaults setting] =>
            this.SMPFaultsDict[setting];

        public int this[int setting] =>
            this._smpResultsDict[setting];

        public uint MotorFaultLocationID { get; private set; }

        public uint this[WheelbaseHardwareSettings setting]
        {
            get => this._hardwareSettingsDict[setting];
            set
            {
                // These three registers are bitfields. They are rebuilt from the bit dictionaries
                // or the option fields, so a direct write would be overwritten and is rejected
                // instead.
                switch (setting)
                {
                    case WheelbaseHardwareSettings.addr_simucube_options:
                    case WheelbaseHardwareSettings.addr_reserved_ui_bits:
                    case WheelbaseHardwareSettings.addr_various_settings_bits_1:
                        ErrorInformer.AddMessageWithTrace(
                            "The given hardware setting is a bitfield, and must be set via it's own method",
                            Environment.StackTrace);
                        return;
                }

                this._hardwareSettingsDict[setting] = value;
                SendHardwareSettings();
            }
        }

        public StatusHolderBool this[WheelbaseHardwareSettingsBits setting]
        {
            get => this._hardwareSettingsBitsDict[setting];
            set
            {
                // The holder is replaced first, then the whole register is repacked from every
                // holder in the dictionary, so one bit change rewrites the full value before the
                // send.
                this._hardwareSettingsBitsDict[setting] = value;
                this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1] =
                    DictionaryUtil.ConvertStatusHolderDictToBitfield<WheelbaseHardwareSettingsBits>(
                        this._hardwareSettingsBitsDict);

                SendHardwareSettings();
            }
        }

        public StatusHolderBool this[WheelbaseHardwareSettingsUIBits setting]
        {
            get => this._hardwareSettingsUIBitsDict[setting];
            set
            {
                // Works like the indexer above, but for the UI bit register.
                this._hardwareSettingsUIBitsDict[setting] = value;

                this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits] =
                    DictionaryUtil.ConvertStatusHolderDictToBitfield<WheelbaseHardwareSettingsUIBits>(
                        this._hardwareSettingsUIBitsDict);

                SendHardwareSettings();
            }
        }

        public int CurrentProfile { get; private set; }
        public bool HighTorqueModeOn { get; private set; }

        /// <summary>
        /// Exposes the live dictionary itself, so callers see changes made by this class and by the
        /// communication service.
        /// </summary>
        public Dictionary<int, WheelbaseProfile> Profiles => this.profiles;

        /// <summary>
        /// Copied from every status packet, with no change event.
        /// </summary>
        public ushort DefaultProfileIndex { get; private set; }

        public WheelbaseSystemStatus SystemStatus
        {
            get { return this._systemStatus; }
            private set
            {
                if (this._systemStatus == value)
                {
                    return;
                }

                this._systemStatus = value;
                CheckWheelbaseIsReady();
            }
        }

        /// <summary>
        /// A read-only wrapper over the live list, so its contents can change while a caller holds
        /// it.
        /// </summary>
        public ReadOnlyCollection<RenroTorDevice> ConnectedCanDevices => this._connectedCanDevices.AsReadOnly();

        public ReadOnlyDictionary<WheelbaseFeatureType, bool> SupportedFeatures { get; private set; }

        protected override void SetupForInitialize()
        {
            // Feature flags must be final before SupportedFeatures wraps the table, since
            // PostInitialize, the CAN methods and ParseStatusReplyPacket read through the wrapper.
            this.SetSupportedFeatures();

            this.SupportedFeatures =
                new ReadOnlyDictionary<WheelbaseFeatureType, bool>(supportedFeatures);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Threshold for the periodic warning. With a 100 ms poll, the first warning is logged
            // once more than 2 whole seconds have passed, which is at 3 s, and the threshold then
            // moves to 4.
            int lastPeriodMarked = 2;

            if (SystemStatus != WheelbaseSystemStatus.operational)
            {
                ErrorInformer.AddMessage(
                    string.Format("{0} status is {1} - waiting for operational status", GetDeviceName(),
                        SystemStatus));
            }

            // The loop waits indefinitely for operational status, and leaves early only on
            // disconnect or disposal, since Dispose clears connected and sets disposeRunning.
            while (connected && !disposed && !disposeRunning)
            {
                // SystemStatus has a private setter that only ParseStatusReplyPacket calls, so the
                // check below sees a change only once this reply has been parsed.
                this.CommunicationService.RequestStatusUpdateSynchronously(timeout: 100);

                if (this.SystemStatus == WheelbaseSystemStatus.operational)
                {
                    break;
                }

                Thread.Sleep(100);

                if (stopwatch.Elapsed.Seconds > lastPeriodMarked)
                {
                    ErrorInformer.AddErrorMessage(
                        String.Format("Wheelbase not operational after {0} seconds - SetupForInitialize",
                            lastPeriodMarked));
                    lastPeriodMarked += 2;
                }
            }

            stopwatch.Stop();
        }

        protected override void PostInitialize()
        {
            if (this.HasLEDs())
            {
                CommunicationService.GetAllLedsWithAction();
            }

            // The device is told to switch only when its reported 360 Hz status bit differs from
            // the stored app setting, so a matching state queues nothing.
            if (this.supportedFeatures[WheelbaseFeatureType.iRacing360Hz])
            {
                var isHz360 = SettingsManager.GetBoolSetting(RaceHubSettingsBool.iRacing360Hz);
                if (this.statusBitsDict2[WheelbaseSimucubeStatusBits2.COMPATIBLE_360].Status != isHz360)
                {
                    this.CommunicationService.Set360HzStateWithAction(isHz360);
                }
            }

            // Lets the LED and 360 Hz commands finish before the firmware-update check, so that
            // check sees the refreshed device state.
            this.deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

            this.AwaitingFirmwareDataAfterUpdate =
                ServicesAndManagers.SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this, true);

            if (this.SupportedFeatures[WheelbaseFeatureType.CANSupport])
            {
                USBDeviceService.AddCanCapableWheelbase(this);
            }

            if (this.IsUpgraded())
            {
                ErrorInformer.AddMessage(GetDeviceName() + " is upgraded");
            }
        }

        public void SaveSettings(bool ignoreUnsavedSettingsFlag = false)
        {
            // Returns without work when the device reports no unsaved settings, unless the caller
            // forces a save.
            if (!this[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status && !ignoreUnsavedSettingsFlag)
            {
                return;
            }

            // Only one save may be pending at a time; this flag is cleared in the save reply
            // callback and in PrepareForDispose.
            if (this.SaveCommandInQueue)
            {
                return;
            }

            this.SaveCommandInQueue = true;

            //Save Profiles
            foreach (KeyValuePair<int, WheelbaseProfile> profile in this.profiles)
            {
                WheelbaseProfile profileValue = profile.Value;

                //There should only ever be dirty flags for custom profiles
                if (profileValue.ProfileIndexFw < latestPacket.Item1.defaultProfilesCount)
                {
                    continue;
                }

                // Only profiles that were edited or that received a new GUID are sent.
                if (!profileValue.Dirty && !profileValue.hasNewGuid)
                {
                    continue;
                }

                // The flags are cleared before queuing the send, so a later save skips this
                // profile unless it is edited again.
                profileValue.Dirty = false;

                profileValue.hasNewGuid = false;

                // The false argument is passed through to SendProfileWithAction on this path only;
                // the profile setters below use its default.
                CommunicationService.SendProfileWithAction(profileValue.ProfileIndexFw, false);
            }

            // The settings save is queued after all profile sends, so it persists the profiles
            // just sent.
            CommunicationService.RequestSettingsSaveWithAction((success) =>
            {
                this.SaveCommandInQueue = false;
                if (success)
                {
                    //Wait for save to finish
                    if (!this[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
                    {
                        return;
                    }

                    // Marks the save as ongoing and makes the communicator keep requesting status.
                    // ParseStatusReplyPacket ends both once the unsaved bit clears.
                    this.SaveInProgress = true;
                    this.deviceCommunicator.SetExecuteSpecifiedAction(this.SendStatusRequestWhileSaving);
                }
            });
        }

        private void CheckWheelbaseIsReady()
        {
            this.WheelbaseIsReady = this.SystemStatus == WheelbaseSystemStatus.operational && !this.SaveInProgress &&
                                    !this.GettingAllProfiles;
        }

        private void SendStatusRequestWhileSaving()
        {
            // Used as the communicator's specified action while a save runs, with a 2000 ms
            // timeout per status request.
            this.CommunicationService.RequestStatusUpdateSynchronously(0, 2000);
        }

        public void ResetSettings()
        {
            // Reload, status request and the dummy command run in queue order, so the callback
            // fires only after the device has reloaded and reported its status.
            this.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.reload_from_flash);
            this.CommunicationService.RequestStatusUpdateWithAction(timeout: 100);
            this.CommunicationService.AddDummyCommandToQueue(() =>
            {
                OnPropertyChangedEvent(
                    new DevicePropertyEventArgs(DevicePropertyEventType.FlashReload, -1, null));
                // Re-runs initialization with false so the in-memory state matches the reloaded
                // flash.
                this.Initialize(false);
            });
        }

        public void SetLedSetting(WheelbaseLedSettings setting, bool noDeviceUpdate = false)
        {
            // Returns early on an unchanged setting, so repeated calls queue nothing.
            if (setting == this.LedSetting)
            {
                return;
            }

            this.LedSetting = setting;

            if (!noDeviceUpdate)
            {
                // The current RGB colour is resent through the service; noDeviceUpdate skips this
                // and only records the setting.
                CommunicationService.SetLedColorWithAction(ConverterUtil.ConvertSystemColorToUnityColor(this.RGB), true);
            }
        }

        public bool SetProfileSetting(int profileIndex, WheelbaseProfileSettings setting, int value)
        {
            // The profile setters return false, or simply return, for an unknown index without
            // sending anything. Otherwise the change is applied locally and then the whole profile
            // is queued for sending.
            if (!Profiles.TryGetValue(profileIndex, out WheelbaseProfile profile))
            {
                return false;
            }

            profile.SetSetting(setting, value);
            CommunicationService.SendProfileWithAction(profileIndex);
            return true;
        }

        public bool SetProfileSimpleState(int profileIndex, bool state)
        {
            if (!Profiles.TryGetValue(profileIndex, out WheelbaseProfile profile))
            {
                return false;
            }

            profile.IsSimple = state;
            CommunicationService.SendProfileWithAction(profileIndex);
            return true;
        }

        public void SetProfileSimpleUISetting(int profileIndex, WheelbaseProfile.SimpleUISetting settingToChange,
            int value)
        {
            if (!Profiles.TryGetValue(profileIndex, out WheelbaseProfile profile))
            {
                return;
            }

            profile.SetSimpleUISetting(settingToChange, value);
            CommunicationService.SendProfileWithAction(profileIndex);
        }

        public int GetProfileSetting(int profileIndex, WheelbaseProfileSettings setting)
        {
            if (!Profiles.TryGetValue(profileIndex, out WheelbaseProfile profile))
            {
                ErrorInformer.AddErrorMessage(String.Format("Wheelbase profile {0} doesn't exist when attempting to fetch ", profileIndex) +
                                              "setting. This is obviously not allowed");
                // Int32.MinValue is the sentinel for a missing profile, and the error is logged as
                // well.
                return Int32.MinValue;
            }

            return profile.Settings[setting];
        }

        private void PrepareSimucubeOptions()
        {
            // The register is rebuilt from zero, so bits other than the level and the three flags
            // come out cleared. For example, level 2 with only torque saturation on gives 2 plus
            // the torque-saturation flag bit.
            uint newSimuOptions = 0;
            newSimuOptions |= (ushort)(this.HandsOffDetectionLevel & MASK_HANDS_OFF_SENSITIVITY);

            newSimuOptions = ConverterUtil.SetBitInFieldFromEnum<WheelbaseSimucubeOptionFlags>(
                this._torqueSaturationSoundEnabled, WheelbaseSimucubeOptionFlags.torqueSaturationFlag,
                newSimuOptions);

            newSimuOptions = ConverterUtil.SetBitInFieldFromEnum<WheelbaseSimucubeOptionFlags>(
                this._resonanceReductionEnabled, WheelbaseSimucubeOptionFlags.resonanceReductionFlag, newSimuOptions);

            newSimuOptions = ConverterUtil.SetBitInFieldFromEnum<WheelbaseSimucubeOptionFlags>(
                this._trackingCenterDampingPosition, WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition,
                newSimuOptions);

            this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options] = newSimuOptions;
        }

        /// <summary>
        /// Hook for derived wheelbases to change entries in supportedFeatures before
        /// SetupForInitialize freezes the view.
        /// </summary>
        protected virtual void SetSupportedFeatures()
        {
        }

        public virtual float GetSlewRateMax()
        {
            return MaxSlewRateNmS;
        }

        public virtual float GetSlewRateMin()
        {
            return MinSlewRateNmS;
        }

        /// <summary>
        /// Counts strips; HasLeds below counts the created LED objects instead.
        /// </summary>
        public bool HasLEDs()
        {
            return LedStripCount > 0;
        }

        private void SendHardwareSettings()
        {
            // Repacking first means the options register sent always matches the four backing
            // fields.
            PrepareSimucubeOptions();
            this.CommunicationService.SendAllHardwareSettingsWithAction();
        }

        public void ProfileRename(int profileIndexFw, string name)
        {
            // Read-only slots 0 and 1 and the reserved block from 91 upward are left unrenamed,
            // without any error.
            if (profileIndexFw < ReadOnlyProfilesCount || profileIndexFw >= XboxProfilesOffset)
            {
                return;
            }

            this.Profiles[profileIndexFw].Name = name;
            CommunicationService.SendProfileWithAction(profileIndexFw);
        }

        /// <summary>
        /// Order matters: errors are logged while SystemStatus, MotorFaultLocationID and
        /// latestPacket still hold the previous values, and latestPacket is replaced last.
        /// </summary>
        public void ParseStatusReplyPacket((WheelbaseStatusReplyPacket, DateTime) packetAndTime)
        {
            WheelbaseStatusReplyPacket packet = packetAndTime.Item1;

            //Parse Bitfields
            DictionaryUtil.SetStatusHoldersForDict(this.statusBitsDict, packet.simucubeStatusBits);
            DictionaryUtil.SetStatusHoldersForDict(this.statusBitsDict2, packet.simucubeStatusBits2);
            DictionaryUtil.SetStatusHoldersForDict(this.motorFaultBitsDict, packet.motorfaults);
            DictionaryUtil.SetStatusHoldersForDict(this.SMPFaultsDict, packet.driveStatus);
            DictionaryUtil.ConvertBitfieldToBooleansForDict(this.ffbEffectsInUseDict,
                packet.ffbEffectsInUse);
            DictionaryUtil.ConvertBitfieldToBooleansForDict(this.ffbEffectsInActiveUseDict,
                packet.ffbEffectsInActiveUse);

            // The raw status value is cast directly to the enum, and that result drives both
            // logging and WheelbaseIsReady.
            WheelbaseSystemStatus packetSimuCubeStatus = (WheelbaseSystemStatus)packet.SimuCubeStatus;

            this.CheckAndLogStatusPacketErrors(packet, packetSimuCubeStatus);

            //Set Values for properties
            MotorFaultLocationID = packet.motorFaultLocationID;

            // Assigning through the property recomputes WheelbaseIsReady when the status actually
            // changes.
            this.SystemStatus = packetSimuCubeStatus;
            InputActual = (short)packet.actualAngle;
            InputGamepad = packet.gamepadAngle;
            CurrentTorque = packet.torqueActual;

            // The profile event fires only on a change of active profile, not on every packet.
            if (packet.activeProfileIndex != CurrentProfile)
            {
                CurrentProfile = packet.activeProfileIndex;
                OnProfileChangedEvent(CurrentProfile);
            }

            DefaultProfileIndex = packet.defaultProfileIndex;

            // HighTorqueModeOn follows the status bit, and the event fires only when the bit
            // flips.
            if (this.statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status != this.HighTorqueModeOn)
            {
                this.HighTorqueModeOn = this.statusBitsDict[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
                OnHighTorqueModeChangedEvent(this.HighTorqueModeOn);
            }

            // Ends the save polling started by SaveSettings once the device reports that no
            // settings are unsaved.
            if (!this.statusBitsDict[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status && this.SaveInProgress)
            {
                this.SaveInProgress = false;
                this.deviceCommunicator.UnsetExecuteSpecifiedAction();
            }

            // A changed CAN change counter, compared against the previous packet, triggers a fresh
            // device list query; the dummy command below runs after that query, so listeners see
            // the updated list.
            if (this.SupportedFeatures[WheelbaseFeatureType.CANSupport] &&
                packet.canDeviceChangeCount != latestPacket.Item1.canDeviceChangeCount)
            {
                this.CommunicationService.GetConnectedCanDevicesWithAction(false);
                this.CommunicationService.AddDummyCommandToQueue(() =>
                {
                    this.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CanDeviceChange,
                        -1, packet.canDeviceChangeCount));
                });
            }

            latestPacket = packetAndTime;
        }

        /// <summary>
        /// Logs only transitions relative to the previous packet. For example, motor faults going 0
        /// to 4 log the fault dictionary, 4 to 4 logs nothing, and 4 to 0 logs that the faults
        /// cleared. Any logged line adds a closing separator.
        /// </summary>
        private void CheckAndLogStatusPacketErrors(WheelbaseStatusReplyPacket packet,
            WheelbaseSystemStatus packetSimuCubeStatus)
        {
            bool needsToEndErrorParsing = false;

            if (packet.motorfaults != 0 && packet.motorfaults != latestPacket.Item1.motorfaults)
            {
                ErrorInformer.LogStatusHolderBoolDictState(this.motorFaultBitsDict,
                    "Motor faults detected on Wheelbase: ");
                needsToEndErrorParsing = true;
            }

            if (packet.motorfaults == 0 && this.latestPacket.Item1.motorfaults != 0)
            {
                ErrorInformer.AddMessage("Motor faults cleared");
                needsToEndErrorParsing = true;
            }

            // Compares against the property, which ParseStatusReplyPacket has not yet updated, so
            // it still holds the previous location.
            if (packet.motorFaultLocationID != 0 && this.MotorFaultLocationID != packet.motorFaultLocationID)
            {
                ErrorInformer.AddErrorMessage
                    (String.Format("Motor fault location change detected on Wheelbase: {0}",
                        packet.motorFaultLocationID));
                needsToEndErrorParsing = true;
            }

            if (packet.motorFaultLocationID == 0 && this.latestPacket.Item1.motorFaultLocationID != 0)
            {
                ErrorInformer.AddMessage("Motor fault location cleared");
                needsToEndErrorParsing = true;
            }

            if (packet.driveStatus != 0 && packet.driveStatus != this.latestPacket.Item1.driveStatus)
            {
                ErrorInformer.LogStatusHolderBoolDictState(this.SMPFaultsDict, "SMP status changed on Wheelbase: ");
                needsToEndErrorParsing = true;
            }

            if (packet.driveStatus == 0 && this.latestPacket.Item1.driveStatus != 0)
            {
                ErrorInformer.AddMessage("SMP faults cleared");
                needsToEndErrorParsing = true;
            }

            if (packet.simucubeStatusBits != 0 && packet.simucubeStatusBits != this.latestPacket.Item1.simucubeStatusBits)
            {
                ErrorInformer.LogStatusHolderBoolDictState(this.statusBitsDict, "Status bits detected on Wheelbase: ");
                needsToEndErrorParsing = true;
            }

            if (packet.simucubeStatusBits2 != 0 && packet.simucubeStatusBits2 != this.latestPacket.Item1.simucubeStatusBits2)
            {
                ErrorInformer.LogStatusHolderBoolDictState(this.statusBitsDict2, "Status bits 2 detected on Wheelbase: ");
                needsToEndErrorParsing = true;
            }

            if (packet.simucubeStatusBits == 0 && this.latestPacket.Item1.simucubeStatusBits != 0)
            {
                ErrorInformer.AddMessage("Status bits cleared");
                needsToEndErrorParsing = true;
            }

            // SystemStatus still holds the old value here, since ParseStatusReplyPacket assigns it
            // after this call.
            if (this.SystemStatus != packetSimuCubeStatus)
            {
                ErrorInformer.AddMessage("Wheelbase status changed: " + packetSimuCubeStatus.ToString());
                needsToEndErrorParsing = true;
            }

            if (needsToEndErrorParsing)
            {
                ErrorInformer.AddMessage("-------- End of Error parsing for status packet --------");
            }
        }

        /// <summary>
        /// The reverse of the setters: unpacks the two bitfield registers and the options register
        /// into the dictionaries and backing fields, and logs any exception instead of throwing.
        /// </summary>
        public void ParseHardwareSettingsBitfields()
        {
            try
            {
                DictionaryUtil.SetStatusHoldersForDict(this._hardwareSettingsBitsDict,
                    this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1]);

                DictionaryUtil.SetStatusHoldersForDict(this._hardwareSettingsUIBitsDict,
                    this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits]);

                this.ParseSimucubeOptions(
                    this._hardwareSettingsDict[WheelbaseHardwareSettings.addr_simucube_options]);
            }
            catch (Exception e)
            {
                ErrorInformer.AddMessageWithTrace("Failed to parse hardware settings", e.StackTrace);
            }
        }

        private void ParseSimucubeOptions(uint bitfieldFromDict)
        {
            // The backing fields are written directly instead of the properties, so unpacking
            // never queues a hardware-settings send. For example, a register whose low two bits
            // are 10 gives level 2.
            this._handsOffDetectionLevel = (int)bitfieldFromDict & MASK_HANDS_OFF_SENSITIVITY;
            this._torqueSaturationSoundEnabled =
                ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict,
                    WheelbaseSimucubeOptionFlags.torqueSaturationFlag);
            this._resonanceReductionEnabled =
                ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict,
                    WheelbaseSimucubeOptionFlags.resonanceReductionFlag);
            this._trackingCenterDampingPosition =
                ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict,
                    WheelbaseSimucubeOptionFlags.trackingCenterDampingPosition);
        }

        public override void CheckFirmwareVersionState()
        {
            // The exact-type comparison means that only VersionBasedFirmwareVersion itself is
            // checked; any other firmware version type returns here.
            if (base.FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                return;
            }

            UpdateState prevUpdateState = FirmwareVersion.UpdateState;

            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(),
                (VersionBasedFirmwareVersion)FirmwareVersion);
            SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(),
                (VersionBasedFirmwareVersion)BootloaderVersion);

            // The event fires only when the online check changed the firmware update state, not
            // when only the bootloader state changed.
            if (prevUpdateState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(
                    new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState,
                        GetDeviceHashId()));
            }
        }

        /// <summary>
        /// A device is accepted only when CAN is supported, it is not already listed and it is
        /// connected over HiCan; each refusal returns false without raising an event.
        /// </summary>
        public bool AddCanDevice(RenroTorDevice device)
        {
            if (!this.SupportedFeatures[WheelbaseFeatureType.CANSupport])
            {
                return false;
            }

            if (this._connectedCanDevices.Contains(device))
            {
                return false;
            }

            if (device.UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                return false;
            }

            lock (ConnectedCanDevicesLock)
            {
                this._connectedCanDevices.Add(device);
            }

            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CanDeviceAdded, -1,
                device));

            return true;
        }

        public bool RemoveCanDevice(RenroTorDevice device)
        {
            if (!this.SupportedFeatures[WheelbaseFeatureType.CANSupport])
            {
                return false;
            }

            if (device.UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                return false;
            }

            TimeLastCanDeviceRemoval = DateTime.UtcNow;

            bool canPidVidHolderRemoved;

            lock (CanPidVidHoldersLock)
            {
                // Both removals are attempted so the two lists stay consistent even when one of
                // them no longer holds the device.
                canPidVidHolderRemoved = CanPidVidHolders.Remove(device.CanPidVidHolder);
            }

            bool deviceRemoved;

            lock (ConnectedCanDevicesLock)
            {
                deviceRemoved = this._connectedCanDevices.Remove(device);
            }

            // Requiring both removals means a repeated call for the same device finds nothing to
            // remove and does not raise the event again.
            if (deviceRemoved && canPidVidHolderRemoved)
            {
                //Make sure that this runs only once
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CanDeviceRemoved, -1,
                    device));
            }

            return deviceRemoved;
        }

        public void EnterBootloaderMode(bool unlockSerial)
        {
            // The device is told to enter its bootloader before the base class handles the local
            // state change.
            this.CommunicationService.EnterBootloaderDirectly(unlockSerial);
            base.EnterBootloaderMode();
        }

        private void DisposeCANWheelbase()
        {
            if (!this.SupportedFeatures[WheelbaseFeatureType.CANSupport])
            {
                return;
            }

            // Unregisters from the USB service even when no CAN devices are attached.
            USBDeviceService.RemoveCanCapableWheelbase(this);

            if (this._connectedCanDevices.Count == 0)
            {
                return;
            }

            // Iterates over a copy because the loop removes already-disposed devices from the live
            // list, which would break enumeration over it.
            List<RenroTorDevice> connectedCanDevices = new List<RenroTorDevice>();
            connectedCanDevices.AddRange(this.ConnectedCanDevices);

            foreach (RenroTorDevice device in connectedCanDevices)
            {
                if (device == null)
                {
                    continue;
                }

                if (device.disposed || device.disposeRunning)
                {
                    ErrorInformer.AddErrorMessage(
                        GetDeviceName() + " | CAN device " + device.GetDeviceName() + " was already disposed");
                    this._connectedCanDevices.Remove(device);
                    continue;
                }

                if (!device.DiscardDeviceInstance())
                {
                    ErrorInformer.AddErrorMessage(GetDeviceName() + " | Failed to discard " +
                                                  device.GetDeviceName() + " during disposal");
                }
            }

            if (ConnectedCanBootloaderDevice == null)
            {
                return;
            }

            // The bootloader device is disposed only if this call removed it from the global
            // manager, and disposal runs on a background task.
            if (GlobalDeviceManager.TryRemoveBootloaderDevice(ConnectedCanBootloaderDevice.GetDeviceHashId(),
                    out RenroTorBootloaderDevice disconnectedDevice))
            {
                Task.Run(() => { disconnectedDevice.Dispose(); });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Setting these flags first stops the SetupForInitialize wait loop and marks
                    // the device as disposing while CAN children are discarded.
                    disposeRunning = true;
                    connected = false;
                    if (this.SupportedFeatures[WheelbaseFeatureType.CANSupport])
                    {
                        this.DisposeCANWheelbase();
                    }
                }
            }

            // The base class runs on every call, including repeat calls after disposal.
            base.Dispose(disposing);
        }

        public override void PrepareForDispose()
        {
            Task.Run(() =>
            {
                //If save command was added to queue, check if it needs to be cleared, otherwise we leave it alone
                if (SaveCommandInQueue && deviceCommunicator.QueueCount() > 5)
                {
                    deviceCommunicator.ClearQueue();
                    SaveCommandInQueue = false;
                    // SaveSettings runs again with the normal check, so the save is requeued only
                    // if the device still reports unsaved settings.
                    SaveSettings();
                }
                else if (!SaveCommandInQueue)
                {
                    deviceCommunicator.ClearQueue();
                }

                deviceCommunicator.ClearReplacementQueue();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
                // Set only after the queue and running tasks have finished, so disposal does not
                // cut off a pending save.
                ReadyToDispose = true;
            });
        }

        /// <summary>
        /// Counts the LED objects created in the constructor, while HasLEDs counts strips.
        /// </summary>
        public override bool HasLeds()
        {
            return Leds.Count > 0;
        }

        public virtual void OnProfileChangedEvent(int e)
        {
            ProfileChangedEvent?.Invoke(this, e);
        }

        public virtual void OnHighTorqueModeChangedEvent(bool state)
        {
            HighTorqueModeChangedEvent?.Invoke(this, state);
        }
    }
}
