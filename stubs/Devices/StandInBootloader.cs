// Stand-in for a device in its bootloader: a WinUSB device with the bootloader's ids, found by the program
// through the WinUSB device list.
namespace RaceHub.Stubs.Devices
{
    public class StandInBootloader : StandInDevice
    {
        public StandInBootloader(int vid, int pid) : base(vid, pid)
        {
            AddWinUsbInterface();
        }

        protected override void HandleReport(DeviceInterface deviceInterface, byte[] report)
        {
        }
    }
}
