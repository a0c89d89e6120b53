/*
 * Watches device connect and disconnect events, decides which devices need new firmware, and
 * guides the user through one update dialog at a time. It also checks for a newer version of the
 * application, downloads it and offers to install it. Device event handlers only put events into
 * queues; Update empties them each frame, with bootloader events first, and then opens a dialog
 * for the next waiting device, giving bootloader devices priority. The static
 * _currentlyUpdatingDeviceArgs acts as the single active slot: while it is set, no other device
 * dialog opens and the automatic application update dialog waits. After a regular device is
 * updated and connects again, device data saved before the update is written back by coroutines,
 * and only then is the slot cleared.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Humanizer;
using MenuHandling;
using MenuHandling.DialogBoxes;
using Optimization;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareUpdateDeviceDataHolders;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace ServicesAndManagers
{
    /// <summary>
    /// Singleton MonoBehaviour. Static members hold the queues and update state, and static helpers
    /// reach serialized strings through Instance, so one instance must exist before devices are
    /// processed.
    /// </summary>
    public class SoftwareUpdateManager : SingletonMonoBehaviour<SoftwareUpdateManager>
    {
        /// <summary>
        /// Links the event args of a waiting device to the firmware version it should end up with.
        /// IsBootloaderDevice is set only for entries made in HandleBootloaderDeviceAdded.
        /// </summary>
        private class DeviceToUpdate
        {
            public IFirmwareVersion ExpectedFirmwareVersion;
            public DeviceChangedEventArgs DeviceArgs;
            public bool IsBootloaderDevice;
        }

        /// <summary>
        /// Raised once from Update, on the first frame in which SoftwareUpdateService reports
        /// Initialized.
        /// </summary>
        public event EventHandler SoftwareUpdateServiceInitializedEvent;
        
        /// <summary>
        /// Keyed by serial number, with at most one entry per serial because a repeat Added event
        /// replaces the entry. After each change the list is re-sorted so that its first entry gets
        /// the next dialog.
        /// </summary>
        private static List<KeyValuePair<string, DeviceToUpdate>> DevicesToUpdate = new();
        /// <summary>
        /// Keyed by deviceId. While this list has entries they are handled before DevicesToUpdate,
        /// and an open regular-device dialog is closed to make room for them.
        /// </summary>
        private static List<KeyValuePair<int, DeviceToUpdate>> BootloaderDevicesToUpdate = new();
        /// <summary>
        /// The device whose dialog or update is in progress. For a regular device it stays set
        /// after OK until the device reconnects and its data has been restored, so that
        /// HandleDeviceAdded can recognise the device coming back.
        /// </summary>
        private static DeviceToUpdate _currentlyUpdatingDeviceArgs;
        private static DeviceToUpdate _currentlyUpdatingBootloaderDeviceArgs;
        /// <summary>
        /// Device settings read before a regular update. The value depends on the device type and
        /// may be null, which is why every use is null-conditional. It is cleared whenever the
        /// active slot is freed.
        /// </summary>
        private static IFirmwareUpdateDeviceData _currentlyUpdatingDeviceUpdateData;
        /// <summary>
        /// True while CO_ApplyDataToDevice is running.
        /// CO_ReactOrConvertFromOldFirmwareAfterDataUpdate waits on it, and HandleDeviceAdded will
        /// not start a second restore while it is set.
        /// </summary>
        private static bool _applyingDeviceUpdateData;
        /// <summary>
        /// Event handlers only enqueue into these queues. All list changes and dialogs happen
        /// later, in Update.
        /// </summary>
        private static readonly ConcurrentQueue<DeviceChangedEventArgs> DeviceChangedEventArgsIncoming = new();
        private static readonly ConcurrentQueue<DeviceChangedEventArgs> BootloaderDeviceChangedEventArgsIncoming = new();
        
        /// <summary>
        /// In the editor, device and application update dialogs appear only when this is on. Built
        /// players always show them.
        /// </summary>
        [SerializeField] private bool testUpdateDialogs;
        /// <summary>
        /// Used only in the editor. Each override string is passed to Version.Parse by
        /// GetExpectedFirmwareVersion.
        /// </summary>
        [SerializeField] private bool useFirmwareVersionOverrides;
        [SerializeField] private SerializableKeyValuePair<SimDeviceType, string>[] expectedFirmwareVersionOverrides;
        [SerializeField] private LocalizedString firmwareUnsupportedOldTitle;
        [SerializeField] private LocalizedString firmwareUnsupportedOldText;
        [SerializeField] private LocalizedString firmwareUnsupportedOldNotUpdatableText;
        [SerializeField] private LocalizedString firmwareUnsupportedNewTitle;
        [SerializeField] private LocalizedString firmwareUnsupportedNewText;
        [SerializeField] private LocalizedString firmwareUpdateOkButtonText;
        [SerializeField] private LocalizedString firmwareUpdateCancelButtonText;
        [SerializeField] private LocalizedString firmwareNewUpdateAvailableText;
        [SerializeField] private LocalizedString firmwareUpdateTitle;
        [SerializeField] private LocalizedString firmwareUpdateDialogText;
        [SerializeField] private LocalizedString bootloaderDeviceDialogTitle;
        [SerializeField] private LocalizedString bootloaderDeviceDialogText;
        [SerializeField] private LocalizedString bootloaderDeviceUnupdateableTitle;
        [SerializeField] private LocalizedString bootloaderDeviceUnupdateableText;
        [SerializeField] private LocalizedString firmwareUpdateDataInputLockerText;
        [SerializeField] private LocalizedString firmwareUpdateDataErrorDialogText;
        [SerializeField] private LocalizedString firmwareUpdateDataErrorDialogTitle;
        [SerializeField] private Button softwareUpdateButton;
        [SerializeField] private LocalizedString softwareUpdateDialogTitle;
        [SerializeField] private LocalizedString softwareUpdateDialogText;
        [SerializeField] private LocalizedString softwareUpdateOkButtonText;
        [SerializeField] private LocalizedString softwareUpdateCancelButtonText;
        [SerializeField] private List<string> softwareUpdateInfoList;
        [SerializeField] private LocalizedString softwareUpdateReadyButtonText;
        [SerializeField] private LocalizedString softwareUpdateDownloading;
        [SerializeField] private LocalizedString softwareUpdateReadyDialogTitle;
        [SerializeField] private LocalizedString softwareUpdateReadyDialogText;
        [SerializeField] private LocalizedString softwareUpdateReadyOkButtonText;
        [SerializeField] private LocalizedString softwareUpdateReadyCancelButtonText;
        [SerializeField] private TextMeshProUGUI textUpdateButton;
        [SerializeField] private TextMeshProUGUI textUpdateVersionNumber;
        [SerializeField] private LocalizedString softwareDownloadFailedTitle;
        [SerializeField] private LocalizedString softwareDownloadFailedText;
        
        /// <summary>
        /// Online version seen at the end of the last completed check. A later check that finds the
        /// same online version stops at once.
        /// </summary>
        private Version _newestVersionLastCheck;
        /// <summary>
        /// Set by the SoftwareVersionChecked handler and consumed in Update, which restarts
        /// CheckSoftwareUpdateState.
        /// </summary>
        private bool _softwareVersionCheckEventOccured;
        private bool _checkSoftwareUpdateStateRoutineRunning;

        /// <summary>
        /// The dialog spawned most recently. DestroyCurrentDialog destroys it and frees the device
        /// slot.
        /// </summary>
        private UIBuilderFrame currentDialog;
        /// <summary>
        /// Returned when the download starts, and run by the OK button of the install dialog.
        /// </summary>
        private Action updateCompletedAction;
        /// <summary>
        /// Set by the progress callback when the download finishes and reset in
        /// UpdateDownloadComplete. This turns a completion report into a single install dialog
        /// shown from Update.
        /// </summary>
        private bool updateDownloadProcessCompleted;
        /// <summary>
        /// Stays true once the download has finished, so later clicks on the update button open the
        /// install dialog instead of downloading again.
        /// </summary>
        private bool updateDownloaded;
        /// <summary>
        /// Localized once in Start so the progress callback can build its label without resolving a
        /// LocalizedString each time.
        /// </summary>
        private static string updateDownloadingString;
        private bool invokedSoftwareUpdateServiceInitEvent;

        /// <summary>
        /// Set by the download failure callback; Update shows the failure dialog and then resets
        /// it.
        /// </summary>
        private bool _updateDownloadFailed;

        private void Awake()
        {
            // Subscribing here, before Start, lets events raised early be queued. They are
            // processed only once the update service is initialized.
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceAddedEvent;
            GlobalDeviceManager.BootloaderDeviceAddedEvent += OnBootloaderDeviceAddedEvent;
            // Hidden until CheckSoftwareUpdateState finds that the application is outdated.
            softwareUpdateButton.gameObject.SetActive(false);

        }

        private void Start()
        {
            // The coroutine waits for initialization by itself. Later version-check events start
            // it again through _softwareVersionCheckEventOccured.
            StartCoroutine(CheckSoftwareUpdateState());
            SoftwareUpdateService.EventHandlerSoftwareVersionChecked += delegate { _softwareVersionCheckEventOccured = true; };
            updateDownloadingString = softwareUpdateDownloading.GetLocalizedString();
        }

        private static void OnDeviceAddedEvent( object sender, DeviceChangedEventArgs args )
        {
            // Only enqueues the event; HandleDeviceAdded or HandleDeviceRemoved deals with it on a
            // later Update.
            DeviceChangedEventArgsIncoming.Enqueue( args );
        }

        private static void OnBootloaderDeviceAddedEvent(object sender, DeviceChangedEventArgs args)
        {
            BootloaderDeviceChangedEventArgsIncoming.Enqueue(args);
        }

        /// <summary>
        /// Builds Added event args from a device that is already connected and enqueues them. The
        /// device then goes through the same HandleDeviceAdded checks and gets a dialog only if its
        /// version state qualifies.
        /// </summary>
        public static void UpdateDeviceFirmware(RenroTorDevice device)
        {
            var deviceChangedEventArgs = new DeviceChangedEventArgs
            {
                eventType = DeviceChangedEventType.Added,
                deviceIdentifier = device.GetDeviceIdentifier(),
                deviceId = device.GetDeviceHashId(),
                deviceName = device.GetDeviceName(),
                serialNumber = device.SerialNumber,
                firmwareVersion = device.FirmwareVersion,
                firmwareIdentifiers = device.GetFirmwareIdentifiers()
            };
            DeviceChangedEventArgsIncoming.Enqueue(deviceChangedEventArgs);
        }

        private void Update()
        {
            // Raised once. The flag stops it from firing again on later frames.
            if (SoftwareUpdateService.Initialized && !invokedSoftwareUpdateServiceInitEvent)
            {
                invokedSoftwareUpdateServiceInitEvent = true;
                OnSoftwareUpdateServiceInitializedEvent();
            }

            // Until the service is initialized, nothing below runs and both queues keep growing.
            if (!SoftwareUpdateService.Initialized)
            {
                return;
            }
            
            // While graphics updates are not needed, all processing is paused. Queued events and
            // download flags are dealt with once the flag clears.
            if (GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }
            
            if (_softwareVersionCheckEventOccured)
            {
                _softwareVersionCheckEventOccured = false;
                StartCoroutine( CheckSoftwareUpdateState() );
            }

            // Bootloader events are drained before regular ones so that SpawnDialogForNextDevice
            // sees both lists up to date in the same frame.
            while (BootloaderDeviceChangedEventArgsIncoming.Count != 0)
            {
                if (!BootloaderDeviceChangedEventArgsIncoming.TryDequeue(out var args))
                {
                    // A failed dequeue ends the whole Update for this frame, so dialogs and
                    // download flags wait until the next frame.
                    return;
                }
            
                switch (args.eventType)
                {
                    case DeviceChangedEventType.Added:
                        HandleBootloaderDeviceAdded(args);
                        break;
                
                    case DeviceChangedEventType.Removed:
                        HandleBootloaderDeviceRemoved(args);
                        break;

                    default:
                        // An unknown event type throws here, while the regular queue below ignores
                        // unknown types.
                        throw new ArgumentOutOfRangeException();
                }
            }

            while ( DeviceChangedEventArgsIncoming.Count != 0 )
            {
                if ( !DeviceChangedEventArgsIncoming.TryDequeue( out var args ) )
                {
                    return;
                }

                switch ( args.eventType )
                {
                    case DeviceChangedEventType.Added:
                        HandleDeviceAdded( args );
                        break;

                    case DeviceChangedEventType.Removed:
                        HandleDeviceRemoved( args );
                        break;
                }
            }

            // No new device dialog opens while a firmware update is being written.
            if (!SoftwareUpdateService.IsUpdatingFirmware)
            {
                SpawnDialogForNextDevice();
            }

            // Download callbacks only set flags. The dialogs they lead to are opened from here.
            if (updateDownloadProcessCompleted)
            {
                SetSoftwareUpdateButtonText();
                UpdateDownloadComplete();
            }

            if (_updateDownloadFailed)
            {
                SpawnUpdateFailedDialog();
                _updateDownloadFailed = false;
            }
        }

        private void SpawnUpdateFailedDialog()
        {
            // The confirm action is empty; the dialog is only a notice.
            DialogBoxHandler.SpawnConfirmationDialogAsync( softwareDownloadFailedTitle.GetLocalizedString(),
                softwareDownloadFailedText.GetLocalizedString(), delegate { });

            // Hides the download progress UI that DownloadAndInstallNewestVersion showed.
            UpdateUIHandler.LoadingUIState(false);
        }

        private void SpawnDialogForNextDevice()
        {
            // A regular-device dialog gives way to waiting bootloader devices. Its entry stays in
            // DevicesToUpdate, because entries are removed only by the dialog buttons, so it is
            // offered again later.
            if (_currentlyUpdatingDeviceArgs != null && !_currentlyUpdatingDeviceArgs.IsBootloaderDevice && BootloaderDevicesToUpdate.Count != 0)
            {
                DestroyCurrentDialog();
            }
            else if (_currentlyUpdatingDeviceArgs != null || (DevicesToUpdate.Count == 0 && BootloaderDevicesToUpdate.Count == 0))
            {
                return;
            }
            
            if (BootloaderDevicesToUpdate.Count != 0)
            {
                SpawnDialogForBootloaderDevice();
            }
            else
            {
                SpawnDialogForRenroTorDevice();
            }
        }

        private void SpawnDialogForRenroTorDevice()
        {
            // After the sort in HandleDeviceAdded, the first entry is the one with the highest
            // UpdateState value.
            var selectedDevice = DevicesToUpdate.First();
            var deviceToUpdate = selectedDevice.Value;
            if (_currentlyUpdatingDeviceArgs != null && _currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber == deviceToUpdate.DeviceArgs.serialNumber)
            {
                return;
            }
            _currentlyUpdatingDeviceArgs = deviceToUpdate;
            // Captures the device's current settings and old firmware version now, before any
            // update, so they can be written back after the device reconnects.
            _currentlyUpdatingDeviceUpdateData = FirmwareUpdateDeviceData.GetDeviceDataObject(deviceToUpdate.DeviceArgs.deviceIdentifier.DeviceType);
            var connectedDevice = GlobalDeviceManager.ConnectedMelteNo[deviceToUpdate.DeviceArgs.deviceId];
            _currentlyUpdatingDeviceUpdateData?.SetOldFirmwareVersion(connectedDevice.FirmwareVersion);
            _currentlyUpdatingDeviceUpdateData?.GetDataFromDevice(connectedDevice);

            // The state comes from the firmware version in the queued event args. Unsupported
            // versions get their own dialogs, and the entry is removed through the callback passed
            // in.
            var updateState = deviceToUpdate.DeviceArgs.firmwareVersion.UpdateState;
            switch (updateState)
            {
                case UpdateState.UnsupportedTooNew:
                case UpdateState.UnsupportedTooOld:
                    HandleUnsupportedDeviceFirmware(deviceToUpdate, () => DevicesToUpdate.Remove(selectedDevice));
                    return;
            }

            // In the editor, without testUpdateDialogs, the entry is dropped without showing a
            // dialog.
            if (!Application.isEditor || SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.testUpdateDialogs)
            {
                var simDeviceName = LocalizationStringManager.GetSimDeviceTypeLocalizedString(_currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.DeviceType);
                // Arguments must be set before GetLocalizedString so the placeholders take the
                // device's localized name.
                firmwareUpdateOkButtonText.Arguments = new List<object> {simDeviceName};
                firmwareUpdateTitle.Arguments = new List<object> {simDeviceName};
                
                // On OK, the saved data is exported, the entry is removed and the update starts.
                // The slot stays set so the reconnecting device can be matched. Cancel removes the
                // entry and frees the slot.
                currentDialog = DialogBoxHandler.SpawnUserAskDialog( firmwareUpdateTitle.GetLocalizedString(),
                firmwareUpdateDialogText.GetLocalizedString(simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture)),
                delegate
                {
                    _currentlyUpdatingDeviceUpdateData?.ExportDeviceData(connectedDevice);
                    DevicesToUpdate.Remove(selectedDevice);
                    connectedDevice.UpdateFirmware();
                }, firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText, delegate
                {
                    RemoveCurrentDeviceFromUpdateList(() => DevicesToUpdate.Remove(selectedDevice));
                } );
            }
            else if (Application.isEditor && !SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.testUpdateDialogs)
            {
                //Only called when testing dialogs is disabled in unity editor.
                _currentlyUpdatingDeviceArgs = null;
                DevicesToUpdate.Remove(selectedDevice);
            }
        }

        private void SpawnDialogForBootloaderDevice()
        {
            // Bootloader entries are taken in the order they were added, because this list is
            // never sorted.
            var selectedDevice = BootloaderDevicesToUpdate.First();
            var deviceToUpdate = selectedDevice.Value;
            // The slot is taken before the checks so that the error path and the not-updateable
            // path can free it through RemoveCurrentDeviceFromUpdateList.
            _currentlyUpdatingDeviceArgs = deviceToUpdate;

            // Without an expected version, the entry is logged and dropped, and no dialog is
            // shown.
            if (deviceToUpdate.ExpectedFirmwareVersion == null)
            {
                ErrorInformer.AddErrorMessage("No expected firmware could be found! There may be a file missing for this RaceHub version.");
                RemoveCurrentDeviceFromUpdateList(() => BootloaderDevicesToUpdate.Remove(selectedDevice));
                return;
            }

            string simDeviceName;
            
            var updateState = deviceToUpdate.ExpectedFirmwareVersion.UpdateState;
            // An unsupported version stops here only if it cannot be updated. Updateable
            // unsupported versions go on to the normal bootloader dialog.
            if (updateState is UpdateState.UnsupportedTooNew or UpdateState.UnsupportedTooOld)
            {
                if (!deviceToUpdate.ExpectedFirmwareVersion.Updateable)
                {
                    HandleBootloaderDeviceNotUpdateable(deviceToUpdate, () => BootloaderDevicesToUpdate.Remove(selectedDevice));
                    return;
                }
            }
            
            switch (_currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.DeviceType)
            {
                case SimDeviceType.GearShifter:
                case SimDeviceType.Handbrake:
                    //Currently need to do this because the bootloaders of both are identical
                    simDeviceName = LocalizationStringManager.GetSimDeviceTypeLocalizedString(SimDeviceType.Handbrake) +
                                    " / " + LocalizationStringManager.GetSimDeviceTypeLocalizedString(SimDeviceType.GearShifter);
                    break;

                default:
                    simDeviceName = LocalizationStringManager.GetSimDeviceTypeLocalizedString(_currentlyUpdatingDeviceArgs
                        .DeviceArgs.deviceIdentifier.DeviceType);
                    break;
            }
            
            // The device name fills the OK button placeholder. For a gear shifter or handbrake it
            // is the combined name built above.
            firmwareUpdateOkButtonText.Arguments = new List<object> {simDeviceName};
            // OK removes the entry, publishes true for the main menu control, starts the
            // bootloader update and destroys the dialog, which frees the slot, so no data restore
            // follows. Cancel removes the entry and frees the slot.
            currentDialog = DialogBoxHandler.SpawnUserAskDialog( bootloaderDeviceDialogTitle.GetLocalizedString(simDeviceName),
                bootloaderDeviceDialogText.GetLocalizedString(simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture)),
                delegate
                {
                    BootloaderDevicesToUpdate.Remove(selectedDevice);
                    UIBus.PublishControlValue(UIIdentifier.MainMenuMenu, true);
                    GlobalDeviceManager.BootloaderDevices[deviceToUpdate.DeviceArgs.deviceId].UpdateFirmware();
                    DestroyCurrentDialog();
                 }, firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText, delegate
                {
                    BootloaderDevicesToUpdate.Remove(selectedDevice);
                    _currentlyUpdatingDeviceArgs = null;
                } );
        }

        private static void HandleDeviceAdded( DeviceChangedEventArgs args )
        {
            // Events without a firmware version are ignored completely, including for restore.
            if (args.firmwareVersion == null)
            {
                return;
            }
                
            // Looked up for every added device, also when a restore follows. Outside the editor
            // the lookup may also start an online version check.
            var expectedFirmwareVersion = GetExpectedFirmwareVersion(args);
            
            
            //If device was currently updating and fw update worked, load DeviceUpdateData settings back onto device.
            if (IsCurrentlyUpdatingDevice(args) && !_applyingDeviceUpdateData)
            {
                UpdateDeviceDataAfterFwUpdate(args, expectedFirmwareVersion);
            }

            // The device is queued if its firmware or bootloader version is outdated or
            // unsupported. When debugging, every device with a firmware version is queued.
            if ( args.firmwareVersion?.UpdateState is UpdateState.OutDated or UpdateState.UnsupportedTooNew 
                                                 or UpdateState.UnsupportedTooOld ||
                 args.bootloaderVersion?.UpdateState is UpdateState.OutDated or UpdateState.UnsupportedTooNew or UpdateState.UnsupportedTooOld 
                 || DebugManager.IsDebugging )
            {
                // Displays that report RequiresWheel are never queued.
                if (args.deviceIdentifier.DeviceType == SimDeviceType.Display && ((RenroTorDisplay)GlobalDeviceManager.ConnectedMelteNo[args.deviceId]).RequiresWheel)
                {
                    return;
                }

                var sswiDataObj = new DeviceToUpdate
                {
                    ExpectedFirmwareVersion = expectedFirmwareVersion,
                    DeviceArgs = args
                };
                var oldDeviceVersionPair =
                    DevicesToUpdate.FirstOrDefault(x => x.Key == args.serialNumber);
                var newDeviceVersionPair =
                    new KeyValuePair<string, DeviceToUpdate>(args.serialNumber, sswiDataObj);
                // FirstOrDefault returns a default pair, with null key and value, when the serial
                // is not present, so comparing with an empty pair tells whether an entry already
                // exists.
                if ( !oldDeviceVersionPair.Equals( new KeyValuePair<string, DeviceToUpdate>() ) )
                {
                    //It does contain it! Replace the key and value with the new version in the list.
                    DevicesToUpdate[ DevicesToUpdate.IndexOf( oldDeviceVersionPair ) ] = newDeviceVersionPair;
                }
                else
                {
                    DevicesToUpdate.Add( newDeviceVersionPair );
                }

                // Sorted by the numeric value of UpdateState, highest first. The sorted copy
                // replaces the static list.
                DevicesToUpdate = DevicesToUpdate.OrderByDescending( x => x.Value.DeviceArgs.firmwareVersion.UpdateState ).ToList();
            }
        }
        
        private static void UpdateDeviceDataAfterFwUpdate(DeviceChangedEventArgs args, IFirmwareVersion expectedFirmwareVersion)
        {
            // A version mismatch is only logged. The restore still runs.
            if (!CheckIfDeviceHasBeenUpdated(args))
            {
                ErrorInformer.AddErrorMessage(
                    $"Device was not updated correctly. Expected firmware version is {expectedFirmwareVersion.PresentableString}, but device has {args.firmwareVersion.PresentableString}");
            }
            
            var device = GlobalDeviceManager.ConnectedMelteNo[args.deviceId];
            _applyingDeviceUpdateData = false;
            
            // Settings are written back only if data was captured, the device IDs match and the
            // stored data differs from what the device now reports.
            if (IsDeviceUpdateDataApplicationNeeded(device))
            {
                _applyingDeviceUpdateData = true;
                var deviceIdentifier = device.GetDeviceIdentifier();
                // The input-locker text and the error dialog strings are localized with the device
                // type name, and then passed to the data holder's coroutine.
                var dialogLocked = SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateDataInputLockerText.GetLocalizedString(LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceIdentifier.DeviceType));
                var dialogErrorTitle = SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateDataErrorDialogTitle.GetLocalizedString();
                var dialogErrorMessage = SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateDataErrorDialogText.GetLocalizedString(LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceIdentifier.DeviceType));

                ErrorInformer.AddMessage("Applying data after firmware update to " + device.GetDeviceName() + " serial num: " + device.SerialNumber);
                
                // On failure the input locker is turned off and an error is logged. In both cases
                // the flag is cleared, which releases
                // CO_ReactOrConvertFromOldFirmwareAfterDataUpdate.
                SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.StartCoroutine(_currentlyUpdatingDeviceUpdateData.CO_ApplyDataToDevice(device, dialogLocked,dialogErrorTitle, dialogErrorMessage, success =>
                {
                    if (!success)
                    {
                        InputLockerManager.DisableInputLocker();
                        ErrorInformer.AddErrorMessage(
                            $"Failed to apply data to updated device of type {args.deviceIdentifier.DeviceType}");
                    }
                    else
                    {
                        ErrorInformer.AddMessage(
                            $"Applied firmware update data to device of type {args.deviceIdentifier.DeviceType}");
                    }

                    _applyingDeviceUpdateData = false;
                }));
            }
            
            // Started even when no restore is needed. The coroutine then continues at once because
            // the flag is false.
            SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.StartCoroutine(CO_ReactOrConvertFromOldFirmwareAfterDataUpdate(device));
        }

        private static IEnumerator CO_ReactOrConvertFromOldFirmwareAfterDataUpdate(RenroTorDevice device)
        {
            // Runs after the restore so that conversion from the old firmware sees the restored
            // settings.
            yield return new WaitWhile(() => _applyingDeviceUpdateData);

            if (_currentlyUpdatingDeviceUpdateData != null)
            {
                yield return SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.StartCoroutine(_currentlyUpdatingDeviceUpdateData
                    .CO_ReactOrConvertFromOldFirmware(device));
            }
            
            // This is where the slot is freed after a regular update, which lets
            // SpawnDialogForNextDevice go on to the next device.
            _currentlyUpdatingDeviceUpdateData = null;
            _currentlyUpdatingDeviceArgs = null;
        }

        private void DestroyCurrentDialog()
        {
            // With no dialog open, nothing is cleared, including the slot.
            if (currentDialog == null)
            {
                return;
            }
            
            Destroy( currentDialog.gameObject );
            _currentlyUpdatingDeviceUpdateData = null;
            _currentlyUpdatingDeviceArgs = null;
        }

        private void HandleDeviceRemoved( DeviceChangedEventArgs args )
        {
            // Removal matches by serial number, because that is the key used in DevicesToUpdate.
            var oldDeviceVersionPair = DevicesToUpdate.FirstOrDefault(x => x.Key == args.serialNumber);
            if ( !oldDeviceVersionPair.Equals( new KeyValuePair<string, DeviceToUpdate>() ) )
            {
                DevicesToUpdate.Remove( oldDeviceVersionPair );
            }
            
            //Is the currently updating device removed? Destroy the current dialog.
            if (args.deviceId == _currentlyUpdatingDeviceArgs?.DeviceArgs.deviceId)
            {
                DestroyCurrentDialog();
            }
        }
        
        /// <summary>
        /// Matches on device identifier and serial number, not on deviceId.
        /// </summary>
        private static bool IsCurrentlyUpdatingDevice(DeviceChangedEventArgs args)
        {
            return _currentlyUpdatingDeviceArgs != null && _currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.Equals( args.deviceIdentifier ) && _currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber.Equals( args.serialNumber );
        }

        /// <summary>
        /// Public, so other code can ask whether captured data is waiting to be written back.
        /// suppressWarnings is passed on to DeviceIdsMatch.
        /// </summary>
        public static bool IsDeviceUpdateDataApplicationNeeded(RenroTorDevice device, bool suppressWarnings = false)
        {
            return _currentlyUpdatingDeviceUpdateData != null 
                   && _currentlyUpdatingDeviceUpdateData.DeviceIdsMatch(device, suppressWarnings) 
                   && _currentlyUpdatingDeviceUpdateData.DeviceDataIsDifferent(device);
        }

        private void HandleBootloaderDeviceAdded(DeviceChangedEventArgs args)
        {
            var expectedFirmwareVersion = GetExpectedFirmwareVersion(args);
            
            var deviceToUpdate = new DeviceToUpdate
            {
                ExpectedFirmwareVersion = expectedFirmwareVersion,
                DeviceArgs = args,
                IsBootloaderDevice = true
            };
            
            // Events for devices that are not registered as bootloader devices, or that have their
            // unsafe flag set, are ignored.
            if (!GlobalDeviceManager.BootloaderDevices.TryGetValue(args.deviceId, out RenroTorBootloaderDevice device))
            {
                return;
            }
            
            if (device.GetUnsafeFlag())
            {
                return;
            }
            
            // Unlike regular devices, bootloader devices are queued whatever their version state
            // and are keyed by deviceId. A repeat event replaces the existing entry.
            var oldDeviceVersionPair =
                BootloaderDevicesToUpdate.FirstOrDefault(x => x.Key == args.deviceId);
            var newDeviceVersionPair =
                new KeyValuePair<int, DeviceToUpdate>(args.deviceId, deviceToUpdate);
            if (!oldDeviceVersionPair.Equals(new KeyValuePair<int, DeviceToUpdate>()))
            {
                BootloaderDevicesToUpdate[BootloaderDevicesToUpdate.IndexOf(oldDeviceVersionPair)] = newDeviceVersionPair;
            }
            else
            {
                BootloaderDevicesToUpdate.Add(newDeviceVersionPair);
            }
        }

        private void HandleBootloaderDeviceRemoved(DeviceChangedEventArgs args)
        {
            var oldDeviceVersionPair = BootloaderDevicesToUpdate.FirstOrDefault(x => x.Key == args.deviceId);
            if (!oldDeviceVersionPair.Equals(new KeyValuePair<int, DeviceToUpdate>()))
            {
                BootloaderDevicesToUpdate.Remove(oldDeviceVersionPair);
            }
            
            //Is the currently updating device removed? Destroy the current dialog.
            if (args.deviceId == _currentlyUpdatingDeviceArgs?.DeviceArgs.deviceId)
            {
                DestroyCurrentDialog();
            }
        }

        private void HandleUnsupportedDeviceFirmware( DeviceToUpdate deviceToUpdate, Action actionRemoveDeviceFromList )
        {
            var simDeviceName = LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceToUpdate.DeviceArgs.deviceIdentifier.DeviceType);
            // Re-reads the live device. If it has gone, the entry is dropped and the slot freed
            // without a dialog.
            if (!GlobalDeviceManager.ConnectedMelteNo.TryGetValue(deviceToUpdate.DeviceArgs.deviceId, out var device))
            {
                RemoveCurrentDeviceFromUpdateList( actionRemoveDeviceFromList );
                return;
            }
            var firmwareVersion = device.FirmwareVersion;
            
            _currentlyUpdatingDeviceArgs = deviceToUpdate;
            
            // Three outcomes. Too old but updateable asks to update. Too old and not updateable
            // shows a notice. Any other state, which from the caller means too new, shows the
            // too-new notice.
            if (firmwareVersion.UpdateState == UpdateState.UnsupportedTooOld && firmwareVersion.Updateable)
            {
                // An empty argument clears the device-name placeholder of the shared OK button
                // string, which other dialogs fill with a name.
                SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateOkButtonText.Arguments = new List<object> { string.Empty };
                var unsupportedOldText = SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedOldText.GetLocalizedString(
                   simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture));
                currentDialog = DialogBoxHandler.SpawnUserAskDialog( SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedOldTitle.GetLocalizedString(
                                                                        simDeviceName),
                    unsupportedOldText,
                    delegate
                    {
                        // Same order as the normal update: export the saved data, remove the
                        // entry, then start the update while the slot stays set.
                        _currentlyUpdatingDeviceUpdateData?.ExportDeviceData(GlobalDeviceManager.ConnectedMelteNo[deviceToUpdate.DeviceArgs.deviceId]);
                        actionRemoveDeviceFromList();
                        device.UpdateFirmware();
                    }, SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateOkButtonText, SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUpdateCancelButtonText, delegate
                    {
                        RemoveCurrentDeviceFromUpdateList( actionRemoveDeviceFromList );
                    } );
            }
            else if ( firmwareVersion.UpdateState == UpdateState.UnsupportedTooOld && !firmwareVersion.Updateable)
            {
                currentDialog = DialogBoxHandler.SpawnConfirmationDialog( SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedOldTitle.GetLocalizedString(
                        simDeviceName),
                    SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedOldNotUpdatableText.GetLocalizedString(
                        simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture)),
                                                    "Ok",
                    delegate
                    {
                        RemoveCurrentDeviceFromUpdateList( actionRemoveDeviceFromList );
                    } );
            }
            else
            {
                currentDialog = DialogBoxHandler.SpawnConfirmationDialog( SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedNewTitle.GetLocalizedString(
                                                        simDeviceName),
                    SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.firmwareUnsupportedNewText.GetLocalizedString(
                        simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture)),
                                "Ok",
                    delegate
                    {
                        RemoveCurrentDeviceFromUpdateList( actionRemoveDeviceFromList );
                    } );
            }
        }

        private void HandleBootloaderDeviceNotUpdateable(DeviceToUpdate deviceToUpdate, Action removeDeviceFromList)
        {
            // Only bootloader entries get this dialog. For any other entry the method returns
            // without showing one.
            if (!deviceToUpdate.IsBootloaderDevice)
            {
                return;
            }
            
            var simDeviceName = LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceToUpdate.DeviceArgs.deviceIdentifier.DeviceType);
            currentDialog = DialogBoxHandler.SpawnConfirmationDialog( bootloaderDeviceUnupdateableTitle.GetLocalizedString(
                    simDeviceName),
                bootloaderDeviceUnupdateableText.GetLocalizedString(
                    simDeviceName.Singularize().ToLower(CultureInfo.InvariantCulture)),
                "Ok",
                delegate
                {
                    RemoveCurrentDeviceFromUpdateList( removeDeviceFromList );
                } );
        }

        private static void RemoveCurrentDeviceFromUpdateList(Action actionRemoveDeviceFromList)
        {
            // The removal callback runs first. Freeing both fields afterwards lets the next Update
            // open a dialog for the next waiting device.
            actionRemoveDeviceFromList();
            _currentlyUpdatingDeviceUpdateData = null;
            _currentlyUpdatingDeviceArgs = null;
        }

        private static IFirmwareVersion GetExpectedFirmwareVersion(DeviceChangedEventArgs args)
        {
            IFirmwareVersion expectedFirmwareVersion;
            // In the editor, the first override whose device type matches is parsed, for example
            // "1.2.3" becomes Version 1.2.3. If none matches, a null version is wrapped.
            if (Application.isEditor && SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.useFirmwareVersionOverrides)
            {
                Version overrideFirmwareVersion = null;
                foreach (var fwOverridePair in SingletonMonoBehaviour<SoftwareUpdateManager>.Instance.expectedFirmwareVersionOverrides)
                {
                    if (fwOverridePair.Key == args.deviceIdentifier.DeviceType)
                    {
                        overrideFirmwareVersion = Version.Parse(fwOverridePair.Value);
                        break;
                    }
                }

                expectedFirmwareVersion = new VersionBasedFirmwareVersion(overrideFirmwareVersion);
            }
            else
            {
                expectedFirmwareVersion = SoftwareUpdateService.GetNewestFirmwareVersion(args.firmwareIdentifiers);
                // The online comparison runs only when the exact type is
                // VersionBasedFirmwareVersion.
                if (expectedFirmwareVersion?.GetType() == typeof(VersionBasedFirmwareVersion))
                {
                    SoftwareUpdateService.CheckFirmwareVersionVsOnline(args.firmwareIdentifiers, (VersionBasedFirmwareVersion)expectedFirmwareVersion);
                }
                
            }

            return expectedFirmwareVersion;
        }
        private static bool CheckIfDeviceHasBeenUpdated(DeviceChangedEventArgs args )
        {
            // Reads the slot without a null check, so callers must have confirmed through
            // IsCurrentlyUpdatingDevice that it is set.
            if (!_currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber.Equals(args.serialNumber))
            {
                ErrorInformer.AddErrorMessage("Tried checking for whether a device that shouldn't be updating has been updated.");
                return false;
            }
                
            //Device returned the expected firmware version
            return args.firmwareVersion.Equals(_currentlyUpdatingDeviceArgs.ExpectedFirmwareVersion);
        }

        public IEnumerator CheckSoftwareUpdateState()
        {
            // Polls once per frame until the service is initialized.
            while (!SoftwareUpdateService.Initialized)
            {
                yield return new WaitForEndOfFrame();
            }
            
            // && binds tighter than ||, so the check stops if the online version equals the last
            // checked one, or if another run is active. For example, a last check of 2.0 and an
            // online version of 2.0 skip it.
            if (_newestVersionLastCheck != null && _newestVersionLastCheck == SoftwareUpdateService.OnlineVersion ||
                _checkSoftwareUpdateStateRoutineRunning)
            {
                yield break;
            }

            _checkSoftwareUpdateStateRoutineRunning = true;
            // Polls once a second until the service has decided the update state.
            while (SoftwareUpdateService.SoftwareUpdateState == UpdateState.NoState)
            {
                yield return new WaitForSeconds(1f);
            }

            if (SoftwareUpdateService.SoftwareUpdateState == UpdateState.OutDated)
            {
                ErrorInformer.AddMessage("Software is outdated. Notifying user about update being available.");
                SetSoftwareVersionText();
                softwareUpdateButton.gameObject.SetActive( true );
                softwareUpdateButton.onClick.AddListener(SpawnUpdateDialog);

                // The dialog opens on its own in builds, or in the editor with testUpdateDialogs
                // when nothing has been downloaded. It first waits until no device holds the slot.
                if (!Application.isEditor || (Application.isEditor && testUpdateDialogs && !updateDownloaded))
                {
                    while (_currentlyUpdatingDeviceArgs != null)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    SpawnUpdateDialog();
                }
            }

            // Recorded only at the end of a run that was not skipped, together with clearing the
            // running flag.
            _newestVersionLastCheck = SoftwareUpdateService.OnlineVersion;
            _checkSoftwareUpdateStateRoutineRunning = false;
        }

        private void SpawnUpdateDialog()
        {
            string changesList = SoftwareUpdateService._changelogCurrent;
            // Rebuilt on each call: a "Changelog" heading, an empty line, then one item per
            // changelog line. StringSplitOptions.None keeps blank lines.
            softwareUpdateInfoList.Clear();

            string[] changesListArray = changesList.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            softwareUpdateInfoList.Add("Changelog");
            softwareUpdateInfoList.Add(string.Empty);
            softwareUpdateInfoList.AddRange(changesListArray.ToList());

            // Once a download has finished, the button leads straight to the install dialog.
            if (!updateDownloaded)
            {
                currentDialog = DialogBoxHandler.SpawnUserAskDialog( softwareUpdateDialogTitle.GetLocalizedString(),
                softwareUpdateDialogText.GetLocalizedString(),
                delegate { DownloadAndInstallNewestVersion(); }, softwareUpdateOkButtonText,
                softwareUpdateCancelButtonText,
                null,
                softwareUpdateInfoList,
                false );
            }
            else
            {
                SpawnRaceHubInstallDialog();
            }
        }

        private void SetSoftwareVersionText()
        {
            textUpdateVersionNumber.text = SoftwareUpdateService.GetOnlineVersionPresentableString();
        }

        private void SetSoftwareUpdateButtonText()
        {
            textUpdateButton.text = softwareUpdateReadyButtonText.GetLocalizedString();
        }

        private void DownloadAndInstallNewestVersion()
        {
            InternetConnectionService.CheckInternetConnectionState();
            // Starts the download with progress and failure callbacks, and keeps the returned
            // action for the install dialog's OK button.
            updateCompletedAction = SoftwareUpdateService.DownloadAndInstallNewestVersion(UpdateDownloadUI, UpdateDownloadFailed);
            UpdateUIHandler.LoadingUIState(true);
            UpdateUIHandler.UpdateLoadingState(0, string.Empty, "");
        }

        private void UpdateDownloadUI(float progress, int bytesPerSecond, bool state)
        {
            // state true means the download finished; Update then shows the install dialog.
            if (state)
            {
                updateDownloadProcessCompleted = true;
                updateDownloaded = true;
            }

            string bytesPerSecondValue = string.Empty;

            // A negative rate shows no speed. The rate is divided by 1,000,000 with integer
            // division, so 2,500,000 gives "2 Mbps".
            if (bytesPerSecond >= 0)
            {
                bytesPerSecondValue = (bytesPerSecond / 1000000).ToString() + " Mbps";
            }

            // The "0%" format multiplies by 100 and rounds, so 0.456 gives " 46%".
            var progressString = " " + progress.ToString("0%");
            UpdateUIHandler.UpdateLoadingState(progress, updateDownloadingString + progressString, bytesPerSecondValue);
        }

        private void UpdateDownloadFailed()
        {
            _updateDownloadFailed = true;
        }
        
        private void UpdateDownloadComplete()
        {
            // Reset first, so the install dialog opens only once for each completed download.
            updateDownloadProcessCompleted = false;
            SpawnRaceHubInstallDialog();
        }

        private void SpawnRaceHubInstallDialog()
        {
            // OK runs the action returned when the download started. Cancel hides the loading UI
            // and logs the cancellation.
            currentDialog = DialogBoxHandler.SpawnUserAskDialog( softwareUpdateReadyDialogTitle,
                softwareUpdateReadyDialogText,
                softwareUpdateReadyOkButtonText,
                softwareUpdateReadyCancelButtonText,
                updateCompletedAction,
                delegate
                {
                    UpdateUIHandler.LoadingUIState(false);
                    ErrorInformer.AddMessage("Update cancelled by user.");
                } );
        }
        
        protected virtual void OnSoftwareUpdateServiceInitializedEvent()
        {
            // Virtual raiser; subclasses can override it to change how the event is raised.
            SoftwareUpdateServiceInitializedEvent?.Invoke( this, EventArgs.Empty );
        }
    }
}
