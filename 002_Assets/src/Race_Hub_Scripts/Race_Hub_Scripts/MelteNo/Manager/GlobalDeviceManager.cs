/*
 * Keeps the shared registry of devices, split into devices still initializing, fully connected
 * devices and bootloader devices, each keyed by the device's hash id, and raises change events
 * whenever entries are added or removed. The static constructor finds the implementing types
 * through TypeUtil and reads static properties from each by reflection, building per-type id
 * tables that the public getters return as freshly built dictionaries. Devices normally enter
 * InitializingMelteNo, then MoveFromInitializingToConnected moves them to ConnectedMelteNo and
 * raises an Added event. The Create methods only instantiate types found during that discovery and
 * return null for any other type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using MadWizard.WinUSBNet;

namespace Race_Hub_Scripts.MelteNo.Manager
{
	public static class GlobalDeviceManager
	{
		/// <summary>
		/// Implementation types of IRenroTorDevice found at type load, used both to fill the id
		/// table and to gate CreateRenroTorDevice.
		/// </summary>
		public static readonly IEnumerable<Type> RenroTorDeviceTypes;
		public static readonly IEnumerable<Type> BootloaderDeviceTypes;
		public static readonly IEnumerable<Type> RenroTorWinUsbDeviceTypes;
		/// <summary>
		/// Per-type tables filled only by the Populate methods in the static constructor; a type
		/// whose required static properties are missing is skipped, so it can be in the matching
		/// type set without having an entry here.
		/// </summary>
		private static ConcurrentDictionary<Type, DeviceIdAndGamepadCollections> _renroTorDeviceIdsDict;
		private static ConcurrentDictionary<Type, BootloaderDeviceInfo> _bootloaderDeviceIdsDict;
		private static ConcurrentDictionary<Type, WinDeviceIdAndGamepadCollections> _renroTorWinDeviceIdsDict;

		/// <summary>
		/// Builds a new dictionary on every read and fills it with each value's Copy() result, so
		/// callers adding or removing keys never change the internal table.
		/// </summary>
		public static ConcurrentDictionary<Type, DeviceIdAndGamepadCollections> RenroTorDeviceIdsDict
		{
			get
			{
				ConcurrentDictionary<Type, DeviceIdAndGamepadCollections> ret = new ConcurrentDictionary<Type, DeviceIdAndGamepadCollections>();
				foreach (KeyValuePair<Type, DeviceIdAndGamepadCollections> keyValuePair in _renroTorDeviceIdsDict)
				{
					ret[keyValuePair.Key] = keyValuePair.Value.Copy();
				}

				return ret;
			}
		}

		public static ConcurrentDictionary<Type, BootloaderDeviceInfo> BootloaderDeviceIdsDict
		{
			get
			{
				ConcurrentDictionary<Type, BootloaderDeviceInfo> ret =
					new ConcurrentDictionary<Type, BootloaderDeviceInfo>();
				foreach (KeyValuePair<Type, BootloaderDeviceInfo> keyValuePair in _bootloaderDeviceIdsDict)
				{
					ret[keyValuePair.Key] = keyValuePair.Value.Copy();
				}

				return ret;
			}
		}

		public static ConcurrentDictionary<Type, WinDeviceIdAndGamepadCollections> RenroTorWinDeviceIdsDict
		{
			get
			{
				ConcurrentDictionary<Type, WinDeviceIdAndGamepadCollections> ret = new  ConcurrentDictionary<Type, WinDeviceIdAndGamepadCollections>();
				foreach (KeyValuePair<Type, WinDeviceIdAndGamepadCollections> keyValuePair in _renroTorWinDeviceIdsDict)
				{
					ret[keyValuePair.Key] = keyValuePair.Value.Copy();
				}

				return ret;
			}
			
		}

		/// <summary>
		/// Keyed by GetDeviceHashId; a device is looked up here before InitializingMelteNo by
		/// TryGetDevice and TryRemoveDevice.
		/// </summary>
		public static readonly ConcurrentDictionary<int, RenroTorDevice> ConnectedMelteNo =
			new ConcurrentDictionary<int, RenroTorDevice>();

		public static readonly ConcurrentDictionary<int, RenroTorDevice> InitializingMelteNo =
			new ConcurrentDictionary<int, RenroTorDevice>();

		public static readonly ConcurrentDictionary<int, RenroTorBootloaderDevice> BootloaderDevices =
			new ConcurrentDictionary<int, RenroTorBootloaderDevice>();

		/// <summary>
		/// Each Populate call enumerates the type set assigned just before it, so every type
		/// discovery must stay ahead of its Populate call.
		/// </summary>
		static GlobalDeviceManager()
		{
			RenroTorDeviceTypes = TypeUtil.GetImplementationsOf<IRenroTorDevice>(new List<Type>{typeof(IRenroTorWinUsbDevice)});
			PopulateRenroTorDeviceIdsAndGamepadCollections();
			BootloaderDeviceTypes = TypeUtil.GetImplementationsOf<RenroTorBootloaderDevice>();
			PopulateBootloaderDeviceInfos();
			RenroTorWinUsbDeviceTypes = TypeUtil.GetImplementationsOf<IRenroTorWinUsbDevice>();
			PopulateRenroTorWinUsbDeviceDict();
		}


		/// <summary>
		/// AddOrUpdate keeps the device already stored under the same hash id, yet the Added event
		/// is still raised with the data of newDevice rather than the stored one.
		/// </summary>
		public static void AddDevice(RenroTorDevice newDevice)
		{
			ConnectedMelteNo.AddOrUpdate(newDevice.GetDeviceHashId(), newDevice, (hash, existingDevice) => existingDevice);
			OnDeviceChangedEvent(new DeviceChangedEventArgs(DeviceChangedEventType.Added, newDevice.GetDeviceIdentifier(), newDevice.GetDeviceHashId(), 
				newDevice.GetDeviceName(), newDevice.SerialNumber, newDevice.FirmwareVersion, newDevice.BootloaderVersion, newDevice.GetFirmwareIdentifiers()));
		}

		/// <summary>
		/// Removal tries the connected set first and falls back to the initializing set only when
		/// the id was not connected.
		/// </summary>
		public static bool TryRemoveDevice(int hashId, out RenroTorDevice outDevice)
		{
			bool success = false;
			bool initializingSuccess = false;

			if (ConnectedMelteNo.TryRemove(hashId, out RenroTorDevice oDevice))
			{
				success = true;
			}

			if (!success)
			{
				// TryRemoveInitializingDevice raises its own Removed event, so a device removed
				// from the initializing set produces two Removed events here, one from each
				// method.
				if (TryRemoveInitializingDevice(hashId, out oDevice))
				{
					initializingSuccess = true;
				}
			}

			if (success || initializingSuccess)
			{
				outDevice = oDevice;
				OnDeviceChangedEvent(new DeviceChangedEventArgs(DeviceChangedEventType.Removed, outDevice.GetDeviceIdentifier(),
					outDevice.GetDeviceHashId(), outDevice.GetDeviceName(), outDevice.SerialNumber, outDevice.FirmwareVersion, outDevice.BootloaderVersion, outDevice.GetFirmwareIdentifiers()));
				return true;
			}

			outDevice = null;
			return false;
		}

		public static bool TryRemoveInitializingDevice(int hashId, out RenroTorDevice outDevice)
		{
			if (InitializingMelteNo.TryRemove(hashId, out RenroTorDevice oDevice))
			{
				outDevice = oDevice;
				OnDeviceChangedEvent(new DeviceChangedEventArgs(DeviceChangedEventType.Removed,
					outDevice.GetDeviceIdentifier(), outDevice.GetDeviceHashId(), outDevice.GetDeviceName(), outDevice.SerialNumber, outDevice.FirmwareVersion, outDevice.BootloaderVersion, outDevice.GetFirmwareIdentifiers()));
				return true;
			}

			outDevice = null;
			return false;
		}

		/// <summary>
		/// Removes straight from the dictionary instead of through TryRemoveInitializingDevice, so
		/// no Removed event fires; AddDevice then raises only Added, using the stored instance
		/// rather than the argument. Returns false and changes nothing when the hash id is not
		/// initializing.
		/// </summary>
		public static bool MoveFromInitializingToConnected(RenroTorDevice device)
		{
			if (InitializingMelteNo.TryRemove(device.GetDeviceHashId(), out RenroTorDevice outDevice))
			{
				AddDevice(outDevice);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same keep-existing rule as AddDevice; bootloader devices have no serial number here, so
		/// the event carries an empty string.
		/// </summary>
		public static void AddBootloaderDevice(RenroTorBootloaderDevice device)
		{
			BootloaderDevices.AddOrUpdate(device.GetDeviceHashId(), device, (hash, existingDevice) => existingDevice);
			OnBootloaderDeviceChangedEvent(new DeviceChangedEventArgs()
			{
				eventType = DeviceChangedEventType.Added,
				deviceIdentifier = device.GetDeviceIdentifier(),
				deviceId = device.GetDeviceHashId(),
				serialNumber = string.Empty,
				firmwareIdentifiers = device.GetFirmwareIdentifiers(),
				deviceName = device.GetDeviceName()
			});
		}

		/// <summary>
		/// The Removed event only fills identifier, hash id and firmware identifiers; name and
		/// serial number keep the defaults of DeviceChangedEventArgs.
		/// </summary>
		public static bool TryRemoveBootloaderDevice(int hashId, out RenroTorBootloaderDevice outDevice)
		{
			if (BootloaderDevices.TryRemove(hashId, out RenroTorBootloaderDevice oDevice))
			{
				outDevice = oDevice;
				OnBootloaderDeviceChangedEvent(new DeviceChangedEventArgs()
				{
					eventType = DeviceChangedEventType.Removed,
					deviceIdentifier = outDevice.GetDeviceIdentifier(),
					deviceId = outDevice.GetDeviceHashId(),
					firmwareIdentifiers = outDevice.GetFirmwareIdentifiers(),
				});
				return true;
			}

			outDevice = null;
			return false;
		}

		/// <summary>
		/// The cast to T throws InvalidCastException if the device stored under the id is not a T,
		/// so a true or false result only says whether the id was found. Connected devices win over
		/// initializing ones with the same id.
		/// </summary>
		public static bool TryGetDevice<T>(int id, out T device, bool includeInitializingDevice = false)
			where T : RenroTorDevice
		{
			if (ConnectedMelteNo.TryGetValue(id, out RenroTorDevice oDevice))
			{
				device = (T) oDevice;
				return true;
			}

			if (includeInitializingDevice && InitializingMelteNo.TryGetValue(id, out RenroTorDevice initDevice))
			{
				device = (T) initDevice;
				return true;
			}

			device = default(T);
			return false;
		}

		/// <summary>
		/// Filters with an "is T" check, so unlike TryGetDevice a mismatched type is skipped
		/// instead of throwing; connected devices come first in the list.
		/// </summary>
		public static List<T> GetAllDevicesOfType<T>(bool includeInitializingDevice = false) where T : RenroTorDevice
		{
			List<T> devices = new List<T>();
			devices.AddRange(ConnectedMelteNo.Values.Where(device => device is T).Cast<T>());

			if (includeInitializingDevice)
			{
				devices.AddRange(InitializingMelteNo.Values.Where(device => device is T).Cast<T>());
			}

			return devices;
		}

		/// <summary>
		/// Matches on GetSupportedDeviceType, not on the CLR type, so one call can return several
		/// implementation classes.
		/// </summary>
		public static List<RenroTorDevice> GetAllDevicesOfType(SimDeviceType deviceType,
			bool includeInitializingDevice = false)
		{
			List<RenroTorDevice> devices = new List<RenroTorDevice>();
			foreach (RenroTorDevice device in ConnectedMelteNo.Values)
			{
				if (device.GetSupportedDeviceType() == deviceType)
				{
					devices.Add(device);
				}
			}

			if (includeInitializingDevice)
			{
				foreach (RenroTorDevice device in InitializingMelteNo.Values)
				{
					if (device.GetSupportedDeviceType() == deviceType)
					{
						devices.Add(device);
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Same two-pass order as the type filters: connected devices first, then initializing ones
		/// only when requested.
		/// </summary>
		public static List<RenroTorDevice> GetAllDevicesOfConnectionType(SimDeviceUsbConnectionType type, bool includeInitializingDevice = false)
		{
			List<RenroTorDevice> devices = new List<RenroTorDevice>();
			foreach (RenroTorDevice device in ConnectedMelteNo.Values)
			{
				if (device.UsbConnectionType == type)
				{
					devices.Add(device);
				}
			}
			
			if (includeInitializingDevice)
			{
				foreach (RenroTorDevice device in InitializingMelteNo.Values)
				{
					if (device.UsbConnectionType == type)
					{
						devices.Add(device);
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Looks in the initializing set before the connected set, the reverse of TryGetDevice, so
		/// a display still starting up is found ahead of a connected one with the same serial.
		/// </summary>
		public static bool TryFindMatchingDisplay(string serialNumber, out RenroTorDisplay display)
		{
			if (GetDeviceBySerialNumber(serialNumber, InitializingMelteNo, out RenroTorDevice device))
			{
				display = (RenroTorDisplay) device;
				return true;
			}

			if (GetDeviceBySerialNumber(serialNumber, ConnectedMelteNo, out RenroTorDevice device2))
			{
				display = (RenroTorDisplay) device2;
				return true;
			}

			display = null;
			return false;
		}

		/// <summary>
		/// Returns the first display-type device whose serial matches, in the dictionary's
		/// enumeration order; the cast throws if a device reporting the Display type is not a
		/// RenroTorDisplay.
		/// </summary>
		private static bool GetDeviceBySerialNumber(string serialNumber,
			ConcurrentDictionary<int, RenroTorDevice> dict, out RenroTorDevice device)
		{
			foreach (RenroTorDevice renroTorDevice in dict.Values)
			{
				if (renroTorDevice.GetDeviceIdentifier().DeviceType == SimDeviceType.Display &&
				    renroTorDevice.SerialNumber == serialNumber)
				{
					device = (RenroTorDisplay) renroTorDevice;
					return true;
				}
			}

			device = null;
			return false;
		}

		/// <summary>
		/// SequenceEqual compares element by element in order, so identifiers [A, B] do not match
		/// [B, A]; returns default when no bootloader type matches, and throws
		/// ArgumentNullException for a null list.
		/// </summary>
		public static BootloaderDeviceInfo GetBootloaderDeviceInfo(List<Enum> firmwareIdentifiers)
		{
			return _bootloaderDeviceIdsDict.Values.FirstOrDefault(x =>
				x.Identifiers.SequenceEqual(firmwareIdentifiers));
		}

		#region Events

		public static event EventHandler<DeviceChangedEventArgs> DeviceChangedEvent;

		/// <summary>
		/// Handlers get a null sender because the manager is static; handler exceptions are not
		/// caught and reach the caller of AddDevice or TryRemove methods.
		/// </summary>
		private static void OnDeviceChangedEvent(DeviceChangedEventArgs e)
		{
			DeviceChangedEvent?.Invoke(null, e);
		}

		/// <summary>
		/// Raised for both bootloader additions and removals despite its name; inspect eventType to
		/// tell them apart.
		/// </summary>
		public static event EventHandler<DeviceChangedEventArgs> BootloaderDeviceAddedEvent;

		private static void OnBootloaderDeviceChangedEvent(DeviceChangedEventArgs e)
		{
			BootloaderDeviceAddedEvent?.Invoke(null, e);
		}
		
		public static event EventHandler<DeviceChangedEventArgs> MediatorDeviceChangedEvent;

		/// <summary>
		/// Calls made off the main thread are dropped without raising anything. A null device
		/// yields placeholder args with hash id -1, empty name and serial, versions 0.0.0 and no
		/// firmware identifiers, so handlers must not treat -1 as a real device.
		/// </summary>
		public static void OnMediatorDeviceChangedEvent(RenroTorDevice device, DeviceChangedEventType type)
		{
			if (!ThreadService.IsCallerMainThread(false))
			{
				return;
			}
			DeviceChangedEventArgs deviceChangedEventArgs;
			if (device != null)
			{
				deviceChangedEventArgs = new DeviceChangedEventArgs(type, device.GetDeviceIdentifier(),
					device.GetDeviceHashId(), device.GetDeviceName(), device.SerialNumber, device.FirmwareVersion, device.BootloaderVersion, device.GetFirmwareIdentifiers());
			}
			else
			{
				deviceChangedEventArgs = new DeviceChangedEventArgs(type, new RenroTorDeviceIdentifier(SimDeviceType.None, SimDeviceClass.None, SimDeviceManufacturer.Calvelin), -1, 
					string.Empty, string.Empty, new VersionBasedFirmwareVersion(new  Version(0,0,0)), new VersionBasedFirmwareVersion(new  Version(0,0,0)), new List<Enum>());
			}

			// Unlike the other events, handler exceptions here are caught and handed to
			// ErrorInformer, so one failing subscriber cannot throw back into the caller.
			try
			{
				MediatorDeviceChangedEvent?.Invoke(null, deviceChangedEventArgs);
			}
			catch (Exception ex)
			{
				ErrorInformer.AddException(ex);
			}
		}

		#endregion

		#region Creation of Devices

		/// <summary>
		/// Activator.CreateInstance picks the constructor from the argument order given here, so
		/// each implementing type needs a constructor with exactly this parameter sequence or the
		/// call throws MissingMethodException.
		/// </summary>
		public static RenroTorDevice CreateRenroTorDevice(Type type, string USBPath,
			Microsoft.Win32.SafeHandles.SafeFileHandle writeHandle,
			Microsoft.Win32.SafeHandles.SafeFileHandle readHandle,
			Dictionary<int, Microsoft.Win32.SafeHandles.SafeFileHandle> gamepadReadHandles)
		{
			if (!RenroTorDeviceTypes.Contains(type))
			{
				return null;
			}

			return (RenroTorDevice) Activator.CreateInstance(type, USBPath, writeHandle, readHandle, gamepadReadHandles);
		}

		/// <summary>
		/// Gated by the WinUSB type set, unlike the other two device overloads which check
		/// RenroTorDeviceTypes.
		/// </summary>
		public static RenroTorDevice CreateRenroTorDevice(Type type, USBDevice winUsbDevice, PidVidHolder pidVidHolder, string usbPath)
		{
			if (!RenroTorWinUsbDeviceTypes.Contains(type))
			{
				return null;
			}

			return (RenroTorDevice)Activator.CreateInstance(type, winUsbDevice, pidVidHolder, usbPath);
		}

		/// <summary>
		/// The constructor arguments are passed as usbPath, pidVidHolder, communicator, which
		/// differs from this method's own parameter order.
		/// </summary>
		public static RenroTorDevice CreateRenroTorDevice(Type type, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost, string usbPath)
		{
			if (!RenroTorDeviceTypes.Contains(type))
			{
				return null;
			}

			return (RenroTorDevice)Activator.CreateInstance(type, usbPath, pidVidHolder, deviceUsbCommunicatorCanHost);
		}

		/// <summary>
		/// Returns null for any type outside BootloaderDeviceTypes instead of throwing, so callers
		/// must null-check.
		/// </summary>
		public static RenroTorBootloaderDevice CreateBootloaderDevice(Type type, USBDeviceInfo usbDeviceRegistry, PidVidHolder pidVidHolder)
		{
			if (!BootloaderDeviceTypes.Contains(type))
			{
				return null;
			}

			return (RenroTorBootloaderDevice) Activator.CreateInstance(type, usbDeviceRegistry, pidVidHolder);
		}

		public static RenroTorBootloaderDevice CreateBootloaderDevice(Type type, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost)
		{
			if (!BootloaderDeviceTypes.Contains(type))
			{
				return null;
			}

			return (RenroTorBootloaderDevice) Activator.CreateInstance(type, pidVidHolder, deviceUsbCommunicatorCanHost);
		}

		#endregion

		#region DeviceIduUnityDict

		/// <summary>
		/// For each type, reads DeviceIds, GamepadCollectionNumbers and Name with GetValue(null),
		/// which requires those properties to be static; a missing property is logged and the type
		/// skipped.
		/// </summary>
		private static void PopulateRenroTorDeviceIdsAndGamepadCollections()
		{
			_renroTorDeviceIdsDict = new ConcurrentDictionary<Type, DeviceIdAndGamepadCollections>();
			foreach (Type type in RenroTorDeviceTypes)
			{
				// This lookup uses default binding, so DeviceIds must be public, unlike the other
				// two lookups which also accept non-public and inherited static properties.
				PropertyInfo simDeviceIdsInfo = type.GetProperty(nameof(IRenroTorDevice.DeviceIds));
				PropertyInfo simDeviceGamepadCollectionsInfo =
					type.GetProperty(nameof(IRenroTorDevice.GamepadCollectionNumbers),
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
				PropertyInfo simDeviceNameInfo =
					type.GetProperty(nameof(IRenroTorDevice.Name), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);

				if (simDeviceIdsInfo == null)
				{
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorDeviceIds - simDeviceIdsInfo was null for {type}", Environment.StackTrace);
					continue;
				}

				if (simDeviceGamepadCollectionsInfo == null)
				{
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorDeviceIds - simDeviceGamepadCollectionsInfo was null for {type}", Environment.StackTrace);
					continue;
				}

				if (simDeviceNameInfo == null)
				{
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorDeviceIds - simDeviceNameInfo was null for {type}", Environment.StackTrace);
					continue;
				}
				
				// The casts require the exact runtime types PidVidHolder[], List<int> and string;
				// a different type throws InvalidCastException inside the static constructor.
				PidVidHolder[] deviceIds = (PidVidHolder[]) simDeviceIdsInfo.GetValue(null);
				List<int> gamepadCollectionNumbers = (List<int>) simDeviceGamepadCollectionsInfo.GetValue(null);
				string name = (string) simDeviceNameInfo.GetValue(null);
				DeviceIdAndGamepadCollections gamepadCollections = new DeviceIdAndGamepadCollections(deviceIds, gamepadCollectionNumbers, name);
				_renroTorDeviceIdsDict[type] = gamepadCollections;
			}
		}

		/// <summary>
		/// Property names are plain strings here, so renaming one of these properties in a
		/// bootloader class silently drops that type from the table and logs an error.
		/// </summary>
		private static void PopulateBootloaderDeviceInfos()
		{
			_bootloaderDeviceIdsDict = new ConcurrentDictionary<Type, BootloaderDeviceInfo>();
			foreach (Type type in BootloaderDeviceTypes)
			{
				PropertyInfo deviceIdsInfo = type.GetProperty("BootloaderIds");
				PropertyInfo deviceIdentifierInfo =
					type.GetProperty("FirmwareIdentifiers",
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
				PropertyInfo deviceAddressFirmwareStartInfo =
					type.GetProperty("AddressFirmwareStart",
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
				PropertyInfo incompatiblePathIdentifierStrings =
					type.GetProperty("IncompatiblePathIdentifierStrings",
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);


				if (deviceIdsInfo == null)
				{
					ErrorInformer.AddErrorWithTrace($"GlobalDeviceManager.PopulateBootloaderDeviceIds - deviceIds was null | {type.Name}");
					continue;
				}

				if (deviceIdentifierInfo == null)
				{
					ErrorInformer.AddErrorWithTrace($"GlobalDeviceManager.PopulateBootloaderDeviceIds - deviceIdentifierInfo was null | {type.Name}");
					continue;
				}

				if (deviceAddressFirmwareStartInfo == null)
				{
					ErrorInformer.AddErrorWithTrace(
						$"GlobalDeviceManager.PopulateBootloaderDeviceIds - deviceAddressFirmwareStartInfo was null | {type.Name}");
					continue;
				}

				if (incompatiblePathIdentifierStrings == null)
				{
					ErrorInformer.AddErrorWithTrace(
						$"GlobalDeviceManager.PopulateBootloaderDeviceIds - incompatiblePathIdentifierStrings was null | {type.Name}");
					continue;
				}

				PidVidHolder[] deviceIds = (PidVidHolder[]) deviceIdsInfo.GetValue(null);
				List<Enum> identifier = (List<Enum>) deviceIdentifierInfo.GetValue(null);
				// Unboxing with (ulong) only succeeds if the property is declared as ulong; an int
				// or long value throws.
				ulong deviceAddressFirmwareStart = (ulong) deviceAddressFirmwareStartInfo.GetValue(null);
				List<string> incompatiblePathIdentifierStringslist = (List<string>)incompatiblePathIdentifierStrings.GetValue(null);
				

				// The table is keyed by type, so GetBootloaderDeviceInfo can only distinguish
				// types whose Identifiers lists differ.
				BootloaderDeviceInfo newDeviceInfo = new BootloaderDeviceInfo(deviceIds, identifier, deviceAddressFirmwareStart, incompatiblePathIdentifierStringslist);
				
				_bootloaderDeviceIdsDict[type] = newDeviceInfo;
			}
		}
		
		/// <summary>
		/// Mirrors the RenroTor population but reads PidVidHolders, which must hold HidPidVidHolder
		/// elements, and stores them in the WinUSB table.
		/// </summary>
		private static void PopulateRenroTorWinUsbDeviceDict()
		{
			_renroTorWinDeviceIdsDict = new ConcurrentDictionary<Type, WinDeviceIdAndGamepadCollections>();
			foreach (Type type in RenroTorWinUsbDeviceTypes)
			{
				PropertyInfo simDeviceIdsInfo = type.GetProperty(nameof(IRenroTorWinUsbDevice.PidVidHolders));
				PropertyInfo simDeviceGamepadCollectionsInfo =
					type.GetProperty(nameof(IRenroTorWinUsbDevice.GamepadCollectionNumbers),
						BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
				PropertyInfo simDeviceNameInfo =
					type.GetProperty(nameof(IRenroTorWinUsbDevice.Name), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);

				if (simDeviceIdsInfo == null)
				{
					// These messages omit the type name, unlike the other two Populate methods, so
					// the trace is the only clue to which type was skipped.
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorWinUsbDeviceDict - simDeviceIdsInfo was null", Environment.StackTrace);
					continue;
				}

				if (simDeviceGamepadCollectionsInfo == null)
				{
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorWinUsbDeviceDict - simDeviceGamepadCollectionsInfo was null", Environment.StackTrace);
					continue;
				}

				if (simDeviceNameInfo == null)
				{
					ErrorInformer.AddMessageWithTrace($"GlobalDeviceManager.PopulateRenroTorWinUsbDeviceDict - simDeviceNameInfo was null", Environment.StackTrace);
					continue;
				}
				
				HidPidVidHolder[] deviceIds = (HidPidVidHolder[]) simDeviceIdsInfo.GetValue(null);
				List<int> gamepadCollectionNumbers = (List<int>) simDeviceGamepadCollectionsInfo.GetValue(null);
				string name = (string) simDeviceNameInfo.GetValue(null);
				WinDeviceIdAndGamepadCollections gamepadCollections = new WinDeviceIdAndGamepadCollections(deviceIds, gamepadCollectionNumbers, name);
				_renroTorWinDeviceIdsDict[type] = gamepadCollections;
			}
		}
		
		#endregion
	}
}
