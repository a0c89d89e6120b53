/*
 * Lets the user switch a connected wheelbase or pedal set to another hardware class by writing
 * override values to the device, then reports the result when the device comes back. The
 * device-change handler only queues events, and Update drains that queue, building or destroying
 * one dropdown explainer per device type and switching the upgrade feature off when no device id
 * remains. A dropdown choice reaches UpgradeDevice, which records the expected class and the
 * device serial. It then either runs a coroutine that writes torque registers and restarts the
 * wheelbase, or writes mechanical overrides to the pedal and reboots it. When a device with the
 * recorded serial is added again, its class is compared with the expected one to pick a success,
 * revert or error message, and the pending state is reset. Static helpers expose the override
 * tables and classify pedals by matching their mechanical overrides against them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using WheelbaseHardwareType = Race_Hub_Scripts.MelteNo.WheelbaseHardwareType;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;

namespace Mediators
{
    /// <summary>
    /// Static members read and write instance fields through
    /// SingletonMonoBehaviour&lt;DeviceUpgradeMediator&gt;.Instance, so they depend on the scene
    /// instance existing.
    /// </summary>
    public class DeviceUpgradeMediator : SingletonMonoBehaviour<DeviceUpgradeMediator>
    {
        [SerializeField]
        public GameObject contentPanel;
        [SerializeField]
        private Transform contentHolder;
        [SerializeField]
        private GameObject settingExplainerPrefab;
        [SerializeField]
        private LocalizedString upgradeErrorTitle;
        [SerializeField]
        private LocalizedString upgradeError;
        [SerializeField]
        private LocalizedString upgradeNotificationSuccess;
        [SerializeField]
        private LocalizedString upgradeNotificationSuccessRevert;
        [SerializeField]
        public LocalizedString noUpgradeString;
                
        /// <summary>
        /// Each handler is typed by the enum its dropdown offers; the chosen value comes back
        /// through the action registered in SetupDeviceUpgradeActions and is cast to that enum in
        /// UpgradeDevice.
        /// </summary>
        [SerializeField]
        private DeviceUpgradeUIHandler<RenroTorPedalHardwareId> upgradablePedals;
        [SerializeField]
        private DeviceUpgradeUIHandler<WheelbaseHardwareType> upgradableWheelbases;
        [SerializeField]
        private DeviceUpgradeUIHandler<SimDeviceClass> upgradableSteeringWheels;

        /// <summary>
        /// At most one explainer per device type: created in SetupUIForDevice, destroyed and
        /// removed in RemoveUpgradeDropdown, and the upgrade feature is switched off when the map
        /// becomes empty.
        /// </summary>
        private Dictionary<SimDeviceType, SettingExplainerHandler> settingExplainers = new Dictionary<SimDeviceType, SettingExplainerHandler>();
        /// <summary>
        /// Device id recorded per type when that type is added and removed again on removal; its
        /// count decides whether deviceIDSet is cleared.
        /// </summary>
        private ConcurrentDictionary<SimDeviceType, int> upgradableDeviceIds = new ConcurrentDictionary<SimDeviceType, int>();
        
        /// <summary>
        /// Set when a wheelbase or pedal is added; while false, every processed event switches the
        /// upgrade feature off and defocuses the panel.
        /// </summary>
        private bool deviceIDSet;

        /// <summary>
        /// Values written to a pedal instead of the matching table entry when that entry is the
        /// pedal's own actual hardware id.
        /// </summary>
        [SerializeField] 
        private DeviceUpgrade.PedalUpgradeOverride upgradeOverridesPedalDefault;
        /// <summary>
        /// Searched by deviceEnum when upgrading and by mechanical fields when classifying; the
        /// classification helpers skip entries whose DeviceClass is None, and list order decides
        /// which of several matches wins.
        /// </summary>
        [SerializeField] 
        private List<DeviceUpgrade.PedalUpgradeOverride> upgradeOverridesPedal;

        /// <summary>
        /// The first entry whose deviceEnum equals the chosen type supplies the torque limits and
        /// output power.
        /// </summary>
        [SerializeField] 
        private List<DeviceUpgrade.WheelbaseUpgradeOverride> upgradeOverridesWheelbase;

        /// <summary>
        /// Set right after an upgrade is started, compared on reconnection, and reset to Default or
        /// None once the check has run.
        /// </summary>
        private RenroTorPedalHardwareId upgradedPedalExpectedClass;
        private WheelbaseHardwareType upgradedWheelbaseExpectedClass;

        
        /// <summary>
        /// Exposed only through GetUpgradeList.
        /// </summary>
        [SerializeField] 
        private List<SerializableKeyValuePair<WheelbaseHardwareType, float>> upgradedSlewRateValues;

        /// <summary>
        /// Serial of the device with a pending upgrade; an added device with this serial triggers
        /// the success check.
        /// </summary>
        private string upgradedDeviceSerial = string.Empty;

        #region UNITY_METHODS
        /// <summary>
        /// The handler only enqueues into a concurrent queue; everything that touches scene objects
        /// runs later in Update.
        /// </summary>
        private DeviceUpgradeMediator()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent  += OnDeviceChangedEvent;
        }
        
        /// <summary>
        /// Keeps the upgrade feature off until a device event is processed.
        /// </summary>
        void Awake()
        {
            SetUpgradeMenuState(false);;
        }

        private ConcurrentQueue<DeviceChangedEventArgs> deviceChangedArgs = new ConcurrentQueue<DeviceChangedEventArgs>();
        private bool startDone;
        /// <summary>
        /// Clears leftover explainers before the upgrade actions are wired to the three handlers.
        /// </summary>
        void Start()
        {
            SetupUI();
            SetupDeviceUpgradeActions();
            
            startDone = true;
        }

        /// <summary>
        /// Drains every queued event each frame in arrival order; a failed TryDequeue ends the loop
        /// instead of spinning.
        /// </summary>
        private void Update()
        {
            while (!deviceChangedArgs.IsEmpty)
            {
                if (deviceChangedArgs.TryDequeue(out DeviceChangedEventArgs deviceChangedEventArgs))
                {
                    NewDeviceConnected(deviceChangedEventArgs);
                }
                else
                {
                    break;
                }
            }
        }

        #endregion
        
        private void SetupUI()
        {
            foreach (KeyValuePair<SimDeviceType,SettingExplainerHandler> settingExplainer in settingExplainers)
            {
                Destroy(settingExplainer.Value.gameObject);
            }
            
            // TrimExcess only shrinks the dictionary's capacity; it removes no entries.
            settingExplainers.TrimExcess();
        }

        /// <summary>
        /// A handler with no upgrade restrictions gets no explainer and no dropdown; otherwise a
        /// new explainer is placed under contentHolder, registered for the type and given its
        /// dropdown.
        /// </summary>
        private void SetupUIForDevice<T>(SimDeviceType simDeviceType, DeviceUpgradeUIHandler<T> uiHandler)
        {
            if(uiHandler.GetUpgradeRestrictionsCount() == 0)
            {
                return;
            }
            SettingExplainerHandler settingExplainer = Instantiate(settingExplainerPrefab, contentHolder).GetComponent<SettingExplainerHandler>();
            settingExplainers[simDeviceType] = settingExplainer;
            settingExplainer.SettingExplainerInputType = SettingExplainerInputType.DROPDOWN;
            settingExplainer.SetLocalizedStrings(uiHandler.upgradeDescriptionTitle,uiHandler.upgradeDescription);
            // Moves the explainer to the top of the holder, so with a wheelbase added before a
            // pedal, the pedal's explainer shows first.
            settingExplainer.transform.SetAsFirstSibling();
            uiHandler.SetDropdown(settingExplainer.dropdownObject.GetComponent<DropDownMenuHandler>());
        }
        
        /// <summary>
        /// Each lambda forwards its own handler's device type with the chosen enum value, so a
        /// single UpgradeDevice serves every dropdown.
        /// </summary>
        private void SetupDeviceUpgradeActions()
        {
            upgradablePedals.AddDeviceUpgradeAction(deviceEnumUpgrade =>
            {
                UpgradeDevice(upgradablePedals.GetDeviceType(), deviceEnumUpgrade);
            });
            
            upgradableWheelbases.AddDeviceUpgradeAction(deviceEnumUpgrade =>
            {
                UpgradeDevice(upgradableWheelbases.GetDeviceType(), deviceEnumUpgrade);
            });
            
            upgradableSteeringWheels.AddDeviceUpgradeAction(deviceEnumUpgrade =>
            {
                UpgradeDevice(upgradableSteeringWheels.GetDeviceType(), deviceEnumUpgrade);
            });
        }
        
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            deviceChangedArgs.Enqueue(deviceChangedEventArgs);
        }
        
        /// <summary>
        /// Added events first check for a pending upgrade, then rebuild that type's explainer,
        /// refresh its dropdown in a coroutine and record the device id; Removed events tear the
        /// explainer down. Other device types change nothing here but still reach the deviceIDSet
        /// check at the end.
        /// </summary>
        private void NewDeviceConnected(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            SimDeviceType simDeviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;
            
            if (deviceChangedEventArgs.eventType.Equals(DeviceChangedEventType.Added))
            {
                // Runs before the UI rebuild so a reconnected, upgraded device gets its result
                // message.
                if (SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial == deviceChangedEventArgs.serialNumber)
                {
                    CheckForUpgradedDeviceSuccess(deviceChangedEventArgs);
                }

                switch (simDeviceType)
                {
                    case SimDeviceType.Wheelbase:
                        SetupUIForDevice(SimDeviceType.Wheelbase,upgradableWheelbases);
                        StartCoroutine(upgradableWheelbases.UpdateUI());
                        upgradableDeviceIds[SimDeviceType.Wheelbase] = deviceChangedEventArgs.deviceId;
                        deviceIDSet = true;
                        break;
                    case SimDeviceType.Pedal:
                        SetupUIForDevice(SimDeviceType.Pedal,upgradablePedals);
                        StartCoroutine(upgradablePedals.UpdateUI());
                        upgradableDeviceIds[SimDeviceType.Pedal] = deviceChangedEventArgs.deviceId;
                        deviceIDSet = true;
                        break;
                }
            } else if (deviceChangedEventArgs.eventType.Equals(DeviceChangedEventType.Removed))
            { 
                switch (simDeviceType)
                {
                    case SimDeviceType.Wheelbase:
                        RemoveUpgradeDropdown(SimDeviceType.Wheelbase);
                        break;
                    case SimDeviceType.Pedal:
                        RemoveUpgradeDropdown(SimDeviceType.Pedal);
                        break;
                    default:
                        break;
                }

                // Cleared only when no id remains: with a wheelbase and pedal connected, removing
                // the pedal leaves one id and the flag stays true.
                if (upgradableDeviceIds.Count == 0)
                {
                    deviceIDSet = false;
                }
            }

            if (!deviceIDSet)
            {
                SetUpgradeMenuState(false);
                DefocusUpgradePanel();
            }
        }
        
        /// <summary>
        /// Routes the result check by device type; other types produce no message.
        /// </summary>
        private void CheckForUpgradedDeviceSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            SimDeviceType simDeviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;

            switch (simDeviceType)
            {
                case SimDeviceType.Wheelbase:
                    CheckForUpgradedWheelbaseSuccess(deviceChangedEventArgs);
                    break;
                case SimDeviceType.Pedal:
                    CheckForUpgradedPedalsSuccess(deviceChangedEventArgs);
                    break;
            }
        }
        
        /// <summary>
        /// Compares the reconnected wheelbase's hardware type with the expected one: equal shows a
        /// success message naming the new type, anything else shows the revert message.
        /// </summary>
        private void CheckForUpgradedWheelbaseSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            RenroTorWheelbase wheelbase = (RenroTorWheelbase) GlobalDeviceManager.ConnectedMelteNo[deviceChangedEventArgs.deviceId];

            if (wheelbase == null)
            {
                return;
            }
            
            if (wheelbase.GetWheelbaseHardwareType().Equals(upgradedWheelbaseExpectedClass))
            {
                upgradeNotificationSuccess.Arguments = new List<object>()
                {
                    deviceChangedEventArgs.deviceName,
                    DeviceNameHandler.GetWheelbaseName(upgradedWheelbaseExpectedClass)
                };
                DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccess.GetLocalizedString(), 0.0f, false);
            }
            else
            {

                upgradeNotificationSuccessRevert.Arguments = new List<object>() {deviceChangedEventArgs.deviceName};
                DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccessRevert.GetLocalizedString(), 0.0f, false);
            }
            
            // Clearing the pending state stops later reconnections of the same device from
            // repeating the message.
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial = string.Empty;
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedWheelbaseExpectedClass = WheelbaseHardwareType.None;
        }
        
        /// <summary>
        /// The pedal's current id comes from FindPedalHardwareIdFromOverride, which can itself
        /// write overrides through the nearest-match path. A match with the expected id shows
        /// success, Default shows the revert message, and anything else opens error dialog 4.
        /// </summary>
        private void CheckForUpgradedPedalsSuccess(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            RenroTorPedal pedal = (RenroTorPedal) GlobalDeviceManager.ConnectedMelteNo[deviceChangedEventArgs.deviceId];

            if (pedal == null)
            {
                return;
            }
            
            RenroTorPedalHardwareId renroTorPedalHardwareId = FindPedalHardwareIdFromOverride(pedal);
            
            if (renroTorPedalHardwareId.Equals(SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedPedalExpectedClass))
            {
                upgradeNotificationSuccess.Arguments = new List<object>()
                {
                    deviceChangedEventArgs.deviceName,
                    DeviceNameHandler.GetPedalClassName(renroTorPedalHardwareId)
                };
                DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccess.GetLocalizedString(), 0.0f, false);
            }
            else if (renroTorPedalHardwareId == RenroTorPedalHardwareId.Default)
            {
                upgradeNotificationSuccessRevert.Arguments = new List<object>() {deviceChangedEventArgs.deviceName};
                DialogBoxHandler.AddToNotificationQueueSuccess(upgradeNotificationSuccessRevert.GetLocalizedString(), 0.0f, false);
            }
            else
            {
                SpawnUpgradeErrorDialog(4);
            }
            
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedDeviceSerial = string.Empty;
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedPedalExpectedClass = RenroTorPedalHardwareId.Default;
        }
        
        /// <summary>
        /// Defocuses the panel first, then casts the generic value through object to the device's
        /// enum. The expected class is stored after the upgrade method returns, including when it
        /// stopped on an error before setting the serial.
        /// </summary>
        private void UpgradeDevice<T>(SimDeviceType deviceType, T deviceEnumUpgrade)
        {
            DefocusUpgradePanel();

            switch (deviceType)
            {
                case SimDeviceType.Wheelbase:
                    // The cast through object unboxes to the exact enum, so T has to be
                    // WheelbaseHardwareType here or an InvalidCastException is thrown.
                    UpgradeDeviceWheelbase((WheelbaseHardwareType) (object) deviceEnumUpgrade);
                    upgradedWheelbaseExpectedClass = (WheelbaseHardwareType) (object) deviceEnumUpgrade;
                    return;
                case SimDeviceType.Pedal:
                    UpgradeDevicePedals((RenroTorPedalHardwareId) (object) deviceEnumUpgrade);
                    upgradedPedalExpectedClass = (RenroTorPedalHardwareId) (object) deviceEnumUpgrade;
                    return;
                default:
                    ErrorInformer.AddErrorMessage("DeviceUpgradeMediator - Can't upgrade device as this hasn't been implemented for the current device type.");
                    return;
            }
        }
        
        /// <summary>
        /// Upgrades the first wheelbase returned by the device manager. A missing device opens
        /// error dialog 1 and a missing table entry opens dialog 2; in both cases no serial is
        /// recorded and no command is sent.
        /// </summary>
        private void UpgradeDeviceWheelbase(WheelbaseHardwareType deviceEnumUpgrade)
        {
            List<RenroTorWheelbase> wheelbases = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();

            if (wheelbases[0] == null)
            {
                ErrorInformer.AddErrorWithTrace("Wheelbase upgrade flow failed. No wheelbase instance found. Rebuilding UI. Code 1");
                SpawnUpgradeErrorDialog(1);
                return;
            }
            RenroTorWheelbase wheelbase = wheelbases[0];
            ErrorInformer.AddMessage("Upgrading " + wheelbase.GetDeviceUiName() +" To "+ deviceEnumUpgrade);
            DeviceUpgrade.WheelbaseUpgradeOverride overrides = new DeviceUpgrade.WheelbaseUpgradeOverride();
            bool found = false;
                
            foreach (DeviceUpgrade.WheelbaseUpgradeOverride wheelbaseOverride in upgradeOverridesWheelbase)
            {
                if (wheelbaseOverride.deviceEnum.Equals(deviceEnumUpgrade))
                {
                    overrides = wheelbaseOverride;
                    found = true;
                    break;
                }
            }
            
            if (!found)
            {
                ErrorInformer.AddErrorWithTrace("Wheelbase upgrade flow failed. No Wheelbase override found based on WheelbaseHardwareType. Rebuilding UI. Code 2");
                SpawnUpgradeErrorDialog(2);
                return;
            }
            // Recorded before the coroutine starts so the restarted drive is recognised when it is
            // added again.
            upgradedDeviceSerial = wheelbase.SerialNumber;
            SetWheelbaseTorqueValues(wheelbase,overrides);
        }
        
        private void SetWheelbaseTorqueValues(RenroTorWheelbase wheelbase, DeviceUpgrade.WheelbaseUpgradeOverride overrides)
        {
            StartCoroutine(CO_ChangeWheelbaseTorqueLimits(wheelbase, overrides));
        }

        /// <summary>
        /// Sequence: enter test mode, wait for a queued dummy command's callback, pause 0.2 s,
        /// request status, then wait up to 300 ms for test mode. On success it writes three limits
        /// and system control, waits on another dummy callback, pauses 0.3 s and restarts the
        /// drive.
        /// </summary>
        private IEnumerator CO_ChangeWheelbaseTorqueLimits(RenroTorWheelbase wheelbase, DeviceUpgrade.WheelbaseUpgradeOverride overrides)
        {
            wheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.goto_test_mode);
            // Flag set by the callback of a dummy command queued after the test-mode command; the
            // coroutine does not continue until it is true.
            bool dummy = false;
            wheelbase.CommunicationService.AddDummyCommandToQueue(() =>
            {
                dummy = true;
            });
            yield return new WaitUntil(() => dummy);
            yield return new WaitForSeconds(0.2f);
            wheelbase.CommunicationService.RequestStatusUpdateWithAction(0);
            System.Diagnostics.Stopwatch timeWatch = new System.Diagnostics.Stopwatch();
            timeWatch.Start();
            // The stopwatch measures wall-clock time, so the 300 ms limit does not depend on frame
            // rate.
            yield return new WaitUntil(()=> wheelbase.SystemStatus == WheelbaseSystemStatus.test_mode ||
                                            timeWatch.ElapsedMilliseconds >= 300);
            // Judged by the timer rather than the status: test mode reached at 120 ms continues,
            // but a status arriving after the timer has passed 300 ms ends the coroutine with no
            // registers written.
            if (timeWatch.ElapsedMilliseconds >= 300)
            {
                timeWatch.Stop();
                yield break;
            }
            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_CONT,overrides.torquelimit_cont);
            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK,overrides.torquelimit_peak);
            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_MAX_OUTPUT_POWER,overrides.max_output_power);
            // System control is written with 1 only after the three limit registers.
            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_SYSTEM_CONTROL,1);
            
            // Reset so the second wait covers the register writes and not the earlier test-mode
            // command.
            dummy = false;
            wheelbase.CommunicationService.AddDummyCommandToQueue(() =>
            {
                dummy = true;
            });
            yield return new WaitUntil(() => dummy);
            yield return new WaitForSeconds(0.3f);
            wheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.restart_drive);
        }

        /// <summary>
        /// Upgrades the first pedal returned by the device manager. Choosing the pedal's actual
        /// hardware id is turned into Default, so picking the id it already has means a revert.
        /// Example: actual A, chosen B uses entry B, while chosen A searches for the Default entry.
        /// </summary>
        private void UpgradeDevicePedals(RenroTorPedalHardwareId deviceEnumUpgrade)
        {
            List<RenroTorPedal> pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>();
            
            if (pedals[0] == null)
            {
                ErrorInformer.AddErrorWithTrace("Pedal upgrade flow failed. No pedal instance found. Rebuilding UI. Code 1");
                SpawnUpgradeErrorDialog(1);
                return;
            }
            RenroTorPedal pedal = pedals[0];
            ErrorInformer.AddMessage("Upgrading " + pedal.GetDeviceUiName() +" To "+ deviceEnumUpgrade);
            DeviceUpgrade.PedalUpgradeOverride overrides = new DeviceUpgrade.PedalUpgradeOverride();
            bool found = false;
            
            if (deviceEnumUpgrade.Equals(pedal.MechOverridesContainer.HwIdActual))
            {
                deviceEnumUpgrade = RenroTorPedalHardwareId.Default;
            }
            
            foreach (DeviceUpgrade.PedalUpgradeOverride pedalOverride in upgradeOverridesPedal)
            {
                if (!pedalOverride.deviceEnum.Equals(deviceEnumUpgrade))
                {
                    continue;
                }

                // True only when the matched entry equals the actual id, which after the
                // conversion above means the pedal's actual id is itself Default.
                if (pedal.MechOverridesContainer.HwIdActual.Equals(pedalOverride.deviceEnum))
                {
                    overrides = upgradeOverridesPedalDefault;
                }
                else
                {
                    overrides = pedalOverride;
                }

                found = true;
                break;
            }

            if (!found)
            {
                ErrorInformer.AddErrorWithTrace("Pedal upgrade flow failed. No pedal override found based on PedalHardwareId. Rebuilding UI. Code 2");
                SpawnUpgradeErrorDialog(2);
                return;
            }
            
            // Set only once an entry is found, so failed lookups leave no pending check.
            upgradedDeviceSerial = pedal.SerialNumber;
           
            PedalMechOverride(pedal,overrides);

            // Logged as soon as the commands are issued; it does not wait for the reboot.
            ErrorInformer.AddMessage("Pedal upgrade flow completed.");
        }
        
        /// <summary>
        /// Writes four mechanical overrides, adjusts LEDs for layout changes, saves and reboots
        /// when reboot is true; the nearest-match lookup passes false.
        /// </summary>
        private void PedalMechOverride(RenroTorPedal pedal, DeviceUpgrade.PedalUpgradeOverride overrides, bool reboot = true)
        {
            if (pedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.LaPrima)
            {
                PedalLedLayoutType ledLayoutType = pedal.MechOverridesContainer.LedLayout;

                // Only for this class and a current layout of Undefined or None: a move to the
                // Full layout lights the LEDs with the pedal's default solid colour.
                if (ledLayoutType is PedalLedLayoutType.LedLayoutUndefined or PedalLedLayoutType.LedLayoutNone)
                {
                    if (overrides.LedLayoutType == PedalLedLayoutType.LedLayoutFull)
                    {
                        // The default colour goes from System.Drawing to Unity colour, through the
                        // LED conversion, and back to System.Drawing for the LED service and the
                        // RGB property.
                        Color ledColor = UtilsGeneric.ColorUnityColorToLEDConversionUtil.GetLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor));
                        pedal.LedService.SetRGB(ConverterUtil.ConvertUnityColorToSystemColor(ledColor));
                        pedal.RGB= ConverterUtil.ConvertUnityColorToSystemColor(ledColor);
                    }
                }
            }
            
            // Only the last of the four writes passes true as the final argument.
            pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.PedalBrakeTypeOverride, (byte) overrides.brakeType, false);
            pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.PedalBrakeVariantOverride, (byte) overrides.brakeVariant, false);
            pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.LedLayoutOverride, (byte) overrides.LedLayoutType, false);
            // Convert.ToByte maps the bool to 1 or 0.
            pedal.PedalGeneralFunctionsService.SetMechOverrideWithAction(MechOverridePropertyType.AbsCapableOverride, Convert.ToByte(overrides.absCapable), true);

            // && binds tighter than ||, so a None layout turns LEDs black for any class, while
            // Undefined does so only for this class.
            if (overrides.LedLayoutType == PedalLedLayoutType.LedLayoutNone || overrides.LedLayoutType == PedalLedLayoutType.LedLayoutUndefined && pedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.LaPrima)
            {
                pedal.LedService.SetRGB(System.Drawing.Color.Black);
                pedal.RGB = System.Drawing.Color.Black;
            }
            
            // Settings are saved before the reboot request so the written overrides are stored.
            pedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();

            pedal.PedalGeneralFunctionsService.RebootDeviceWithAction(reboot);
        }
        
        /// <summary>
        /// Returns the class of the first usable table entry whose five mechanical fields all equal
        /// the pedal's, or the pedal's own class when none matches.
        /// </summary>
        public static SimDeviceClass FindPedalClassFromOverride(RenroTorPedal pedal)
        {
            foreach (DeviceUpgrade.PedalUpgradeOverride deviceUpgradeOverride in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
            {
                if(deviceUpgradeOverride.DeviceClass == SimDeviceClass.None)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.AbsCapable != deviceUpgradeOverride.absCapable)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.LedLayout != deviceUpgradeOverride.LedLayoutType)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.BrakeType != deviceUpgradeOverride.brakeType)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.BrakeVariant != deviceUpgradeOverride.brakeVariant)
                {
                    continue;
                }
                if(pedal.MechLayout.IsSingles!= deviceUpgradeOverride.isSingles)
                {
                    continue;
                }

                return deviceUpgradeOverride.DeviceClass;
            }
            
            return pedal.GetDeviceIdentifier().DeviceClass;
        }
        
        /// <summary>
        /// Self-upgradable pedals report their own id; other pedals try an exact five-field match
        /// first, then the nearest partial match.
        /// </summary>
        public static RenroTorPedalHardwareId FindPedalHardwareIdFromOverride(RenroTorPedal pedal)
        {
            if (pedal.SelfUpgradable)
            {
                return pedal.GetUpgradeHardwareId();
            }
                
            foreach (DeviceUpgrade.PedalUpgradeOverride deviceUpgradeOverride in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
            {
                if(deviceUpgradeOverride.DeviceClass == SimDeviceClass.None)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.AbsCapable != deviceUpgradeOverride.absCapable)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.LedLayout != deviceUpgradeOverride.LedLayoutType)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.BrakeType != deviceUpgradeOverride.brakeType)
                {
                    continue;
                }
                if(pedal.MechOverridesContainer.BrakeVariant != deviceUpgradeOverride.brakeVariant)
                {
                    continue;
                }
                if(pedal.MechLayout.IsSingles != deviceUpgradeOverride.isSingles)
                {
                    continue;
                }

                return deviceUpgradeOverride.deviceEnum;
            }

            return FindNearestHardwareIdFromOverride(pedal);

        }
        
        /// <summary>
        /// Scores each usable entry by how many of the five fields match. Strict greater-than keeps
        /// the earlier entry on a tie, and a score of 3 or less returns the actual id. Example:
        /// best score 4 returns that entry's enum and writes its overrides without a reboot.
        /// </summary>
        public static RenroTorPedalHardwareId FindNearestHardwareIdFromOverride(RenroTorPedal pedal)
        {
            int matches = 0;
            DeviceUpgrade.PedalUpgradeOverride nearestOverride = null;
            foreach (DeviceUpgrade.PedalUpgradeOverride deviceUpgradeOverride in SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal)
            {
                if (deviceUpgradeOverride.DeviceClass == SimDeviceClass.None)
                {
                    continue;
                }
                
                int currentMatches = 0;
                currentMatches += pedal.MechOverridesContainer.AbsCapable == deviceUpgradeOverride.absCapable ? 1 : 0;
                currentMatches += pedal.MechOverridesContainer.LedLayout == deviceUpgradeOverride.LedLayoutType ? 1 : 0;
                currentMatches += pedal.MechOverridesContainer.BrakeType == deviceUpgradeOverride.brakeType ? 1 : 0;
                currentMatches += pedal.MechOverridesContainer.BrakeVariant == deviceUpgradeOverride.brakeVariant ? 1 : 0;
                currentMatches += pedal.MechLayout.IsSingles == deviceUpgradeOverride.isSingles ? 1 : 0;
                if (currentMatches > matches)
                {
                    nearestOverride = deviceUpgradeOverride;
                    matches = currentMatches;
                }
            }

            if (nearestOverride is null || matches <= 3)
            {
                return pedal.MechOverridesContainer.HwIdActual;
            }
            
            // Reading a pedal's id this way can send override writes to the device as a side
            // effect.
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.PedalMechOverride(pedal, nearestOverride,false);

            return nearestOverride.deviceEnum;
        }
        
        public static SimDeviceClass FindActivePedalClassFromOverride()
        {
            // Classifies whichever pedal the pedals master currently holds.
            return FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
        }
        
        public static List<SerializableKeyValuePair<WheelbaseHardwareType, float>> GetUpgradeList()
        {
            // Returns the list itself, so changes made by callers affect this component's data.
            return SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradedSlewRateValues;
        }
        
        public static void SetUpgradeMenuState(bool state)
        {
            FeatureManagementService.SetFeatureState(RaceHubFeatureType.DeviceUpgradeSupport, state);
        }
        
        public static void DefocusUpgradePanel()
        {
            // Publishes false for the general settings menu to all UI handler types.
            UIBus.PublishControlValue(UIIdentifier.SettingsMenuGeneral,false,UIHandlerType.All);
        }

        public static void SpawnUpgradeErrorDialog(int errorCode)
        {
            // Replaces the argument list so only this code is formatted; codes in use are 1 for no
            // device, 2 for no table entry and 4 for an unexpected pedal id after reconnection.
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError.Arguments = new List<object>();
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError.Arguments.Add(errorCode.ToString());
            
            DialogBoxHandler.SpawnConfirmationDialog(SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeErrorTitle, SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeError);
        }
        
        /// <summary>
        /// T must be the device type's enum; the wheelbase asks for its original type and the pedal
        /// returns its actual hardware id, while other types give default(T).
        /// </summary>
        public static T GetActualDeviceEnum<T>(SimDeviceType deviceType)
        {
            switch (deviceType)
            {
                case SimDeviceType.Wheelbase:
                    return (T)(object)GetWheelbaseHardwareType(true);
                case SimDeviceType.Pedal:
                    return (T)(object)MediatorPedalsMaster.CurrentPedal.MechOverridesContainer.HwIdActual;
                default:
                    return default;
            }
        }
        /// <summary>
        /// Counterpart returning the type currently in effect; for pedals this goes through the
        /// lookup that may write overrides.
        /// </summary>
        public static T GetOverrideDeviceEnum<T>(SimDeviceType deviceType)
        {
            switch (deviceType)
            {
                case SimDeviceType.Wheelbase:
                    return (T)(object)GetWheelbaseHardwareType(false);
                case SimDeviceType.Pedal:
                    return (T)(object)FindPedalHardwareIdFromOverride(MediatorPedalsMaster.CurrentPedal);
                default:
                    return default;
            }
        }
        
        /// <summary>
        /// Returns None when no current wheelbase is available.
        /// </summary>
        public static WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            RenroTorWheelbase wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
            if (wheelbase == null)
            {
                return WheelbaseHardwareType.None;
            }
            return wheelbase.GetWheelbaseHardwareType(originalType);
        }
        
        /// <summary>
        /// Drops the type's device id and explainer, then switches the upgrade feature off once no
        /// explainer is left.
        /// </summary>
        public static void RemoveUpgradeDropdown(SimDeviceType deviceType)
        {
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradableDeviceIds.Remove(deviceType, out int _);
            
            if (SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.TryGetValue(deviceType, out SettingExplainerHandler explainer))
            {
                // Unity's bool conversion is false for destroyed objects, so an explainer that is
                // already gone is not destroyed twice.
                if (explainer)
                {
                    Destroy(explainer.gameObject);
                }  
            }
            
            SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.Remove(deviceType);
            
            if (SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.settingExplainers.Count == 0)
            {
                SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.DisableUpgradePanel();    
            }
        } 
        
        private void DisableUpgradePanel()
        {
            SetUpgradeMenuState(false);
        }
        
        /// <summary>
        /// Returns the serialized list itself.
        /// </summary>
        public static List<DeviceUpgrade.PedalUpgradeOverride> GetUpgradeOverridesPedals()
        {
            return SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.upgradeOverridesPedal;
        }
        
        public static LocalizedString GetNoUpdateString()
        {
            return SingletonMonoBehaviour<DeviceUpgradeMediator>.Instance.noUpgradeString;
        }
    }
}
