/*
 * Adapts a WinUSB pipe to the USB communication interface, mapping writes and reads onto the
 * pipe's own calls.
 */
using System;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
    public class UsbCommunicationHandleWinUsb : IUsbCommunicationHandle, IDisposable
    {
        public readonly USBPipe Handle;

        public UsbCommunicationHandleWinUsb(USBPipe handle, UsbCommunicationHandleType handleType)
        {
            Handle = handle;
            HandleType = handleType;
        }

        public bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten)
        {
            // Success is always reported after Write returns, whether or not every byte was sent.
            Handle.Write(outBuffer, 0, length);

            return true;
        }

        public bool ReadData(byte[] inBuffer, int count, ref uint bytesRead)
        {
            // Data lands from index 1 onward, leaving index 0 untouched, so inBuffer needs count +
            // 1 bytes; a read of zero bytes counts as failure.
            bytesRead = (uint)Handle.Read(inBuffer, 1, count);

            return bytesRead != 0;
        }

        public bool HandleIsValid()
        {
            // Validity is always reported as true, without checking the pipe.
            return true;
        }

        public UsbCommunicationHandleType HandleType { get; }

        /// <summary>
        /// The pipe is not released here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
