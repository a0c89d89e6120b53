/*
 * Connects a SliderHandler to the UI bus and formats the value it displays. Start actions hook the
 * drag and drag-end callbacks and copy the icons, center mode and pip settings onto the handler.
 * Each callback publishes the raw value as a Drag or DragEnd interaction and returns the display
 * text, and incoming float data sets the slider position.
 */
using System;
using MyBox;
using UnityEngine;

public class SliderWrapper : ControlWrapper
{
    [SerializeField] private SliderHandler _sliderHandler;

    [SerializeField] private string sliderValueStartString;
    [SerializeField] private float sliderValueMultiplier = 100f;
    [SerializeField] private string sliderValueEndString;

    [SerializeField] private Sprite _sliderIconLeft;
    [SerializeField] private Sprite _sliderIconRight;
    [SerializeField] private bool _slideFromCenter;
    [SerializeField] private int _sliderPips;
    [SerializeField] private bool _sliderPipsVisible;


    [SerializeField] private bool roundSliderValueMultiplication = true;

    [ConditionalField(nameof(roundSliderValueMultiplication))]
    [SerializeField] private string roundPattern = "0.0";

    public SliderWrapper()
    {
        AddStartAction(SubscribeToSliderActions);
        AddStartAction(SetupSlider);

        SubscribeToDataStateChange<float>(OnFloatValueChanged);
    }

    private void SubscribeToSliderActions()
    {
        _sliderHandler.AddToSliderDelegate(OnDrag);
        _sliderHandler.AddToSliderDelegateDragEnd(OnDragEnd);
    }

    private void SetupSlider()
    {
        _sliderHandler.imageLeft.sprite = _sliderIconLeft;
        _sliderHandler.imageRight.sprite = _sliderIconRight;
        _sliderHandler.slideFromCenter = _slideFromCenter;
        
        // A pip count of zero or less leaves the handler's own pip count unchanged.
        if(_sliderPips > 0)
            _sliderHandler.pipCount = _sliderPips;
        _sliderHandler.invisiblePips = !_sliderPipsVisible;
    }

    private string OnDrag(float value)
    {
        PublishUserInteractionWithValue(UIHandlerInteraction.Drag, value);

        return GetSliderStringValue(value);
    }

    private string OnDragEnd(float value)
    {
        PublishUserInteractionWithValue(UIHandlerInteraction.DragEnd, value);

        return GetSliderStringValue(value);
    }

    private string GetSliderStringValue(float value)
    {
        var sliderString = string.Empty;

        if (roundSliderValueMultiplication)
        {
            // Example: value 0.25, multiplier 100, pattern "0.0", start "" and end "%" give
            // "25.0%". Rounding to nine decimals before formatting removes float error such as
            // 25.0000004.
            sliderString = Math.Round(value * sliderValueMultiplier, 9).ToString(roundPattern);
        }
        else
        {
            // Uses the default float formatting of the current culture, with no pattern.
            sliderString = (value * sliderValueMultiplier).ToString();
        }

        return sliderValueStartString + sliderString + sliderValueEndString;
    }

    private void OnFloatValueChanged(float value)
    {
        _sliderHandler.SetSliderValue(value, true);
    }

    protected override bool SelfTest()
    {
        // Checks only the handler reference.
        return _sliderHandler != null;
    }
}
