// Stand-in for System.Drawing.Drawing2D.GraphicsPath of System.Drawing.Common (GDI+, Windows only).
// Called members only: a path of points that rectangles add to, transformed by a Matrix, with its bounds.
using System.Collections.Generic;

namespace System.Drawing.Drawing2D
{
    public sealed class GraphicsPath
    {
        private readonly List<PointF> _points = new List<PointF>();

        /// <summary>Adds the rectangle's four corners, clockwise from its top left.</summary>
        public void AddRectangle(RectangleF rect)
        {
            _points.Add(new PointF(rect.Left, rect.Top));
            _points.Add(new PointF(rect.Right, rect.Top));
            _points.Add(new PointF(rect.Right, rect.Bottom));
            _points.Add(new PointF(rect.Left, rect.Bottom));
        }

        public void Transform(Matrix matrix)
        {
            for (int i = 0; i < _points.Count; i++)
            {
                _points[i] = matrix.TransformPoint(_points[i]);
            }
        }

        /// <summary>The smallest rectangle that holds all points of the path (empty for no points).</summary>
        public RectangleF GetBounds()
        {
            if (_points.Count == 0)
            {
                return RectangleF.Empty;
            }
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (PointF p in _points)
            {
                left = Math.Min(left, p.X);
                top = Math.Min(top, p.Y);
                right = Math.Max(right, p.X);
                bottom = Math.Max(bottom, p.Y);
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }
    }
}
