/// <summary>
/// Named button states, numbered 0 through 4, from NORMAL to DISABLED.
/// </summary>
public enum ButtonState
{
    NORMAL = 0,
    PRESSED = 1,
    HIGHLIGHTED = 2,
    SELECTED = 3,
    DISABLED = 4,
}
