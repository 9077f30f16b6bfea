#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PhysCoop
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    class MenuEntry
    {
        #region Fields

        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;
        public bool RemoveOnFullversion;
        public bool LockedOnTrial;
        public bool IsUnlockFullVersionEntry;
        public bool IsLocked;
        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        public event EventHandler<PlayerIndexEventArgs> SelectLeft;
        public event EventHandler<PlayerIndexEventArgs> SelectRight;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Raised only when a handler is attached. With no subscribers, selecting the entry
            // does nothing.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        protected internal virtual void OnSelectLeft(PlayerIndex playerIndex)
        {
            if (SelectLeft != null)
                SelectLeft(this, new PlayerIndexEventArgs(playerIndex));
        }

        protected internal virtual void OnSelectRight(PlayerIndex playerIndex)
        {
            if (SelectRight != null)
                SelectRight(this, new PlayerIndexEventArgs(playerIndex));
        }
        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new menu entry with the specified text, neither locked nor removed in any version.
        /// </summary>
        public MenuEntry(string text)
            : this(text, false, false, false)
        {
        }

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text, bool lockedOnTrial, bool removeOnFullversion, bool reqPrivAllowPurchaseContent)
        {
            this.text = text;
            this.LockedOnTrial = lockedOnTrial;
            this.RemoveOnFullversion = removeOnFullversion;
            // The last constructor argument is stored as IsUnlockFullVersionEntry.
            this.IsUnlockFullVersionEntry = reqPrivAllowPurchaseContent;
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected,
                                                       GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            // Draw the selected entry in white, otherwise grey; locked entries in red.
            Color color;

            // Locked entries are drawn in red tones and keep the brighter shade when selected.
            if (IsLocked)
            {
                color = isSelected ?
                        new Color(170, 50, 50) :
                        new Color(120, 30, 30);
            }
            else
            {
                color = isSelected ? Color.White : new Color(130, 130, 130);
            }


            double time = gameTime.TotalGameTime.TotalSeconds;


            // Pulsate the size of the selected menu entry.
            float pulsate = (float)Math.Sin(time * 6) + 1;

            // Sin+1 ranges over 0 to 2, so the selected entry pulses between 1.00 and 1.04 times
            // its size.
            float scale = 1 + pulsate * 0.02f * selectionFade;

            // Modify the alpha to fade text out during transitions.
            color = new Color(color.R, color.G, color.B, screen.TransitionAlpha);

            // Draw text, centered on the middle of each line.
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;
            // The origin is the text centre, so rotation and scaling happen about the middle of
            // the line.
            Vector2 origin = new Vector2(font.MeasureString(text).X / 2, font.LineSpacing / 2);
            // Shifts by half the width so that the given position acts as the left edge despite
            // the centred origin.
            position.X += font.MeasureString(text).X/2;
            // Drop shadow offset by one pixel, at a tenth of the text's brightness, with the same
            // alpha so it fades along with the text.
            spriteBatch.DrawString(font, text, position + new Vector2(1, 1), new Color((byte)(color.R / 10), (byte)(color.G / 10), (byte)(color.B / 10), color.A), 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, text, position, color, 0, origin, scale, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // Height is one line of the screen font, whatever the text holds.
            return screen.ScreenManager.Font.LineSpacing;
        }
        #endregion
    }
}
