/*
 * Provides the shared behaviour of the game's menu screens: a list of MenuEntry objects, a
 * selection index moved by up and down input with wrap-around and a repeat delay, and dispatch of
 * select, cancel, left, right, X and Y presses to virtual handlers that derived screens override.
 * Update refreshes each entry's locked state from the trial-mode flag, drops entries marked for
 * removal in the full version, and then updates every entry. Draw lays out and renders the
 * entries, title and backgrounds in a single SpriteBatch pass. It branches on the concrete screen
 * type to add info images, tutorial message boxes, player slots, map previews, the title image or
 * a controller layout diagram. Static helpers draw that controller diagram and restore 3D render
 * states after 2D drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;


namespace PhysCoop
{
    /// <summary>
    /// Base class for menu screens. Provides common input handling and 
    /// drawing code.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        //
        // Fields
        //

        private List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Index into the entry list of the highlighted entry. HandleInput wraps it at both ends,
        /// and Update resets it to 0 whenever an entry is removed.
        /// </summary>
        public int SelectedEntry = 0;

        /// <summary>
        /// Number of HandleInput calls to swallow before any input is acted on, counted down by one
        /// per call. With the default 5, the first five calls do nothing and the sixth is the first
        /// to read input.
        /// </summary>
        protected int inputDelay = 5;

        /// <summary>
        /// Title text that Draw measures every frame and draws centered at (640, 128) in the
        /// generic drawing branch.
        /// </summary>
        private string menuTitle;

        /// <summary>
        /// When true, Draw adds the controller layout diagram for ControllingPlayer on top of
        /// everything else except the title image and statistics.
        /// </summary>
        protected bool drawControllerLayout = false;

        /// <summary>
        /// Value the counter below is reset to after each up or down move, in HandleInput calls.
        /// </summary>
        protected int menuUpDownDelay = 20;
        /// <summary>
        /// Counts down from menuUpDownDelay after a move. HandleInput passes whether it has reached
        /// zero to the up and down checks, so held input repeats at most once per that many calls.
        /// </summary>
        protected int menuUpDownCounter = 0;

        /// <summary>
        /// Counts every HandleInput call, including those swallowed by inputDelay, and stops at
        /// Int32.MaxValue instead of overflowing.
        /// </summary>
        protected int GenericTimer = 0;

        /// <summary>
        /// Screen point a tutorial message points at. Vector2.Zero means no pointer line is drawn
        /// and the message box stays centered.
        /// </summary>
        protected Vector2 arrowTarget2D;
        /// <summary>
        /// Image drawn centered on the viewport by the info-screen branch of Draw; derived info
        /// screens have to assign it before they are drawn.
        /// </summary>
        protected Texture2D infoTexture;
        /// <summary>
        /// Backdrop drawn centered behind infoTexture on info screens other than the map completed
        /// and map failed screens.
        /// </summary>
        protected Texture2D infoBackground;

        //
        // Properties
        //

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            // Returns the live list itself, so entries a derived class adds or removes are exactly
            // what Update and Draw iterate.
            get { return menuEntries; }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen( string menuTitle )
        {
            // Both transitions below last half a second; the title is kept for Draw.
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds( 0.5 );
            TransitionOffTime = TimeSpan.FromSeconds( 0.5 );
        }


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput( InputState input )
        {

            // Saturating increment: once the timer reaches Int32.MaxValue it stays there, so
            // derived screens never see it wrap to a negative value.
            if( GenericTimer < Int32.MaxValue ) GenericTimer++;

            // Check whether input is delayed since screen is not yet transition into place.
            if( inputDelay == 0 )
            {
                // Move to the previous menu entry?
                if( menuUpDownCounter > 0 ) menuUpDownCounter--;
                // The decrement above runs before this check, so after a move sets the counter to
                // 20, the flag passed here becomes true on the twentieth processed call. A move up
                // resets the counter before the down check, so the down check in that same call
                // receives a false flag.
                if( input.IsMenuUp( ControllingPlayer, menuUpDownCounter == 0 ) )
                {
                    SelectedEntry--;

                    // Moving up from entry 0 wraps to the last entry; with 4 entries, 0 becomes 3.
                    if( SelectedEntry < 0 )
                        SelectedEntry = menuEntries.Count - 1;
                    // The exact-type comparison matches only SelectMapMenuScreen itself, not
                    // screens derived from it. On that screen the manager is given the new index
                    // on every move.
                    if( this.GetType() == typeof( SelectMapMenuScreen ) )
                    {
                        ScreenManager.NewMapSelected( SelectedEntry );
                    }
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_UpDown" );
                    menuUpDownCounter = menuUpDownDelay;
                }

                // Move to the next menu entry?
                if( input.IsMenuDown( ControllingPlayer, menuUpDownCounter == 0 ) )
                {
                    SelectedEntry++;

                    // Moving down past the last entry wraps back to entry 0; with 4 entries, 3
                    // becomes 0.
                    if( SelectedEntry >= menuEntries.Count )
                        SelectedEntry = 0;
                    if( this.GetType() == typeof( SelectMapMenuScreen ) )
                    {
                        ScreenManager.NewMapSelected( SelectedEntry );
                    }
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_UpDown" );
                    menuUpDownCounter = menuUpDownDelay;
                }

                // Receives the player that actually pressed a button when ControllingPlayer is
                // null; each check below overwrites it.
                PlayerIndex playerIndex;

                // Accept or cancel the menu? We pass in our ControllingPlayer, which may
                // either be null (to accept input from any player) or a specific index.
                // If we pass a null controlling player, the InputState helper returns to
                // us which player actually provided the input. We pass that through to
                // OnSelectEntry and OnCancel, so they can tell which player triggered them.
                if( input.IsMenuLeft( ControllingPlayer, out playerIndex ) )
                {
                    // Left, right, X and Y are tested independently. Several of these handlers can
                    // therefore fire in the same call, all before select or cancel is looked at.
                    OnSelectLeft( SelectedEntry, playerIndex );
                }
                if( input.IsMenuRight( ControllingPlayer, out playerIndex ) )
                {
                    OnSelectRight( SelectedEntry, playerIndex );
                }
                if( input.IsMenuX( ControllingPlayer, out playerIndex ) )
                {
                    OnSelectX( playerIndex );
                }
                if( input.IsMenuY( ControllingPlayer, out playerIndex ) )
                {
                    OnSelectY( playerIndex );
                }
                if( input.IsMenuSelect( ControllingPlayer, out playerIndex ) )
                {
                    // Select takes priority: when it is pressed in the same call as cancel, only
                    // OnSelectEntry runs.
                    OnSelectEntry( SelectedEntry, playerIndex );
                }
                else if( input.IsMenuCancel( ControllingPlayer, out playerIndex ) )
                {
                    OnCancel( playerIndex );
                }
            }
            else inputDelay--;
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry( int entryIndex, PlayerIndex playerIndex )
        {
            // Looks the entry up through SelectedEntry. A locked entry, set by Update in trial
            // mode, plays the deny cue instead of forwarding the selection to the entry.
            if( !menuEntries[SelectedEntry].IsLocked )
                menuEntries[SelectedEntry].OnSelectEntry( playerIndex );
            else
                ScreenManager.MenuSoundBank.PlayCue( "Menu_Deny" );
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel( PlayerIndex playerIndex )
        {
            // Default cancel plays the back cue and closes this screen; derived screens override
            // it to change that behaviour.
            ScreenManager.MenuSoundBank.PlayCue( "Menu_Back" );
            ExitScreen();
        }

        /// <summary>
        /// Overload with the (sender, event args) shape of an event handler, so it can be
        /// subscribed to an event carrying PlayerIndexEventArgs; it forwards the player to the
        /// virtual OnCancel.
        /// </summary>
        protected void OnCancel( object sender, PlayerIndexEventArgs e )
        {
            OnCancel( e.PlayerIndex );
        }

        protected virtual void OnSelectLeft( int entryIndex, PlayerIndex playerIndex )
        {
            // Forwards left presses to the highlighted entry without checking IsLocked, unlike
            // OnSelectEntry.
            menuEntries[SelectedEntry].OnSelectLeft( playerIndex );
        }

        protected virtual void OnSelectRight( int entryIndex, PlayerIndex playerIndex )
        {
            // Same as OnSelectLeft, for right presses.
            menuEntries[SelectedEntry].OnSelectRight( playerIndex );
        }

        /// <summary>
        /// Empty hooks for the X and Y buttons. HandleInput calls them on every matching press, and
        /// derived screens override them to act.
        /// </summary>
        protected virtual void OnSelectX( PlayerIndex playerIndex )
        {

        }

        protected virtual void OnSelectY( PlayerIndex playerIndex )
        {

        }
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            // The base update runs first, then entries are refreshed and updated, and
            // UpdateAnimations runs last.
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

            // Iterates backwards so RemoveAt does not shift an unvisited entry into the current
            // index; a forward loop would skip the entry after each removed one.
            for( int i = menuEntries.Count - 1; i >= 0; i-- )
            {
                // The lock is recomputed every frame: cleared here and set again only while the
                // game runs in trial mode, for entries flagged LockedOnTrial.
                menuEntries[i].IsLocked = false;

                if( Guide.IsTrialMode )
                {
                    if( menuEntries[i].LockedOnTrial )
                    {
                        menuEntries[i].IsLocked = true;
                    }
                }
                else if( menuEntries[i].RemoveOnFullversion )
                {
                    // Outside trial mode, entries flagged RemoveOnFullversion are deleted from the
                    // list for good. The selection goes back to entry 0 so it cannot point past
                    // the shortened list.
                    menuEntries.RemoveAt( i );
                    SelectedEntry = 0;
                }

            }

            // Update each nested MenuEntry object.
            for( int i = 0; i < menuEntries.Count; i++ )
            {
                // An entry counts as selected only while IsActive is true, so an inactive screen
                // shows no highlight.
                bool isSelected = IsActive && (i == SelectedEntry);

                menuEntries[i].Update( this, isSelected, gameTime );
            }

            // Hook for derived screens, run after the entries have been updated.
            UpdateAnimations();
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw( GameTime gameTime )
        {
            // Make sure our entries are in the right place before we draw them.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            // Starting anchor for the entry list. X is 640 and is shifted left by half the list
            // width below; Y may be raised by the safe-area check.
            Vector2 position = new Vector2( 640, 400 );

            // Keep the list of menu entries inside the title safe area
            if( font.LineSpacing * menuEntries.Count + font.LineSpacing + position.Y > this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 32 )
            {
                // Moves the list up so its bottom, plus one extra line, stays 32 pixels above the
                // title-safe bottom. With a line spacing of 40, 10 entries and a safe bottom of
                // 684, the needed height is 440; since 400 + 440 exceeds 652, Y becomes 652 - 440
                // = 212.
                position.Y = this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 32 - (font.LineSpacing * menuEntries.Count + font.LineSpacing);
            }

            // Center the list of menu entries on the screen
            float maxWidth = 0;
            // Finds the widest entry text; each entry that beats the current maximum is measured
            // twice.
            for( int i = 0; i < menuEntries.Count; i++ )
                if( font.MeasureString( menuEntries[i].Text ).X > maxWidth )
                    maxWidth = font.MeasureString( menuEntries[i].Text ).X;
            // Rounds the widest width up to a multiple of 16 and halves it, so X moves left by
            // half the list. A widest text of 150 pixels gives ceil(9.375) * 16 = 160, half of
            // that is 80, and X becomes 560. The backdrop below doubles it back to the rounded
            // full width.
            maxWidth = (int)Math.Ceiling( maxWidth / 16f ) * 16;
            maxWidth /= 2;
            position.X -= maxWidth;

            // Everything the screen draws, including the derived-screen extras called further
            // down, goes into this one SpriteBatch pass, which ends at the bottom of the method.
            spriteBatch.Begin();

            // Info screens: draw background and info image
            if( this is HowToPlayMenuScreen || this is NagMenuScreen || this is CreditsMenuScreen || this is MapCompletedMenuScreen || this is MapFailedMenuScreen )
            {
                // The is tests above also match subclasses, while this exact-type test skips the
                // backdrop only for the map completed and map failed screens themselves.
                if( this.GetType() != typeof( MapCompletedMenuScreen ) && this.GetType() != typeof( MapFailedMenuScreen ) )
                {
                    spriteBatch.Draw( infoBackground, new Vector2( this.ScreenManager.GraphicsDevice.Viewport.Width / 2f - infoBackground.Width / 2f, this.ScreenManager.GraphicsDevice.Viewport.Height / 2f - infoBackground.Height / 2f ), new Color( 255, 255, 255, TransitionAlpha ) );
                }
                // Both images are centered on the viewport at their native size and faded with
                // TransitionAlpha.
                spriteBatch.Draw( infoTexture, new Vector2( this.ScreenManager.GraphicsDevice.Viewport.Width / 2f - infoTexture.Width / 2f, this.ScreenManager.GraphicsDevice.Viewport.Height / 2f - infoTexture.Height / 2f ), new Color( 255, 255, 255, TransitionAlpha ) );

            }
            else if( this is TutorialMessageMenuScreen )
            {
                // Draw message?
                TutorialMessageMenuScreen message = (TutorialMessageMenuScreen)this;
                Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;

                Vector2 screenSize = new Vector2( viewport.Width, viewport.Height );
                Vector2 messageSize = this.ScreenManager.Font.MeasureString( message.message );
                Vector2 messagePosition = (screenSize - messageSize) / 2;

                // The box adds 32 pixels on each side horizontally and 48 above and below the
                // measured message. A 200 by 40 message on a 1280 by 720 viewport sits at (540,
                // 340) and gives the box (508, 292, 264, 136).
                Rectangle messageBorder = new Rectangle( (int)messagePosition.X - 32, (int)messagePosition.Y - 48,
                                                         (int)messageSize.X + 64, (int)messageSize.Y + 96 );

                Vector2 messagePos = new Vector2( messageBorder.X, messageBorder.Y );
                // With a pointer target, the box is placed 128 pixels from it on the side facing
                // the point (640, 360), then clamped into the title-safe area. A target of (300,
                // 500) with a 264 by 136 box gives X = 300 + 128 = 428 and Y = 500 - 128 - 136 =
                // 236 before clamping.
                if( this.arrowTarget2D != Vector2.Zero )
                {
                    if( this.arrowTarget2D.X < 640 )
                        messagePos.X = this.arrowTarget2D.X + 128;
                    else
                        messagePos.X = this.arrowTarget2D.X - 128 - messageBorder.Width;

                    if( this.arrowTarget2D.Y < 360 )
                        messagePos.Y = this.arrowTarget2D.Y + 128;
                    else
                        messagePos.Y = this.arrowTarget2D.Y - 128 - messageBorder.Height;

                    // Subtracting the box size from the right and bottom limits keeps the whole
                    // box, not just its corner, inside the title-safe area.
                    messagePos.X = MathHelper.Clamp( messagePos.X, this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Left, this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Right - messageBorder.Width );
                    messagePos.Y = MathHelper.Clamp( messagePos.Y, this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Top, this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - messageBorder.Height );

                    messageBorder.X = (int)messagePos.X;
                    messageBorder.Y = (int)messagePos.Y;
                }
                // The final box is stored in infoRect, which the lines and text below read.
                this.infoRect = messageBorder;

                if( this.arrowTarget2D != Vector2.Zero )
                {
                    // The dark line is drawn one pixel down and right first, so the light line on
                    // top gets a drop shadow. Both run from the box center to the target and are
                    // drawn before the box, so the box covers the part inside it.
                    Oak.Draw2DLine( spriteBatch, this.ScreenManager.FadeTexture, new Vector2( this.infoRect.Center.X, this.infoRect.Center.Y ) + Vector2.One, this.arrowTarget2D + Vector2.One, new Color( 0, 0, 0, TransitionAlpha ) );
                    Oak.Draw2DLine( spriteBatch, this.ScreenManager.FadeTexture, new Vector2( this.infoRect.Center.X, this.infoRect.Center.Y ), this.arrowTarget2D, new Color( 170, 180, 188, TransitionAlpha ) );
                }
                spriteBatch.Draw( message.messageBackground, this.infoRect, new Color( 255, 255, 255, TransitionAlpha ) );
                // The message is centered in the box and raised 32 pixels, with a black copy
                // offset by one pixel drawn first as a shadow.
                spriteBatch.DrawString( this.ScreenManager.Font, message.message, new Vector2( this.infoRect.Center.X + 1 - messageSize.X / 2, this.infoRect.Center.Y + 1 - messageSize.Y / 2 ) + new Vector2( 0, -32 ), new Color( 0, 0, 0, TransitionAlpha ) );
                spriteBatch.DrawString( this.ScreenManager.Font, message.message, new Vector2( this.infoRect.Center.X - messageSize.X / 2, this.infoRect.Center.Y - messageSize.Y / 2 ) + new Vector2( 0, -32 ), new Color( 255, 255, 255, TransitionAlpha ) );


                DrawMyInfo( spriteBatch );
            }
            else
            {
                // The shared menu backdrop is skipped for the map select, map completed and map
                // failed screens. Its rectangle starts one line spacing plus 4 pixels left of the
                // list and one line spacing above it. It is the rounded list width plus two line
                // spacings wide, and one line taller than all entries.
                if( this.GetType() != typeof( SelectMapMenuScreen ) && this.GetType() != typeof( MapCompletedMenuScreen ) && this.GetType() != typeof( MapFailedMenuScreen ) )
                {
                    spriteBatch.Draw( ScreenManager.MenuBackground, new Rectangle( (int)(position.X - font.LineSpacing - 4), (int)(position.Y - font.LineSpacing), (int)(maxWidth * 2 + font.LineSpacing * 2), font.LineSpacing * menuEntries.Count + font.LineSpacing ), new Color( 255, 255, 255, TransitionAlpha ) );
                }

                if( this is SelectMapMenuScreen )
                {
                    // The map list sits at X 790, and Y is shifted up by the selected index times
                    // the row height, so the list scrolls with the selection. With 64-pixel map
                    // backgrounds and entry 3 selected, Y starts at 168 and entry 3 lands at 168 +
                    // 3 * 64 = 360.
                    position.X = (1280 / 2) + 150;
                    if( ScreenManager.UseMapEntryBackgroundImages )
                        position.Y = 360 - SelectedEntry * (ScreenManager.MapEntryBackground.Height);
                    else
                        position.Y = 360 - SelectedEntry * (font.LineSpacing);
                }
                for( int i = 0; i < menuEntries.Count; i++ )
                {
                    MenuEntry menuEntry = menuEntries[i];

                    bool isSelected = IsActive && (i == SelectedEntry);

                    if( this is SelectMapMenuScreen )
                    {
                        if( ScreenManager.UseMapEntryBackgroundImages )
                        {
                            // Entry index i is used directly as an index into MapsContainer.Maps,
                            // so this screen's entries follow the map list order. The row
                            // background takes the color of that map's difficulty with the
                            // screen's fade alpha.
                            Color color = ScreenManager.MapDifficultyColor[ScreenManager.MapsContainer.Maps[i].Difficulty];
                            spriteBatch.Draw( ScreenManager.MapEntryBackground, position + ScreenManager.MapEntryImageOffset + new Vector2( 0, -ScreenManager.MapEntryBackground.Height / 2 ), new Color( color.R, color.G, color.B, TransitionAlpha ) );
                        }
                        if( menuEntry.IsLocked )
                        {
                            // Locked entries show the lock icon at the image offset point instead
                            // of a score.
                            spriteBatch.Draw( ScreenManager.Icon_Locked, position + ScreenManager.MapEntryImageOffset + new Vector2( ScreenManager.Icon_Locked.Width / 2 + 1, -ScreenManager.Icon_Locked.Height / 2 ), new Color( 255, 255, 255, TransitionAlpha ) );
                        }
                        else
                        {
                            // The saved score of the map found for entry i is drawn right-aligned
                            // to the image offset point and vertically centered on the row.
                            Vector2 scoreSize = font.MeasureString( ScreenManager.GameSaveInfo.StageScore[ScreenManager.FindMapId( i )].ToString() );

                            spriteBatch.DrawString( font, ScreenManager.GameSaveInfo.StageScore[ScreenManager.FindMapId( i )].ToString(),
                                position + ScreenManager.MapEntryImageOffset + new Vector2( -scoreSize.X, -scoreSize.Y / 2 ),
                                new Color( 255, 255, 255, TransitionAlpha ) );
                        }
                    }

                    // Each entry draws itself at the running position, highlighted when isSelected
                    // is true.
                    menuEntry.Draw( this, position, isSelected, gameTime );

                    // Move down for the next entry the size of this entry.
                    if( ScreenManager.UseMapEntryBackgroundImages && this.GetType() == typeof( SelectMapMenuScreen ) )
                        position.Y = position.Y + ScreenManager.MapEntryBackground.Height; // since all the MapEntryBackgrounds are the same size we dont need to check for each one
                    else
                        position.Y += menuEntry.GetHeight( this );
                }

                // The title is centered on (640, 128) through an origin at half its measured size,
                // and it is scaled by 1.25 around that center.
                Vector2 titlePosition = new Vector2( 640, 128 );
                Vector2 titleOrigin = font.MeasureString( menuTitle ) / 2;
                Color titleColor = new Color( 255, 255, 255, TransitionAlpha );
                float titleScale = 1.25f;

                // Shadow copy one pixel down and right, in 10 percent of the title color, drawn
                // before the title itself.
                spriteBatch.DrawString( font, menuTitle, titlePosition + new Vector2( 1f, 1f ), new Color( (byte)(titleColor.R * 0.1f), (byte)(titleColor.G * 0.1f), (byte)(titleColor.B * 0.1f), titleColor.A ), 0,
                    titleOrigin, titleScale, SpriteEffects.None, 0 );
                spriteBatch.DrawString( font, menuTitle, titlePosition, titleColor, 0,
                    titleOrigin, titleScale, SpriteEffects.None, 0 );

            }

            //
            // Draw player slots
            //
            string stringPlayer;

            if( this is GameSetupMenuScreen )
            {
                // The slot width is set by measuring this string at the 0.8 scale used for
                // gamertags and adding 64 pixels. Slots are right-aligned to X 1147.
                stringPlayer = "XXXXXXXXXXXXXXX";
                float width = font.MeasureString( stringPlayer ).X * 0.8f + 64;
                Rectangle windowRectangle = new Rectangle( 1147 - (int)width, 0, (int)width, 125 );

                // Slots are stacked 130 pixels apart starting at Y 77, so slot 0 is at 77, slot 1
                // at 207, slot 2 at 337, and so on for GameLimits.MaxPlayers slots that are 125
                // pixels tall.
                for( int i = 0; i < GameLimits.MaxPlayers; i++ )
                {
                    // Players in the game get a brighter slot backdrop (60 percent of
                    // TransitionAlpha instead of 30) and an untinted picture; the pictures of
                    // other players are tinted dark red.
                    float alphaModifier = ScreenManager.PlayerIsInGame[i] ? 0.6f : 0.3f;
                    Color imageColor = ScreenManager.PlayerIsInGame[i] ? new Color( 255, 255, 255, TransitionAlpha ) : new Color( 128, 0, 0, TransitionAlpha );

                    windowRectangle.Y = 77 + i * 130;
                    spriteBatch.Draw( ScreenManager.PlayerSlotBackground, windowRectangle, new Color( 255, 255, 255, (byte)(TransitionAlpha * alphaModifier) ) );
                    if( ScreenManager.PlayerIsSignedIn[i] )
                    {
                        // The gamertag starts 70 pixels into the slot, right of the picture, and
                        // is drawn at 0.8 scale.
                        stringPlayer = ScreenManager.StoredGamer[i].Gamertag;
                        spriteBatch.DrawString( font, stringPlayer, new Vector2( windowRectangle.X + 70, windowRectangle.Y + 5 ), new Color( 255, 255, 255, TransitionAlpha ), 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f );
                        // A 68-pixel square in the player's color is drawn under the 64-pixel
                        // gamer picture, which is inset 2 more pixels, leaving a 2-pixel colored
                        // frame around it.
                        spriteBatch.Draw( ScreenManager.FadeTexture, new Rectangle( windowRectangle.X + 2, windowRectangle.Top + 2, 68, 68 ), new Color( ScreenManager.PlayerColors[i].X, ScreenManager.PlayerColors[i].Y, ScreenManager.PlayerColors[i].Z, TransitionAlpha ) );
                        spriteBatch.Draw( ScreenManager.StoredGamerProfile[i].GamerPicture, new Rectangle( windowRectangle.X + 4, windowRectangle.Top + 4, 64, 64 ), imageColor );
                        if( ScreenManager.PlayerIsInGame[i] )
                        {
                            // The prompt under the slot depends on whether the signed-in player
                            // has joined, and it appears only when personal settings are enabled.
                            // A player who is not signed in always gets the sign-in prompt.
                            if( ScreenManager.UsePersonalSettings )
                                DrawCenteredText( spriteBatch, "\u0099 Player Settings", new Vector2( windowRectangle.X + windowRectangle.Width / 2, (float)windowRectangle.Bottom ) );
                        }
                        else
                        {
                            if( ScreenManager.UsePersonalSettings )
                                DrawCenteredText( spriteBatch, "\u0098 Join Game", new Vector2( windowRectangle.X + windowRectangle.Width / 2, (float)windowRectangle.Bottom ) );
                        }
                    }
                    else
                    {
                        DrawCenteredText( spriteBatch, "\u0098 Sign In", new Vector2( windowRectangle.X + windowRectangle.Width / 2, (float)windowRectangle.Bottom ) );
                    }
                }
            }

            //
            // Preview info
            //
            if( this is GameSetupMenuScreen || this is SelectMapMenuScreen )
            {
                // Preview box for the map at MapsContainer.ListMapIndex. The map's name is
                // centered just above it, the map image is centered in it at native size, and the
                // description starts under it at 0.8 scale.
                Rectangle previewRectangle = new Rectangle( 128, 256, 256, 144 );

                stringPlayer = ScreenManager.MapsContainer.Maps[ScreenManager.MapsContainer.ListMapIndex].Name;
                spriteBatch.DrawString( font, stringPlayer, new Vector2( previewRectangle.X + previewRectangle.Width / 2, previewRectangle.Y - font.LineSpacing / 2 - 4 ), new Color( 255, 255, 255, TransitionAlpha ), 0, font.MeasureString( stringPlayer ) / 2, 1f, SpriteEffects.None, 0f );

                spriteBatch.Draw( ScreenManager.MapImage, new Rectangle( previewRectangle.Center.X - ScreenManager.MapImage.Width / 2, previewRectangle.Center.Y - ScreenManager.MapImage.Height / 2, ScreenManager.MapImage.Width, ScreenManager.MapImage.Height ), new Color( 255, 255, 255, TransitionAlpha ) );

                stringPlayer = ScreenManager.MapsContainer.Maps[ScreenManager.MapsContainer.ListMapIndex].Description;
                spriteBatch.DrawString( font, stringPlayer, new Vector2( previewRectangle.X, previewRectangle.Y + previewRectangle.Height + font.LineSpacing / 2 ), new Color( 255, 255, 255, TransitionAlpha ), 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f );
            }

            //
            // Draw ControllerLayout
            //
            if( drawControllerLayout )
                DrawControlsLayoutInfo( this.ScreenManager, spriteBatch, ControllingPlayer, TransitionAlpha );

            //
            // DEBUG
            //
            DrawMyInfo( spriteBatch );

            //
            // StartScreen and Main Menu: Show Main Title Image
            //
            if( this is MainMenuScreen || this is StartMenuScreen )
            {
                // The title image is horizontally centered on the title-safe center plus a
                // configured X offset, with its top placed at the safe area's top plus the
                // offset's Y.
                spriteBatch.Draw( ScreenManager.TitleImage,
                new Vector2( this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X + ScreenManager.TitleImage_CenterX_TopY_Pos.X - ScreenManager.TitleImage.Width / 2,
                             this.ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Top + ScreenManager.TitleImage_CenterX_TopY_Pos.Y ),
                    new Color( 255, 255, 255, TransitionAlpha ) );
            }

            //
            // MapCompleted Menu: Draw Grades Info
            //
            if( this is MapCompletedMenuScreen ) ( (MapCompletedMenuScreen)this ).DrawStatistics( spriteBatch );

            // Derived-screen statistics above are drawn before End, so they share this batch and
            // its fade.
            spriteBatch.End();

        }

        /// <summary>
        /// Increments a menu option value, wrapping around or stopping at the maximum.
        /// </summary>
        protected void IncMenuOption( ref int Value, int Min, int Max, bool Loop )
        {
            // The value is changed through ref. Going past Max either wraps to Min with the change
            // cue or sticks at Max with the deny cue, and a normal step plays the change cue, so
            // every call plays exactly one cue. With Min 0, Max 3 and Value 3, looping gives 0 and
            // non-looping gives 3.
            Value++;
            if( Value > Max )
            {
                if( Loop )
                {
                    Value = Min;
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_Change" );
                }
                else
                {
                    Value = Max;
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_Deny" );

                }
            }
            else
                ScreenManager.MenuSoundBank.PlayCue( "Menu_Change" );
        }

        /// <summary>
        /// Decrements a menu option value, wrapping around or stopping at the minimum.
        /// </summary>
        protected void DecMenuOption( ref int Value, int Min, int Max, bool Loop )
        {
            // Mirror of IncMenuOption: with Min 0, Max 3 and Value 0, looping gives 3 with the
            // change cue, and non-looping stays at 0 with the deny cue.
            Value--;
            if( Value < Min )
            {
                if( Loop )
                {
                    Value = Max;
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_Change" );
                }
                else
                {
                    Value = Min;
                    ScreenManager.MenuSoundBank.PlayCue( "Menu_Deny" );
                }
            }
            else
                ScreenManager.MenuSoundBank.PlayCue( "Menu_Change" );
        }

        /// <summary>
        /// Static, taking the screen manager, player and alpha as arguments, so it needs no
        /// MenuScreen instance. Each layout field names the physical button whose spot on the
        /// controller image receives one action's description, so remapping an action moves its
        /// label to another button.
        /// </summary>
        public static void DrawControlsLayoutInfo( ScreenManager screenManager, SpriteBatch spriteBatch, PlayerIndex? ControllingPlayer, byte TransitionAlpha )
        {
            ControllerLayouts.LayoutVariant layout;
            if( ControllingPlayer.HasValue )
            {
                // A known player uses the layout chosen in that player's personal settings, and
                // the layout name is drawn with a one-pixel shadow.
                layout = screenManager.ControllerLayouts.Layouts[screenManager.PersonalSettings[(int)ControllingPlayer.Value].ControllerLayout];

                spriteBatch.DrawString( screenManager.Font, layout.Name, new Vector2( 206 + 1, 100 + 1 ), new Color( 0, 0, 0, TransitionAlpha ) );
                spriteBatch.DrawString( screenManager.Font, layout.Name, new Vector2( 206, 100 ), new Color( 255, 255, 255, TransitionAlpha ) );
            }
            else
            {
                // Without a controlling player, layout 0 is used and labelled with a fixed caption
                // drawn 50 pixels further right.
                layout = screenManager.ControllerLayouts.Layouts[0];     // Default controller layout

                spriteBatch.DrawString( screenManager.Font, "Default Controls", new Vector2( 256 + 1, 100 + 1 ), new Color( 0, 0, 0, TransitionAlpha ) );
                spriteBatch.DrawString( screenManager.Font, "Default Controls", new Vector2( 256, 100 ), new Color( 255, 255, 255, TransitionAlpha ) );
            }

            // The controller image is centered on a fixed 1280 by 720 layout, which all button
            // positions in DrawLayoutButton assume.
            spriteBatch.Draw( screenManager.Icon_XboxController, new Vector2( 1280 / 2 - screenManager.Icon_XboxController.Width / 2, 720 / 2 - screenManager.Icon_XboxController.Height / 2 ), new Color( 255, 255, 255, TransitionAlpha ) );

            // drawn in order from button A to Right Stick
            // Face buttons
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescA, layout.MyA, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescB, layout.MyB, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescX, layout.MyX, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescY, layout.MyY, spriteBatch, TransitionAlpha );

            // Start, Back buttons
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescStart, layout.MyStart, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescBack, layout.MyBack, spriteBatch, TransitionAlpha );

            // Bumpers and stick buttons
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftBumper, layout.MyLeftBumper, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftStickButton, layout.MyLeftStickButton, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightBumper, layout.MyRightBumper, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightStickButton, layout.MyRightStickButton, spriteBatch, TransitionAlpha );

            // D-Pad
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescDPadLeft, layout.MyDPadLeft, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescDPadRight, layout.MyDPadRight, spriteBatch, TransitionAlpha );

            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescDPadUp, layout.MyDPadUp, spriteBatch, TransitionAlpha );
            DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescDPadDown, layout.MyDPadDown, spriteBatch, TransitionAlpha );

            // Triggers
            if( !layout.SwitchTriggers )
            {
                // Trigger labels stay on their own triggers unless the layout swaps them; in that
                // case each description is drawn at the opposite trigger.
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftTrigger, Buttons.LeftTrigger, spriteBatch, TransitionAlpha );
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightTrigger, Buttons.RightTrigger, spriteBatch, TransitionAlpha );
            }
            else
            {
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftTrigger, Buttons.RightTrigger, spriteBatch, TransitionAlpha );
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightTrigger, Buttons.LeftTrigger, spriteBatch, TransitionAlpha );
            }

            // Sticks
            if( ControllingPlayer.HasValue )
            {
                // Stick swapping comes from the player's personal settings rather than the layout;
                // without a controlling player the sticks are never swapped.
                if( !screenManager.PersonalSettings[(int)ControllingPlayer.Value].SwitchThumbSticks )
                {
                    DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftStick, Buttons.LeftThumbstickUp, spriteBatch, TransitionAlpha );
                    DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightStick, Buttons.RightThumbstickUp, spriteBatch, TransitionAlpha );
                }
                else
                {
                    DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftStick, Buttons.RightThumbstickUp, spriteBatch, TransitionAlpha );
                    DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightStick, Buttons.LeftThumbstickUp, spriteBatch, TransitionAlpha );
                }
            }
            else
            {
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescLeftStick, Buttons.LeftThumbstickUp, spriteBatch, TransitionAlpha );
                DrawLayoutButton( screenManager, screenManager.ControllerLayouts.DescRightStick, Buttons.RightThumbstickUp, spriteBatch, TransitionAlpha );
            }
        }

        /// <summary>
        /// Draws a button (and descriptive text) next to the xbox controller image,
        /// at the position of the physical button on the xbox controller, depending on what button to show
        /// </summary>
        private static void DrawLayoutButton( ScreenManager screenManager, string description, Buttons physicalButton, SpriteBatch spriteBatch, byte TransitionAlpha )
        {
            // An empty description draws nothing at all, neither label nor button glyph.
            if( description != string.Empty )
            {
                // theButton is the center of the button glyph and stringPosition is the top-left
                // of the description. A button not handled in the switch leaves both at
                // Vector2.Zero and the glyph empty.
                Vector2 theButton = Vector2.Zero;
                Vector2 stringPosition = Vector2.Zero;

                Vector2 stringSize = screenManager.Font.MeasureString( description );
                Vector2 stringOrigin = Vector2.Zero;

                SpriteFont myFont = screenManager.Font;
                string buttonString = "";
                // Gap in pixels between the glyph edge and text placed beside it.
                float spacingBetweenButtonAndText = 8;

                // Labels are placed in one of four ways: to the right at half the glyph width plus
                // 8, or to the left at half the glyph width plus 8 plus the text width. Otherwise
                // they are centered above, one text height plus half a line up, or centered below,
                // half a line down. LineSpacing is an integer, so halving it truncates.
                switch( physicalButton )
                {
                        //===============================================================
                    case Buttons.A:                                // Button A
                        buttonString = "\u0096";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 330, 720 / 2 + 5 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringSize.X / 2), myFont.LineSpacing / 2 );
                        break;
                        //===============================================================
                    case Buttons.B:                                // Button B
                        buttonString = "\u0097";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 365, 720 / 2 - 30 );
                        // With a glyph 32 pixels wide, the origin is 16, so the B label starts at
                        // X 1005 + 16 + 8 = 1029, half a line above the glyph center at (1005,
                        // 330).
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( stringOrigin.X + spacingBetweenButtonAndText, -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.X:                                // Button X
                        buttonString = "\u0098";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 295, 720 / 2 - 30 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringOrigin.X + spacingBetweenButtonAndText + stringSize.X), -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.Y:                                // Button Y
                        buttonString = "\u0099";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 330, 720 / 2 - 65 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringSize.X / 2), -(stringSize.Y + myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.Start:                            // Start Button
                        buttonString = "\u009A";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 50, 720 / 2 + 110 );
                        // Start's label begins at the glyph's left edge, while Back's label below
                        // ends at the glyph's right edge because the text width is subtracted.
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -stringOrigin.X, myFont.LineSpacing / 2 );
                        break;
                        //===============================================================
                    case Buttons.Back:                             // Back Button
                        buttonString = "\u009B";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 50, 720 / 2 + 110 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( stringOrigin.X - stringSize.X, myFont.LineSpacing / 2 );
                        break;
                        //===============================================================
                    case Buttons.RightThumbstickUp:                // Right Thumbstick
                        buttonString = "";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 160, 720 / 2 + 80 );
                        // Thumbstick entries have no glyph. The text starts at the anchor, and a
                        // line runs from the text's left edge at mid-height to a point on the
                        // controller image, with a half-opaque shadow line one pixel offset.
                        stringPosition = theButton;

                        Oak.Draw2DLine( spriteBatch, screenManager.FadeTexture, new Vector2( 0, stringSize.Y / 2 ) + stringPosition + Vector2.One,
                            new Vector2( 640 + 39, 360 + 1 ), new Color( 0, 0, 0, (byte)(TransitionAlpha * 0.5f) ) );
                        Oak.Draw2DLine( spriteBatch, screenManager.FadeTexture, new Vector2( 0, stringSize.Y / 2 ) + stringPosition, new Vector2( 640 + 38, 360 ), new Color( 255, 255, 255, TransitionAlpha ) );
                        break;
                        //===============================================================
                    case Buttons.RightStick:                       // Right Stick Button
                        buttonString = "";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 160, 720 / 2 + 80 );
                        // The stick-button label uses the same anchor as its thumbstick and sits
                        // one line below that thumbstick's label.
                        stringPosition = new Vector2( theButton.X, theButton.Y + screenManager.Font.LineSpacing );
                        break;
                        //===============================================================
                    case Buttons.LeftThumbstickUp:                 // Left Thumbstick
                        buttonString = "";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 150, 720 / 2 - 70 );
                        // The left thumbstick label ends at the anchor, so its pointer line starts
                        // at the text's right edge instead.
                        stringPosition = new Vector2( theButton.X - stringSize.X, theButton.Y );
                        Oak.Draw2DLine( spriteBatch, screenManager.FadeTexture, new Vector2( stringSize.X, stringSize.Y / 2 ) + stringPosition + Vector2.One,
                            new Vector2( 640 - 82, 360 - 49 ), new Color( 0, 0, 0, (byte)(TransitionAlpha * 0.5f) ) );
                        Oak.Draw2DLine( spriteBatch, screenManager.FadeTexture, new Vector2( stringSize.X, stringSize.Y / 2 ) + stringPosition, new Vector2( 640 - 83, 360 - 50 ), new Color( 255, 255, 255, TransitionAlpha ) );
                        break;
                        //===============================================================
                    case Buttons.LeftStick:                        // Left Stick Button
                        buttonString = "";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 150, 720 / 2 - 70 );
                        stringPosition = new Vector2( theButton.X - stringSize.X, theButton.Y + screenManager.Font.LineSpacing );
                        break;
                        //===============================================================
                    case Buttons.LeftTrigger:                      // Left Trigger
                        buttonString = "\u009E";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        // Triggers sit near the top of the image at Y 180, 80 pixels either side
                        // of center, with their labels on the outer side.
                        theButton = new Vector2( 1280 / 2 - 80, 155 + 25 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringOrigin.X + spacingBetweenButtonAndText + stringSize.X), -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.RightTrigger:                     // Right Trigger
                        buttonString = "¡";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 80, 155 + 25 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( stringOrigin.X + spacingBetweenButtonAndText, -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.LeftShoulder:                     // Bumper Left (LB)
                        buttonString = "\u009C";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 90, 720 / 2 - 120 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringOrigin.X + spacingBetweenButtonAndText + stringSize.X), -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.RightShoulder:                    // Bumper Right (RB)
                        buttonString = "\u009F";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 + 90, 720 / 2 - 120 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( stringOrigin.X + spacingBetweenButtonAndText, -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                        // Draw DPad Buttons with text description around it:
                        //===============================================================
                    case Buttons.DPadUp:                           // DPad UP
                        // All four D-pad cases share one anchor at (310, 430) and the same glyph,
                        // so only the label offset differs: up above, down below, right to the
                        // right and left to the left.
                        buttonString = "¨";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 330, 720 / 2 + 70 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringSize.X / 2), -(stringSize.Y + myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.DPadDown:                         // DPad DOWN
                        buttonString = "¨";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 330, 720 / 2 + 70 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringSize.X / 2), myFont.LineSpacing / 2 );
                        break;
                        //===============================================================
                    case Buttons.DPadRight:                        // DPad RIGHT
                        buttonString = "¨";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 330, 720 / 2 + 70 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( stringOrigin.X + spacingBetweenButtonAndText, -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                    case Buttons.DPadLeft:                         // DPad LEFT
                        buttonString = "¨";
                        stringOrigin = myFont.MeasureString( buttonString ) / 2;

                        theButton = new Vector2( 1280 / 2 - 330, 720 / 2 + 70 );
                        stringPosition = new Vector2( theButton.X, theButton.Y ) + new Vector2( -(stringOrigin.X + spacingBetweenButtonAndText + stringSize.X), -(myFont.LineSpacing / 2) );
                        break;
                        //===============================================================
                }


                // The glyph is drawn with its origin subtracted, so theButton is its center; black
                // goes one pixel down and right first with white on top, and the description
                // follows with the same shadow.
                spriteBatch.DrawString( screenManager.Font, buttonString, theButton + new Vector2( 1f, 1f ) - stringOrigin, new Color( 0, 0, 0, TransitionAlpha ) );
                spriteBatch.DrawString( screenManager.Font, buttonString, theButton - stringOrigin, new Color( 255, 255, 255, TransitionAlpha ) );

                spriteBatch.DrawString( screenManager.Font, description, stringPosition + new Vector2( 1f, 1f ), new Color( 0, 0, 0, TransitionAlpha ) );
                spriteBatch.DrawString( screenManager.Font, description, stringPosition, new Color( 255, 255, 255, TransitionAlpha ) );
            }

        }

        /// <summary>
        /// Empty hook called at the end of Update, for derived screens' animations.
        /// </summary>
        protected virtual void UpdateAnimations()
        {

        }
        /// <summary>
        /// Empty hook that derived screens can override for 3D drawing.
        /// </summary>
        protected virtual void DrawMenu3DStuff()
        {
        }

        #region Restore_MENU_3DSettings()
        /// <summary>
        /// Puts the shared graphics device back into a 3D-ready state: counter-clockwise back-face
        /// culling and depth testing on. Blending and alpha testing go off with One and Zero
        /// factors, so source colors replace the target. Sampler 0 gets wrapping with linear
        /// magnification and anisotropic minification. XNA's SpriteBatch changes several of these
        /// states when it draws, so calling this after 2D drawing lets 3D rendering start from
        /// known settings.
        /// </summary>
        public static void Restore_MENU_3DSettings()
        {
            PhysCoop.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            PhysCoop.graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            PhysCoop.graphics.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            PhysCoop.graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            PhysCoop.graphics.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            PhysCoop.graphics.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Always;
            PhysCoop.graphics.GraphicsDevice.RenderState.ReferenceAlpha = 0;

            // Wrap addressing makes texture coordinates outside 0 to 1 repeat the texture.
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0;
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;
            // Caps anisotropy at 4 but never above what the device reports it supports.
            PhysCoop.graphics.GraphicsDevice.SamplerStates[0].MaxAnisotropy = Math.Min( 4, PhysCoop.graphics.GraphicsDevice.GraphicsDeviceCapabilities.MaxAnisotropy );
        }
        #endregion
    }
}
