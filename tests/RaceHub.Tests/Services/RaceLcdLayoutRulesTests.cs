/*
 * Runs LayoutFunctions.CheckFonts on layouts built in memory against a table of card fonts keyed
 * by font number. The first test shows a widget's font number replaced by the number of the card
 * font with the same specs, an unmatched font ending up as 2, and only matched fonts listed as
 * used. The second shows digit widgets cut to whole 16 px digits at the 480 px screen edges, or
 * dropped when no digit fits.
 */
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.Services
{
    public class RaceLcdLayoutRulesTests
    {
        /// <summary>
        /// Built apart from card font 3 but with the same values, so the check finds font 3 by
        /// those values.
        /// </summary>
        private static readonly CFSpecs_2 Arial = new CFSpecs_2 { Name = "Arial", WinSize = 12, BMPwidth = 16, BMPheight = 24, TypeFlags = typeFlags.Monospaced };

        private static Dictionary<int, customFont> CardFonts() => new Dictionary<int, customFont>
        {
            [2] = new customFont { fileName = "", specs = new CFSpecs_2 { Name = "Microsoft Sans Serif", WinSize = 10, BMPwidth = 12, BMPheight = 16 } },
            [3] = new customFont { fileName = "font3", specs = new CFSpecs_2 { Name = "Arial", WinSize = 12, BMPwidth = 16, BMPheight = 24, TypeFlags = typeFlags.Monospaced } },
        };

        /// <summary>
        /// Each digit is 16 px wide, the font's bitmap width. Ypos -3 lies above the screen, and
        /// the default font number 9 is no card font, so the check must correct both.
        /// </summary>
        private static Widget Digits(int x, int digits, CFSpecs_2 font, int fontNumber = 9) =>
            new Widget { Xpos = x, Ypos = -3, W_Multiplier = 1, H_Multiplier = 1, Digits = digits, Width = 16 * digits, Font = fontNumber, Info_Font = font };

        [Fact]
        public void CheckFonts_NumbersWidgetsByTheCardsFontsAndListsTheUsedOnes()
        {
            var unknown = new CFSpecs_2 { Name = "Comic", WinSize = 9, BMPwidth = 8, BMPheight = 8 };
            var layout = new Layout { ID = 4, Widgets = { Digits(100, 4, Arial), Digits(200, 2, unknown, 3) } };

            LayoutFunctions.CheckFonts(layout, CardFonts());

            // The Arial widget gets card font 3, the unmatched Comic widget gets 2 although it was
            // given 3.
            Assert.Equal(new[] { 3, 2 }, layout.Widgets.Select(w => w.Font));
            Assert.Equal(new List<int> { 3 }, layout.UsedFonts);
            Assert.All(layout.Widgets, w => Assert.Equal(0, w.Ypos));
        }

        [Fact]
        public void CheckFonts_CutsMonospacedDigitsToTheScreenOrDropsTheWidget()
        {
            Widget leftCut = Digits(-20, 5, Arial), rightCut = Digits(440, 4, Arial);
            var layout = new Layout { ID = 4, Widgets = { leftCut, rightCut, Digits(470, 4, Arial), Digits(-100, 3, Arial) } };

            // Traced: -20 with 5 digits needs two 16 px digits cut to start at 12, leaving 3
            // digits and 48 px. 440 with 4 digits ends at 504, and 3 digits would still end at
            // 488, so 2 digits ending at 472 remain. 470 ends at 486 even with one digit, and -100
            // with 3 digits ends at -52, so both are dropped.
            LayoutFunctions.CheckFonts(layout, CardFonts());

            Assert.Equal(new[] { leftCut, rightCut }, layout.Widgets);
            Assert.Equal((12, 3, 48), (leftCut.Xpos, leftCut.Digits, leftCut.Width));   // two 16 px digits off the left edge
            Assert.Equal((440, 2, 32), (rightCut.Xpos, rightCut.Digits, rightCut.Width)); // 480 px wide screen
        }
    }
}
