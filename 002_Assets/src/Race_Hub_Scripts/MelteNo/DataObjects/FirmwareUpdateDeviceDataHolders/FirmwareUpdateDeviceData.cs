/*
 * Carries a wheelbase's profiles and hardware settings across a firmware update. GetDataFromDevice
 * snapshots them, and ExportDeviceData trims the snapshot and writes the remaining profiles to XML
 * backup files. After the update, CO_ApplyDataToDevice re-uploads the profiles and waits for a
 * validation step queued behind the uploads. It then restores the settings, saves, and deletes
 * backups only when validation matched. The profile dictionary, the export path map and the
 * not-applied set share the same profile keys, which tie export, apply and clean-up together.
 * FirmwareUpdateDeviceData hands out the holder for a device type, and only wheelbases get one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeepCopy;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace Race_Hub_Scripts.MelteNo.DataObjects.FirmwareUpdateDeviceDataHolders
{
    public class FirmwareUpdateDeviceDataWheelbase : IFirmwareUpdateDeviceData
    {
        /// <summary>
        /// Deep copies of the wheelbase profiles keyed by the device's profile key;
        /// ExportDeviceData removes entries, so only what remains is exported and later re-applied.
        /// </summary>
        private readonly Dictionary<int, WheelbaseProfile> _profiles = new Dictionary<int, WheelbaseProfile>();
        /// <summary>
        /// Backup file path per profile key, filled only for exports that succeeded.
        /// </summary>
        private readonly Dictionary<int, string> exportedProfilePaths = new Dictionary<int, string>();
        /// <summary>
        /// Keys whose profiles were skipped or overflowed during apply; their backup files are kept
        /// rather than deleted.
        /// </summary>
        private readonly HashSet<int> _profileKeysNotApplied = new HashSet<int>();
        
        public IFirmwareVersion FirmwareVersionOld { get; private set; }
        
        private RenroTorDeviceIdentifier _deviceIdentifier;
        private string _serialNumber;
        
        private WheelbaseProfileStoreHeader _profileStoreHeader;
        
        private byte _defaultProfilesCount;
        private ushort _defaultProfileIndex;
        private bool _trackingCenterDampingPosition;
        private bool _resonanceReductionEnabled;
        private bool _torqueSaturationSoundEnabled;
        private int _handsOffDetectionLevel;
        private uint _addrDesktopSpringGain;
        private bool _bitAudibleNotificationsEnabled;

        private bool _usesCan;
        /// <summary>
        /// Starts true and is cleared by the validation callback when any uploaded profile is
        /// missing or differs; it gates deletion of backups.
        /// </summary>
        private bool _profileDataMatches = true;

        private string pathProfileBackupDirectory;

        private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        
        /// <summary>
        /// Set by the queued validation callback; CO_ApplyDataToDevice polls it with a five second
        /// limit.
        /// </summary>
        private bool _profilesSent;
        private bool dataApplicationRoutineRunning;
        
        #region Firmware Old Version Conversions

        /// <summary>
        /// Each entry pairs a test on the pre-update firmware version and the wheelbase with a
        /// coroutine to run when the test passes.
        /// </summary>
        private static readonly List<(System.Predicate<(System.Version version, RenroTorWheelbase wheelbase)>, System.Func<RenroTorDevice, IEnumerator>)> ConversionRoutinesFromOldFirmware = new List<(System.Predicate<(System.Version version, RenroTorWheelbase wheelbase)>, System.Func<RenroTorDevice, IEnumerator>)>()
        {
            (
                (tuple) =>
                {
                    // Matches only a DD10 wheelbase whose old version is below 2.6. If its current
                    // firmware is version-based and still below 2.6, the test fails.
                    if (!(tuple.wheelbase is RenroTorWheelbaseDD10)) return false;
                    var versionThreshold = new System.Version(2, 6);
                    if (tuple.wheelbase.FirmwareVersion is VersionBasedFirmwareVersion versionBased && versionBased.Version < versionThreshold) return false;
                    return tuple.version < versionThreshold;
                },
                CO_ReactToOldVersionUnder2_6
            )
        };
        
        /// <summary>
        /// Versions that are not VersionBasedFirmwareVersion are ignored and leave any earlier
        /// value in place.
        /// </summary>
        public void SetOldFirmwareVersion(IFirmwareVersion version)
        {
            if (!(version is VersionBasedFirmwareVersion)) return;
            FirmwareVersionOld = version;
        }

        /// <summary>
        /// Spawns a warning dialog with a checkbox whose callbacks do nothing. The coroutine ends
        /// in the same frame, so the caller's wait completes without waiting for the user.
        /// </summary>
        private static IEnumerator CO_ReactToOldVersionUnder2_6(RenroTorDevice device)
        {
            var title = new LocalizedString("WheelbaseUpdateAndConversionStrings", "ReactToOldVersionUnder2_6 Title");
            var subtitle = new LocalizedString("WheelbaseUpdateAndConversionStrings", "ReactToOldVersionUnder2_6 Subtitle");
            var contentTitle = new LocalizedString("WheelbaseUpdateAndConversionStrings", "ReactToOldVersionUnder2_6 Content Title");
            var contentText = new LocalizedString("WheelbaseUpdateAndConversionStrings", "ReactToOldVersionUnder2_6 Content Text");
            var checkBoxText = new LocalizedString("WheelbaseUpdateAndConversionStrings", "ReactToOldVersionUnder2_6 Check Box Text");
            DialogBoxHandler.SpawnWarningUserAskForceCheckBoxDialog(() =>
                {
                },
                () =>
                {
                },
                (toggled) =>
                {
                },
                title: title,
                subTitle: subtitle,
                contentTitle: contentTitle,
                contentText: contentText,
                checkBoxText: checkBoxText);
            yield break;
        }
        
        #endregion
        
        public void GetDataFromDevice(RenroTorDevice device)
        {
            // Snapshots only wheelbases; other device types leave every field at its default.
            if (!DeviceTypesMatch(device, out var wheelbase)) return;
            _deviceIdentifier = wheelbase.GetDeviceIdentifier();
            _serialNumber = DeepCopier.Copy(wheelbase.SerialNumber);

            _profileStoreHeader = wheelbase.ProfileStoreHeader;

            foreach (var profile in wheelbase.Profiles)
            {
                // _profiles is never cleared, so a second call on the same holder throws on keys
                // already present, because Dictionary.Add rejects duplicates.
                _profiles.Add(profile.Key, DeepCopier.Copy(profile.Value));
            }

            // The default profile count comes from the latest status packet; ApplyProfiles later
            // reads the post-update count from the same place.
            _defaultProfilesCount = wheelbase.latestPacket.Item1.defaultProfilesCount;
            _defaultProfileIndex = wheelbase.DefaultProfileIndex;
            _trackingCenterDampingPosition = wheelbase.TrackingCenterDampingPosition;
            _resonanceReductionEnabled = wheelbase.ResonanceReductionEnabled;
            _torqueSaturationSoundEnabled = wheelbase.TorqueSaturationSoundEnabled;
            _handsOffDetectionLevel = wheelbase.HandsOffDetectionLevel;
            _addrDesktopSpringGain = wheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain];
            _bitAudibleNotificationsEnabled = wheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA]
                .Status;

            _usesCan = wheelbase.SupportedFeatures[WheelbaseFeatureType.CANSupport];
        }

        public void ExportDeviceData(RenroTorDevice device)
        {
            if (!DeviceTypesMatch(device, out var wheelbase))
            {
                ErrorInformer.AddErrorMessage($"Device types didn't match - No device data exported");
                return;
            }

            // Backups go to a Backup subfolder of the wheelbase XML directory, which is created
            // when missing; ExportProfile depends on this path being set here first.
            pathProfileBackupDirectory = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + @"\Backup";
            if (!System.IO.Directory.Exists(pathProfileBackupDirectory)) System.IO.Directory.CreateDirectory(pathProfileBackupDirectory);
            
            // Counts the profiles whose firmware index is below 91; the trimming loop stops once
            // that count reaches zero.
            var customProfileCount = _profiles.Count(x => x.Value.ProfileIndexFw < 91);
            var profileKeys = _profiles.Keys.ToList();
            
            // Removes up to defaultProfilesCount leading keys, in dictionary enumeration order, so
            // they are neither exported nor re-applied.
            for (int i = 0; i < wheelbase.latestPacket.Item1.defaultProfilesCount; i++)
            {
                if(customProfileCount == 0) break;
                if (_profiles.Remove(profileKeys[i])) customProfileCount -= 1;
            }
            
            ErrorInformer.AddMessage($"Exporting {_profiles.Count} profiles before update of Wheelbase");

            foreach (var profile in _profiles)
            {
                var path = ExportProfile(profile.Value, wheelbase);

                // A failed export returns null and leaves no path entry, so clean-up neither keeps
                // nor deletes a file for that key.
                if (path != null) exportedProfilePaths[profile.Key] = path;
            }
        }

        public IEnumerator CO_ApplyDataToDevice(RenroTorDevice device, string inputLockerText, string errorDialogTitle, string errorDialogText, System.Action<bool> successCallback)
        {
            if (!DeviceTypesMatch(device, out var wheelbase))
            {
                ErrorInformer.AddErrorMessage("Device types do not match for wheelbases - aborting data application to wheelbase");
                successCallback.Invoke(false);
                yield break;
            }

            // Prevents a second concurrent run on the same holder; the flag is set just below.
            if (dataApplicationRoutineRunning)
            {
                ErrorInformer.AddErrorWithTrace("Device firmware update data application routine was already running");
                yield break;
            }

            dataApplicationRoutineRunning = true;
            InputLockerManager.EnableInputLocker();

            // Only the synchronous queuing of profile commands is guarded. An exception reports
            // failure and ends the routine, and the input locker stays enabled.
            try
            {
                ApplyProfiles(wheelbase, errorDialogTitle, errorDialogText);
            }
            catch (System.Exception e)
            {
                ErrorInformer.AddMessage($"Fault while trying to apply data to {device.GetDeviceName()} after FW update");
                ErrorInformer.AddException(e);
                successCallback.Invoke(false);
                yield break;
            }

            // Checks once per frame for up to 5 seconds. _profilesSent stays false only if the
            // validation callback threw or never ran, and that case reports failure.
            var timeProfilesQueued = System.DateTime.Now;
            while (!_profilesSent && (System.DateTime.Now - timeProfilesQueued).TotalSeconds < 5d) yield return _waitForEndOfFrame; 
            if (!_profilesSent)
            {
                successCallback.Invoke(false);
                yield break;
            }
            
            // Hardware settings are restored only after the profile uploads were validated, then
            // saved in one step below.
            wheelbase.TrackingCenterDampingPosition = _trackingCenterDampingPosition;
            wheelbase.ResonanceReductionEnabled = _resonanceReductionEnabled;
            wheelbase.TorqueSaturationSoundEnabled = _torqueSaturationSoundEnabled;
            wheelbase.HandsOffDetectionLevel = _handsOffDetectionLevel;
            wheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain] = _addrDesktopSpringGain;
            wheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA] = new StatusHolderBool(_bitAudibleNotificationsEnabled);

            WheelbaseDataMediator.SaveToWheelbaseWithLocker(wheelbase, true, 10f, inputLockerText);
            while (WheelbaseDataMediator.CurrentlySaving) yield return _waitForEndOfFrame;

            // Backups are deleted only if every uploaded profile matched. Profiles in
            // _profileKeysNotApplied keep their file either way, so nothing without a copy on the
            // device is lost.
            if (_profileDataMatches)
            {
                foreach (var profilePathPair in exportedProfilePaths)
                {
                    var path = profilePathPair.Value;
                    if (_profileKeysNotApplied.Contains(profilePathPair.Key))
                    {
                        ErrorInformer.AddMessage($"Keeping auto exported profile that was not transferred to wheelbase at path: {path}");
                        continue;
                    }
                    
                    try
                    {
                        if (System.IO.File.Exists(path))
                        {
                            ErrorInformer.AddMessage($@"Deleting auto exported profile at path: {path}");
                            System.IO.File.Delete(path);
                        }
                        else
                        {
                            ErrorInformer.AddErrorMessage($"Auto exported profile file could not be found at path: {path}");
                        }
                    }
                    catch (System.Exception e)
                    {
                        ErrorInformer.AddMessage($@"Fault while trying deletion of auto exported profile at path: {path}");
                        ErrorInformer.AddException(e);
                    }
                }
            }

            // Success is reported once saving finishes, even when validation found a mismatch; a
            // mismatch is surfaced instead through the error dialog and the kept backups.
            wheelbase.AwaitingFirmwareDataAfterUpdate = false;
            
            successCallback.Invoke(true);
        }

        /// <summary>
        /// Runs only when a version-based pre-update version was stored and the device is a
        /// wheelbase.
        /// </summary>
        public IEnumerator CO_ReactOrConvertFromOldFirmware(RenroTorDevice device)
        {
            if (FirmwareVersionOld is not VersionBasedFirmwareVersion firmwareVersionOld) yield break;
            if (device is not RenroTorWheelbase wheelbase) yield break;

            foreach (var conversionRoutine in ConversionRoutinesFromOldFirmware)
            {
                var conversionRoutineDone = false;
                if (conversionRoutine.Item1((firmwareVersionOld.Version, wheelbase)))
                {
                    // Each matching routine runs to completion, signalled through the completion
                    // action, before the next entry is tested.
                    CoroutineHandler.StartCoroutineExternalWithAction(conversionRoutine.Item2(device), null, () => conversionRoutineDone = true);
                    yield return new WaitUntil(() => conversionRoutineDone);
                }
            }
        }

        /// <summary>
        /// Queues the profile uploads and a trailing validation command on the wheelbase's
        /// communication queue; results arrive later through _profilesSent and _profileDataMatches.
        /// </summary>
        private void ApplyProfiles(RenroTorWheelbase wheelbase, string errorDialogTitle, string errorDialogText)
        {
            var maxProfileIndex = 91;

            var latestPacket = wheelbase.latestPacket.Item1;
            // Uploaded profiles are placed directly after the device's default profiles.
            var profileOffset = latestPacket.defaultProfilesCount;
            
            var appliedProfileKeys = new List<KeyValuePair<int, WheelbaseProfile>>();
            foreach (var profile in _profiles)
            {
                if (_usesCan && profile.Key >= 91)  // Skipping Xbox profiles
                {
                    ErrorInformer.AddMessage($"Not transferring Xbox profile {profile.Value.Name} at index {profile.Key} to wheelbase");
                    _profileKeysNotApplied.Add(profile.Key);
                    continue;
                }
                
                appliedProfileKeys.Add(profile);
            }
            
            ErrorInformer.AddMessage($"Adding {appliedProfileKeys.Count} profiles to wheelbase");

            // Example: 5 default profiles and 3 applied profiles place them at 5, 6 and 7, and 7
            // is the last one added. With 90 profiles the cap of 91 applies, and the ones beyond
            // it are skipped.
            var indexOfLastProfileAdded = System.Math.Min(maxProfileIndex, profileOffset + appliedProfileKeys.Count - 1);
            var appliedProfiles = new List<WheelbaseProfile>();

            for (int i = 0; i < appliedProfileKeys.Count; i++)
            {
                var adjustedProfileIndex = profileOffset + i;
                var profile = appliedProfileKeys[i].Value;

                // Profiles that would land past index 91 are recorded as not applied, so their
                // backup file is kept, and the user is notified.
                if (adjustedProfileIndex > maxProfileIndex)
                {
                    _profileKeysNotApplied.Add(appliedProfileKeys[i].Key);
                    DialogBoxHandler.AddToNotificationQueue("Profile count on wheelbase has been exceeded\nAuto exported wheelbase preset: " + profile.Name);
                    continue;
                }
                
                // Rewrites the firmware index on the stored copy, so validation and later code see
                // the new slot.
                profile.SetProfileIndexFw((ushort)adjustedProfileIndex);
                
                // Only the upload for the last index gets true as its third argument.
                wheelbase.CommunicationService.AddProfileWithAction(profile, false, adjustedProfileIndex == indexOfLastProfileAdded);
                
                appliedProfiles.Add(profile);

                // Compares the list position i with the saved default index and sends i when the
                // device currently reports a different default.
                if (i == _defaultProfileIndex && latestPacket.defaultProfileIndex != _defaultProfileIndex) wheelbase.CommunicationService.SetDefaultProfileWithAction(i);
            }
            
            // Re-requesting filled out profile store header
            wheelbase.CommunicationService.RequestStatusUpdateWithAction(0x00000000, false, 100);
            
            // Validation of FW uploaded profiles
            wheelbase.CommunicationService.AddDummyCommandToQueue(() =>
            {
                // Queued behind the uploads and the status request. It looks up each uploaded
                // profile at its position-derived index in wheelbase.Profiles and compares its
                // settings.
                try
                {
                    ErrorInformer.AddMessage($"Validating wheelbase FW data with saved data for {appliedProfiles.Count} profiles");
                    for (int i = 0; i < appliedProfiles.Count; i++)
                    {
                        var adjustedProfileIndex = profileOffset + i;
                        if (!wheelbase.Profiles.TryGetValue(adjustedProfileIndex, out var wheelbaseProfile))
                        {
                            _profileDataMatches = false;
                            ErrorInformer.AddErrorWithTrace($"Profile {appliedProfiles[i].Name} was not found on wheelbase at index {adjustedProfileIndex}");
                        } else if (!wheelbaseProfile.SettingsAreEqual(appliedProfiles[i]))
                        {
                            _profileDataMatches = false;
                            ErrorInformer.AddErrorWithTrace($"Profile {wheelbaseProfile.Name} at index {adjustedProfileIndex} did not match FW data");
                        }
                    }

                    if (!_profileDataMatches)
                    {
                        // On mismatch it opens the backup folder, releases the input lock and
                        // shows the caller's error dialog, so the user can restore profiles by
                        // hand.
                        System.Diagnostics.Process.Start(XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + @"\Backup");
                        InputLockerManager.DisableInputLocker();
                        DialogBoxHandler.SpawnConfirmationDialogAsync(errorDialogTitle, errorDialogText);
                    }

                    ErrorInformer.AddMessage("Completed transfer of profiles to wheelbase");
                    // Set even after a mismatch so the apply routine continues; only an exception
                    // in this block leaves it false.
                    _profilesSent = true;

                }
                catch (System.Exception e)
                {
                    ErrorInformer.AddErrorMessage("Error while trying to transfer profiles to wheelbase");
                    ErrorInformer.AddException(e);
                }
            });
        }

        /// <summary>
        /// Names the file after the profile's default name plus an auto-export suffix with its
        /// firmware index. It returns the path, or null if writing failed.
        /// </summary>
        private string ExportProfile(WheelbaseProfile profile, RenroTorWheelbase wheelbase)
        {
            var profileXml = new WheelbaseProfileXML(profile, wheelbase);
            profileXml.DefaultFileName += $" - Auto Exported - {profile.ProfileIndexFw}";
            
            var exportPath = pathProfileBackupDirectory;
            exportPath += '\\' + profileXml.DefaultFileName + ".xml";

            return XMLImportExportService.ExportXmlToPath(profileXml, exportPath, false) ? exportPath : null;
        }

        /// <summary>
        /// The same physical device means a matching identifier and serial number; any other device
        /// type gives false.
        /// </summary>
        public bool DeviceIdsMatch(RenroTorDevice device, bool suppressWarnings = false)
        {
            if (!DeviceTypesMatch(device, out var wheelbase, suppressWarnings)) return false;
            return wheelbase.GetDeviceIdentifier().Equals(_deviceIdentifier) && wheelbase.SerialNumber.Equals(_serialNumber);
        }
        
        /// <summary>
        /// Device data counts as different when the profile store structure's major or minor
        /// version changed across the update.
        /// </summary>
        public bool DeviceDataIsDifferent(RenroTorDevice device)
        {
            if (!DeviceTypesMatch(device, out var wheelbase)) return false;
            return _profileStoreHeader.structversion_major != wheelbase.ProfileStoreHeader.structversion_major ||
                   _profileStoreHeader.structversion_minor != wheelbase.ProfileStoreHeader.structversion_minor;
        }

        /// <summary>
        /// Checks the type reported by the device identifier and then casts, so a device reporting
        /// Wheelbase must be a RenroTorWheelbase.
        /// </summary>
        private static bool DeviceTypesMatch(RenroTorDevice device, out RenroTorWheelbase wheelbase, bool suppressWarnings = false)
        {
            if (device.GetDeviceIdentifier().DeviceType != SimDeviceType.Wheelbase)
            {
                if (!suppressWarnings)ErrorInformer.AddErrorWithTrace($"Incorrect device type {device.GetDeviceIdentifier().DeviceType} for wheelbase update data holder.");
                wheelbase = null;
                return false;
            }

            wheelbase = (RenroTorWheelbase)device;
            return true;
        }
    }
    
    public static class FirmwareUpdateDeviceData
    {
        /// <summary>
        /// Every listed type other than wheelbase has no update data holder and gets null; a value
        /// not in the switch throws.
        /// </summary>
        public static IFirmwareUpdateDeviceData GetDeviceDataObject(SimDeviceType type)
        {
            switch (type)
            {
                case SimDeviceType.Wheelbase:
                    return new FirmwareUpdateDeviceDataWheelbase();
                
                case SimDeviceType.SteeringWheel:
                case SimDeviceType.Pedal:
                case SimDeviceType.GearShifter:
                case SimDeviceType.Handbrake:
                case SimDeviceType.ButtonBox:
                case SimDeviceType.Display:
                case SimDeviceType.MotionRig:
                case SimDeviceType.None:
                    return null;
                
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
