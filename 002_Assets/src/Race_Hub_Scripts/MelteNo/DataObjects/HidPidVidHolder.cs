using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Ids of a HID device: vendor and product id, the HID top-level collection the program talks to,
	/// the USB interface number (-1 for any) and the device interface class for WinUSB devices.
	/// Filled from a Windows hardware id ("hid\vid_243b&amp;pid_f101&amp;rev_0100&amp;col02")
	/// or device path ("\\?\hid#vid_243b&amp;pid_f101&amp;mi_01&amp;col02#...").
	/// </summary>
	public class HidPidVidHolder : PidVidHolder
	{
		/// <summary>Collection of the command interface of most devices; the gamepad collections lie around it.</summary>
		public const int DefaultHidCollection = 2;

		private static readonly Regex VidRegex = new Regex(@"vid_([0-9a-f]{4})", RegexOptions.IgnoreCase);
		private static readonly Regex PidRegex = new Regex(@"pid_([0-9a-f]{4})", RegexOptions.IgnoreCase);
		private static readonly Regex InterfaceRegex = new Regex(@"mi_([0-9a-f]{2})", RegexOptions.IgnoreCase);
		private static readonly Regex CollectionRegex = new Regex(@"col([0-9a-f]{2})", RegexOptions.IgnoreCase);

		public int HidCollection { get; private set; }
		public int UsbNum { get; private set; }
		public UsbRevisionType RevisionType { get; private set; }
		public Guid Guid { get; private set; }

		public HidPidVidHolder()
		{
			UsbNum = -1;
		}

		public HidPidVidHolder(int vid, int pid, uint maxWaitTimeMs = 5000, ushort hidCollection = DefaultHidCollection,
			UsbRevisionType revisionType = UsbRevisionType.USB2_0, int usbNum = -1, Guid guid = default)
			: base(vid, pid, maxWaitTimeMs)
		{
			HidCollection = hidCollection;
			RevisionType = revisionType;
			UsbNum = usbNum;
			Guid = guid;
		}

		/// <summary>A WinUSB device found by its device interface class.</summary>
		public HidPidVidHolder(int vid, int pid, uint maxWaitTimeMs, Guid guid)
			: this(vid, pid, maxWaitTimeMs, DefaultHidCollection, UsbRevisionType.USB2_0, -1, guid)
		{
		}

		/// <summary>
		/// Reads vendor id, product id, interface number and HID collection from a hardware id or device path.
		/// Returns false when the string holds no vendor and product id.
		/// </summary>
		public bool SetDataFromUsbDeviceId(string usbDeviceId)
		{
			if (string.IsNullOrEmpty(usbDeviceId))
			{
				return false;
			}

			Match vid = VidRegex.Match(usbDeviceId);
			Match pid = PidRegex.Match(usbDeviceId);
			if (!vid.Success || !pid.Success)
			{
				return false;
			}

			Vid = int.Parse(vid.Groups[1].Value, NumberStyles.HexNumber);
			Pid = int.Parse(pid.Groups[1].Value, NumberStyles.HexNumber);
			Match usbInterface = InterfaceRegex.Match(usbDeviceId);
			UsbNum = usbInterface.Success ? int.Parse(usbInterface.Groups[1].Value, NumberStyles.HexNumber) : -1;
			Match collection = CollectionRegex.Match(usbDeviceId);
			HidCollection = collection.Success ? int.Parse(collection.Groups[1].Value, NumberStyles.HexNumber) : 0;
			RevisionType = usbDeviceId.ToLowerInvariant().Contains("usb#") || usbDeviceId.ToLowerInvariant().StartsWith("usb\\")
				? UsbRevisionType.USB2_0_Old
				: UsbRevisionType.USB2_0;
			return true;
		}

		/// <summary>
		/// True when vendor and product id match and, where both name one, the USB interface number too.
		/// </summary>
		public bool DeviceIdsEquals(HidPidVidHolder other)
		{
			if (other == null || Vid != other.Vid || Pid != other.Pid)
			{
				return false;
			}

			return UsbNum < 0 || other.UsbNum < 0 || UsbNum == other.UsbNum;
		}

		public override string ToString()
		{
			return $"{base.ToString()} COL {HidCollection:D2}" + (UsbNum >= 0 ? $" MI {UsbNum:D2}" : string.Empty);
		}
	}
}
