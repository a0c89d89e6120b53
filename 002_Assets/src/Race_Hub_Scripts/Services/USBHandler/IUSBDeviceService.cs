/*
 * Declares one call that checks USB device changes and updates devices.
 */
namespace Race_Hub_Scripts.Services.USBHandler
{
	public interface IUSBDeviceService
	{
		void CheckUSBDeviceChangesAndUpdateDevices(bool useTask = false);
	}
}
