/*
 * Gives the program's device calls one form on every system: on Windows each call with a native
 * counterpart goes to setupapi.dll or kernel32.dll, and elsewhere it is imitated from the device
 * folder and libc sockets. The imitation keeps the Windows contract of return values, required
 * sizes and a last error set with Marshal.SetLastPInvokeError. SetupDiGetClassDevs hands out a
 * number as the device info set, keying a snapshot list in DeviceInfoSets; later enumeration,
 * property and detail calls index that snapshot until SetupDiDestroyDeviceInfoList drops it.
 * CreateFile turns a listed device path into a connected socket descriptor that
 * ReadFileManagedBuffer and WriteFile hand to libc.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Race_Hub_Scripts.Services.USBHandler
{
	/// <summary>
	/// The program's bindings of the Windows device APIs it uses: SetupDi* (setupapi.dll) to list the present
	/// HID device interfaces, CreateFile/ReadFile/WriteFile (kernel32.dll) to talk to a device through its path.
	/// Where Windows is not there, the device interfaces are those listed in the folder named by the setting
	/// <see cref="DeviceFolderSetting"/> (file <see cref="DeviceIndexFileName"/>, one interface a line:
	/// socket file, hardware id, device path, interface class guid); a device path is opened as a connection
	/// to its Unix seqpacket socket, one HID report a packet.
	/// </summary>
	public static class Win32Native
	{
		/// <summary>
		/// Name of the environment variable holding the device folder; when it is unset or empty,
		/// the emulated calls see no devices at all.
		/// </summary>
		public const string DeviceFolderSetting = "RACEHUB_USB_DEVICES";
		public const string DeviceIndexFileName = "devices.txt";

		/// <summary>
		/// The DIGCF flags only reach the native SetupDiGetClassDevs; the emulated one ignores them
		/// and lists the folder entries of the asked class.
		/// </summary>
		public const uint DIGCF_PRESENT = 0x02;
		public const uint DIGCF_DEVICEINTERFACE = 0x10;
		/// <summary>
		/// The only registry property the emulated SetupDiGetDeviceRegistryProperty answers.
		/// </summary>
		public const uint SpdrpHardwareid = 0x01;
		/// <summary>
		/// Windows error codes the emulated calls set as last error, so callers can branch on them
		/// as they would after a native call.
		/// </summary>
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_INSUFFICIENT_BUFFER = 122;
		public const int ERROR_NO_MORE_ITEMS = 259;
		/// <summary>
		/// Access values a caller passes to CreateFile; the emulation sends them to the device
		/// socket as its first 4-byte packet.
		/// </summary>
		public const uint GenericRead = 0x80000000;
		public const uint GenericWrite = 0x40000000;
		public const uint FileShareRead = 0x01;
		public const uint FileShareWrite = 0x02;
		public const uint OpenExisting = 3;

		/// <summary>Device interface class of HID devices.</summary>
		public static Guid InterfaceClassGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

		/// <summary>
		/// Same values as GenericRead and GenericWrite above; the enum overload of CreateFile casts
		/// them to uint.
		/// </summary>
		[Flags]
		public enum EFileAccess : uint
		{
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000
		}

		[Flags]
		public enum EFileShare : uint
		{
			None = 0,
			Read = 0x01,
			Write = 0x02
		}

		public enum ECreationDisposition : uint
		{
			OpenExisting = 3
		}

		/// <summary>
		/// The emulation keeps the entry's index in Reserved, which is how
		/// SetupDiGetDeviceInterfaceDetail finds the same entry again.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SP_DEVICE_INTERFACE_DATA
		{
			public uint cbSize;
			public Guid InterfaceClassGuid;
			public uint Flags;
			public IntPtr Reserved;
		}

		/// <summary>
		/// The emulation keeps the entry's index in DevInst for SetupDiGetDeviceRegistryProperty.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SP_DEVINFO_DATA
		{
			public uint cbSize;
			public Guid ClassGuid;
			public uint DevInst;
			public IntPtr Reserved;
		}

		/// <summary>Head of the variable length detail data: its size, then the device path (UTF-16, null ended).</summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SP_DEVICE_INTERFACE_DETAIL_DATA
		{
			/// <summary>
			/// The path begins 4 bytes in, right after cbSize, which is the offset at which the
			/// emulated detail call writes it.
			/// </summary>
			public uint cbSize;
			public char DevicePath;
		}

		/// <summary>One device interface listed in the device folder.</summary>
		public class DeviceInterfaceEntry
		{
			/// <summary>
			/// Folder joined with the first field of the line; the other members are taken from the
			/// line as they are.
			/// </summary>
			public string SocketPath;
			public string HardwareId;
			public string DevicePath;
			public Guid InterfaceClassGuid;
		}

		/// <summary>
		/// Worked out once when the type is initialized; every call branches on it.
		/// </summary>
		private static readonly bool IsWindows = OperatingSystem.IsWindows();
		/// <summary>
		/// Snapshots of folder entries by set number; a concurrent dictionary, so sets can be made
		/// and removed from several threads.
		/// </summary>
		private static readonly ConcurrentDictionary<long, List<DeviceInterfaceEntry>> DeviceInfoSets = new ConcurrentDictionary<long, List<DeviceInterfaceEntry>>();
		/// <summary>
		/// Raised with Interlocked.Increment, so numbers are unique and the first is 1, never the
		/// zero handle.
		/// </summary>
		private static long _lastDeviceInfoSet;

		/// <summary>The device interfaces listed in the device folder (none when the setting is not given).</summary>
		public static List<DeviceInterfaceEntry> ReadDeviceFolder()
		{
			var entries = new List<DeviceInterfaceEntry>();
			string folder = Environment.GetEnvironmentVariable(DeviceFolderSetting);
			// No folder setting gives an empty list, so emulated enumeration ends at index 0.
			if (string.IsNullOrEmpty(folder)) return entries;
			string index = Path.Combine(folder, DeviceIndexFileName);
			if (!File.Exists(index)) return entries;
			// The whole index file is read again on every call, so each new device info set and
			// each CreateFile sees the current contents.
			foreach (string line in File.ReadAllLines(index))
			{
				// Fields are tab separated: a line with fewer than four is skipped, extra fields
				// are ignored, and a fourth field that is not a guid makes Guid.Parse throw out of
				// this method.
				string[] parts = line.Split('\t');
				if (parts.Length < 4) continue;
				entries.Add(new DeviceInterfaceEntry
				{
					SocketPath = Path.Combine(folder, parts[0]),
					HardwareId = parts[1],
					DevicePath = parts[2],
					InterfaceClassGuid = Guid.Parse(parts[3])
				});
			}

			return entries;
		}

		#region SetupDi

		/// <summary>
		/// The emulated set is a copy taken now of the entries whose class guid matches;
		/// enumerator, window and flags are ignored, and devices listed later do not appear in it.
		/// </summary>
		public static IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags)
		{
			if (IsWindows) return NativeSetupDiGetClassDevs(ref classGuid, enumerator, hwndParent, flags);
			// A lambda cannot capture a ref parameter, so the guid is copied into a local first.
			Guid guid = classGuid;
			long id = Interlocked.Increment(ref _lastDeviceInfoSet);
			DeviceInfoSets[id] = ReadDeviceFolder().Where(x => x.InterfaceClassGuid == guid).ToList();
			return new IntPtr(id);
		}

		/// <summary>
		/// Destroying an unknown set, or one set twice, returns false on the emulated path.
		/// </summary>
		public static bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet)
		{
			if (IsWindows) return NativeSetupDiDestroyDeviceInfoList(deviceInfoSet);
			return DeviceInfoSets.TryRemove(deviceInfoSet.ToInt64(), out _);
		}

		/// <summary>
		/// Emulated: an index past the end sets ERROR_NO_MORE_ITEMS and returns false, which is
		/// what ends a caller's enumeration loop; deviceInfoData is ignored.
		/// </summary>
		public static bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
			uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
		{
			if (IsWindows) return NativeSetupDiEnumDeviceInterfaces(deviceInfoSet, deviceInfoData, ref interfaceClassGuid, memberIndex, ref deviceInterfaceData);
			if (!TryGetEntry(deviceInfoSet, memberIndex, out _))
			{
				Marshal.SetLastPInvokeError(ERROR_NO_MORE_ITEMS);
				return false;
			}

			// Copies the class guid from the argument, not from the entry; the set was already
			// filtered by guid when it was made.
			deviceInterfaceData.InterfaceClassGuid = interfaceClassGuid;
			deviceInterfaceData.Reserved = new IntPtr(memberIndex);
			Marshal.SetLastPInvokeError(0);
			return true;
		}

		/// <summary>
		/// DevInst is set to the index even when the index is past the end and false is returned.
		/// </summary>
		public static bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData)
		{
			if (IsWindows) return NativeSetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData);
			deviceInfoData.DevInst = memberIndex;
			return TryGetEntry(deviceInfoSet, memberIndex, out _);
		}

		/// <summary>
		/// Emulated: any property other than the hardware id, or an unknown entry, returns false
		/// without setting a last error; propertyRegDataType is left as it was.
		/// </summary>
		public static bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property,
			ref uint propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, ref uint requiredSize)
		{
			if (IsWindows) return NativeSetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, property, ref propertyRegDataType, propertyBuffer, propertyBufferSize, ref requiredSize);
			if (property != SpdrpHardwareid || !TryGetEntry(deviceInfoSet, deviceInfoData.DevInst, out DeviceInterfaceEntry entry)) return false;
			// WriteUtf16 trims trailing nulls and adds one, so the id ends with a single null.
			return WriteUtf16(entry.HardwareId + "\0", propertyBuffer, 0, propertyBufferSize, ref requiredSize);
		}

		/// <summary>
		/// Emulated, for the usual two-call pattern: a first call with a zero buffer gets
		/// requiredSize and ERROR_INSUFFICIENT_BUFFER, a second call with that size gets the path
		/// written at offset 4; cbSize in the buffer is not written.
		/// </summary>
		public static bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
			IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, ref uint requiredSize, IntPtr deviceInfoData)
		{
			if (IsWindows) return NativeSetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, deviceInterfaceDetailData, deviceInterfaceDetailDataSize, ref requiredSize, deviceInfoData);
			if (!TryGetEntry(deviceInfoSet, (uint)deviceInterfaceData.Reserved.ToInt64(), out DeviceInterfaceEntry entry)) return false;
			return WriteUtf16(entry.DevicePath, deviceInterfaceDetailData, 4, deviceInterfaceDetailDataSize, ref requiredSize);
		}

		/// <summary>
		/// Same as the overload above, but the emulated path throws the required size away.
		/// </summary>
		public static bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
			IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, IntPtr requiredSize, IntPtr deviceInfoData)
		{
			if (IsWindows) return NativeSetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, deviceInterfaceDetailData, deviceInterfaceDetailDataSize, requiredSize, deviceInfoData);
			uint ignored = 0;
			return SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, deviceInterfaceDetailData, deviceInterfaceDetailDataSize, ref ignored, deviceInfoData);
		}

		/// <summary>
		/// False, with entry null, when the set number is unknown or the index is at or past the
		/// end of its snapshot.
		/// </summary>
		private static bool TryGetEntry(IntPtr deviceInfoSet, uint index, out DeviceInterfaceEntry entry)
		{
			entry = null;
			if (!DeviceInfoSets.TryGetValue(deviceInfoSet.ToInt64(), out List<DeviceInterfaceEntry> entries) || index >= entries.Count) return false;
			entry = entries[(int)index];
			return true;
		}

		/// <summary>Writes a null ended UTF-16 string at an offset of a buffer, or only tells the size when it does not fit.</summary>
		private static bool WriteUtf16(string text, IntPtr buffer, int offset, uint bufferSize, ref uint requiredSize)
		{
			// Example: "ab" becomes "ab" plus a null, 6 bytes; at offset 4 the required size is
			// 10, so a buffer size of 8 returns false but still reports 10.
			byte[] bytes = Encoding.Unicode.GetBytes(text.TrimEnd('\0') + "\0");
			requiredSize = (uint)(offset + bytes.Length);
			if (buffer == IntPtr.Zero || bufferSize < requiredSize)
			{
				Marshal.SetLastPInvokeError(ERROR_INSUFFICIENT_BUFFER);
				return false;
			}

			Marshal.Copy(bytes, 0, buffer + offset, bytes.Length);
			Marshal.SetLastPInvokeError(0);
			return true;
		}

		#endregion

		#region Files

		/// <summary>
		/// Casts the enum arguments and uses the uint overload.
		/// </summary>
		public static SafeFileHandle CreateFile(string fileName, EFileAccess desiredAccess, EFileShare shareMode, IntPtr securityAttributes,
			ECreationDisposition creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
		{
			return CreateFile(fileName, (uint)desiredAccess, (uint)shareMode, securityAttributes, (uint)creationDisposition, flagsAndAttributes, templateFile);
		}

		public static SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
			uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
		{
			if (IsWindows) return NativeCreateFile(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
			// Looks the device path up in a fresh read of the folder, ignoring case.
			DeviceInterfaceEntry entry = ReadDeviceFolder().FirstOrDefault(x => string.Equals(x.DevicePath, fileName, StringComparison.OrdinalIgnoreCase));
			int fd = entry == null ? -1 : ConnectSeqPacket(entry.SocketPath, desiredAccess);
			if (fd < 0)
			{
				Marshal.SetLastPInvokeError(ERROR_FILE_NOT_FOUND);
				// A handle of -1, the value Windows gives for a failed open, with the last error
				// set to file not found.
				return new SafeFileHandle(new IntPtr(-1), true);
			}

			Marshal.SetLastPInvokeError(0);
			// The socket descriptor stands in the handle; ownsHandle is true, so the handle owns
			// it.
			return new SafeFileHandle(new IntPtr(fd), true);
		}

		/// <summary>
		/// Emulated: one write sends one packet, clamped to the array length; a result of 0 or an
		/// error returns false with 0 bytes written, and overlapped is ignored.
		/// </summary>
		public static bool WriteFile(SafeFileHandle handle, byte[] buffer, uint numberOfBytesToWrite, ref uint numberOfBytesWritten, IntPtr overlapped)
		{
			if (IsWindows) return NativeWriteFile(handle, buffer, numberOfBytesToWrite, ref numberOfBytesWritten, overlapped);
			long written = LibcWrite(handle, buffer, (nint)Math.Min(numberOfBytesToWrite, (uint)buffer.Length));
			numberOfBytesWritten = written > 0 ? (uint)written : 0;
			return written > 0;
		}

		/// <summary>
		/// Emulated: one read takes one packet, clamped to the array length; on a seqpacket socket
		/// bytes of a longer packet beyond that are dropped, and a result of 0 returns false.
		/// </summary>
		public static bool ReadFileManagedBuffer(SafeFileHandle handle, byte[] buffer, uint numberOfBytesToRead, ref uint numberOfBytesRead, IntPtr overlapped)
		{
			if (IsWindows) return NativeReadFile(handle, buffer, numberOfBytesToRead, ref numberOfBytesRead, overlapped);
			long read = LibcRead(handle, buffer, (nint)Math.Min(numberOfBytesToRead, (uint)buffer.Length));
			numberOfBytesRead = read > 0 ? (uint)read : 0;
			return read > 0;
		}

		/// <summary>
		/// Emulated: reports the memory the GC sees as available, in kilobytes, and always returns
		/// true; 8 GiB gives 8589934592 / 1024 = 8388608.
		/// </summary>
		public static bool GetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes)
		{
			if (IsWindows) return NativeGetPhysicallyInstalledSystemMemory(out totalMemoryInKilobytes);
			totalMemoryInKilobytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024;
			return true;
		}

		/// <summary>
		/// Laid out like Linux sockaddr_un: a 2-byte family, then a 108-byte path.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private unsafe struct SockAddrUnix
		{
			public ushort Family;
			public fixed byte Path[108];
		}

		/// <summary>Connects to the socket of a device interface and tells it, in a first packet, the access asked for (4 bytes).</summary>
		private static unsafe int ConnectSeqPacket(string socketPath, uint desiredAccess)
		{
			// AF_UNIX and SOCK_SEQPACKET as Linux numbers them.
			const int afUnix = 1, sockSeqPacket = 5;
			byte[] path = Encoding.UTF8.GetBytes(socketPath);
			// The path needs a null after it inside 108 bytes, so 107 bytes is the longest that
			// fits; the fixed buffer starts zeroed, so the bytes after the path are already 0.
			if (path.Length >= 108) return -1;
			int fd = LibcSocket(afUnix, sockSeqPacket, 0);
			if (fd < 0) return -1;
			var address = new SockAddrUnix { Family = afUnix };
			for (int i = 0; i < path.Length; i++) address.Path[i] = path[i];
			// The descriptor is returned only when connect succeeds and all 4 bytes of the access
			// value, in the machine's byte order, are written; otherwise it is closed and -1
			// returned.
			if (LibcConnect(fd, ref address, (uint)sizeof(SockAddrUnix)) == 0 && LibcWrite(fd, BitConverter.GetBytes(desiredAccess), 4) == 4) return fd;
			LibcClose(fd);
			return -1;
		}

		#endregion

		#region Natives

		/// <summary>
		/// Wide entry points with Unicode strings; SetLastError keeps the error for
		/// Marshal.GetLastPInvokeError.
		/// </summary>
		[DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr NativeSetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

		[DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
		private static extern bool NativeSetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

		[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", SetLastError = true)]
		private static extern bool NativeSetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

		[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", SetLastError = true)]
		private static extern bool NativeSetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

		[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryPropertyW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool NativeSetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, ref uint propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, ref uint requiredSize);

		[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetailW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool NativeSetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, ref uint requiredSize, IntPtr deviceInfoData);

		/// <summary>
		/// Same entry point, taking the required size as a pointer so a caller can pass
		/// IntPtr.Zero.
		/// </summary>
		[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetailW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool NativeSetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, IntPtr requiredSize, IntPtr deviceInfoData);

		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern SafeFileHandle NativeCreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		private static extern bool NativeWriteFile(SafeFileHandle handle, byte[] buffer, uint numberOfBytesToWrite, ref uint numberOfBytesWritten, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
		private static extern bool NativeReadFile(SafeFileHandle handle, byte[] buffer, uint numberOfBytesToRead, ref uint numberOfBytesRead, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "GetPhysicallyInstalledSystemMemory", SetLastError = true)]
		private static extern bool NativeGetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes);

		/// <summary>
		/// The libc imports are used only on the emulated path.
		/// </summary>
		[DllImport("libc", EntryPoint = "socket", SetLastError = true)]
		private static extern int LibcSocket(int domain, int type, int protocol);

		[DllImport("libc", EntryPoint = "connect", SetLastError = true)]
		private static extern int LibcConnect(int fd, ref SockAddrUnix address, uint addressLength);

		[DllImport("libc", EntryPoint = "close", SetLastError = true)]
		private static extern int LibcClose(int fd);

		/// <summary>
		/// Takes a raw descriptor, for the access packet sent right after connect.
		/// </summary>
		[DllImport("libc", EntryPoint = "write", SetLastError = true)]
		private static extern nint LibcWrite(int fd, byte[] buffer, nint count);

		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		private static extern nint LibcRead(SafeFileHandle fd, byte[] buffer, nint count);

		/// <summary>
		/// Takes the SafeFileHandle, so WriteFile can pass the handle CreateFile returned.
		/// </summary>
		[DllImport("libc", EntryPoint = "write", SetLastError = true)]
		private static extern nint LibcWrite(SafeFileHandle fd, byte[] buffer, nint count);

		#endregion
	}
}
