/*
 * Animates the pedal model from throttle, brake and clutch input, polled every frame; a pedal's
 * value reaches the model handler only when it has changed since the last frame.
 */
using UnityEngine;
using ServicesAndManagers;
using WheelButtonSelector = UI.WheelButtonSelector;

public class GenericAnimatePedal : MonoBehaviour
{
    float[] animationTime = new float[3];
    float[] newestInput = new float[3];
    private PedalPin[] _pedalPins;
    public ModelHandlerPedals modelHandlerPedals;


    void Awake()
    {
        // PedalPin values must be 0 to 2, because they index the three-slot arrays and GetValues
        // returns them in that order.
        _pedalPins = (PedalPin[]) System.Enum.GetValues(typeof(PedalPin));
    }

    void Update()
    {
        newestInput[(int) PedalPin.Throttle] = DeviceInputService.GetDeviceInput(DeviceInputType.PedalThrottle, -1,
            WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON);
        newestInput[(int) PedalPin.Brake] = DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake, -1,
            WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON);
        newestInput[(int) PedalPin.Clutch] = DeviceInputService.GetDeviceInput(DeviceInputType.PedalClutch, -1,
            WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON);

        for (int i = 0; i < _pedalPins.Length; i++)
        {
            // animationTime starts at 0, so a resting pedal sends nothing until it first moves.
            if (newestInput[i] != animationTime[i])
            {
                animationTime[i] = newestInput[i];
                modelHandlerPedals.SetPedalAnimationScale(newestInput[i], _pedalPins[i]);
            }
        }
    }
}
