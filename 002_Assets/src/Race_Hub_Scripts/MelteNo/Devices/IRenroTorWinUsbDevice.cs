using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.MelteNo.Devices
{
	/// <summary>
	/// A device of the maker reached through WinUSB; the names of the static properties each device class declares.
	/// </summary>
	public interface IRenroTorWinUsbDevice
	{
		/// <summary>Ids and WinUSB interface class of the device class (a public static property of each device class).</summary>
		static HidPidVidHolder[] PidVidHolders => null;

		static List<int> GamepadCollectionNumbers => null;

		static string Name => null;
	}
}
