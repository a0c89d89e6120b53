/*
 * Which of a device's two USB handles is meant: reading or writing.
 */
namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
	public enum UsbCommunicationHandleType
	{
		Read,
		Write
	}
}
