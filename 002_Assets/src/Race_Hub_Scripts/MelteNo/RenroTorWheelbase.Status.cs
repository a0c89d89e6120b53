using System;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// Firmware string and the status of the maker's own hardware: the members of the wheelbase that its
	/// communication service and the device base call.
	/// </summary>
	public abstract partial class RenroTorWheelbase
	{
		public override string GetFirmwareString()
		{
			return FirmwareVersion?.PresentableString ?? string.Empty;
		}

		public void ParseCalvelinStatusReplyPacket(WheelbaseCalvelin_StatusReplyPacket packet)
		{
			latestCalvelinPacket = (packet, DateTime.Now);
		}
	}
}
