// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Rectangle and Point.
namespace Microsoft.Xna.Framework
{
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
        public bool IsEmpty { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }
    }

    public struct Point
    {
        public int X;
        public int Y;

        /// <summary>
        /// XNA's Point constructor is public; this one is internal, so only this assembly can call
        /// it.
        /// </summary>
        internal Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
