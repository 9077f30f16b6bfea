/*
 * Title-screen popup that waits for a player to press Start and records that player as the main
 * player. On a first run, the title image slides down from above the screen over 30 timer ticks.
 * On the frame it arrives, a one-time burst of particles is spread over it. Later runs jump
 * straight to the final position with no burst. UpdateAnimations writes the title's top Y into
 * ScreenManager.TitleImage_CenterX_TopY_Pos every frame.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysCoop
{
    class StartMenuScreen : MenuScreen
    {
        private bool spawnedEffects;

        /// <summary> Constructor. The first run will have no main menu in the background </summary>
        public StartMenuScreen(bool FirstRun)
            : base("")
        {
            IsPopup = true;
            // With FirstRun false, spawnedEffects starts true, so no burst is made. GenericTimer
            // at Int32.MaxValue also makes the slide factor clamp to 1 at once, so the title
            // starts at its end position.
            spawnedEffects = !FirstRun;
            if (spawnedEffects)
                GenericTimer = Int32.MaxValue;

            MenuEntry startGameMenuEntry = new MenuEntry("Press Start", false, false, false);

            startGameMenuEntry.Selected += StartGameMenuEntrySelected;

            MenuEntries.Add(startGameMenuEntry);
        }

        private void StartGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.selectedStorage = null;
            ScreenManager.MainPlayer = e.PlayerIndex;

            ScreenManager.AskForMainProfile = true;

            ExitScreen();
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Just nothing! no Cancel for this screen
        }

        protected override void UpdateAnimations()
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            // The start Y is -(title height + safe-area top), so the image begins fully above the
            // screen.
            float TitleTopPos_Y = -ScreenManager.TitleImage.Height - viewport.TitleSafeArea.Top;

            // Smoothly scroll the headline towards its current position.
            float TitleLocationPercentage = MathHelper.Clamp(GenericTimer / 30.0f, 0, 1);

            // The title moves by the factor times that same distance, so it ends at 0. Example:
            // height 200 and safe top 36 give -236 at the start, -118 at GenericTimer 15, and 0
            // from 30 on.
            TitleTopPos_Y += TitleLocationPercentage * (ScreenManager.TitleImage.Height + viewport.TitleSafeArea.Top);

            // The burst fires on the first frame the factor reaches 1; spawnedEffects then stays
            // true, so it never repeats.
            if (!spawnedEffects)
                if (TitleLocationPercentage == 1.0f)
                {
                    spawnedEffects = true;

                    // Create "Killer Stars"

                    Vector2 topLeft = new Vector2(viewport.TitleSafeArea.Center.X - ScreenManager.TitleImage.Width / 2f,
                                                  TitleTopPos_Y +
                                                  ScreenManager.TitleImage.Height * 0.2f +
                                                  viewport.TitleSafeArea.Top);
                    Vector2 widthHeight = new Vector2(ScreenManager.TitleImage.Width, ScreenManager.TitleImage.Height); // Real Title Texture

                    Vector2 center = topLeft + widthHeight * 0.5f;


                    // The grid covers the title's size starting 0.2 of its height below the title
                    // top, with particles every 5 pixels down and 20 across. Each particle is sent
                    // away from the grid's center at a random speed below 4.
                    for (float i = topLeft.Y; i < topLeft.Y + widthHeight.Y; i += 5.0f)
                        for (float j = topLeft.X; j < topLeft.X + widthHeight.X; j += 20.0f)
                            ScreenManager.GGRes.GGRESParticleSystem2D.CreateParticle(new Vector2(j, i),
                                                                                     Vector2.Normalize(new Vector2(j, i) - center) *
                                                                                     ((float)ScreenManager.Rnd.NextDouble() * 4f),
                                                                                     (float)ScreenManager.Rnd.NextDouble() * 0.03f + 0.02f,
                                                                                     0.5f, new Rectangle(1476, 1988, 56, 56),
                                                                                     new Color(200, 250, 200, 20),
                                                                                     (float)ScreenManager.Rnd.NextDouble() * MathHelper.TwoPi,
                                                                                     Vector2.Zero, 0.003f);
                }

            ScreenManager.TitleImage_CenterX_TopY_Pos.Y = TitleTopPos_Y;
        }
    }
}
