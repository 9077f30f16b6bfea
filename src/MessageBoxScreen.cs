using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    internal class MessageBoxScreen : GameScreen
    {
        private string message;
        private Texture2D messageBackground;
        private bool allowCancel;
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string p_message, bool p_allowCancel)
        {
            // Popup screen. It dims what is beneath it in Draw at half the transition alpha
            // instead of clearing it.
            IsPopup = true;
            message = p_message;
            allowCancel = p_allowCancel;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            infoEntryList = new List<InfoEntry>();

            infoEntryList.Add( new InfoEntry("\u0096 Ok", false) );
            // The cancel hint is listed only when cancelling is allowed, which matches HandleInput
            // ignoring cancel otherwise.
            if (allowCancel)
                infoEntryList.Add(new InfoEntry("\u0097 Cancel", false));
            infoRect = new Rectangle();
        }

        // Loads the background texture
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            messageBackground = content.Load<Texture2D>("ScreenManagerResources\\MessageBoxBg");
        }

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Select is checked before cancel, so accept wins if both are reported in the same
            // frame. playerIndex receives whoever actually pressed.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Handlers run before ExitScreen, and the sound plays after both.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                ExitScreen();

                ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // With cancel disallowed, a cancel press is swallowed: no event, no exit, no
                // sound.
                if (allowCancel)
                {
                    if (Cancelled != null)
                        Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                    ExitScreen();

                    ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
                }
            }
        }


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Half of TransitionAlpha, so the dimming fades in and out along with the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha / 2);
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // Center the message text in the viewport.
            Vector2 textSize = font.MeasureString(message);
            // Example: a 1280x720 viewport and 400x40 text give a top-left of (440, 340).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 48;

            // Padding is 32 px each side horizontally and 48 px vertically. Example: 400x40 text
            // at (440, 340) gives a 464x136 box at (408, 292).
            Rectangle backgroundRectangle = new Rectangle(
    (int)textPosition.X - hPad,
    (int)textPosition.Y - vPad,
     (int)textSize.X + hPad + hPad,
    (int)textSize.Y + vPad + vPad);

            // Alpha follows the transition so the box and text fade together.
            Color color = new Color(255, 255, 255, TransitionAlpha);
            // Fade the popup alpha during transitions.
            spriteBatch.Begin();

            // Draw the background rectangle.
            spriteBatch.Draw(messageBackground, backgroundRectangle, color);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition + new Vector2(1, -31), new Color(0, 0, 0, TransitionAlpha));
            // The black copy drawn just before, one pixel right and down, acts as a shadow. Both
            // sit 32 px above the centred position.
            spriteBatch.DrawString(font, message, textPosition + new Vector2(0, -32), color);

            // Refreshed every frame before DrawMyInfo, so it tracks the current background box.
            infoRect = backgroundRectangle;

            DrawMyInfo(spriteBatch);

            spriteBatch.End();
        }
    }
}
