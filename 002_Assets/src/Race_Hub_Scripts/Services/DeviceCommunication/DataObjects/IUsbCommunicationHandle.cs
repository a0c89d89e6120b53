using System;

namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
	/// <summary>
	/// One direction of the USB connection to a device: a Win32 file handle of a HID device, or a WinUSB pipe.
	/// </summary>
	public interface IUsbCommunicationHandle : IDisposable
	{
		UsbCommunicationHandleType HandleType { get; }
		/// <summary>
		/// The return value only reports success; the number of bytes actually moved comes back
		/// through the ref argument.
		/// </summary>
		bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten);
		bool ReadData(byte[] inBuffer, int count, ref uint bytesRead);
		bool HandleIsValid();
	}
}
