/*
 * Drives the tiling and offset of a material's main texture from float data. GetInput averages all
 * data identifiers, normalises the result and optionally inverts it. ApplyInputToTexture then uses
 * that value to interpolate between the min and max tile and offset vectors. Setup fetches the
 * renderer's material and, unless dontSetColor is set, applies a display style colour to it.
 */
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementTexture : DisplayLayoutElementBase
    {
        [SerializeField] private Renderer renderer;
        [SerializeField] private bool invertInput;
        [SerializeField] private Vector2 MinTile = Vector2.zero;
        [SerializeField] private Vector2 MaxTile = Vector2.up;
        [SerializeField] private Vector2 MinOffset = Vector2.zero;
        [SerializeField] private Vector2 MaxOffset = Vector2.zero;
        [SerializeField] private float inputNormalizedMin = 0.0f;
        [SerializeField] private float inputNormalizedMax = 1.0f;
        [SerializeField] private bool dontSetColor;
        [ConditionalField(nameof(dontSetColor), true)]
        [SerializeField] private ColorStyleNamesDisplay color;

        private Vector2 currentTile = Vector2.zero;
        private Vector2 currentOffset = Vector2.zero;
        
        private float dataInput;

        private Material material;

        protected override void DataUpdated()
        {
            GetInput();
            ApplyInputToTexture();
        }

        protected override void Setup()
        {
            if (renderer == null)
            {
                renderer = GetComponent<Renderer>();
                if (renderer == null)
                {
                    Debug.LogError($"{nameof(DisplayLayoutElementTexture)} - No render element found, disabling gameObject");
                    gameObject.SetActive(false);
                }
            }

            // Renderer.material gives this renderer its own material instance, so tiling and
            // colour changes do not reach other objects that share the material.
            material = renderer.material;
            if (!dontSetColor)
            {
                SetColor(ColorStyleUtil.GetDisplayColorFromStyle(color));
            }
        }

        private void GetInput()
        {
            dataInput = 0;
            foreach (var gameDataIdentifier in data)
            {
                // Example: inputs of 0.2 and 0.6 average to 0.4 before normalisation.
                dataInput += GameDataMediator.GetGameDataFloat(gameDataIdentifier);
            }
            dataInput /= data.Count;
            dataInput = NormalizationUtil.GetNormalizedValue(dataInput, inputNormalizedMin, inputNormalizedMax, true, true);
            if (invertInput)
            {
                // Inversion makes a full input show the min tile and offset.
                dataInput = 1 - dataInput;
            }
        }

        private void ApplyInputToTexture()
        {
            // With the default MinTile (0,0) and MaxTile (0,1), an input of 0.25 gives tiling
            // (0,0.25). Vector2.Lerp clamps the factor to the range 0 to 1.
            currentTile = Vector2.Lerp(MinTile, MaxTile, dataInput);
            currentOffset = Vector2.Lerp(MinOffset, MaxOffset, dataInput);

            material.mainTextureScale = currentTile;
            material.mainTextureOffset = currentOffset;
        }

        public override void SetColor(Color color)
        {
            // Guards against calls made before Setup has fetched the material.
            if (material == null)
            {
                return;
            }
            // Sets the shader's "_Color" property.
            material.SetColor("_Color", color);
        }

        public override Color GetColor()
        {
            if (material == null)
            {
                return Color.clear;
            }
            return material.GetColor("_Color");
        }

        /// <summary>
        /// Sets the new input range for the texture <br/>
        /// The data input remains normalized so set the ranges accordingly
        /// </summary>
        public void SetMinAndMaxNormalizedInputValues(float min, float max)
        {
            inputNormalizedMin = min;
            // The new bounds take effect from the next DataUpdated.
            inputNormalizedMax = max;
        }
    }
}
