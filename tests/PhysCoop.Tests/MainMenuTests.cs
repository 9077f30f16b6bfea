/*
 * Walks the main menu from a fresh start on each test: Start Game creating and later reloading
 * Save0.sav, How to Play paging, Credits, and the unlock refused for a profile not on LIVE. It
 * also covers the ways out through the exit prompt: in trial mode the nag screen either flags a
 * purchase or ends the program, and in the full version confirming exits at once. Each test first
 * calls ToMainMenu on a new harness, so menu positions count from the first entry. The
 * full-version test clears the static trial flag and restores it in finally.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace PhysCoop.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void StartGameOpensGameSetupAndCreatesSave0ThenLoadsIt()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // A on the first entry opens game setup and creates Save0.sav with difficulty 1,
                // the Normal that a new save shows.
                h.Press("P1.A");
                h.Wait(60);

                Assert.NotNull(h.Top<GameSetupMenuScreen>());
                Assert.Contains("<GameDifficulty>1</GameDifficulty>", h.SavedFile("Save0.sav"));

                h.Press("P1.B");
                h.Wait(60);
                // The save is edited on disk while the main menu is up. Seeing 3 and Master after
                // Start Game again shows that an existing Save0.sav is loaded, not replaced.
                File.WriteAllText(Path.Combine(h.SaveFolder, "Save0.sav"),
                    h.SavedFile("Save0.sav").Replace("<GameDifficulty>1<", "<GameDifficulty>3<"));
                h.Press("P1.A");
                h.Wait(60);

                Assert.Equal(3, h.ScreenManager.GameSaveInfo.GameDifficulty);
                Assert.Contains("Difficulty: Master", h.Text);
            }
        }

        [Fact]
        public void HowToPlayPagesForwardAndBack()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press("P1.DPadDown");
                h.Press("P1.A");
                h.Wait(40);
                Assert.Contains("1 of 6", h.Text);

                // The waits between page presses let each page change finish before the next
                // press.
                h.Press("P1.DPadRight");
                h.Wait(30);
                h.Press("P1.DPadRight");
                h.Wait(30);
                Assert.Contains("3 of 6", h.Text);

                h.Press("P1.DPadLeft");
                h.Wait(30);
                Assert.Contains("2 of 6", h.Text);
                // A single HowToPlayMenuScreen on the stack shows that paging changes pages inside
                // one screen instead of stacking one per page.
                Assert.Single(h.Screens.OfType<HowToPlayMenuScreen>());

                h.Press("P1.B");
                h.Wait(40);
                Assert.Null(h.Top<HowToPlayMenuScreen>());
                // After B the main menu is drawn again, with How to Play among its drawn entries.
                Assert.Contains("How to Play", h.Text);
            }
        }

        [Fact]
        public void CreditsOpensAndCloses()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Up from the first entry wraps to the bottom: two presses reach Credits, and one
                // reaches the exit entry used by the full-version test.
                h.Press("P1.DPadUp");
                h.Wait(20);
                h.Press("P1.DPadUp");
                h.Press("P1.A");
                h.Wait(40);
                Assert.NotNull(h.Top<CreditsMenuScreen>());

                h.Press("P1.B");
                h.Wait(40);
                Assert.Null(h.Top<CreditsMenuScreen>());
                Assert.Contains("Credits", h.Text);
            }
        }

        [Fact]
        public void UnlockFullGameIsRefusedForAProfileNotOnLive()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press("P1.DPadDown");
                h.Wait(20);
                h.Press("P1.DPadDown");
                h.Press("P1.A");
                h.Wait(30);

                // The expected text, with its line break and leading space, must equal one drawn
                // string whole. The purchase flag stays off and the game stays in trial mode.
                Assert.Contains("You must Sign In with a LIVE profile that is\n allowed to purchase content.", h.Text);
                Assert.False(h.ScreenManager.UserWantsToBuy);
                Assert.True(Guide.IsTrialMode);
            }
        }

        /// Back on the main menu asks to exit; confirming in trial mode opens the nag screen, whose input waits a second.
        static void ToNagScreen(GameHarness h)
        {
            // Seventy frames are stepped after confirming so that the nag screen's input delay has
            // passed before a test presses anything.
            h.ToMainMenu();
            h.Press("P1.B");
            h.Wait(20);
            Assert.Contains("Are you sure you want to exit?", h.Text);
            h.Press("P1.A");
            h.Wait(70);
        }

        [Fact]
        public void ExitInTrialOpensTheNagScreenWhoseXFlagsAPurchaseAndGoesToTheStartScreen()
        {
            using (GameHarness h = new GameHarness())
            {
                ToNagScreen(h);
                Assert.NotNull(h.Top<NagMenuScreen>());

                // X on the nag screen flags a purchase and returns to the start screen without
                // ending the program.
                h.Press("P1.X");

                Assert.True(h.ScreenManager.UserWantsToBuy);
                Assert.NotNull(h.Top<StartMenuScreen>());
                Assert.False(h.Game.ExitRequested);
            }
        }

        [Fact]
        public void BOnTheNagScreenEndsTheProgram()
        {
            using (GameHarness h = new GameHarness())
            {
                ToNagScreen(h);
                h.Press("P1.B");

                Assert.True(h.Game.ExitRequested);
            }
        }

        [Fact]
        public void ExitInTheFullVersionEndsTheProgramOnConfirm()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    // Trial mode is static state, so it is turned off inside try and restored in
                    // finally for the tests that follow.
                    Guide.SimulateTrialMode = false;
                    h.ToMainMenu();
                    h.Press("P1.DPadUp");
                    h.Press("P1.A");
                    h.Wait(20);
                    // With trial mode off, the confirm ends the program at once, with no nag
                    // screen in between.
                    h.Press("P1.A");

                    Assert.Null(h.Top<NagMenuScreen>());
                    Assert.True(h.Game.ExitRequested);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            }
        }
    }
}
