/*
 * Tints a set of foreground graphics with one of two colors depending on how bright the background
 * behind them is, keeping each graphic's own alpha. Brightness is the HSV value of a single
 * background graphic, or an alpha-weighted average over a list of backgrounds when
 * multipleBackgrounds is set and that list is non-empty. Start applies the tint once, and Update
 * reapplies it on the first frame and whenever BackgroundColorChanged reports a change.
 */
using System.Collections.Generic;
using MyBox;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI
{
    public class GraphicsAutoColorBrightness : MonoBehaviour
    {
        [SerializeField] private List<Graphic> graphics;
        
        [SerializeField] private Color colorBright = Color.white;
        [SerializeField] private Color colorDim = Color.black;
        [SerializeField] private float brightnessCutoff = .75f;
        
        [SerializeField] private bool multipleBackgrounds;
        private int multipleBackgroundsAmount;
        private int newMultipleBackgroundsAmount;
        [ConditionalField(nameof(multipleBackgrounds), true)] [SerializeField] private Graphic background;
        [ConditionalField(nameof(multipleBackgrounds), false)] [SerializeField] private List<Graphic> multipleBackground;

        /// <summary>
        /// Placeholder until Start or Update stores the real background color that later frames
        /// compare against.
        /// </summary>
        private Color lastBackgroundColor = Color.magenta;
        private bool firstFrame = true;

        private void Start()
        {
            if (multipleBackgrounds && multipleBackground.Count > 0)
            {
                UpdateAutoColorFromBackgrounds();
            }
            else if (background)
            {
                UpdateAutoColor(background.color);
                lastBackgroundColor = background.color;
            }
        }

        private void Update()
        {
            // firstFrame makes the first Update apply the tint even when no change is detected.
            if (firstFrame || BackgroundColorChanged())
            {
                if (multipleBackgrounds && multipleBackground.Count > 0)
                {
                    UpdateAutoColorFromBackgrounds();
                }
                else if (background)
                {
                    firstFrame = false;
                    UpdateAutoColor(background.color);
                    lastBackgroundColor = background.color;
                }
                
                firstFrame = false;
            }
        }

        private bool BackgroundColorChanged()
        {
            // In list mode a change means a different number of backgrounds that are both enabled
            // and active (activeSelf, the object's own flag only); color changes inside the list
            // are not detected here.
            if (multipleBackgrounds && multipleBackground.Count > 0)
            {
                newMultipleBackgroundsAmount = 0;

                foreach (Graphic multiBackground in multipleBackground)
                {
                    if (multiBackground.enabled && multiBackground.gameObject.activeSelf)
                    {
                        newMultipleBackgroundsAmount++;
                    }
                }
                
                return newMultipleBackgroundsAmount != multipleBackgroundsAmount;
            }
            
            // Single mode compares the full RGBA color with the last applied one; a missing
            // background reports no change.
            return background && background.color != lastBackgroundColor;
        }
        
        public void UpdateAutoColor(Color color)
        {
            Color.RGBToHSV(color, out float h, out float s, out float value);
            CheckIsBrightAndSetColor(value);
        }

        public void UpdateAutoColorFromBackgrounds()
        {
            List<float> backgroundValues = new List<float>();
            List<float> backgroundAlphas = new List<float>();

            foreach (Graphic multipleBackground in multipleBackground)
            {
                if (multipleBackground.gameObject.activeSelf && multipleBackground.enabled)
                {
                    Color.RGBToHSV(multipleBackground.color, out float h, out float s, out float value);
                    
                    backgroundValues.Add(value);
                    backgroundAlphas.Add(multipleBackground.color.a);
                }
            }

            float weightedValueSum = 0;

            for (int i = 0; i < backgroundValues.Count; i++)
            {
                weightedValueSum += backgroundValues[i] * backgroundAlphas[i];
            }

            // Divides by the number of counted backgrounds, not by the sum of alphas: values 1.0
            // at alpha 1 and 0.2 at alpha 0.5 give (1 + 0.1) / 2 = 0.55. With none active this is
            // 0/0, NaN, which fails the cutoff test and selects colorDim.
            weightedValueSum /= backgroundValues.Count;
            
            CheckIsBrightAndSetColor(weightedValueSum);
        }

        private void CheckIsBrightAndSetColor(float v)
        {
            // A value under the cutoff means a dark background, which gets colorBright: with the
            // default 0.75, a background value of 0.55 yields white.
            bool isBright = v < brightnessCutoff;

            Color c = isBright ? colorBright : colorDim;
            
            foreach (Graphic graphic in graphics)
            {
                if (graphic == null)
                {
                    continue;
                }
                
                // Only RGB is replaced; each graphic keeps its current alpha.
                graphic.color = new Color(c.r, c.g, c.b, graphic.color.a);
            }
        }
    }
}
