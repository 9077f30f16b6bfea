using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
    /// <summary>
    /// The loading screen optionally clears all other screens before loading
    /// some other, resource intensive ones.
    /// To use, call the static method Load(), which will create and add it to
    /// the screen manager.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Chooses whether the loading message is drawn at all.
        /// </summary>
        private bool loadingIsSlow;
        /// <summary>
        /// Set in Draw and read in Update, so the load waits until a frame has been drawn with the
        /// other screens gone.
        /// </summary>
        private bool otherScreensAreGone;

        private GameScreen[] screensToLoad;

        #endregion

        #region Initialization


        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow,
                              GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            // Draw only starts checking for the other screens once this fade-in has finished and
            // the state is Active.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }


        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer,
                                params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                if(screen.GetType()!=typeof(BackgroundScreen))
                    screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow,
                                                            screensToLoad);

            // Background screens are not told to exit here, so they stay visible behind the
            // loading screen until the load runs.
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // Only becomes true after a Draw call, so the swap runs on the update that follows a
            // frame drawn without the old screens.
            if (otherScreensAreGone) {
                // The background screens were kept during loading and are sent away only now.
                foreach(GameScreen screen in ScreenManager.GetScreens())
                    if (screen.GetType() == typeof(BackgroundScreen))
                        screen.ExitScreen();
                // The loading screen removes itself before adding the new screens.
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad) {
                    // Null entries in screensToLoad are skipped rather than added.
                    if (screen != null) {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Once the load has finished, we use ResetElapsedTime to tell the game's
                // timing mechanism that we have just finished a very long frame, and that
                // it should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If only background screens are left besides us, all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if (ScreenState == ScreenState.Active)
            {
                // Background screens and loading screens, including this one, are ignored; any
                // other screen still present postpones the load.
                otherScreensAreGone = true;
                foreach (GameScreen screen in ScreenManager.GetScreens())
                    if (screen.GetType() != typeof(BackgroundScreen) && screen.GetType() != typeof(LoadingScreen))
                        otherScreensAreGone = false;
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load very quickly, and
            // it would look silly if we flashed this up for just a fraction of a
            // second while returning from the game to the menus. This parameter
            // tells us how long the loading is going to take, so we know whether
            // to bother drawing the message.
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                const string message = "Loading...";

                // Center the text in the viewport.
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                Vector2 textSize = font.MeasureString(message);
                Vector2 textPosition = (viewportSize - textSize) / 2;

                float messageLength = font.MeasureString(message).X;
                // A text width of 90 px gives 90/16 = 5.625, which rounds up to 6, so 96 px;
                // halved this is 48.
                messageLength = ((int)Math.Ceiling((messageLength / 16))) * 16; // round to next 16-px grid
                messageLength /= 2f;

                // Draw the text.
                spriteBatch.Begin();
                // The backing box starts a line spacing plus 4 px left of the text and one line
                // above it. It is three lines tall and as wide as the rounded text width plus two
                // line spacings.
                spriteBatch.Draw(ScreenManager.MenuBackground, new Rectangle((int)(textPosition.X - font.LineSpacing - 4), (int)(textPosition.Y - font.LineSpacing), (int)(messageLength * 2 + font.LineSpacing * 2), font.LineSpacing * 3), new Color(255, 255, 255, TransitionAlpha));
                // A black copy offset by one pixel serves as the shadow.
                spriteBatch.DrawString(font, message, textPosition + Vector2.One, new Color(0, 0, 0, TransitionAlpha));
                spriteBatch.DrawString(font, message, textPosition, new Color(255, 255, 255, TransitionAlpha));
                spriteBatch.End();
            }
        }


        #endregion
    }
}
