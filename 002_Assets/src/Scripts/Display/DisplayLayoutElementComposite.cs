/*
 * Groups several layout elements behind one registered element. State changes, override start and
 * end, and stop requests are forwarded to every child. Colors go only to children whose flag
 * allows them. The serializable DisplayLayoutElementCompositeData holds the children and the
 * composite's own color list, which Init seeds from the brightest child when empty. GetColor and
 * GetColorPattern report that list, so Setup must run Init before registration reads the pattern.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementComposite : DisplayLayoutElementBase
    {
        [SerializeField]
        private DisplayLayoutElementCompositeData compositeElements;

        protected override void Setup()
        {
            compositeElements.Init();
        }

        protected override void DataUpdated()
        {

        }

        public override void SetColor(Color color)
        {
            compositeElements.SetColor(color);
        }

        public override void SetColorWithList(List<Color> color)
        {
            compositeElements.SetColorList(color);
        }

        public override List<Color> GetColorPattern()
        {
            return compositeElements.GetColorList();
        }

        public override Color GetColor()
        {
            return compositeElements.GetColor();
        }

        protected override void StopEffect()
        {
            foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
            {
                element.StopEffectFromElementBase();
            }
        }

        /// <summary>
        /// SetStateTemp sets each child's tempState to the inverse of active. While the composite
        /// is off, a child's own SetupFromSerializables therefore no longer toggles its GameObject;
        /// while the composite is on, the child follows its stored state.
        /// </summary>
        protected override void ObjectStateChanged()
        {
            foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
            {
                element.SetStateTemp(active);
            }
        }

        /// <summary>
        /// Passing false with zero time leaves each child's timer untouched, and each child still
        /// receives OverrideStateStart from OverrideTest.
        /// </summary>
        protected override void OverrideStateEnd()
        {
            foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
            {
                element.OverrideTest(false, 0f);
            }
        }

        /// <summary>
        /// Children get the same duration, so their own timers run down alongside this element's.
        /// </summary>
        protected override void OverrideStateStart(float timeToOverride)
        {
            foreach (DisplayLayoutElementBase element in compositeElements.GetLayoutElements())
            {
                element.OverrideTest(true, timeToOverride);
            }
        }
    }

    [Serializable]
    public class DisplayLayoutElementCompositeData
    {
        /// <summary>
        /// Key is a child element and Value says whether color changes reach it; every key still
        /// receives state, stop and override calls regardless of the flag.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<DisplayLayoutElementBase, bool>> layoutElementsColorChangeAllowed;
        [SerializeField]
        private List<Color> elementColors;

        public void Init()
        {
            FindColorMostLikelyToBeElementColorIfNoneDefined();
        }

        //if no colors are defined, takes the brightest element color as the composite color
        private void FindColorMostLikelyToBeElementColorIfNoneDefined()
        {
            // Only runs for an empty list. It keeps the child color with the highest HSV value,
            // starting from black, and later equal values do not replace earlier ones. For
            // example, values 0.4 then 0.9 pick the second; no children gives black.
            if (elementColors.Count == 0)
            {
                var currentControlColor = Color.black;
                foreach (var color in layoutElementsColorChangeAllowed)
                {
                    var currentElementColor = color.Key.GetColor();
                    Color.RGBToHSV(currentElementColor, out float h1, out float s1, out float v1);
                    Color.RGBToHSV(currentControlColor, out float h2, out float s2, out float v2);
                    if (v2 < v1)
                    {
                        currentControlColor = currentElementColor;
                    }
                }
                elementColors.Add(currentControlColor);
            }
        }

        public void SetColor(Color colorToSet)
        {
            // Guarantees index 0 exists; any further entries in the list keep their old values.
            if (elementColors.Count == 0)
            {
                elementColors.Add(colorToSet);
            }
            elementColors[0] = colorToSet;

            foreach (var effect in layoutElementsColorChangeAllowed)
            {
                if (effect.Value)
                {
                    effect.Key.SetColor(elementColors[0]);
                }
            }
        }

        public void SetColorList(List<Color> colorsToSet)
        {
            // Stores the caller's list itself, so later changes to it by the caller show up in
            // GetColor and GetColorList; an empty list makes both fall back to black.
            elementColors = colorsToSet;

            foreach (var effect in layoutElementsColorChangeAllowed)
            {
                if (effect.Value)
                {
                    effect.Key.SetColorWithList(elementColors);
                }
            }
        }

        public Color GetColor()
        {
            if (elementColors.Count > 0)
            {
                return elementColors[0];
            }
            return Color.black;
        }

        public List<Color> GetColorList()
        {
            if (elementColors.Count == 0)
            {
                // Mirrors the base class default of one black entry, so callers always get at
                // least one color.
                return new List<Color>() { Color.black };
            }
            return elementColors;
        }

        public List<DisplayLayoutElementBase> GetLayoutElements()
        {
            // A new list is built on each call, so callers can modify it without affecting the
            // stored pairs.
            List<DisplayLayoutElementBase> elements = new List<DisplayLayoutElementBase>();
            foreach (var item in layoutElementsColorChangeAllowed)
            {
                elements.Add(item.Key);
            }
            return elements;
        }
    }
}
