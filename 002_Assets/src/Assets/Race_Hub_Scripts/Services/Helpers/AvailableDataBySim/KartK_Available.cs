/*
 * Builds per-call lookup tables that map telemetry keys, LED events and FIA flags to an
 * availability state for one sim. Each method is expression-bodied and constructs a new dictionary
 * on every call, so a caller that edits its copy does not change what later callers receive. Only
 * the telemetry table has entries; the LED and flag tables come back empty.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
        public static class KartK_Available
    {
        /// <summary>
        /// Sector 1 values and most fields are marked On, TimeLeft is SessionDepending, and sectors
        /// 2 to 4 are TrackDepending. Keys must stay unique: a repeated key in this collection
        /// initializer throws ArgumentException when the method runs, not at compile time.
        /// </summary>
        static public Dictionary<KeyShort, availableNew> GetDataDictionary() =>

        new Dictionary<KeyShort, availableNew>
        {
            { KeyShort.SPD, availableNew.On },
            { KeyShort.Gear, availableNew.On },
            { KeyShort.RPM, availableNew.On },
            { KeyShort.Pos, availableNew.On },
            { KeyShort.Sect, availableNew.On },
            { KeyShort.Laps, availableNew.On },
            { KeyShort.RPM_Bar, availableNew.On },
            { KeyShort.CurLpt, availableNew.On },
            { KeyShort.LastLpt, availableNew.On },
            { KeyShort.BestLpt, availableNew.On },
            { KeyShort.PBlpt, availableNew.On },
            { KeyShort.CurS1, availableNew.On },
            { KeyShort.LastS1, availableNew.On },
            { KeyShort.BestS1, availableNew.On },
            { KeyShort.PBS1, availableNew.On },
            { KeyShort.RaceTime, availableNew.On },
            { KeyShort.Elapsedtime, availableNew.On },
            { KeyShort.SysTime, availableNew.On },
            { KeyShort.Unit_SPD, availableNew.On },
            { KeyShort.Session, availableNew.On },
            { KeyShort.Track, availableNew.On },
            { KeyShort.LpsOnTrk, availableNew.On },
            { KeyShort.LpsInGame, availableNew.On },
            { KeyShort.Throttle_Bar, availableNew.On },
            { KeyShort.Brake_Bar, availableNew.On },
            { KeyShort.Steering_D_Bar, availableNew.On },
            { KeyShort.TimeLeft, availableNew.SessionDepending },

            //Track Depending
            { KeyShort.CurS2, availableNew.TrackDepending },
            { KeyShort.CurS3, availableNew.TrackDepending },
            { KeyShort.CurS4, availableNew.TrackDepending },

            { KeyShort.LastS2, availableNew.TrackDepending},
            { KeyShort.LastS3, availableNew.TrackDepending},
            { KeyShort.LastS4, availableNew.TrackDepending},

            { KeyShort.BestS2, availableNew.TrackDepending},
            { KeyShort.BestS3, availableNew.TrackDepending},
            { KeyShort.BestS4, availableNew.TrackDepending},

            { KeyShort.PBS2, availableNew.TrackDepending},
            { KeyShort.PBS3, availableNew.TrackDepending},
            { KeyShort.PBS4, availableNew.TrackDepending},

        };

        /// <summary>
        /// Returns an empty table, so TryGetValue gives false for every LED event, and the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        static public Dictionary<LED_EventNew, availableNew> GetLEDDictionary() =>

        new Dictionary<LED_EventNew, availableNew>
        {
        };

        /// <summary>
        /// Also empty, so no flag has an availability entry. A new instance is returned on each
        /// call.
        /// </summary>
        static public Dictionary<FIA_Flags, availableNew> GetFlagDictionary() =>
        new Dictionary<FIA_Flags, availableNew>
        {
        };
    }
}
