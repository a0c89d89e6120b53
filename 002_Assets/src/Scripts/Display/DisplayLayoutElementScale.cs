/*
 * Scales an object, or resizes a UI rectangle, in proportion to a single float data value. Setup
 * captures the starting local scale and, in pixel mode, the starting rect size. Each DataUpdated
 * multiplies the enabled axes of those values by the normalised data. Both methods do nothing when
 * there is no data identifier.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services;
using UnityEngine;
using MyBox;

namespace Display
{
    public class DisplayLayoutElementScale : DisplayLayoutElementBase
    {
        [SerializeField] private GameObject scaleObject;
        /// <summary>
        /// Only fetched when usePixelWidth is set.
        /// </summary>
        private RectTransform rect;
        private Vector2 rectSizeDefault;
        [SerializeField] private bool scaleX;
        [SerializeField] private bool scaleY;
        [SerializeField] private bool scaleZ;
        [SerializeField] private bool usePixelWidth;
        [SerializeField] private bool reverseData;
        [SerializeField] private float normalizationFactorMin;
        [SerializeField] private float normalizationFactorMax = 1.0f;

        private float newScaleX = 1.0f;
        private float newScaleY = 1.0f;
        private float newScaleZ = 1.0f;

        private Vector3 originalScale;
        
        /// <summary>
        /// Switched off in Setup so that only this component drives the scale.
        /// </summary>
        [SerializeField] public DisplayLayoutElementDeviceInputScale elementDeviceInputScale;
        
        /// <summary>
        /// Public copy of the last normalised value, taken after any reversal.
        /// </summary>
        public float dataValue = 0;

        protected override void DataUpdated()
        {
            if (!data.IsNullOrEmpty())
            {
                float normalizedData = NormalizationUtil.GetNormalizedValue(GameDataMediator.GetGameDataFloat(data[0]), normalizationFactorMin, normalizationFactorMax, true, false);
            
                if (reverseData)
                {
                    // Reversal turns 0.2 into 0.8, so a rising data value shrinks the object.
                    normalizedData = 1.0f - normalizedData;
                }
            
                // Axes that are not enabled go back to a factor of 1, not to their starting scale.
                newScaleX = 1.0f;
                newScaleY = 1.0f;
                newScaleZ = 1.0f;
                dataValue = normalizedData;
                if (scaleX)
                {
                    // Example: a normalised value of 0.25 with a starting x scale of 2 gives 0.5.
                    newScaleX = normalizedData * originalScale.x;
                }
                if (scaleY)
                {
                    newScaleY = normalizedData * originalScale.y;
                }
                if (scaleZ)
                {
                    newScaleZ = normalizedData * originalScale.z;
                }
                if (usePixelWidth)
                {
                    // Pixel mode uses only the X and Y factors and changes the rect size instead
                    // of the transform scale. With a starting scale of 1, a 200 by 40 rect at 0.5
                    // on X only becomes 100 by 40.
                    rect.sizeDelta = new Vector2(rectSizeDefault.x * newScaleX, rectSizeDefault.y * newScaleY);
                }
                else
                {
                    scaleObject.transform.localScale = new Vector3(newScaleX, newScaleY, newScaleZ);
                }
            }
        }

        protected override void Setup()
        {
            if (!data.IsNullOrEmpty())
            {
                if (elementDeviceInputScale != null)
                {
                    elementDeviceInputScale.enabled = false;
                }
                if (scaleObject == null)
                {
                    scaleObject = gameObject;
                    if (scaleObject == null)
                    {
                        Debug.LogError($"{nameof(DisplayLayoutElementScale)}- No scale element found, disabling gameObject");
                        gameObject.SetActive(false);
                    }
                }
                if (rect == null)
                {
                    if (usePixelWidth)
                    {
                        rect = scaleObject.GetComponent<RectTransform>();
                        rectSizeDefault = new Vector2(rect.rect.width, rect.rect.height);
                        // Setting both anchors to the same corner makes sizeDelta equal the rect's
                        // width and height.
                        rect.anchorMin = new Vector2(0, 1);
                        rect.anchorMax = new Vector2(0, 1);
                    }
                }
                // Captured once and used as the base for every later scale, so scaling never
                // builds up between updates.
                originalScale = scaleObject.transform.localScale;
            }
        }
    }
}
