// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Color (bytes R, G, B, A).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        byte r, g, b, a;

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public Color(float r, float g, float b, float a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        public static Color Black { get { return new Color((byte)0, (byte)0, (byte)0); } }
        public static Color White { get { return new Color((byte)255, (byte)255, (byte)255); } }
        public static Color CornflowerBlue { get { return new Color((byte)100, (byte)149, (byte)237); } }
        public static Color Gold { get { return new Color((byte)255, (byte)215, (byte)0); } }
        public static Color PowderBlue { get { return new Color((byte)176, (byte)224, (byte)230); } }

        static byte ToByte(float value)
        {
            if (float.IsNaN(value) || value <= 0f) return 0;
            if (value >= 1f) return 255;
            return (byte)Math.Round(value * 255f);
        }
    }
}
