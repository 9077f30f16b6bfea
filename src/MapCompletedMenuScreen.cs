/*
 * Popup shown after a map is won. It reveals the round's statistics line by line on a timer and
 * lets players advance, restart or leave. GenericTimer drives both UpdateAnimations, which plays a
 * cue at each reveal time, and DrawStatistics, which draws each line once the timer passes the
 * same thresholds, so the two sets of numbers must stay matched. On the first frame a line is
 * drawn, it spawns a particle burst over its text through Create2D_StatisticsRectBoom, using the
 * particle system fetched in LoadContent. The line's flag in Statistics is then cleared so the
 * burst is not repeated. Selecting the hidden entry moves on by difficulty order, X restarts the
 * map, and cancel leaves to game setup or the main menu.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    class MapCompletedMenuScreen : MenuScreen
    {
        #region Variables

        private ContentManager content;
        private Statistics stats;
        private SoundBank soundBank;
        private ParticleSystem2D particleSystem2D;

        private Random rnd = new Random();

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MapCompletedMenuScreen(Statistics statistics, SoundBank SoundBank)
            : base("Map Completed")
        {
            stats = statistics;
            soundBank = SoundBank;

            IsPopup = true;
            inputDelay = 90;

            // Selecting this single entry is the next-map action, handled by OkMenuEntrySelected.
            MenuEntry OkMenuEntry = new MenuEntry("", false, false, false); //Invisible! Special peculiarity ^^

            // Hook up menu event handlers.
            OkMenuEntry.Selected += OkMenuEntrySelected;

            // Add our menu entries to our menu.
            MenuEntries.Add(OkMenuEntry);

            // These entries only describe the controls; the actions themselves are
            // OkMenuEntrySelected, OnSelectX and OnCancel.
            infoEntryList = new System.Collections.Generic.List<GameScreen.InfoEntry>();
            infoEntryList.Add(new GameScreen.InfoEntry("\u0096 Next Map", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0098 Restart Map", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0097 Game Setup", false));
        }

        /// <summary>
        /// Event handler for when the Ok menu entry is selected.
        /// </summary>
        private void OkMenuEntrySelected(object sender, PlayerIndexEventArgs e) //Next map!
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");

            bool NeedToGoBack = false;

            // Sorting runs before the index lookup, and the index is then used with
            // MapsContainer.Maps, so index + 1 is the next map in difficulty order.
            ScreenManager.MapsContainer.SortByDifficulty();

            int currentMapId = ScreenManager.GameSaveInfo.CurrentMapId;
            int currentEntryID = ScreenManager.FindMapListIndex(currentMapId);
                
            // Nowhere to advance when this is the last map in the list.
            if (currentEntryID >= ScreenManager.MapsContainer.Maps.Count - 1)
                NeedToGoBack = true;

            // The !NeedToGoBack test short-circuits for the last map, so Maps[currentEntryID + 1]
            // is read only when it exists. Example with 10 maps: index 9 already goes back, while
            // index 8 in trial mode goes back only if Maps[9] is locked on trial.
            if (!NeedToGoBack && Guide.IsTrialMode && ScreenManager.MapsContainer.Maps[currentEntryID + 1].LockedOnTrial)
                NeedToGoBack = true;

            // is currentMap the last map on the list?
            if (NeedToGoBack)
            {
                // Then simply return to GameSetup
                if (ScreenManager.UseGameSetup)
                {
                    ScreenManager.GoToGameSetup();
                }
                else
                {
                    ScreenManager.GoToMainMenu();
                }
            }
            else
            {
                // NewMapSelected runs before the GameplayScreen is built, and the new screen is
                // created from GameSaveInfo.CurrentMapId as it stands after that call.
                ScreenManager.NewMapSelected(currentEntryID + 1);
                ScreenManager.SwitchToInGameMusic();

                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayScreen(ScreenManager.GameSaveInfo.CurrentMapId));
            }
        }

        /// <summary>
        /// When the user cancels the replayscreen, it should act
        /// like the player chose 'back to gamesetup'.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Just go back to gamesetup
            if (ScreenManager.UseGameSetup)
            {
                ScreenManager.GoToGameSetup();
            }
            else
            {
                ScreenManager.GoToMainMenu();
            }
        }

        protected override void OnSelectX(PlayerIndex playerIndex) // Map restart!
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");

            // Reloads the same CurrentMapId. Unlike the next-map path, this passes false as the
            // second argument to LoadingScreen.Load and does not call SwitchToInGameMusic.
            LoadingScreen.Load(ScreenManager, false, playerIndex,
                               new GameplayScreen(ScreenManager.GameSaveInfo.CurrentMapId));
        }


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // The ContentManager is created once and reused if content is loaded again;
            // UnloadContent releases everything loaded through it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            infoTexture = content.Load<Texture2D>(@"ScreenManagerResources\MapCompletedImage");

            // Create2D_StatisticsRectBoom uses this field, so the bursts depend on LoadContent
            // having run first.
            particleSystem2D = ScreenManager.GGRes.GGRESParticleSystem2D;
        }


        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion

        /// <summary>
        /// This gets called every frame and is a good place to partly control the life of your animations/particles... 
        /// </summary>
        protected override void UpdateAnimations()
        {
            // Each cue time equals a reveal threshold in DrawStatistics, so a sound plays as each
            // line appears. The equality test plays each cue only on the frame the timer holds
            // that exact value.
            if (GenericTimer == 30)
                soundBank.PlayCue("StatisticAppear");

            if (GenericTimer == 60)
                soundBank.PlayCue("StatisticAppear");

            if (GenericTimer == 90)
                soundBank.PlayCue("StatisticAppear");

            if (GenericTimer == 130)
                soundBank.PlayCue("StatisticAppear");

            if (GenericTimer == 160)
                soundBank.PlayCue("StatisticAppear");


            // Same condition and time as the "New Hiscore!" text drawn in DrawStatistics.
            if (stats.TotalScore > stats.LastHiScore)
                if (GenericTimer == 190)
                    soundBank.PlayCue("NewHiscore");
        }


        public void DrawStatistics(SpriteBatch spriteBatch)
        {
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            #region Variables

            float screenCenter = viewport.TitleSafeArea.Center.X;

            float startYTitlePos = -font.LineSpacing;
            float finalTitlePos = viewport.TitleSafeArea.Top + 64;
            // The title slides from just above the screen to 64 pixels below the safe-area top
            // over 60 timer ticks. Example: LineSpacing 30 and safe top 36 give a start of -30 and
            // an end of 100; at GenericTimer 30 the factor is 0.5, so Y = -30 + 130 * 0.5 = 35.
            float titleYlevel = startYTitlePos + Math.Abs(finalTitlePos - startYTitlePos) * MathHelper.Clamp(GenericTimer / 60f, 0f, 1f);

            #endregion

            DrawCenteredText(spriteBatch, stats.TitleMessage, new Vector2(screenCenter, titleYlevel));


            Vector2 DiagramPos = new Vector2(viewport.TitleSafeArea.Center.X - 180, viewport.TitleSafeArea.Center.Y - 128);

            // Draw player statistics
            float[] slotLefts = new float[GameLimits.MaxPlayers];
            // Each player gets a 128-pixel column offset by 5; player 2's column starts at
            // DiagramPos.X + 261.
            for (int i = 0; i < GameLimits.MaxPlayers; i++) slotLefts[i] = DiagramPos.X + (128 * i) + 5;

            // Draw background of tiny "sigils"
            for (int i = 0; i < GameLimits.MaxPlayers; i++)
            {
                // This 68-pixel square in the player's colour is centered at slotLeft + 64. It
                // extends 2 pixels beyond the 64-pixel picture or placeholder drawn over it,
                // leaving a coloured border.
                spriteBatch.Draw(ScreenManager.FadeTexture, new Rectangle((int)(slotLefts[i] + 64 - 34), (int)(DiagramPos.Y - 66 - 5), 68, 68),
                                 new Color(ScreenManager.PlayerColors[i].X, ScreenManager.PlayerColors[i].Y, ScreenManager.PlayerColors[i].Z));

                // The gamer picture appears only for a player who is both signed in and in the
                // game; any other slot gets a flat 64-pixel square.
                if (ScreenManager.PlayerIsSignedIn[i] && ScreenManager.PlayerIsInGame[i])
                    spriteBatch.Draw(ScreenManager.StoredGamerProfile[i].GamerPicture, new Vector2(slotLefts[i] + 64 - 32, DiagramPos.Y - 64 - 5), Color.White);
                else
                {
                    spriteBatch.Draw(ScreenManager.FadeTexture, 
                        new Rectangle((int)(slotLefts[i] + 64 - 32), (int)(DiagramPos.Y - 64 - 5), 64, 64), 
                        new Color(170, 200, 170));
                }
            }

            // Each drawn line advances nowDrawPos, so a line's height depends on how many lines
            // came before it in this frame.
            Vector2 nowDrawPos = DiagramPos;

            // Display hit statistics
            if (GenericTimer >= 30) //first
                DrawPlayerStatsLine(@"Player Score", stats.PlayerScoreString, ref stats.f_PlayerScore, spriteBatch, font, DiagramPos, slotLefts, 128.0f, ref nowDrawPos);
            

            if (GenericTimer >= 60) //second
                DrawPlayerStatsLine(@"Enemies Destroyed", stats.EnemiesDestroyedString, ref stats.f_EnemiesDestroyed, spriteBatch, font, DiagramPos, slotLefts, 128.0f, ref nowDrawPos);
                

            if (GenericTimer >= 90) //next
                DrawPlayerStatsLine(@"Friendly Fire", stats.FriendlyFireString, ref stats.f_FriendlyFire, spriteBatch, font, DiagramPos, slotLefts, 128.0f, ref nowDrawPos);


            // Leaves one empty line before the totals. Because the thresholds increase, all three
            // player rows are already drawn when Total Score appears at 130, so its position does
            // not jump.
            nowDrawPos.Y += font.LineSpacing;

            if (GenericTimer >= 130)
                DrawInfoLine(@"Total Score", stats.TotalScoreString, ref stats.f_TotalScore, spriteBatch, font, DiagramPos, ref nowDrawPos);
                

            if (GenericTimer >= 160)
                DrawInfoLine(@"Current Hiscore", stats.LastHiScoreString, ref stats.f_LastHiscore, spriteBatch, font, DiagramPos, ref nowDrawPos);
                

            if (stats.TotalScore > stats.LastHiScore)
                if (GenericTimer >= 190)
                {
                    spriteBatch.DrawString(font, "New Hiscore!",
                        new Vector2(viewport.TitleSafeArea.Center.X, viewport.TitleSafeArea.Bottom - font.LineSpacing * 2),
                        Color.Gold, 0, font.MeasureString("New Hiscore!") * 0.5f, Oak.SinScale(GenericTimer, 60) * 0.05f + 1, SpriteEffects.None, 0);
                }
        }

        /// <summary>
        /// Draws one titled row with a value under each player's column, then moves LinePos down
        /// one line. FirstDisplay belongs to Statistics and is passed by ref: while it is true,
        /// bursts are spawned over the title and every value, and it is then set false so later
        /// frames only draw. playerStats needs at least GameLimits.MaxPlayers entries.
        /// </summary>
        private void DrawPlayerStatsLine(string Title, string[] playerStats, ref bool FirstDisplay,
                                         SpriteBatch spriteBatch, SpriteFont font, Vector2 DiagramPos, float[] slotLeftX, float PlayerSpacing,
                                         ref Vector2 LinePos)
        {
            if (FirstDisplay)
            {
                Vector2 stringTextSize = font.MeasureString(Title);
                // The burst area spans the title's measured width, ending at LinePos.X, with its
                // top at LinePos.Y.
                Create2D_StatisticsRectBoom(LinePos - new Vector2(stringTextSize.X, 0), stringTextSize);
            }

            Oak.DrawLeftSideText(spriteBatch, font, Title, LinePos, Color.White);

            // append player stats
            for (int i = 0; i < GameLimits.MaxPlayers; i++)
            {
                // Values are placed at slotLeftX[i] + PlayerSpacing, which is the right edge of
                // each column when PlayerSpacing is 128.
                Oak.DrawLeftSideText(spriteBatch, font, playerStats[i], new Vector2(slotLeftX[i] + PlayerSpacing, LinePos.Y), Color.White);

                if (FirstDisplay)
                {
                    Vector2 stringTextSize = font.MeasureString(playerStats[i]);
                    // This burst area also ends at the value's X position, but its top sits one
                    // text height above LinePos.Y.
                    Create2D_StatisticsRectBoom(new Vector2(slotLeftX[i] + PlayerSpacing - stringTextSize.X, LinePos.Y - stringTextSize.Y), stringTextSize);
                }
            }
            FirstDisplay = false;

            LinePos.Y += font.LineSpacing;
        }

        /// <summary>
        /// Single-value counterpart of DrawPlayerStatsLine. The value is drawn with
        /// SpriteBatch.DrawString starting 32 pixels right of diagramPos.X instead of per column,
        /// with the same once-only burst and the same line advance.
        /// </summary>
        private void DrawInfoLine(string Title, string info, ref bool FirstDisplay,
                                  SpriteBatch spriteBatch, SpriteFont font, Vector2 diagramPos,
                                  ref Vector2 LinePos)
        {
            if (FirstDisplay)
            {
                Vector2 stringTextSize = font.MeasureString(Title);
                Create2D_StatisticsRectBoom(LinePos - new Vector2(stringTextSize.X, 0), stringTextSize);
            }

            Oak.DrawLeftSideText(spriteBatch, font, Title, LinePos, Color.White);

            spriteBatch.DrawString(font, info, new Vector2(diagramPos.X + 32, LinePos.Y), Color.White);

            if (FirstDisplay)
            {
                Vector2 stringTextSize = font.MeasureString(info);
                Create2D_StatisticsRectBoom(new Vector2(diagramPos.X + 32, LinePos.Y - stringTextSize.Y), stringTextSize);
            }
            FirstDisplay = false;

            LinePos.Y += font.LineSpacing;
        }

        /// <summary>
        /// Spawns a grid of particles over a rectangle, one every 20 pixels across and every 5
        /// pixels down, each pushed away from the rectangle's center at a random speed below 4.
        /// Example: a 100 by 20 rectangle gives columns at offsets 0, 20, 40, 60 and 80 and rows at
        /// 0, 5, 10 and 15, so 20 particles. A zero width or height spawns none.
        /// </summary>
        public void Create2D_StatisticsRectBoom(Vector2 TopLeft, Vector2 WidthHeight)
        {
            float InitialScale = 0.3f;
            float SpaceBetweenColumns = 20.0f;
            float SpaceBetweenRaws = 5f;

            Vector2 Center = TopLeft + WidthHeight * 0.5f;

            for (float i = TopLeft.Y; i < TopLeft.Y + WidthHeight.Y; i += SpaceBetweenRaws)
                for (float j = TopLeft.X; j < TopLeft.X + WidthHeight.X; j += SpaceBetweenColumns)
                    particleSystem2D.CreateParticle(new Vector2(j, i),
                                                    Vector2.Normalize(new Vector2(
                                                        j, i) - Center) * ((float)rnd.NextDouble() * 4f),
                                                    (float)rnd.NextDouble() * 0.015f + 0.01f, InitialScale, new Rectangle(1604, 1988, 56, 56), Color.PowderBlue,
                                                    (float)rnd.NextDouble() * MathHelper.TwoPi, Vector2.Zero, 0.002f);
        }
    }
}
