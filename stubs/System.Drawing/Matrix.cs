// Stand-in for System.Drawing.Drawing2D.Matrix of System.Drawing.Common (GDI+, Windows only).
// Called members only: a 3x2 affine matrix (GDI+ layout, points as row vectors) that rotates and translates,
// each operation prepended as GDI+ does by default.
namespace System.Drawing.Drawing2D
{
    public sealed class Matrix
    {
        private float _m11 = 1f, _m12, _m21, _m22 = 1f, _dx, _dy;

        /// <summary>Prepends a rotation by <paramref name="angle"/> degrees (clockwise on a y-down screen).</summary>
        public void Rotate(float angle)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
            Prepend(cos, sin, -sin, cos, 0f, 0f);
        }

        public void Translate(float offsetX, float offsetY)
        {
            Prepend(1f, 0f, 0f, 1f, offsetX, offsetY);
        }

        internal PointF TransformPoint(PointF p)
        {
            return new PointF(p.X * _m11 + p.Y * _m21 + _dx, p.X * _m12 + p.Y * _m22 + _dy);
        }

        // this = op * this
        private void Prepend(float m11, float m12, float m21, float m22, float dx, float dy)
        {
            float n11 = m11 * _m11 + m12 * _m21, n12 = m11 * _m12 + m12 * _m22;
            float n21 = m21 * _m11 + m22 * _m21, n22 = m21 * _m12 + m22 * _m22;
            float ndx = dx * _m11 + dy * _m21 + _dx, ndy = dx * _m12 + dy * _m22 + _dy;
            _m11 = n11; _m12 = n12; _m21 = n21; _m22 = n22; _dx = ndx; _dy = ndy;
        }
    }
}
