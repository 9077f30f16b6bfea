// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics textures, render targets and depth buffers (renderer stand-in: sizes only, no pixels).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture
    {
        internal Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;

        internal Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height)
        {
        }
    }

    public class RenderTarget2D : IDisposable
    {
        private readonly Texture2D texture;

        /// <summary>
        /// Keeps only width and height, ignoring graphicsDevice, numberLevels and format; unlike
        /// XNA, GetTexture gives the same pixel-less texture whatever was drawn.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(width, height);
        }

        internal bool IsDisposed { get; private set; }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class DepthStencilBuffer : IDisposable
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
            Width = width;
            Height = height;
            Format = format;
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        internal DepthFormat Format { get; private set; }

        public void Dispose()
        {
        }
    }
}
