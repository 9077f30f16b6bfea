// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.BoundingBox (real math).
namespace Microsoft.Xna.Framework
{
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }
}
