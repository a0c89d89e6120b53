/*
 * Represents one LED selector: it keeps a color, shows it on an optional fill image, and takes its
 * outline and fill sprites from the variant whose type matches its own. Clicks and color changes
 * are passed to registered listeners, which LEDSelectorGroup adds with the selector's index.
 * Selected switches between two ColorButton styles, applied at the end of the frame through
 * CoroutineHandler. A selector of type OFF refuses colors and reports Color.clear when clicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Race_Hub_Scripts.Services;

public class LEDSelectorHandler : MonoBehaviour
{
    [SerializeField]
    private LEDSelectorVariantType type;
    [SerializeField]
    private Image LEDSelectorImage;
    [SerializeField]
    private Image LEDSelectorFillImage;
    [SerializeField]
    private Transform LEDSelectorContent;
    /// <summary>
    /// Serialized, so its starting value comes from the inspector; it is what clicks and color
    /// changes report.
    /// </summary>
    [SerializeField]
    private Color currentColor;
    private List<System.Action<Color>> selectorActions = new List<System.Action<Color>>();
    private List<System.Action<Color>> selectorActionsColorChanged = new List<System.Action<Color>>();
    public bool testScenario = false;
    [SerializeField]
    private List<LEDSelectorVariant> variants;
    [SerializeField]
    private Button button;
    [SerializeField]
    private ColorButton colorButtonSelected;
    [SerializeField]
    private ColorButton colorButtonNormal;

    private bool selected;

    /// <summary>
    /// Each set starts a new style coroutine, even when the value does not change.
    /// </summary>
    public bool Selected
    {
        get => selected; 
        set
        {
            selected = value;
            if (selected)
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_ApplyColor(colorButtonSelected));
            }
            else
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_ApplyColor(colorButtonNormal));
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame before applying the style.
    /// </summary>
    private IEnumerator CO_ApplyColor(ColorButton button)
    {
        yield return new WaitForEndOfFrame();
        button.ApplyColor();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Applies the variant sprites, connects the button's click to OnClick and shows the normal
        // style.
        UpdateLEDSelectorType();
        button.onClick.AddListener(OnClick);
        colorButtonNormal.ApplyColor();
    }

    private void OnEnable()
    {
        if (testScenario)
            TestScenario();
    }

    /// <summary>
    /// Every variant whose type matches is applied in list order, so if types repeat, the last
    /// match wins.
    /// </summary>
    void UpdateLEDSelectorType()
    {
        foreach (LEDSelectorVariant variant in variants)
        {
            if (variant.GetSelectorType() == type)
            {
                variant.UpdateSelectorImageWithSprite(LEDSelectorImage, LEDSelectorFillImage);
            }
        }
    }

    /// <summary>
    /// noUpdate skips the color-changed listeners, for example when a color is loaded rather than
    /// picked.
    /// </summary>
    public void SetColor(Color color, bool noUpdate = false)
    {
        SetColorWithoutNotify(color);
        if (!noUpdate)
            OnColorChange();
    }

    public void SetColorWithoutNotify(Color color)
    {
        if (type == LEDSelectorVariantType.OFF)
        {
            ErrorInformer.AddErrorMessage("You tried setting the color on an LED Selector, but this selector was of the type OFF. This is not allowed.");
            return;
        }
        // The color is stored even when there is no fill image to show it.
        currentColor = color;
        if (LEDSelectorFillImage == null)
        {
            return;
        }
        LEDSelectorFillImage.color = color;
    }

    public void SetColorIfSelected(Color color)
    {
        if (selected)
            SetColor(color);
    }

    public Color GetCurrentColor()
    {
        return currentColor;
    }

    /// <summary>
    /// Refreshes the sprites right away; LEDSelectorGroup calls this just after instantiating a
    /// selector.
    /// </summary>
    public void SetSelectorType(LEDSelectorVariantType newType)
    {
        type = newType;
        UpdateLEDSelectorType();
    }

    public void TestScenario()
    {
        if (LEDSelectorFillImage == null)
        {
            return;
        }
        float red = Random.Range(0f, 1f);
        float green = Random.Range(0f, 1f);
        float blue = Random.Range(0f, 1f);
        this.SetColor(new Color(red, green, blue));
    }

    public void AddSelectorClickAction(System.Action<Color> action)
    {
        selectorActions.Add(action);
    }

    public void RemoveSelectorClickAction(System.Action<Color> action)
    {
        selectorActions.Remove(action);
    }

    public void AddSelectorOnColorChangedAction(System.Action<Color> action)
    {
        selectorActionsColorChanged.Add(action);
    }

    public void RemoveSelectorOnColorChangedAction(System.Action<Color> action)
    {
        selectorActionsColorChanged.Remove(action);
    }

    /// <summary>
    /// Each listener receives Color.clear for an OFF selector, which LEDSelectorGroup's color
    /// selection treats as choosing the off selector.
    /// </summary>
    public void OnClick()
    {
        ErrorInformer.AddMessage("User clicked LED Selector with parent: " + ScenePathUtil.GetTransformScenePath(this.transform.parent) + " color: " + currentColor.ToString() + " type: " + type.ToString());
        foreach(System.Action<Color> action in selectorActions)
        {
            if (type == LEDSelectorVariantType.OFF)
                action(Color.clear);
            else
                action(currentColor);
        }
    }
    
    public void OnColorChange()
    {
        foreach (System.Action<Color> action in selectorActionsColorChanged)
        {
            action(currentColor);
        }
    }

    public void SetInteractableState(bool state)
    {
        button.interactable = state;
    }

    /// <summary>
    /// The offset is added to the content's world position, not its local position.
    /// </summary>
    public void SetLEDSelectorContentOffset(float offsetX, float offsetY)
    {
        LEDSelectorContent.position = new Vector3(LEDSelectorContent.position.x + offsetX, LEDSelectorContent.position.y + offsetY, LEDSelectorContent.position.z);
    }
}

/// <summary>
/// Pairs a selector type with its outline sprite and its fill sprite.
/// </summary>
[System.Serializable]
public class LEDSelectorVariant
{
    [SerializeField]
    private LEDSelectorVariantType type;
    [SerializeField]
    private Sprite LEDSelectorVariantSprite;
    [SerializeField]
    private Sprite LEDSelectorVariantFillSprite;

    public LEDSelectorVariantType GetSelectorType()
    {
        return type;
    }

    public Sprite GetLedSelectorSprite()
    {
        return LEDSelectorVariantSprite;
    }

    public void UpdateSelectorImageWithSprite(Image LEDSelectorImage, Image LEDSelectorFillImage)
    {
        LEDSelectorImage.sprite = LEDSelectorVariantSprite;
        // The fill image is optional, so selectors without one only change their outline.
        if (LEDSelectorFillImage != null)
            LEDSelectorFillImage.sprite = LEDSelectorVariantFillSprite;
    }
}
