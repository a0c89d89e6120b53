using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices
{
	/// <summary>
	/// A device of the maker reached through HID (or through the CAN bus of a wheelbase); the names of the static properties each device class declares.
	/// </summary>
	public interface IRenroTorDevice
	{
		/// <summary>Ids of the device class (a public static property of each device class, read by reflection).</summary>
		static PidVidHolder[] DeviceIds => null;

		/// <summary>HID collections that carry the gamepad reports (a static property of each device class).</summary>
		static List<int> GamepadCollectionNumbers => null;

		/// <summary>Name of the device class (a static property of each device class).</summary>
		static string Name => null;
	}
}
