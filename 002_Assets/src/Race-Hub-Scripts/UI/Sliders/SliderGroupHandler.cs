using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A row of sliders with values from 0 to 1 (e.g. the RPM limits of the shift lights, one slider an LED), kept in
/// order by a <see cref="SliderGroupRuleset"/> when one is moved. Hands the values on while a slider is dragged and
/// when it is let go, and spreads them linearly or along a curve between the lowest and the highest value.
/// </summary>
public class SliderGroupHandler : MonoBehaviour
{
    [SerializeField] private Slider sliderPrefab;
    [SerializeField] private Transform sliderParent;

    private readonly List<Slider> _sliders = new List<Slider>();
    private readonly List<Action<List<float>>> _sliderDragActions = new List<Action<List<float>>>();
    private readonly List<Action<List<float>>> _sliderDragEndActions = new List<Action<List<float>>>();
    private SliderGroupRuleset _ruleset;

    public void GenerateSliders(int count)
    {
        foreach (Slider slider in _sliders)
        {
            Destroy(slider.gameObject);
        }
        _sliders.Clear();

        for (int i = 0; i < count; i++)
        {
            Slider slider = Instantiate(sliderPrefab, sliderParent != null ? sliderParent : transform);
            slider.minValue = 0f;
            slider.maxValue = 1f;
            int index = i;
            slider.onValueChanged.AddListener(_ => OnSliderDragged(index));

            EventTrigger trigger = slider.gameObject.AddComponent<EventTrigger>();
            var pointerUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            pointerUp.callback.AddListener(_ => RunActions(_sliderDragEndActions));
            trigger.triggers.Add(pointerUp);

            _sliders.Add(slider);
        }
    }

    public void AddSliderDragAction(Action<List<float>> action) => _sliderDragActions.Add(action);

    public void AddSliderDragEndAction(Action<List<float>> action) => _sliderDragEndActions.Add(action);

    public List<float> GetSliderValuesAsList() => _sliders.Select(slider => slider.value).ToList();

    public float GetHighestSliderValue() => _sliders.Count == 0 ? 0f : _sliders.Max(slider => slider.value);

    public int GetSliderWithHighestValueIndex()
    {
        List<float> values = GetSliderValuesAsList();
        return values.Count == 0 ? -1 : values.IndexOf(values.Max());
    }

    public int GetSliderWithLowestValueIndex()
    {
        List<float> values = GetSliderValuesAsList();
        return values.Count == 0 ? -1 : values.IndexOf(values.Min());
    }

    /// <summary>Sets the sliders, in order, to the values; with <paramref name="validate"/> the ruleset puts them in order first.</summary>
    public void SetSliderValues(IList<float> values, bool validate, bool withoutNotify)
    {
        List<float> newValues = values.Take(_sliders.Count).ToList();
        if (validate && _ruleset != null && newValues.Count > 0)
        {
            newValues = _ruleset.ValidateValues(newValues, -1);
        }

        for (int i = 0; i < newValues.Count; i++)
        {
            if (withoutNotify)
                _sliders[i].SetValueWithoutNotify(newValues[i]);
            else
                _sliders[i].value = newValues[i];
        }
    }

    public void SetNewRuleset(SliderGroupRuleset ruleset, bool validate)
    {
        _ruleset = ruleset;
        if (validate)
        {
            SetSliderValues(GetSliderValuesAsList(), true, false);
            RunActions(_sliderDragEndActions);
        }
    }

    public void SetSliderValuesLinear() => SpreadSliderValues(position => position);

    public void SetSliderValuesExponential(float gamma) => SpreadSliderValues(position => Mathf.Pow(position, gamma));

    public void SetSliderValuesExponentialInverse(float gamma) => SpreadSliderValues(position => 1f - Mathf.Pow(1f - position, gamma));

    /// <summary>
    /// Spreads the values from the lowest to the highest along <paramref name="curve"/> (0 to 1 over the sliders in
    /// the order they light), in the ruleset's order when there is one, and hands them on.
    /// </summary>
    private void SpreadSliderValues(Func<float, float> curve)
    {
        int count = _sliders.Count;
        if (count < 2) return;

        float lowest = _sliders.Min(slider => slider.value);
        float highest = GetHighestSliderValue();
        var values = new List<float>(count);
        for (int i = 0; i < count; i++)
        {
            values.Add(lowest + (highest - lowest) * curve((float)i / (count - 1)));
        }

        if (_ruleset != null)
        {
            values = _ruleset.ConvertValuesFromLeftToRightToRuleset(values);
        }

        SetSliderValues(values, false, true);
        RunActions(_sliderDragActions);
        RunActions(_sliderDragEndActions);
    }

    private void OnSliderDragged(int changedIndex)
    {
        List<float> values = GetSliderValuesAsList();
        if (_ruleset != null)
        {
            values = _ruleset.ValidateValues(values, changedIndex);
            SetSliderValues(values, false, true);
        }

        RunActions(_sliderDragActions);
    }

    private void RunActions(List<Action<List<float>>> actions)
    {
        List<float> values = GetSliderValuesAsList();
        foreach (Action<List<float>> action in actions)
        {
            action?.Invoke(values);
        }
    }
}
