using UnityEngine;

/// <summary>
/// Input control kinds for a setting explainer: slider, toggle button or dropdown.
/// </summary>
public enum SettingExplainerInputType{
    SLIDER,
    TOGGLEBUTTON,
    DROPDOWN,
}
