/*
 * Checks for newer application builds, the newest firmware and bootloader versions, and the range
 * of supported firmware for each device kind. It uses the download server when online and saved or
 * installer-shipped files when offline. It also flashes device firmware over USB DFU. The static
 * constructor logs system details, resolves the working folders, starts a first check through a
 * coroutine and then repeats the check on a timer. Each check refills the newest-version
 * dictionaries and the supported-version table that the comparison methods read. An update locks
 * input, then on a worker task gets a .bin file into the download folder, sends the device into
 * bootloader mode, reopens it by vendor and product id, optionally installs a bootloader updater
 * first and flashes the image; finishing paths call DisableFirmwareUpdateMode to unlock input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceProgramming.Memory;
using Humanizer;
using LibUsbDfu;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using MenuHandling.DialogBoxes;
using Microsoft.Win32;
using MyBox;
using Race_Hub_Scripts;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Race_Hub_Scripts.Services.SoftwareUpdate
{
	public static partial class SoftwareUpdateService
	{
		/// <summary>
		/// Base names of the locally stored firmware and bootloader updater files. With
		/// FIRMWARE_NAME_SEPARATOR and the device id they form "&lt;base&gt; - &lt;id&gt;.bin", the
		/// name that GetLocalFirmwareFilePath and AcquireFirmware must agree on.
		/// </summary>
		private const string FIRMWARE_NAME_BASE = "Calvelin RenroTor Firmware";
		private const string BOOTLOADER_UPDATER_NAME_BASE = "Calvelin RenroTor Bootloader Updater";
		private const string FIRMWARE_NAME_SEPARATOR = " - ";
		/// <summary>
		/// Both servers can be overridden by environment variables, which are read once when the
		/// class is initialized; otherwise the built-in address is used. DownloadServer serves
		/// version lists, changelogs and .bin firmware, and LcdUpdateServer serves the .hex files
		/// of DownloadLatestFirmware.
		/// </summary>
		private static readonly string DownloadServer = Environment.GetEnvironmentVariable("RACEHUB_DOWNLOAD_SERVER") ?? "https://download.asetekrenrotor.com/";
		private static readonly string LcdUpdateServer = Environment.GetEnvironmentVariable("RACEHUB_LCD_UPDATE_SERVER") ?? "https://upd.lorsanix.com/";

		/// <summary>
		/// CheckForSoftwareUpdate raises this only after OnlineVersion and SoftwareUpdateState were
		/// set from a parsed online version. When it is raised by the periodic check, handlers run
		/// on a thread-pool thread, not on Unity's main thread.
		/// </summary>
		public static event EventHandler EventHandlerSoftwareVersionChecked;

		public static readonly DateTime AppStartTime;

		/// <summary>
		/// Holds the first three parts of Application.version. It stays null when the version
		/// string does not have three or four dot-separated parts, and the calls that format it
		/// with ToString(3) then throw.
		/// </summary>
		private static readonly Version CurrentVersion;
		
		private static readonly string WinUserDataPath;
		private static readonly string InstallFolderPath;
		private static readonly string DownloadFolder;
		private static readonly string CommonDataPath;
		private static readonly string InstallerFirmwareFilesPath;

		/// <summary>
		/// Installer URL read from the downloaded address file on each online check.
		/// DownloadAndInstallNewestVersion downloads from it, so it is unset until a check has
		/// completed.
		/// </summary>
		private static string _raceHubSoftwareDownloadUrl;
		public static string _changelogCurrent;
		
		/// <summary>
		/// Set once the installer download completes without error. Later calls to
		/// DownloadAndInstallNewestVersion then skip the download and report completion at once.
		/// </summary>
		private static bool _hasDownloadedRaceHubUpdate;
		
		/// <summary>
		/// Date and path of the pedal firmware file shipped in the install folder. Both are fixed
		/// in the static constructor and only handed out by the getters.
		/// </summary>
		private static readonly DateTime IncludedPedalFwDate;
		private static readonly string IncludedPedalFwPath;

		/// <summary>
		/// Result of the last CheckForSoftwareUpdate that got as far as parsing the online version.
		/// It is Unknown until then and keeps its previous value when a check ends early.
		/// </summary>
		public static UpdateState SoftwareUpdateState = UpdateState.Unknown;
		public static Version OnlineVersion { get; private set; }
		public static bool IsUpdatingFirmware { get; set; }
		
		/// <summary>
		/// Newest firmware and bootloader versions, keyed by the EnumUtil string of a device's
		/// identifiers. Each check builds new dictionaries and assigns them here, so code still
		/// holding an old reference keeps the older data.
		/// </summary>
		private static Dictionary<string, Version> _firmwareVersionsNewest;
		private static Dictionary<string, Version> _bootloaderVersionsNewest;

		/// <summary>
		/// Passed to the timer as its state object; the timer callback does not read it.
		/// </summary>
		private static readonly AutoResetEvent AutoEvent = new AutoResetEvent(false);
		/// <summary>
		/// Guards against overlapping checks. The coroutine sets it, and the worker clears it when
		/// it returns; the coroutine waits for that clear.
		/// </summary>
		private static bool _isSearchingForUpdates;
		/// <summary>
		/// Limits the "no internet" dialog to the first failed check in a row; a successful check
		/// resets it.
		/// </summary>
		private static bool _internetConnectionCheckFailedOnce;
		
		/// <summary>
		/// Becomes true when the coroutine of the first check, started by the static constructor,
		/// has finished.
		/// </summary>
		public static bool Initialized { get; private set; }

		/// <summary>
		/// Minimum and optional maximum supported firmware per device id. The constructor seeds the
		/// defaults and GetSupportedFirmwareVersions overwrites entries by key from the downloaded
		/// list. Unlike the newest-version maps, this dictionary is the same object for the whole
		/// run.
		/// </summary>
		private static readonly Dictionary<string, MelteNoupportedVersions> FirmwareVersionsSupported =
			new Dictionary<string, MelteNoupportedVersions>();
		
		private const int MAX_FW_PAYLOAD = 48;

		private static void OnSoftwareVersionChecked() => EventHandlerSoftwareVersionChecked?.Invoke(null, EventArgs.Empty);
		
		static SoftwareUpdateService()
		{
			// These defaults hold until a check loads the supported list. Keys combine device type
			// and class through EnumUtil, so a device lookup must build its key the same way to
			// find its entry.
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(MelteNo.SimDeviceType.SteeringWheel), 
				new MelteNoupportedVersions(
					new Version(1,11,15), 
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(MelteNo.SimDeviceType.Wheelbase),
				new MelteNoupportedVersions(
					new Version(1,21,233), 
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(MelteNo.SimDeviceType.Pedal), 
				new MelteNoupportedVersions(
					new Version(2,5,2), 
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(SimDeviceType.SteeringWheel, MelteNo.SimDeviceType.Display, MelteNo.SimDeviceClass.Invicta), 
				new MelteNoupportedVersions(
					new Version(1,20,132), 
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(SimDeviceType.Pedal, MelteNo.SimDeviceClass.Initium), 
				new MelteNoupportedVersions(
					new Version(1,5,15),
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(SimDeviceType.SteeringWheel, MelteNo.SimDeviceClass.Initium), 
				new MelteNoupportedVersions(
					new Version(1,9,65),
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(SimDeviceType.Wheelbase, MelteNo.SimDeviceClass.Initium), 
				new MelteNoupportedVersions(
					new Version(1,9,31),
					null));
			FirmwareVersionsSupported.Add(EnumUtil.GetStringFromEnums(SimDeviceType.GearShifter, MelteNo.SimDeviceType.Handbrake), 
				new MelteNoupportedVersions(
					new Version(1,9,26),
					null));

			// Example: "1.4.2.1230" and "1.4.2" both give CurrentVersion 1.4.2, and the fourth
			// part is the build number read by CheckOnlineBuildNumber. "1.4" logs an error and
			// leaves CurrentVersion null.
			var splitVersion = Application.version.Split(new char[] {'.'}).ToList();

			if(splitVersion.Count == 4 || splitVersion.Count == 3)
				CurrentVersion = Version.Parse(splitVersion[0] + "." + splitVersion[1] + "." + splitVersion[2]);
			else
				ErrorInformer.AddErrorMessage("Version number is in a wrong format. Can't set current version.");

			ErrorInformer.AddMessage("RaceHub version is "  + Application.version);
			// AppStartTime is taken once here and logged in the round-trip "O" format.
			AppStartTime = DateTime.Now;
			ErrorInformer.AddMessage(String.Format("Date is {0:O}", SoftwareUpdateService.AppStartTime));
			ErrorInformer.AddMessage( string.Format( "OS: {0} | 64-Bit: {1}", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ) );

			string processorName = "";
			string motherboard = "";

			try
			{
				// Processor and board names come from the local machine hive. A missing key makes
				// the ?. chain yield null, while a missing value throws on ToString; the catch
				// logs that and the later fields stay as they were.
				var registryView = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);

				processorName = registryView.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0")?.GetValue("ProcessorNameString").ToString();

				motherboard = registryView.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS")?.GetValue("BaseBoardManufacturer").ToString();
				// The board product is appended after a "| " separator even when the manufacturer
				// lookup returned nothing.
				motherboard += string.Format("| {0}", registryView.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS")?.GetValue("BaseBoardProduct"));

			}
			catch ( Exception e )
			{
				// The catch keeps diagnostic logging from aborting class initialization; an
				// exception escaping a static constructor would leave the whole type unusable.
				ErrorInformer.AddException( e );
			}
			
			if( !processorName.IsNullOrEmpty() )
				ErrorInformer.AddMessage( "CPU: " + processorName );
		
			ErrorInformer.AddMessage( "GPU: " + SystemInfo.graphicsDeviceName );
			
			if( !motherboard.IsNullOrEmpty() )
				ErrorInformer.AddMessage( "Motherboard: " + motherboard );

			// Windows reports installed memory in kilobytes. Dividing twice by 1024 with integer
			// math gives whole gigabytes: 16777216 KB gives 16, and anything slightly below that
			// rounds down to 15.
			if( Win32Native.GetPhysicallyInstalledSystemMemory( out var MemKb ) )
				ErrorInformer.AddMessage( string.Format( "RAM: {0}GB", MemKb / 1024 / 1024) );

			// The folders are fixed here, before the first check starts below, because that check
			// reads DownloadFolder and the install paths. InstallFolderPath is the parent of the
			// folder that contains Application.dataPath, and every later concatenation relies on
			// its trailing backslash.
			WinUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Calvelin RenroTor\\RaceHub\\";
			
			InstallFolderPath = Directory.GetParent(Path.GetDirectoryName(Application.dataPath)).FullName + "\\";
			DownloadFolder = WinUserDataPath + "Download\\";
			CommonDataPath = InstallFolderPath + "Common Data\\";
			IncludedPedalFwPath = InstallFolderPath + "Firmware Update Tools\\Firmware Files\\Premium Pedals\\RenroTor_PP25.08.2021rF.hex";
			IncludedPedalFwDate = new DateTime(2021, 8, 25);
			InstallerFirmwareFilesPath = InstallFolderPath + "Firmware Update Tools\\Firmware Files\\";
			
			// Empty placeholders let lookups made before the first check return null instead of
			// throwing. Their capacity is the number of SimDeviceType values.
			_firmwareVersionsNewest = new Dictionary<string, Version>(Enum.GetValues(typeof(MelteNo.SimDeviceType)).Length);
			_bootloaderVersionsNewest = new Dictionary<string, Version>(Enum.GetValues(typeof(MelteNo.SimDeviceType)).Length);
			
			try
			{
				// The first check starts right away, and its completion action sets Initialized.
				if (!_isSearchingForUpdates)
					CoroutineHandler.StartCoroutineExternalWithAction(CO_CheckForUpdatesToAppAndDevices(), null, () => Initialized = true);
			}
			catch (Exception e)
			{
				ErrorInformer.AddException(e);
			}

			SWVersionType versionType = GetSWVersion.GetVersionType();
			TimeSpan interval;
			// Release, release-candidate and reviewer builds, and debugging or editor sessions,
			// recheck hourly; every other build type rechecks every minute.
			if (versionType == SWVersionType.RELEASE || versionType == SWVersionType.RELEASECANDIDATE ||
			    versionType == SWVersionType.REVIEWERRELEASE || DebugManager.IsDebugging || DebugManager.IsEditor)
			{
				interval = TimeSpan.FromHours(1);
			}
			else
			{
				ErrorInformer.AddMessage("Test build detected, changing update check interval to 1 minute.");
				interval = TimeSpan.FromMinutes(1);
			}

			// System.Threading.Timer first fires after one interval and then every interval, on a
			// thread-pool thread. The callback starts a new coroutine only when no check is
			// running.
			Timer updateCheckTimer = new Timer(e =>
				{
					if (!_isSearchingForUpdates)
						CoroutineHandler.StartCoroutineExternalWithAction(CO_CheckForUpdatesToAppAndDevices(), null, null);
				},
				AutoEvent, interval, interval);

			// Disposing the timer on quit stops new ticks from being scheduled during shutdown.
			ApplicationQuitManager.AddApplicationQuitAction(() => { updateCheckTimer.Dispose(); });
		}

		public static DateTime GetIncluded_Pedal_FW_Date() => IncludedPedalFwDate;
		public static string GetIncluded_Pedal_FW_Path()   => IncludedPedalFwPath;
		public static Version GetCurrentSoftwareVersion()  => CurrentVersion;
		public static string GetWinUserDataPath()          => WinUserDataPath;
		public static string GetCommonDataPath()           => CommonDataPath;
		public static string GetInstallFolderPath() => InstallFolderPath;
		public static string GetDownloadFolder()           => DownloadFolder;

		/// <summary>
		/// Returns null when the last check found no entry for this device, for example when its
		/// list lacks the device or the download failed. Callers must treat null as unknown.
		/// </summary>
		public static IFirmwareVersion GetNewestFirmwareVersion(List<Enum> simDeviceTypes)
		{
			var id = EnumUtil.GetStringFromEnums(simDeviceTypes);
			if(!_firmwareVersionsNewest.ContainsKey(id))
				return null;

			return new VersionBasedFirmwareVersion(_firmwareVersionsNewest[id]);
		}
		
		/// <summary>
		/// Same lookup against the bootloader list. That list is left empty after an offline check,
		/// so this returns null then.
		/// </summary>
		public static IFirmwareVersion GetNewestBootloaderVersion(List<Enum> simDeviceTypes)
		{
			var id = EnumUtil.GetStringFromEnums(simDeviceTypes);
			if(!_bootloaderVersionsNewest.ContainsKey(id))
				return null;

			return new VersionBasedFirmwareVersion(_bootloaderVersionsNewest[id]);
		}

		/// <summary>
		/// Picks the release or test address file by build type. Online it downloads the file into
		/// DownloadFolder through DownloadFile; offline it reads the copy saved by an earlier run.
		/// Null and empty both become an empty string.
		/// </summary>
		private static string GetRacehubSoftwareUrl()
		{
			using ( var client = new WebClient() )
			{
				client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
				
				string urlRaceHub;
				
				string racehubDownloadUrlFileName = string.Empty;
				
				var swVersion = GetSWVersion.GetVersionType();
				if (swVersion == SWVersionType.RELEASE || swVersion == SWVersionType.RELEASECANDIDATE || swVersion == SWVersionType.USERTEST)
				{
					racehubDownloadUrlFileName = "racehubdownloadaddress.txt";
				}
				else
				{
					racehubDownloadUrlFileName = "racehubdownloadaddressfortest.txt";
				}

				string racehubDownloadUrlFilePath = DownloadFolder + racehubDownloadUrlFileName;
				if (!InternetConnectionService.IsConnectedToInternet)
					urlRaceHub = FileUtil.GetFileIfExists(racehubDownloadUrlFilePath);
				else
					urlRaceHub = DownloadFile(racehubDownloadUrlFilePath, racehubDownloadUrlFileName, client);
				
				return urlRaceHub.IsNullOrEmpty() ? string.Empty : urlRaceHub;
			}
		}
		
		/// <summary>
		/// Same pattern as GetRacehubSoftwareUrl, for the changelog text that each online check
		/// stores in _changelogCurrent.
		/// </summary>
		private static string GetChangelog()
		{
			using ( var client = new WebClient() )
			{
				client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
				
				string changelogCurrent;

				string changelogFilename = string.Empty;

				var swVersion = GetSWVersion.GetVersionType();
				if (swVersion == SWVersionType.RELEASE || swVersion == SWVersionType.RELEASECANDIDATE || swVersion == SWVersionType.USERTEST)
				{
					changelogFilename = "currentchangelog.txt";
				}
				else
				{
					changelogFilename = "currentchangelogfortest.txt";
				}

				string changelogFilePath = DownloadFolder + changelogFilename;
				if (!InternetConnectionService.IsConnectedToInternet)
					changelogCurrent = FileUtil.GetFileIfExists(changelogFilePath);
				else
					changelogCurrent = DownloadFile(changelogFilePath, changelogFilename, client);
				
				return changelogCurrent.IsNullOrEmpty() ? string.Empty : changelogCurrent;
				
			}
		}
		
		/// <summary>
		/// Coroutine side of a check. It sets the busy flag and waits until the window has focus.
		/// It then hands the network work to a thread-pool task so the main thread is not blocked,
		/// and yields until that task clears the flag. As a result, a completion action given to
		/// CoroutineHandler runs only after the check ends.
		/// </summary>
		private static IEnumerator CO_CheckForUpdatesToAppAndDevices()
		{
			if(_isSearchingForUpdates)
				yield break;
			
			_isSearchingForUpdates = true;
			
			// No check starts while the application is in the background; a timer tick in that
			// state only waits here.
			if(!Application.isFocused)
				yield return new WaitUntil(() => Application.isFocused);

			Task.Run(CheckForUpdatesToAppAndDevices);
			
			yield return new WaitUntil(() => !_isSearchingForUpdates);
		}
		
		/// <summary>
		/// Runs on a thread-pool thread, and the order of steps matters. The newest and supported
		/// version lists are filled before the connected devices re-evaluate their firmware state,
		/// and the software check follows. All three return paths clear _isSearchingForUpdates,
		/// which releases the waiting coroutine.
		/// </summary>
		private static void CheckForUpdatesToAppAndDevices()
		{
			// When offline, the dialog appears only for the first failed check. Later offline
			// ticks return silently until a check succeeds again.
			if (!InternetConnectionService.IsConnectedToInternet)
			{
				if(_internetConnectionCheckFailedOnce)
				{
					_isSearchingForUpdates = false;
					return;
				}
				
				DialogBoxHandler.SpawnConfirmationDialogAsync("Can't check for online updates", "Please verify that the PC is connected to the internet, and that your firewall isn't blocking RaceHub.");
				ErrorInformer.AddMessage("No internet when checking for updates");
				_internetConnectionCheckFailedOnce = true;
				_isSearchingForUpdates = false;
				return;
			}

			GetNewestFirmwareVersions();
			GetNewestBootloaderVersions();
			
			GetSupportedFirmwareVersions();
			// Each connected device re-evaluates its firmware state against the data just loaded.
			foreach (var device in GlobalDeviceManager.ConnectedMelteNo.Values)
				device.CheckFirmwareVersionState();
			
			ErrorInformer.AddMessage("Checked for firmware updates");
			
			CheckForSoftwareUpdate();
			// The installer URL and the changelog are refreshed only by checks that got past the
			// internet test.
			_raceHubSoftwareDownloadUrl = GetRacehubSoftwareUrl();
			_changelogCurrent = GetChangelog();

			ErrorInformer.AddMessage("Checked for software updates");
			
			_internetConnectionCheckFailedOnce = false;
			_isSearchingForUpdates = false;
		}
		
		/// <summary>
		/// ToString(3) prints major.minor.build, so 1.4.2 gives "Version 1.4.2".
		/// </summary>
		public static string GetCurrentVersionPresentableString(bool getFullString = false)
		{
			return "Version " + CurrentVersion.ToString(3);
		}

		/// <summary>
		/// Editor and debug builds print the full online version; other builds print three parts.
		/// OnlineVersion is null until CheckForSoftwareUpdate parses one, and the three-part branch
		/// then throws.
		/// </summary>
		public static string GetOnlineVersionPresentableString()
		{
			return "Version " + (Application.isEditor || Debug.isDebugBuild ? OnlineVersion?.ToString() : OnlineVersion.ToString(3));
		}
		
		/// <summary>
		/// Downloads the online version and build number for the build type, compares them with the
		/// local version, sets SoftwareUpdateState and raises EventHandlerSoftwareVersionChecked. A
		/// failure to delete, download, find or parse the version file returns early, leaving the
		/// state unchanged and the event unraised.
		/// </summary>
		public static void CheckForSoftwareUpdate()
		{
			if (!InternetConnectionService.IsConnectedToInternet)
				return;

			if (!Directory.Exists(DownloadFolder))
				Directory.CreateDirectory(DownloadFolder);

			var onlineVersionPath = DownloadFolder + "onlineswversion.txt";
			var buildNumberPath = DownloadFolder + "currentbuildnumberfortest.txt";

			try
			{
				// Deleting the old version file first means the existence test below cannot pick
				// up a file left by an earlier check.
				if (File.Exists(onlineVersionPath))
					File.Delete(onlineVersionPath);
			}
			catch
			{
				ErrorInformer.AddMessageWithTrace( "An Error Occured", Environment.StackTrace );
				return;
			}

			var hostServer = DownloadServer;

			var urlBuildNumber = string.Empty;
			var url4Online = string.Empty;

			// Release, release-candidate and user-test builds compare against the public files;
			// every other build type compares against the dev files.
			if (GetSWVersion.GetVersionType() == SWVersionType.RELEASE || GetSWVersion.GetVersionType() == SWVersionType.RELEASECANDIDATE || GetSWVersion.GetVersionType() == SWVersionType.USERTEST)
			{
				url4Online = hostServer + "racehub/currentswversion.txt";

				urlBuildNumber = hostServer + "racehub/currentbuildnumber.txt";
			}
			else
			{
				url4Online = hostServer + "racehubdev/currentswversionfortest.txt";

				urlBuildNumber = hostServer + "racehubdev/currentbuildnumberfortest.txt";
			}

			try
			{
				var client = new WebClient();
				client.DownloadFile( url4Online,    onlineVersionPath );
				client.DownloadFile( urlBuildNumber, buildNumberPath );
			}
			catch
			{
				ErrorInformer.AddMessageWithTrace( "Couldn't Connect to Update Service", Environment.StackTrace );
				return;
			}

			if (!File.Exists(onlineVersionPath) || !File.Exists(buildNumberPath))
			{
				ErrorInformer.AddMessageWithTrace( "An Error Occured", Environment.StackTrace );
				return;
			}

			var onlineVersionString = File.ReadAllText(onlineVersionPath);
			var buildNumberMaster = File.ReadAllText(buildNumberPath);
			// Dashes are stripped so a build number written with separators still parses as a
			// long. The local build number gets the same treatment.
			buildNumberMaster = buildNumberMaster.Replace("-", string.Empty);

			try {
				OnlineVersion = Version.Parse (onlineVersionString);
			} catch ( Exception e )
			{
				ErrorInformer.AddErrorMessage( "Error while parsing online SW version: " + onlineVersionString );
				ErrorInformer.AddException( e );
				return;
			}
			
			ErrorInformer.AddMessage("Local version is : " + CurrentVersion + " Online version is: " + OnlineVersion);
			// System.Version compares part by part. Local 1.4.2 against online 1.5.0 gives
			// OutDated, 1.5.0 against 1.4.2 gives Beta, and equal versions give Official.
			if (CurrentVersion < OnlineVersion)
			{
				ErrorInformer.AddMessage("Software Update Available");
				SoftwareUpdateState = UpdateState.OutDated;
			}
			else if (CurrentVersion > OnlineVersion)
			{
				SoftwareUpdateState = UpdateState.Beta;
				ErrorInformer.AddMessage("Software is Beta version");
			}
			else
			{
				SoftwareUpdateState = UpdateState.Official;
				ErrorInformer.AddMessage("Software is Current Release version");
			}
			
			// Even with an equal or higher version, a higher online build number still marks the
			// software OutDated. For example, both at 1.4.2 with local build 1230 and online build
			// 1234.
			if(SoftwareUpdateState != UpdateState.OutDated && CheckOnlineBuildNumber(buildNumberMaster))
			{
				SoftwareUpdateState = UpdateState.OutDated;
				ErrorInformer.AddMessage("Online build number is newer than local build number. Software update available.");
			}

			OnSoftwareVersionChecked();
		}
		
		/// <summary>
		/// The parameter holds the online build number. Online "1234" with Application.version
		/// "1.4.2.1230" gives 1230 &lt; 1234, so the result is true. A three-part version falls
		/// back to long.MaxValue as the local number and so never counts as older. Any parse error
		/// is logged and the result is false.
		/// </summary>
		private static bool CheckOnlineBuildNumber(string buildNumberLocal)
		{
			try
			{
				var onlineBuildNumber = long.Parse(buildNumberLocal);
				ErrorInformer.AddMessage("Online Build Number is: " + onlineBuildNumber);
				ErrorInformer.AddMessage("Application version is: " + Application.version);

				var s = Application.version.Split(".");
				string appBuildNumber = long.MaxValue.ToString();
				if (s.Length == 4)
					appBuildNumber = s[3];

				appBuildNumber = appBuildNumber.Replace("-", "");
				var localBuildNumber = long.Parse(appBuildNumber);

				ErrorInformer.AddMessage("Local Build Number is: " + localBuildNumber);

				return localBuildNumber < onlineBuildNumber;
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorWithTrace("Couldn't parse online or local build number. Reason: " + e, Environment.StackTrace);
			}

			return false;
		}

		/// <summary>
		/// Sets a device's firmware update state and whether it may be updated. A null version is
		/// ignored. An unknown device id, a device missing from the newest list, or firmware newer
		/// than supported keeps the supported-range result and stays not updateable. The same
		/// happens when the newest online firmware itself falls outside the supported range.
		/// </summary>
		public static void CheckFirmwareVersionVsOnline(List<Enum> deviceTypes, VersionBasedFirmwareVersion firmwareVersion)
		{
			if(firmwareVersion == null)
				return;

			var id = EnumUtil.GetStringFromEnums(deviceTypes);

			// Updateable starts false; only the two final branches set it true.
			firmwareVersion.Updateable = false;

			UpdateState firmwareVersionsSupportState = CheckIfDeviceFirmwareIsSupported(deviceTypes, firmwareVersion);

			if(firmwareVersionsSupportState == UpdateState.Unknown 
			   || !_firmwareVersionsNewest.ContainsKey(id) 
			   || firmwareVersionsSupportState == UpdateState.UnsupportedTooNew)
			{
				firmwareVersion.SetUpdateState(firmwareVersionsSupportState);
				return;
			}

			// The newest online version goes through the same supported-range comparison as the
			// device's firmware.
			var onlineVersionComparison = FirmwareVersionsSupported[id].CompareWithFirmwareVersion(_firmwareVersionsNewest[id]);

			if (onlineVersionComparison == UpdateState.UnsupportedTooNew ||
			    onlineVersionComparison == UpdateState.UnsupportedTooOld)
			{
				firmwareVersion.SetUpdateState(firmwareVersionsSupportState);
				return;
			}

			// When the online version compares as Official and the device firmware is too old, the
			// state stays UnsupportedTooOld but the device becomes updateable. Every other case is
			// compared with the newest version by CompareAndSetUpdateState.
			if (onlineVersionComparison == UpdateState.Official && firmwareVersionsSupportState == UpdateState.UnsupportedTooOld)
			{
				firmwareVersion.SetUpdateState(firmwareVersionsSupportState);
				firmwareVersion.Updateable = true;
			}
			else
			{
				firmwareVersion.CompareAndSetUpdateState(_firmwareVersionsNewest[id]);
				firmwareVersion.Updateable = true;
			}
		}

		/// <summary>
		/// Returns Unknown for an id with no supported-range entry; otherwise the range comparison
		/// of MelteNoupportedVersions decides.
		/// </summary>
		public static UpdateState CheckIfDeviceFirmwareIsSupported(List<Enum> deviceTypes, VersionBasedFirmwareVersion deviceVersion)
		{
			var id = EnumUtil.GetStringFromEnums(deviceTypes);

			if(!FirmwareVersionsSupported.TryGetValue(id, out var supportedVersions))
			{
				return UpdateState.Unknown;
			}

			return supportedVersions.CompareWithFirmwareVersion(deviceVersion);
		}
		
		/// <summary>
		/// Bootloader counterpart with no supported-range step. No newest entry gives Unknown and
		/// not updateable; with an entry, the bootloader is always marked updateable.
		/// </summary>
		public static void CheckBootloaderVersionVsOnline(List<Enum> deviceTypes, VersionBasedFirmwareVersion bootloaderVersion)
		{
			if(bootloaderVersion == null)
				return;

			var id = EnumUtil.GetStringFromEnums(deviceTypes);

			bootloaderVersion.Updateable = false;

			if(!_bootloaderVersionsNewest.TryGetValue(id, out var onlineVersion))
			{
				bootloaderVersion.SetUpdateState(UpdateState.Unknown);
				return;
			}

			// A major part above 100 is treated as OutDated regardless of the online version. Any
			// other version is compared with the newest online one by CompareAndSetUpdateState.
			if (bootloaderVersion.Version.Major > 100)
			{
				bootloaderVersion.SetUpdateState(UpdateState.OutDated);
				bootloaderVersion.Updateable = true;
			}
			else
			{
				bootloaderVersion.CompareAndSetUpdateState(onlineVersion);
				bootloaderVersion.Updateable = true;
			}
		}

		/// <summary>
		/// Downloads a .hex image for the given type string into DownloadFolder. Displays use the
		/// "lcd/" folder with their own file prefix; everything else uses "ice/". Returns the local
		/// path on success. It returns an empty string if the old file can't be deleted, the
		/// download throws, or no file appears.
		/// </summary>
		public static string DownloadLatestFirmware(MelteNo.SimDeviceType deviceType, string fwType)
        {
			var newFWfilePath = "";
			string filename = "RenroTor_" + fwType + ".hex";
			string localPath = DownloadFolder + filename;
			string fwPath = LcdUpdateServer + "ice/";
			if (deviceType == MelteNo.SimDeviceType.Display)
            {
				filename = "UGTLCDV2-" + fwType + ".hex";
				localPath = DownloadFolder + filename;
				fwPath = LcdUpdateServer + "lcd/";
			}
			// An older file at the same path is removed first, so the existence test at the end
			// passes only for a fresh download.
			try
			{
				if (File.Exists(localPath))
					File.Delete(localPath);
			}
			catch (Exception e)
			{
				ErrorInformer.AddException(e);
				return newFWfilePath;
			}

			try
			{
				var client = new WebClient();
				client.DownloadFile(fwPath + filename, localPath);
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage(e.ToString());
				return newFWfilePath;
			}

			if (File.Exists(localPath))
				newFWfilePath = localPath;
			return newFWfilePath;
		}

		/// <summary>
		/// Writes "&lt;fileName&gt;.bin" into the folder filePath (which ends in a backslash),
		/// using the version stored for the id in dictionary. Offline it copies the versioned file
		/// from the installer's firmware folder; online it downloads the versioned name from the
		/// firmware path of DownloadServer. For example, version 1.9.31 fetches "&lt;fileName&gt; -
		/// 1.9.31.bin" and saves it as "&lt;fileName&gt;.bin", so later readers need no version.
		/// Returns false on a missing id or any file or network error.
		/// </summary>
		public static bool DownloadLatestFirmwareSTM(string stringFromEnums, string filePath, string fileName, Dictionary<string, Version> dictionary)
		{
			// Without an entry for the id no version can be named. After an offline check the
			// bootloader list is empty, so acquiring a bootloader updater ends here.
			if(!dictionary.ContainsKey(stringFromEnums))
			{
				ErrorInformer.AddErrorMessage("Firmware download failed - Dictionary didn't contain id " + stringFromEnums);
				return false;
			}
			
			if (!Directory.Exists(filePath))
				Directory.CreateDirectory(filePath);

			// From here filePath is the full target file path rather than the folder.
			filePath += fileName + ".bin";
			
			var fileNameWithVersion = fileName + FIRMWARE_NAME_SEPARATOR + dictionary[stringFromEnums] + ".bin";

			if (!InternetConnectionService.IsConnectedToInternet)
			{
				try
				{
					if (File.Exists(filePath))
						File.Delete(filePath);

					// The installer copy must carry the same versioned name. After an offline
					// check, that version came from the installer's own versions file.
					File.Copy(InstallerFirmwareFilesPath + fileNameWithVersion, filePath);
				}
				catch (Exception e)
				{
					ErrorInformer.AddErrorMessage("Couldn't delete/copy the installers firmware file.");
					ErrorInformer.AddException(e);
					return false;
				}

				return true;
			}

			string firmwareUrlBase = string.Empty;
			// The URL below uses whatever value the callback has stored in firmwareUrlBase by the
			// time the URL is built.
			AzureConnectionManager.GetPathWithAction(AzurePaths.firmware, (string s) => firmwareUrlBase = s);

			var webRequestString =
				$"{DownloadServer}{firmwareUrlBase}{fileName}{FIRMWARE_NAME_SEPARATOR}{dictionary[stringFromEnums]}.bin";

			try
			{
				if (File.Exists(filePath))
				{
					ErrorInformer.AddMessage("Found existing firmware file. Attempting delete");
					File.Delete(filePath);
				}
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage("Couldn't delete, or find, firmware file at path: " + filePath);
				ErrorInformer.AddException(e);
				return false;
			}

			try
			{
				var client = new WebClient();
				client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
				ErrorInformer.AddMessage("Attempting to download file: " + webRequestString + " to path: " + filePath);
				client.DownloadFile(webRequestString, filePath);
				client.Dispose();
			}
			catch (Exception e)
			{
				ErrorInformer.AddMessage("Couldn't download firmware file");
				ErrorInformer.AddException(e);
				return false;
			}

			if (!File.Exists(filePath))
				return false;

			return true;
		}
		
		/// <summary>
		/// Id "X" gives "&lt;FIRMWARE_NAME_BASE&gt; - X.bin". Without the extension, this is the
		/// form passed to DownloadLatestFirmwareSTM, which appends ".bin" itself.
		/// </summary>
		private static string GetLocalFirmwareFileName(string stringFromEnums, bool withExtension = true)
		{
			return FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + stringFromEnums + (withExtension ? ".bin" : string.Empty);
		}

		/// <summary>
		/// Resolves to DownloadFolder\Firmware\&lt;id&gt;\&lt;name&gt;.bin, the exact path
		/// AcquireFirmware writes to, so the two must change together.
		/// </summary>
		private static string GetLocalFirmwareFilePath(string stringFromEnums)
		{
			var firmwareName = GetLocalFirmwareFileName(stringFromEnums);
			return DownloadFolder + @"Firmware\" + stringFromEnums + @"\" + firmwareName;
		}
		
		private static string GetLocalBootloaderUpdaterFileName(string stringFromEnums, bool withExtension = true)
		{
			return BOOTLOADER_UPDATER_NAME_BASE + FIRMWARE_NAME_SEPARATOR + stringFromEnums + (withExtension ? ".bin" : string.Empty);
		}

		/// <summary>
		/// Same layout under BootloaderUpdater\ for the bootloader updater image.
		/// </summary>
		private static string GetLocalBootloaderUpdaterFilePath(string stringFromEnums)
		{
			var firmwareName = GetLocalBootloaderUpdaterFileName(stringFromEnums);
			return DownloadFolder + @"BootloaderUpdater\" + stringFromEnums + @"\" + firmwareName;
		}

		/// <summary>
		/// Entry point for updating a connected device. Input is locked on the calling thread. A
		/// thread-pool task then downloads the firmware (plus a bootloader updater when needed),
		/// checks the CAN precondition, sends the device into bootloader mode and hands off to the
		/// CAN or USB flashing path. On the early returns inside the task, the helper that failed
		/// or the explicit DisableFirmwareUpdateMode call unlocks input.
		/// </summary>
		public static void UpdateRenroTorDeviceFirmware(RenroTorDevice device)
		{
			EnableFirmwareUpdateMode();
			
			Task.Run(() =>
			{
				var deviceIdentifier = device.GetDeviceIdentifier();
				var firmwareIdentifiers = device.GetFirmwareIdentifiers();
				if(!AcquireFirmware(firmwareIdentifiers,
					device.GetDeviceName(), out var stringFromEnums, FirmwareType.Firmware))
					return;

				// The bootloader updater is fetched only when the device reports its bootloader as
				// both outdated and updateable. If that download fails, the whole update stops
				// before the device is touched.
				var updateBootloader = device.BootloaderVersion.UpdateState == UpdateState.OutDated && device.BootloaderVersion.Updateable;

				if (updateBootloader)
				{
					if(!AcquireFirmware(firmwareIdentifiers,
						device.GetDeviceName(), out var bootloaderStringFromEnums, FirmwareType.BootloaderUpdater))
						return;
				}
				
				ErrorInformer.AddMessage("Firmware file downloaded - proceeding with update");

				// A HiCan connection means the device is reached through a wheelbase acting as CAN
				// host. The cast requires the communicator and its host device to be of those
				// concrete types.
				var canDeviceUpdate = device.UsbConnectionType == SimDeviceUsbConnectionType.HiCan;

				if (canDeviceUpdate)
				{
					var renroTorWheelbase = (RenroTorWheelbase)((DeviceUsbCommunicatorHiCan) device.DeviceCommunicator).DeviceUsbCommunicatorCanHost.Device;

					// The host exposes a single ConnectedCanBootloaderDevice, so a second device
					// cannot be flashed while one is already in bootloader mode.
					if (renroTorWheelbase.ConnectedCanBootloaderDevice != null)
					{
						ErrorInformer.AddErrorMessage("Can device host already has a device in bootloader mode. " +
						                              device.GetDeviceName() +
						                              " Can't be updated while this is the case");
						DisableFirmwareUpdateMode();
						return;
					}
				}
				
				// Bootloader info is looked up by the same firmware identifiers: USB ids, wait
				// times, start address and path filters. Without it, the device is not sent into
				// bootloader mode.
				var info = GlobalDeviceManager.GetBootloaderDeviceInfo(firmwareIdentifiers);

				if (info == null)
				{
					ErrorInformer.AddErrorWithTrace("Unable to get bootloader device info for " + device.GetDeviceName() + " during update attempt", null);
					DisableFirmwareUpdateMode();
					return;
				}

				// From here the device restarts into its bootloader. The CAN path ignores
				// updateBootloader; the USB path flashes at the start address taken from the
				// bootloader info.
				device.EnterBootloaderMode();
				
				if (canDeviceUpdate)
				{
					var canUsbCommunicator = ((DeviceUsbCommunicatorHiCan) device.DeviceCommunicator).DeviceUsbCommunicatorCanHost;
					GetAndUpdateCanBootloaderDevice(info, canUsbCommunicator, stringFromEnums);
				}
				else
				{
					UpdateDeviceTypeInBootloaderMode(info, deviceIdentifier, stringFromEnums,
						info.AddressFirmwareStart, device.GetDeviceName(), false, updateBootloader);
				}
			});
		}

		/// <summary>
		/// Polls the wheelbase for up to the first bootloader id's MaxWaitTimeMs; each round
		/// requests status, refreshes the CAN device list and reruns detection. With no bootloader
		/// device yet, it sleeps 200 ms. A bootloader device with different identifiers makes it
		/// loop again at once, without sleeping. Only a device whose identifiers match is flashed;
		/// on timeout, input is unlocked and the user is notified.
		/// </summary>
		private static void GetAndUpdateCanBootloaderDevice(BootloaderDeviceInfo bootloaderDeviceInfo, DeviceUsbCommunicator canHostCommunicator, string stringFromEnums)
		{
			var startTime = DateTime.UtcNow;
			var maxWaitTime = TimeSpan.FromMilliseconds(bootloaderDeviceInfo.BootloaderIds[0].MaxWaitTimeMs);
			var renroTorWheelbase = (RenroTorWheelbase) canHostCommunicator.Device;
			var detected = false;
			
			ErrorInformer.AddMessage("CAN device update: Looking for bootloader device " + stringFromEnums);

			while (DateTime.UtcNow - startTime < maxWaitTime)
			{
				renroTorWheelbase.CommunicationService.RequestStatusUpdateSynchronously(0, 100);
				renroTorWheelbase.CommunicationService.GetConnectedCanDevicesSynchronously();
				USBDeviceService.DetectConnectedCanDevices();

				if(renroTorWheelbase.ConnectedCanBootloaderDevice == null)
				{
					Thread.Sleep(200);
					continue;
				}
					
				// SequenceEqual compares the identifier lists element by element in order, so the
				// same types in a different order do not match.
				if (!bootloaderDeviceInfo.Identifiers.SequenceEqual(renroTorWheelbase.ConnectedCanBootloaderDevice.GetFirmwareIdentifiers()))
				{
					continue;
				}
					
				detected = true;
				break;
			}

			if (!detected)
			{
				DisableFirmwareUpdateMode();
				ErrorInformer.AddMessage("CAN device update: Failed to find bootloader device " + stringFromEnums);
				DialogBoxHandler.AddToNotificationQueueError("Failed to update the device because it wasn't detected in update mode. Please try again, or check the knowledge base at calvelin.com.", 20, false);
				return;
			}

			UpdateFirmwareOnCanDevice(renroTorWheelbase.ConnectedCanBootloaderDevice, stringFromEnums);
		}

		/// <summary>
		/// For a device already in bootloader mode: acquires firmware and flashes it over USB with
		/// the bootloader info looked up by the firmware identifiers. It never installs a
		/// bootloader updater first.
		/// </summary>
		public static void UpdateDeviceTypeInBootloaderModeWithTask(PidVidHolder[] bootloaderIds,
			RenroTorDeviceIdentifier deviceIdentifier,
			List<Enum> firmwareIdentifiers, ulong addressFirmwareStart, string deviceName, bool unsafeFlag)
		{
			EnableFirmwareUpdateMode();

			Task.Run(() =>
			{
				if(!AcquireFirmware(firmwareIdentifiers,
					deviceName, out var stringFromEnums, FirmwareType.Firmware))
					return;
				
				ErrorInformer.AddMessage("Firmware file downloaded - proceeding with update");

				var info = GlobalDeviceManager.GetBootloaderDeviceInfo(firmwareIdentifiers);
				
				UpdateDeviceTypeInBootloaderMode(info, deviceIdentifier, stringFromEnums,
					addressFirmwareStart, deviceName, unsafeFlag, false);
			});
		}
		
		/// <summary>
		/// For a device already in bootloader mode behind a CAN host: acquires firmware and passes
		/// it to the CAN flashing path.
		/// </summary>
		public static void UpdateCanDeviceInBootloaderModeWithTask(RenroTorBootloaderDevice bootloaderDevice)
		{
			EnableFirmwareUpdateMode();
			
			Task.Run(() =>
			{
				if(!AcquireFirmware(bootloaderDevice.GetFirmwareIdentifiers(),
					bootloaderDevice.GetDeviceName(), out var stringFromEnums, FirmwareType.Firmware))
					return;
				
				ErrorInformer.AddMessage("Firmware file downloaded - proceeding with update");

				UpdateFirmwareOnCanDevice(bootloaderDevice, stringFromEnums);
			});
		}

		private static void UpdateFirmwareOnCanDevice(RenroTorBootloaderDevice bootloaderDevice, string stringFromEnums)
		{
			// The firmware transfer to a device behind the wheelbase's CAN gateway is not known to this build: it ends as a failed update.
			HandleCanUpdateFailure(bootloaderDevice, stringFromEnums, bootloaderDevice.GetDeviceName(), "CAN device update: no firmware transfer for CAN devices");
		}

		/// <summary>
		/// Logs the message together with the device's CAN product id in hexadecimal and the device
		/// id, then unlocks input and queues an error notification.
		/// </summary>
		private static void HandleCanUpdateFailure(RenroTorBootloaderDevice bootloaderDevice, string stringFromEnums, string deviceTypehumanized, string logErrorMessage)
		{
			ErrorInformer.AddErrorWithTrace($"{logErrorMessage} {bootloaderDevice.CanPidVidHolder.Pid:X} | {stringFromEnums}", null);
			DisableFirmwareUpdateMode();
			DialogBoxHandler.AddToNotificationQueueError("Failed to update " + deviceTypehumanized + ". Please try again, or check the knowledge base at calvelin.com.", 20, false);
			return;
		}

		/// <summary>
		/// USB flashing path, run on the worker task. It opens the device under the first
		/// bootloader id that appears in time. It may then run UpdateBootloader, which replaces
		/// usbDevice with the re-enumerated device. Finally it reads the firmware file saved by
		/// AcquireFirmware and downloads it as one memory segment at addressFirmwareStart. Success
		/// and failure of that download both end in DisableFirmwareUpdateMode.
		/// </summary>
		private static void UpdateDeviceTypeInBootloaderMode(BootloaderDeviceInfo bootloaderDeviceInfo,
			RenroTorDeviceIdentifier identifier, string stringFromEnums, ulong addressFirmwareStart, string deviceName, bool unsafeFlag, bool updateBootloader)
		{
			IsUpdatingFirmware = true;

			Device usbDevice = null;
			var openUsbDevice = false;
			var pidVidHolderBootloader = new PidVidHolder(0, 0, 0);

			// Ids are tried in list order and each try can wait up to that id's MaxWaitTimeMs, so
			// the worst case is the sum of all waits. pidVidHolderBootloader keeps the id that
			// actually opened.
			foreach (var pidVidHolder in bootloaderDeviceInfo.BootloaderIds)
			{
				pidVidHolderBootloader = pidVidHolder;
				openUsbDevice = TryOpenUsbDevice(pidVidHolderBootloader, bootloaderDeviceInfo.IncompatiblePathIdentifierStrings, out usbDevice);

				if (openUsbDevice)
					break;
			}

			if (!openUsbDevice || usbDevice == null)
			{
				DisableFirmwareUpdateMode();
				ErrorInformer.AddErrorMessage("Device Update | Failed to detect device in boot mode");
				DialogBoxHandler.AddToNotificationQueueError("Failed to update the device because it wasn't detected in update mode. Please try again, or check the knowledge base at calvelin.com.", 20, false);
				return;
			}

			// && binds tighter than ||. The bootloader is updated when a pedal appears under one
			// specific vendor and product pair, or when updateBootloader is set, but never when
			// unsafeFlag is true.
			if ((identifier.DeviceType == SimDeviceType.Pedal && pidVidHolderBootloader.Vid.Equals(1155) && pidVidHolderBootloader.Pid.Equals(57105) || updateBootloader) && !unsafeFlag)
			{
				// A false result from UpdateBootloader ends the update here.
				if (!UpdateBootloader(bootloaderDeviceInfo, pidVidHolderBootloader, stringFromEnums, addressFirmwareStart, openUsbDevice,
					ref usbDevice, identifier))
					return;
				
				ErrorInformer.AddErrorMessage("Device Update | Starting FW update after successful BL update");
			}

			// If reading the file fails, GetFirmwareFileFromDisc has already unlocked input and
			// notified the user.
			if(!GetFirmwareFileFromDisc(stringFromEnums, out var file, FirmwareType.Firmware))
				return;

			// The whole image becomes one segment starting at addressFirmwareStart. For example, a
			// 64 KB file at 0x1000 covers 0x1000 through 0x10FFF.
			var segment = new Segment(addressFirmwareStart, file);
			var firmwareContainer = new RawMemory();
			firmwareContainer.TryAddSegment(segment);

			if (DownloadFileToUsbDevice(usbDevice, firmwareContainer, OnDownloadFileProgress))
			{
				if (identifier.DeviceType == SimDeviceType.Wheelbase)
				{
					Thread.Sleep( 5000 );
				}

				var doneMessage = "Completed update of " + deviceName;
				ErrorInformer.AddMessage(doneMessage);
				DialogBoxHandler.AddToNotificationQueueSuccess(doneMessage, 6, false);
			}
			else
			{
				ErrorInformer.AddErrorWithTrace(string.Format("Failed to update {0} with ids {1}", deviceName, pidVidHolderBootloader), null);
				DialogBoxHandler.AddToNotificationQueueError("Communication with " + deviceName +
				                                             " failed during update\n" +
				                                             "Please reconnect the device and try again or contact " +
				                                             "support if the issue persists", 20, false);
			}

			DisableFirmwareUpdateMode();
		}

		/// <summary>
		/// Resolves the local path for the firmware type and reads all its bytes. A read failure
		/// logs, unlocks input, notifies the user and returns false with file null.
		/// </summary>
		private static bool GetFirmwareFileFromDisc(string stringFromEnums, out byte[] file, FirmwareType firmwareType)
		{
			string fwFilePath;
			
			switch (firmwareType)
			{
				case FirmwareType.Firmware:
					fwFilePath = GetLocalFirmwareFilePath(stringFromEnums);
					break;
				case FirmwareType.BootloaderUpdater:
					fwFilePath = GetLocalBootloaderUpdaterFilePath(stringFromEnums);
					break;
				default:
					ErrorInformer.AddErrorWithTrace(
						string.Format("Unknown firmware type {0}", firmwareType), 
						null);
					file = null;
					return false;
			}
			
			try
			{
				file = File.ReadAllBytes(fwFilePath);
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage(string.Format("Failed to read firmware file of type {0} from path {1}", firmwareType, fwFilePath));
				ErrorInformer.AddException(e);
				DisableFirmwareUpdateMode();
				DialogBoxHandler.AddToNotificationQueueError("Failed to read update file. Please restart RaceHub and try again, or contact support.", 10, false);
				file = null;
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Turns the identifiers into the id string, which is returned through stringFromEnums for
		/// the later disk read. It then picks folder, base name and version list by firmware type
		/// and runs DownloadLatestFirmwareSTM. A failed download notifies the user and unlocks
		/// input before returning false, so callers can simply return.
		/// </summary>
		private static bool AcquireFirmware(List<Enum> firmwareIdentifiers, string deviceName, out string stringFromEnums, FirmwareType firmwareType)
		{
			stringFromEnums = EnumUtil.GetStringFromEnums(firmwareIdentifiers);

			string fileName;
			string firmwareDownloadPath;
			
			Dictionary<string, Version> dictionary;
			
			switch (firmwareType)
			{
				case FirmwareType.Firmware:
					firmwareDownloadPath = "Firmware";
					fileName = GetLocalFirmwareFileName(stringFromEnums, false);
					
					dictionary = _firmwareVersionsNewest;
					break;
				case FirmwareType.BootloaderUpdater:
					firmwareDownloadPath = "BootloaderUpdater";
					fileName = GetLocalBootloaderUpdaterFileName(stringFromEnums, false);
					
					dictionary = _bootloaderVersionsNewest;
					break;
				default:
					ErrorInformer.AddErrorWithTrace(
						string.Format("Unknown firmware type {0}", firmwareType), 
						null);
					
					return false;
			}
			
			// Must resolve to the same folder as GetLocalFirmwareFilePath or
			// GetLocalBootloaderUpdaterFilePath, for example DownloadFolder\Firmware\X\.
			var folder = DownloadFolder + firmwareDownloadPath + @"\" + stringFromEnums + @"\";

			if (!DownloadLatestFirmwareSTM(stringFromEnums,
				folder, fileName, dictionary))
			{
				ErrorInformer.AddErrorMessage( firmwareDownloadPath + " download for " + deviceName + " failed | " );
				DialogBoxHandler.AddToNotificationQueueError("Failed to download the update. Please check your internet connection.", 10,
					false);
				DisableFirmwareUpdateMode();
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Flashes the bootloader updater image, then reopens the device once it re-enumerates.
		/// usbDevice comes in open and leaves either null or the newly opened device, which the
		/// caller then flashes with firmware. If more than one bootloader device with the same ids
		/// remains after path filtering, it stops before flashing anything.
		/// </summary>
		private static bool UpdateBootloader(BootloaderDeviceInfo bootloaderDeviceInfo, PidVidHolder pidVidHolderInUse, string stringFromEnums, ulong addressFirmwareStart, bool openUsbDevice,
			ref Device usbDevice, RenroTorDeviceIdentifier renroTorDeviceIdentifier)
		{
			var deviceInfo = usbDevice.Info;

			// Lists every USB device with the same vendor and product id as the opened one.
			var allMatchingProductOnAllDevices = UsbDevice.AllDevices.FindAll(x =>
				x.Vid == deviceInfo.VendorId && x.Pid == deviceInfo.ProductId);

			// Only changes the wording of the dialog shown when several devices are found.
			bool isPreservePedal = deviceInfo.VendorId == 1155 && deviceInfo.ProductId == unchecked((ushort)(-8431));

			string deviceTypeHumanized = renroTorDeviceIdentifier.DeviceType.Humanize(LetterCasing.LowerCase);
			
			// incompatibleDevices keeps the entries whose lowercased path contains none of the
			// identifier strings. The loop below logs every entry that was left out.
			var incompatibleDevices = allMatchingProductOnAllDevices.FindAll(registry =>
			{
				var lowerInvariant = registry.DevicePath.ToLowerInvariant();

				return !bootloaderDeviceInfo.IncompatiblePathIdentifierStrings.Any(identifierString => lowerInvariant.Contains(identifierString));
			});

			foreach (var registry in allMatchingProductOnAllDevices)
			{
				if(!incompatibleDevices.Contains(registry))
				{
					ErrorInformer.AddErrorMessage("Bootloader Update | Removed incompatible boot device " + registry.DevicePath);
				}
			}

			// More than one remaining entry aborts the update: input is unlocked and a dialog asks
			// the user to disconnect other peripherals.
			if (incompatibleDevices.Count > 1)
			{
				DisableFirmwareUpdateMode();
				ErrorInformer.AddMessageWithTrace($"Found {incompatibleDevices.Count} bootloader devices during attempted bootloader update - aborting", null);

				string messageText = "Detected multiple devices in Bootloader/DFU/Update mode. Please disconnect your peripherals, " + 
				                     "except for the " + deviceTypeHumanized + ", " +
				                     "and try again. ";

				if(isPreservePedal)
					messageText += "A new update will be installed on your pedals, which avoids this issue going forward.";
				
				messageText += "\n\n" + "If you are unable to resolve this issue please contact support";
				
				DialogBoxHandler.SpawnConfirmationDialogAsync("Bootloader Update", messageText);
				
				return false;
			}
			
			if (UploadBootloaderUpdaterToDevice(usbDevice, stringFromEnums, addressFirmwareStart, deviceTypeHumanized))
			{
				PidVidHolder newSearchIds = null;
				
				// After the updater runs, the device comes back under new ids. The search
				// therefore switches to the first bootloader id with one specific vendor id; if
				// there is none, this returns false.
				foreach (var pidVidHolder in bootloaderDeviceInfo.BootloaderIds)
				{
					if (pidVidHolder.Vid.Equals(9267))
					{
						newSearchIds = pidVidHolder;
						break;
					}
				}

				if (newSearchIds == null)
					return false;
				
				// Setting the wait time to 30 s changes the shared holder object, so the longer
				// wait stays on that entry for later searches too.
				newSearchIds.MaxWaitTimeMs = 30000;
				ErrorInformer.AddErrorMessage("Bootloader Update | Starting search for updated bootloader device");
				// usbDevice is a ref parameter, so the caller receives the device found by this
				// new search.
				openUsbDevice = TryOpenUsbDevice(newSearchIds, bootloaderDeviceInfo.IncompatiblePathIdentifierStrings, out usbDevice);
			}
			else
				return false;

			if (!openUsbDevice || usbDevice == null)
			{
				DisableFirmwareUpdateMode();
				DialogBoxHandler.AddToNotificationQueueError("Failed to detect the " + deviceTypeHumanized + " in update mode. Please try again, or contact support.", 10, false);
				return false;
			}
			
			InputLockerManager.SetMessageTextString("Bootloader update has been applied. Updating " + deviceTypeHumanized + " software");
			ErrorInformer.AddErrorMessage("Bootloader Update | Found updated device");

			return true;
		}

		/// <summary>
		/// Locks input, shows the loading bar at zero and sets IsUpdatingFirmware. Its counterpart
		/// DisableFirmwareUpdateMode unlocks input and clears the flag but does not change the
		/// loading bar setting.
		/// </summary>
		private static void EnableFirmwareUpdateMode()
		{
			InputLockerManager.EnableInputLocker();
			InputLockerManager.SetLoadingBarEnable(true);
			InputLockerManager.SetLoadingBarValueNormalized(0.0f);
			IsUpdatingFirmware = true;
		}

		private static void DisableFirmwareUpdateMode()
		{
			InputLockerManager.DisableInputLocker();
			IsUpdatingFirmware = false;
		}

		/// <summary>
		/// Subscribes the progress callback, then downloads the memory image, manifests, closes and
		/// disposes the device, in that order. Any exception is logged and turned into false. A new
		/// handler is added on each call, and the device is disposed only when all steps succeed.
		/// </summary>
		public static bool DownloadFileToUsbDevice(Device usbDevice, RawMemory rawMemory, Action<object, ProgressChangedEventArgs> downloadProgressChangedMethod)
        {
            usbDevice.DownloadProgressChanged += (o, e) => downloadProgressChangedMethod.Invoke(o, e);
            try
            {
                usbDevice.DownloadFirmware(rawMemory);
                usbDevice.Manifest();
                usbDevice.Close();
                usbDevice.Dispose();
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the updater image saved by AcquireFirmware, refuses an empty file and downloads it
        /// at addressFirmwareStart like normal firmware. It has no catch, so a USB error during the
        /// download escapes to the caller. The device is closed and disposed afterwards, which is
        /// why UpdateBootloader must open it again.
        /// </summary>
        private static bool UploadBootloaderUpdaterToDevice(Device usbDevice, string stringFromEnums, ulong addressFirmwareStart, string deviceTypeHumanized)
        {
            if(!GetFirmwareFileFromDisc(stringFromEnums, out var file, FirmwareType.BootloaderUpdater))
	            return false;
            
            // An empty image is reported to the user as a failed download.
            if (file.IsNullOrEmpty())
            {
	            DialogBoxHandler.AddToNotificationQueueError("Failed to download firmware update.\n\nPlease check your internet connection.", 3, false);
	            ErrorInformer.AddErrorMessage("Bootloader Update | Failed to download firmware update");
	            DisableFirmwareUpdateMode();
	            return false;
            }

            Segment segment = new Segment(addressFirmwareStart, file);

            RawMemory firmwareContainer = new RawMemory();
            firmwareContainer.TryAddSegment(segment);
            
            InputLockerManager.SetMessageTextString("Updating bootloader - Do not disconnect your " + deviceTypeHumanized);
            usbDevice.DownloadProgressChanged += OnDownloadFileProgress;
            usbDevice.DownloadFirmware(firmwareContainer);
            usbDevice.Manifest();

            usbDevice.Close();
            usbDevice.Dispose();

            ErrorInformer.AddErrorMessage("Bootloader Update | Downloaded bootloader updater to device");
            InputLockerManager.SetMessageTextString("New bootloader has been downloaded. Waiting for update to be applied");
            InputLockerManager.SetLoadingBarValueNormalized(0);

            return true;
        }

        /// <summary>
        /// Last logged percentage. It is shared by all downloads and never reset between them.
        /// </summary>
        private static int progressLast = 0;

        /// <summary>
        /// Logs only when the percentage changes and moves the loading bar to percentage/100, so 37
        /// gives 0.37. Exceptions from the UI calls are logged and swallowed here.
        /// </summary>
        private static void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs)
        {
	        try
	        {
		        if (progressLast != eventArgs.ProgressPercentage)
		        {
			        ErrorInformer.AddErrorMessage($"Firmware Download Progress: {eventArgs.ProgressPercentage}");
			        progressLast = eventArgs.ProgressPercentage;
		        }

		        InputLockerManager.SetLoadingBarValueNormalized(eventArgs.ProgressPercentage / 100f);
	        }
	        catch (Exception e)
	        {
		        ErrorInformer.AddException(e);
	        }
        }

        /// <summary>
        /// Polls every 100 ms until pidVidHolder.MaxWaitTimeMs has passed. Each round first scans
        /// for a registry entry with the wanted ids whose lowercased path contains none of the
        /// incompatible strings. Once such an entry has been seen, deviceEntryFound stays true, and
        /// every later round tries to open the first matching device from the filtered list.
        /// Returns true with usbDevice set on the first successful open, or false with usbDevice
        /// null after the timeout.
        /// </summary>
        public static bool TryOpenUsbDevice(PidVidHolder pidVidHolder, List<string> incompatiblePathIdentifierStrings, out Device usbDevice)
        {
	        var sw = new Stopwatch();
	        sw.Start();
		
	        var deviceEntryFound = false;
	        var openSuccess = false;
	        var deviceEntryFoundTime = 0L;
	        var openTryCount = 0;
	        
	        usbDevice = null;

	        while (sw.ElapsedMilliseconds < pidVidHolder.MaxWaitTimeMs)
	        {
		        // deviceEntryFoundTime ends up as the time of the last matching entry in the most
		        // recent scan; it is used only in the log message.
		        foreach (UsbRegistry registry in UsbDevice.AllDevices)
		        {
			        if (registry.Vid != pidVidHolder.Vid ||
			            registry.Pid != pidVidHolder.Pid) 
				        continue;
			        
			        var lowerInvariant = registry.DevicePath.ToLowerInvariant();

			        if(incompatiblePathIdentifierStrings.Any(identifierString => lowerInvariant.Contains(identifierString)))
				        continue;
			        
			        deviceEntryFound = true;
			        deviceEntryFoundTime = sw.ElapsedMilliseconds;
		        }

		        if (deviceEntryFound)
		        {
			        try
			        {
				        // Device.OpenFirst is given the device list with incompatible paths
				        // removed, so only devices on allowed paths are offered to it.
				        usbDevice = Device.OpenFirst(UsbDevice.AllDevices.FindAll(x => !incompatiblePathIdentifierStrings.Any(identifierString => x.DevicePath.ToLowerInvariant().Contains(identifierString))), pidVidHolder.Vid, pidVidHolder.Pid);
				        openSuccess = true;
				        ErrorInformer.AddMessage(string.Format("Found device {0:X4}:{1:X4} ", pidVidHolder.Vid, pidVidHolder.Pid) +
				        String.Format("after {0} ms, and {1} tries", deviceEntryFoundTime, openTryCount));
				        break;
			        }
			        catch (Exception e)
			        {
				        ErrorInformer.AddException(e);
				        usbDevice = null;
			        }
		        }

		        // Failed opens and rounds without a device both count as tries; the count is used
		        // only in the log.
		        openTryCount++;
		        Thread.Sleep(100);
	        }

	        return openSuccess;
        }

        /// <summary>
        /// Replaces the newest-firmware map with a new one on each check. Offline it is filled from
        /// the installer's "&lt;version&gt; - Firmware Versions.txt". Online it comes from a file
        /// whose name carries the application version, such as "NewestFirmwareVersions - RaceHub
        /// 1.4.2.txt", so each app version reads its own list.
        /// </summary>
        private static void GetNewestFirmwareVersions()
        {
	        _firmwareVersionsNewest = new Dictionary<string, Version>(Enum.GetValues(typeof(MelteNo.SimDeviceType)).Length);
	        
	        if (!InternetConnectionService.IsConnectedToInternet)
	        {
		        ParseTypeAndVersionFromInstallerFiles(_firmwareVersionsNewest);
		        return;
	        }

	        string firmwareUrlBase = string.Empty;
	        AzureConnectionManager.GetPathWithAction(AzurePaths.firmware,
		        (string s) => firmwareUrlBase = s);

	        DownloadAndParseTypeAndVersionFile(DownloadServer + firmwareUrlBase + "NewestFirmwareVersions - RaceHub " + CurrentVersion.ToString(3) + ".txt",
                _firmwareVersionsNewest);
        }
        
        private static void GetNewestBootloaderVersions()
        {
	        _bootloaderVersionsNewest = new Dictionary<string, Version>(Enum.GetValues(typeof(MelteNo.SimDeviceType)).Length);

	        // Offline the bootloader map stays empty. Bootloader lookups then return null and
	        // bootloader updater downloads fail.
	        if (!InternetConnectionService.IsConnectedToInternet)
	        {
		        ErrorInformer.AddErrorMessage("No internet connection - cannot get bootloader versions");
		        return;
	        }

	        string firmwareUrlBase = string.Empty;
	        AzureConnectionManager.GetPathWithAction(AzurePaths.firmware,
		        (string s) => firmwareUrlBase = s);

	        DownloadAndParseTypeAndVersionFile(DownloadServer + firmwareUrlBase + "NewestBootloaderVersions.txt",
		        _bootloaderVersionsNewest);
        }

        /// <summary>
        /// Reads the versions list shipped with the installer for this application version and
        /// parses it into dictionary.
        /// </summary>
        private static void ParseTypeAndVersionFromInstallerFiles(Dictionary<string, Version> dictionary)
        {
	        var file = FileUtil.GetFileIfExists(InstallerFirmwareFilesPath + CurrentVersion.ToString(3) + " - Firmware Versions.txt");

	        ParseFirmwareFile(InstallerFirmwareFilesPath + CurrentVersion.ToString(3) + " - Firmware Versions.txt", file, 
		        dictionary);
        }
        
        /// <summary>
        /// Downloads the list as a string, bypassing caches. A network error is logged and leaves
        /// dictionary unchanged; null arguments are ignored.
        /// </summary>
        private static void DownloadAndParseTypeAndVersionFile(string filePath, Dictionary<string, Version> dictionary)
        {
	        if(dictionary == null || filePath == null)
		        return;
	        
	        using ( var client = new WebClient() )
	        {
		        client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
		        
		        string fileContents;
		        
		        try
		        {
			        fileContents = client.DownloadString(filePath);
		        }
		        catch (Exception e)
		        {
			        ErrorInformer.AddErrorWithTrace("Unable to get download from server.\nPath: " + filePath + " " + e, Environment.StackTrace);
			        return;
		        }

		        ParseFirmwareFile(filePath, fileContents, dictionary);
	        }
        }

        /// <summary>
        /// Parses lines of the form "ids=version"; for example, "Wheelbase,Initium=1.9.31" gives
        /// the key "WheelbaseInitium" and version 1.9.31. Lines without exactly one '=' are logged
        /// and skipped. A bad version is logged and skipped, and so is a repeated key, because
        /// Dictionary.Add throws; the first occurrence wins.
        /// </summary>
        private static void ParseFirmwareFile(string filePath, string file, Dictionary<string, Version> dictionary)
        {
	        if (file.IsNullOrEmpty())
	        {
		        ErrorInformer.AddErrorMessage("Failed to parse firmware version file - file is empty");
		        return;
	        }

	        // Because the text is split only on '\n', a final empty line fails the '=' test and is
	        // logged as invalid.
	        var splitLines = file.Split(new char[]{'\n'});

	        for (var lineIndex = 0; lineIndex < splitLines.Length; lineIndex++)
	        {
		        var line = splitLines[lineIndex];
		        var lineSplit = line.Split(new char[]{'='});

		        if (lineSplit.Length != 2)
		        {
			        ErrorInformer.AddErrorMessage($"Failed to parse firmware version file line {lineIndex} - invalid format");
			        continue;
		        }

		        try
		        {
			        // Commas are removed and the pieces joined, then only the ends are trimmed, so
			        // any space after a comma stays inside the key.
			        var key = lineSplit[0].Split(new char[]{','}).Aggregate(string.Empty,
				        (s1, s2) => s1 + s2).Trim();

			        var version = Version.Parse(lineSplit[1]);

			        dictionary.Add(key, version);
		        }
		        catch (Exception e)
		        {
			        ErrorInformer.AddErrorMessage("Error while parsing file from path " + filePath + " | " + line);
			        ErrorInformer.AddException( e );
		        }
	        }
        }

        /// <summary>
        /// Reads "key=min[,max]" lines from the supported-versions file for this application
        /// version. Online the file is downloaded into DownloadFolder; offline the copy kept from
        /// an earlier run is read. Entries overwrite by key, so a downloaded range replaces the
        /// constructor default, and keys missing from the file keep their previous range.
        /// "Pedal=2.5.2,3.0.0" sets min 2.5.2 and max 3.0.0; "Pedal=2.5.2" leaves the maximum null.
        /// </summary>
        private static void GetSupportedFirmwareVersions()
        {
	        using ( var client = new WebClient() )
	        {
		        client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
		        
		        string file = null;
		        
		        string racehubSupportedVersionsFilename = "RaceHub V" + CurrentVersion.ToString( 3 ) + " Supported Firmware Versions.txt";
		        string racehubSupportedVersionsFilePath = DownloadFolder + racehubSupportedVersionsFilename;

		        if (!InternetConnectionService.IsConnectedToInternet)
			        file = FileUtil.GetFileIfExists(racehubSupportedVersionsFilePath);
		        else
			        file = DownloadFile(racehubSupportedVersionsFilePath, racehubSupportedVersionsFilename, client);

		        // Only null stops here. An empty string yields one line without '=', which is
		        // skipped.
		        if(file == null)
			        return;

		        foreach (var line in file.Split(new char[]{'\n'}))
		        {
			        var lineSplit = line.Split(new char[]{'='});

			        // Unlike ParseFirmwareFile, extra '=' signs are allowed; only the text between
			        // the first and second '=' is read.
			        if (lineSplit.Length < 2)
				        continue;

			        var versionsSplit = lineSplit[1].Split(new char[]{','});
			        
			        try
			        {
				        var key = lineSplit[0].Split(new char[]{','}).Aggregate(string.Empty,
					        (s1, s2) => s1 + s2).Trim();

				        var minVersion = Version.Parse(versionsSplit[0]);

				        Version maxVersion = null;
				        
				        if(versionsSplit.Length > 1)
					        maxVersion = Version.Parse(versionsSplit[1]);

				        FirmwareVersionsSupported[key] = new MelteNoupportedVersions(minVersion, maxVersion);
			        }
			        catch (Exception e)
			        {
				        ErrorInformer.AddMessageWithTrace("Error while parsing supported firmware versions", Environment.StackTrace);
				        ErrorInformer.AddException( e );
			        }
		        }
	        }
        }

        /// <summary>
        /// Downloads fileName from the release folder for release or release-candidate builds and
        /// debugging or editor sessions, and from the dev folder for other builds. It saves the
        /// bytes to filePath and returns the text read back from disk. Callers choose the release
        /// or test file name by a different set of build types, so a user-test build asks the dev
        /// folder for the release file name.
        /// </summary>
        private static string DownloadFile(string filePath, string fileName, WebClient client)
        {
	        bool writtenFile = false;
	        bool redFile = false;

	        byte[] file = null;
	        string pathToDownload = String.Empty;
	        
	        try
	        {
		        string remoteAddress;
		        
		        var swVersion = GetSWVersion.GetVersionType();
		        if (swVersion == SWVersionType.RELEASE || swVersion == SWVersionType.RELEASECANDIDATE || DebugManager.IsDebugging || DebugManager.IsEditor)
		        {
			        remoteAddress = DownloadServer + AzureConnectionManager.RACEHUB_URL_BASE + fileName;
		        }
		        else
		        {
			        remoteAddress = DownloadServer + "racehubdev/" + fileName;
		        }

		        pathToDownload = remoteAddress;
		        file = client.DownloadData(remoteAddress);
		        // writtenFile is set as soon as the data is in memory, before the file is created.
		        // A failing File.Create therefore still lets the catch return the downloaded text.
		        writtenFile = true;
		        using ( var writer = File.Create(filePath) )
		        {
			        writer.Write( file );
		        }

		        if (!File.Exists(filePath))
		        {
			        ErrorInformer.AddMessageWithTrace("Supported firmware versions file wasn't saved properly", Environment.StackTrace);
			        return null;
		        }
		        redFile = true;
		        return FileUtil.GetFileIfExists(filePath);
	        }
	        catch (Exception e)
	        {
		        ErrorInformer.AddMessage("Unable to access path: " + filePath );
		        ErrorInformer.AddErrorWithTrace("Unable to get file from server: " + pathToDownload + " " + e, Environment.StackTrace);
		        
		        //Try to get the encoding directly from the data multiple approaches has been seen to yield different results so we first try to get it directly from the server.
		        if(writtenFile && !redFile)
			        return Encoding.Default.GetString(file);

		        // A download that fails on the network leaves writtenFile false, so the catch
		        // falls back to the previous copy at filePath.
		        return FileUtil.GetFileIfExists(filePath);
	        }
        }

        /// <summary>
        /// Starts the installer download and returns an action that runs the installer and quits.
        /// progressAction receives the fraction done, the averaged bytes per second and a done
        /// flag; completion is reported as (1, -1, true). If an earlier call already finished the
        /// download, it reports completion at once and returns the same action without downloading
        /// again. Invoking the returned action before completion is reported would start a setup
        /// file that is not fully written.
        /// </summary>
        public static Action DownloadAndInstallNewestVersion(Action<float, int, bool> progressAction, Action failureAction)
        {
	        string setupFilePath = DownloadFolder + "setup.exe";
	        
	        if (_hasDownloadedRaceHubUpdate)
	        {
		        progressAction.Invoke(1f, -1, true);
		        return () =>
		        {
			        Process.Start( setupFilePath );
			        ApplicationQuitManager.Quit();
		        };
	        }
				
	        using ( var client = new WebClient() )
	        {
		        client.CachePolicy = new RequestCachePolicy( RequestCacheLevel.BypassCache );
		        // An older setup.exe is deleted so the download writes a fresh file.
		        if ( File.Exists( setupFilePath ) )
			        File.Delete( setupFilePath );

		        var bytesRecievedLast = 0L;
		        var lastTime = DateTime.Now;
		        var bytesPerSecondOverTime = new List<int>();
		        var bytesPerSecondOverTimeMax = 50; // avg over 50 ticks

		        // Each progress event turns the bytes received since the previous event, and the
		        // time elapsed, into a rate. Negative rates count as 0 and only the last 50 rates
		        // are averaged; for example, 200000 bytes in 0.5 s adds 400000 to the window.
		        client.DownloadProgressChanged += ( obj, args ) =>
		        {
			        var bytesChanged = args.BytesReceived - bytesRecievedLast;
			        var timeSinceUpdate = (DateTime.Now - lastTime).TotalSeconds;
			        var bytesPerSecond = (int)(bytesChanged / timeSinceUpdate);
			        if( bytesPerSecond >= 0 )
				        bytesPerSecondOverTime.Add( bytesPerSecond );
			        else
				        bytesPerSecondOverTime.Add( 0 );
			        
			        if ( bytesPerSecondOverTime.Count > bytesPerSecondOverTimeMax )
			        {
				        bytesPerSecondOverTime.RemoveAt( 0 );
				        bytesPerSecondOverTime.TrimExcess();
			        }

			        // The fraction is bytes received over the total, so 25 MB of 100 MB gives
			        // 0.25.
			        progressAction.Invoke( args.BytesReceived / (float)args.TotalBytesToReceive, (int) bytesPerSecondOverTime.Average(), false );

			        lastTime = DateTime.Now;
			        bytesRecievedLast = args.BytesReceived;
		        };

		        // On error the failure action runs and the connection state is rechecked. On
		        // success the flag is set so a later call skips the download.
		        client.DownloadFileCompleted += ( obj, args ) =>
		        {
			        if ( args.Error != null )
			        {
				        ErrorInformer.AddException(args.Error);
				        failureAction.Invoke();
				        InternetConnectionService.CheckInternetConnectionState();
				        return;
			        }
			        
			        _hasDownloadedRaceHubUpdate = true;
			        
			        progressAction.Invoke( 1f, -1, true );
		        };

		        // The async download is started from a thread-pool task. When offline, the failure
		        // action runs instead. It also runs when starting the download throws, for example
		        // when _raceHubSoftwareDownloadUrl is empty and new Uri rejects it.
		        Task.Run( () =>
		        {
			        try
			        {
				        if (!InternetConnectionService.IsConnectedToInternet)
					        failureAction.Invoke();
				        else
					        client.DownloadFileAsync( new Uri( _raceHubSoftwareDownloadUrl ), setupFilePath );
			        }
			        catch ( Exception e )
			        {
				        ErrorInformer.AddErrorMessage( e.ToString() );
				        failureAction.Invoke();
				        return;
			        }
		        } );

		        return () =>
		        {
			        Process.Start( setupFilePath );
			        ApplicationQuitManager.Quit();
		        };
	        }
        }

        /// <summary>
        /// Reads a date from fixed positions: a two-digit day at 9, month at 12 and year at 15,
        /// adding 2000 to the year; if that fails, the same layout starting at 7. For example,
        /// characters "03" at 9, "11" at 12 and "22" at 15 give 3 November 2022. If both attempts
        /// fail, 1 January 2000 is returned.
        /// </summary>
        public static DateTime GetFirmwareDate( string firmwareString )
        {
	        var date = new DateTime( 2000,1,1);
	        try
	        {
		        var day   = Convert.ToInt32( firmwareString.Substring( 9 , 2 ) );
		        var month = Convert.ToInt32( firmwareString.Substring(  12 , 2 ) );
		        var year  = Convert.ToInt32( firmwareString.Substring( 15 , 2 ) ) +2000;
		        date = new DateTime( year, month, day );

	        }catch ( Exception e )
	        {
		        try
		        {
			        var day   = Convert.ToInt32( firmwareString.Substring( 7 , 2 ) );
			        var month = Convert.ToInt32( firmwareString.Substring( 10 , 2 ) );
			        var year  = Convert.ToInt32( firmwareString.Substring( 13 , 2 ) ) +2000; 
			        date = new DateTime( year, month, day );
		        } catch ( Exception e2 )
		        {
			        
		        }
	        }
	        return date;
        }
        
        /// <summary>
        /// Builds a four-character type from fixed positions. When the two characters at 9 parse as
        /// a number, it takes characters 7–8 plus 17–18; otherwise characters 4–5 plus 15–16. Null
        /// gives an empty string. The fallback is outside any try, so a string too short for it
        /// throws to the caller.
        /// </summary>
        public static string GetFirmwareType( string firmwareString )
        {
	        if (firmwareString == null)
		        return "";
		    
	        string type = "";
	        try
	        {
		        var delta = Convert.ToInt32( firmwareString.Substring( 9, 2 ) );
		        type      = firmwareString.Substring( 7, 2 );
		        type += firmwareString.Substring( 17, 2 );
	        }catch ( Exception e )
	        {
		        type  = firmwareString.Substring( 4, 2 );
		        type += firmwareString.Substring( 15, 2 );
	        }
	        return type;
        }

        /// <summary>
        /// Maps a.CompareTo(b) to a state for a: 1.2.0 against 1.3.0 is OutDated, equal versions
        /// are Official, and 1.4.0 against 1.3.0 is Beta. A null b counts as smaller, which gives
        /// Beta; a null a throws.
        /// </summary>
        public static UpdateState CompareVersions(Version a, Version b)
        {
	        var compared = a.CompareTo(b);
	        
	        if(compared < 0)
		        return UpdateState.OutDated;
	        
	        if(compared == 0)
		        return UpdateState.Official;

	        return UpdateState.Beta;
        }
        
        /// <summary>
        /// Selects the file name base, folder and version list in AcquireFirmware and the local
        /// path in GetFirmwareFileFromDisc; both switches log and fail on any other value.
        /// </summary>
        private enum FirmwareType
        {
	        Firmware,
	        BootloaderUpdater
        }
	}
}
