using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Ids of a device that the program reaches through the CAN bus of a wheelbase.
	/// </summary>
	public class CanPidVidHolder : PidVidHolder
	{
		public void SetData(CanDeviceInfoShort canDeviceInfo)
		{
			Pid = canDeviceInfo.pid;
		}

		public bool CanDeviceEquals(CanPidVidHolder other)
		{
			return other != null && Vid == other.Vid && Pid == other.Pid;
		}
	}
}
