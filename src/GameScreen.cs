using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysCoop
{
    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which
    /// can be combined with other layers to build up a complex menu system.
    /// For instance the main menu, the options menu, the "are you sure you
    /// want to quit" message box, and the main game itself are all implemented
    /// as screens.
    /// </summary>
    public abstract class GameScreen
    {
        #region Properties

        private TimeSpan transitionOnTime = TimeSpan.Zero;
        private TimeSpan transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// Starts fully off (1), so a newly added screen always fades in from nothing rather than
        /// popping up.
        /// </summary>
        private float transitionPosition = 1;
        private ScreenState screenState = ScreenState.TransitionOn;
        private bool isExiting = false;
        private bool otherScreenHasFocus;

        protected Rectangle infoRect;
        protected List<InfoEntry> infoEntryList;

        /// <summary>
        /// When set, the screen is forced straight to Active on every update that is not exiting or
        /// covered.
        /// </summary>
        protected bool instantAppear = false;
        /// <summary>
        /// When set, an exiting screen is removed on its first exiting update, whatever the
        /// transition progress.
        /// </summary>
        protected bool instantDisappear = false;
        private bool isPopup = false;
        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }
        /// <summary>
        /// Indicates how long the screen takes to
        /// transition on when it is activated.
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }


        /// <summary>
        /// Indicates how long the screen takes to
        /// transition off when it is deactivated.
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }


        /// <summary>
        /// Gets the current position of the screen transition, ranging
        /// from zero (fully active, no transition) to one (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }


        /// <summary>
        /// Gets the current alpha of the screen transition, ranging
        /// from 255 (fully active, no transition) to 0 (transitioned
        /// fully off to nothing).
        /// </summary>
        public byte TransitionAlpha
        {
            // Position 0 gives 255 and position 1 gives 0; position 0.5 gives 127.5, which the
            // byte cast truncates to 127.
            get { return (byte)(255 - TransitionPosition * 255); }
        }


        /// <summary>
        /// Gets the current screen transition state.
        /// </summary>
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }


        /// <summary>
        /// There are two possible reasons why a screen might be transitioning
        /// off. It could be temporarily going away to make room for another
        /// screen that is on top of it, or it could be going away for good.
        /// This property indicates whether the screen is exiting for real:
        /// if set, the screen will automatically remove itself as soon as the
        /// transition finishes.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }


        /// <summary>
        /// Checks whether this screen is active and can respond to user input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // Input is only accepted while fading in or fully active; a screen that is fading
                // out, hidden or under a focused screen ignores it.
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }


        ScreenManager screenManager;


        /// <summary>
        /// Gets the manager that this screen belongs to.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }

        /// <summary>
        /// Draw my statistics
        /// </summary>
        /// <param name="spritebatch"></param>
        protected void DrawMyInfo(SpriteBatch spritebatch)
        {
            if (infoEntryList != null)
            {
                // An empty rectangle falls back to the title safe area on the first draw, and that
                // area is then kept for later draws.
                if (infoRect.IsEmpty) infoRect = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
                // remove trial-only elements
                for (int e = infoEntryList.Count - 1; e >= 0; e--)
                {
                    // Removal is permanent: once the game is not in trial mode, these entries are
                    // gone from the list for good.
                    if (!Guide.IsTrialMode && infoEntryList[e].RemoveOnFullversion) infoEntryList.RemoveAt(e);
                }
                if (infoEntryList.Count > 0)
                {
                    // The text is drawn centered on its origin, so this puts the row's middle half
                    // a line plus 3 pixels above the rectangle's bottom.
                    float bottom = infoRect.Bottom - ScreenManager.Font.LineSpacing / 2 - 3;
                    // The width is split into equal columns, one per entry; with a width of 1280
                    // and 4 entries, columns are 320 px wide and centered at 160, 480, 800 and
                    // 1120 plus X.
                    float spacing = (float)infoRect.Width / (float)infoEntryList.Count;
                    foreach (InfoEntry ie in infoEntryList)
                    {
                        Vector2 halfSizeLength = ScreenManager.Font.MeasureString(ie.Text) / 2;
                        // IndexOf compares references, so if the same entry object is in the list
                        // twice, both draw in the first one's column.
                        float x = spacing * infoEntryList.IndexOf(ie) + spacing / 2 + infoRect.X;
                        // draw shadow
                        spritebatch.DrawString(ScreenManager.Font, ie.Text, new Vector2(x + 1f, bottom + 1f),
                            new Color(10, 10, 10, TransitionAlpha), 0, halfSizeLength, 1f, SpriteEffects.None, 1f);
                        // draw text
                        spritebatch.DrawString(ScreenManager.Font, ie.Text, new Vector2(x, bottom),
                            new Color(255, 255, 255, TransitionAlpha), 0, halfSizeLength, 1f, SpriteEffects.None, 1f);       
                    }
                }
            }
        }

        /// <summary>
        /// Draw text centered to the middle of the given vector
        /// </summary>
        /// <param name="spritebatch">A sprite batch (which should already be started)</param>
        /// <param name="text">The text</param>
        /// <param name="centerPosition">The position around which to center the text, in pixels</param>
        public void DrawCenteredText(SpriteBatch spritebatch, string text, Vector2 centerPosition)
        {
            Vector2 halfSizeLength = ScreenManager.Font.MeasureString(text) / 2;
            // Lifts the center by the same half line plus 3 pixels used for the info row, so both
            // kinds of text sit alike.
            centerPosition.Y = centerPosition.Y - (ScreenManager.Font.LineSpacing / 2 + 3);
            // draw shadow
            spritebatch.DrawString(ScreenManager.Font, text, centerPosition + new Vector2(1, 1),
                new Color(10, 10, 10, TransitionAlpha), 0, halfSizeLength, 1f, SpriteEffects.None, 1f);
            // draw text
            spritebatch.DrawString(ScreenManager.Font, text, centerPosition,
                new Color(255, 255, 255, TransitionAlpha), 0, halfSizeLength, 1f, SpriteEffects.None, 1f);       
        }

        /// <summary>
        /// Gets the index of the player who is currently controlling this screen,
        /// or null if it is accepting input from any player. This is used to lock
        /// the game to a specific player profile. The main menu responds to input
        /// from any connected gamepad, but whichever player makes a selection from
        /// this menu is given control over all subsequent screens, so other gamepads
        /// are inactive until the controlling player returns to the main menu.
        /// </summary>
        private PlayerIndex? controllingPlayer;
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }


        #endregion

        #region Initialization


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public virtual void LoadContent() { }


        /// <summary>
        /// Unload content for the screen.
        /// </summary>
        public virtual void UnloadContent() { }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Allows the screen to run logic, such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the screen
        /// is active, hidden, or in the middle of a transition.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            // Stored so that IsActive can report focus between updates.
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
                screenState = ScreenState.TransitionOff;

                // UpdateTransition is evaluated before instantDisappear, so the position still
                // advances on the frame the screen is removed.
                if (!UpdateTransition(gameTime, transitionOffTime, 1) || instantDisappear)
                {
                    // When the transition finishes, remove the screen.
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }

                // Applied after the transition step, so it overrides whatever UpdateTransition set
                // and pins the position at 0.
                if (instantAppear) { screenState = ScreenState.Active; transitionPosition = 0; }
            }
        }


        /// <summary>
        /// Helper for updating the screen transition position.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // How much should we move by?
            float transitionDelta;

            // A zero duration moves the whole range in one step, so the transition ends on the
            // first update.
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                                          time.TotalMilliseconds);

            // Update the transition position.
            transitionPosition += transitionDelta * direction;

            // Did we reach the end of the transition?
            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1)))
            {
                // Clamps overshoot so the position stays in 0..1 and TransitionAlpha stays within
                // 0..255.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            // Otherwise we are still busy transitioning.
            return true;
        }


        /// <summary>
        /// Allows the screen to handle user input. Unlike Update, this method
        /// is only called when the screen is active, and not when some other
        /// screen has taken the focus.
        /// </summary>
        public virtual void HandleInput(InputState input){ }


        /// <summary>
        /// This is called when the screen should draw itself.
        /// </summary>
        public virtual void Draw(GameTime gameTime){ }


        #endregion

        #region Public Methods


        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which
        /// instantly kills the screen, this method respects the transition timings
        /// and will give the screen a chance to gradually transition off.
        /// </summary>
        public void ExitScreen()
        {
            // With no fade-out time the screen is removed at once instead of waiting for the next
            // Update.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                // If the screen has a zero transition time, remove it immediately.
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }


        #endregion


        /// <summary>
        /// One label in the info row drawn by DrawMyInfo; RemoveOnFullversion marks labels dropped
        /// when not in trial mode.
        /// </summary>
        protected class InfoEntry {
            public string Text;
            public bool RemoveOnFullversion;

            public InfoEntry(string text, bool removeOnFullversion) {
                this.Text = text;
                this.RemoveOnFullversion = removeOnFullversion;
            }
        }
    }
}
