// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.BoundingFrustum (real math, plane tests).
namespace Microsoft.Xna.Framework
{
    public class BoundingFrustum
    {
        Matrix matrix;
        // Six planes (a, b, c, d) taken from the view-projection matrix; a point p is inside a plane
        // when a*p.X + b*p.Y + c*p.Z + d >= 0. Order: left, right, bottom, top, near, far.
        readonly Vector4[] planes = new Vector4[6];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                // Clip coordinates are v * M, so clip x, y, z, w come from the columns of M.
                Vector4 cx = new Vector4(m.M11, m.M21, m.M31, m.M41);
                Vector4 cy = new Vector4(m.M12, m.M22, m.M32, m.M42);
                Vector4 cz = new Vector4(m.M13, m.M23, m.M33, m.M43);
                Vector4 cw = new Vector4(m.M14, m.M24, m.M34, m.M44);
                planes[0] = Add(cw, cx, 1f);
                planes[1] = Add(cw, cx, -1f);
                planes[2] = Add(cw, cy, 1f);
                planes[3] = Add(cw, cy, -1f);
                planes[4] = cz;
                planes[5] = Add(cw, cz, -1f);
            }
        }

        // False only when the box lies wholly on the outer side of one of the six planes.
        public bool Intersects(BoundingBox box)
        {
            foreach (Vector4 p in planes)
            {
                float x = p.X >= 0f ? box.Max.X : box.Min.X;
                float y = p.Y >= 0f ? box.Max.Y : box.Min.Y;
                float z = p.Z >= 0f ? box.Max.Z : box.Min.Z;
                if (p.X * x + p.Y * y + p.Z * z + p.W < 0f) return false;
            }
            return true;
        }

        static Vector4 Add(Vector4 a, Vector4 b, float sign)
        {
            return new Vector4(a.X + sign * b.X, a.Y + sign * b.Y, a.Z + sign * b.Z, a.W + sign * b.W);
        }
    }
}
