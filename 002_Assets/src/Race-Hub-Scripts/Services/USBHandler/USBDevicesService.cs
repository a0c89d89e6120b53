/*
 * Finds the USB devices the application supports and keeps the device manager's device set in step
 * with what is plugged in. A check first lists present device interfaces through SetupAPI and
 * matches each hardware id against the known PID/VID tables. It then compares the main interface
 * paths with existing Win32 devices by hash, discards devices that have gone, and opens file
 * handles for new ones before creating and initializing their instances. After that it scans
 * WinUSB bootloaders and WinUSB devices through WinUSBNet, and then the CAN devices reported by
 * registered wheelbases. Several static lists are shared by every instance and kept between
 * checks: registered wheelbases, known WinUSB devices, bootloader ids and WinUSB ids that failed
 * to open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Manager;

namespace Race_Hub_Scripts.Services.USBHandler
{
    /// <summary>
    /// The instance holds the per-type id tables and the throttle time. Most discovery state is
    /// static, so it is shared by all instances and kept from one check to the next.
    /// </summary>
    public class USBDeviceService : IUSBDeviceService
    {
        /// <summary>
        /// Interface class GUID passed to USBDevice.GetDevices when scanning for bootloaders; every
        /// WinUSBNet device found under it is checked against the bootloader PID/VID tables.
        /// </summary>
        private static readonly Guid AllWinUsbDevicesClassGuid = new Guid("{A5DCBF10-6530-11D2-901F-00C04FB951ED}");
        /// <summary>
        /// Hash keys of WinUSB device paths whose USBDevice constructor threw. Each failure's
        /// exception is logged only once, until that device opens successfully again.
        /// </summary>
        private static List<int> _inaccessibleWinUsbIds = new List<int>();

        /// <summary>
        /// Wheelbases registered through AddCanCapableWheelbase; DetectConnectedCanDevices walks
        /// this list on every USB check.
        /// </summary>
        private static List<RenroTorWheelbase> CanCapableWheelbases = new List<RenroTorWheelbase>();
        /// <summary>
        /// A single holder that SetDataFromUsbDeviceId overwrites for each enumerated interface, so
        /// its contents are only valid within one loop iteration.
        /// </summary>
        private static HidPidVidHolder pidVidHolderBeingChecked = new HidPidVidHolder();
        /// <summary>
        /// Hash ids of non-CAN bootloaders known before the current scan; DetectBootloaderDevices
        /// clears and rebuilds it each time.
        /// </summary>
        private static readonly List<int> existingBootloaderHashIds = new List<int>();
        /// <summary>
        /// A check requested less than 100 ms after the previous one is skipped and logged.
        /// </summary>
        private const int minTimeBetweenChecksMs = 100;

        /// <summary>
        /// Starts at MinValue so the first check always passes the throttle.
        /// </summary>
        private DateTime timeLastCheck = DateTime.MinValue;
        /// <summary>
        /// Per-type copy of the main ids and gamepad collection numbers, built in the constructor.
        /// CheckForPresentUSBDevicesAndGetPaths indexes it with every key of RenroTorDeviceIdsDict.
        /// A type added to that dictionary later has no entry here, so the indexer throws and the
        /// enumeration's catch ends the scan.
        /// </summary>
        private readonly Dictionary<Type, DeviceIds> usbDeviceIdStrings = new Dictionary<Type, DeviceIds>();
        /// <summary>
        /// How many times each unparseable hardware id has been seen; only the first sighting is
        /// logged.
        /// </summary>
        private readonly Dictionary<string, int> invalidUsbIdsDictionary = new Dictionary<string, int>();

        /// <summary>
        /// True while a background check runs. It blocks a second background check and makes
        /// synchronous checks return early.
        /// </summary>
        private bool _usbCheckTaskRunning = false;

        /// <summary>
        /// Scratch fields shared by FillUsbDeviceIdDictionaries and the matching loop in
        /// CheckForPresentUSBDevicesAndGetPaths; they hold only the entry currently being
        /// processed.
        /// </summary>
        private DeviceIdAndGamepadCollections deviceIdAndGamepadCollections;
        private DeviceIds deviceIds;

        public static bool IsCheckingForUsbDevices { get; private set; }

        public USBDeviceService()
        {
            FillUsbDeviceIdDictionaries();
        }

        /// <summary>
        /// Rebuilds usbDeviceIdStrings from GlobalDeviceManager.RenroTorDeviceIdsDict; the Clear
        /// makes repeated calls replace entries rather than merge with them.
        /// </summary>
        private void FillUsbDeviceIdDictionaries()
        {
            usbDeviceIdStrings.Clear();
            foreach (KeyValuePair<Type, DeviceIdAndGamepadCollections> pair in GlobalDeviceManager
                         .RenroTorDeviceIdsDict)
            {
                deviceIdAndGamepadCollections = pair.Value;
                deviceIds = new DeviceIds()
                {
                    MainIdStrings = new PidVidHolder[deviceIdAndGamepadCollections.deviceIds.Length]
                };
                // Entries are copied one by one into a new array. The matching loop later casts
                // every entry to HidPidVidHolder, so each table entry must be of that type.
                for (int i = 0; i < deviceIdAndGamepadCollections.deviceIds.Length; i++)
                {
                    deviceIds.MainIdStrings[i] = deviceIdAndGamepadCollections.deviceIds[i];
                }

                // DeviceIds must come with its gamepadCollectionNumbers collection already
                // created, because the code only adds to it.
                foreach (int collectionNumber in deviceIdAndGamepadCollections.gamepadCollectionNumbers)
                {
                    deviceIds.gamepadCollectionNumbers.Add(collectionNumber);
                }

                usbDeviceIdStrings[pair.Key] = deviceIds;
            }
        }

        /// <summary>
        /// Null is ignored. Nothing checks for duplicates, so adding the same wheelbase twice lists
        /// it twice and subscribes the handler twice.
        /// </summary>
        public static void AddCanCapableWheelbase(RenroTorWheelbase wheelbase)
        {
            if (wheelbase == null)
            {
                return;
            }

            CanCapableWheelbases.Add(wheelbase);
            wheelbase.PropertyChangedEvent += OnPropertyChangedCanWheelbase;
        }

        /// <summary>
        /// List.Remove drops only the first occurrence and the -= removes one subscription, so a
        /// wheelbase added twice needs two calls.
        /// </summary>
        public static void RemoveCanCapableWheelbase(RenroTorWheelbase wheelbase)
        {
            if (wheelbase == null)
            {
                return;
            }

            CanCapableWheelbases.Remove(wheelbase);
            wheelbase.PropertyChangedEvent -= OnPropertyChangedCanWheelbase;
        }

        /// <summary>
        /// A CanDeviceChange event stores the new count (the value cast to byte) and rescans at
        /// once. The next DetectConnectedCanDevices then finds matching counts and skips that
        /// wheelbase.
        /// </summary>
        private static void OnPropertyChangedCanWheelbase(object sender, DevicePropertyEventArgs args)
        {
            if (args.property == DevicePropertyEventType.CanDeviceChange)
            {
                ((RenroTorWheelbase)sender).canDeviceChangeCountLastUsbCheck = (byte)args.value;
                DetectConnectedCanDevicesOnWheelbase((RenroTorWheelbase)sender);
            }
        }

        /// <summary>
        /// Main entry point. It returns early while quitting or when throttled, then runs the path
        /// scan, the new/removed comparison, handle creation, the WinUSB scan and the CAN scan, in
        /// that order. Example: calls at t=0 ms and t=50 ms run the first and skip the second; a
        /// call at t=120 ms runs.
        /// </summary>
        public void CheckUSBDeviceChangesAndUpdateDevices(bool useTask = false)
        {
            if (ServicesAndManagers.ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            if ((DateTime.Now - timeLastCheck).TotalMilliseconds < minTimeBetweenChecksMs)
            {
                ErrorInformer.AddMessage("Skipped USB check");
                return;
            }
            // The time is stored before the work starts, so the 100 ms is counted from the start
            // of the previous accepted check.
            timeLastCheck = DateTime.Now;

            // If useTask is set but a background check is already running, control falls into the
            // else branch, which logs and returns without checking.
            if (useTask && !_usbCheckTaskRunning)
            {
                Task.Run(() =>
                {
                    _usbCheckTaskRunning = true;
                    IsCheckingForUsbDevices = true;
                    try
                    {
                        // The steps depend on their order: new devices can only be worked out from
                        // the present paths, and handles are opened only for paths that the
                        // comparison marked as new.
                        List<KeyValuePair<Type, DevicePathAndGamepadPaths>> _usbPaths =
                            CheckForPresentUSBDevicesAndGetPaths();

                        List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newUsbPaths =
                            new List<KeyValuePair<Type, DevicePathAndGamepadPaths>>();
                        if (_usbPaths != null)
                        {
                            newUsbPaths = CheckForNewAndRemoveDisconnectedDevices(_usbPaths);
                        }

                        // Handle creation is skipped when nothing new was found, but the WinUSB
                        // and CAN scans below still run.
                        if (newUsbPaths.Count() != 0)
                        {
                            CreateSafeFileHandlesAndDevicesInstances(newUsbPaths);
                        }

                        // The WinUSB and CAN scans run even when the path scan found nothing; they
                        // track their own devices separately.
                        DetectWinUsbDevices();
                        DetectConnectedCanDevices();
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddErrorMessage("Error while looking for USB devices");
                        ErrorInformer.AddException(e);
                    }

                    // The flags are reset after the catch, so a failed check does not leave them
                    // set.
                    _usbCheckTaskRunning = false;
                    IsCheckingForUsbDevices = false;
                });
            }
            else
            {
                // A synchronous request made while a background check is running is dropped and
                // logged with the caller's stack trace.
                if (_usbCheckTaskRunning)
                {
                    ErrorInformer.AddMessageWithTrace("USB check task was running", Environment.StackTrace);
                    return;
                }
                IsCheckingForUsbDevices = true;
                try
                {
                    List<KeyValuePair<Type, DevicePathAndGamepadPaths>> _usbPaths =
                        CheckForPresentUSBDevicesAndGetPaths();

                    List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newUsbPaths =
                        new List<KeyValuePair<Type, DevicePathAndGamepadPaths>>();
                    if (_usbPaths != null)
                    {
                        newUsbPaths = CheckForNewAndRemoveDisconnectedDevices(_usbPaths);
                    }

                    if (newUsbPaths.Count() != 0)
                    {
                        CreateSafeFileHandlesAndDevicesInstances(newUsbPaths);
                    }

                    DetectWinUsbDevices();
                    DetectConnectedCanDevices();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage("Error while looking for USB devices");
                    ErrorInformer.AddException(e);
                }

                IsCheckingForUsbDevices = false;
            }
        }

        /// <summary>
        /// For each wheelbase, compares the change count stored at the last scan with the count in
        /// its latest packet, and rescans that wheelbase only when they differ. Example: stored 3,
        /// packet reports 4, so 4 is stored and the wheelbase is rescanned; on the next check both
        /// are 4 and nothing happens.
        /// </summary>
        public static void DetectConnectedCanDevices()
        {
            foreach (RenroTorWheelbase renroTorWheelbase in CanCapableWheelbases)
            {
                if (renroTorWheelbase.canDeviceChangeCountLastUsbCheck != renroTorWheelbase.latestPacket.Item1.canDeviceChangeCount)
                {
                    renroTorWheelbase.canDeviceChangeCountLastUsbCheck =
                        renroTorWheelbase.latestPacket.Item1.canDeviceChangeCount;
                    DetectConnectedCanDevicesOnWheelbase(renroTorWheelbase);
                }
            }
        }

        /// <summary>
        /// Reconciles the CAN devices a wheelbase reports with those it holds. Each reported holder
        /// that matches a connected device or the connected bootloader is used up. Connected
        /// devices left without a match are discarded, and the reported holders that remain are
        /// created as new devices or as a bootloader.
        /// </summary>
        private static void DetectConnectedCanDevicesOnWheelbase(RenroTorWheelbase renroTorWheelbase)
        {
            List<CanPidVidHolder> canPidVidHolders = new List<CanPidVidHolder>();
            // The reported holders are copied under the wheelbase's lock, so the matching below
            // works on a snapshot that can be shortened freely.
            lock (renroTorWheelbase.CanPidVidHoldersLock)
            {
                canPidVidHolders.AddRange(renroTorWheelbase.CanPidVidHolders);
            }

            List<RenroTorDevice> removedDevices = new List<RenroTorDevice>();

            // An empty report means every connected CAN device is treated as removed.
            if (canPidVidHolders.Count == 0)
            {
                removedDevices.AddRange(renroTorWheelbase.ConnectedCanDevices);
            }
            else
            {
                // Each connected device uses up at most one equal reported holder. Example: two
                // equal holders reported and one matching device connected leaves one holder,
                // which is then created as a new device.
                for (int i = 0; i < renroTorWheelbase.ConnectedCanDevices.Count; i++)
                {
                    bool matchFound = false;
                    RenroTorDevice connectedDevice = renroTorWheelbase.ConnectedCanDevices[i];
                    for (int j = 0; j < canPidVidHolders.Count; j++)
                    {
                        if (connectedDevice.CanPidVidHolder.CanDeviceEquals(canPidVidHolders[j]))
                        {
                            canPidVidHolders.Remove(canPidVidHolders[j]);
                            matchFound = true;
                            break;
                        }
                    }

                    if (!matchFound)
                    {
                        removedDevices.Add(connectedDevice);
                    }
                }
            }

            foreach (var removedDevice in removedDevices)
            {
                // Null entries and devices already marked as not connected are skipped, so each
                // device is discarded only once.
                if (removedDevice == null || !removedDevice.connected)
                {
                    continue;
                }

                if (!removedDevice.DiscardDeviceInstance())
                {
                    ErrorInformer.AddErrorMessage("Failed to discard device instance for " +
                                                  removedDevice.GetDeviceName());
                }
            }

            // The bootloader is kept if a remaining holder matches it, and that holder is used up
            // so it is not created again. Otherwise the bootloader is removed from the manager and
            // disposed on a background task. The field is cleared even when the manager no longer
            // held it.
            if (renroTorWheelbase.ConnectedCanBootloaderDevice != null)
            {
                bool isConnected = false;
                for (int j = 0; j < canPidVidHolders.Count; j++)
                {
                    if (renroTorWheelbase.ConnectedCanBootloaderDevice.CanPidVidHolder.CanDeviceEquals(
                            canPidVidHolders[j]))
                    {
                        isConnected = true;
                        canPidVidHolders.RemoveAt(j);
                        break;
                    }
                }

                if (!isConnected)
                {
                    if (GlobalDeviceManager
                        .TryRemoveBootloaderDevice(renroTorWheelbase.ConnectedCanBootloaderDevice.GetDeviceHashId(),
                            out RenroTorBootloaderDevice disconnectedDevice))
                    {
                        Task.Run(() =>
                        {
                            ErrorInformer.AddMessage("Bootloader device " + disconnectedDevice.GetDeviceName() +
                                                     " was disconnected");
                            disconnectedDevice.Dispose();
                        });
                    }

                    renroTorWheelbase.ConnectedCanBootloaderDevice = null;
                }
            }

            // Works through the holders that are left, always taking index 0. Device-type tables
            // are tried first, then bootloader tables. A holder that matches is removed where it
            // is created.
            while (canPidVidHolders.Count > 0)
            {
                var canPidVidHolder = canPidVidHolders[0];
                bool pidVidMatches = false;

                foreach (var pair in GlobalDeviceManager.RenroTorDeviceIdsDict)
                {
                    foreach (var pidVidHolder in pair.Value.deviceIds)
                    {
                        pidVidMatches = pidVidHolder.Vid == canPidVidHolder.Vid &&
                                        pidVidHolder.Pid == canPidVidHolder.Pid;
                        if (pidVidMatches)
                        {
                            canPidVidHolders.RemoveAt(0);
                            RenroTorDevice renroTorDevice =
                                GlobalDeviceManager.CreateRenroTorDevice(pair.Key, canPidVidHolder,
                                    renroTorWheelbase.DeviceCommunicator,
                                    canPidVidHolder.GetHashCode().ToString());
                            // The device is registered among initializing devices under its hash
                            // id before Initialize runs.
                            GlobalDeviceManager.InitializingMelteNo.TryAdd(renroTorDevice.GetDeviceHashId(),
                                renroTorDevice);
                            renroTorDevice.Initialize(true);
                            renroTorWheelbase.AddCanDevice(renroTorDevice);
                            break;
                        }
                    }

                    if (pidVidMatches)
                    {
                        break;
                    }
                }

                // Ends once the last holder has been used by a device match, so the bootloader
                // tables are not searched with an empty list.
                if (canPidVidHolders.Count == 0)
                {
                    break;
                }

                foreach (var pair in GlobalDeviceManager.BootloaderDeviceIdsDict)
                {
                    foreach (var pidVidHolder in pair.Value.BootloaderIds)
                    {
                        pidVidMatches = pidVidHolder.Vid == canPidVidHolder.Vid &&
                                        pidVidHolder.Pid == canPidVidHolder.Pid;
                        if (pidVidMatches)
                        {
                            canPidVidHolders.RemoveAt(0);
                            // The wait time from the matching table entry is copied onto the
                            // reported holder before the bootloader is created from it.
                            canPidVidHolder.MaxWaitTimeMs = pidVidHolder.MaxWaitTimeMs;
                            RenroTorBootloaderDevice bootloaderDevice =
                                GlobalDeviceManager.CreateBootloaderDevice(pair.Key, canPidVidHolder,
                                    renroTorWheelbase.DeviceCommunicator);
                            bootloaderDevice.Initialize();
                            renroTorWheelbase.ConnectedCanBootloaderDevice = bootloaderDevice;
                            break;
                        }
                    }

                    if (pidVidMatches)
                    {
                        break;
                    }
                }

                // A holder that matched no table is still at index 0, so it is dropped here; this
                // makes every pass shorten the list.
                if (canPidVidHolders.Count > 0 && ReferenceEquals(canPidVidHolders[0], canPidVidHolder))
                {
                    canPidVidHolders.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The two scans have separate try blocks, so a failure in bootloader detection does not
        /// stop WinUSB device detection.
        /// </summary>
        private void DetectWinUsbDevices()
        {
            #region Bootloaders

            try
            {
                DetectBootloaderDevices();
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("USB discovery | Bootloader device detection failed");
                ErrorInformer.AddException(e);
            }

            #endregion

            try
            {
                DetectWinUsbMelteNo();
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("USB discovery | Win USB device detection failed");
                ErrorInformer.AddException(e);
            }
        }

        /// <summary>
        /// Creates a bootloader object for every enumerated device whose VID and PID appear in a
        /// bootloader table, including ones already known. It then compares their hash ids with the
        /// known non-CAN bootloaders. Known ones no longer seen are removed and disposed in the
        /// background. New ones are logged and initialized, and fresh copies of devices already
        /// known are disposed.
        /// </summary>
        private static void DetectBootloaderDevices()
        {
            USBDeviceInfo[] deviceInfos = USBDevice.GetDevices(AllWinUsbDevicesClassGuid);

            List<RenroTorBootloaderDevice> currentBootloaders = new List<RenroTorBootloaderDevice>();

            existingBootloaderHashIds.Clear();
            for (int i = 0; i < GlobalDeviceManager.BootloaderDevices.Count; i++)
            {
                KeyValuePair<int, RenroTorBootloaderDevice> bootloaderDevice =
                    GlobalDeviceManager.BootloaderDevices.ElementAt(i);
                // CAN bootloaders are left out because DetectConnectedCanDevicesOnWheelbase
                // manages them; they can never appear in this WinUSB enumeration.
                if (!bootloaderDevice.Value.IsCanDevice)
                {
                    existingBootloaderHashIds.Add(bootloaderDevice.Key);
                }
            }

            foreach (var deviceInfo in deviceInfos)
            {
                bool pidVidMatches = false;
                foreach (var pair in GlobalDeviceManager.BootloaderDeviceIdsDict)
                {
                    foreach (var pidVidHolder in pair.Value.BootloaderIds)
                    {
                        // The first table entry with matching VID and PID decides the bootloader
                        // type, and the breaks stop the search for that device.
                        if (deviceInfo.VID == pidVidHolder.Vid && deviceInfo.PID == pidVidHolder.Pid)
                        {
                            pidVidMatches = true;
                            var foundBootloaderDevice =
                                GlobalDeviceManager.CreateBootloaderDevice(pair.Key, deviceInfo, pidVidHolder);
                            currentBootloaders.Add(foundBootloaderDevice);
                            break;
                        }
                    }

                    if (pidVidMatches)
                    {
                        break;
                    }
                }
            }

            List<int> currentBootloaderIds = currentBootloaders.Select(x => x.GetDeviceHashId()).ToList();
            var newBootloaders = currentBootloaders.Where(x => !existingBootloaderHashIds.Contains(x.GetDeviceHashId()))
                .Select(x => x).ToList();

            foreach (var id in existingBootloaderHashIds)
            {
                // A known bootloader is dropped only if it is missing from this scan and the
                // manager still held it, so a device already removed elsewhere is not disposed
                // twice here.
                if (!currentBootloaderIds.Contains(id) &&
                    GlobalDeviceManager.TryRemoveBootloaderDevice(id, out var disconnectedDevice))
                {
                    Task.Run(() =>
                    {
                        ErrorInformer.AddMessage("Bootloader device " + disconnectedDevice.GetDeviceName() +
                                                 " was disconnected");
                        disconnectedDevice.Dispose();
                    });
                }
            }

            // Empties the list. Each object is either initialized as a new bootloader or disposed
            // as a duplicate of one already managed.
            while (currentBootloaders.Count > 0)
            {
                var foundBootloaderDevice = currentBootloaders[0];

                if (newBootloaders.Contains(foundBootloaderDevice))
                {
                    // A failure while building the log text is logged and does not stop the device
                    // from being initialized.
                    try
                    {
                        ErrorInformer.AddMessage("Found bootloader device: " + foundBootloaderDevice.GetDeviceName() +
                                                 " with " + foundBootloaderDevice.GetDeviceInfoString());
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddMessage(string.Format(
                            "Error when getting info on bootloader device with {0}",
                            foundBootloaderDevice.PidVidHolder));
                        ErrorInformer.AddException(e);
                    }

                    foundBootloaderDevice.Initialize();
                    currentBootloaders.Remove(foundBootloaderDevice);
                }
                else
                {
                    currentBootloaders.Remove(foundBootloaderDevice);
                    foundBootloaderDevice.Dispose();
                }
            }
        }

        /// <summary>
        /// After this call the device no longer counts as existing in DetectWinUsbMelteNo, so that
        /// method no longer checks whether it has disconnected.
        /// </summary>
        public static void RemoveExistingWinUsbDevice(RenroTorDevice renroTorDevice)
        {
            if (ExistingWinUsbMelteNo.Contains(renroTorDevice))
            {
                ExistingWinUsbMelteNo.Remove(renroTorDevice);
            }
        }

        /// <summary>
        /// WinUSB devices created by DetectWinUsbMelteNo; their hash ids decide, on later scans,
        /// which devices are new and which are gone.
        /// </summary>
        private static readonly List<RenroTorDevice> ExistingWinUsbMelteNo = new List<RenroTorDevice>();
        private static readonly List<int> ExistingDeviceHashIds = new List<int>();

        /// <summary>
        /// For each device type and id entry, lists WinUSBNet devices under the entry's own GUID
        /// and keeps those whose PID and VID match exactly, keyed by the hash of the device path. A
        /// later entry with the same key replaces an earlier one. Devices missing from the result
        /// are discarded. New devices are opened, created, registered and initialized.
        /// </summary>
        private static void DetectWinUsbMelteNo()
        {
            Dictionary<int, WinUsbDeviceInstantiationInfo> deviceInstantiateInfos =
                new Dictionary<int, WinUsbDeviceInstantiationInfo>();

            foreach (var pair in GlobalDeviceManager.RenroTorWinDeviceIdsDict)
            {
                foreach (var hidPidVidHolder in pair.Value.deviceIds)
                {
                    USBDeviceInfo[] deviceInfos = USBDevice.GetDevices(hidPidVidHolder.Guid);

                    if (deviceInfos.Length == 0)
                    {
                        continue;
                    }

                    foreach (var deviceInfo in deviceInfos)
                    {
                        if (hidPidVidHolder.Pid != deviceInfo.PID || hidPidVidHolder.Vid != deviceInfo.VID)
                        {
                            continue;
                        }

                        int deviceHashId = deviceInfo.DevicePath.GetHashCode();
                        WinUsbDeviceInstantiationInfo instantiateInfo = new WinUsbDeviceInstantiationInfo()
                        {
                            PidVidHolder = hidPidVidHolder,
                            DeviceType = pair.Key,
                            DeviceInfo = deviceInfo
                        };

                        deviceInstantiateInfos[deviceHashId] = instantiateInfo;
                    }
                }
            }

            ExistingDeviceHashIds.Clear();
            // Null entries are removed before their hash ids are read.
            ExistingWinUsbMelteNo.RemoveAll(x => x == null);
            foreach (var device in ExistingWinUsbMelteNo)
            {
                ExistingDeviceHashIds.Add(device.GetDeviceHashId());
            }

            List<KeyValuePair<int, WinUsbDeviceInstantiationInfo>> newDevices =
                new List<KeyValuePair<int, WinUsbDeviceInstantiationInfo>>();
            foreach (var keyPair in deviceInstantiateInfos)
            {
                if (!ExistingDeviceHashIds.Contains(keyPair.Key))
                {
                    newDevices.Add(keyPair);
                }
            }

            // A device is discarded only if it is absent from this scan and the manager still
            // returns it. This method leaves it in ExistingWinUsbMelteNo.
            foreach (var deviceHashId in ExistingDeviceHashIds)
            {
                if (!deviceInstantiateInfos.ContainsKey(deviceHashId) &&
                    GlobalDeviceManager.TryGetDevice(deviceHashId, out RenroTorDevice disconnectedDevice, false))
                {
                    if (!disconnectedDevice.DiscardDeviceInstance())
                    {
                        ErrorInformer.AddErrorMessage("Failed to discard device instance for " +
                                                      disconnectedDevice.GetDeviceName());
                    }
                }
            }


            foreach (var pair in newDevices)
            {
                USBDevice device;
                try
                {
                    // Opening can throw, for example when the device is in use. The key is then
                    // recorded and the device is retried on the next scan, because it is still not
                    // among the existing devices.
                    device = new USBDevice(pair.Value.DeviceInfo);
                }
                catch (Exception e)
                {
                    if (!_inaccessibleWinUsbIds.Contains(pair.Key))
                    {
                        ErrorInformer.AddException(e);
                        _inaccessibleWinUsbIds.Add(pair.Key);
                    }

                    continue;
                }

                // A successful open clears the key, so a later failure of the same device is
                // logged again.
                if (_inaccessibleWinUsbIds.Contains(pair.Key))
                {
                    _inaccessibleWinUsbIds.Remove(pair.Key);
                }

                RenroTorDevice renroTorDevice = GlobalDeviceManager.CreateRenroTorDevice(pair.Value.DeviceType,
                    device, pair.Value.PidVidHolder, pair.Value.DeviceInfo.DevicePath);
                GlobalDeviceManager.InitializingMelteNo.TryAdd(renroTorDevice.GetDeviceHashId(),
                    renroTorDevice);
                // The device is listed as existing before Initialize runs, so a throw from
                // Initialize still leaves it tracked for the next scan.
                ExistingWinUsbMelteNo.Add(renroTorDevice);
                renroTorDevice.Initialize(true);
            }
        }

        /// <summary>
        /// Walks every present interface of Win32Native.InterfaceClassGuid and reads its first
        /// hardware id. An interface whose PID/VID and collection number equal a table entry is a
        /// main interface. One with matching PID/VID and one of the type's gamepad collection
        /// numbers is stored as a gamepad path under that number. Paths are grouped by an
        /// identifier taken from the path, so the interfaces of one physical device share one
        /// entry. The result has one pair per main interface; an exception returns what was found
        /// so far.
        /// </summary>
        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>> CheckForPresentUSBDevicesAndGetPaths()
        {
            List<KeyValuePair<Type, DevicePathAndGamepadPaths>> simDevicePath =
                new List<KeyValuePair<Type, DevicePathAndGamepadPaths>>();

            try
            {
                IntPtr pDevicesInfo = IntPtr.Zero;
                Win32Native.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new Win32Native.SP_DEVICE_INTERFACE_DATA();
                Win32Native.SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData =
                    new Win32Native.SP_DEVICE_INTERFACE_DETAIL_DATA();
                Win32Native.SP_DEVINFO_DATA deviceInfoData = new Win32Native.SP_DEVINFO_DATA();
                uint currentInterfaceIndex = 0;
                uint deviceInstancePropertyRegister = 0;
                uint bytesReqPropertyRegister = 0;
                uint bytesWrittenPropertyRegister = 0;
                uint bytesReqInterface = 0;
                IntPtr deviceInstancePropertyBuffer = IntPtr.Zero;
                bool pidAndVidMatches = false;
                bool hidCollectionNumberMatches = false;
                bool isConnectedRenroTorAvailable = false;
                int currentMatchingCollectionNumber = 0;
                Type currentMatchingType = null;

                ConcurrentDictionary<Type, DeviceIdAndGamepadCollections> currentIds =
                    GlobalDeviceManager.RenroTorDeviceIdsDict;
                Dictionary<string, DevicePathAndGamepadPaths> pathsDictonary =
                    new Dictionary<string, DevicePathAndGamepadPaths>();

                pDevicesInfo = Win32Native.SetupDiGetClassDevs(ref Win32Native.InterfaceClassGuid, IntPtr.Zero,
                    IntPtr.Zero,
                    Win32Native.DIGCF_PRESENT | Win32Native.DIGCF_DEVICEINTERFACE);

                // A zero handle from SetupDiGetClassDevs ends the scan with an empty list.
                if (pDevicesInfo == IntPtr.Zero)
                {
                    return simDevicePath;
                }

                uint IDX = 0;
                // The upper bound only guards the loop; in practice the scan ends when
                // SetupDiEnumDeviceInterfaces returns false at the end of the list.
                while (IDX < 10000000)
                {
                    pidAndVidMatches = false;
                    hidCollectionNumberMatches = false;
                    isConnectedRenroTorAvailable = false;

                    // SetupAPI requires cbSize to be set on each structure before it is passed in.
                    deviceInterfaceData.cbSize =
                        (uint)Marshal.SizeOf(typeof(Win32Native.SP_DEVICE_INTERFACE_DATA));


                    if (Win32Native.SetupDiEnumDeviceInterfaces(pDevicesInfo, IntPtr.Zero,
                            ref Win32Native.InterfaceClassGuid, IDX, ref deviceInterfaceData))
                    {
                        if (Marshal.GetLastWin32Error() == Win32Native.ERROR_NO_MORE_ITEMS)
                        {
                            Win32Native.SetupDiDestroyDeviceInfoList(pDevicesInfo);
                            return simDevicePath;
                        }
                    }
                    else
                    {
                        Win32Native.SetupDiDestroyDeviceInfoList(pDevicesInfo);
                        return simDevicePath;
                    }

                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);
                    Win32Native.SetupDiEnumDeviceInfo(pDevicesInfo, IDX, ref deviceInfoData);
                    // Two-call pattern: the first call, with no buffer, only reports the required
                    // size; the second fills a buffer of that size. The hardware id property holds
                    // several null-terminated strings, and PtrToStringUni stops at the first null,
                    // so only the first hardware id is used.
                    Win32Native.SetupDiGetDeviceRegistryProperty(pDevicesInfo, ref deviceInfoData,
                        Win32Native.SpdrpHardwareid,
                        ref deviceInstancePropertyRegister, IntPtr.Zero, 0, ref bytesReqPropertyRegister);

                    deviceInstancePropertyBuffer = Marshal.AllocHGlobal((int)bytesReqPropertyRegister);
                    Win32Native.SetupDiGetDeviceRegistryProperty(pDevicesInfo, ref deviceInfoData,
                        Win32Native.SpdrpHardwareid,
                        ref deviceInstancePropertyRegister, deviceInstancePropertyBuffer, bytesReqPropertyRegister,
                        ref bytesWrittenPropertyRegister);

                    string deviceId = Marshal.PtrToStringUni(deviceInstancePropertyBuffer);

                    Marshal.FreeHGlobal(deviceInstancePropertyBuffer);
                    // Ids are lowercased before parsing, so the table entries are compared against
                    // lowercase text.
                    deviceId = deviceId.ToLowerInvariant();

                    if (pidVidHolderBeingChecked.SetDataFromUsbDeviceId(deviceId))
                    {
                        foreach (Type devType in currentIds.Keys)
                        {
                            deviceIds = usbDeviceIdStrings[devType];
                            deviceIdAndGamepadCollections = currentIds[devType];
                            for (int i = 0; i < deviceIds.MainIdStrings.Length; i++)
                            {
                                HidPidVidHolder pidVidHolder =
                                    (HidPidVidHolder)deviceIds.MainIdStrings[i];
                                pidAndVidMatches =
                                    pidVidHolderBeingChecked.DeviceIdsEquals(pidVidHolder);
                                hidCollectionNumberMatches = pidAndVidMatches &&
                                                             pidVidHolderBeingChecked.HidCollection ==
                                                             pidVidHolder.HidCollection;
                                // An equal collection number marks the main interface, and the
                                // false flag sends its path to mainPath below. Example with
                                // made-up numbers: an entry with collection 0 and gamepad
                                // collections {1, 2}; an interface with the same PID/VID and
                                // collection 2 is stored as a gamepad path under key 2.
                                if (pidAndVidMatches & hidCollectionNumberMatches)
                                {
                                    currentMatchingType = devType;
                                    isConnectedRenroTorAvailable = false;
                                    break;
                                }
                                else if (pidAndVidMatches)
                                {
                                    foreach (int collectionNumber in deviceIdAndGamepadCollections
                                                 .gamepadCollectionNumbers)
                                    {
                                        hidCollectionNumberMatches =
                                            pidVidHolderBeingChecked.HidCollection == collectionNumber;

                                        if (hidCollectionNumberMatches)
                                        {
                                            currentMatchingType = devType;
                                            isConnectedRenroTorAvailable = true;
                                            currentMatchingCollectionNumber = collectionNumber;
                                            break;
                                        }
                                    }
                                }

                                // The breaks stop at the first full match. If only the PID/VID
                                // matched and no collection number did, the search goes on to the
                                // following entries and types.
                                if (hidCollectionNumberMatches)
                                {
                                    break;
                                }
                            }

                            if (hidCollectionNumberMatches)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The first sighting of an unparseable id is added with count 1 and
                        // logged; later sightings only increase the count.
                        if (invalidUsbIdsDictionary.TryAdd(deviceId, 1))
                        {
                            ErrorInformer.AddMessage("Found invalid USB device Id: " + deviceId);
                        }
                        else
                        {
                            invalidUsbIdsDictionary[deviceId]++;
                        }
                    }

                    // The detail query uses the same two-call pattern. The first call is expected
                    // to fail with ERROR_INSUFFICIENT_BUFFER (122) and report the required size;
                    // other errors are logged, but the code goes on with whatever size it
                    // received.
                    if (hidCollectionNumberMatches)
                    {
                        if (!Win32Native.SetupDiGetDeviceInterfaceDetail(pDevicesInfo, ref deviceInterfaceData,
                                IntPtr.Zero, 0, ref bytesReqInterface, IntPtr.Zero))
                        {
                            int error = Marshal.GetLastWin32Error();
                            if (error != Win32Native.ERROR_INSUFFICIENT_BUFFER)
                            {
                                ErrorInformer.AddMessageWithTrace(
                                    string.Format("Got error {0} when looking for USB device interface - 122 is expected",
                                        error), Environment.StackTrace);
                            }
                        }

                        IntPtr detailDataBuffer = IntPtr.Zero;
                        detailDataBuffer = Marshal.AllocHGlobal((int)bytesReqInterface);
                        // cbSize must be the size of the structure's fixed part rather than the
                        // buffer size. The conditional binds looser than +, so it is 8 on 64-bit
                        // and 4 + 2 = 6 on 32-bit with two-byte characters.
                        deviceInterfaceDetailData.cbSize = (uint)(IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                        Marshal.StructureToPtr(deviceInterfaceDetailData, detailDataBuffer, false);
                        if (Win32Native.SetupDiGetDeviceInterfaceDetail(pDevicesInfo, ref deviceInterfaceData, detailDataBuffer,
                                bytesReqInterface, IntPtr.Zero, IntPtr.Zero))
                        {
                            IntPtr pDevicePath;
                            if (IntPtr.Size == 8)
                            {
                                // DevicePath starts right after the 4-byte cbSize field at the
                                // beginning of the buffer.
                                pDevicePath = new IntPtr(detailDataBuffer.ToInt64() + 4);
                            }
                            else
                            {
                                pDevicePath = new IntPtr(detailDataBuffer.ToInt32() + 4);
                            }


                            string path = Marshal.PtrToStringUni(pDevicePath);
                            string uniqueIdentifierString = GetUniqueIdentifierFromUsbPath(path);

                            // A main interface sets mainPath and adds the shared entry to the
                            // result. A gamepad interface only fills gamepadPathsDict. The entry
                            // is a class instance, so a gamepad path found after its main
                            // interface still shows in the listed entry. Gamepad paths whose
                            // device has no main interface never reach the result.
                            if (!isConnectedRenroTorAvailable)
                            {
                                if (!pathsDictonary.ContainsKey(uniqueIdentifierString))
                                {
                                    pathsDictonary.Add(uniqueIdentifierString, new DevicePathAndGamepadPaths());
                                }

                                pathsDictonary[uniqueIdentifierString].mainPath = path;
                                simDevicePath.Add(
                                    new KeyValuePair<Type, DevicePathAndGamepadPaths>(currentMatchingType,
                                        pathsDictonary[
                                            uniqueIdentifierString]));
                            }
                            else
                            {
                                if (!pathsDictonary.ContainsKey(uniqueIdentifierString))
                                {
                                    pathsDictonary.Add(uniqueIdentifierString, new DevicePathAndGamepadPaths());
                                }

                                pathsDictonary[uniqueIdentifierString].gamepadPathsDict
                                        [currentMatchingCollectionNumber] =
                                    path;
                            }
                        }

                        // The buffer is freed whether or not the detail call succeeded.
                        Marshal.FreeHGlobal(detailDataBuffer);
                    }

                    IDX += 1;
                    currentInterfaceIndex += 1;
                }

                return simDevicePath;
            }
            catch (Exception x)
            {
                ErrorInformer.AddErrorMessage(x.ToString());
                return simDevicePath;
            }
        }

        /// <summary>
        /// A present device is new when the hash of its mainPath is not among the hash ids of
        /// existing Win32 devices. Existing devices whose hash is no longer present are discarded,
        /// and any still in the initializing set are taken out of it and disposed off the calling
        /// thread. string.GetHashCode differs between process runs on .NET Core, so these hashes
        /// can only be compared within one run.
        /// </summary>
        public List<KeyValuePair<Type, DevicePathAndGamepadPaths>>
            CheckForNewAndRemoveDisconnectedDevices(List<KeyValuePair<Type, DevicePathAndGamepadPaths>>
                presentDevices)
        {
            List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newDevices =
                new List<KeyValuePair<Type, DevicePathAndGamepadPaths>>();
            List<int> currentDeviceHashes = new List<int>();
            List<int> existingDeviceHashes = new List<int>();

            IEnumerable<RenroTorDevice> existingDevices =
                GlobalDeviceManager.GetAllDevicesOfConnectionType(SimDeviceUsbConnectionType.Win32, true);

            existingDeviceHashes.AddRange(existingDevices.Select(x => x.GetDeviceHashId()));

            foreach (KeyValuePair<Type, DevicePathAndGamepadPaths> pair in presentDevices)
            {
                // Every pair in the list comes from a main interface, so mainPath is set.
                int mainDeviceHash = pair.Value.mainPath.GetHashCode();
                currentDeviceHashes.Add(mainDeviceHash);
                if (!existingDeviceHashes.Contains(mainDeviceHash))
                {
                    newDevices.Add(pair);
                }
            }

            foreach (var hash in existingDeviceHashes)
            {
                if (currentDeviceHashes.Contains(hash))
                {
                    continue;
                }

                if (!GlobalDeviceManager.TryGetDevice(hash, out RenroTorDevice existingDevice, false))
                {
                    continue;
                }

                if (!existingDevice.DiscardDeviceInstance())
                {
                    ErrorInformer.AddErrorMessage("Failed to discard device instance for " +
                                                  existingDevice.GetDeviceName());
                }
            }
            
            // Covers devices that are still initializing: they are removed from
            // InitializingMelteNo, and disposal runs on a background task so this check does not
            // wait for it.
            foreach (int id in existingDeviceHashes)
            {
                if (currentDeviceHashes.Contains(id))
                {
                    continue;
                }

                if (GlobalDeviceManager.InitializingMelteNo.TryRemove(id, out RenroTorDevice disconnectedDevice))
                {
                    Task.Run((() => { disconnectedDevice.Dispose(); }));
                }
            }

            return newDevices;
        }

        /// <summary>
        /// For each new device, opens the main path twice, with write access and with read access.
        /// Only when both open are all gamepad read handles opened, and the device is created with
        /// these handles, registered and initialized.
        /// </summary>
        public void
            CreateSafeFileHandlesAndDevicesInstances(
                List<KeyValuePair<Type, DevicePathAndGamepadPaths>> newDevices)
        {
            foreach (KeyValuePair<Type, DevicePathAndGamepadPaths> newDevice in newDevices)
            {
                // This handle is opened with GenericWrite access; it is passed to
                // CreateRenroTorDevice in the position of the readHandle argument.
                SafeFileHandle readHandle = (Win32Native.CreateFile(newDevice.Value.mainPath,
                    Win32Native.GenericWrite, Win32Native.FileShareRead | Win32Native.FileShareWrite, IntPtr.Zero,
                    Win32Native.OpenExisting, 0, IntPtr.Zero));

                // Success is judged by the last Win32 error being 0, read right after each
                // CreateFile call and before any other call can change it.
                uint readHandleError = (uint)Marshal.GetLastWin32Error();

                SafeFileHandle writeHandle = (Win32Native.CreateFile(newDevice.Value.mainPath,
                    Win32Native.GenericRead, Win32Native.FileShareRead | Win32Native.FileShareWrite, IntPtr.Zero,
                    Win32Native.OpenExisting, 0, IntPtr.Zero));
                uint writeHandleError = (uint)Marshal.GetLastWin32Error();

                if (readHandleError == 0 && writeHandleError == 0)
                {
                    Dictionary<int, string> remainingGamepadpaths =
                        newDevice.Value.gamepadPathsDict;
                    Dictionary<int, SafeFileHandle> gamepadReadHandles =
                        new Dictionary<int, SafeFileHandle>();
                    // Gamepad handles are all or nothing: if any fails to open, every handle
                    // opened for this device is closed and the device is skipped. It is not
                    // registered, so the next check treats it as new and tries again.
                    if (remainingGamepadpaths.Count != 0)
                    {
                        bool allHandlesCreated = true;
                        foreach (KeyValuePair<int, string> gamepadPath in remainingGamepadpaths)
                        {
                            SafeFileHandle handle;
                            if (CreateReadHandle(gamepadPath.Value, out handle) == 0)
                            {
                                gamepadReadHandles.Add(gamepadPath.Key, handle);
                            }
                            else
                            {
                                allHandlesCreated = false;
                                break;
                            }
                        }

                        if (!allHandlesCreated)
                        {
                            readHandle.Close();
                            writeHandle.Close();
                            foreach (SafeFileHandle handle in gamepadReadHandles.Values)
                            {
                                handle.Close();
                            }

                            continue;
                        }
                    }

                    // A device without gamepad paths is created with an empty handle dictionary.
                    RenroTorDevice device = GlobalDeviceManager.CreateRenroTorDevice(
                        newDevice.Key,
                        newDevice.Value.mainPath, readHandle, writeHandle, gamepadReadHandles);
                    // Registered among initializing devices under its hash id before
                    // Initialize(true) runs.
                    GlobalDeviceManager.InitializingMelteNo.TryAdd(device.GetDeviceHashId(),
                        device);
                    device.Initialize(true);
                }
                else
                {
                    // Only the handle whose open reported no error is closed.
                    if (readHandleError == 0)
                    {
                        readHandle.Close();
                    }

                    if (writeHandleError == 0)
                    {
                        writeHandle.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a path for reading with read and write sharing and returns the last Win32 error; 0
        /// means the handle can be used.
        /// </summary>
        private uint CreateReadHandle(string path, out SafeFileHandle readHandle)
        {
            readHandle = (Win32Native.CreateFile(path, Win32Native.GenericRead,
                Win32Native.FileShareRead | Win32Native.FileShareWrite, IntPtr.Zero,
                Win32Native.OpenExisting, 0, IntPtr.Zero));

            return (uint)Marshal.GetLastWin32Error();
        }


        /// <summary>
        /// Replaces only the last character of the path with the number. Example: a path ending in
        /// "0" with 3 gives a path ending in "3"; with 12 the one character becomes "12".
        /// </summary>
        private string ReplaceCollectionNumberInDevicePath(string path, int collectionNumber)
        {
            return path.Substring(0, path.Length - 1) + collectionNumber;
        }

        /// <summary>
        /// Splits on '#', takes the second-to-last part, splits that on '&amp;' and joins its first
        /// two pieces. Example: "a#b#x&amp;y&amp;0#c" gives "x&amp;y&amp;0", then "xy". The path
        /// needs at least two '#'-separated parts and that part at least one '&amp;'; otherwise
        /// indexing throws, and the caller's catch ends the whole scan.
        /// </summary>
        private string GetUniqueIdentifierFromUsbPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string[] firstSplit = path.Split('#');
            string[] secondSplit = firstSplit[firstSplit.Length - 2].Split('&');
            return secondSplit[0] + secondSplit[1];
        }
    }
}
