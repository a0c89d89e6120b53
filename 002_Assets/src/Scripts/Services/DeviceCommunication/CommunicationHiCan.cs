/*
 * Sends and reads packets for a device that sits behind a CAN gateway, by forwarding every
 * transfer to DeviceUsbCommunicatorCanHost and translating its buffers. A send takes two host
 * round trips: SendWithGatewayControl packs the caller's bytes behind a header and waits for the
 * gateway's transmit acknowledgement. The same write buffer is then resent with the
 * TargetedDeviceRequiredOnSuccess flag and a wrapped validator. That validator checks the reply's
 * PID, treats a negative size byte as a device error and copies the payload into this object's
 * read buffer. Byte 0 of every returned buffer holds the host's CommunicationResult instead of
 * data. The commandPacket and wrappedValidationFunc fields and the host's RetryWrite flag are
 * shared by all calls and overwritten by each one.
 */
using System;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.Utils;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
    public partial class DeviceUsbCommunicatorHiCan : DeviceUsbCommunicatorHidV2
    {
        /// <summary>
        /// Default timeout in milliseconds for the overloads here, and also the pause before the
        /// single resend after an unacknowledged CAN write.
        /// </summary>
        public const int DefaultTimeoutHiCanMs = 300;
        public DeviceUsbCommunicatorAsync DeviceUsbCommunicatorCanHost { get; }

        /// <summary>
        /// The resend path in SendDataWithReturn runs only while this is None, and the resend's
        /// result is kept only if it is still None afterwards.
        /// </summary>
        private CanErrorCode lastCanErrorCode;

        /// <summary>
        /// Queue state comes from the host, because the reads and sends here are carried out by the
        /// host's queue.
        /// </summary>
        public override bool IsQueueEmptyAndTasksDone()
        {
            return DeviceUsbCommunicatorCanHost.IsQueueEmptyAndTasksDone();
        }

        public override void WaitForQueueToEmptyAndTasksToFinish()
        {
            // Queues a no-op that sets a flag, then polls every 1 ms until it has run; a device
            // disconnect or DebugManager.IsPlaying turning false also ends the wait.
            bool hasDummyRun = false;
            AddToQueue(() => { hasDummyRun = true; });
            while (!hasDummyRun && Device is { connected: true } && ServicesAndManagers.DebugManager.IsPlaying)
            {
                System.Threading.Thread.Sleep(1);
            }
        }
        
        public override byte[] ReadData()
        {
            // Passes uint.MaxValue as the expected report ID, the same as the default of the uint
            // overload, with no retries and gamepad 0.
            return ReadDataWithLoopAndRetries(uint.MaxValue, 0, 0, DefaultTimeoutHiCanMs);
        }

        public override byte[] ReadDataWithRetries(int retries = 0, int timeout = DefaultTimeoutHiCanMs)
        {
            return ReadDataWithLoopAndRetries(uint.MaxValue, retries, 0, timeout);
        }

        public override byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, int retries = 0, int gamepadId = 0,
            int timeout = DefaultTimeoutHiCanMs)
        {
            // Enum report IDs are converted to their integer value and cast to uint; the uint
            // overload then builds the validator.
            return ReadDataWithLoopAndRetries((uint)EnumUtil.EnumToInt(expectedIncomingReportId),
                retries, gamepadId, timeout);
        }

        public override byte[] ReadDataWithLoopAndRetries(uint expectedIncomingReportId = uint.MaxValue, int retries = 0,
            int gamepadId = 0, int timeout = DefaultTimeoutHiCanMs)
        {
            // Turns the report ID into a validator and hands it to the Func overload, which does
            // the read through the host.
            return ReadDataWithLoopAndRetries(
                comThread => ValidationFunc(comThread, expectedIncomingReportId),
                (uint)retries, gamepadId, timeout);
        }

        public override byte[] ReadDataWithLoopAndRetries(Func<CommunicationThread, bool> validationFunc,
            uint retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutHiCanMs)
        {
            // The wrapper filters host reads down to CAN command replies for this device's PID,
            // copies their payload into ReadCommunicationThread, and then runs validationFunc on
            // that copy.
            wrappedValidationFunc = ValidationFuncCanWrapper(ReadCommunicationThread, validationFunc);
            DeviceUsbCommunicatorCanHost.ReadDataWithLoopAndRetries(wrappedValidationFunc,
                retries, gamepadId, timeout);
            // The wrapper copies payload from index 1 onward, leaving index 0 free to carry the
            // host's result; after a failed read, the bytes after index 0 still hold the last
            // accepted reply.
            ReadCommunicationThread.Buffer[0] =
                (byte)DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult;
            return ReadCommunicationThread.Buffer;
        }

        public override bool SendDataNoRead(byte[] outBytes, uint retries = 0)
        {
            return SendDataNoRead(outBytes, DefaultTimeoutHiCanMs, retries);
        }

        public override bool SendDataNoRead(byte[] outBytes, int timeout, uint retries)
        {
            // Returns false without queuing anything when the device is missing or disconnected.
            if (Device == null || !Device.connected) return false;
            // withReturn false selects StdTransmitWithOutReply and a null validator, so the
            // confirmation phase accepts any CAN reply for this PID without copying its payload.
            SendDataWithReturn(outBytes, null, retries, timeout, false);
            // The result is read from the host's read thread, so it reflects the last host
            // exchange in either phase.
            return DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult ==
                   CommunicationResult.Success;
        }

        public override byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 5,
            int timeout = DefaultTimeoutHiCanMs)
        {
            return SendDataWithReturn(outBytes, (uint)EnumUtil.EnumToInt(expectedIncomingReportId), retries, timeout);
        }

        public override byte[] SendDataWithReturn(byte[] outBytes, uint expectedIncomingReportId = uint.MaxValue,
            uint retries = 5, int timeout = DefaultTimeoutHiCanMs)
        {
            return SendDataWithReturn(outBytes,
                comThread => ValidationFunc(comThread, expectedIncomingReportId), retries, timeout);
        }

        public override byte[] SendDataWithReturn(byte[] outBytes,
            Func<CommunicationThread, bool> validationFunc, uint retries = 5, int timeout = DefaultTimeoutHiCanMs)
        {
            // Public sends always ask the gateway for a reply (withReturn true).
            return SendDataWithReturn(outBytes, validationFunc, retries, timeout, true);
        }

        private byte[] SendDataWithReturn(byte[] outBytes,
            Func<CommunicationThread, bool> validationFunc, uint retries, int timeout, bool withReturn)
        {
            // Returns null rather than a buffer when there is no connected device, so callers must
            // check for null.
            if (Device == null || !Device.connected) return null;
            // Phase one returns once the gateway acknowledges the transmit, or after five failed
            // attempts; the host result it leaves behind decides the branch below.
            SendWithGatewayControl(outBytes, timeout, withReturn);
            if (DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult == CommunicationResult.Success)
            {
                // Phase two reuses the write buffer prepared in phase one and changes only the
                // flag byte, so the payload and size byte are sent again unchanged.
                WriteCommunicationThread.Buffer[2] = (byte)CanMessagesFlags.TargetedDeviceRequiredOnSuccess;
                wrappedValidationFunc = ValidationFuncCanWrapper(ReadCommunicationThread, validationFunc);
                // Clears the host read buffer so bytes from the phase-one acknowledgement are not
                // taken for a reply.
                Array.Clear(DeviceUsbCommunicatorCanHost.ReadCommunicationThread.Buffer, 0,
                    DeviceUsbCommunicatorCanHost.ReadCommunicationThread.Buffer.Length);
                // Phase two uses 10 retries and a fixed 15 ms timeout instead of the caller's
                // timeout.
                DeviceUsbCommunicatorCanHost.SendDataWithReturn(WriteCommunicationThread.Buffer,
                    wrappedValidationFunc, 10u, 15);
                // The wrapper sets RetryWrite when a reply carries another PID; while RetryWrite
                // is false, the host result is passed back unchanged.
                if (!DeviceUsbCommunicatorCanHost.RetryWrite)
                {
                    ReadCommunicationThread.Buffer[0] =
                        (byte)DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult;
                }
                else
                {
                    // An unacknowledged write is reported as ErrorTimeout, even when the resend
                    // below is skipped.
                    ReadCommunicationThread.Buffer[0] = (byte)CommunicationResult.ErrorTimeout;
                    if (lastCanErrorCode == CanErrorCode.None)
                    {
                        ErrorInformer.AddErrorMessage(Device?.GetDeviceName() + " | "
                                                      + "CAN communication didn't ACK - "
                                                      + "Waiting for CAN timeout before trying again");
                        // Waits DefaultTimeoutHiCanMs (300 ms) before one resend with the caller's
                        // timeout; the resend counts as a success only if RetryWrite is still
                        // false afterwards.
                        System.Threading.Thread.Sleep(DefaultTimeoutHiCanMs);
                        DeviceUsbCommunicatorCanHost.SendDataWithReturn(WriteCommunicationThread.Buffer,
                            wrappedValidationFunc, 10u, timeout);
                        if (lastCanErrorCode == CanErrorCode.None && !DeviceUsbCommunicatorCanHost.RetryWrite)
                        {
                            ReadCommunicationThread.Buffer[0] =
                                (byte)DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult;
                        }
                        else
                        {
                            ReadCommunicationThread.Buffer[0] = (byte)CommunicationResult.ErrorTimeout;
                        }
                    }
                }
            }
            else
            {
                // When phase one fails, its host result is returned in byte 0 and phase two is not
                // attempted.
                ReadCommunicationThread.Buffer[0] =
                    (byte)DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult;
            }

            return ReadCommunicationThread.Buffer;
        }

        /// <summary>
        /// Holds the last packet decoded by either validator; SendWithGatewayControl reads its
        /// dataSize after the host call returns.
        /// </summary>
        private WheelbaseHiCanCommandPacket commandPacket;

        private void SendWithGatewayControl(byte[] outBytes, int timeout, bool withReturn)
        {
            // In the write buffer, byte 2 carries the gateway flag, byte 3 the payload length, and
            // the payload starts at headerSize.
            WriteCommunicationThread.Buffer[2] = (byte)(withReturn
                ? CanMessagesFlags.StdTransmitWithReply
                : CanMessagesFlags.StdTransmitWithOutReply);
            // Skips outBytes[0] and caps the length so it fits behind the header. For example, 10
            // outBytes give a length of 9; with BufferSize 64 and a 4-byte header, any input
            // longer than 61 bytes is cut to 60.
            int bufferSize = Math.Min(outBytes.Length - 1, BufferSize - headerSize);
            WriteCommunicationThread.Buffer[3] = (byte)bufferSize;
            Array.Copy(outBytes, 1, WriteCommunicationThread.Buffer, headerSize, bufferSize);
            // Allows up to five attempts. An attempt counts only if the host succeeded and the
            // acknowledgement's dataSize is 1; after five misses the method returns with the last
            // host result.
            for (int i = 0; i < 5; i++)
            {
                DeviceUsbCommunicatorCanHost.SendDataWithReturn(WriteCommunicationThread.Buffer,
                    ValidationFuncCanTpMsgTransmit, 5u, timeout);
                if (DeviceUsbCommunicatorCanHost.ReadCommunicationThread.CommunicationResult !=
                    CommunicationResult.Success
                    || commandPacket.dataSize != 1) continue;
                System.Threading.Thread.Sleep(1);
                return;
            }
        }

        /// <summary>
        /// Shared by ReadDataWithLoopAndRetries and SendDataWithReturn, and each of them replaces
        /// it before use.
        /// </summary>
        private Func<CommunicationThread, bool> wrappedValidationFunc;

        /// <summary>
        /// Accepts only CAN command packets for TpTransmit; any other packet keeps the host
        /// waiting.
        /// </summary>
        private bool ValidationFuncCanTpMsgTransmit(CommunicationThread communicationThread)
        {
            commandPacket = StructUtil.Deserialize<WheelbaseHiCanCommandPacket>(communicationThread.Buffer, 1);
            if (commandPacket.reportID != (uint)CommandType.CanCommand) return false;
            if (commandPacket.command != (uint)CanCommandType.TpTransmit) return false;
            // A dataSize other than 1 still ends the wait, but it sets RetryWrite, and
            // SendWithGatewayControl then tries again.
            if (commandPacket.dataSize != 1)
            {
                DeviceUsbCommunicatorCanHost.RetryWrite = true;
                return true;
            }

            return true;
        }

        private byte[] returnBuffer;
        /// <summary>
        /// Length of the CAN header placed before the payload in write buffers and skipped in reply
        /// buffers.
        /// </summary>
        private readonly int headerSize;
        /// <summary>
        /// Supplies the PID that a reply must carry to be accepted.
        /// </summary>
        private readonly CanPidVidHolder pidVidHolder;

        /// <summary>
        /// Values match the signed dataSize byte of a reply; any negative value is treated as a
        /// device error and logged under this enum's name.
        /// </summary>
        private enum CanErrorCode : int
        {
            None = 0,
            CAN_TPE_PID = -1,
            CAN_TPE_FLCTRLF = -2,
            CAN_TPE_FLCTRLC = -3,
            CAN_TPE_R_TIMEOUT = -4,
        }

        /// <summary>
        /// The returned validator runs on the host's read thread and writes into
        /// internalCommunicationThread, which is this object's ReadCommunicationThread at both call
        /// sites.
        /// </summary>
        private Func<CommunicationThread, bool> ValidationFuncCanWrapper(CommunicationThread internalCommunicationThread,
            Func<CommunicationThread, bool> incomingFunc)
        {
            return communicationThread =>
            {
                // Accepting when the device is gone lets the host's wait end instead of running to
                // its timeout.
                if (Device == null || !Device.connected) return true;
                commandPacket = StructUtil.Deserialize<WheelbaseHiCanCommandPacket>(communicationThread.Buffer,
                    1);
                if (commandPacket.reportID != (uint)CommandType.CanCommand) return false;
                // Replies must carry the TargetedDeviceRequiredOnSuccess flag that phase two sets.
                if (commandPacket.canCommand != (uint)CanMessagesFlags.TargetedDeviceRequiredOnSuccess) return false;
                // A reply from another PID ends the wait but sets RetryWrite, which the send path
                // reports as ErrorTimeout.
                if (commandPacket.pid != pidVidHolder.Pid)
                {
                    DeviceUsbCommunicatorCanHost.RetryWrite = true;
                    return true;
                }

                // Reads the size byte as signed: 0xFC becomes -4, which is logged as a
                // CanErrorCode; the device is then discarded and the reply is still accepted.
                if ((sbyte)commandPacket.dataSize < 0)
                {
                    ErrorInformer.AddErrorMessage(string.Format("{0} | Device returned CAN error {1} | discarding device", Device?.GetDeviceName(), (CanErrorCode)(sbyte)commandPacket.dataSize));
                    RemoveCanDeviceFromHost();
                    return true;
                }
                
                // With a null validator, as in the no-reply send, the reply is accepted once the
                // header checks pass, without copying payload or result.
                if (incomingFunc == null) return true;
                
                // Copies the payload past the header into index 1 onward; with a 65-byte host
                // buffer and a 4-byte header, 60 bytes are copied starting from index 5.
                Array.Copy(communicationThread.Buffer, headerSize + 1, internalCommunicationThread.Buffer, 1,
                    (communicationThread.Buffer.Length - (headerSize + 1)));
                // Copies the result and timing fields too, so incomingFunc sees the same state as
                // the host thread.
                internalCommunicationThread.CommunicationResult = communicationThread.CommunicationResult;
                internalCommunicationThread.ByteCount = communicationThread.ByteCount;
                internalCommunicationThread.TimeLastSuccess = communicationThread.TimeLastSuccess;
                internalCommunicationThread.TimeLastStartOfUse = communicationThread.TimeLastStartOfUse;
                
                return incomingFunc.Invoke(internalCommunicationThread);
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Unregisters from the host only on explicit disposal, and before the base cleanup
            // runs.
            if (disposing)
            {
                DeviceUsbCommunicatorCanHost.RemoveHostedDevice(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Discards the device instance itself; it calls nothing on the host.
        /// </summary>
        public void RemoveCanDeviceFromHost()
        {
            Device.DiscardDeviceInstance();
        }
    }
}
