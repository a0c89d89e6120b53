/*
 * Adds auto-calibration state tracking to a pedal base class. After normal initialization it asks
 * the H503 analog service for auto-calibration data and blocks until the command queue drains.
 * ParseAutoCalData then takes each packet and compares it with the last stored throttle, brake and
 * clutch entries, the save timer and the save counter. It logs newly detected saves once the
 * device is initialized and raises one AutoCalibration property event when anything changed. The
 * stored array is overwritten only after all comparisons, so each comparison sees the previous
 * packet.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
    public abstract class RenroTorPedalH503 : RenroTorPedal
    {
        /// <summary>
        /// Seconds remaining for auto calibration timer
        /// </summary>
        public ushort AutoCalTimer { get; private set; }

        /// <summary>
        /// Count for autocalibration save events
        /// </summary>
        public ushort AutoCalSaveCounter { get; private set; }

        /// <summary>
        /// Last know auto calibration configs and stats
        /// </summary>
        public PedalAutoCalData[] AutoCalData { get; } = new PedalAutoCalData[3];

        protected RenroTorPedalH503(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }
        
        protected RenroTorPedalH503(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        /// <summary>
        /// Fixed capability table for this family: calibration modes, calibration progress, pedal
        /// position and extended analog values on; automatic calibration, LEDs, ABS module and
        /// runtime clutch detection off.
        /// </summary>
        protected override void SetSupportedFeatures()
        {
            SupportedFeatures[PedalFeatureType.CalibrationModes] = true;
            SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] = false;
            SupportedFeatures[PedalFeatureType.CalibrationInProgressState] = true;
            SupportedFeatures[PedalFeatureType.PedalPosition] = true;
            SupportedFeatures[PedalFeatureType.AnalogValuesExtended] = true;
            SupportedFeatures[PedalFeatureType.Leds] = false;
            SupportedFeatures[PedalFeatureType.AbsModule] = false;
            SupportedFeatures[PedalFeatureType.ClutchRuntimeDetection] = false;
        }
        /// <summary>
        /// The cast throws InvalidCastException if analogService is not a PedalAnalogServiceH503.
        /// The wait blocks until queued commands finish, so the auto-calibration request has
        /// completed before this returns.
        /// </summary>
        protected override void PostInitialize()
        {
            base.PostInitialize();
            ((PedalAnalogServiceH503)analogService).GetAutoCalDataWithAction();
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
        }

        public void ParseAutoCalData(USB_GET_AUTOCAL_DATA_COMMAND_TYPE autoCalData)
        {
            PedalAutoCalData[] autoCalDataTemp =
                { autoCalData.AutoCalDataThrottle, autoCalData.AutoCalDataBrake, autoCalData.AutoCalDataClutch };
            bool diff = false;

            for (int i = 0; i < autoCalDataTemp.Length; i++)
            {
                PedalAutoCalData data = autoCalDataTemp[i];
                if (!data.Equals(AutoCalData[i]))
                {
                    diff = true;
                }
            }

            // SaveTimer is divided by 1000 to get the seconds that AutoCalTimer documents. Integer
            // division truncates, so 2999 becomes 2, and the value is stored even when unchanged.
            var newAutoCalTimer = (ushort)(autoCalData.SaveTimer / 1000);
            if (newAutoCalTimer != AutoCalTimer)
            {
                diff = true;
            }

            AutoCalTimer = newAutoCalTimer;

            // At this point AutoCalData still holds the previous packet's entries, so the pending
            // flags listed come from the earlier reading.
            if (autoCalData.SaveCounter != AutoCalSaveCounter)
            {
                diff = true;

                List<string> positions = new List<string>();

                for (int i = 0; i < AutoCalData.Length; i++)
                {
                    PedalAutoCalData data = AutoCalData[i];
                    if (data.savePendingPos == 1)
                    {
                        // The array index is cast to PedalPin for the label, so the
                        // throttle-brake-clutch order must match that enum's values 0 to 2.
                        positions.Add($"{(PedalPin)i} Max");
                    }

                    if (data.savePendingNeg == 1)
                    {
                        positions.Add($"{(PedalPin)i} Min");
                    }
                }

                // Before initialization a counter change is still recorded and still sets diff,
                // but no message is added.
                if (Initialized)
                {
                    ErrorInformer.AddMessage($"{GetDeviceName()} Auto Calibration save detected | " +
                                                                $"Positions: {string.Join(',', positions)} " +
                                                                $"| Save count: {autoCalData.SaveCounter}");
                }
            }

            AutoCalSaveCounter = autoCalData.SaveCounter;

            // The payload is a tuple of the new entries and the seconds value; -1 is passed as the
            // index argument.
            if (diff)
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AutoCalibration, -1,
                    (autoCalDataTemp, AutoCalTimer)));

            // Copying last keeps the old values available for every comparison above; the event
            // holds the temp array, not AutoCalData.
            autoCalDataTemp.CopyTo(AutoCalData, 0);
        }
    }
}
