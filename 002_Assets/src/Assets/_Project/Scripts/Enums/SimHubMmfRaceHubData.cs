using UnityEngine;

//NOTE: all hardware values are a different base, so there is no need to amplify the hardware values
public struct SimHubMmfRaceHubData{

    #region Base properties

    public int Version; // use this to determine if the format is what you expect
    public int DisplayX;
    public int DisplayY;
    public int RevLedCount;
    public int FlagLedCount;
    public SteeringWheelIdentifierMmf SteeringWheelIdentifier;
    public bool RaceHubIsReading; // use this to determine if RaceHub has read the last value sent by SimHub
    public bool DataInUseDisplay; // used to mark when the display data client is swapping
    public bool DataInUseLeds; // used to mark when the leds data client is swapping

    /// <summary>
    /// Fixed arrays keep the six offsets inline in the struct and need unsafe code.
    /// </summary>
    public unsafe fixed long BufferAddresses[6]; // offsets to the buffers

    /// <summary>
    /// Sizes are int while addresses are long, so one size tops out at int.MaxValue bytes.
    /// </summary>
    public unsafe fixed int BufferSizes[6]; // and sizes

    #endregion
}
