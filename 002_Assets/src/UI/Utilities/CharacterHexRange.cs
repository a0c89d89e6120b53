/*
 * Tests whether a character's code falls inside a range given as two hexadecimal strings.
 */
using Race_Hub_Scripts.Services;
using Scripts.UI.LEDConfiguration;
using System;
using UnityEngine;

namespace UI
{
    [Serializable]
    public class CharacterHexRange
    {
        [Tooltip("Hexadecimal start value, e.g. 30")]
        public string minHex = "30";

        [Tooltip("Hexadecimal end value, e.g. 39")]
        public string maxHex = "39";
        
        public bool Contains(char character)
        {
            // Both bounds are parsed on every call, and an unparsable bound makes the result
            // false.
            if (!int.TryParse(minHex, System.Globalization.NumberStyles.HexNumber, null, out int minValue))
                return false;
            if (!int.TryParse(maxHex, System.Globalization.NumberStyles.HexNumber, null, out int maxValue))
                return false;

            // The range is inclusive. The defaults "30" and "39" give 48 to 57, so a character
            // with code 53 matches.
            return character >= minValue && character <= maxValue;
        }
    }
}
