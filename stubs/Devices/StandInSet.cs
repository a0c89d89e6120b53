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
            folder.Plug(new StandInBootloader(9267, 45312));
            // last: off the maker's Unity assets the program cannot make a wheel (it builds it from its PCB layout), and the
            // failure ends that USB check's making of the devices found after it
            if (wheel) folder.Plug(new StandInSteeringWheel(gamepad: true));
            return folder;
        }
    }
}
