namespace Mediators.LedRendering
{
    //Where an LED color priority reads the value that makes it active
    public enum DataPriorityType
    {
        GameData,
        DeviceInput,
    }
}
