using UnityEngine.UI;

/// <summary>
/// A layout element held at a maximum width (a tooltip wraps its text beyond it).
/// </summary>
public class LayoutElementWithMaxValues : LayoutElement
{
    private float _maxWidth = -1f;

    public float maxWidth
    {
        get => _maxWidth;
        set
        {
            _maxWidth = value;
            preferredWidth = value;
        }
    }
}
