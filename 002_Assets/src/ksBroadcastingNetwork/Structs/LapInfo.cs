// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
using System.Collections.Generic;

namespace ksBroadcastingNetwork.Structs
{
    public class LapInfo
    {
        /// <summary>
        /// Nullable, so a lap can exist without a time; check HasValue before use.
        /// </summary>
        public int? LaptimeMS { get; internal set; }
        public List<int?> Splits { get; } = new List<int?>();
        public ushort CarIndex { get; internal set; }
        public ushort DriverIndex { get; internal set; }
        public bool IsInvalid { get; internal set; }
        public bool IsValidForBest { get; internal set; }
    }
}
