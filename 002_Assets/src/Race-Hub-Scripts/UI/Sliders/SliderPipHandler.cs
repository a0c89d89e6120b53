/*
 * Keeps an active and an inactive color for one pip image and paints the image with either on
 * request. Each enable resets the inactive color from the style default, while the owner sets the
 * active color, as SliderHandler does when generating pips.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class SliderPipHandler : MonoBehaviour
{
    private Color pipActiveColor;
    private Color pipInactiveColor;
    public ColorStyleNames inactiveColorDefault;
    public Image pipImage;

    private void OnEnable()
    {
        SetPipColorValueInactive(ColorStyleUtil.GetColorFromStyle(inactiveColorDefault, ColorStyleOffsets.NONE));
    }

    public void SetPipColorValues(Color active, Color inactive)
    {
        pipActiveColor = active;
        pipInactiveColor = inactive;
    }

    public void SetPipColorValueInactive(Color inactive)
    {
        pipInactiveColor = inactive;
    } 
    
    public void SetPipColorValueActive(Color active)
    {
        pipActiveColor = active;
    }

    public void SetPipColorActive()
    {
        pipImage.color = pipActiveColor;
    }

    public void SetPipColorInactive()
    {
        pipImage.color = pipInactiveColor;
    }
}
