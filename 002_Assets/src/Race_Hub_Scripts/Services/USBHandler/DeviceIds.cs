using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.Services.USBHandler
{
	/// <summary>
	/// Ids of a device class and its gamepad collections, as the USB check matches them.
	/// </summary>
	public class DeviceIds
	{
		public PidVidHolder[] MainIdStrings;
		public readonly List<int> gamepadCollectionNumbers = new List<int>();
	}
}
