// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork.Structs
{
    /// <summary>
    /// Every setter is internal, so only this assembly fills drivers.
    /// </summary>
    public class DriverInfo
    {
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public string ShortName { get; internal set; }
        public byte Category { get; internal set; }
        public ushort Nationality { get; internal set; }
    }
}
