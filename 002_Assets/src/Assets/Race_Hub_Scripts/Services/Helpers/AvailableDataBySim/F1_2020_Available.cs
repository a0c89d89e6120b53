/*
 * Describes which telemetry values, LED events and flags the F1_2020_Available source supplies,
 * each tagged with an availableNew state. Every call to any of the three static methods builds a
 * new Dictionary, so there is no shared state between them. The entries are identical to those in
 * F1_2019_Available.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class F1_2020_Available
    {
        /// <summary>
        /// Has the same twelve keys and states as F1_2019_Available, including DrsAllowed and DRS
        /// as CarDepending. The explicit empty parentheses on the constructor make no difference to
        /// the result.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            var tempDic = new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.OrigRevPercent, availableNew.On},
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On },
                { KeyShort.DrsAllowed, availableNew.CarDepending},
                { KeyShort.DRS, availableNew.CarDepending},
            };
            return tempDic;
        }

        /// <summary>
        /// Lists ten LED events, and only DRS_Allowed and DRS_Active are CarDepending. Each call
        /// returns a separate instance, so a caller editing its table does not change any other
        /// caller's table.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            var tempDic = new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.OSP, availableNew.On },
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.DRS_Allowed, availableNew.CarDepending},
                { LED_EventNew.DRS_Active, availableNew.CarDepending},
                { LED_EventNew.Car_Left, availableNew.On},
                { LED_EventNew.Car_Right, availableNew.On},
            };
            return tempDic;
        }

        /// <summary>
        /// Lists nine flag values, all On. Because the initializer uses Add, a repeated flag here
        /// would throw ArgumentException at call time rather than silently overwriting the earlier
        /// entry.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            var tempDic = new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.GreenFlag, availableNew.On },
                { FIA_Flags.BlackFlag, availableNew.On},
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On},
                { FIA_Flags.DoubleYellow, availableNew.On},
                { FIA_Flags.SafetyCar, availableNew.On},
                { FIA_Flags.VSC, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On },
            };
            return tempDic;
        }
    }
}
