// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Viewport (renderer stand-in: the back buffer's area; Project is real math).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public float AspectRatio
        {
            get { return Height == 0 ? 0f : Width / (float)Height; }
        }

        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }

        /// <summary>
        /// Returns z without mapping it through a depth range, which matches XNA only when the
        /// viewport's MinDepth is 0 and MaxDepth is 1.
        /// </summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            float x = source.X * m.M11 + source.Y * m.M21 + source.Z * m.M31 + m.M41;
            float y = source.X * m.M12 + source.Y * m.M22 + source.Z * m.M32 + m.M42;
            float z = source.X * m.M13 + source.Y * m.M23 + source.Z * m.M33 + m.M43;
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (w != 0f)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Vector3((x + 1f) * 0.5f * Width + X, (1f - y) * 0.5f * Height + Y, z);
        }
    }
}
