using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One radio button of a RadioButtonGroup: a click selects it in its group, which sets the others off.
/// </summary>
public class RadioButtonHandler : MonoBehaviour
{
    public Button button;
    [SerializeField] private GameObject onIndicator;
    private RadioButtonGroup _buttonGroup;
    private RadioButtonState _state = RadioButtonState.OFF;

    private void Awake()
    {
        if (button != null)
            button.onClick.AddListener(OnClick);
    }

    public void SetButtonGroup(RadioButtonGroup group)
    {
        _buttonGroup = group;
    }

    private void OnClick()
    {
        if (_buttonGroup != null)
            _buttonGroup.RadioButtonSelect(this);
    }

    public void SetRadioButtonState(RadioButtonState state)
    {
        _state = state;
        UpdateRadioButtonState();
    }

    //Shows the state on the on indicator
    public void UpdateRadioButtonState()
    {
        if (onIndicator != null)
            onIndicator.SetActive(_state == RadioButtonState.ON);
    }

    public void SetRadioButtonStateWithBool(bool on)
    {
        SetRadioButtonState(on ? RadioButtonState.ON : RadioButtonState.OFF);
    }

    public bool GetRadioButtonStateAsBool() => _state == RadioButtonState.ON;
}
