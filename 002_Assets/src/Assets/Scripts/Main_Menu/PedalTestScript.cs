/*
 * Debug panel for the ABS settings of the first pedal device found. OnEnable loads the pedal's
 * current ABS values into the toggle, sliders and labels. Each control's listener then sends one
 * ABS command to that pedal and updates its label. Every handler looks the pedal up again and does
 * nothing when none is connected. Valve index 0 feeds the "In" controls and index 1 the "Out"
 * controls.
 */
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PedalTestScript : MonoBehaviour
{
    public Toggle toggleAbsOn;
    public TMP_Text textAbs;
    
    public Slider sliderAbsValveInFreq;
    public Slider sliderAbsValveInDuty;
    public Slider sliderAbsValveInOffset;
    public Slider sliderAbsValveOutFreq;
    public Slider sliderAbsValveOutDuty;
    public Slider sliderAbsValveOutOffset;
    public Slider sliderAbsKalmanQ;
    public Slider sliderAbsKalmanMeasureError;
    
    public TMP_Text textAbsValveInFreq;
    public TMP_Text textAbsValveInDuty;
    public TMP_Text textAbsValveInOffset;
    public TMP_Text textAbsValveOutFreq;
    public TMP_Text textAbsValveOutDuty;
    public TMP_Text textAbsValveOutOffset;
    public TMP_Text textAbsKalmanQ;
    public TMP_Text textAbsKalmanMeasureError;

    private void Start()
    {
        // Only the toggle is optional; every slider and label must be assigned, or Start and
        // OnEnable fail.
        if (toggleAbsOn != null)
            toggleAbsOn.onValueChanged.AddListener(OnToggleAbs);
        
        sliderAbsValveInDuty.onValueChanged.AddListener(OnSliderAbsValveInDuty);
        sliderAbsValveInFreq.onValueChanged.AddListener(OnSliderAbsValveInFreq);
        sliderAbsValveInOffset.onValueChanged.AddListener(OnSliderAbsValveInOffset);
        sliderAbsValveOutDuty.onValueChanged.AddListener(OnSliderAbsValveOutDuty);
        sliderAbsValveOutFreq.onValueChanged.AddListener(OnSliderAbsValveOutFreq);
        sliderAbsValveOutOffset.onValueChanged.AddListener(OnSliderAbsValveOutOffset);
        sliderAbsKalmanQ.onValueChanged.AddListener(OnSliderAbsKalmanQ);
        sliderAbsKalmanMeasureError.onValueChanged.AddListener(OnSliderAbsKalmanMeasureError);
    }

    // Update is called once per frame
    void Update()
    {
        // Without a pedal, the ABS label keeps its last text.
        if (GetPedals(out var pedals) == false) return;
        
        if (textAbs != null)
        {
            textAbs.text = $"Abs state: {pedals.AbsStateDesired}";
        }
    }

    private void OnEnable()
    {
        // On first activation this runs before Start, so no listeners exist yet. On later
        // activations the WithoutNotify setters stop the loaded values from being sent back as
        // commands.
        if (GetPedals(out var pedals))
        {
            toggleAbsOn.SetIsOnWithoutNotify(pedals.AbsStateDesired);
            // Valve 0 is the inlet valve that the "In" sliders command.
            sliderAbsValveInDuty.SetValueWithoutNotify(pedals.AbsValves[0].DutyCycle);
            sliderAbsValveInFreq.SetValueWithoutNotify(pedals.AbsValves[0].Frequency);
            sliderAbsValveInOffset.SetValueWithoutNotify(pedals.AbsValves[0].Offset);
            sliderAbsValveOutDuty.SetValueWithoutNotify(pedals.AbsValves[1].DutyCycle);
            sliderAbsValveOutFreq.SetValueWithoutNotify(pedals.AbsValves[1].Frequency);
            sliderAbsValveOutOffset.SetValueWithoutNotify(pedals.AbsValves[1].Offset);
            sliderAbsKalmanQ.SetValueWithoutNotify(pedals.AbsKalmanQ);
            sliderAbsKalmanMeasureError.SetValueWithoutNotify(pedals.AbsKalmanMeasureError);

            textAbsValveInDuty.text = $"Duty: {pedals.AbsValves[0].DutyCycle}";
            textAbsValveInFreq.text = $"Freq: {pedals.AbsValves[0].Frequency}";
            textAbsValveInOffset.text = $"Offset: {pedals.AbsValves[0].Offset}";
            textAbsValveOutDuty.text = $"Duty: {pedals.AbsValves[1].DutyCycle}";
            textAbsValveOutFreq.text = $"Freq: {pedals.AbsValves[1].Frequency}";
            textAbsValveOutOffset.text = $"Offset: {pedals.AbsValves[1].Offset}";
            textAbsKalmanQ.text = $"Q: {pedals.AbsKalmanQ}";
            textAbsKalmanMeasureError.text = $"Measure Error: {pedals.AbsKalmanMeasureError}";
        }
    }

    private void OnToggleAbs(bool state)
    {
        if (GetPedals(out var pedals) == false)
            return;
        // Convert.ToByte turns true into 1 and false into 0; the state command is always addressed
        // to the inlet valve.
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.State, System.Convert.ToByte(state),
            PedalAbsValve.AbsValveIn);
    }

    /// <summary>
    /// Only the first pedal in the list is used, so with several pedals the others never receive
    /// commands from this panel.
    /// </summary>
    private static bool GetPedals(out RenroTorPedal pedals)
    {
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>();
        if (list.Count == 0)
        {
            // Null with a false result lets every caller return early.
            pedals = null;
            return false;
        }

        pedals = list[0];
        return true;
    }

    private void OnSliderAbsValveInDuty(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        // The float is truncated to a byte, so 12.7 is sent as 12 while the label shows 12.7.
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.DutyCycle, (byte)val,
            PedalAbsValve.AbsValveIn);
        textAbsValveInDuty.text = $"Duty: {val}";
    }
    private void OnSliderAbsValveInFreq(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.Frequency, (byte)val,
            PedalAbsValve.AbsValveIn);
        textAbsValveInFreq.text = $"Freq: {val}";
    }
    private void OnSliderAbsValveInOffset(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        // Offset commands pass the extra values 0 and float.MinValue; the Out offset handler
        // passes the same pair.
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.Offset, (byte)val,
            PedalAbsValve.AbsValveIn, 0, float.MinValue);
        textAbsValveInOffset.text = $"Offset: {val}";
    }
    private void OnSliderAbsValveOutDuty(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.DutyCycle, (byte)val,
            PedalAbsValve.AbsValveOut);
        textAbsValveOutDuty.text = $"Duty: {val}";
    }
    private void OnSliderAbsValveOutFreq(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.Frequency, (byte)val,
            PedalAbsValve.AbsValveOut);
        textAbsValveOutFreq.text = $"Freq: {val}";
    }
    private void OnSliderAbsValveOutOffset(float val)
    {
        if (GetPedals(out var pedals) == false) return;
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.Offset, (byte)val,
            PedalAbsValve.AbsValveOut, 0, float.MinValue);
        textAbsValveOutOffset.text = $"Offset: {val}";
    }

    private void OnSliderAbsKalmanQ(float val)
    {
        if (GetPedals(out var pedals) == false) return;

        // Kalman settings travel as one command, so changing Q resends the pedal's stored measure
        // error unchanged, with byte 0 and the inlet valve.
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.KalmanSettings, 0,
            PedalAbsValve.AbsValveIn, pedals.AbsKalmanMeasureError, val);
        textAbsKalmanQ.text = $"Q: {val}";
    }
    private void OnSliderAbsKalmanMeasureError(float val)
    {
        if (GetPedals(out var pedals) == false) return;

        // The measure error is truncated to uint, so 3.9 becomes 3 and is paired with the pedal's
        // stored Q.
        pedals.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.KalmanSettings, 0,
            PedalAbsValve.AbsValveIn, (uint)val, pedals.AbsKalmanQ);
        textAbsKalmanMeasureError.text = $"Measure Error: {val}";
    }
}
