/*
 * Delays application exit so that connected devices can be disposed first. Application.wantsToQuit
 * is routed to ApplicationWantsToQuit, which in a build cancels the first request and starts two
 * coroutines. One runs the registered quit actions, snapshots and clears the device manager,
 * disposes each device on worker tasks, writes the log and calls Application.Quit again. The other
 * forces Application.Quit one second after the timeout. The repeated quit request is let through
 * because quitActionsRun or forceQuitTimerHit is set by then. In the editor the same work runs
 * synchronously with thread sleeps, and a running firmware update blocks quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mediators.Handlers.Pedals;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.USBHandler;
using UnityEngine;
using UnityEngine.Localization;

namespace ServicesAndManagers
{
    /// <summary>
    /// Handles closing and quitting the application
    /// </summary>
    public class ApplicationQuitManager : SingletonMonoBehaviour<ApplicationQuitManager>
    {
        /// <summary>
        /// Bounds the disposal loop; the force-quit coroutine waits this plus one second, so 5
        /// gives a hard stop at 6 seconds.
        /// </summary>
        [SerializeField] private float quitTimeoutSeconds = 5f;
        /// <summary>
        /// Minimum time the input locker stays up. With 2, work finishing after 0.5 seconds waits
        /// 1.5 seconds more in realtime.
        /// </summary>
        [SerializeField] private float inputLockerMinTime = 2f;
        
        [SerializeField] private LocalizedString localizedStringInputLockerMessage;

        /// <summary>
        /// Run once at the start of either quit path via ActionUtil.RunActionList.
        /// </summary>
        private List<Action> onQuitActions = new List<Action>();
        
        /// <summary>
        /// Static so other code can check it without the instance; set true when quit work starts
        /// and never reset here.
        /// </summary>
        public static bool IsQuitting { get; private set; }

        private bool quitActionsRun;
        private bool forceQuitTimerHit;
        private bool forceQuitRoutineRunning;
        private bool quitActionsRoutineRunning;

        /// <summary>
        /// Set by Quit; Update then calls Application.Quit each frame, which goes through
        /// ApplicationWantsToQuit like any other quit request.
        /// </summary>
        private bool quitOnUpdate;
        
        
        private void Awake()
        {
            // Returning false from this handler cancels the quit, which is how the shutdown work
            // gets time to run.
            Application.wantsToQuit += ApplicationWantsToQuit;
        }

        private void Update()
        {
            if (quitOnUpdate)
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Checks if the application is allowed to quit
        /// </summary>
        private bool ApplicationWantsToQuit()
        {
            // The editor path blocks the main thread until disposal ends or times out, then allows
            // the quit straight away.
            if (Application.isEditor)
            {
                QuitInEditor(quitTimeoutSeconds);

                return true;
            }
            
            // Check if a firmware upgrade is currently in progress
            if (SoftwareUpdateService.IsUpdatingFirmware)
            {
                // The quit is refused, and nothing here retries it later.
                return false;
            }
            
            // These two flags are what let the coroutines' own Application.Quit calls pass.
            if (forceQuitTimerHit)
            {
                return true;
            }
            
            if (quitActionsRun)
            {
                return true;
            }
            
            
            // Both coroutines check their running flags, so further quit requests while shutting
            // down start no duplicates.
            base.StartCoroutine(ForceQuitOnTimeout(quitTimeoutSeconds + 1f));
            base.StartCoroutine(RunQuitActionsWithTimeout(quitTimeoutSeconds));
            return false;
        }

        public static void AddApplicationQuitAction(Action action)
        {
            if (action == null) return;
            // Needs the singleton instance to exist; null actions are ignored.
            Instance.onQuitActions.Add(action);
        }

        private IEnumerator RunQuitActionsWithTimeout(float timeout)
        {
            if (quitActionsRoutineRunning) yield break;
            
            IsQuitting = true;

            quitActionsRoutineRunning = true;
            
            
            float timeAtCoroutineStart = Time.time;
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            
            ErrorInformer.AddMessage("--- Running Quit Actions ---");
            
            EnableInputLocker();
            
            // Quit actions run before the devices are taken out of the global manager.
            ActionUtil.RunActionList(onQuitActions);

            // Waits frame by frame while a USB scan is in progress before taking the device
            // snapshot.
            while (USBDeviceService.IsCheckingForUsbDevices)
            {
                yield return waitForEndOfFrame;
            }
            
            // Get a copy of all devices
            // Clear devices from the device manager before trying to dispose
            List<RenroTorDevice> devices = new List<RenroTorDevice>();
            // After these Clear calls, this local list is the only collection the disposal loop
            // works on.
            devices.AddRange(GlobalDeviceManager.ConnectedMelteNo.Values);
            devices.AddRange(GlobalDeviceManager.InitializingMelteNo.Values);
            GlobalDeviceManager.ConnectedMelteNo.Clear();
            GlobalDeviceManager.InitializingMelteNo.Clear();

            
            // Waits for the LED master to set its quit colour; skipped when there are no devices,
            // since Any is then false.
            while (!LedMediatorMaster.Instance.hasSetColorOnQuit && devices.Any())
            {
                yield return waitForEndOfFrame;
            }
            
            // Prepare all devices for disposal
            foreach (RenroTorDevice device in devices)
            {
                // Disposal below starts for a device only once it reports ReadyToDispose after
                // this call.
                device.PrepareForDispose();
            }
            
            // Elapsed time uses Time.time from the coroutine's start, so this loop runs at most
            // timeout seconds.
            while (Time.time - timeAtCoroutineStart < timeout)
            {
                // Re-raises the locker each frame if something closed it during shutdown.
                if (!InputLockerManager.IsInputLockerActive())
                {
                    EnableInputLocker();
                }
                
                // Exit while loop if all devices have been disposed
                lock (devices)
                {
                    // The list is locked because worker tasks remove devices from it. All on an
                    // empty list is true, so the loop also ends once every task has removed its
                    // device.
                    if (devices.All(x => x.disposed))
                    {
                        break;
                    }
                }
                
                lock (devices)
                for (int i = 0; i < devices.Count; i++)
                {
                    RenroTorDevice device = devices[i];
                
                    // A pedal that is being saved is not disposed this frame; its save delay is
                    // set to float.MinValue and the pedal is checked again next frame.
                    if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal && IsPedalBeingSavedTo((RenroTorPedal)device))
                    {
                        MediatorPedalsMaster.Instance.saveDelay = float.MinValue;
                    }
                    else
                    {
                        try
                        {
                            // The three checks keep a device from getting a second Dispose task on
                            // later frames.
                            if (device.ReadyToDispose && !device.disposeRunning && !device.disposed)
                            {
                                // Dispose runs on the thread pool, and the task then removes the
                                // device under the same lock the main loop uses.
                                Task.Run(() =>
                                {
                                    device.Dispose();
                                    lock (devices)
                                    {
                                        devices.Remove(device);
                                    }
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            // Log any errors that occur
                            ErrorInformer.AddErrorWithTrace(e.Message, e.StackTrace);
                        }
                    }
                }

                yield return waitForEndOfFrame;
            }
            
            
            // This wait has no time limit of its own; ForceQuitOnTimeout still ends the
            // application at timeout plus one second.
            while (AnyDisposeRunning(devices))
            {
                yield return waitForEndOfFrame;
            }
            
            DebugManager.OnQuit();
            
            if (!Application.isEditor) // Don't write the log file twice when in editor
            {
                LogFileManager.Instance.WriteLogFile();
            }
            
            // Keeps the locker visible for at least inputLockerMinTime, waiting only the remaining
            // difference in realtime.
            if (Time.time - timeAtCoroutineStart < inputLockerMinTime)
            {
                yield return new WaitForSecondsRealtime(inputLockerMinTime - (Time.time - timeAtCoroutineStart));
            }
            
            // Set before Application.Quit so the resulting wantsToQuit call returns true.
            quitActionsRun = true;
            
            quitActionsRoutineRunning = false;
            
            Application.Quit();
        }

        /// <summary>
        /// Synchronous editor version of the shutdown. Unlike the coroutine, it leaves the device
        /// manager's collections intact, does not wait for USB scans or the LED quit colour, and
        /// sets saving pedals' delay to 0. Any exception is logged and rethrown.
        /// </summary>
        private void QuitInEditor(float timeout)
        {
            try
            {
                DateTime timeAtStart = DateTime.Now;

                IsQuitting = true;

                EnableInputLocker();
            
                ActionUtil.RunActionList(onQuitActions);
            
                // Get a copy of all devices
                List<RenroTorDevice> devices = new List<RenroTorDevice>();
                devices.AddRange(GlobalDeviceManager.ConnectedMelteNo.Values);
                devices.AddRange(GlobalDeviceManager.InitializingMelteNo.Values);


                foreach (RenroTorDevice device in devices)
                {
                    device.PrepareForDispose();
                }

                while ((DateTime.Now - timeAtStart).TotalSeconds < timeout)
                {
                    if (!InputLockerManager.IsInputLockerActive())
                    {
                        EnableInputLocker();
                    }
                    
                    // Exit while loop if all devices have been disposed
                    if (devices.All(x => x.disposed))
                    {
                        break;
                    }
                    
                    for (int i = 0; i < devices.Count; i++)
                    {
                        RenroTorDevice device = devices[i];

                        if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal &&
                            IsPedalBeingSavedTo((RenroTorPedal)device))
                        {
                            MediatorPedalsMaster.Instance.saveDelay = 0f;
                        }
                        else if (device.ReadyToDispose && !device.disposeRunning && !device.disposed)
                        {
                            Task.Run(() =>
                            {
                                device.Dispose();
                            });
                        }
                    }

                    // Polls every 20 ms on the main thread, which stays blocked for the whole
                    // loop.
                    System.Threading.Thread.Sleep(20);
                }
            
                // This second wait is bounded by the same timeout as the loop above.
                while (devices.Any(x => x.disposeRunning))
                {
                    if ((DateTime.Now - timeAtStart).TotalSeconds < timeout)
                    {
                        System.Threading.Thread.Sleep(20);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Shows the locker with spinner, title and message but no loading bar; the message is
        /// localized again on each call.
        /// </summary>
        private void EnableInputLocker()
        {
            InputLockerManager.SetSpinnerEnable(true);
            InputLockerManager.SetLoadingBarEnable(false);
            InputLockerManager.SetTitleEnable(true);
            InputLockerManager.SetMessageTextEnable(true);
            InputLockerManager.EnableInputLocker();
            InputLockerManager.SetMessageTextString(localizedStringInputLockerMessage.GetLocalizedString());
        }
        
        /// <summary>
        /// Waits in realtime, so the timeout also holds while Time.timeScale is zero.
        /// </summary>
        private IEnumerator ForceQuitOnTimeout(float timeout)
        {
            if (forceQuitRoutineRunning) yield break;
            
            forceQuitRoutineRunning = true;

            yield return new WaitForSecondsRealtime(timeout);
            
            ErrorInformer.AddMessage("Force quit on timeout");
            yield return new WaitForEndOfFrame();
            
            // Allow time for log stuff to quit
            yield return new WaitForEndOfFrame();
            
            if (!Application.isEditor) // Don't write the log file twice when in editor
            {
                LogFileManager.Instance.WriteLogFile();
            }

            // Lets the following wantsToQuit call through even if disposal is still running.
            forceQuitTimerHit = true;
            
            forceQuitRoutineRunning = false;

            Application.Quit();
        }

        /// <summary>
        /// False when there is no pedal mediator or no pedal found; otherwise true only for the
        /// mediator's current pedal while it is saving.
        /// </summary>
        private static bool IsPedalBeingSavedTo(RenroTorPedal pedal)
        {
            if (MediatorPedalsMaster.Instance == null || !MediatorPedalsMaster.pedalFound)
                return false;

            return pedal == MediatorPedalsMaster.CurrentPedal && MediatorPedalsMaster.IsSaving;
        }

        /// <summary>
        /// Locks the list because Dispose tasks remove entries from it concurrently.
        /// </summary>
        private static bool AnyDisposeRunning(List<RenroTorDevice> devices)
        {
            lock (devices)
            {
                return devices.Any(x => x.disposeRunning);
            }
        }

        /// <summary>
        /// The quit happens on the next Update and goes through the same ApplicationWantsToQuit
        /// checks.
        /// </summary>
        public static void Quit()
        {
            Instance.quitOnUpdate = true;
        }
    }
}
