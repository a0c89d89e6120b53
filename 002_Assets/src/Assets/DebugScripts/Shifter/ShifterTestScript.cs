/*
 * Shows live shifter inputs and calibration values on two TextMeshPro labels for the first
 * RenroTorShifter found in GlobalDeviceManager, following device changes by moving its
 * PropertyChangedEvent subscription. Each Update requests analog inputs; the event handler only
 * stores the returned ShifterInputHolder array and raises argsReceived, so the text is built on
 * the next Update. A coroutine reads calibration data in two waits gated by _dummy: a dummy
 * command queued on the device sets _dummy in its callback, which serves as the completion signal.
 * The running flag stops Update from starting a second copy, and both text builders reuse the
 * shared StringBuilder sb.
 */
using MyBox;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Manager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;



namespace DebugScripts.Shifter
{
    public class ShifterTestScript : MonoBehaviour
    {
        /// <summary>
        /// First matching device from GlobalDeviceManager, or null; every method checks it and its
        /// connected flag before use.
        /// </summary>
        private RenroTorShifter shifter;

        public TextMeshProUGUI debugText;
        public TextMeshProUGUI debugTextCalValues;

        /// <summary>
        /// Latest input snapshot from the AnalogInput event; ParseArgs indexes it up to
        /// AnalogPins.Length, so it must hold at least that many entries.
        /// </summary>
        private ShifterInputHolder[] inputHolders;

        private bool argsReceived;
        private Coroutine calibrationModeButtonPressedCoroutine;
        
        /// <summary>
        /// Set as soon as the coroutine starts and cleared after it writes the calibration text.
        /// </summary>
        private bool calibrationModeButtonPressedCoroutineRunning;
        /// <summary>
        /// Gate for the coroutine's WaitUntil calls: set true to let a wait pass at once, set false
        /// and re-armed by a queued dummy command's callback to wait for the device.
        /// </summary>
        private bool _dummy;
        
        private void Update()
        {
            // Nothing is polled or shown until a connected shifter is held.
            if (shifter == null || !shifter.connected) return;

            shifter.analogService.GetAnalogInputsWithAction();
            if (argsReceived)
            {
                ParseArgs();
            }
            argsReceived = false;

            // The calibration readout restarts whenever the previous run has finished, so the
            // values refresh repeatedly; _dummy is set true first so its first wait passes at
            // once.
            if (!calibrationModeButtonPressedCoroutineRunning)
            {
                _dummy = true;
                StartCoroutine(CO_CalibrationModeButtonPressed());
            }
        }

        private void OnEnable()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorDeviceChanged;

            List<RenroTorShifter> renroTorShifters = GlobalDeviceManager.GetAllDevicesOfType<RenroTorShifter>();
            if (renroTorShifters.Count == 0)
            {
                shifter = null;
                return;
            }

            shifter = renroTorShifters[0];

            shifter.PropertyChangedEvent += OnPropertyChanged;
            _dummy = true;
            StartCoroutine(CO_CalibrationModeButtonPressed());
        }

        private void OnDisable()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent -= OnMediatorDeviceChanged;

