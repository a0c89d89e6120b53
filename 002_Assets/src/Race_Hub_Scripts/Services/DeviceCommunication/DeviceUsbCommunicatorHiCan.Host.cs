using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// A device reached through the CAN gateway of a wheelbase: it has no USB handles of its own; its messages go
	/// through the wheelbase's communicator, each with the gateway header (report id, transmit command, flags,
	/// size, the device's product id) before the bytes of the device's command.
	/// </summary>
	public partial class DeviceUsbCommunicatorHiCan
	{
		private const int GatewayHeaderSize = 6;

		public DeviceUsbCommunicatorHiCan(string usbPath, uint hidReportId, RenroTorDevice device,
			DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost, CanPidVidHolder pidVidHolder, uint bufferSize)
			: base(usbPath, null, null, hidReportId, device, bufferSize)
		{
			DeviceUsbCommunicatorCanHost = deviceUsbCommunicatorCanHost;
			this.pidVidHolder = pidVidHolder;
			headerSize = GatewayHeaderSize;
			WriteCommunicationThread.Buffer[0] = (byte)CommandType.CanCommand;
			WriteCommunicationThread.Buffer[1] = (byte)CanCommandType.TpTransmit;
			WriteCommunicationThread.Buffer[4] = (byte)(pidVidHolder.Pid & 0xFF);
			WriteCommunicationThread.Buffer[5] = (byte)(pidVidHolder.Pid >> 8);
			deviceUsbCommunicatorCanHost.AddHostedDevice(this);
		}
	}
}
