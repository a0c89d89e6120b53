using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using RaceHub.Stubs.Devices;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class RaceLcdBarRulesTests
    {
        /// <summary>The rectangles drawn on the display, once the given number has come: (3 outline or 4 filled, left, top, right,
        /// bottom, 16-bit colour).</summary>
        internal static (int, int, int, int, int, int)[] Rectangles(StandInRaceLCD lcd, int count)
        {
            (int, int, int, int, int, int)[] Drawn()
            {
                // Locked because packets can be added to the list while it is being read here.
                lock (lcd.DisplayPackets)
                    return lcd.DisplayPackets.Where(p => p[1] == 34)
                        .Select(p => ((int)p[2], p[3] << 8 | p[4], p[5] << 8 | p[6], p[7] << 8 | p[8], p[9] << 8 | p[10], p[11] << 8 | p[12])).ToArray();
            }
            // Waits at most 2 s. If fewer rectangles came, it returns those, and the assertion
            // then shows the difference.
            SpinWait.SpinUntil(() => Drawn().Length >= count, TimeSpan.FromSeconds(2));
            return Drawn();
        }

        /// <summary>
        /// 0xF800 is Col16Bit(0xF8, 0x00) as one 16-bit value, and 0xFFFF is Col16Bit(0xFF, 0xFF).
        /// </summary>
        private const int Fore = 0xF800, Back = 0x0000, Frame = 0xFFFF;

        [Theory]
        // a bar without a frame at (10, 10), 100 x 20 or 20 x 100: the filled part in the fore colour, the rest in the back colour
        [InlineData(Bar_Orientation.Horizontal, Bar_Direction.Reverse, 0.25, new[] { 4, 85, 10, 110, 30, Fore, 4, 10, 10, 85, 30, Back })]
        [InlineData(Bar_Orientation.Vertical, Bar_Direction.Forward, 0.5, new[] { 4, 10, 60, 30, 110, Fore, 4, 10, 10, 30, 60, Back })]
        [InlineData(Bar_Orientation.Horizontal, Bar_Direction.Forward, 1.5, new[] { 4, 10, 10, 110, 30, Fore })]   // more than full is full
        [InlineData(Bar_Orientation.Horizontal, Bar_Direction.Forward, -0.5, new[] { 4, 10, 10, 110, 30, Back })]  // less than empty is empty
        // a delta bar: its centre line, then from the centre to the left by the negative value
        [InlineData(Bar_Orientation.Horizontal, Bar_Direction.Delta, -0.5, new[] { 3, 60, 10, 61, 30, Frame, 4, 35, 10, 59, 30, Fore, 4, 62, 10, 110, 30, Back, 4, 10, 10, 35, 30, Back })]
        public void ABarFillsFromItsSideByItsValue(Bar_Orientation orientation, Bar_Direction direction, double value, int[] drawn)
        {
            using var usb = new RaceLcdOnUsb();
            bool horizontal = orientation == Bar_Orientation.Horizontal;
            new BarDrawingFunctions(usb.Device.sdCardService).Send_Bar_Item_NEW(new bar(KeyShort.None, 10, 10, horizontal ? 100 : 20, horizontal ? 20 : 100,
                orientation, direction, Bar_Style.None, 0, Tick_Style.None, new Col16Bit(0xF8, 0x00), new Col16Bit(0, 0), new Col16Bit(0xFF, 0xFF)), value);

            // Attributes can hold only flat arrays, so each six values become one rectangle.
            var expected = drawn.Chunk(6).Select(r => (r[0], r[1], r[2], r[3], r[4], r[5])).ToArray();
            Assert.Equal(expected, Rectangles(usb.StandIn, expected.Length));
        }
    }
}
