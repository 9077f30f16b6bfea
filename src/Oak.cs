using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    public static class Oak
    {
        /// <summary>
        /// Returns one sine cycle per interval steps, e.g. step 25 of interval 100 gives sin(pi/2)
        /// = 1. A zero interval divides by zero in the modulo and throws.
        /// </summary>
        public static float SinScale(int currentTimeStep, int interval)
        {
            return (float)(Math.Sin(((float)(currentTimeStep % interval) / interval) * MathHelper.TwoPi));
        }

        public static void DrawCenteredText(SpriteBatch spritebatch, SpriteFont font, string text, Vector2 centerPosition, Color color)
        {
            Vector2 origin = font.MeasureString(text) * 0.5f;

            // Lifts the text by half a line plus 3 pixels so the glyphs, not the line box, sit on
            // the given centre.
            centerPosition.Y = centerPosition.Y - (font.LineSpacing * 0.5f + 3);

            // Draw the text shadow.
            spritebatch.DrawString(font, text, centerPosition + new Vector2(1, 1),
                                   new Color((byte)10,(byte)10,(byte)10, (byte)255), 0, origin, 1,
                                   SpriteEffects.None, 1);

            // Draw the text itself.
            spritebatch.DrawString(font, text, centerPosition, color, 0, origin, 1,
                                   SpriteEffects.None, 1);
        }

        public static void DrawLeftSideText(SpriteBatch spritebatch, SpriteFont font, string text, Vector2 RightTopPosition, Color color)
        {
            // Origin at the full measured width makes the given point the right edge, so the text
            // grows leftward from it.
            Vector2 origin = font.MeasureString(text);
            origin.Y = 0;

            // Draw the text shadow.
            spritebatch.DrawString(font, text, RightTopPosition + new Vector2(1, 1),
                                   new Color((byte)10, (byte)10, (byte)10, (byte)255), 0, origin, 1,
                                   SpriteEffects.None, 1);

            // Draw the text itself.
            spritebatch.DrawString(font, text, RightTopPosition, color, 0, origin, 1,
                                   SpriteEffects.None, 1);
        }

        /// <summary>
        /// Normalized unsigned float that range from 0.0f to 1.0f. Is also stored in a 4 byte float, so all 2^32 numbers can be used.
        /// </summary>
        /// <param name="value"> Normalized Unsigned Float value.</param>
        /// <returns> Converts them into a byte containing 256 numbers to represent a value 0.0f to 1.0f.</returns>
        public static byte NormalizedUnsignedFloatToByte(float value)
        {
            // Values outside 0 to 1 throw instead of wrapping when cast to byte.
            if (value < 0 || value > 1)
                throw new Exception("Out of Range (0 to 1)");

            // Truncates rather than rounds, e.g. 0.5 becomes 127, which reads back as about 0.498.
            return (byte)(value * byte.MaxValue);
        }

        /// <summary>
        /// Gets an unsigned float from a byte that represent a value 0.0f to 1.0f
        /// </summary>
        /// <param name="value"> Byte to be converted into an unsigned float.</param>
        /// <returns></returns>
        public static float ByteToNormalizedUnsignedFloat(byte value)
        {
            return (float)(value) / byte.MaxValue;
        }

        /// <summary>
        /// Normalized signed float that range from -1.0f to 1.0f. Is also stored in a 4 byte float, so all 2^32 numbers can be used.
        /// </summary>
        /// <param name="value"> Normalized signed Float value.</param>
        /// <returns> Converts them into a sbyte containing 256 numbers to represent a value -1.0f to 1.0f.</returns>
        public static sbyte NormalizedSignedFloatToSByte(float value)
        {
            // Scaled by 128, so 1.0 gives 128 and is clamped to 127; -1.0 maps exactly to -128.
            if (value < -1 || value > 1)
                throw new Exception("Out of Range (-1 to 1)");
            return (sbyte)MathHelper.Clamp(value * 128, sbyte.MinValue, sbyte.MaxValue);
        }

        /// <summary>
        /// Gets a signed float from an sbyte that represent a value -1.0f to 1.0f
        /// </summary>
        /// <param name="value"> sbyte to be converted into a signed float.</param>
        /// <returns></returns>
        public static float SByteToNormalizedSignedFloat(sbyte value)
        {
            // Divides by 128 to match the encoder, so 127 decodes to about 0.992 and never to
            // exactly 1.
            return (float)(value) / 128;
        }

        /// <summary>
        /// Stores a vertex position into a ushort for local room position. 0 - LevelFileData.Room.WORLDROOMSIZE
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort LocalRoomVertexPosUInt16(float value)
        {
            // Clamps to the 0 to 1024 room span so the ushort cast cannot wrap. 512 becomes 32767.
            if (value < 0) value = 0;
            if (value > LevelFileData.Room.WORLDROOMSIZE) value = LevelFileData.Room.WORLDROOMSIZE;
            return (ushort)(value / LevelFileData.Room.WORLDROOMSIZE * ushort.MaxValue);
        }

        public static float RoomUShortLocalPosToGlobal(float roomAxis, ushort value)
        {
            // Inverse of the packing above, offset by the room's origin along that axis.
            return ((float)value / ushort.MaxValue * LevelFileData.Room.WORLDROOMSIZE) + roomAxis;
        }

        /// <summary>
        /// Stores the height of a vertex of a room as a short. 0 - 1024
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static short RoomVertexPosYtoInt16(float value)
        {
            // Not clamped, so heights beyond plus or minus 1024 overflow the short cast.
            return (short)(value / 1024 * short.MaxValue);
        }

        public static float RoomInt16toVertexPosY(short value)
        {
            return ((float)value / short.MaxValue) * 1024;
        }

        /// <summary>
        /// Converts a V2 to V3, with X & Z as XY
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3 V2toV3(this Vector2 vector)
        {
            // Maps the 2D Y onto 3D Z and leaves height at zero.
            return new Vector3(vector.X, 0, vector.Y);
        }

        /// <summary>
        /// Converts a V3 to V2, with X & Z as XY
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector2 V3toV2(this Vector3 vector)
        {
            return new Vector2(vector.X, vector.Z);
        }

        public static void Draw2DLine(SpriteBatch spriteBatch, Texture2D texture, Vector2 start, Vector2 end, Color color)
        {
            Vector2 normalize = end - start;
            // Length is truncated to whole pixels, since the rectangle width is an int.
            int distance = (int)Math.Sqrt(Math.Pow(normalize.X, 2) + Math.Pow(normalize.Y, 2));
            // A zero-length line normalizes to NaN, so the angle below is undefined.
            normalize.Normalize();
            float angle = (float)Math.Atan2(normalize.Y, normalize.X);
            // Draws the texture stretched into a 1 pixel high strip rotated about the start point.
            spriteBatch.Draw(texture, new Rectangle((int)start.X, (int)start.Y, distance, 1), null, color, angle, Vector2.Zero, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Checks if A2D coordinates intersect with B2D
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool IntersectAABB2DvsAABB2D(ref AABB2D a, ref AABB2D b)
        {
            // Touching edges count as intersecting because the tests are strict.
            if (a.Max.X < b.Min.X || a.Min.X > b.Max.X) return false;
            else if (a.Max.Y < b.Min.Y || a.Min.Y > b.Max.Y) return false;
            else return true;
        }

        public static bool IntersectAABB2DvsAABB2D(this AABB2D a, ref AABB2D b)
        {
            if (a.Max.X < b.Min.X || a.Min.X > b.Max.X) return false;
            else if (a.Max.Y < b.Min.Y || a.Min.Y > b.Max.Y) return false;
            else return true;
        }

        /// <summary>
        /// Points on the boundary count as inside.
        /// </summary>
        public static bool PositionInsideAABB2D(this Vector2 pos, AABB2D aabb)
        {
            if (pos.X < aabb.Min.X || pos.X > aabb.Max.X) return false;
            else if (pos.Y < aabb.Min.Y || pos.Y > aabb.Max.Y) return false;
            else return true;
        }

        public static Vector2 TurnToFace2DVector(Vector2 currentVector, Vector2 goalVector, float turnSpeed)
        {
            // Get the game object's current heading.
            float heading = (float)(Math.Atan2(currentVector.Y,currentVector.X));

            // Get the heading from this game object to the target.
            float headingToTarget = (float)(Math.Atan2(goalVector.Y, goalVector.X));

            // Subtract the current heading from the heading to the target
            // so we can determine how many radians we have to turn to face the
            // target. This value will be used to point the model's "nose" at the
            // target.
            float headingDelta = headingToTarget - heading;

            // Make sure that the heading delta is between pi and -pi.
            headingDelta = MathHelper.WrapAngle(headingDelta);

            // Since we want our object to move at a finite speed, we must clamp
            // the change in heading.
            headingDelta = MathHelper.Clamp(headingDelta, -turnSpeed, turnSpeed);

            // Return a vector that will make the game object face the target vector


            return AngleToV2(MathHelper.WrapAngle(heading + headingDelta));
        }

        /// <summary>
        /// Angle measured from +X toward +Y.
        /// </summary>
        public static Vector2 AngleToV2(float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        public static float V2ToAngle(Vector2 direction)
        {
            direction.Normalize();
            // Arguments are X then Y, so the angle is measured from +Y and is not the inverse of
            // AngleToV2.
            return (float)Math.Atan2(direction.X, direction.Y);
        }

        public static bool NearlyEqual(Vector3 v1, Vector3 v2, float delta)
        {
            // Delta is compared to the squared distance, so a delta of 0.01 means a distance under
            // 0.1.
            return (v2 - v1).LengthSquared() < delta;
        }

        public static bool NearlyEqual(this Vector2 v1, Vector2 v2, float delta)
        {
            return (v2 - v1).LengthSquared() < delta;
        }

        /// <summary>
        /// Unlike the vector overloads, this delta is a plain distance.
        /// </summary>
        public static bool NearlyEqual(float value1, float value2, float delta)
        {
            return Math.Abs(value1 - value2) < delta;
        }

        /// <summary>
        /// Fills slot i with the decimal digit of weight 10^i, e.g. 345 in three slots gives
        /// [5,4,3]. The sign is dropped and higher digits pile into the top slot.
        /// </summary>
        public static void ValueIntoDigitSlots(ref int[] digits, int value)
        {
            digits.Initialize();

            int absValue = Math.Abs(value);

            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int decimalTwist = (int)Math.Pow(10, i);
                digits[i] = (absValue / decimalTwist);
                absValue -= (decimalTwist * digits[i]);
            }
        }

        /// <summary>
        /// Returns the point of intersection with axisPos
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="type"></param>
        /// <param name="axisPos"></param>
        public static Vector2 HitPointOnAxis(ref Vector2 start, ref Vector2 end, AADirection type, float axisPos, ref Vector2 segment)
        {
            float dis;
            float percent;

            switch (type)
            {
                case AADirection.Left:
                case AADirection.Right:
                    // Uses the difference of absolute values, so the ratio is only right when
                    // start and axis share a sign.
                    dis = Math.Abs(start.X) - Math.Abs(axisPos);

                    //find the ratio between horizontal distance and original E
                    percent = Math.Abs(dis) / Math.Abs(segment.X);
                    return (new Vector2(axisPos, start.Y + (segment.Y * percent)));
                    
                case AADirection.Up:
                case AADirection.Down:
                    dis = Math.Abs(start.Y) - Math.Abs(axisPos);

                    //find the ratio between vertical distance and original E
                    percent = Math.Abs(dis) / Math.Abs(segment.Y);
                    return (new Vector2(start.X + (segment.X * percent), axisPos));
            }

            throw new Exception("No such direction");
        }

        /// <summary>
        /// Checks if Segment E intersects with Axis Aligned BoundingBox aabb
        /// </summary>
        /// <param name="start"> Start of Segment E</param>
        /// <param name="end">End of Segment E</param>
        /// <param name="segment"> Vector that represents E</param>
        /// <param name="direction"> The direction of the face we're intersecting with</param>
        /// <param name="aabb"> Axis Aligned 2D box</param>
        /// <param name="farClip"> Far end used to clip the test</param>
        /// <returns> Whether the segment collides, with the 2D hitpoint on the face we're intersecting with</returns>
        public static SegmentHitResult SegmentVsAABBSide(ref Vector2 start, ref Vector2 end, ref Vector2 segment, AADirection direction, AABB2D aabb, ref Vector2 farClip)
        {
            Vector2 hitPoint;

            switch (direction)
            {
                case AADirection.Left:
                    // The left face is the box's Max.X, and it must lie between the far clip and
                    // the start for the segment to reach it.
                    if (aabb.Max.X < farClip.X || aabb.Max.X > start.X) return new SegmentHitResult(false, Vector2.Zero);

                    hitPoint = HitPointOnAxis(ref start, ref end, direction, aabb.Max.X, ref segment);
                    // The hit must fall within the face's span, edges included.
                    if (hitPoint.Y > aabb.Max.Y || hitPoint.Y < aabb.Min.Y) return new SegmentHitResult(false, Vector2.Zero);
                    return new SegmentHitResult(true, hitPoint);

                case AADirection.Right:
                    // The right-moving segment meets the box's Min.X face.
                    if (aabb.Min.X > farClip.X || aabb.Min.X < start.X) return new SegmentHitResult(false, Vector2.Zero);

                    hitPoint = HitPointOnAxis(ref start, ref end, direction, aabb.Min.X, ref segment);
                    if (hitPoint.Y > aabb.Max.Y || hitPoint.Y < aabb.Min.Y) return new SegmentHitResult(false, Vector2.Zero);
                    return new SegmentHitResult(true, hitPoint);

                case AADirection.Up:
                    // Upward motion here means decreasing Y, so it hits the Max.Y face.
                    if (aabb.Max.Y < farClip.Y || aabb.Max.Y > start.Y) return new SegmentHitResult(false, Vector2.Zero);

                    hitPoint = HitPointOnAxis(ref start, ref end, direction, aabb.Max.Y, ref segment);
                    if (hitPoint.X > aabb.Max.X || hitPoint.X < aabb.Min.X) return new SegmentHitResult(false, Vector2.Zero);
                    return new SegmentHitResult(true, hitPoint);

                case AADirection.Down:
                    // Downward motion means increasing Y, so it hits the Min.Y face.
                    if (aabb.Min.Y > farClip.Y || aabb.Min.Y < start.Y) return new SegmentHitResult(false, Vector2.Zero);

                    hitPoint = HitPointOnAxis(ref start, ref end, direction, aabb.Min.Y, ref segment);
                    if (hitPoint.X > aabb.Max.X || hitPoint.X < aabb.Min.X) return new SegmentHitResult(false, Vector2.Zero);
                    return new SegmentHitResult(true, hitPoint);
            }

            throw new Exception("No such direction");
        }
    }

    public struct VertexPosition
    {
        public Vector3 Position;

        public VertexPosition(Vector3 position)
        {
            this.Position = position;
        }

        /// <summary>
        /// One position element at offset 0, which must match the 12 byte SizeInBytes.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)
        };

        public static readonly int SizeInBytes = 12;
    }

    public struct VertexPositionTransparency
    {
        public Vector3 Position;
        public float Transparency;
    
        public VertexPositionTransparency(Vector3 position, float transparency)
        {
            this.Position = position;
            this.Transparency = transparency;
        }

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        public static readonly int SizeInBytes = 16;
    }
}
