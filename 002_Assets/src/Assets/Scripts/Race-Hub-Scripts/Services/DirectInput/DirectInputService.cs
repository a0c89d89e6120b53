using MyBox;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Race_Hub_Scripts.Services.DirectInput
{
    /// <summary>
    /// <para>This class provides data of joystick inputs.</para>
    /// <para>To access joystickinformation you can do this 2 ways:</para>
    /// <para>   1) Use Methods: SignUp/SignOff, SignupAllDevices/SignoffAllDevices and observe joystickevents.</para>
    /// <para>   2) Or ask for the current joystickstate by method: GetJoystickState.</para>
    /// For new Devices during runtime the class check the list of connected devices and watch for new devices.
    /// </summary>
    public static class DirectInputService
    {
        /// <summary>
        /// Informs about joystickradingentest and provides updatedata
        /// </summary>
        public static event EventHandler<JoystickUpdate[]> UpdateJoystickEvent;
        /// <summary>
        /// EventHandler informs about connection/reconnection and disconnect of devices.
        /// </summary>
        public static event EventHandler<Dictionary<Guid, string>> RemoveOrConnectJoystickEvent;

        private static readonly object customLock = new object();

        private static SharpDX.DirectInput.DirectInput directInput;

        private static Dictionary<Guid, Joystick> acticeJoystickDict;
        private static Dictionary<Guid, string> identifyerDict;
        /// <summary>
        /// Guids whose buffered data is discarded on their next poll.
        /// </summary>
        private static List<Guid> clearPreviousDataOnSending;
        /// <summary>
        /// Kept free of duplicates, and every entry is a key of acticeJoystickDict when it is
        /// added.
        /// </summary>
        private static List<Guid> guidsSending; // guids of all joysticks which polled

        private static bool isInitialized = false;

        // polling cycle communication variables
        private static int signedUpForAllDevices; // used only for signed up of all devices
        /// <summary>
        /// May hold the same guid several times, once per SignUp.
        /// </summary>
        private static List<Guid> signedUpByGuids; // used only for signed up by devices guid
        private static BackgroundWorker backgroundWorkerPolling;
        private static bool stopWorkerPolling = false;

        static DirectInputService()
        {
            Initialize();
        }

        #region public function

        /// <summary>
        /// Returns the current joystickstate.
        /// </summary>
        /// <param name="guid"> GUID (id) of the Device.</param>
        /// <returns>JoystickState of the selected joystick, if there is no joystick with the given ID returns null.</returns>
        public static JoystickState GetJoystickState(Guid guid) 
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                // searching in active joysticks
                if (acticeJoystickDict.ContainsKey(guid))
                {
                    try
                    {
                        // A failing read is swallowed, so null means either an unknown guid or a
                        // device that could not be read.
                        JoystickState joystickState = new JoystickState();
                        acticeJoystickDict[guid].GetCurrentState(ref joystickState);
                        return joystickState;
                    }
                    catch { }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns List with device identifications.
        /// </summary>
        /// <returns>List with device identifications, if none available returns empty Dictionary.</returns>
        public static Dictionary<Guid, string> GetJoystickDictionary()
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                // Returns a copy, so callers can enumerate it without the lock and cannot change
                // the internal map.
                Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>();                

                foreach (KeyValuePair<Guid, string> entry in identifyerDict)
                {
                    dictionary.Add(entry.Key, entry.Value);
                }
                return dictionary;
            }
        }

        /// <summary>
        /// Sends joystick update data to UpdateJoystickEvent specified by topic list.
        /// Additional disconnection events are sending to RemoveOrReconnectJoystickEvent if connection is lost.
        /// </summary>
        /// <param name="guidList">List of devices the application would like to subscribe. List of device Guids can be requested by method: GetJoystickDictionary</param>
        public static void SignUp(List<Guid> guidList)
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                bool polllingNeeded = false;
                foreach (Guid guid in guidList)
                {
                    if (!signedUpByGuids.Contains(guid))
                    {
                        polllingNeeded = true;
                    }
                    // Added even when already present, so a guid signed up twice needs two SignOff
                    // calls before it stops being sent.
                    signedUpByGuids.Add(guid);
                }
                if (polllingNeeded)
                {
                    CheckBackgroundWorkerNeeded();
                }
            }
        }

        /// <summary>
        /// Cancel joystick update data to UpdateJoystickEvent specified by topic list.
        /// Additional disconnection events are sending to RemoveOrReconnectJoystickEvent if connection is lost.
        /// </summary>
        /// <param name="guidList">List of devices the application would like to subscribe. List of device Guids can be requested by method: GetJoystickDictionary</param>
        public static void SignOff(List<Guid> guidList)
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                bool polllingNeeded = false;
                foreach (Guid guid in guidList)
                {
                    foreach (Guid partner in signedUpByGuids)
                    {
                        if (guid == partner)
                        {
                            // Removes one occurrence per requested guid. The break is needed
                            // because the list was just modified and the foreach must not go on
                            // enumerating it.
                            signedUpByGuids.Remove(partner);
                            break; 
                        }
                    }
                    // Polling is rechecked only once the last occurrence of this guid is gone.
                    if (!signedUpByGuids.Contains(guid))
                    {
                        polllingNeeded = true;
                    }
                }
                if (polllingNeeded)
                {
                    CheckBackgroundWorkerNeeded();
                }
            }
        }

        /// <summary>
        /// Sends joystick update data of all recognized devices to UpdateJoystickEvent Method.
        /// Additional disconnection or Connect events are sending to RemoveOrReconnectJoystickEvent  
        /// </summary>
        public static void SignupAllDevices()
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                // Counts nested SignupAllDevices calls. The worker is rechecked only on the change
                // from 0 to 1 here and back to 0 in SignOffAllDevices, so each sign-up needs a
                // matching sign-off.
                if (signedUpForAllDevices <= 0)
                {
                    signedUpForAllDevices = 1;
                    CheckBackgroundWorkerNeeded();
                }
                else 
                {
                    signedUpForAllDevices ++;
                }
            }
        }

        /// <summary>
        /// Cancels joystick update data of all recognized devices to UpdateJoystickEvent Method.
        /// Additional disconnection or Connect events are sending to RemoveOrReconnectJoystickEvent  
        /// </summary>
        public static void SignOffAllDevices()
        {
            if (!isInitialized) { Initialize(); }

            lock (customLock)
            {
                signedUpForAllDevices--;
                if (signedUpForAllDevices <= 0)
                {
                    // Clamped so surplus sign-offs cannot leave the counter negative and swallow a
                    // later sign-up.
                    signedUpForAllDevices = 0;
                    CheckBackgroundWorkerNeeded();
                }
            }
        }

        public static void Shutdown()
        {
            OnShutDown();
        }
        #endregion

        #region private functions

        private static void OnUpdateJoystickEvent(KeyValuePair<Guid, string> identifyer, JoystickUpdate[] updateDatas)
        {
            // Subscribers receive the device guid and trimmed name as a boxed KeyValuePair in the
            // sender argument. The event is raised on the background worker thread while
            // customLock is held.
            UpdateJoystickEvent?.Invoke(identifyer, updateDatas);
        }

        private static void OnRemoveOrConnectJoystickEvent(bool removed, Dictionary<Guid, string> dictJoystick)
        {
            // The sender argument is a boxed bool: true for removed devices, false for newly
            // connected ones.
            RemoveOrConnectJoystickEvent?.Invoke(removed, dictJoystick);
        }

        private static void OnDeviceChangedByUnityInputSystem(InputDevice device, InputDeviceChange change)
        {
            ErrorInformer.AddMessageWithTrace("OnDeviceChangedByUnityInputSystem: " + change.ToString() +
                " Name: " + device.displayName, "DirectInputService");

            // The Unity device itself is not used; Added and Removed only trigger a DirectInput
            // rescan. Other change kinds are ignored.
            switch (change)
            {
                // The device is a brand-new one that hasn't been added to the system before.
                case InputDeviceChange.Added:
                    {
                        OnDeviceConnected_EventArrived();
                        break;
                    }
                // The device has been removed from the system. 
                case InputDeviceChange.Removed:
                    {
                        OnDeviceRemove_EventArrived();
                        break;
                    }
            }
        }

        private static void OnDeviceConnected_EventArrived()
        {
            lock (customLock)
            {
                Dictionary<Guid, string> dictionary = FindNewDevices();
                if (dictionary.Count > 0)
                {
                    OnRemoveOrConnectJoystickEvent(false, dictionary);
                    CheckBackgroundWorkerNeeded();
                }
            }
        }

        private static void OnDeviceRemove_EventArrived()
        {
            lock (customLock)
            {
                Dictionary<Guid, string> dictionary = FindRemovedDevices();
                if (dictionary.Count > 0)
                {
                    OnRemoveOrConnectJoystickEvent(true, dictionary);
                    CheckBackgroundWorkerNeeded();
                }
            }
        }

        private static void Initialize()
        {
            lock (customLock)
            {
                // Reached from the static constructor and again from every public method after
                // Shutdown, which sets isInitialized back to false.
                if (isInitialized) { return; }

                ErrorInformer.AddMessageWithTrace("Initializing", "DirectInputService");
                directInput = new SharpDX.DirectInput.DirectInput();
                acticeJoystickDict = new Dictionary<Guid, Joystick>();
                identifyerDict = new Dictionary<Guid, string>();
                signedUpForAllDevices = 0;
                signedUpByGuids = new List<Guid>();

                clearPreviousDataOnSending = new List<Guid>();
                guidsSending = new List<Guid>();

                // The result is ignored, so devices found at startup raise no connect event and
                // are only visible through GetJoystickDictionary.
                FindNewDevices();

                // Background Worker for polling
                backgroundWorkerPolling = new BackgroundWorker();                
                backgroundWorkerPolling.WorkerSupportsCancellation = true;
                backgroundWorkerPolling.DoWork += WorkerPolling_DoWork;
                backgroundWorkerPolling.RunWorkerCompleted += WorkerPolling_RunWorkerCompleted;

                // Register a device change event-callback for Unity InputSystem. It needed to detect changes like an added device
                InputSystem.onDeviceChange += OnDeviceChangedByUnityInputSystem;

                isInitialized = true;

                ErrorInformer.AddMessageWithTrace("isInitialized: True", "DirectInputService");
            }
        }

        private static void OnShutDown()
        {
            lock (customLock)
            {
                if (!isInitialized) { return; }

                directInput.Dispose();
                // Set before cancelling so WorkerPolling_RunWorkerCompleted does not restart
                // polling after shutdown.
                stopWorkerPolling = true;
                if (backgroundWorkerPolling.IsBusy)
                {
                    try
                    {
                        backgroundWorkerPolling.CancelAsync();
                    }
                    catch { }
                }
                backgroundWorkerPolling.Dispose();

                isInitialized = false;
            }
        }
        #endregion

        #region Polling Cycle 

        /// <summary>
        /// Callers must hold customLock, because this reads and changes the same lists the worker
        /// thread polls. All-device mode takes precedence over per-guid sign-ups.
        /// </summary>
        private static void CheckBackgroundWorkerNeeded()
        {
            if (signedUpForAllDevices > 0)
            {
                // Check for all devices If it is not already polling and add all unpolled devices to polling list
                foreach (KeyValuePair<Guid, Joystick> entry in acticeJoystickDict)
                {
                    if (!guidsSending.Contains(entry.Key))
                    {
                        guidsSending.Add(entry.Key);
                        if (!clearPreviousDataOnSending.Contains(entry.Key))
                        {
                            clearPreviousDataOnSending.Add(entry.Key);
                        }
                    }
                }
            }
            else if (signedUpByGuids.Count > 0)
            {
                // Check for devices which were signedUp  If it is not already polling and add all unpolled devices to polling list
                guidsSending.RemoveAll(g => !signedUpByGuids.Contains(g));
                // Guids signed up for devices that are not connected are skipped here. They get
                // added when FindNewDevices later finds the device and this method runs again.
                foreach (Guid guid in signedUpByGuids)
                {
                    if (acticeJoystickDict.ContainsKey(guid) && !guidsSending.Contains(guid))
                    {
                        guidsSending.Add(guid);
                        if (!clearPreviousDataOnSending.Contains(guid))
                        {
                            clearPreviousDataOnSending.Add(guid);
                        }
                    }
                }
            }
            else
            {
                // No subscriptions at all, so nothing is sent and the worker is cancelled below.
                guidsSending.Clear();
            }

            // Start polling backgroundworker if not working and polling needed
            if (guidsSending.Count > 0)
            {
                // Clearing the flag here lets WorkerPolling_RunWorkerCompleted restart a worker
                // whose cancellation is still pending.
                stopWorkerPolling = false;
                if (!backgroundWorkerPolling.IsBusy)
                {
                    backgroundWorkerPolling.RunWorkerAsync();
                }
            }
            // Cancel backgroundworker if it is busy and polling is complete
            else
            {
                if (backgroundWorkerPolling.IsBusy)
                {
                    // The flag must be set before CancelAsync so the completion handler does not
                    // start the worker again.
                    stopWorkerPolling = true;
                    backgroundWorkerPolling.CancelAsync();
                }
            }
        }

        private static void WorkerPolling_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (customLock)
            {
                // Restarts the worker when it finished but polling is still wanted. This covers
                // the case where CheckBackgroundWorkerNeeded asked for cancellation and a new
                // sign-up arrived before the worker had stopped: IsBusy was still true then, so
                // only stopWorkerPolling = false was left to restart it.
                if (!stopWorkerPolling && !backgroundWorkerPolling.IsBusy)
                {
                    backgroundWorkerPolling.RunWorkerAsync();
                }
            }
        }
        private static void WorkerPolling_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!backgroundWorkerPolling.CancellationPending)
            {
                lock (customLock)
                {
                    // A non-null result means at least one device failed this cycle; null means
                    // all polled devices answered.
                    List<Guid> disconnectedDevices = SendJoystickUpdates();
                    // disconnection found
                    if (disconnectedDevices != null)
                    {
                        Dictionary<Guid, string> diconnectDict = new Dictionary<Guid, string>();
                        foreach (Guid guid in disconnectedDevices)
                        {
                            // The failed guid is still in identifyerDict because
                            // SendJoystickUpdates only disposes the joystick.
                            diconnectDict.Add(guid, identifyerDict[guid]);

                            identifyerDict.Remove(guid);
                            acticeJoystickDict.Remove(guid);
                            if (guidsSending.Contains(guid))
                            {
                                guidsSending.Remove(guid);
                            }
                        }
                        OnRemoveOrConnectJoystickEvent(true, diconnectDict);

                        // search new devices
                        Dictionary<Guid, string> dictionary = FindNewDevices();
                        if (dictionary.Count > 0)
                        {
                            OnRemoveOrConnectJoystickEvent(false, dictionary);
                        }
                        // Recomputes the polling set after removals. If no subscribed device
                        // remains, this cancels the worker.
                        CheckBackgroundWorkerNeeded();
                    }
                }
            }
        }
        #endregion

        #region Internal private functions

        private static Dictionary<Guid, string> FindNewDevices()
        {
            Dictionary<Guid, string> newJoysticks = new Dictionary<Guid, string>();
            // Find any Flightstick Devices
            List<DeviceClass> deviceClassSearchList = new List<DeviceClass>();
            deviceClassSearchList.Add(DeviceClass.GameControl);
            deviceClassSearchList.Add(DeviceClass.Keyboard);
            deviceClassSearchList.Add(DeviceClass.Device);

            foreach (DeviceClass searchClass in deviceClassSearchList)
            {
                // A guid already in acticeJoystickDict is skipped, including one found earlier in
                // this call under another device class.
                foreach (var deviceInstance in directInput.GetDevices(searchClass, DeviceEnumerationFlags.AttachedOnly))
                {
                    try
                    {
                        if (deviceInstance.InstanceGuid != Guid.Empty)
                        {
                            // device already activ no furhter steps needed
                            if (acticeJoystickDict.ContainsKey(deviceInstance.InstanceGuid))
                            {
                                continue;
                            }

                            var joystick = new Joystick(directInput, deviceInstance.InstanceGuid);
                            // use Joystick if at least one "button" or "axe" is available
                            if (joystick.Capabilities.AxeCount > 0 || joystick.Capabilities.ButtonCount > 0 || joystick.Capabilities.PovCount > 0)
                            {
                                // Set BufferSize in order to use buffered data.
                                joystick.Properties.BufferSize = 128;

                                // Acquire the joystick
                                joystick.Acquire();

                                // A newly acquired device flushes its buffer on its first poll.
                                if (!clearPreviousDataOnSending.Contains(deviceInstance.InstanceGuid))
                                {
                                    clearPreviousDataOnSending.Add(deviceInstance.InstanceGuid);
                                }

                                // identifyerDict and acticeJoystickDict are always given the same
                                // keys, because the disconnect paths index one by the keys of the
                                // other.
                                identifyerDict.Add(deviceInstance.InstanceGuid, deviceInstance.InstanceName.Trim());
                                acticeJoystickDict.Add(deviceInstance.InstanceGuid, joystick);
                                newJoysticks.Add(deviceInstance.InstanceGuid, deviceInstance.InstanceName.Trim());
                                ErrorInformer.AddMessageWithTrace("foundNewDevice: " + deviceInstance.InstanceName.Trim() + " : " + deviceInstance.InstanceGuid.ToString(), "DirectInputService");
                            }
                            else
                            {
                                try 
                                {
                                    joystick.Unacquire();
                                }
                                catch { }
                                try
                                {
                                    if (!joystick.IsDisposed)
                                    {
                                        joystick.Dispose();
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
            return newJoysticks;
        }

        private static Dictionary<Guid, string> FindRemovedDevices()
        {
            List<DeviceClass> deviceClassSearchList = new List<DeviceClass>();
            deviceClassSearchList.Add(DeviceClass.GameControl);
            deviceClassSearchList.Add(DeviceClass.Keyboard);
            deviceClassSearchList.Add(DeviceClass.Device);

            List<Guid> activeJoysticks = new List<Guid>();
            foreach (DeviceClass searchClass in deviceClassSearchList)
            {
                foreach (var deviceInstance in directInput.GetDevices(searchClass, DeviceEnumerationFlags.AttachedOnly))
                {
                    if (deviceInstance.InstanceGuid != Guid.Empty)
                    {
                        activeJoysticks.Add(deviceInstance.InstanceGuid);
                    }
                }
            }

            List<Guid> diconnectedDevices = new List<Guid>();
            foreach (Guid guid in acticeJoystickDict.Keys)
            {
                // Any tracked guid no longer enumerated under the three searched classes counts as
                // removed.
                if (!activeJoysticks.Contains(guid))
                {
                    diconnectedDevices.Add(guid);
                }
            }
                        
            Dictionary<Guid, string> diconnectDict = new Dictionary<Guid, string>();
            foreach (Guid guid in diconnectedDevices)
            {
                try
                {
                    acticeJoystickDict[guid].Unacquire();
                }
                catch { }
                try
                {
                    if (!acticeJoystickDict[guid].IsDisposed)
                    {
                        acticeJoystickDict[guid].Dispose();
                    }
                }
                catch { }

                diconnectDict.Add(guid, identifyerDict[guid]);

                identifyerDict.Remove(guid);
                acticeJoystickDict.Remove(guid);
                if (guidsSending.Contains(guid))
                {
                    guidsSending.Remove(guid);
                }
            }
            return diconnectDict;
        }

        private static List<Guid> SendJoystickUpdates()
        {
            // Stays null unless at least one device fails. Failed devices are collected rather
            // than removed because acticeJoystickDict.Keys is being enumerated and must not be
            // modified here.
            List<Guid> disconectedDevices = null;
            foreach (Guid key in acticeJoystickDict.Keys)
            {
                if (guidsSending.Contains(key))
                {
                    try
                    {
                        // Poll events from joystick
                        acticeJoystickDict[key].Poll();
                        if (clearPreviousDataOnSending.Contains(key))
                        {
                            // Discards whatever DirectInput buffered while this device was not
                            // being sent, so subscribers only receive input from the moment
                            // polling of it began. The guid is then dropped from the list so later
                            // cycles keep every event.
                            acticeJoystickDict[key].GetBufferedData(); // clear dataBlock with size 0
                            clearPreviousDataOnSending.Remove(key);
                        }
                        var datas = acticeJoystickDict[key].GetBufferedData();
                        if (datas.Length > 0)
                        {
                            OnUpdateJoystickEvent(new KeyValuePair<Guid, string>(key, identifyerDict[key]), datas);
                        }
                    }
                    catch (Exception e) // assume lost connection
                    {
                        ErrorInformer.AddErrorMessage(e.ToString());

                        // Try to clean in all cases
                        try
                        {
                            acticeJoystickDict[key].Unacquire();
                        }
                        catch { }
                        try
                        {
                            if (!acticeJoystickDict[key].IsDisposed)
                            {
                                acticeJoystickDict[key].Dispose();
                            }
                        }
                        catch { }
                        // hold new born "disconnected element" 
                        if (disconectedDevices == null)
                        {
                            disconectedDevices = new List<Guid>();
                        }
                        disconectedDevices.Add(key);
                    }
                }
            }
            return disconectedDevices;
        }
        #endregion
    }
}
