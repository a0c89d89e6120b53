/*
 * Parses USB and HID hardware id strings into vendor id, product id, HID collection and interface
 * number, and compares holders by those ids. An interface number counts only when both holders
 * have one.
 */
using Race_Hub_Scripts.MelteNo.DataObjects;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class PidVidHolderTests
    {
        [Fact]
        public void HardwareIdOfACollectionGivesIdsAndCollection()
        {
            var holder = new HidPidVidHolder();

            // The short hardware id form: vid_243b and pid_f101 are hex, and col02 gives
            // collection 2.
            Assert.True(holder.SetDataFromUsbDeviceId("hid\\vid_243b&pid_f101&rev_0100&col02"));
            Assert.Equal(0x243B, holder.Vid);
            Assert.Equal(0xF101, holder.Pid);
            Assert.Equal(2, holder.HidCollection);
            // Ids still match a holder built with further constructor values the parsed one never
            // got.
            Assert.True(holder.DeviceIdsEquals(new HidPidVidHolder(0x243B, 0xF101, 0x1388, 0x002, UsbRevisionType.USB2_0)));
        }

        [Fact]
        public void InterfaceNumberMustMatchWhereBothNameOne()
        {
            var wireless = new HidPidVidHolder();
            // The device path form, with '#' separators and mi_01 naming interface 1; 9267 and
            // 62464 are 0x2433 and 0xF400.
            wireless.SetDataFromUsbDeviceId("\\\\?\\hid#vid_2433&pid_f400&mi_01&col02#8&2f0c&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}");

            Assert.True(wireless.DeviceIdsEquals(new HidPidVidHolder(9267, 62464, usbNum: 1)));
            Assert.False(wireless.DeviceIdsEquals(new HidPidVidHolder(9267, 62464, usbNum: 0)));
            // No interface number on this side, so the wireless holder's interface 1 is not
            // compared.
            Assert.True(wireless.DeviceIdsEquals(new HidPidVidHolder(9267, 62464)));
        }

        [Fact]
        public void IdWithoutVendorAndProductIsRejected()
        {
            // Without vid_ and pid_ parts the parse reports failure.
            Assert.False(new HidPidVidHolder().SetDataFromUsbDeviceId("hid\\rev_0100&col01"));
        }
    }
}