            if (shifter != null && shifter.connected)
            {
                shifter.PropertyChangedEvent -= OnPropertyChanged;
            }

        }

        private void OnMediatorDeviceChanged(object sender, DeviceChangedEventArgs args)
        {
            // Only gear shifter changes matter; the old subscription is dropped before the new
            // device is looked up.
            if (args.deviceIdentifier.DeviceType != Race_Hub_Scripts.MelteNo.SimDeviceType.GearShifter) return;

            if (shifter != null && shifter.connected)
            {
                shifter.PropertyChangedEvent -= OnPropertyChanged;
            }
            // The new device is looked up by args.deviceId; an unknown id gives null, and a found
            // device is cast to RenroTorShifter.
            shifter = GlobalDeviceManager.ConnectedMelteNo.TryGetValue(args.deviceId, out var device) ? (RenroTorShifter)device : null;
            if (shifter != null)
            {
                shifter.PropertyChangedEvent += OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
        {
            if (args.property != DevicePropertyEventType.AnalogInput) return;
            // The exact type must be ShifterInputHolder[]; any other payload is ignored.
            if (args.value.GetType() != typeof(ShifterInputHolder[])) return;

            inputHolders = (ShifterInputHolder[])(args.value);
            argsReceived = true;
        }

        private void ParseArgs()
        {
            sb.Clear();
            // Index of the first button above zero in holder 0, or -1 when none is pressed, which
            // is shown as N; for buttons {0,0,1,…} the index is 2 and its label comes from
            // GetGearString(2).
            int currentGear = shifter.GetShifterInputHolder(0).buttons.FirstIndex(i => i > 0);
            if (currentGear == -1)
            {
                sb.AppendLine("Current gear: N");
            }
            else
            {
                sb.Append("Current gear: ");
                sb.AppendLine(GetGearString(currentGear));
            }
            sb.AppendLine();
            // One line per analog pin, showing raw and calibrated values from the stored snapshot.
            for (int inputIndex = 0; inputIndex < shifter.analogSettings.AnalogPins.Length; inputIndex++)
            {
                sb.Append(GetGearString(inputIndex) + " ");
                sb.Append(": ");
                sb.Append(string.Format("{0}", inputHolders[inputIndex].raw));
                sb.Append(string.Format(" | Comp: {0}", inputHolders[inputIndex].calibrated));
                sb.AppendLine();
            }

            sb.AppendLine(string.Format("Calibration in progress: {0}", shifter.CalibrationInProgress));

            debugText.text = sb.ToString();
        }

        /// <summary>
        /// Looks the index up in ShiftHpatternAdcvalMask: 0 is shown as R, 8 as DOWN, 9 as UP, and
        /// any other value is printed as its number, so a mask entry of 3 gives "3".
        /// </summary>
        private string GetGearString(int currentGear)
        {
            string gear;
            switch (RenroTorShifter.ShiftHpatternAdcvalMask[currentGear])
            {
                case 0:
                    gear = "R";
                    break;
                case 8:
                    gear = "DOWN";
                    break;
                case 9:
                    gear = "UP";
                    break;

                default:
                    gear = string.Format("{0}", RenroTorShifter.ShiftHpatternAdcvalMask[currentGear]);
                    break;
            }
            return gear;
        }

        private StringBuilder sb = new StringBuilder();
        public void OnSetBootModePressed()
        {
            if (shifter == null || !shifter.connected) return;
            shifter.EnterBootloaderMode();
        }

        /// <summary>
        /// Toggles calibration by requesting the opposite of the current CalibrationInProgress
        /// value.
        /// </summary>
        public void OnCalibrationModeButtonPressed()
        {
            if (shifter == null || !shifter.connected) return;
            shifter.analogService.SetPedalCalibrationInProgressWithAction(!shifter.CalibrationInProgress);

            if (shifter.CalibrationInProgress)
            {
                // Gives the shifter a chance to initialize the calibration before we try to read it
                _dummy = false;
                shifter.ShifterGeneralFunctions.AddDummyCommandToQueue(() =>
                {
                    _dummy = true;
                });

                StartCoroutine(CO_CalibrationModeButtonPressed());
            }
        }

        /// <summary>
        /// The first wait passes at once when started from Update or OnEnable, but waits for the
        /// queued dummy callback when started from the calibration button.
        /// </summary>
        private IEnumerator CO_CalibrationModeButtonPressed()
        {
            calibrationModeButtonPressedCoroutineRunning = true;

            yield return new WaitUntil(() => _dummy);

            if (shifter == null || !shifter.connected) yield break;
            shifter.ShifterGeneralFunctions.GetShifterCalibrationWithAction();
            shifter.ShifterGeneralFunctions.GetShifterCalibrationThresholdWithAction();

            // The dummy command on the analog service is queued after both calibration requests,
            // and its callback releases the next wait.
            _dummy = false;
            shifter.analogService.AddDummyCommandToQueue(() =>
            {
                _dummy = true;
            });

            yield return new WaitUntil(() => _dummy);

            sb.Clear();
            // Four H values per analog pin, so the list has AnalogPins.Length × 4 lines.
            ShifterCalibrationType[] calTypesH = { ShifterCalibrationType.CalMin, ShifterCalibrationType.CalMax, ShifterCalibrationType.CalThresholdH, ShifterCalibrationType.CalThresholdDebounceH };
            for (int gear = 0; gear < shifter.analogSettings.AnalogPins.Length; gear++)
            {
                for (int calType = 0; calType < 4; calType++)
                {
                    sb.Append(GetGearString(gear) + " ");
                    sb.Append(string.Format(" {0}: ", calTypesH[calType]));
                    sb.Append(string.Format("{0}", GetShifterCalValue(calTypesH[calType], gear)));
                    sb.AppendLine();
                }
            }
            ShifterCalibrationType[] calTypesS = { ShifterCalibrationType.CalThresholdS, ShifterCalibrationType.CalThresholdDebounceS };
            // Two S entries read input holders 3 and 4 (gear + 3) and are labelled by the last two
            // mask entries: Length - 2 for gear 0 and Length - 1 for gear 1.
            for (int gear = 0; gear < 2; gear++)
            {
                for (int calType = 0; calType < 2; calType++)
                {
                    int inputHolderIndex = gear + 3;
                    sb.Append(GetGearString(RenroTorShifter.ShiftHpatternAdcvalMask.Length - (2 - gear)) + " ");
                    sb.Append(string.Format(" {0}: ", calTypesS[calType]));
                    sb.Append(string.Format("{0}", GetShifterCalValue(calTypesS[calType], inputHolderIndex)));
                    sb.AppendLine();
                }
            }

            debugTextCalValues.text = sb.ToString();

            calibrationModeButtonPressedCoroutineRunning = false;
        }

        /// <summary>
        /// H types come from the pin's AnalogSettings (threshold → DeadzoneMax, debounce →
        /// DeadzoneMin), S types from the input holder's sensorMax and sensorMin; 0 is returned
        /// when no shifter is connected or the type is not matched.
        /// </summary>
        private int GetShifterCalValue(ShifterCalibrationType calibrationType, int gear)
        {
            if (shifter == null || !shifter.connected) return 0;
            switch (calibrationType)
            {
                case ShifterCalibrationType.CalMin:
                    return shifter.AnalogSettings.AnalogPins[gear].CalibrationMin;

                case ShifterCalibrationType.CalMax:
                    return shifter.AnalogSettings.AnalogPins[gear].CalibrationMax;

                case ShifterCalibrationType.CalThresholdH:
                    return shifter.AnalogSettings.AnalogPins[gear].DeadzoneMax;

                case ShifterCalibrationType.CalThresholdDebounceH:
                    return shifter.AnalogSettings.AnalogPins[gear].DeadzoneMin;

                case ShifterCalibrationType.CalThresholdS:
                    return shifter.GetShifterInputHolder(gear).sensorMax;

                case ShifterCalibrationType.CalThresholdDebounceS:
                    return shifter.GetShifterInputHolder(gear).sensorMin;

                default:
                    return 0;
            }
        }
    }
}
