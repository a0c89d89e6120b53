/*
 * Maps a normalized hat angle in the range 0 to 1 to a hat direction, and maps a hat direction to
 * a selector indicator. The static constructor fills DirectionMap before first use. It gives each
 * direction except None a sector of angles centred on evenly spaced points, and
 * AngleToHatDirection searches those sectors.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UI.WheelButtonSelector;

namespace Race_Hub_Scripts.Utils
{
    public static class DirectionUtil
    {
        /// <summary>
        /// Vector2.X holds the start of a sector and Y its end. A start greater than the end marks
        /// a sector that wraps past 1 back to 0.
        /// </summary>
        public static readonly Dictionary<HatDirectionType, Vector2> DirectionMap = new();

        private static readonly Dictionary<HatDirectionType, SelectorIndicatorIdentifierInput> HatToSelectorIndicatorMap
            = new() {
            { HatDirectionType.None, SelectorIndicatorIdentifierInput.NONE },
            { HatDirectionType.Up, SelectorIndicatorIdentifierInput.UP },
            { HatDirectionType.Right, SelectorIndicatorIdentifierInput.RIGHT },
            { HatDirectionType.Down, SelectorIndicatorIdentifierInput.DOWN },
            { HatDirectionType.Left, SelectorIndicatorIdentifierInput.LEFT },
            { HatDirectionType.UpRight, SelectorIndicatorIdentifierInput.UP_RIGHT },
            { HatDirectionType.DownRight, SelectorIndicatorIdentifierInput.DOWN_RIGHT },
            { HatDirectionType.DownLeft, SelectorIndicatorIdentifierInput.DOWN_LEFT },
            { HatDirectionType.UpLeft, SelectorIndicatorIdentifierInput.UP_LEFT }
        };

        static DirectionUtil()
        {
            GenerateDirectionMap();
        }

        public static HatDirectionType AngleToHatDirection(float angle)
        {
            // Input outside the range is clamped, so -0.2 is treated as 0 and 1.5 as 1.
            angle = Math.Clamp(angle, 0f, 1f);
            
            var action = HatDirectionType.None;
            // An angle on a boundary shared by two sectors goes to whichever sector comes first in
            // dictionary order. None is returned only when no sector contains the angle.
            foreach (var (direction, bounds) in DirectionMap)
            {
                if (bounds.X > bounds.Y)
                {
                    if (angle >= bounds.X && angle <= 1f || angle >= 0f && angle <= bounds.Y)
                    {
                        action = direction;
                        break;
                    }
                }
                
                if (angle >= bounds.X && angle <= bounds.Y)
                {
                    action = direction;
                    break;
                }
            }

            return action;
        }

        public static SelectorIndicatorIdentifierInput HatDirectionToSelectorIndicator(HatDirectionType hatDirection)
        {
            // Throws KeyNotFoundException for a value that is not in the map.
            return HatToSelectorIndicatorMap[hatDirection];
        }
        
        private static void GenerateDirectionMap()
        {
            var directions = new List<HatDirectionType>();
            foreach (HatDirectionType hatDirection in Enum.GetValues(typeof(HatDirectionType)))
            {
                if (hatDirection == HatDirectionType.None) continue;
                directions.Add(hatDirection);
            }

            // The step is 1 divided by the numeric value of the last direction that Enum.GetValues
            // lists, not by the number of directions. If that value is 8, range is 0.125 and
            // halfRange is 0.0625.
            var max = (int)directions[^1];
            var range = 1f / max;
            var halfRange = range / 2f;
            
            for (int i = 0; i < directions.Count; i++)
            {
                var rangeVal = i * range;
                var start = rangeVal - halfRange;
                
                // In that example the first sector's start is -0.0625 and becomes 0.9375, so it
                // wraps from 0.9375 to 0.0625. The second sector then spans 0.0625 to 0.1875.
                if (start < 0)
                {
                    start += 1;
                }
                
                var angles = new Vector2(start, rangeVal + halfRange);
                DirectionMap[directions[i]] = angles;
            }
        }
    }
}
