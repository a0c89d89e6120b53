// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
using System.Collections.Generic;

namespace ksBroadcastingNetwork.Structs
{
    public class CarInfo
    {
        /// <summary>
        /// CarId is fixed at construction; the other values can still change within this assembly.
        /// </summary>
        public int CarId { get; }
        public byte CarModelType { get; internal set; }
        public string TeamName { get; internal set; }
        public int RaceNumber { get; internal set; }
        public byte CupCategory { get; internal set; }
        public int CurrentDriverIndex { get; internal set; }
        public ushort Nationality { get; internal set; }
        public List<DriverInfo> Drivers { get; } = new List<DriverInfo>();
        /// <summary>
        /// This is a public field, not a property, and it stays null until something assigns it.
        /// </summary>
        public RealtimeCarUpdate carUpdate;

        public CarInfo(int carId)
        {
            CarId = carId;
        }
    }
}
