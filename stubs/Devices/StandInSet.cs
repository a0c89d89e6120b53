// The stand-in devices plugged in together: one of each kind the stand-in plays.
namespace RaceHub.Stubs.Devices
{
    public static class StandInSet
    {
        public static DeviceFolder PlugAll(DeviceFolder folder, bool wheel = true)
        {
            folder.Plug(new StandInWheelbase());
            folder.Plug(new StandInPedals());
            folder.Plug(new StandInHandbrake());
            folder.Plug(new StandInShifter());
            folder.Plug(new StandInBootloader(pedalSerial: "PD00011223"));
            if (wheel) folder.Plug(new StandInSteeringWheel(gamepad: true));
            return folder;
        }
    }
}
