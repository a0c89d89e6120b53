/*
 * Colours an image with a colour style at start and on each SetColor call, remembering the style.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colors one image with a color style.
/// </summary>
public class UIColorObjectSetGenericImageSingle : MonoBehaviour
{
    public ColorStyleNames colorToSet;
    [SerializeField] private Image image;

    private void Start()
    {
        SetColor(colorToSet);
    }

    public void SetColor(ColorStyleNames colorStyleName)
    {
        colorToSet = colorStyleName;
        // With none assigned, the Image on this object is used.
        if (image == null)
            image = GetComponent<Image>();
        if (image != null)
            ColorStyleUtil.GetColorFromStyleWithAction(color => image.color = color, colorStyleName);
    }
}
