/*
 * Talks to a device through WinUSB, using the in and out pipes of its vendor-specific interface,
 * each wrapped in a CommunicationThread. ReadWork copies each read under a lock into the thread
 * buffer. It signals the waiter with Success once the validator accepts the data, otherwise it
 * passes the data to the secondary validators; a failed read signals ErrorReceive. Writes send the
 * whole thread buffer and signal Success or ErrorSend. Exceptions in both paths set
 * ErrorException, and an exception during a write also marks the device disconnected and discards
 * it.
 */
using System;
using System.Security.Principal;
using System.Threading;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Utils;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
    public class DeviceUsbCommunicatorWinUsb : DeviceUsbCommunicatorAsync
    {
        private USBDevice _usbDevice;

        private USBInterface _usbDeviceInterface;

        private USBPipe _outPipe;

        private USBPipe _inPipe;

        private byte[] tempReadBuffer;

        public DeviceUsbCommunicatorWinUsb(USBDevice usbDevice,
            RenroTorDevice device, string usbPath, int readBufferSize,
            int queueSleepTime = 1, bool clearLedActionSet = true) : base(
            usbPath, device, MelteNo.SimDeviceUsbConnectionType.WinUsb, (uint)readBufferSize,
            queueSleepTime, clearLedActionSet)
        {
            _usbDevice = usbDevice;
            // The pipes of the vendor-specific interface are taken once here and reused whenever
            // the threads are re-created.
            _usbDeviceInterface = usbDevice.Interfaces.Find(USBBaseClass.VendorSpecific);
            _outPipe = _usbDeviceInterface.OutPipe;
            _inPipe = _usbDeviceInterface.InPipe;
            
            CreateReadCommunicationThread();
            CreateWriteCommunicationThread();
        }

        /// <summary>
        /// Returns true here, while the HID variant returns false.
        /// </summary>
        protected override bool ReplaceCommunicationBufferOnWrite => true;

        protected sealed override void CreateReadCommunicationThread()
        {
            ReadCommunicationThread?.Dispose();
            var ush = new UsbCommunicationHandleWinUsb(_inPipe, UsbCommunicationHandleType.Read);

            // Read buffers are BufferSize + 1 bytes, the same layout as in the HID variant.
            int fullBufferSize = BufferSize + 1;
            ReadCommunicationThread =
                new CommunicationThread(ReadThreadWork, fullBufferSize, -1, ush);
            tempReadBuffer = new byte[fullBufferSize];
        }

        protected sealed override void CreateWriteCommunicationThread()
        {
            WriteCommunicationThread?.Dispose();
            var ush = new UsbCommunicationHandleWinUsb(_outPipe, UsbCommunicationHandleType.Write);

            WriteCommunicationThread =
                new CommunicationThread(WriteThreadWork, BufferSize, -1, ush);
        }


        protected override void ReadWork(CommunicationThread communicationThread)
        {
            try
            {
                // Reads at most BufferSize bytes and stores the count in ByteCount.
                if (communicationThread.UsbCommunicationHandle.ReadData(tempReadBuffer,
                        BufferSize, ref communicationThread.ByteCount))
                {
                    // Data that arrives during disposal or after a disconnect is dropped without
                    // signalling.
                    if (IsDisposingOrDeviceDisconnected()) return;
                    lock (communicationThread.Buffer)
                    {
                        Array.Copy(tempReadBuffer, communicationThread.Buffer,
                            Math.Min(tempReadBuffer.Length, communicationThread.Buffer.Length));
                    }

                    if (communicationThread.ValidationFunc != null && communicationThread.ValidationFunc(communicationThread))
                    {
                        communicationThread.CommunicationResult = CommunicationResult.Success;
                        communicationThread.ManualResetEvent.Reset();
                        communicationThread.AutoResetEvent.Set();
                    }
                    else
                    {
                        communicationThread.InvokeSecondaryValidationFunctions();
                    }
                }
                else
                {
                    if (IsDisposingOrDeviceDisconnected()) return;
                    communicationThread.CommunicationResult = CommunicationResult.ErrorReceive;
                    communicationThread.ManualResetEvent.Reset();
                    communicationThread.AutoResetEvent.Set();
                    ErrorInformer.AddErrorMessage("DeviceCommunicatorWinUsb.ReadData | Read error from " + usbPath);
                }
            }
            catch (Exception e)
            {
                // Sets ErrorException without signalling the events and logs the exception; unlike
                // WriteWork, it does not discard the device.
                communicationThread.CommunicationResult = CommunicationResult.ErrorException;
                ErrorInformer.AddException(e);
            }
        }

        protected override void WriteWork(CommunicationThread communicationThread)
        {
            var ush =
                (UsbCommunicationHandleWinUsb)communicationThread.UsbCommunicationHandle;
            try
            {
                // Writes the full buffer length, where the HID write passes BufferSize.
                if (ush.WriteData(communicationThread.Buffer, communicationThread.Buffer.Length,
                        ref communicationThread.ByteCount))
                {
                    communicationThread.CommunicationResult = CommunicationResult.Success;
                    communicationThread.ManualResetEvent.Reset();
                    communicationThread.AutoResetEvent.Set();
                }
                else
                {
                    // A failed write signals ErrorSend and logs it; unlike the HID variant, no
                    // handles are reopened.
                    communicationThread.CommunicationResult = CommunicationResult.ErrorSend;
                    communicationThread.ManualResetEvent.Reset();
                    communicationThread.AutoResetEvent.Set();
                    ErrorInformer.AddErrorMessage("DeviceCommunicatorWinUsb.WriteData | Write error from " + usbPath);
                }
            }
            catch (Exception e)
            {
                // An exception ends the write with ErrorException and no signalled event, and
                // ReactToException then discards the device.
                communicationThread.CommunicationResult = CommunicationResult.ErrorException;
                ReactToException(e);
            }
        }

        private void ReactToException(Exception e)
        {
            ErrorInformer.AddException(e);
            // With no device there is nothing to discard; otherwise the device is marked
            // disconnected before its instance is discarded.
            if (Device == null) return;
            Device.connected = false;
            Device?.DiscardDeviceInstance();
        }
    }
}
