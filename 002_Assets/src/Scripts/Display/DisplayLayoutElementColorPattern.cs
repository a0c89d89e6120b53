/*
 * Keeps a fixed or externally supplied color list. SetColorWithList stores the given list
 * reference and GetColorPattern returns it, so registration reports this list. DataUpdated is
 * empty to avoid the base error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementColorPattern : DisplayLayoutElementBase
    {
        [SerializeField]
        private List<Color> colorPattern;

        protected override void DataUpdated()
        {

        }

        protected override void Setup()
        {
        }

        public override void SetColorWithList(List<Color> color)
        {
            colorPattern = color;
        }

        public override List<Color> GetColorPattern()
        {
            return colorPattern;

        }

    }
}
