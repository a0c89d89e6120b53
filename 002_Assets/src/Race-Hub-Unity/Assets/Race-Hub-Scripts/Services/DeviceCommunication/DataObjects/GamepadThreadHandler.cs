using System;
using System.Threading;

namespace Race_Hub_Scripts.Services.DeviceCommunication.DataObjects
{
	/// <summary>
	/// Pairs a gamepad thread with its CommunicationThread. Dispose waits briefly for the thread,
	/// then disposes the CommunicationThread.
	/// </summary>
	public class GamepadThreadHandler : IDisposable
	{
        private readonly Thread _thread;
        public readonly CommunicationThread CommunicationThread;

		public GamepadThreadHandler(Thread thread, CommunicationThread communicationThread)
        {
	        _thread = thread;
            CommunicationThread = communicationThread;
        }

        public void Dispose()
        {

	        try
	        {
		        // Waits at most 15 ms. Join on a thread that was never started throws
		        // ThreadStateException, which is caught below.
		        _thread.Join(15);

		        // If thread is still alive after join timeout, add error but continue disposal
		        // Setting _thread to null could cause memory corruption if thread is still running
		        if (_thread.IsAlive)
		        {
			        ErrorInformer.AddErrorMessage("GamepadThreadHandler disposal - wait for gamepad thread join took too long - leaving to finish naturally to prevent memory corruption");
			        // Don't force abort as it's obsolete and dangerous
			        // Don't set to null either as that could cause memory corruption if thread is still running
			        // Let thread finish naturally - much safer than forcing
		        }
	        }
	        catch (Exception e)
	        {
		        ErrorInformer.AddException(e);
	        }

	        // Runs even when the join threw or timed out.
	        CommunicationThread.Dispose();
        }
	}
}
