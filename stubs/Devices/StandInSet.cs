// The stand-in devices plugged in together: one of each kind the stand-in plays.
namespace RaceHub.Stubs.Devices
{
    public static class StandInSet
    {
        public static DeviceFolder PlugAll(DeviceFolder folder)
        {
            folder.Plug(new StandInSteeringWheel());
            folder.Plug(new StandInWheelbase());
            folder.Plug(new StandInPedals());
            folder.Plug(new StandInBootloader(9267, 45312));
            return folder;
        }
    }
}
