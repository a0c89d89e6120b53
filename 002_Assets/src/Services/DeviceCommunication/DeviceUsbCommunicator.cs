/*
 * Runs one worker thread per communicator that carries out queued device actions, taking one
 * action per pass from itself or a hosted communicator in round-robin order. On each pass the
 * primary FIFO queue wins, then the replacement queue, then a pending LED action; with none of
 * these the thread sleeps 1 ms. Callers on any thread enqueue work, while the worker pauses for
 * direct sends, firmware updates, a timed halt (during which it only reads) or a specified action.
 * Subclasses supply the real USB reads, sends and handle closing. Dispose cancels the worker and
 * joins the threads before closing handles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Patterns;
using Race_Hub_Scripts.Services.DeviceCommunication.DataObjects;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Debug = UnityEngine.Debug;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	public abstract class DeviceUsbCommunicator : IDisposable
	{
		#region Constants

		public const int DefaultTimeoutMs = 100;

		#endregion

		#region Variables

		protected SimDeviceType _type = SimDeviceType.None;
		protected string usbPath;

		#region TaskQueues

		public readonly RenroTorDevice Device;
		protected Thread thread;

		protected ConcurrentQueue<Action>      Queue;
		/// <summary>
		/// The communicator picked for the current pass; the execute methods dequeue from its
		/// queues, not from this instance's queues.
		/// </summary>
		private   DeviceUsbCommunicator        currentCommunicatorToExecuteFrom;
		protected ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action> UniqueReplacementQueue = new ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action>();
		/// <summary>
		/// Starts with this communicator itself, so its own queues take part in the rotation
		/// alongside any hosted ones.
		/// </summary>
		private   List<DeviceUsbCommunicator> hostedDeviceCommunicators = new List<DeviceUsbCommunicator>();

		protected Task sendTask, sendAndReceiveTask, readTask;

		#endregion

		#region Led

		/// <summary>
		/// When true and the chosen communicator's queues are empty, the worker runs _ledAction.
		/// </summary>
		private               bool   _ledActionSet;
		private               bool   _clearLedActionSet;
		private               Action _ledAction;

		#endregion

		#region execute temp action

		private      Action   tempAction;
		/// <summary>
		/// Together with timeToHaltFor this defines a halt window; both start at their defaults, so
		/// timeToHaltFor is 0 and no halt happens until one is requested.
		/// </summary>
		private      DateTime dateTimeAtHaltRequest;
		private      float    timeToHaltFor;
		/// <summary>
		/// While true, the worker loop does nothing but invoke _specifiedAction repeatedly.
		/// </summary>
		private      bool     _executeSpecifiedAction;
		private      Action   _specifiedAction;

		#endregion

		#region Flags

		/// <summary>
		/// Set by the worker around each primary or replacement action; SetSyncing and
		/// IsQueueEmptyAndTasksDone poll it.
		/// </summary>
		public bool isSendingFromQueue;
		/// <summary>
		/// Whenever this is true, the worker stays paused.
		/// </summary>
		public bool isSendingDirect;
		public bool isSyncing;

		#endregion

		#region Disposal

		private readonly        List<Thread>          _gamepadCollectionThreadsList = new List<Thread>();
		protected               bool                  disposed, disposePending;
		protected readonly      CancellationTokenSource CancellationTokenSourceQueueExecutionThread = new CancellationTokenSource();
		protected CancellationToken CancellationTokenQueueExecutionThread;

		#endregion

		#region Sizes

		public int BufferSize { get; protected set; }
		public uint UBufferSize { get; protected set; }
		public int PayloadSize { get; protected set; }

		#endregion

		#region Execution Thread States

		public bool ExecutionThreadPaused { get; private set; }
		public QueueExecutionState QueueExecutionState { get; private set; }
		public int QueueSleepTime { get; }
		public bool LedActionSet => _ledActionSet;

		#endregion

		#region Fair Rollover

		/// <summary>
		/// The index is incremented before use, so with hosted list [this, A] the first pass picks
		/// A, the next picks this.
		/// </summary>
		private         int  LastHostedDeviceIndex = 0;
		private         bool CheckedOwnQueues;

		#endregion

		#endregion

		/// <summary>
		/// Starts the worker thread as the last step of this base constructor.
		/// </summary>
		public DeviceUsbCommunicator(string usbPath, RenroTorDevice device, int queueSleepTime = 1, bool clearLedActionSet = true)
		{
			this.usbPath = usbPath;
			Device = device;
			QueueSleepTime        = queueSleepTime;
			_clearLedActionSet    = clearLedActionSet;
			Queue                 = new ConcurrentQueue<Action>();
			
			hostedDeviceCommunicators.Add(this);
			CancellationTokenQueueExecutionThread = CancellationTokenSourceQueueExecutionThread.Token;
			thread                = new Thread(ExecuteActions);
			thread.Start();
		}

		public void AddHostedDevice(DeviceUsbCommunicator communicator)
		{
			hostedDeviceCommunicators.Add(communicator);
		}

		public void RemoveHostedDevice(DeviceUsbCommunicator communicator)
		{
			if(!hostedDeviceCommunicators.Contains(communicator)) return;
			hostedDeviceCommunicators.Remove(communicator);
		}

		#region Queues

		/// <summary>
		/// Drops the action while disconnected. The limit is checked before enqueueing, so a queue
		/// holding 500 accepts one more (501) and then refuses. Above 100 it still enqueues but
		/// logs a warning.
		/// </summary>
		public virtual void AddToQueue(Action action)
		{
			if(!Device.connected) return;
			if(Queue.Count > 500)
			{
				ErrorInformer.AddMessageWithTrace($"DeviceCommunication queue is over 500 long - action was not added to avoid queue overload - count {Queue.Count}\n " + $"Device: {Device.GetDeviceName()}", Environment.StackTrace);
				return;
			}
			Queue.Enqueue(action);
			if(Queue.Count > 100)
			{
				ErrorInformer.AddMessageWithTrace($"DeviceCommunication queue is over 100 long - something might be spamming too much - count {Queue.Count}" + $"Device: {Device.GetDeviceName()}", Environment.StackTrace);
			}
		}

		public virtual void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action)
		{
			if(!Device.connected) return;
			UniqueReplacementQueue.Enqueue(command, action);
		}

		public void ClearQueue()
		{
			while(Queue.TryDequeue(out var action)) {}
		}

		public void ClearReplacementQueue()
		{
			UniqueReplacementQueue.Clear();
		}

		public int QueueCount()
		{
			return Queue.Count;
		}

		public int ReplacementQueueCount()
		{
			return UniqueReplacementQueue.Count;
		}

		/// <summary>
		/// The flag is set before waiting, then the call blocks, polling every 50 ms, until no
		/// queue action, direct send or firmware update is running. Passing false returns at once.
		/// The return value is always true.
		/// </summary>
		public bool SetSyncing(bool on)
		{
			isSyncing = on;
			if(on)
			{
				while(isSendingFromQueue || isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware)
				{
					Thread.Sleep(50);
				}
			}

			return true;
		}

		/// <summary>
		/// Threads are recorded so Dispose can join them; entries are never removed from the list.
		/// </summary>
		public virtual void CreateGamepadCollectionThread(Action gamepadAction, int gamepadId)
		{
			if(!Device.connected || disposePending) return;
			var threadToCreate = new Thread((a) => { gamepadAction.Invoke(); });
			lock(_gamepadCollectionThreadsList)
			{
				_gamepadCollectionThreadsList.Add(threadToCreate);
			}
			threadToCreate.Start();
		}

		#endregion

		#region RunningQueues

		/// <summary>
		/// Advances the index cyclically, so with 3 entries the index goes 2 to 3 and wraps to 0.
		/// Null entries are removed and the search continues.
		/// </summary>
		private void SetCommunicatorToExecuteFrom()
		{
			do
			{
				LastHostedDeviceIndex++;
				if(LastHostedDeviceIndex >= hostedDeviceCommunicators.Count)
				{
					LastHostedDeviceIndex = 0;
				}

				if(hostedDeviceCommunicators[LastHostedDeviceIndex] == null)
				{
					hostedDeviceCommunicators.RemoveAt(LastHostedDeviceIndex); //not checking for count == 0 on purpose because an exception should be thrown here
				}
				else
				{
					break;
				}
			} while(true);

			if(hostedDeviceCommunicators.Count != 0)
			{
				currentCommunicatorToExecuteFrom = hostedDeviceCommunicators[LastHostedDeviceIndex]; //this is a handle within it's own device communicator therefore it can be set here and be sure that it is from the right device even if the device controller was destroyed
			}
		}

		/// <summary>
		/// Priority order: primary queue, replacement queue, LED override, nothing.
		/// </summary>
		private QueueExecutionState CheckExecutionState()
		{
			if(Queue.Count != 0) return QueueExecutionState.PrimaryQueue;
			if(UniqueReplacementQueue.Count != 0) return QueueExecutionState.ReplacementQueue;
			if(_ledActionSet) return QueueExecutionState.SendLedOverride;
			
			
			return QueueExecutionState.NoActions;
		}
		
		private void ExecuteActions()
		{
			while(true)
			{
				if(disposePending || disposed || Device == null) break;
				if(Device?.connected == false || CancellationTokenQueueExecutionThread.IsCancellationRequested) break;
				// Leaving play mode ends the thread just like the breaks above.
				if(!ServicesAndManagers.DebugManager.IsPlaying) return;
				// During a halt the thread polls ReadData every 10 ms instead of sending, so
				// incoming data is still consumed.
				while((DateTime.Now - dateTimeAtHaltRequest).TotalSeconds < timeToHaltFor)
				{
					ReadData();
					Thread.Sleep(10);
				}
				// ExecutionThreadPaused lets other code see that the worker is waiting on a direct
				// send or firmware update.
				while((isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware) && ServicesAndManagers.DebugManager.IsPlaying)
				{
					ExecutionThreadPaused = true;
					Thread.Sleep(1);
				}
				if(ExecutionThreadPaused)
				{
					ExecutionThreadPaused = false;
				}
				while(_executeSpecifiedAction) _specifiedAction.Invoke();
				SetCommunicatorToExecuteFrom();
				// The state comes from the chosen communicator, but the execute methods still
				// check this instance's disposePending and connection.
				QueueExecutionState = currentCommunicatorToExecuteFrom.CheckExecutionState();
				try
				{
					switch(QueueExecutionState)
					{
						case QueueExecutionState.PrimaryQueue:
							ExecutePrimaryQueueAction();
							break;
						case QueueExecutionState.ReplacementQueue:
							ExecuteFromReplacementQueue();
							break;
						case QueueExecutionState.SendLedOverride:
							ExecuteLedAction();
							break;
						case QueueExecutionState.NoActions:
							Thread.Sleep(1);
							continue;
						default: throw new ArgumentOutOfRangeException();
					}
				}
				catch(Exception e)
				{
					ErrorInformer.AddErrorMessage("Error while executing from queue of device " + currentCommunicatorToExecuteFrom.Device.GetDeviceName());
					ErrorInformer.AddException(e);		
				}
			}
		}

		/// <summary>
		/// The flag is reset in finally so a throwing action cannot leave SetSyncing or
		/// IsQueueEmptyAndTasksDone waiting on it. Dequeue may return null, which is skipped.
		/// </summary>
		protected void ExecuteFromReplacementQueue()
		{
			if(disposePending || Device?.connected == false) return;
			isSendingFromQueue = true;
			try
			{
				currentCommunicatorToExecuteFrom.UniqueReplacementQueue.Dequeue()?.Invoke();
			}
			finally
			{
				isSendingFromQueue = false;
			}
		}
		protected void ExecutePrimaryQueueAction()
		
		{
			if(disposePending || Device?.connected == false) return;
			isSendingFromQueue = true;
			try
			{
				if(currentCommunicatorToExecuteFrom.Queue.TryDequeue(out var action) && action != null)
				{
					action.Invoke();
				}
			}
			finally
			{
				isSendingFromQueue = false;
			}
		}

		/// <summary>
		/// With clearLedActionSet true the LED action runs once per SendAllLeds call. With false it
		/// reruns on every pass where that communicator's queues are empty.
		/// </summary>
		private void ExecuteLedAction()
		{
			currentCommunicatorToExecuteFrom._ledAction.Invoke();
			currentCommunicatorToExecuteFrom._ledActionSet = !currentCommunicatorToExecuteFrom._clearLedActionSet;
		}

		#endregion

		#region IsTasksRunning

		
		/// <summary>
		/// Only this instance's queues are checked, not hosted ones. A task that faulted or was
		/// cancelled counts as not done, so WaitForQueueToEmptyAndTasksToFinish keeps waiting until
		/// disconnect or leaving play mode.
		/// </summary>
		public virtual bool IsQueueEmptyAndTasksDone()
		{
			if(isSendingFromQueue || Queue.Count != 0 || UniqueReplacementQueue.Count != 0) return false;
			var sendAndReceiveStatus = sendAndReceiveTask?.Status;
			var sendStatus = sendTask?.Status;
			var readStatus = readTask?.Status;
			if(sendTask        != null && sendStatus        != TaskStatus.RanToCompletion) return false;
			if(	sendAndReceiveTask != null && sendAndReceiveStatus != TaskStatus.RanToCompletion) return false;
			if(readTask        != null && readStatus        != TaskStatus.RanToCompletion) return false;
			
			return true;
		}

		#endregion

		/// <summary>
		/// A later call overwrites an LED action not yet run, so only the newest one is sent.
		/// </summary>
		public virtual void SendAllLeds(Action action)
		{
			_ledAction    = action;
			_ledActionSet = true;
		}
		
		public virtual void SetExecuteSpecifiedAction(Action action)
		{
			_specifiedAction    = action;
			_executeSpecifiedAction = true;
		}

		public virtual void UnsetExecuteSpecifiedAction()
		{
			_executeSpecifiedAction = false;
		}

		public virtual void WaitForQueueToEmptyAndTasksToFinish()
		{
			while(!IsQueueEmptyAndTasksDone() && Device.connected && ServicesAndManagers.DebugManager.IsPlaying)
			{
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// The window runs from this call. HaltQueueExecutionForTime(0.5) makes the worker only
		/// read, every 10 ms, for about half a second. Calling again restarts the window.
		/// </summary>
		public virtual void HaltQueueExecutionForTime(float timeInSeconds)
		{
			dateTimeAtHaltRequest = DateTime.Now;
			timeToHaltFor         = timeInSeconds;
		}

		/// <summary>
		/// Maps 0 to 1 so a retry count always allows at least one attempt.
		/// </summary>
		protected uint SetRetries(uint retries)
		{
			if(retries == 0)
			{
				return 1;
			}

			return retries;
		}

		protected bool IsDisposingOrDeviceDisconnected()
		{
			// Also true when Device is null.
			return disposePending || !(Device is {connected: true});
		}

		protected abstract void CloseDeviceHandles();
		public abstract byte[] ReadData();
		public abstract byte[] ReadDataWithRetries(int retries = 0, int timeout = DefaultTimeoutMs);

		public abstract byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs) where T : Enum;

		/// <summary>
		/// The default expected report id is uint.MaxValue (4294967295).
		/// </summary>
		public abstract byte[] ReadDataWithLoopAndRetries(uint expectedIncomingReportId = unchecked((uint)-1), int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs);

		public abstract byte[] ReadDataWithLoopAndRetries(Func<CommunicationThread, bool> validationFunc, uint retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs);
		public abstract bool SendDataNoRead(byte[] outBytes, uint retries = 0);
		public abstract bool SendDataNoRead(byte[] outBytes, int timeout, uint retries);
		public abstract byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 5, int timeout = DefaultTimeoutMs) where T : Enum;

		public abstract byte[] SendDataWithReturn(byte[] outBytes, uint expectedIncomingReportId = unchecked((uint)-1), uint retries = 5, int timeout = DefaultTimeoutMs);

		public abstract byte[] SendDataWithReturn(byte[] outBytes, Func<CommunicationThread, bool> validationFunc, uint retries = 5, int timeout = DefaultTimeoutMs);

		#region Disposal

		

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order matters: disposePending first stops the execute methods and new gamepad threads.
		/// The queues and LED action are then cleared so the worker finds nothing. Cancelling the
		/// token ends the loop, and it gets up to 1200 ms to join, then each gamepad thread 15 ms.
		/// CloseDeviceHandles runs whether or not disposing is true, and only on the first call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					disposePending = true;
					ClearQueue();
					UniqueReplacementQueue.Clear();
					_ledActionSet = false;
					_ledAction    = null;
					CancellationTokenSourceQueueExecutionThread.Cancel();
					thread.Join(1200);
					if(thread.IsAlive)
					{
						ErrorInformer.AddErrorMessage("DeviceCommunicator disposal - wait for thread join took too long - thread will be left to finish naturally to prevent memory corruption");
					}

					lock(_gamepadCollectionThreadsList)
					{
						foreach(var t in _gamepadCollectionThreadsList)
						{
							t.Join(15);
							if(t.IsAlive)
							{
								ErrorInformer.AddErrorMessage("DeviceCommunicator disposal - wait for gamepad thread join took too long - leaving to finish naturally to prevent memory corruption");
							}
						}
					}

					disposePending = false;
				}
				CloseDeviceHandles();
			}
			disposed = true;
		}
		#endregion
	}
}
