using System;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace Race_Hub_Scripts.Services.USBHandler
{
	/// <summary>
	/// A present WinUSB device and the device class to make for it.
	/// </summary>
	public class WinUsbDeviceInstantiationInfo
	{
		public HidPidVidHolder PidVidHolder;
		public Type DeviceType;
		public USBDeviceInfo DeviceInfo;
	}
}
