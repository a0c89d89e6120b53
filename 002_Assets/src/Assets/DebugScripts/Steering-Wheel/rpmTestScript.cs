/*
 * Test panel for the RPM LED settings of the first RenroTorSteeringWheel. Awake builds a 15-LED
 * SteeringWheelRpmLedGroup, and OnEnable takes the wheel and fills a dropdown with
 * LED_OVERALL_STATE_TYPE names. Changing the dropdown stores LedOverallState, and
 * OnSetLedOverallState sends it. Update keeps the slider minimum in line with rpmActiveMin and,
 * with autoRpm on, moves rpmVal up and down between rpmActiveMin and blinkLimit, holding for
 * framesToSkip frames at each turn. The static dropdown helpers are also used by
 * SteeringWheelTestScript.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TMP_Dropdown = TMPro.TMP_Dropdown;
using Time = UnityEngine.Time;

namespace DebugScripts.Steering_Wheel
{
    public class rpmTestScript : MonoBehaviour
    {
        #region Variables

        private RenroTorSteeringWheel _steeringWheel;
        public float autoRpmChangePerFrame = 0.5f;
        public float blinkLimit = 99.5f;
        private float rpmVal = 80;
        public int framesToSkip = 10;
        /// <summary>
        /// Time.time of the last accepted slider or state send; both handlers share it, so each one
        /// throttles the other.
        /// </summary>
        private float timeLastPacket = 0;

        private float lastVal;
        public LED_OVERALL_STATE_TYPE LedOverallState;
        public TMP_Dropdown dropdownMenuTMP;
        public LEDHandling.LEDColorPickerHSV colorPickerHSV;
        public Slider rpmSliderGameData;
        public Slider rpmSlider;
        public TMP_InputField inputFieldBlinkLimit;
        public TMP_InputField inputFieldMinRpmValue;
        public bool autoRpm = false;
        public float rpmActiveMin = 0;
        private float rpmDelta = 0;
        private int skippedFrames = 0;
        private Color greenLowIntensity = new Color(0, 0.2f, 0);
        public ushort[] rpmGameDataBuffer = new ushort[15];
        private Type dropdownType;
        private Color RPMColor;

        
        public SteeringWheelRpmLedGroup ledGroup;
        private byte _bufferIndexesUsed;
        private SteeringWheelLedDataHolder _ledDataHolder;
        #endregion

        #region Setup
        private void Awake()
        {
            ledGroup = new SteeringWheelRpmLedGroup(15);
        }

        void OnEnable()
        {
            // Get all devices of type SteeringWheel
            List<RenroTorSteeringWheel> renroTorSteeringWheels =
                GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            _steeringWheel = renroTorSteeringWheels.Count > 0 ? renroTorSteeringWheels[0] : null;

            // Stored so OnDropdownChanged can list the enum values in the same order as the
            // dropdown options.
            dropdownType = typeof(LED_OVERALL_STATE_TYPE);

            FillDropdownWithEnum<LED_OVERALL_STATE_TYPE>(dropdownMenuTMP);

            dropdownMenuTMP.onValueChanged.AddListener( OnDropdownChanged);
        }
        #endregion


        #region Gameloop
        private void Update()
        {
            // The tolerance avoids writing the slider minimum on every frame when the floats
            // differ only slightly.
            if (Math.Abs(rpmSlider.minValue - rpmActiveMin) > 0.001f)
            {
                rpmSlider.minValue = rpmActiveMin;
            }

            if (autoRpm)
            {
                // With the defaults (change 0.5, limit 99.5, skip 10), a value of 100 turns the
                // direction to -0.5 and then returns for 10 frames while skippedFrames counts to
                // 10. On the eleventh frame it resets and steps down to 99.5.
                if (rpmVal > blinkLimit)
                {
                    rpmDelta = -autoRpmChangePerFrame;
                    if (skippedFrames < framesToSkip)
                    {
                        skippedFrames++;
                        return;
                    }

                    skippedFrames = 0;
                }

                // The lower bound uses <=, so reaching rpmActiveMin exactly already reverses the
                // direction, with the same frame hold.
                if (rpmVal <= rpmActiveMin)
                {
                    rpmDelta = autoRpmChangePerFrame;
                    if (skippedFrames < framesToSkip)
                    {
                        skippedFrames++;
                        return;
                    }

                    skippedFrames = 0;
                }

                rpmVal += rpmDelta;
            }
        }
        #endregion

        /// <summary>
        /// float.Parse uses the current culture; a failure is reported and val stays -1.
        /// </summary>
        public void OnInputFieldBlinkLimitChanged(string text)
        {
            float val = -1;
            try
            {
                val = float.Parse(text);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage(("RpmTestScript OnInputFieldMinActiveValueChanged - text could not be parsed"));
            }

            if (_steeringWheel == null)
            {
                return;
            }
        }
        
        public void OnInputFieldMinActiveValueChanged(string text)
        {
            float val = -1;
            try
            {
                val = float.Parse(text);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage(("RpmTestScript OnInputFieldMinActiveValueChanged - text could not be parsed"));
            }
        
        
            if (_steeringWheel == null)
            {
                return;
                
            }
        }
        #region Events

        private void ColorPickerChanged(Color color)
        {
            if (_steeringWheel == null)
            {
                return;
            }
            
            
            // The colour only changes the local ledGroup's inactive colour and needs a wheel to be
            // present.
            ledGroup.inactiveColor.color = color;
        }

        private void OnDropdownChanged(int index)
        {
            if (_steeringWheel == null)
            {
                return;
            }
            

            // The index maps to the enum value at the same position, matching the names
            // FillDropdownWithEnum added.
            LED_OVERALL_STATE_TYPE[] types =
                Enum.GetValues(dropdownType).Cast<LED_OVERALL_STATE_TYPE>().ToArray();
            LedOverallState = types[index];
        }

        public void OnSliderValueChanged(float val)
        {
            // Runs at most once per 5 ms of Time.time; because Time.time is fixed within a frame,
            // later calls in the same frame are dropped.
            if (Time.time - timeLastPacket > 0.005f)
            {
                ushort newValu16 = ConverterUtil.ToUshortWithPercent
                    (val, true, false);
                timeLastPacket = Time.time;
                lastVal = val;
            }
        }

        public void OnRPMBlinkSliderChanged(float val)
        {
            if (_steeringWheel == null) return;
            
            // The cast drops the fraction, so 250.7 becomes 250 ms.
            ledGroup.blinkRateMs = (ushort)val;
        }

        public void OnSetLedOverallState()
        {
            if (Time.time - timeLastPacket > 0.005f)
            {
                timeLastPacket = Time.time;
                // The timestamp is updated even when no wheel is held, in which case the
                // null-conditional skips the send.
                _steeringWheel?.CommunicationService.SetLedOverallStateWithAction(LedOverallState);
            }
        }

        #endregion
        
        /// <summary>
        /// Replaces all options with the enum's names in declaration-value order; a null dropdown
        /// is reported and left alone.
        /// </summary>
        public static void FillDropdownWithEnum<T>(TMP_Dropdown dropdownMenu) where T : System.Enum
        {
            if (dropdownMenu == null)
            {
                ErrorInformer.AddErrorMessage("FillDropdownWithEnum - dropdownMenu is null");
                return;
            }

            dropdownMenu.ClearOptions();
            dropdownMenu.AddOptions(Enum.GetNames(typeof(T)).ToList());
        }

        /// <summary>
        /// Non-generic form for a type known only at run time; it gives the same names as the
        /// generic version.
        /// </summary>
        public static void FillDropdownWithEnum(TMP_Dropdown dropdownMenu,System.Type type)
        {
            if (dropdownMenu == null)
            {
                ErrorInformer.AddErrorMessage("FillDropdownWithEnum - dropdownMenu is null");
                return;
            }

            dropdownMenu.ClearOptions();
            dropdownMenu.AddOptions(type.GetEnumNames().ToList());
        }

    }
}
