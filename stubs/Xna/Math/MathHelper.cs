// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.MathHelper (real math).
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float PiOver4 = (float)(Math.PI / 4.0);
        public const float TwoPi = (float)(Math.PI * 2.0);

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            return value < min ? min : value;
        }

        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
        public static float Max(float value1, float value2) { return value1 > value2 ? value1 : value2; }
        public static float Min(float value1, float value2) { return value1 < value2 ? value1 : value2; }
        public static float ToRadians(float degrees) { return (float)(degrees * (Math.PI / 180.0)); }

        // Result lies in -Pi..Pi (exclusive of -Pi).
        public static float WrapAngle(float angle)
        {
            double a = Math.IEEERemainder(angle, Math.PI * 2.0);
            if (a <= -Math.PI) a += Math.PI * 2.0;
            else if (a > Math.PI) a -= Math.PI * 2.0;
            return (float)a;
        }
    }
}
