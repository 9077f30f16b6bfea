// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.SpriteBatch and SpriteFont (renderer stand-in: nothing is drawn, text is noted; fixed-width glyphs).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : IDisposable
    {
        private readonly GraphicsDevice graphicsDevice;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        internal GraphicsDevice Device { get { return graphicsDevice; } }

        public void Dispose()
        {
        }

        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        /// <summary>
        /// Only adds text to the device's DrawnText list; unlike XNA, nothing is drawn and
        /// spriteFont is not used.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            graphicsDevice.DrawnText.Add(text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            graphicsDevice.DrawnText.Add(text);
        }
    }

    public sealed class SpriteFont
    {
        internal const int GlyphWidth = 12;

        internal SpriteFont()
        {
            LineSpacing = 24;
        }

        public int LineSpacing { get; set; }

        /// <summary>
        /// Counts every character as 12 wide, unlike XNA, which adds up each glyph's own width and
        /// spacing; "ab\ncde" has a longest line of 3 characters and 2 lines, so it gives 36 by 48.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            if (text.Length == 0)
                return new Vector2(0f, 0f);
            string[] lines = text.Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * GlyphWidth, lines.Length * LineSpacing);
        }
    }
}
