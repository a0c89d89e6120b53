using Race_Hub_Scripts.MelteNo.DataObjects;

//NOTE: the steering wheel identifier as plain values, so that it fits the memory mapped file shared with SimHub
public struct SteeringWheelIdentifierMmf{

    public int DeviceType;
    public int DeviceClass;
    public int DeviceManufacturer;
    public int SteeringWheelType;
    public bool HasDisplay;
    public int WheelHardwareId;

    public SteeringWheelIdentifierMmf(RenroTorSteeringWheelIdentifier identifier)
    {
        DeviceType = (int)identifier.DeviceType;
        DeviceClass = (int)identifier.DeviceClass;
        DeviceManufacturer = (int)identifier.DeviceManufacturer;
        SteeringWheelType = (int)identifier.SteeringWheelType;
        HasDisplay = identifier.HasDisplay;
        WheelHardwareId = (int)identifier.WheelHardwareId;
    }
}
