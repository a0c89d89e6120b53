/*
 * Drives a UI Image from data states: a sprite, a texture, a colour, or a float used as the slice
 * scale. The sprite and scale set in the Inspector are applied in the awake action. Texture
 * updates become sprites unless the image uses a custom material.
 */
using Race_Hub_Scripts.Services;
using UI;
using UnityEngine;
using UnityEngine.UI;

//for image components
public class ImageWrapper : ControlWrapper
{
    [SerializeField] private Image _image;
    [SerializeField] private Sprite _sprite;
    [SerializeField] private float _spriteScale;

    private ImageWrapper()
    {
        SubscribeToDataStateChange<float>(UpdateControlWithFloatInternal);
        SubscribeToDataStateChange<Color>(UpdateControlWithColorInternal);
        SubscribeToDataStateChange<Texture2D>(UpdateControlWithTextureInternal);
        SubscribeToDataStateChange<Sprite>(UpdateControlWithSpriteInternal);

        AddAwakeAction(ControlAwake);
    }

    private void ControlAwake()
    {
        // Reapplies the serialized sprite and scale so the Inspector values are shown once the
        // object wakes.
        if (_sprite != null)
            UpdateControlWithSpriteInternal(_sprite);
        if (_spriteScale > 0.0f)
            UpdateSpriteScale();
    }

    private void UpdateControlWithFloatInternal(float value)
    {
        // Zero or negative values are ignored, so a default scale of 0 leaves the image type
        // alone.
        if (value > 0.0f)
            SetSpriteScale(value);
    }

    private void UpdateControlWithColorInternal(Color value)
    {
        _image.color = value;
    }

    private void UpdateControlWithTextureInternal(Texture2D value)
    {
        // With the default material, the texture is wrapped in a sprite covering the whole texture
        // with a centred pivot. A 256×128 texture gives Rect(0,0,256,128). A null texture clears
        // the sprite.
        if (_image.material == _image.defaultMaterial)
        {
            UpdateControlWithSpriteInternal(value == null ? null
                : Sprite.Create(value, new Rect(0.0f, 0.0f, value.width, value.height), new Vector2(0.5f, 0.5f)));
            return;
        }

        // With a custom material, the texture goes to the material and the sprite is left
        // unchanged.
        _image.material.mainTexture = value;
    }

    private void UpdateControlWithSpriteInternal(Sprite value)
    {
        _sprite = value;
        _image.sprite = value;
    }

    protected override bool SelfTest()
    {
        if (_image == null)
        {
            ErrorInformer.AddErrorMessage("ImageWrapper Selftest: ImageWrapper is missing image");
            return false;
        }

        return true;
    }

    private void SetSpriteScale(float scale)
    {
        _spriteScale = scale;
        UpdateSpriteScale();
    }

    private void UpdateSpriteScale()
    {
        if (_spriteScale > 0.0f)
        {
            // Switches to Sliced because pixelsPerUnitMultiplier only changes how sliced (and
            // tiled) images draw their borders.
            _image.type = Image.Type.Sliced;
            _image.pixelsPerUnitMultiplier = _spriteScale;
        }
    }

    //Can be used for UnityEvents
    public void SetGameObjectActive(bool state)
    {
        _image.gameObject.SetActive(state);
    }
}
