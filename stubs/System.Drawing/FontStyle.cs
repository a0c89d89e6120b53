// Stand-in for System.Drawing.FontStyle of System.Drawing.Common (GDI+, Windows only): the style flags of a font,
// with the values of the real enum, which the RaceLCD font specs (Fonts.cs) store.
namespace System.Drawing
{
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}
