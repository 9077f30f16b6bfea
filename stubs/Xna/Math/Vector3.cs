// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Vector3 (real math).
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 One { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 Forward { get { return new Vector3(0f, 0f, -1f); } }
        public static Vector3 Backward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 Left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 Right { get { return new Vector3(1f, 0f, 0f); } }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        public void Normalize()
        {
            float inv = 1f / (float)Math.Sqrt(LengthSquared());
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static Vector3 Normalize(Vector3 value)
        {
            value.Normalize();
            return value;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            return (float)Math.Sqrt((value1 - value2).LengthSquared());
        }

        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return new Vector3(value1.X + (value2.X - value1.X) * amount,
                               value1.Y + (value2.Y - value1.Y) * amount,
                               value1.Z + (value2.Z - value1.Z) * amount);
        }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            Vector3 result;
            Transform(ref position, ref matrix, out result);
            return result;
        }

        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x = position.X, y = position.Y, z = position.Z;
            result = new Vector3(x * matrix.M11 + y * matrix.M21 + z * matrix.M31 + matrix.M41,
                                 x * matrix.M12 + y * matrix.M22 + z * matrix.M32 + matrix.M42,
                                 x * matrix.M13 + y * matrix.M23 + z * matrix.M33 + matrix.M43);
        }

        public static void Transform(Vector3[] sourceArray, ref Matrix matrix, Vector3[] destinationArray)
        {
            CheckArrays(sourceArray, destinationArray);
            for (int i = 0; i < sourceArray.Length; i++)
                Transform(ref sourceArray[i], ref matrix, out destinationArray[i]);
        }

        public static void TransformNormal(ref Vector3 normal, ref Matrix matrix, out Vector3 result)
        {
            float x = normal.X, y = normal.Y, z = normal.Z;
            result = new Vector3(x * matrix.M11 + y * matrix.M21 + z * matrix.M31,
                                 x * matrix.M12 + y * matrix.M22 + z * matrix.M32,
                                 x * matrix.M13 + y * matrix.M23 + z * matrix.M33);
        }

        public static void TransformNormal(Vector3[] sourceArray, ref Matrix matrix, Vector3[] destinationArray)
        {
            CheckArrays(sourceArray, destinationArray);
            for (int i = 0; i < sourceArray.Length; i++)
                TransformNormal(ref sourceArray[i], ref matrix, out destinationArray[i]);
        }

        static void CheckArrays(Vector3[] sourceArray, Vector3[] destinationArray)
        {
            if (sourceArray == null) throw new ArgumentNullException("sourceArray");
            if (destinationArray == null) throw new ArgumentNullException("destinationArray");
            if (destinationArray.Length < sourceArray.Length)
                throw new ArgumentException("The destination array is smaller than the source array.");
        }

        /// <summary>
        /// XNA's Vector3.Dot is public; here it is internal and serves only this assembly, for
        /// example CreateLookAt.
        /// </summary>
        internal static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 value) { return new Vector3(-value.X, -value.Y, -value.Z); }
        public static Vector3 operator *(Vector3 value, float scale) { return new Vector3(value.X * scale, value.Y * scale, value.Z * scale); }
        public static Vector3 operator /(Vector3 value, float divider) { return new Vector3(value.X / divider, value.Y / divider, value.Z / divider); }
    }
}
