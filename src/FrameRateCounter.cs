/*
 * Counts how many times Draw runs in each second of game time and shows the last full count near
 * the top-left corner with a one-pixel shadow. Update measures the elapsed time and Draw counts
 * the frames. The number on screen is therefore the count of draws between two one-second
 * rollovers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    /// <summary>
    /// XNA component for counting and displaying frame rate
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        #region Private Fields

        /// <summary>
        /// This component has its own ContentManager, so UnloadContent releases only the font
        /// loaded through it.
        /// </summary>
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        #endregion

        #region XNA Methods

        public FrameRateCounter(Game game)
            : base(game)
        {
            // Content manager for the frame counter font
            content = new ContentManager(game.Services);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = content.Load<SpriteFont>(@"Content\ScreenManagerResources\FrameRateFont");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                // Subtracting one second, rather than zeroing, keeps the leftover time. For
                // example, 0.98 s plus a 0.033 s frame gives 1.013 s, and 0.013 s carries over
                // toward the next second.
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;

            spriteBatch.Begin();
            // Black at one pixel down and right, then white on top, makes the shadow.
            spriteBatch.DrawString(spriteFont, frameRate.ToString(), new Vector2(65, 33), Color.Black);
            spriteBatch.DrawString(spriteFont, frameRate.ToString(), new Vector2(64, 32), Color.White);
            spriteBatch.End();
        }

        #endregion
    }
}
