using System;
using System.Text;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// Firmware string, and the status of the maker's own hardware (firmware and bootloader versions, serial number):
	/// the members of the wheelbase that its communication service and the device base call.
	/// </summary>
	public abstract partial class RenroTorWheelbase
	{
		public override string GetFirmwareString()
		{
			return FirmwareVersion?.PresentableString ?? string.Empty;
		}

		public unsafe void ParseCalvelinStatusReplyPacket(WheelbaseCalvelin_StatusReplyPacket packet)
		{
			latestCalvelinPacket = (packet, DateTime.Now);
			FirmwareVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(packet.firmwareVersion);
			BootloaderVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(packet.bootloaderVersion);
			SetSerialNumber(Encoding.ASCII.GetString(packet.serialNumber, 10));
		}
	}
}
