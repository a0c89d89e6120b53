using System.Linq;
using System;

using UnityEngine;
using Race_Hub_Scripts.Services;

/// <summary>
/// This is a util class of static methods to get a ColorStyleName App Data
/// </summary>
public class ColorStyleUtil : ServicesAndManagers.SingletonMonoBehaviour<ColorStyleUtil>
{
    [SerializeField]
    public ColorStyle[] colorStyles;
    public ColorStyleDisplay[] colorStylesDisplay;
    public ColorStyleOffset[] colorStyleOffsets;

    [SerializeField]
    private ColorStyleTheme[] themes;

    public static event EventHandler ThemeChangedEvent;

    /// <summary>
    /// Returns a color based on the enum type Colorstyles
    /// You add new colors with the tempo studio script and the *new colorstyle into the .csv* to make it valid to use the code completion for
    /// This method runs on the main thread and uses a linear search over the available colorstyles. Best to cache its value.
    /// </summary>
    /// <param name="style"></param>
    /// <returns>You can configure colorstyles in the Tempo Studio game object.</returns>
    public static Color GetColorFromStyle(ColorStyleNames style, ColorStyleOffsets offset = ColorStyleOffsets.NONE)
    {
        // No style can be looked up before the singleton exists, so magenta is returned as a
        // visible placeholder and the problem is logged.
        if(ColorStyleUtil.Instance == null)
        {
            ErrorInformer.AddErrorMessage("ColorStyleUtil Instance is null. You probably did something too early. Try using GetColorFromStyleWithAction isntead");
            return Color.magenta;
        }

        // Linear search where the first matching style wins, so any later duplicate of a style is
        // never used.
        foreach (var element in Instance.colorStyles)
        {
            if (element.colorStyle == style)
            {
                var color = element.color;
                if (offset == ColorStyleOffsets.NONE)
                {
                    return color;
                }

                // The offset scales each channel rather than adding to it. (0.5, 0.4, 0.2, 1) with
                // offset (1, 1.5, 1, 1) gives (0.5, 0.6, 0.2, 1).
                foreach (ColorStyleOffset offsetStyle in Instance.colorStyleOffsets)
                {
                    if (offsetStyle.colorStyleOffset == offset)
                    {
                        color *= offsetStyle.colorOffset();
                        return color;
                    }
                }
            }
        }

        // Reached when the style is missing, or when the style matches but the offset does not.
        // Both cases return transparent black.
        ErrorInformer.AddErrorMessage("Invalid colorstyle or offset. Has this style or offset been defined?");
        return new Color(0,0,0,0);
    }

    public static void GetColorFromStyleWithAction(Action<Color> action, ColorStyleNames style, ColorStyleOffsets offset = ColorStyleOffsets.NONE)
    {
        // NONE means no colour is wanted, so the callback never runs.
        if(style == ColorStyleNames.NONE)
        {
            return;
        }

        // The lookup happens inside the queued call, so it uses the styles current when that call
        // runs, not when it was queued.
        RunActionWhenInstanceExists(() =>
        {
            Color color = GetColorFromStyle(style, offset);
            action(color);
        });
    }

    public static Color GetDisplayColorFromStyle(ColorStyleNamesDisplay style)
    {
        foreach(var element in Instance.colorStylesDisplay)
        {
            if(element.colorStyle == style)
            {
                return element.color;
            }
        }

        ErrorInformer.AddErrorMessage("Invalid display colorstyle. Has this style been defined? " + style.ToString());
        return new Color(0,0,0);
    }

    public static void SetTheme(ColorStyleThemeType themeType)
    {
        // First throws InvalidOperationException when no theme of this type is configured.
        var colorThemeToSet = Instance.themes.First((x) => { return x.ThemeType == themeType; });

        // Replaces only the normal style array, leaving display styles and offsets unchanged.
        // Colours already applied are not redrawn here, so ThemeChangedEvent listeners must
        // reapply them.
        Instance.colorStyles = colorThemeToSet.colorStyles;

        Instance.OnThemeChangedEvent();
    }

    protected virtual void OnThemeChangedEvent()
    {
        ThemeChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}

[Serializable]
public class ColorStyleTheme
{
    public ColorStyleThemeType ThemeType;
    public ColorStyle[] colorStyles;
}
