/*
 * Formats a remaining-time value as hours, minutes and seconds. A zero time that was never set is
 * passed to CustomTimes' own formatting instead.
 */
using System;
using Display;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.CustomGameDataHandlers
{
    public class GameDataHandlerStringTimeLeft : GameDataHandlerString
    {
        protected override string GetUiTime()
        {
            CustomTimes times = GameDataTime;
            // Both conditions must hold. A time set to 0 still gives "00:00:00".
            if (times is { totalTimeInMS: 0 , isSet: false })
            {
                return maxDecimals ? GameDataTime.ToString(GetMaxDecimals(), 0) : GameDataTime.ToString();
            }
            
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(GameDataTime.totalTimeInMS);
            // 3,725,000 ms gives "01:02:05". hh is the hours part only, so 25 hours shows as
            // "01:00:00".
            return timeSpan.ToString(@"hh\:mm\:ss");
        }

    }
}
