/*
 * Exchanges with a device are request and reply pairs carried by two worker threads. Each thread
 * loops, woken through its ManualResetEvent, and runs the subclass's ReadWork or WriteWork.
 * Exchange arms the read thread with a validation function before writing, waits on the read
 * thread's AutoResetEvent, and retries as many times as SetRetries allows. It then copies the read
 * buffer under its lock and stamps the result in byte 0. Command traffic is serialized by one
 * lock, while each gamepad collection locks only its own thread. CloseDeviceHandles takes that
 * lock, so the threads are disposed only between exchanges.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Device communicator with one thread reading and one thread writing the device's USB handle
	/// (<see cref="CommunicationThread"/>), and a thread a gamepad collection. A send with return arms the read
	/// thread with a validation function, hands the bytes to the write thread and waits for a read that the
	/// function accepts. The buffer handed back holds the read report, its first byte replaced by the
	/// <see cref="CommunicationResult"/> of the exchange.
	/// </summary>
	public abstract class DeviceUsbCommunicatorAsync : DeviceUsbCommunicator
	{
		/// <summary>
		/// Lets both worker loops recheck disposal and disconnection at least every 50 ms, even
		/// when no work arrives.
		/// </summary>
		private const int ThreadWaitMs = 50;

		/// <summary>
		/// Keyed by gamepad id. GetReadThread looks here only for ids above zero.
		/// </summary>
		protected readonly Dictionary<int, GamepadThreadHandler> _gamepadCollectionThreadHandlerDict = new Dictionary<int, GamepadThreadHandler>();
		/// <summary>
		/// Serializes Exchange, SendDataNoRead and the disposal of the main threads, so one
		/// command's write and reply never interleave with another's.
		/// </summary>
		private readonly object _exchangeLock = new object();

		public CommunicationThread ReadCommunicationThread { get; protected set; }
		public CommunicationThread WriteCommunicationThread { get; protected set; }
		public SimDeviceUsbConnectionType UsbConnectionType { get; }

		/// <summary>Set by a validation function when the device asked for the write to be repeated.</summary>
		public bool RetryWrite { get; set; }

		/// <summary>True when the bytes to send replace the write buffer; else they are copied into it.</summary>
		protected abstract bool ReplaceCommunicationBufferOnWrite { get; }

		protected DeviceUsbCommunicatorAsync(string usbPath, RenroTorDevice device, SimDeviceUsbConnectionType usbConnectionType,
			uint bufferSize, int queueSleepTime = 1, bool clearLedActionSet = true) : base(usbPath, device, queueSleepTime, clearLedActionSet)
		{
			UsbConnectionType = usbConnectionType;
			// Example: bufferSize 64 gives BufferSize 64, UBufferSize 64 and PayloadSize 63, one
			// byte short of the buffer.
			BufferSize = (int)bufferSize;
			UBufferSize = bufferSize;
			PayloadSize = (int)bufferSize - 1;
		}

		protected abstract void CreateReadCommunicationThread();
		protected abstract void CreateWriteCommunicationThread();
		protected abstract void ReadWork(CommunicationThread communicationThread);
		protected abstract void WriteWork(CommunicationThread communicationThread);

		#region Threads

		protected void ReadThreadWork(CommunicationThread communicationThread)
		{
			while (!communicationThread.Disposing && !communicationThread.Disposed && !IsDisposingOrDeviceDisconnected())
			{
				// A timed-out wait just loops, so the while condition is checked again.
				if (!communicationThread.ManualResetEvent.Wait(ThreadWaitMs)) continue;
				// A wake can come while the thread or device is going away, so the state is
				// checked again before ReadWork runs.
				if (communicationThread.Disposing || IsDisposingOrDeviceDisconnected()) break;
				ReadWork(communicationThread);
			}
		}

		protected void WriteThreadWork(CommunicationThread communicationThread)
		{
			while (!communicationThread.Disposing && !communicationThread.Disposed && !IsDisposingOrDeviceDisconnected())
			{
				// Same pacing as the read loop. WriteWork runs once per wake while the event is
				// set.
				if (!communicationThread.ManualResetEvent.Wait(ThreadWaitMs)) continue;
				if (communicationThread.Disposing || IsDisposingOrDeviceDisconnected()) break;
				WriteWork(communicationThread);
			}
		}

		public void AddSecondaryValidationFuncToReadThread(Action<CommunicationThread> validationFunc)
		{
			// The add is made under the list's own lock, so anyone iterating the list under that
			// lock never sees it mid-change.
			lock (ReadCommunicationThread.ValidationFuncSecondaryListLock)
			{
				ReadCommunicationThread.ValidationFuncSecondaryList.Add(validationFunc);
			}
		}

		/// <summary>Accepts a read whose report id is the expected one (any report for uint.MaxValue).</summary>
		protected bool ValidationFunc(CommunicationThread communicationThread, uint expectedIncomingReportId)
		{
			// uint.MaxValue, which the unchecked((uint)-1) defaults also equal, accepts any
			// report. Expecting 2 accepts only a buffer whose byte 0 is 2.
			return expectedIncomingReportId == uint.MaxValue || communicationThread.Buffer[0] == expectedIncomingReportId;
		}

		private CommunicationThread GetReadThread(int gamepadId)
		{
			// An id of zero or below, or one with no handler, falls back to the main read thread.
			if (gamepadId > 0 && _gamepadCollectionThreadHandlerDict.TryGetValue(gamepadId, out GamepadThreadHandler handler))
			{
				return handler.CommunicationThread;
			}

			return ReadCommunicationThread;
		}

		#endregion

		#region Exchanges

		/// <summary>Arms the read thread, sends (when there is something to send) and waits for an accepted read.</summary>
		private byte[] Exchange(byte[] outBytes, Func<CommunicationThread, bool> validationFunc, uint retries, int timeout, int gamepadId, bool withReturn)
		{
			// a report of zeros: its first byte, the result, is ErrorUnknown
			if (IsDisposingOrDeviceDisconnected()) return withReturn ? new byte[BufferSize + 1] : null;
			CommunicationThread readThread = GetReadThread(gamepadId);
			// a gamepad collection is read on its own thread and handle: it neither waits for nor holds up the command exchanges
			bool commandExchange = readThread == ReadCommunicationThread;
			lock (commandExchange ? _exchangeLock : readThread)
			{
				// Marks a command that did not come from the queue. It is set only for command
				// exchanges and cleared again in finally.
				if (commandExchange) isSendingDirect = !isSendingFromQueue;
				try
				{
					CommunicationResult result = CommunicationResult.ErrorUnknown;
					// The loop makes as many attempts as SetRetries returns. With none, result
					// stays ErrorUnknown.
					retries = SetRetries(retries);
					for (uint attempt = 0; attempt < retries && !IsDisposingOrDeviceDisconnected(); attempt++)
					{
						// Cleared each attempt, so only a validation made during this attempt can
						// ask for a resend.
						RetryWrite = false;
						if (withReturn)
						{
							// The read thread is armed before the write, so a reply arriving right
							// after the write is not missed. Reset drops an earlier signal.
							readThread.AutoResetEvent.Reset();
							readThread.ValidationFunc = validationFunc;
							readThread.TimeLastStartOfUse = DateTime.UtcNow;
							readThread.CommunicationResult = CommunicationResult.ErrorUnknown;
							readThread.ManualResetEvent.Set();
						}

						if (outBytes != null)
						{
							result = Write(outBytes, timeout);
							// A failed write skips the wait. The next attempt arms the reader and
							// writes again.
							if (result != CommunicationResult.Success) continue;
						}

						// A send without return ends at the first successful write.
						if (!withReturn) return null;

						if (!readThread.AutoResetEvent.WaitOne(timeout))
						{
							// Stops the read thread from calling ReadWork again for an exchange no
							// one waits on any more.
							readThread.ManualResetEvent.Reset();
							result = CommunicationResult.ErrorTimeout;
							continue;
						}

						result = readThread.CommunicationResult;
						// A success whose validation set RetryWrite loops to write the command
						// again.
						if (result == CommunicationResult.Success && !RetryWrite)
						{
							readThread.TimeLastSuccess = DateTime.UtcNow;
							break;
						}
					}

					// Reached only by a send without return whose every write failed.
					if (!withReturn) return null;
					byte[] ret;
					// The buffer is cloned under its lock because the read thread fills it. After
					// a timeout, the clone holds whatever the buffer last contained.
					lock (readThread.BufferLock)
					{
						ret = (byte[])readThread.Buffer.Clone();
					}

					// Example: a timeout gives ret[0] = 0xF3, so callers compare byte 0 against
					// Success.
					ret[0] = (byte)result;
					readThread.CommunicationResult = result;
					return ret;
				}
				finally
				{
					if (commandExchange) isSendingDirect = false;
				}
			}
		}

		/// <summary>
		/// Hands the bytes to the write thread and waits for its result. A timeout below
		/// DefaultTimeoutMs is raised to DefaultTimeoutMs.
		/// </summary>
		private CommunicationResult Write(byte[] outBytes, int timeout)
		{
			CommunicationThread writeThread = WriteCommunicationThread;
			lock (writeThread.BufferLock)
			{
				if (ReplaceCommunicationBufferOnWrite)
				{
					// The caller's array becomes the write buffer itself, not a copy.
					writeThread.Buffer = outBytes;
				}
				else
				{
					// Example: a 10-byte command in a 64-byte buffer leaves 54 zero bytes after
					// it. Bytes beyond the buffer's length are dropped.
					Array.Clear(writeThread.Buffer, 0, writeThread.Buffer.Length);
					Array.Copy(outBytes, writeThread.Buffer, Math.Min(outBytes.Length, writeThread.Buffer.Length));
				}

				// This takes outBytes' length, even where the copy above was cut to the buffer.
				writeThread.ByteCountToSend = outBytes.Length;
			}

			writeThread.AutoResetEvent.Reset();
			writeThread.CommunicationResult = CommunicationResult.ErrorUnknown;
			writeThread.ManualResetEvent.Set();
			if (!writeThread.AutoResetEvent.WaitOne(Math.Max(timeout, DefaultTimeoutMs)))
			{
				writeThread.ManualResetEvent.Reset();
				return CommunicationResult.ErrorTimeout;
			}

			return writeThread.CommunicationResult;
		}

		public override byte[] ReadData()
		{
			return ReadDataWithLoopAndRetries(uint.MaxValue);
		}

		public override byte[] ReadDataWithRetries(int retries = 0, int timeout = DefaultTimeoutMs)
		{
			return ReadDataWithLoopAndRetries(uint.MaxValue, retries, 0, timeout);
		}

		public override byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs)
		{
			// Lets an enum serve as the report id. DeviceCollection.General becomes 2.
			return ReadDataWithLoopAndRetries(Convert.ToUInt32(expectedIncomingReportId), retries, gamepadId, timeout);
		}

		public override byte[] ReadDataWithLoopAndRetries(uint expectedIncomingReportId = unchecked((uint)-1), int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs)
		{
			return ReadDataWithLoopAndRetries(thread => ValidationFunc(thread, expectedIncomingReportId), (uint)retries, gamepadId, timeout);
		}

		public override byte[] ReadDataWithLoopAndRetries(Func<CommunicationThread, bool> validationFunc, uint retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs)
		{
			// Every read is an Exchange with nothing to send.
			return Exchange(null, validationFunc, retries, timeout, gamepadId, true);
		}

		public override bool SendDataNoRead(byte[] outBytes, uint retries = 0)
		{
			return SendDataNoRead(outBytes, DefaultTimeoutMs, retries);
		}

		public override bool SendDataNoRead(byte[] outBytes, int timeout, uint retries)
		{
			// Returns false without trying when there is nothing to send or the device is gone.
			if (outBytes == null || IsDisposingOrDeviceDisconnected()) return false;
			lock (_exchangeLock)
			{
				// The read thread is never armed. The loop stops at the first write that succeeds.
				retries = SetRetries(retries);
				for (uint attempt = 0; attempt < retries; attempt++)
				{
					if (Write(outBytes, timeout) == CommunicationResult.Success) return true;
				}

				return false;
			}
		}

		public override byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 5, int timeout = DefaultTimeoutMs)
		{
			return SendDataWithReturn(outBytes, Convert.ToUInt32(expectedIncomingReportId), retries, timeout);
		}

		public override byte[] SendDataWithReturn(byte[] outBytes, uint expectedIncomingReportId = unchecked((uint)-1), uint retries = 5, int timeout = DefaultTimeoutMs)
		{
			return SendDataWithReturn(outBytes, thread => ValidationFunc(thread, expectedIncomingReportId), retries, timeout);
		}

		public override byte[] SendDataWithReturn(byte[] outBytes, Func<CommunicationThread, bool> validationFunc, uint retries = 5, int timeout = DefaultTimeoutMs)
		{
			// A null command returns null rather than reading. Sends always use the main read
			// thread (gamepad id 0).
			if (outBytes == null) return null;
			return Exchange(outBytes, validationFunc, retries, timeout, 0, true);
		}

		#endregion

		protected override void CloseDeviceHandles()
		{
			// after the exchange in course: a disconnected device's next exchange returns before it uses the threads
			lock (_exchangeLock)
			{
				ReadCommunicationThread?.Dispose();
				WriteCommunicationThread?.Dispose();
			}
			// Each gamepad handler is disposed under its thread's lock, so a gamepad exchange in
			// progress finishes first.
			foreach (GamepadThreadHandler handler in _gamepadCollectionThreadHandlerDict.Values)
			{
				lock (handler.CommunicationThread) handler.Dispose();
			}

			_gamepadCollectionThreadHandlerDict.Clear();
		}
	}
}
