using System.Collections.Generic;

namespace Race_Hub_Scripts.Services.USBHandler
{
	/// <summary>
	/// Path of the command interface of a present device and the paths of its gamepad collections.
	/// </summary>
	public class DevicePathAndGamepadPaths
	{
		public string mainPath;
		public readonly Dictionary<int, string> gamepadPathsDict = new Dictionary<int, string>();
	}
}
