/*
 * Singleton that picks a linear shift-light preset for a sim. The first entry whose Sim_ID matches
 * wins, and Sim_ID.None or no match falls back to the default preset. A preset spreads a requested
 * number of thresholds evenly from minVal to maxVal and exposes a separate blink value.
 */
using MyBox;
using Race_Hub_Scripts.Services.SimData;
using ServicesAndManagers;
using UnityEngine;

public class ShiftLightPresetService : SingletonMonoBehaviour<ShiftLightPresetService>
{
    [SerializeField] private ShiftLightPresetLinear defaultPresetLinear;
    [SerializeField] private ShiftLightPresetLinearWithSimId[] simPresetsLinear;

    public static ShiftLightPresetLinear GetLinearPreset(Sim_ID id = Sim_ID.None)
    {
        if (id == Sim_ID.None)
            return Instance.defaultPresetLinear;

        foreach (var presetElement in Instance.simPresetsLinear)
            if (presetElement.ID.Equals(id))
                return presetElement.Preset;

        return Instance.defaultPresetLinear;
    }
}

[System.Serializable]
public class ShiftLightPresetLinear
{
    [SerializeField] private float minVal;
    [SerializeField] private float maxVal;
    [SerializeField] private float blinkVal;

    public float BlinkValue => blinkVal;

    /// <summary>
    /// Example: minVal 0.5, maxVal 1.0 and count 5 give 0.5, 0.625, 0.75, 0.875, 1.0; for a count
    /// of 2 or more the first element is minVal and the last is maxVal.
    /// </summary>
    public float[] GetValues(int count)
    {
        var valueArray = new float[count];
        for (var i = 0; i < count; i++) valueArray[i] = Mathf.Lerp(minVal, maxVal, i / (float)(count - 1));

        return valueArray;
    }
}

[System.Serializable]
public class ShiftLightPresetLinearWithSimId
{
    [SerializeField] private ShiftLightPresetLinear preset;
    [SerializeField] [SearchableEnum] private Sim_ID id;

    public Sim_ID ID => id;
    public ShiftLightPresetLinear Preset => preset;
}
