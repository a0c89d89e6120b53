/*
 * Models a screen layout as positioned text widgets and bars, and prepares the widgets against the
 * available custom fonts. CheckFonts visits each widget. TranslateFontNumber points the widget's
 * Font number at a dictionary entry with matching specs, font numbers above 2 are collected into
 * UsedFonts, and CheckDigits trims monospaced widgets to fit between x = 0 and x = 480, dropping
 * those that cannot fit. All of this changes the layout in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Race_Hub_Scripts.Services.SimData;
using TemporaryObjects = Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class Layout
    {
        public UInt16 ID;
        public UInt32 Timestamp;
        public int Drivers;
        /// <summary>
        /// Rebuilt by CheckFonts to hold only font numbers above 2, without duplicates, sorted
        /// ascending.
        /// </summary>
        public List<int> UsedFonts = new List<int>();
        public List<Widget> Widgets = new List<Widget>();
        public List<bar> Bars = new List<bar>();
    }
    public class Widget
    {
        public Widget()
        {

        }
        public Widget(KeyShort keyShort, int xPos, int yPos, byte col_msb, byte col_lsb, int w_multi, int h_multi, int width, int height, int digits, int font, string namefont, CFSpecs_2 info_Font)
        {
            KeyShort = keyShort;
            Xpos = xPos;
            Ypos = yPos;
            ColMsb = col_msb;
            ColLsb = col_lsb;
            W_Multiplier = w_multi;
            H_Multiplier = h_multi;
            Width = width;
            Height = height;
            Font = font;
            Digits = digits;
            NameFont = namefont;
            Info_Font = info_Font;
        }

        public KeyShort KeyShort { get; set; }
        public int Xpos { get; set; }
        public int Ypos { get; set; }
        public byte ColMsb { get; set; }
        public byte ColLsb { get; set; }
        public int W_Multiplier { get; set; }
        public int H_Multiplier { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Key into the font dictionary. Numbers of 2 and below are never listed in UsedFonts or
        /// trimmed by CheckDigits, and 2 is what TranslateFontNumber falls back to.
        /// </summary>
        public int Font { get; set; }
        public int Digits { get; set; }
        public string NameFont { get; set; }
        public CFSpecs_2 Info_Font { get; set; }
    }
    public class bar
    {
        public bar()
        {

        }
        public bar(KeyShort keyshort, int xPos, int yPos, int width, int height, Bar_Orientation orientation, Bar_Direction direction, Bar_Style style, int ticks, Tick_Style tick_style, TemporaryObjects.Col16Bit col_fore, TemporaryObjects.Col16Bit col_back, TemporaryObjects.Col16Bit col_2nd)
        {
            KeyShort = keyshort;
            Xpos = xPos;
            Ypos = yPos;
            Width = width;
            Height = height;
            Orientation = orientation;
            Direction = direction;
            Style = style;
            Col_Fore = col_fore; //Foreground Color
            Col_Back = col_back; //Background Color
            Col_2nd = col_2nd; //Background Color (2nd)
            Ticks = ticks; //Tick Constant for KeyShort
            T_Style = tick_style; //Drawstyle for ticks
        }

        public KeyShort KeyShort { get; set; }
        public int Xpos { get; set; }
        public int Ypos { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Bar_Orientation Orientation { get; set; }
        public Bar_Direction Direction { get; set; }
        public Bar_Style Style { get; set; }
        public int Ticks { get; set; }
        public Tick_Style T_Style { get; set; }
        public TemporaryObjects.Col16Bit Col_Fore { get; set; }
        public TemporaryObjects.Col16Bit Col_Back { get; set; }
        public TemporaryObjects.Col16Bit Col_2nd { get; set; }
    }
    internal static class LayoutFunctions
    {
        /// <summary>
        /// Every non-null widget needs a non-null Info_Font, because CheckDigits reads its
        /// TypeFlags directly; a null layout is ignored.
        /// </summary>
        internal static void CheckFonts(Layout layout, Dictionary<int, customFont> allFontsDict)
        {
            if (layout == null) { return; }
            layout.UsedFonts.Clear();
            // Rejected widgets are collected here and removed after the loop, since removing from
            // Widgets inside the foreach would throw InvalidOperationException.
            List<Widget> del = new List<Widget>();

            foreach (Widget wid in layout.Widgets)
            {
                if (wid != null)
                {
                    TranslateFontNumber(wid, allFontsDict);
                    if (wid.Font > 2 && !layout.UsedFonts.Contains(wid.Font))
                    {
                        layout.UsedFonts.Add(wid.Font);
                    }
                    if (CheckDigits(wid))
                    {
                        if (wid.Ypos < 0) { wid.Ypos = 0; }
                    }
                    else
                    {
                        del.Add(wid);
                    }
                }
            }
            foreach (Widget wid in del)
            {
                layout.Widgets.Remove(wid);
            }
            //Sort for Position
            layout.Widgets.Sort((x, y) => x.Ypos.CompareTo(y.Ypos));
            // This second sort sets the final order by Xpos. List<T>.Sort is not stable, so
            // widgets sharing an Xpos are not guaranteed to keep the Ypos order from the sort just
            // before.
            layout.Widgets.Sort((x, y) => x.Xpos.CompareTo(y.Xpos));

            layout.UsedFonts.Sort();
        }

        /// <summary>
        /// Keeps the current Font when that key's specs match the widget's Info_Font. Otherwise it
        /// takes the first matching key in dictionary enumeration order, and falls back to 2 when
        /// nothing matches, including when Info_Font is null, since CompareFontSpecs returns false
        /// for null.
        /// </summary>
        internal static void TranslateFontNumber(Widget widget, Dictionary<int, customFont> allFontsDict)
        {
            if (allFontsDict.ContainsKey(widget.Font))
            {
                if (FontFunctions.CompareFontSpecs(widget.Info_Font, allFontsDict[widget.Font].specs)) { return; }
            }

            foreach (KeyValuePair<int, customFont> item in allFontsDict)
            {
                if (FontFunctions.CompareFontSpecs(widget.Info_Font, item.Value.specs))
                {
                    widget.Font = item.Key;
                    return;
                }
            }
            widget.Font = 2;
        }
        /// <summary>
        /// Returns false when the widget should be dropped. Widgets that are not monospaced, use a
        /// font of 2 or below, or have no positive BMPwidth or W_Multiplier pass through unchanged
        /// with true.
        /// </summary>
        internal static bool CheckDigits(Widget widget)
        {
            if (widget == null) { return false; }

            if (widget.Info_Font.TypeFlags.HasFlag(typeFlags.Monospaced))
            {
                if (widget.Font > 2 && widget.Info_Font.BMPwidth > 0 && widget.W_Multiplier > 0)
                {
                    // Width of one character cell; for example, BMPwidth 8 and W_Multiplier 2 give
                    // 16 pixels.
                    var CharWidth = widget.Info_Font.BMPwidth * widget.W_Multiplier;

                    if (widget.Xpos < 0)
                    {
                        // Ceiling division counts the cells hanging off the left edge. Xpos -20
                        // with 16-pixel cells gives (20 + 15) / 16 = 2, so 5 digits become 3, Xpos
                        // becomes -20 + 32 = 12 and Width becomes 48.
                        int TotalChars = (Math.Abs(widget.Xpos) + CharWidth - 1) / CharWidth;
                        if (TotalChars > 0)
                        {
                            if (TotalChars < widget.Digits)
                            {
                                widget.Digits = widget.Digits - TotalChars;
                                widget.Xpos = widget.Xpos + CharWidth * TotalChars;
                                widget.Width = CharWidth * widget.Digits;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        if (widget.Xpos < 0)
                        {
                            widget.Xpos = 0;
                        }
                    }

                    // Counts whole cells that fit between Xpos and the right edge at 480. Xpos 460
                    // with 16-pixel cells gives 1, so Digits is cut to 1; an Xpos of 480 or more
                    // gives 0 or less and the widget is dropped.
                    int i = (480 - widget.Xpos) / CharWidth;
                    if (i <= 0)
                    {
                        return false;
                    }
                    else
                    {
                        if (i < widget.Digits)
                        {
                            widget.Digits = i;
                            widget.Width = CharWidth * widget.Digits;
                        }
                    }
                }

            }
            return true;
        }
    }
}
