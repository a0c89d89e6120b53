/*
 * Data records for computed bar geometry, all held as System.Drawing rectangles. A bar record ties
 * a SimData.KeyShort to an isDrawn flag, a filling rectangle, frame and gap arrays, tick
 * rectangles and foreground/background lists, with separate Drawn_ lists beside them;
 * fores_and_backs carries only a foreground and background list pair.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal class BarFormat
    {
    }

    public class fores_and_backs
    {
        public List<Rectangle> Foregrounds = new List<Rectangle>();
        public List<Rectangle> Backgrounds = new List<Rectangle>();
    }
    public class bar_calculated
    {
        public SimData.KeyShort KeyShort;
        public bool isDrawn;
        public Rectangle Filling;
        /// <summary>
        /// Arrays and lists start empty rather than null, so a new record can be iterated before
        /// any geometry is filled in.
        /// </summary>
        public Rectangle[] Frames = new Rectangle[] { };
        public Rectangle[] Gaps = new Rectangle[] { };
        public List<Rectangle> Foregrounds = new List<Rectangle>();
        public List<Rectangle> Backgrounds = new List<Rectangle>();
        public List<Rectangle> Drawn_Foregrounds = new List<Rectangle>();
        public List<Rectangle> Drawn_Backgrounds = new List<Rectangle>();
        public List<Rectangle> Ticks = new Rectangle[0].ToList();
    }
    /// <summary>
    /// Same fields as bar_calculated, plus separate up/left and down/right fillings and a center
    /// line rectangle.
    /// </summary>
    public class delta_bar_calculated
    {
        public SimData.KeyShort KeyShort;
        public bool isDrawn;
        public Rectangle Filling;
        public Rectangle Up_Left_Filling;
        public Rectangle Down_Right_Filling;
        public Rectangle Center_Line;
        public Rectangle[] Frames = new Rectangle[] { };
        public Rectangle[] Gaps = new Rectangle[] { };
        public List<Rectangle> Foregrounds = new List<Rectangle>();
        public List<Rectangle> Backgrounds = new List<Rectangle>();
        public List<Rectangle> Drawn_Foregrounds = new List<Rectangle>();
        public List<Rectangle> Drawn_Backgrounds = new List<Rectangle>();
        public List<Rectangle> Ticks = new Rectangle[0].ToList();
    }
}
