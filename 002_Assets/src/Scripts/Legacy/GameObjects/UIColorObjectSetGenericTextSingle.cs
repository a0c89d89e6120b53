using TMPro;
using UnityEngine;

/// <summary>
/// Colors one text with a color style.
/// </summary>
public class UIColorObjectSetGenericTextSingle : MonoBehaviour
{
    public ColorStyleNames colorToSet;
    [SerializeField] private TextMeshProUGUI text;

    private void Start()
    {
        if (text != null)
            ColorStyleUtil.GetColorFromStyleWithAction(color => text.color = color, colorToSet);
    }
}
