/*
 * Parses a font's .dat text into its specs and matches it against a raw .gci file entry. The parse
 * yields name, window size, bitmap size, type flags and the byte address of the gci. The match
 * needs that address divided by 512 to equal the gci's sector offset, and the sizes to agree. A
 * .dat of another version letter, or one without the leading quote, gives null.
 */
using System.Text;
using Race_Hub_Scripts.Services.IXNENOR;
using Xunit;

namespace RaceHub.Tests.Services
{
    public class RaceLcdFontTests
    {
        // Font_x.dat: "Name|WinSize_WxH_Style+Type_A|offset words (low word first)
        private static readonly byte[] FontDat = Encoding.ASCII.GetBytes("\"Arial|12_16x24_0+1_A|0200 0001\t0000 0000   ");

        [Fact]
        public void FontDat_GivesSpecsAndTheByteAddressOfItsGci()
        {
            CFSpecs specs = FontFunctions.Get_FontSpecs(FontDat);

            Assert.Equal("Arial", specs.Name);
            Assert.Equal(12, specs.WinSize);
            Assert.Equal(16, specs.BMPwidth);
            Assert.Equal(24, specs.BMPheight);
            Assert.Equal(typeFlags.Monospaced, specs.TypeFlags);
            // The offset words "0200 0001" are joined low word first: 0x0200 | 0x0001 << 16 =
            // 0x00010200.
            Assert.Equal(0x00010200u, specs.Byte_Adress);
        }

        [Fact]
        public void FontDat_MatchesOnlyTheGciAtItsAddressAndSize()
        {
            // 0x10200 / 512 = 129, the sector at which the .dat says its gci starts, with the same
            // 16x24 size.
            var gci = new RawFile { Name = "font3", Extension = "gci", Sect_Offset = 0x10200 / 512, Width = 16, Height = 24 };
            Assert.Equal("Arial", FontFunctions.Compare_Font_GCI_2_dat_Buffer(FontDat, gci).Name);

            // One sector later the address no longer agrees, so no specs are returned.
            gci.Sect_Offset++;
            Assert.Null(FontFunctions.Compare_Font_GCI_2_dat_Buffer(FontDat, gci));
        }

        [Fact]
        public void FontDat_OfAnotherVersionIsRefused()
        {
            // The same text with version letter B instead of A is refused.
            Assert.Null(FontFunctions.Get_FontSpecs(Encoding.ASCII.GetBytes("\"Arial|12_16x24_0+1_B|0200 0001\t0000 0000")));
            // Without the leading quote the text is refused too.
            Assert.Null(FontFunctions.Get_FontSpecs(Encoding.ASCII.GetBytes("Arial|12_16x24_0+1_A|0200 0001\t0000 0000")));
        }
    }
}
