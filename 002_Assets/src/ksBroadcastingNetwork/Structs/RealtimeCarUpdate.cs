// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork.Structs
{
    /// <summary>
    /// One car's state from a single REALTIME_CAR_UPDATE message. A new object replaces the
    /// previous one on the matching CarInfo with each update.
    /// </summary>
    public class RealtimeCarUpdate
    {
        /// <summary>
        /// Matched against CarInfo.CarId to find the owning car.
        /// </summary>
        public int CarIndex { get; internal set; }
        public int DriverIndex { get; internal set; }
        /// <summary>
        /// Already lowered by two from the raw byte.
        /// </summary>
        public int Gear { get; internal set; }
        public float WorldPosX { get; internal set; }
        public float WorldPosY { get; internal set; }
        public float Yaw { get; internal set; }
        public CarLocationEnum CarLocation { get; internal set; }
        public int Kmh { get; internal set; }
        public int Position { get; internal set; }
        public int TrackPosition { get; internal set; }
        public float SplinePosition { get; internal set; }
        public int Laps { get; internal set; }
        public int Delta { get; internal set; }
        public LapInfo BestSessionLap { get; internal set; }
        public LapInfo LastLap { get; internal set; }
        public LapInfo CurrentLap { get; internal set; }
    }
}
