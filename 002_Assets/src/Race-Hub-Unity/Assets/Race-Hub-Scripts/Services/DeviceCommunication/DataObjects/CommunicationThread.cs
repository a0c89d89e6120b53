using System;
using System.Collections.Generic;
using System.Threading;
using RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects;

namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
    /// <summary>
    /// Communicates with Device - DO NOT call autoResetEvent.Set() unless you are calling start() first - causes lots of issues.
    /// </summary>
    public class CommunicationThread : IDisposable
    {
        public readonly Thread Thread;
        /// <summary>
        /// Dispose sets this before joining, so a worker blocked on it wakes up during shutdown.
        /// </summary>
        public readonly ManualResetEventSlim ManualResetEvent = new ManualResetEventSlim(false);
        public readonly AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
        public readonly int Id;
        public readonly IUsbCommunicationHandle UsbCommunicationHandle;
        public readonly object BufferLock = new object();
        public byte[] Buffer;
        public int ByteCountToSend;
        public bool Disposing { get; private set; }
        public bool Disposed { get; private set; }
        public Func<CommunicationThread, bool> ValidationFunc;
        public readonly List<Action<CommunicationThread>> ValidationFuncSecondaryList = new List<Action<CommunicationThread>>();
        /// <summary>
        /// Guards ValidationFuncSecondaryList. InvokeSecondaryValidationFunctions holds it for the
        /// whole iteration.
        /// </summary>
        public readonly object ValidationFuncSecondaryListLock = new object();
        public uint ByteCount;
        public DateTime TimeLastStartOfUse = DateTime.UtcNow;
        public DateTime TimeLastSuccess = DateTime.UtcNow;
        public CommunicationResult CommunicationResult;

        public CommunicationThread(Action<CommunicationThread> threadAction, int bufferLength, int id, IUsbCommunicationHandle usbCommunicationHandle)
        {
            Id = id;
            UsbCommunicationHandle = usbCommunicationHandle;
            Buffer = new byte[bufferLength];

            // The thread starts inside the constructor, so threadAction can run before the caller
            // has the object. Every field it reads is assigned above this point.
            Thread = new Thread(() => { threadAction(this); });
            Thread.Start();
        }

        public void InvokeSecondaryValidationFunctions()
        {
            // Actions run under the lock. Another thread changing the list blocks until they
            // finish. An action changing the list on this thread throws during enumeration.
            lock (ValidationFuncSecondaryListLock)
            {
                foreach (var action in ValidationFuncSecondaryList)
                {
                    action(this);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false only from the finalizer. In that case the thread and events are left
        /// alone and only the USB handle is released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This stays true while the join runs, so the worker can see shutdown. It is reset
                // at the end.
                Disposing = true;

                ManualResetEvent.Set();
                
                // wait until thread has finished
                if (Thread.IsAlive)
                {
                    // Waits at most 100 ms, and disposal continues either way.
                    Thread.Join(100);
                }

                // If thread is still alive after join timeout, add error but continue disposal
                // Setting Thread to null could cause memory corruption if thread is still running
                if (Thread.IsAlive)
                {
                    ErrorInformer.AddErrorMessage("CommunicationThread disposal - thread still alive after join timeout - leaving to finish naturally to prevent memory corruption");
                    // Don't force abort as it's obsolete and dangerous
                    // Don't set to null either as that could cause memory corruption if thread is still running
                    // Let thread finish naturally - much safer than forcing
                }

                AutoResetEvent.Close();
                ManualResetEvent?.Dispose();
                AutoResetEvent?.Dispose();
            }

            // Runs on both paths, including from the finalizer.
            UsbCommunicationHandle.Dispose();

            Disposing = false;
            Disposed = true;
        }

        ~CommunicationThread()
        {
            Dispose(false);
        }
    }
}
