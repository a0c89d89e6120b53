/*
 * Draws one-sided progress bars and centre-zero delta bars on a display. Each bar widget and a
 * fractional value become rectangles, and each rectangle is sent as one 64-byte fill or outline
 * command through the SD card service. Send_Bar_Item_NEW routes a widget by its Direction; for
 * each key it first builds and caches the fixed geometry (frames, gaps, fill area, tick marks and,
 * for delta bars, two halves around a centre line), then splits the fill area into foreground and
 * background rectangles for the value, then draws. The cached objects carry state between calls:
 * after a full draw they remember what was painted, and later calls repaint only the areas that
 * switched between foreground and background, plus nearby ticks. A failed draw clears the drawn
 * flag so the next call repaints everything, and Clear drops the caches so geometry is rebuilt
 * from the widgets.
 */
using System.Collections.Generic;
using System.Drawing;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using QuavaVex.Services.RaceLCD;
using System;
using System.Threading;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    //Bar Drawing
    public class BarDrawingFunctions
    {
        /// <summary>
        /// Display link; every rectangle command goes through its SendDisplayData, which
        /// DrawRectange keeps retrying until the buffer is accepted.
        /// </summary>
        private SDCardService sdCardService;
        /// <summary>
        /// Geometry and draw state of one-sided bars, keyed by the widget's KeyShort and built once
        /// by InitializeBar; a widget whose size, style or ticks change under the same key keeps
        /// its old geometry until Clear runs.
        /// </summary>
        private Dictionary<KeyShort, bar_calculated> barDict = new Dictionary<KeyShort, bar_calculated>();
        /// <summary>
        /// Same cache for delta bars, filled by InitializeDeltaBar; a key is only looked up in the
        /// dictionary its Direction selects.
        /// </summary>
        private Dictionary<KeyShort, delta_bar_calculated> deltaBarDict = new Dictionary<KeyShort, delta_bar_calculated>();
        public BarDrawingFunctions(SDCardService sdCardServiceReference)
        {
            this.sdCardService = sdCardServiceReference;
        }

        public void Clear(){
            // Dropping both caches makes the next Send_Bar_Item_NEW for every key rebuild its
            // geometry into a new calculated object, replacing the remembered draw state.
            barDict.Clear();
            deltaBarDict.Clear();
        }

        /// <summary>
        /// Draws one bar for Tmp_Val, a fraction of the fill: one-sided bars use 0 to 1 and delta
        /// bars -1 to 1, with values outside clamped further down. Returns the draw step's result,
        /// which is false when any rectangle command was refused for bad geometry.
        /// </summary>
        public bool Send_Bar_Item_NEW(bar bar_widget,double Tmp_Val)
        {

            // Direction values of 2 or above, cast to int, select the delta path; lower values
            // take the one-sided path, where Process_Bar_Rectangles compares them with Forward and
            // Reverse.
            if ((int)bar_widget.Direction >= 2)
            {//then this is a delta bar

                if (!deltaBarDict.ContainsKey(bar_widget.KeyShort))
                {//if this delta bar isnt calculated then do so!
                    // First sight of this key: the geometry is built and stored under
                    // bar_widget.KeyShort, so the dictionary indexers on the next lines cannot
                    // miss.
                    InitializeDeltaBar(bar_widget);
                }

                // The new foreground and background lists must be set before Draw_Delta_Bar runs,
                // because it compares them with the rectangles it painted on the previous call.
                Process_Delta_Bar_Rectangles(deltaBarDict[bar_widget.KeyShort], bar_widget.Orientation, Tmp_Val);

                // The draw result is returned unchanged; false means at least one rectangle was
                // refused and the next call will repaint the whole bar.
                return Draw_Delta_Bar(deltaBarDict[bar_widget.KeyShort], bar_widget);


            }
            else
            {//then this is a normal bar

                if (!barDict.ContainsKey(bar_widget.KeyShort))
                {//if this bar isnt calculated then do so!
                    // Same lazy build for a one-sided bar, stored in barDict.
                    InitializeBar(bar_widget);
                }

                // Replaces the cached Foregrounds and Backgrounds for the new value; DrawBar then
                // either paints them all or only the difference from its Drawn_ lists.
                Process_Bar_Rectangles(barDict[bar_widget.KeyShort], bar_widget.Orientation, bar_widget.Direction, Tmp_Val);

                return DrawBar(barDict[bar_widget.KeyShort], bar_widget);

            }
        }

        //bars

        private bool Filled_Rectange(Rectangle Box, Col16Bit col)
        {
            // Solid fill of Box in col; false only when DrawRectange refuses the coordinates.
            return DrawRectange(true, Box, col);
        }

        /// <summary>
        /// Outline only, used for frame rings, gap rings and the delta centre line.
        /// </summary>
        private bool Empty_Rectange(Rectangle Box, Col16Bit col)
        {
            return DrawRectange(false, Box, col);
        }
        /// <summary>
        /// Overload taking the colour as its two raw bytes instead of a Col16Bit.
        /// </summary>
        private bool Empty_Rectange(Rectangle Box, byte MSB, byte LSB)
        {
            return DrawRectange(false, Box.X, Box.Y, Box.Right, Box.Bottom, MSB, LSB);
        }
        /// <summary>
        /// Converts the rectangle to left, top, right and bottom edges; Right and Bottom are X +
        /// Width and Y + Height, so a 10-pixel-wide box at X 5 is sent as 5 and 15.
        /// </summary>
        private bool DrawRectange(bool filled, Rectangle rectangle, Col16Bit col16Bit)
        {
            return DrawRectange(filled, rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom, col16Bit.MSB, col16Bit.LSB);
        }
        /// <summary>
        /// Builds one 64-byte command and sends it. Returns false without sending when a corner is
        /// negative or the right/bottom edge lies before the left/top one; otherwise it returns
        /// true once the buffer has been accepted, so the callers' Success flags report refused
        /// geometry, not transmission trouble.
        /// </summary>
        private bool DrawRectange(bool filled, int X, int Y, int Right, int Bottom, byte MSB, byte LSB)
        {
            bool Success = false;
            // Negative X or Y sends nothing and yields false, which the callers turn into a failed
            // draw.
            if (X < 0 || Y < 0)
            {
                return Success;
            }
            // Zero-size boxes pass (Right equal to X) and only inverted ones are refused; for
            // example a 3-pixel-wide Frame_2 bar gets padding 2 and a fill width of 3 - 4 = -1, so
            // its fill rectangles end here.
            if (Right < X || Bottom < Y)
            {
                return Success;
            }
            // BitConverter gives the int's four bytes in machine byte order; on the usual
            // little-endian machine index 0 is the lowest byte and index 1 the next, so only the
            // low 16 bits of each value are used.
            byte[] byteArray = BitConverter.GetBytes(X);
            byte[] byteArray2 = BitConverter.GetBytes(Y);
            byte[] byteArray3 = BitConverter.GetBytes(Right);
            byte[] byteArray4 = BitConverter.GetBytes(Bottom);
            // Bytes 13 to 63 are never set and stay zero, since a new byte array is
            // zero-initialised.
            byte[] Buffer = new byte[64];
            // Bytes 0 and 1 carry the same fixed values in every rectangle command.
            Buffer[0] = 2;
            Buffer[1] = 34;
            // Byte 2 selects the shape: 4 for a filled rectangle, 3 for an outline.
            if (filled)
            {
                Buffer[2] = 4;
            }
            else
            {
                Buffer[2] = 3;
            }
            // Each coordinate goes out high byte first, so X = 300 (0x012C) becomes 0x01 then
            // 0x2C; values above 65535 lose their upper bits.
            Buffer[3] = byteArray[1];
            Buffer[4] = byteArray[0];
            Buffer[5] = byteArray2[1];
            Buffer[6] = byteArray2[0];
            Buffer[7] = byteArray3[1];
            Buffer[8] = byteArray3[0];
            Buffer[9] = byteArray4[1];
            Buffer[10] = byteArray4[0];
            // The colour follows as its two bytes, high then low.
            Buffer[11] = MSB;
            Buffer[12] = LSB;
            // Blocks the calling thread, retrying every millisecond until the service accepts the
            // buffer; there is no retry limit, so a service that keeps refusing holds the caller
            // here.
            while (!sdCardService.SendDisplayData(Buffer))
            {
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// True when the string is longer than six characters and ends in "_D_Bar", compared
        /// case-sensitively; a key that is exactly "_D_Bar" gives false because of the strict
        /// length test.
        /// </summary>
        private bool is_delta_bar_item(string keyShort)
        {
            bool output = false;
            if (keyShort.Length > 6 && keyShort.Substring(keyShort.Length - 6) == "_D_Bar")
            {
                output = true;
            }
            return output;
        }
        /// <summary>
        /// Same suffix test for "_Bar" with a minimum length of five; a key ending in "_D_Bar" also
        /// ends in "_Bar", so it passes here too.
        /// </summary>
        private bool is_bar_item(string keyShort)
        {
            bool output = false;
            if (keyShort.Length > 4 && keyShort.Substring(keyShort.Length - 4) == "_Bar")
            {
                output = true;
            }
            return output;

        }

        /// <summary>
        /// Splits Rect into at most one foreground and one background for a fill fraction, with the
        /// foreground growing from the named side: West from the left, East from the right, North
        /// from the top, South from the bottom. Percent is clamped to 0..1, the fill length is
        /// rounded by Convert.ToInt16 (halves go to the even value), parts of zero length are left
        /// out, and any other Direction adds nothing to either list.
        /// </summary>
        private static fores_and_backs Get_Filling(Rectangle Rect, double Percent, Direction From_Side)
        {
            fores_and_backs This_Filling = new fores_and_backs();
            if (Percent > 1)
            {
                Percent = 1;
            }
            else if (Percent < 0)
            {
                Percent = 0;
            }
            if (From_Side == Direction.West || From_Side == Direction.East)
            {
                // Example: width 100 and Percent 0.375 give 37.5, rounded to the even 38, leaving
                // 62 pixels of background; Percent 0.004 gives 0.4, rounded to 0, so only a
                // background is produced.
                int Pixels_Filling = Convert.ToInt16(Rect.Width * Percent);
                int Pixels_Backg = Rect.Width - Pixels_Filling;
                if (From_Side == Direction.West)
                {
                    if (Pixels_Filling > 0)
                    {
                        // West: the fill starts at the left edge and the background covers the
                        // remaining pixels up to Rect.Right.
                        This_Filling.Foregrounds.Add(new Rectangle(Rect.X, Rect.Y, Pixels_Filling, Rect.Height));
                    }
                    if (Pixels_Backg > 0)
                    {
                        This_Filling.Backgrounds.Add(new Rectangle(Rect.Right - Pixels_Backg, Rect.Y, Pixels_Backg, Rect.Height));
                    }
                }
                else if (From_Side == Direction.East)
                {
                    if (Pixels_Filling > 0)
                    {
                        // East: the mirror image, with the fill anchored at the right edge and the
                        // background on the left.
                        This_Filling.Foregrounds.Add(new Rectangle(Rect.Right - Pixels_Filling, Rect.Y, Pixels_Filling, Rect.Height));
                    }
                    if (Pixels_Backg > 0)
                    {
                        This_Filling.Backgrounds.Add(new Rectangle(Rect.X, Rect.Y, Pixels_Backg, Rect.Height));
                    }
                }
            }
            else if (From_Side == Direction.North || From_Side == Direction.South)
            {
                // The vertical directions split the height in the same way.
                int Pixels_Filling = Convert.ToInt16(Rect.Height * Percent);
                int Pixels_Backg = Rect.Height - Pixels_Filling;
                if (From_Side == Direction.North)
                {
                    if (Pixels_Filling > 0)
                    {
                        // North: the fill hangs down from the top edge.
                        This_Filling.Foregrounds.Add(new Rectangle(Rect.X, Rect.Y, Rect.Width, Pixels_Filling));
                    }
                    if (Pixels_Backg > 0)
                    {
                        This_Filling.Backgrounds.Add(new Rectangle(Rect.X, Rect.Bottom - Pixels_Backg, Rect.Width, Pixels_Backg));
                    }
                }
                else if (From_Side == Direction.South)
                {
                    if (Pixels_Filling > 0)
                    {
                        // South: the fill rises from the bottom edge, so its Y moves up as Percent
                        // grows.
                        This_Filling.Foregrounds.Add(new Rectangle(Rect.X, Rect.Bottom - Pixels_Filling, Rect.Width, Pixels_Filling));
                    }
                    if (Pixels_Backg > 0)
                    {
                        This_Filling.Backgrounds.Add(new Rectangle(Rect.X, Rect.Y, Rect.Width, Pixels_Backg));
                    }
                }
            }
            return This_Filling;
        }


        /// <summary>
        /// Computes the fill of a centre-zero bar: negative values fill the left half (horizontal)
        /// or lower half (vertical), positive values the right or upper half, always growing
        /// outward from the centre line, while the other half becomes one whole background. The
        /// magnitude is clamped to 1 and the result replaces Bar_Item.Foregrounds and Backgrounds
        /// with new lists.
        /// </summary>
        private static void Process_Delta_Bar_Rectangles(delta_bar_calculated Bar_Item, Bar_Orientation Orientation, double Percent_multiplier)
        {
            fores_and_backs Current_Rectangles = new fores_and_backs();
            List<Rectangle> new_foregrounds = new List<Rectangle>(0);
            List<Rectangle> new_backgrounds = new List<Rectangle>(0);

            // Clamped to -1..1; NaN fails every comparison here and below and ends in the zero
            // branch, which draws both halves as background.
            if (Percent_multiplier > 1)
            {
                Percent_multiplier = 1;
            }
            else if (Percent_multiplier < -1)
            {
                Percent_multiplier = -1;
            }

            // Example for a horizontal bar: -0.5 becomes 0.5 and fills the half of Up_Left that
            // lies next to the centre line.
            if (Percent_multiplier < 0)
            {
                Percent_multiplier = -Percent_multiplier;
                if (Orientation == Bar_Orientation.Horizontal)
                {
                    // East anchors the fill at Up_Left's right edge, the one nearest the centre
                    // line, so the bar grows leftward.
                    Current_Rectangles = Get_Filling(Bar_Item.Up_Left_Filling, Percent_multiplier, Direction.East);

                    new_backgrounds.Add(new Rectangle(
                           Bar_Item.Down_Right_Filling.X,
                           Bar_Item.Down_Right_Filling.Y,
                           Bar_Item.Down_Right_Filling.Width,
                           Bar_Item.Down_Right_Filling.Height
                        ));
                }
                else if (Orientation == Bar_Orientation.Vertical)
                {
                    // Negative vertical values fill the lower half from its top edge, which
                    // borders the centre line, so the bar grows downward.
                    Current_Rectangles = Get_Filling(Bar_Item.Down_Right_Filling, Percent_multiplier, Direction.North);

                    new_backgrounds.Add(new Rectangle(
                           Bar_Item.Up_Left_Filling.X,
                           Bar_Item.Up_Left_Filling.Y,
                           Bar_Item.Up_Left_Filling.Width,
                           Bar_Item.Up_Left_Filling.Height
                        ));
                }
            }
            else if (Percent_multiplier > 0)
            {

                if (Orientation == Bar_Orientation.Horizontal)
                {
                    // Positive horizontal values fill Down_Right from its left edge, beside the
                    // centre line, so the bar grows rightward.
                    Current_Rectangles = Get_Filling(Bar_Item.Down_Right_Filling, Percent_multiplier, Direction.West);

                    new_backgrounds.Add(new Rectangle(
                           Bar_Item.Up_Left_Filling.X,
                           Bar_Item.Up_Left_Filling.Y,
                           Bar_Item.Up_Left_Filling.Width,
                           Bar_Item.Up_Left_Filling.Height
                        ));

                }
                else if (Orientation == Bar_Orientation.Vertical)
                {
                    // Positive vertical values fill Up_Left from its bottom edge, so the bar grows
                    // upward from the centre.
                    Current_Rectangles = Get_Filling(Bar_Item.Up_Left_Filling, Percent_multiplier, Direction.South);

                    new_backgrounds.Add(new Rectangle(
                           Bar_Item.Down_Right_Filling.X,
                           Bar_Item.Down_Right_Filling.Y,
                           Bar_Item.Down_Right_Filling.Width,
                           Bar_Item.Down_Right_Filling.Height
                        ));

                }
            }
            else
            {
                // Exactly zero: both halves become background and no foreground is produced.
                new_backgrounds.Add(new Rectangle(
                           Bar_Item.Up_Left_Filling.X,
                           Bar_Item.Up_Left_Filling.Y,
                           Bar_Item.Up_Left_Filling.Width,
                           Bar_Item.Up_Left_Filling.Height
                        ));
                new_backgrounds.Add(new Rectangle(
                           Bar_Item.Down_Right_Filling.X,
                           Bar_Item.Down_Right_Filling.Y,
                           Bar_Item.Down_Right_Filling.Width,
                           Bar_Item.Down_Right_Filling.Height
                        ));
            }


            // Merges the half-bar split with the whole-half background chosen above; in the zero
            // branch Current_Rectangles keeps the instance created at the start of the method.
            foreach (Rectangle item in Current_Rectangles.Foregrounds)
            {
                new_foregrounds.Add(item);
            }
            foreach (Rectangle item in Current_Rectangles.Backgrounds)
            {
                new_backgrounds.Add(item);
            }

            // The previous value's rectangles now survive only in the Drawn_ lists, which
            // Draw_Delta_Bar compares against these.
            Bar_Item.Foregrounds = new_foregrounds;
            Bar_Item.Backgrounds = new_backgrounds;

        }
        /// <summary>
        /// Computes the fill of a one-sided bar inside Bar_Item.Filling: horizontal bars fill from
        /// the left, or from the right when B_irection is Reverse; vertical bars fill from the
        /// bottom for Forward and from the top for Reverse. The value is clamped to 0..1 and the
        /// result replaces the cached Foregrounds and Backgrounds.
        /// </summary>
        private static void Process_Bar_Rectangles(bar_calculated Bar_Item, Bar_Orientation Orientation, Bar_Direction B_irection, double Percent_multiplier)
        {
            fores_and_backs Current_Rectangles = new fores_and_backs();
            List<Rectangle> new_foregrounds = new List<Rectangle>(0);
            List<Rectangle> new_backgrounds = new List<Rectangle>(0);

            // NaN fails every comparison here and falls into the all-background branch, the same
            // as 0.
            if (Percent_multiplier > 1)
            {
                Percent_multiplier = 1;
            }
            else if (Percent_multiplier < 0)
            {
                Percent_multiplier = 0;
            }

            // West is the default, so a vertical bar whose B_irection is neither Forward nor
            // Reverse falls through to a left-to-right fill.
            Direction Dir = Direction.West;

            if (Percent_multiplier > 0)
            {
                if (Orientation == Bar_Orientation.Horizontal)
                { //West->East (left to right) (when forward, else opposite)
                    if (B_irection == Bar_Direction.Reverse)
                    {
                        Dir = Direction.East;
                    }
                    // Example: a fill area 32 wide at 0.5 gives a 16-pixel foreground on the left
                    // and a 16-pixel background on the right.
                    Current_Rectangles = Get_Filling(Bar_Item.Filling, Percent_multiplier, Dir);

                }
                else if (Orientation == Bar_Orientation.Vertical)
                {
                    if (B_irection == Bar_Direction.Forward)
                    {
                        Dir = Direction.South;
                    }
                    else if (B_irection == Bar_Direction.Reverse)
                    {
                        Dir = Direction.North;
                    }
                    Current_Rectangles = Get_Filling(Bar_Item.Filling, Percent_multiplier, Dir);

                }
            }
            else
            {
                // A value of 0, or anything negative before clamping, makes the whole fill area
                // background.
                new_backgrounds.Add(new Rectangle(
                           Bar_Item.Filling.X,
                           Bar_Item.Filling.Y,
                           Bar_Item.Filling.Width,
                           Bar_Item.Filling.Height
                        ));
            }
            // Gathers Get_Filling's output; in the zero branch Current_Rectangles keeps the
            // instance created at the start of the method.
            foreach (Rectangle item in Current_Rectangles.Foregrounds)
            {
                new_foregrounds.Add(item);
            }
            foreach (Rectangle item in Current_Rectangles.Backgrounds)
            {
                new_backgrounds.Add(item);
            }

            // Assigned as new lists; DrawBar's incremental path compares them against the Drawn_
            // lists from the previous draw.
            Bar_Item.Foregrounds = new_foregrounds;
            Bar_Item.Backgrounds = new_backgrounds;

        }
        //For bar
        private static Rectangle[] Get_Bar_Rectangles(bar bar_widget, int Percent_val)
        {
            // Computes a filled and an empty rectangle from the raw widget bounds, without frames
            // or padding, for an integer percent: horizontal bars fill from the left, vertical
            // ones from the bottom. Percent is clamped to 0..100 and the pixel length is truncated
            // by integer division.
            Rectangle Filled;
            Filled = default(Rectangle);
            Rectangle Empty;
            Empty = default(Rectangle);

            if (Percent_val > 100)
            {
                Percent_val = 100;
            }
            else if (Percent_val < 0)
            {
                Percent_val = 0;
            }
            int pixel_percent = 0;

            if (bar_widget.Orientation == Bar_Orientation.Horizontal)
            {
                // Example: width 50 at 33 percent gives 1650 / 100 = 16 pixels filled and 34
                // empty.
                pixel_percent = (bar_widget.Width * Percent_val) / 100;
                Filled = new Rectangle(bar_widget.Xpos, bar_widget.Ypos, pixel_percent, bar_widget.Height);
                Empty = new Rectangle(bar_widget.Xpos + pixel_percent, bar_widget.Ypos, bar_widget.Width - pixel_percent, bar_widget.Height);
            }
            else
            {
                pixel_percent = (bar_widget.Height * Percent_val) / 100;
                // The filled part sits at the bottom, so its Y is the bottom edge minus the filled
                // height, and the empty part takes the top.
                Filled = new Rectangle(bar_widget.Xpos, bar_widget.Ypos + bar_widget.Height - pixel_percent, bar_widget.Width, pixel_percent);
                Empty = new Rectangle(bar_widget.Xpos, bar_widget.Ypos, bar_widget.Width, bar_widget.Height - pixel_percent);
            }

            // Index 0 is the filled rectangle and index 1 the empty one; either may have zero
            // size.
            return new Rectangle[2] { Filled, Empty };

        }

        //Initialize Bars
        private void InitializeBar(bar bar_widget)
        {
            // Builds the fixed geometry of a one-sided bar (nested frame outlines, gap outlines,
            // the inner fill area and tick marks) and stores it in barDict under the widget's key.
            bar_calculated This_Bar = new bar_calculated();
            This_Bar.KeyShort = bar_widget.KeyShort;

            int num_of_Frames = 0;
            int num_of_Gaps = 0;
            // Frame_2 gives two frame rings and two gap rings to bars wider and taller than 19
            // pixels, and one of each otherwise; Frame_1 gives one or two frame rings and no gap;
            // any other style gets no rings, so the fill uses the whole widget.
            if (bar_widget.Style == Bar_Style.Frame_2)
            {
                if (bar_widget.Width > 19 && bar_widget.Height > 19)    //if the bar is too small for the 2 pixel Frame, then 2 frames and 2 gaps are to big. and therefore 1 frame and 1 gap or 0 frames and 0 gaps is drawn.
                {
                    num_of_Frames = 2;
                    num_of_Gaps = 2;
                }
                else
                {
                    num_of_Frames = 1;
                    num_of_Gaps = 1;
                }
            }
            else if (bar_widget.Style == Bar_Style.Frame_1)
            {
                if (bar_widget.Width > 9 && bar_widget.Height > 9)    //if the bar is too small for the 2 pixel Frame, then only 1 pixel frame is to big. then 0 frame is drawn. The bar style Frame_1 doesnt have a gap pixeler between.
                {
                    num_of_Frames = 2;
                }
                else
                {
                    num_of_Frames = 1;
                }
            }

            // padding is the ring count on each side. Example: a 40 x 20 Frame_2 bar at (10, 10)
            // has padding 4 and Filling (14, 14, 32, 12).
            int padding = num_of_Frames + num_of_Gaps;


            // A bar too small for its padding gets a zero or negative fill size, and DrawRectange
            // later refuses the negative ones.
            This_Bar.Filling = new Rectangle(bar_widget.Xpos + padding, bar_widget.Ypos + padding, bar_widget.Width - padding * 2, bar_widget.Height - padding * 2);


            This_Bar.Frames = new Rectangle[num_of_Frames];
            This_Bar.Gaps = new Rectangle[num_of_Gaps];

            // Frame i is the widget bounds inset by i pixels; in the 40 x 20 example these are
            // (10, 10, 40, 20) and (11, 11, 38, 18).
            for (int i = 0; i < num_of_Frames; i++)
            {
                This_Bar.Frames[i] = new Rectangle(bar_widget.Xpos + i, bar_widget.Ypos + i, bar_widget.Width - i * 2, bar_widget.Height - i * 2);

            }
            // Gap i is the fill area grown by i pixels, so the gaps fill the rings between the
            // frames and the fill: (13, 13, 34, 14) and (12, 12, 36, 16) in the same example.
            for (int i = 1; i <= num_of_Gaps; i++)
            {
                This_Bar.Gaps[i - 1] = new Rectangle(This_Bar.Filling.X - i, This_Bar.Filling.Y - i, This_Bar.Filling.Width + i * 2, This_Bar.Filling.Height + i * 2);
            }
            // Ticks counts equal divisions, so Ticks - 1 marks are placed on the inner boundaries;
            // 0 or 1 gives no marks.
            if (bar_widget.Ticks > 1)
            {

                if (bar_widget.Orientation == Bar_Orientation.Horizontal)
                {
                    // Horizontal marks are one pixel wide, by default a third of the fill height
                    // tall, and distance is the fractional spacing between divisions.
                    int height = This_Bar.Filling.Height / 3;
                    double distance = This_Bar.Filling.Width / (double)bar_widget.Ticks;
                    // Center marks occupy the middle third. Example: a fill 100 x 12 at X 14 with
                    // 4 ticks gives distance 25 and height 4, with marks at X 39, 64 and 89
                    // starting 4 rows down.
                    if (bar_widget.T_Style == Tick_Style.Center|| bar_widget.T_Style == Tick_Style.Center_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            // Convert.ToInt16 rounds the fractional position to the nearest pixel,
                            // halves going to the even value, and throws OverflowException for
                            // positions outside the Int16 range.
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Filling.X + i * distance), This_Bar.Filling.Y + height, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Sides|| bar_widget.T_Style == Tick_Style.Sides_Inv)
                    {
                        // Sides marks are shorter, a fifth of the height, and come in pairs
                        // touching the top and bottom edges of the fill.
                        height = This_Bar.Filling.Height / 5;
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Filling.X + i * distance), This_Bar.Filling.Y, 1, height));
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Filling.X + i * distance), This_Bar.Filling.Bottom - height, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Left|| bar_widget.T_Style == Tick_Style.Left_Inv)
                    {
                        // Left style on a horizontal bar puts each mark against the top edge of
                        // the fill.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Filling.X + i * distance), This_Bar.Filling.Y, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Right|| bar_widget.T_Style == Tick_Style.Right_Inv)
                    {
                        // Right style puts each mark against the bottom edge of the fill.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Filling.X + i * distance), This_Bar.Filling.Bottom - height, 1, height));

                        }
                    }
                }
                else if (bar_widget.Orientation == Bar_Orientation.Vertical)
                {
                    // Vertical bars mirror this: marks are one pixel tall, a third of the fill
                    // width wide, and spaced along the height.
                    int width = This_Bar.Filling.Width / 3;
                    double distance = This_Bar.Filling.Height / (double)bar_widget.Ticks;
                    if (bar_widget.T_Style == Tick_Style.Center|| bar_widget.T_Style == Tick_Style.Center_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            // Center marks start one third in from the fill's left edge.
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Filling.X + width, Convert.ToInt16(This_Bar.Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Sides|| bar_widget.T_Style == Tick_Style.Sides_Inv)
                    {
                        // Sides marks are a fifth of the width, one against each side edge.
                        width = This_Bar.Filling.Width / 5;
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Filling.X, Convert.ToInt16(This_Bar.Filling.Y + i * distance), width, 1));
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Filling.Right - width, Convert.ToInt16(This_Bar.Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Left|| bar_widget.T_Style == Tick_Style.Left_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            // Left style marks touch the left edge of the fill.
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Filling.X, Convert.ToInt16(This_Bar.Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Right|| bar_widget.T_Style == Tick_Style.Right_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            // Right style marks end at the right edge of the fill.
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Filling.Right - width, Convert.ToInt16(This_Bar.Filling.Y + i * distance), width, 1));

                        }
                    }
                }

            }

            // Indexer assignment, so initialising a key again overwrites the entry instead of
            // throwing.
            barDict[This_Bar.KeyShort] = This_Bar;
        }


        /// <summary>
        /// Builds the geometry of a centre-zero bar: the same frames, gaps and fill area as
        /// InitializeBar, plus a one-pixel centre line and two halves of the fill on either side of
        /// it, with tick marks laid out in each half; the result goes into deltaBarDict under the
        /// widget's key.
        /// </summary>
        private void InitializeDeltaBar(bar bar_widget)
        {
            delta_bar_calculated This_Bar = new delta_bar_calculated();
            This_Bar.KeyShort = bar_widget.KeyShort;

            int num_of_Frames = 0;
            int num_of_Gaps = 0;
            // Ring counts follow the same size thresholds as in InitializeBar.
            if (bar_widget.Style == Bar_Style.Frame_2)
            {
                if (bar_widget.Width > 19 && bar_widget.Height > 19)    //if the bar is too small for the 2 pixel Frame, then 2 frames and 2 gaps are to big. and therefore 1 frame and 1 gap or 0 frames and 0 gaps is drawn.
                {
                    num_of_Frames = 2;
                    num_of_Gaps = 2;
                }
                else
                {
                    num_of_Frames = 1;
                    num_of_Gaps = 1;
                }
            }
            else if (bar_widget.Style == Bar_Style.Frame_1)
            {
                if (bar_widget.Width > 9 && bar_widget.Height > 9)    //if the bar is too small for the 2 pixel Frame, then only 1 pixel frame is to big. then 0 frame is drawn. The bar style Frame_1 doesnt have a gap pixeler between.
                {
                    num_of_Frames = 2;
                }
                else
                {
                    num_of_Frames = 1;
                }
            }

            int padding = num_of_Frames + num_of_Gaps;



            This_Bar.Filling = new Rectangle(
                bar_widget.Xpos + padding,
                bar_widget.Ypos + padding,
                bar_widget.Width - padding * 2,
                bar_widget.Height - padding * 2);

            if (bar_widget.Orientation == Bar_Orientation.Horizontal)
            {
                // Example: Filling (14, 14, 32, 12) gives Half_Width 16 and a centre line at X 30.
                int Half_Width = This_Bar.Filling.Width / 2;

                // The centre line spans the widget's full height, crossing the frames and gaps,
                // not only the fill.
                This_Bar.Center_Line = new Rectangle(
                    This_Bar.Filling.X + Half_Width,
                    bar_widget.Ypos,
                    1,
                    bar_widget.Height);

                // Up_Left is one pixel narrower than Half_Width, covering X 14 to 28 in the
                // example and leaving column 29 free before the centre line.
                This_Bar.Up_Left_Filling = new Rectangle(
                        This_Bar.Filling.X,
                        This_Bar.Filling.Y,
                        (Half_Width - 1),
                        This_Bar.Filling.Height);

                // Down_Right starts two pixels past the centre offset, at X 32, leaving column 31
                // free; its width of Half_Width - 2 = 14 ends it at the fill's right edge 46,
                // while an odd fill width such as 33 leaves the last column unused.
                This_Bar.Down_Right_Filling = new Rectangle(
                        This_Bar.Filling.X + Half_Width + 2,
                        This_Bar.Filling.Y,
                        (Half_Width - 2),
                        This_Bar.Filling.Height);

            }
            else if (bar_widget.Orientation == Bar_Orientation.Vertical)
            {
                // Vertical bars split the height the same way: Up_Left is the top half, Down_Right
                // the bottom, and the centre line is a full-width row with one free row on each
                // side.
                int Half_Height = This_Bar.Filling.Height / 2;

                This_Bar.Center_Line = new Rectangle(
                    bar_widget.Xpos,
                    This_Bar.Filling.Y + Half_Height,
                    bar_widget.Width,
                    1
                    );

                This_Bar.Up_Left_Filling = new Rectangle(
                        This_Bar.Filling.X,
                        This_Bar.Filling.Y,
                        This_Bar.Filling.Width,
                        (Half_Height - 1));

                This_Bar.Down_Right_Filling = new Rectangle(
                        This_Bar.Filling.X,
                        This_Bar.Filling.Y + Half_Height + 2,
                        This_Bar.Filling.Width,
                        (Half_Height - 2));
            }


            // Frames and gaps are built exactly as for one-sided bars.
            This_Bar.Frames = new Rectangle[num_of_Frames];
            This_Bar.Gaps = new Rectangle[num_of_Gaps];

            for (int i = 0; i < num_of_Frames; i++)
            {
                This_Bar.Frames[i] = new Rectangle(bar_widget.Xpos + i, bar_widget.Ypos + i, bar_widget.Width - i * 2, bar_widget.Height - i * 2);

            }
            for (int i = 1; i <= num_of_Gaps; i++)
            {
                This_Bar.Gaps[i - 1] = new Rectangle(This_Bar.Filling.X - i, This_Bar.Filling.Y - i, This_Bar.Filling.Width + i * 2, This_Bar.Filling.Height + i * 2);
            }
            // Marks are laid out separately in each half, Ticks - 1 per half.
            if (bar_widget.Ticks > 1)
            {

                if (bar_widget.Orientation == Bar_Orientation.Horizontal)
                {
                    int height = This_Bar.Filling.Height / 3;
                    // The spacing comes from Up_Left and is reused for Down_Right, which is one
                    // pixel narrower. Example: Up_Left 15 wide at X 14 with 3 ticks gives distance
                    // 5, with marks at 19 and 24 on the left and at 37 and 42 on the right.
                    double distance = This_Bar.Up_Left_Filling.Width / (double)bar_widget.Ticks;
                    if (bar_widget.T_Style == Tick_Style.Center|| bar_widget.T_Style == Tick_Style.Center_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Up_Left_Filling.X + i * distance), This_Bar.Up_Left_Filling.Y + height, 1, height));

                        }
                        // The second pass repeats the pattern at the same offsets from
                        // Down_Right's left edge.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Down_Right_Filling.X + i * distance), This_Bar.Down_Right_Filling.Y + height, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Sides|| bar_widget.T_Style == Tick_Style.Sides_Inv)
                    {
                        // Sides marks again use a fifth of the fill height, in top and bottom
                        // pairs in each half.
                        height = This_Bar.Filling.Height / 5;
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Up_Left_Filling.X + i * distance), This_Bar.Up_Left_Filling.Y, 1, height));
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Up_Left_Filling.X + i * distance), This_Bar.Up_Left_Filling.Bottom - height, 1, height));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Down_Right_Filling.X + i * distance), This_Bar.Down_Right_Filling.Y, 1, height));
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Down_Right_Filling.X + i * distance), This_Bar.Down_Right_Filling.Bottom - height, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Left|| bar_widget.T_Style == Tick_Style.Left_Inv)
                    {
                        // Left style puts marks against the top edge in both halves.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Up_Left_Filling.X + i * distance), This_Bar.Up_Left_Filling.Y, 1, height));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Down_Right_Filling.X + i * distance), This_Bar.Down_Right_Filling.Y, 1, height));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Right|| bar_widget.T_Style == Tick_Style.Right_Inv)
                    {
                        // Right style puts marks against the bottom edge in both halves.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Up_Left_Filling.X + i * distance), This_Bar.Up_Left_Filling.Bottom - height, 1, height));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(Convert.ToInt16(This_Bar.Down_Right_Filling.X + i * distance), This_Bar.Down_Right_Filling.Bottom - height, 1, height));

                        }
                    }
                }
                else if (bar_widget.Orientation == Bar_Orientation.Vertical)
                {
                    // Vertical: the marks are one pixel tall and a third of the fill width wide,
                    // spaced by Up_Left's height in both halves.
                    int width = This_Bar.Filling.Width / 3;
                    double distance = This_Bar.Up_Left_Filling.Height / (double)bar_widget.Ticks;
                    if (bar_widget.T_Style == Tick_Style.Center|| bar_widget.T_Style == Tick_Style.Center_Inv)
                    {
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            // Center marks sit in the middle third of each half's width.
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Up_Left_Filling.X + width, Convert.ToInt16(This_Bar.Up_Left_Filling.Y + i * distance), width, 1));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Down_Right_Filling.X + width, Convert.ToInt16(This_Bar.Down_Right_Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Sides|| bar_widget.T_Style == Tick_Style.Sides_Inv)
                    {
                        // Sides pairs sit at the left and right edges of each half.
                        width = This_Bar.Filling.Width / 5;
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Up_Left_Filling.X, Convert.ToInt16(This_Bar.Up_Left_Filling.Y + i * distance), width, 1));
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Up_Left_Filling.Right - width, Convert.ToInt16(This_Bar.Up_Left_Filling.Y + i * distance), width, 1));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Down_Right_Filling.X, Convert.ToInt16(This_Bar.Down_Right_Filling.Y + i * distance), width, 1));
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Down_Right_Filling.Right - width, Convert.ToInt16(This_Bar.Down_Right_Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Left|| bar_widget.T_Style == Tick_Style.Left_Inv)
                    {
                        // Left style marks touch each half's left edge.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Up_Left_Filling.X, Convert.ToInt16(This_Bar.Up_Left_Filling.Y + i * distance), width, 1));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Down_Right_Filling.X, Convert.ToInt16(This_Bar.Down_Right_Filling.Y + i * distance), width, 1));

                        }
                    }
                    else if (bar_widget.T_Style == Tick_Style.Right|| bar_widget.T_Style == Tick_Style.Right_Inv)
                    {
                        // Right style marks end at each half's right edge.
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Up_Left_Filling.Right - width, Convert.ToInt16(This_Bar.Up_Left_Filling.Y + i * distance), width, 1));

                        }
                        for (int i = 1; i < bar_widget.Ticks; i++)
                        {
                            This_Bar.Ticks.Add(new Rectangle(This_Bar.Down_Right_Filling.Right - width, Convert.ToInt16(This_Bar.Down_Right_Filling.Y + i * distance), width, 1));

                        }
                    }
                }

            }

            // Overwrites any earlier entry for this key.
            deltaBarDict[This_Bar.KeyShort] = This_Bar;
        }

        //Draw styles
        private bool DrawBar(bar_calculated item, bar bar_widget)
        {
            // Paints a one-sided bar. While isDrawn is false it paints everything (frames, gaps,
            // then foregrounds and backgrounds with the ticks they cover) and records what it
            // painted; while it is true it paints only the areas that switched between foreground
            // and background since the last successful draw. isDrawn ends equal to the result, so
            // any refused rectangle makes the next call a full redraw.
            bool Success = true;
            if (!item.isDrawn)
            {
                // Frames are outlined in Col_2nd; for styles other than Frame_1 and Frame_2
                // InitializeBar built no frames, so this loop draws nothing.
                foreach (Rectangle Frame in item.Frames)
                {
                    if (bar_widget.Style == Bar_Style.Frame_1 || bar_widget.Style == Bar_Style.Frame_2)
                    {
                        if (!Empty_Rectange(Frame, bar_widget.Col_2nd))
                        {
                            Success = false;
                        }
                    }
                }
                // Gap rings are outlined in the background colour, separating the frame from the
                // fill.
                foreach (Rectangle Gap in item.Gaps)
                {
                    if (!Empty_Rectange(Gap, bar_widget.Col_Back))
                    {
                        Success = false;
                    }
                }
                //Draw the backgrounds and foregrounds (and ticks)
                bool Ticks_Inv = false;
                // The _Inv tick styles paint marks in the colour opposite to whatever lies under
                // them; the plain styles always use Col_2nd.
                if (bar_widget.T_Style == Tick_Style.Center_Inv || bar_widget.T_Style == Tick_Style.Left_Inv || bar_widget.T_Style == Tick_Style.Right_Inv || bar_widget.T_Style == Tick_Style.Sides_Inv)
                {
                    Ticks_Inv = true;
                }
                //draw foregrounds
                item.Drawn_Foregrounds.Clear();
                // Each foreground is filled and then has its ticks painted over it;
                // Drawn_Foregrounds is rebuilt from scratch to mirror what is now on screen.
                foreach (Rectangle Foreground in item.Foregrounds)
                {
                    if (!Filled_Rectange(Foreground, bar_widget.Col_Fore))
                    {
                        Success = false;
                    }
                    item.Drawn_Foregrounds.Add(Foreground);
                    //draw over ticks that overlap the foreground
                    foreach (Rectangle Tick in item.Ticks)
                    {
                        // IntersectsWith uses strict comparisons, so a tick that only touches the
                        // foreground's edge is not repainted here.
                        if (Tick.IntersectsWith(Foreground))
                        {
                            if (Ticks_Inv)
                            {
                                // On a foreground, inverted ticks take the background colour.
                                if (!Filled_Rectange(Tick, bar_widget.Col_Back))
                                {
                                    Success = false;
                                }
                            }
                            else
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                {
                                    Success = false;
                                }
                            }
                        }
                    }
                }
                //draw backgrounds
                item.Drawn_Backgrounds.Clear();
                // Backgrounds are painted after the foregrounds; a tick that overlaps both is
                // painted whole in each pass, so it ends in the colour chosen for the background.
                foreach (Rectangle Background in item.Backgrounds)
                {
                    if (!Filled_Rectange(Background, bar_widget.Col_Back))
                    {
                        Success = false;
                    }
                    item.Drawn_Backgrounds.Add(Background);
                    //draw over ticks that overlap the background
                    foreach (Rectangle Tick in item.Ticks)
                    {
                        if (Tick.IntersectsWith(Background))
                        {
                            if (Ticks_Inv)
                            {
                                // On a background, inverted ticks take the foreground colour.
                                if (!Filled_Rectange(Tick, bar_widget.Col_Fore))
                                {
                                    Success = false;
                                }
                            }
                            else
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                {
                                    Success = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //draw minimum to turn into the new bar input
                //calculate new foregrounds and new backgrounds(new between foregrounds and old backgrounds and visa versa)
                List<Rectangle> new_foregrounds = new List<Rectangle>();
                // These collect the current rectangles that become the new Drawn_ lists, but only
                // when every command in this pass succeeds.
                List<Rectangle> new_backgrounds = new List<Rectangle>();

                bool Ticks_Inv = false;
                if (bar_widget.T_Style == Tick_Style.Center_Inv || bar_widget.T_Style == Tick_Style.Left_Inv || bar_widget.T_Style == Tick_Style.Right_Inv || bar_widget.T_Style == Tick_Style.Sides_Inv)
                {
                    Ticks_Inv = true;
                }
                //draw the new bar input
                foreach (Rectangle Last_Background in item.Backgrounds)
                {
                    // Areas that are background now but were foreground at the last draw: each
                    // overlap of a current background with a drawn foreground is repainted in
                    // Col_Back.
                    foreach (Rectangle New_Foreground in item.Drawn_Foregrounds)
                    {
                        // Rectangle is a struct, so this is a copy; Intersect below shrinks the
                        // copy and leaves the cached rectangle alone.
                        Rectangle Intersecting = new Rectangle(Last_Background.Location, Last_Background.Size);
                        if (Last_Background.IntersectsWith(New_Foreground))
                        {
                            // After Intersect the copy holds only the overlap; for example, old
                            // foreground (14, 14, 16, 12) and new background (22, 14, 24, 12) give
                            // (22, 14, 8, 12).
                            Intersecting.Intersect(New_Foreground);
                            if (!Filled_Rectange(Intersecting, bar_widget.Col_Back))
                            {
                                Success = false;
                            }

                            //once again draw ticks
                            foreach (Rectangle Tick in item.Ticks)
                            {
                                //need to draw over if its 1 pixler len from the edge
                                bool is_tick_in_redraw_zone = Tick.IntersectsWith(new Rectangle(Intersecting.X - 1, Intersecting.Y - 1, Intersecting.Width + 2, Intersecting.Height + 2));
                                // The overlap is grown by one pixel on every side because
                                // IntersectsWith ignores rectangles that merely share an edge, and
                                // a tick next to the changed area is overwritten by the fill.
                                if (is_tick_in_redraw_zone)
                                {
                                    // Ticks are repainted whole, in the colour that suits a
                                    // background area.
                                    if (Ticks_Inv)
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_Fore))
                                        {
                                            Success = false;
                                        }
                                    }
                                    else
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                        {
                                            Success = false;
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Every current background is kept, whether or not it changed.
                    new_backgrounds.Add(Last_Background);
                }
                // Areas that are foreground now but were background are filled with Col_Fore.
                // Example: drawn at 0.5 with foreground X 14 to 30 and background 30 to 46, then
                // set to 0.75 with foreground 14 to 38; only the strip (30, 14, 8, 12) is sent.
                foreach (Rectangle Last_Foregrounds in item.Foregrounds)
                {
                    foreach (Rectangle New_Background in item.Drawn_Backgrounds)
                    {
                        Rectangle Intersecting = new Rectangle(Last_Foregrounds.Location, Last_Foregrounds.Size);
                        if (Last_Foregrounds.IntersectsWith(New_Background))
                        {
                            Intersecting.Intersect(New_Background);
                            if (!Filled_Rectange(Intersecting, bar_widget.Col_Fore))
                            {
                                Success = false;
                            }

                            //once again draw ticks
                            foreach (Rectangle Tick in item.Ticks)
                            {
                                //need to draw over if its 1 pixler len from the edge
                                bool is_tick_in_redraw_zone = Tick.IntersectsWith(new Rectangle(Intersecting.X - 1, Intersecting.Y - 1, Intersecting.Width + 2, Intersecting.Height + 2));
                                // Same one-pixel zone rule, with colours that suit a foreground
                                // area.
                                if (is_tick_in_redraw_zone)
                                {
                                    if (Ticks_Inv)
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_Back))
                                        {
                                            Success = false;
                                        }
                                    }
                                    else
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                        {
                                            Success = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every current foreground is kept, whether or not it changed.
                    new_foregrounds.Add(Last_Foregrounds);
                }

                // On failure the Drawn_ lists keep the last successful state and isDrawn becomes
                // false below, so the next call repaints fully.
                if (Success)
                {
                    item.Drawn_Foregrounds = new_foregrounds;
                    item.Drawn_Backgrounds = new_backgrounds;
                }

            }


            // Stores the outcome, so any failed draw, full or partial, is followed by a full
            // redraw.
            item.isDrawn = Success;
            return Success;
        }
        private bool Draw_Delta_Bar(delta_bar_calculated item, bar bar_widget)
        {
            // Paints a delta bar exactly as DrawBar paints a one-sided bar, full or incremental,
            // and adds the centre line as an extra outline on full redraws.
            bool Success = true;
            if (!item.isDrawn)
            {
                // Frame outlines in Col_2nd; only styles Frame_1 and Frame_2 have any.
                foreach (Rectangle Frame in item.Frames)
                {
                    if (bar_widget.Style == Bar_Style.Frame_1 || bar_widget.Style == Bar_Style.Frame_2)
                    {
                        if (!Empty_Rectange(Frame, bar_widget.Col_2nd))
                        {
                            Success = false;
                        }
                    }
                }
                // Gap rings are outlined in the background colour.
                foreach (Rectangle Gap in item.Gaps)
                {
                    if (!Empty_Rectange(Gap, bar_widget.Col_Back))
                    {
                        Success = false;
                    }
                }
                // The centre line is drawn only on full redraws; the incremental path never
                // touches it, since both halves stop one pixel short of it.
                if (!Empty_Rectange(item.Center_Line, bar_widget.Col_2nd))
                {
                    Success = false;
                }
                //Draw the backgrounds and foregrounds (and ticks)
                bool Ticks_Inv = false;
                // _Inv styles paint ticks opposite to the colour beneath; plain styles use
                // Col_2nd.
                if (bar_widget.T_Style == Tick_Style.Center_Inv || bar_widget.T_Style == Tick_Style.Left_Inv || bar_widget.T_Style == Tick_Style.Right_Inv || bar_widget.T_Style == Tick_Style.Sides_Inv)
                {
                    Ticks_Inv = true;
                }
                //draw foregrounds
                item.Drawn_Foregrounds.Clear();
                // Foregrounds are filled first, with their ticks painted over them, and
                // Drawn_Foregrounds is rebuilt to match.
                foreach (Rectangle Foreground in item.Foregrounds)
                {
                    if (!Filled_Rectange(Foreground, bar_widget.Col_Fore))
                    {
                        Success = false;
                    }
                    item.Drawn_Foregrounds.Add(Foreground);
                    //draw over ticks that overlap the foreground
                    foreach (Rectangle Tick in item.Ticks)
                    {
                        if (Tick.IntersectsWith(Foreground))
                        {
                            if (Ticks_Inv)
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_Back))
                                {
                                    Success = false;
                                }
                            }
                            else
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                {
                                    Success = false;
                                }
                            }
                        }
                    }
                }
                //draw backgrounds
                item.Drawn_Backgrounds.Clear();
                // Backgrounds are painted second, so a tick that overlaps both ends in the
                // background's tick colour.
                foreach (Rectangle Background in item.Backgrounds)
                {
                    if (!Filled_Rectange(Background, bar_widget.Col_Back))
                    {
                        Success = false;
                    }
                    item.Drawn_Backgrounds.Add(Background);
                    //draw over ticks that overlap the background
                    foreach (Rectangle Tick in item.Ticks)
                    {
                        if (Tick.IntersectsWith(Background))
                        {
                            if (Ticks_Inv)
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_Fore))
                                {
                                    Success = false;
                                }
                            }
                            else
                            {
                                if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                {
                                    Success = false;
                                }
                            }
                        }
                    }
                }


            }
            else
            {
                //draw minimum to turn into the new bar input
                //calculate new foregrounds and new backgrounds(new between foregrounds and old backgrounds and visa versa)
                List<Rectangle> new_foregrounds = new List<Rectangle>();
                List<Rectangle> new_backgrounds = new List<Rectangle>();

                bool Ticks_Inv = false;
                if (bar_widget.T_Style == Tick_Style.Center_Inv || bar_widget.T_Style == Tick_Style.Left_Inv || bar_widget.T_Style == Tick_Style.Right_Inv || bar_widget.T_Style == Tick_Style.Sides_Inv)
                {
                    Ticks_Inv = true;
                }
                //draw the new bar input
                foreach (Rectangle Last_Background in item.Backgrounds)
                {
                    // Each overlap of a current background with a previously drawn foreground is
                    // repainted in Col_Back.
                    foreach (Rectangle New_Foreground in item.Drawn_Foregrounds)
                    {
                        // Copy of the struct, narrowed by Intersect to the area that changed.
                        Rectangle Intersecting = new Rectangle(Last_Background.Location, Last_Background.Size);
                        if (Last_Background.IntersectsWith(New_Foreground))
                        {
                            Intersecting.Intersect(New_Foreground);
                            if (!Filled_Rectange(Intersecting, bar_widget.Col_Back))
                            {
                                Success = false;
                            }

                            //once again draw ticks
                            foreach (Rectangle Tick in item.Ticks)
                            {
                                //need to draw over if its 1 pixler len from the edge
                                bool is_tick_in_redraw_zone = Tick.IntersectsWith(new Rectangle(Intersecting.X - 1, Intersecting.Y - 1, Intersecting.Width + 2, Intersecting.Height + 2));
                                // Ticks within one pixel of the changed area are repainted whole,
                                // because IntersectsWith ignores touching edges.
                                if (is_tick_in_redraw_zone)
                                {
                                    if (Ticks_Inv)
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_Fore))
                                        {
                                            Success = false;
                                        }
                                    }
                                    else
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                        {
                                            Success = false;
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Every current background is kept for the new Drawn_Backgrounds.
                    new_backgrounds.Add(Last_Background);
                }
                // Each overlap of a current foreground with a previously drawn background is
                // filled with Col_Fore.
                foreach (Rectangle Last_Foregrounds in item.Foregrounds)
                {
                    foreach (Rectangle New_Background in item.Drawn_Backgrounds)
                    {
                        Rectangle Intersecting = new Rectangle(Last_Foregrounds.Location, Last_Foregrounds.Size);
                        if (Last_Foregrounds.IntersectsWith(New_Background))
                        {
                            Intersecting.Intersect(New_Background);
                            if (!Filled_Rectange(Intersecting, bar_widget.Col_Fore))
                            {
                                Success = false;
                            }

                            //once again draw ticks
                            foreach (Rectangle Tick in item.Ticks)
                            {
                                //need to draw over if its 1 pixler len from the edge

                                bool is_tick_in_redraw_zone = Tick.IntersectsWith(new Rectangle(Intersecting.X - 1, Intersecting.Y - 1, Intersecting.Width + 2, Intersecting.Height + 2));
                                // Same one-pixel zone rule, with colours that suit a foreground
                                // area.
                                if (is_tick_in_redraw_zone)
                                {
                                    if (Ticks_Inv)
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_Back))
                                        {
                                            Success = false;
                                        }
                                    }
                                    else
                                    {
                                        if (!Filled_Rectange(Tick, bar_widget.Col_2nd))
                                        {
                                            Success = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every current foreground is kept for the new Drawn_Foregrounds.
                    new_foregrounds.Add(Last_Foregrounds);
                }

                // The Drawn_ lists change only after a fully successful pass.
                if (Success)
                {
                    item.Drawn_Foregrounds = new_foregrounds;
                    item.Drawn_Backgrounds = new_backgrounds;
                }

            }


            // A failure leaves isDrawn false, so the next call repaints the whole delta bar,
            // centre line included.
            item.isDrawn = Success;
            return Success;
        }
    }
}
