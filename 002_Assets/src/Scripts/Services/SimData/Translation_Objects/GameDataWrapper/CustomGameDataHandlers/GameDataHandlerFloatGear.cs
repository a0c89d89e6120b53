/*
 * Turns the gear value into a number for display, choosing how to read it from DataType. Gear
 * strings are looked up in a label table, and any label that is not in the table reads as 0, the
 * same as neutral.
 */
using System;
using System.Collections.Generic;
using Display;
using JetBrains.Annotations;
using Race_Hub_Scripts.Services.SteeringWheel;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.CustomGameDataHandlers
{
    public class GameDataHandlerFloatGear : GameDataHandlerFloat
    {
        
        /// <summary>
        /// Declared with new rather than override, so a call made through a GameDataHandlerFloat
        /// reference runs the base method instead of this one. A DataType outside the listed cases
        /// throws.
        /// </summary>
        public new float GetUIFriendlyGameData()
        {
            var outputValue = this.DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => 0f,
                _ => throw new ArgumentOutOfRangeException()
            };

            return outputValue;
        }
        
        /// <summary>
        /// Reverse gears are negative and neutral is 0. For example "R" gives -1, and "8" gives 8.
        /// </summary>
        private readonly Dictionary<string, float> _stringToIntMap = new()
        {
            { "R2", -2f },
            { "R", -1f },
            { "N", 0f },
            { "1", 1f },
            { "2", 2f },
            { "3", 3f },
            { "4", 4f },
            { "5", 5f },
            { "6", 6f },
            { "7", 7f },
            { "8", 8f },
            { "9", 9f },
            { "10", 10f },
            { "11", 11f },
            { "12", 12f },
            { "13", 13f },
            { "14", 14f },
            { "15", 15f },
            { "16", 16f },
            { "17", 17f },
            { "18", 18f },
        };

        protected override float GetUiString()
        {
            // Unlisted strings such as "19" or "" fall back to 0 and cannot be told apart from
            // "N".
            return _stringToIntMap.GetValueOrDefault(GameDataString, 0);
        }
    }
}
