/*
 * Always gives the current local clock time in short format, whatever the game reports.
 */
using System;
using Display;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.CustomGameDataHandlers
{
    public class GameDataHandlerStringSystemTime : GameDataHandlerString
    {
        public override GameDataType DataType
        {
            get => GameDataType.String;
            // The setter ignores assignments, so DataType stays String.
            set { }
        }

        public override string GetUIFriendlyGameData()
        {
            return GetUiString();
        }

        protected override string GetUiString()
        {
            return DateTime.Now.ToShortTimeString();
        }
    }
}
