/*
 * Waits until ServiceStartupManager reports that services have started, then runs a first USB
 * device scan, subscribes to Input System device add and remove events, and starts a loop that
 * rescans every OutOfFocusDeviceCheckWaitTimeSec seconds of real time. Device events and regaining
 * window focus also trigger a rescan, and add and remove events post a message to ErrorInformer.
 * Event-driven and periodic scans are skipped while SoftwareUpdateService.IsUpdatingFirmware is
 * set. The afterStart flag keeps focus handling idle until setup has finished, and
 * usbDeviceService is created lazily by whichever path runs first.
 */
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.USBHandler;
using UnityEngine;
using UnityEngine.InputSystem;
using Assert = UnityEngine.Assertions.Assert;

namespace ServicesAndManagers
{
    public class DeviceChangedManager : SingletonMonoBehaviour<DeviceChangedManager>
    {
        /// <summary>
        /// Delay between periodic scans; it is waited with WaitForSecondsRealtime, so
        /// Time.timeScale does not stretch it.
        /// </summary>
        [SerializeField] private float OutOfFocusDeviceCheckWaitTimeSec = 1f;

        private USBDeviceService usbDeviceService;
        private Coroutine _coroutinePeriodicDeviceCheck;
        /// <summary>
        /// Set only as the last step of InitialDeviceCheckSetup, so OnApplicationFocus ignores
        /// focus gains that come before the first scan and the event subscription.
        /// </summary>
        private bool afterStart;

        private void Start()
        {
            this.StartCoroutine(InitialDeviceCheckSetup());
        }

        private void OnApplicationQuit()
        {
            this.StopCoroutine(_coroutinePeriodicDeviceCheck);
            // InputSystem.onDeviceChange is static, so unsubscribing stops it from calling this
            // object after shutdown begins.
            InputSystem.onDeviceChange -= CheckForDeviceChanges;
        }

        // This gets called whenever the app is closed and later reopene via desktop taskbar/etc
        private void OnApplicationFocus(bool hasFocus)
        {
            if(!afterStart)
                return;
            
            if (!hasFocus)
                return;

            if (!Application.isPlaying)
                return;

            // The focus scan passes true, like the event and periodic scans; only the first scan
            // in InitialDeviceCheckSetup passes false. The focus path does not check
            // IsUpdatingFirmware.
            usbDeviceService ??= new USBDeviceService();
            usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices(true);
        }

        private void CheckForDeviceChanges(InputDevice device, InputDeviceChange change)
        {
            // During a firmware update, add and remove events are dropped entirely, with no rescan
            // and no message.
            if (SoftwareUpdateService.IsUpdatingFirmware)
            {
                return;
            }
            
            switch (change)
            {
                case InputDeviceChange.Added:
                    // The service rescans all devices itself; the event's device is used only for
                    // the message text.
                    usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices(true);
                    
                    ErrorInformer.AddMessage("Device added: " + device.name);
                    
                    var path = device.path;
                    
                    break;

                case InputDeviceChange.Removed:
                    usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices(true);

                    ErrorInformer.AddMessage("Device removed: " + device.name);

                    break;
            }
        }

        private IEnumerator InitialDeviceCheckSetup()
        {
            // Polls once per frame until startup completes, so the first scan never runs against
            // services that have not started.
            while (!ServiceStartupManager.ServicesStarted)
            {
                yield return new WaitForEndOfFrame();
            }
            
            if (!Application.isPlaying)
                yield break;

            usbDeviceService ??= new USBDeviceService();
            usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices(false);

            // Subscribing after the service exists means CheckForDeviceChanges never sees a null
            // usbDeviceService.
            InputSystem.onDeviceChange += CheckForDeviceChanges;

            // The handle is kept so OnApplicationQuit can stop this loop.
            _coroutinePeriodicDeviceCheck = this.StartCoroutine(PeriodicDeviceCheck());
            
            afterStart = true;
        }
        
        private IEnumerator PeriodicDeviceCheck()
        {
            while (true)
            {
                // A firmware update skips the scan but not the wait, so the loop keeps its period
                // and resumes scanning afterwards.
                if (!SoftwareUpdateService.IsUpdatingFirmware)
                {
                    usbDeviceService.CheckUSBDeviceChangesAndUpdateDevices(true);
                }
                yield return new WaitForSecondsRealtime(OutOfFocusDeviceCheckWaitTimeSec);
            }
        }
    }
}
