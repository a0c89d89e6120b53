using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints a graphic with the color style of the interaction state it is set to (normal, hover, pressed, disabled,
/// and the same when selected). The states are set by hand, e.g. by a UIInteractionStateHandler.
/// </summary>
public class ColorStyleTintHandlerManual : MonoBehaviour
{
    [SerializeField] private Graphic targetGraphic;
    [SerializeField] private ColorStyleNames normal;
    [SerializeField] private ColorStyleNames hover;
    [SerializeField] private ColorStyleNames pressed;
    [SerializeField] private ColorStyleNames disabled;
    [SerializeField] private ColorStyleNames selectedNormal;
    [SerializeField] private ColorStyleNames selectedHover;
    [SerializeField] private ColorStyleNames selectedPressed;
    [SerializeField] private ColorStyleNames selectedDisabled;

    public void SetNormal() => Tint(normal);
    public void SetHover() => Tint(hover);
    public void SetPressed() => Tint(pressed);
    public void SetDisabled() => Tint(disabled);
    public void SetSelectedNormal() => Tint(selectedNormal);
    public void SetSelectedHover() => Tint(selectedHover);
    public void SetSelectedPressed() => Tint(selectedPressed);
    public void SetSelectedDisabled() => Tint(selectedDisabled);

    private void Tint(ColorStyleNames style)
    {
        if (targetGraphic == null)
            return;
        ColorStyleUtil.GetColorFromStyleWithAction(color => targetGraphic.color = color, style);
    }
}
