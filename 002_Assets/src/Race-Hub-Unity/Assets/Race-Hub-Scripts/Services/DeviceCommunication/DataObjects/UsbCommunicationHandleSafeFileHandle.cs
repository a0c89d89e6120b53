/*
 * Adapts a Win32 file handle to the USB communication interface. Reads and writes go through
 * native calls, and each refuses a closed or invalid handle by returning false.
 */
using System;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
	public class UsbCommunicationHandleSafeFileHandle : IUsbCommunicationHandle, IDisposable
	{
		public SafeFileHandle Handle;
		private readonly uint _bufferSize;
		private bool _disposed;

		public UsbCommunicationHandleSafeFileHandle(SafeFileHandle handle,
			uint bufferSize,
			UsbCommunicationHandleType handleType)
		{
			Handle = handle;
			_bufferSize = bufferSize;
			HandleType = handleType;
		}

		public bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten)
		{
			if (Handle.IsClosed || Handle.IsInvalid) return false;

			// The length argument is ignored: WriteFile always receives the buffer size given at
			// construction, so outBuffer must be at least that long.
			return Win32Native.WriteFile(Handle, outBuffer, _bufferSize, ref bytesWritten, System.IntPtr.Zero);
		}

		public bool ReadData(byte[] inBuffer, int count, ref uint bytesRead)
		{
			if (Handle.IsClosed || Handle.IsInvalid) return false;

			// As with writes, the byte count comes from the constructor's buffer size rather than
			// from count.
			return
				Win32Native.ReadFileManagedBuffer(Handle, inBuffer, _bufferSize, ref bytesRead, System.IntPtr.Zero);
		}

		public bool HandleIsValid()
		{
			return !Handle.IsClosed && !Handle.IsInvalid;
		}

		public UsbCommunicationHandleType HandleType { get; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both Dispose and the finalizer release the handle; the flag is set only on the explicit
		/// path.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_disposed = true;
			}

			Handle?.Dispose();
		}

		~UsbCommunicationHandleSafeFileHandle()
		{
			Dispose(false);
		}
    }
}
