/*
 * Keeps the pedal camera's rendering enabled only while a pedal, gear shifter or handbrake is
 * reported as present, based on device events from the global device manager. The camera starts
 * disallowed, and its state is re-evaluated on every event for one of those three device types. A
 * helper gives listeners the pedal camera's pixel array instead of a buffer index.
 */
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Manager;
using Unity.Collections;
using UnityEngine;

namespace CameraRendering
{
    /// <summary>
    /// This class listens for operator pedal, shifter, or handbrake. When one or more are found, the camera providing pedal data is set to active rendering.
    /// </summary>
    public class CameraRendererCheckerPedalShifterHandbrake : ServicesAndManagers.SingletonMonoBehaviour<CameraRendererCheckerPedalShifterHandbrake>
    {
        /// <summary>
        /// Last reported state for each device type: true after an Added event, false after any
        /// other event type.
        /// </summary>
        private bool pedal = false;
        private bool shifter = false;
        private bool handbrake = false;
    
        void Start()
        {
            // Rendering stays off until a matching device is reported.
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, false);
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
        }

        private void OnDestroy()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent -= OnDeviceChanged;
        }

        void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            var deviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;
            // Events for other device types leave the camera state unchanged.
            if (deviceType != SimDeviceType.Pedal &&
                deviceType != SimDeviceType.GearShifter &&
                deviceType != SimDeviceType.Handbrake)
            {
                return;
            }

            bool state = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;
            deviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;

            switch (deviceType)
            {
                case SimDeviceType.Pedal:
                    pedal = state;
                    break;
                case SimDeviceType.GearShifter:
                    shifter = state;
                    break;
                case SimDeviceType.Handbrake:
                    handbrake = state;
                    break;
            }
            
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, ShouldPedalCameraBeRendered());
        }

        private bool ShouldPedalCameraBeRendered()
        {
            return pedal || shifter || handbrake;
        }
        
        public static void AddSyncRenderAction(System.Action<NativeArray<Color32>> action)
        {
            // The wrapper turns the buffer index into its array. GetNativeArray also sets that
            // buffer's busy flag.
            CameraRenderer.AddAsyncRenderAction((cam, index) => action.Invoke(cam.buffer.GetNativeArray(index)), CameraRendererCameraIdentifier.RTTPedals);
        }

    }
}
