/*
 * Talks to a HID device through two Win32 file handles, one for reads and one for writes, each
 * wrapped in a CommunicationThread built in the constructor. ReadWork reads a report into a
 * scratch buffer, copies it under a lock into the thread's buffer and runs the thread's validator.
 * An accepted report sets Success and signals AutoResetEvent; a rejected one goes to the secondary
 * validators. A failed read or write sets an error result, signals the waiter and looks up the
 * last Win32 error. Some error codes disconnect and discard the device, and ErrorTasks opens fresh
 * handles on usbPath and closes the old ones.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Utils;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
    public class DeviceUsbCommunicatorHidV2 : DeviceUsbCommunicatorAsync
    {
        /// <summary>
        /// Replaced by ErrorTasks after an error; the write CommunicationThread keeps wrapping the
        /// handle it was given when it was created.
        /// </summary>
        private SafeFileHandle _writeHandle;
        private SafeFileHandle _readHandle;

        public uint HidReportId { get; }

        /// <summary>
        /// Scratch buffer of BufferSize + 1 bytes; each read lands here before being copied under
        /// lock into the thread buffer.
        /// </summary>
        private byte[] tempReadBuffer;

        /// <summary>
        /// The HID variant returns false here, while the WinUSB variant returns true.
        /// </summary>
        protected override bool ReplaceCommunicationBufferOnWrite => false;

        public DeviceUsbCommunicatorHidV2(string USBPath, SafeFileHandle writeHandle,
            SafeFileHandle readHandle, uint hidReportId,
            RenroTorDevice device,
            uint bufferSize = 64, int queueSleepTime = 1, bool clearLedActionSet = true) : base(USBPath, device,
            MelteNo.SimDeviceUsbConnectionType.Win32, bufferSize, queueSleepTime, clearLedActionSet)
        {
            _writeHandle = writeHandle;
            _readHandle = readHandle;
            HidReportId = hidReportId;

            // The threads are built after _writeHandle and _readHandle are assigned, because they
            // wrap those handles.
            CreateReadCommunicationThread();
            CreateWriteCommunicationThread();
        }

        protected sealed override void CreateReadCommunicationThread()
        {
            // Disposes any earlier read thread before a replacement is built.
            ReadCommunicationThread?.Dispose();
            var ush = new UsbCommunicationHandleSafeFileHandle(_readHandle, UBufferSize,
                UsbCommunicationHandleType.Read);

            // Read buffers are one byte longer than BufferSize; for example, BufferSize 64 gives
            // 65-byte buffers.
            int fullBufferSize = BufferSize + 1;
            // Passes -1 in the slot where gamepad threads pass their gamepadId.
            ReadCommunicationThread =
                new CommunicationThread(ReadThreadWork, fullBufferSize, -1, ush);
            tempReadBuffer = new byte[fullBufferSize];
        }

        protected sealed override void CreateWriteCommunicationThread()
        {
            WriteCommunicationThread?.Dispose();
            var ush = new UsbCommunicationHandleSafeFileHandle(_writeHandle, UBufferSize,
                UsbCommunicationHandleType.Write);

            WriteCommunicationThread =
                new CommunicationThread(WriteThreadWork, BufferSize, -1, ush);
        }

        protected override void ReadWork(CommunicationThread communicationThread)
        {
            // Reads at most BufferSize bytes into the scratch buffer and stores the actual count
            // in ByteCount.
            if (communicationThread.UsbCommunicationHandle.ReadData(tempReadBuffer,
                    BufferSize, ref communicationThread.ByteCount))
            {
                // Drops the data when disposing or disconnected, leaving the result and events
                // untouched.
                if (IsDisposingOrDeviceDisconnected()) return;
                lock (communicationThread.Buffer)
                {
                    Array.Copy(tempReadBuffer, communicationThread.Buffer,
                        Math.Min(tempReadBuffer.Length, communicationThread.Buffer.Length));
                }

                // A missing validator or a rejected report does not end the wait; the report is
                // offered to the secondary validators instead.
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
                // Sets ErrorReceive and wakes the waiter before the error handling below, so the
                // waiter can proceed while the handles are reopened.
                communicationThread.CommunicationResult = CommunicationResult.ErrorReceive;
                communicationThread.ManualResetEvent.Reset();
                communicationThread.AutoResetEvent.Set();
                uint win32Error = (uint)Marshal.GetLastWin32Error();
                // Returns without logging or reopening when the code fails to parse or equals
                // NO_ERROR.
                if (!Enum.TryParse(win32Error.ToString(), out Win32Errors we2) || we2 == Win32Errors.NO_ERROR) return;
                string reaction = ParseAndReactToWin32Error(win32Error);
                ErrorInformer.AddErrorMessage($"DeviceCommunicator reader | Read error from {usbPath} with error Code: {win32Error} {reaction}");
                try
                {
                    // Exceptions from reopening the handles are logged instead of escaping the
                    // read work.
                    ErrorTasks();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }
            }
        }

        protected override void WriteWork(CommunicationThread communicationThread)
        {
            if (((UsbCommunicationHandleSafeFileHandle)communicationThread.UsbCommunicationHandle).WriteData(
                    communicationThread.Buffer, BufferSize, ref communicationThread.ByteCount))
            {
                // As on the read path, a success after disposal or disconnect is not reported.
                if (disposePending || Device is not { connected: true }) return;
                communicationThread.CommunicationResult = CommunicationResult.Success;
                communicationThread.ManualResetEvent.Reset();
                communicationThread.AutoResetEvent.Set();
                return;
            }

            // Failed writes follow the same error path as reads, but with ErrorSend.
            if (disposePending || Device is not { connected: true }) return;
            communicationThread.CommunicationResult = CommunicationResult.ErrorSend;
            communicationThread.ManualResetEvent.Reset();
            communicationThread.AutoResetEvent.Set();
            uint win32Error = (uint)Marshal.GetLastWin32Error();
            if (!Enum.TryParse(win32Error.ToString(), out Win32Errors we2) || we2 == Win32Errors.NO_ERROR) return;
            string reaction = ParseAndReactToWin32Error(win32Error);
            ErrorInformer.AddErrorMessage($"DeviceCommunicator writer | Write error from {usbPath} with error Code: {win32Error} {reaction}");
            try
            {
                ErrorTasks();
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }

        public void CreateGamepadCollectionThread(Action gamepadAction,
            SafeFileHandle safeFileHandle, int gamepadId)
        {
            // Does nothing once the device is disconnected or disposal is pending.
            if (!Device.connected || disposePending) return;
            Thread th = new Thread(() =>
            {
                gamepadAction.Invoke();
            });

            UsbCommunicationHandleSafeFileHandle ush =
                new UsbCommunicationHandleSafeFileHandle(safeFileHandle, UBufferSize, UsbCommunicationHandleType.Read);
            // Stored before th.Start(), so the handler is already in the dictionary when
            // gamepadAction begins; an existing entry for the same gamepadId is overwritten.
            _gamepadCollectionThreadHandlerDict[gamepadId] = new GamepadThreadHandler(th,
                new CommunicationThread(ReadThreadWork, BufferSize + 1, gamepadId, ush));

            th.Start();
        }

        private void ErrorTasks()
        {
            // The message below is logged only when both reads of the last Win32 error are
            // non-zero.
            uint writeWin32Error = (uint)Marshal.GetLastWin32Error();
            uint readWin32Error = (uint)Marshal.GetLastWin32Error();

            if (readWin32Error != 0 && writeWin32Error != 0)
            {
                bool readSuccess = Enum.TryParse(writeWin32Error.ToString(), out Win32Errors we1);
                bool writeSuccess = Enum.TryParse(readWin32Error.ToString(), out Win32Errors we2);
                string writeString = readSuccess ? $"| {we1.ToString()}" : readWin32Error.ToString();
                string readString = writeSuccess ? $"| {we2.ToString()}" : readWin32Error.ToString();
                ErrorInformer.AddErrorMessage("DeviceCommunicator.ErrorTasks - communication error occured" +
                             $" | Write Error {writeString}" +
                             $" - Read Error {readString}");
            }

            ErrorInformer.AddMessage($"{Device.GetDeviceName()} | Running com error tasks");
            // The old handles are kept so the new ones can be opened before the old ones are
            // closed.
            var oldWriteHandle = _writeHandle;
            var oldReadHandle = _readHandle;
            // Both new handles are opened on the same usbPath with read and write sharing, so they
            // can be open at the same time as the old ones.
            _writeHandle = Win32Native.CreateFile(usbPath,
                Win32Native.EFileAccess.GenericWrite,
                Win32Native.EFileShare.Write | Win32Native.EFileShare.Read,
                IntPtr.Zero, Win32Native.ECreationDisposition.OpenExisting,
                0,
                IntPtr.Zero);

            _readHandle = Win32Native.CreateFile(usbPath,
                Win32Native.EFileAccess.GenericRead,
                Win32Native.EFileShare.Read | Win32Native.EFileShare.Write,
                IntPtr.Zero, Win32Native.ECreationDisposition.OpenExisting,
                0,
                IntPtr.Zero);

            // Waits 50 ms before closing the old handles.
            Thread.Sleep(50);
            try
            {
                // Each close has its own try block, so a failure on the write handle still lets
                // the read handle be closed.
                oldWriteHandle.Close();
                oldWriteHandle.Dispose();
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("DeviceCommunicator.ErrorTasks - Exception while closing old write handle");
                ErrorInformer.AddException(e);
                
            }
            try
            {
                oldReadHandle.Close();
                oldReadHandle.Dispose();
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("DeviceCommunicator.ErrorTasks - Exception while closing old read handle");
                ErrorInformer.AddException(e);
            }
        }

        /// <summary>
        /// Returns a "| name" suffix for the log when the code parses as Win32Errors, otherwise an
        /// empty string.
        /// </summary>
        private string ParseAndReactToWin32Error(uint err)
        {
            bool success = Enum.TryParse(err.ToString(), out Win32Errors we1);
            switch (err)
            {
                // Codes 31, 433 and 1167 mark the device disconnected and discard its instance;
                // any other code changes nothing.
                case 31:
                case 433:
                case 1167: Device.connected = false;
                    Device?.DiscardDeviceInstance();
                    break;
                case 6:
                    break;
                case 87:
                    break;
                case 995:
                    break;
                default:
                    break;
            }

            return success ? $"| {we1.ToString()}" : "";
        }
    }
}
