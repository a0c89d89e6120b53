using System;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// The commands of a device that every device class sends through its communication service.
	/// </summary>
	public interface ICommunicationService : IDisposable
	{
		/// <summary>Queues the reads of firmware version, status and serial number.</summary>
		void GetDeviceInfoAndStatus();

		void EnterBootloaderDirectly();
	}
}
