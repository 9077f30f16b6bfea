/*
 * Holds a 2D axis-aligned box as Min and Max corners, with helpers for its midpoint and for a
 * square around a point, and a small result type that pairs a hit flag with a world position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    public struct AABB2D
    {
        public Vector2 Min;
        public Vector2 Max;

        public AABB2D(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public Vector2 Center
        {
            get
            {
                // Midpoint of the two corners: Min (0,0) and Max (10,4) give (5,2).
                return new Vector2(Min.X + (Max.X - Min.X) * 0.5f, Min.Y + (Max.Y - Min.Y) * 0.5f);
            }
            set
            {
            }
        }

        public static AABB2D AreaAroundPoint(Vector2 Position, float Distance)
        {
            // Square with half-width Distance: (5,5) with 2 gives (3,3) to (7,7).
            return new AABB2D(new Vector2(Position.X - Distance, Position.Y - Distance), new Vector2(Position.X + Distance, Position.Y + Distance));
        }


    }

    public struct SegmentHitResult
    {
        public bool Hit;
        public Vector2 WorldPoint;

        public SegmentHitResult(bool hit, Vector2 pos)
        {
            Hit = hit;
            WorldPoint = pos;
        }

    }

}
