/*
 * Records the thread that runs Awake, Unity's main thread, so any code can check whether it is
 * running there.
 */
using Race_Hub_Scripts.Services;
using System.Threading;

namespace ServicesAndManagers
{
    /// <summary>
    /// Helper class for helping with common tasks related to multithreading.
    /// </summary>
    public class ThreadService : SingletonMonoBehaviour<ThreadService>
    {
        #region Properties
        private static Thread MainThread { get; set; }
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            MainThread = Thread.CurrentThread;
        }
        #endregion

        #region If Else Block
        /// <summary>
        /// Returns false before Awake has run, because MainThread is still null, and logs an error
        /// with trace on each false result unless suppressWarning is set.
        /// </summary>
        public static bool IsCallerMainThread(bool suppressWarning = false)
        {
            if (MainThread != null && Thread.CurrentThread == MainThread)
            {
                return true;
            }
            if (!suppressWarning)
                ErrorInformer.AddErrorWithTrace("Caller was not Main Thread!");

            return false;
        }
        #endregion
    }
}
