using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Request of the id of the profile that a device holds: collection, command group and sub command.
	/// The reply carries the profile's guid in bytes 2 to 17.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct GetGameProfileIDPackage
	{
		public byte DeviceCollection;
		public byte SubFunctions;
		public byte GetAnalogOptions;
	}
}
