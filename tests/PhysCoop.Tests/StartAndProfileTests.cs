/*
 * Drives the harness through sign-in, storage and sign-out. It checks how pressing Start on an
 * unsigned pad signs in a profile and then picks the main player. It checks that settings are read
 * from the selected storage or fall back to defaults. It also covers what each kind of sign-out
 * does: the main player signing out from menus or during a map load returns to the start screen,
 * while another player signing out rebuilds the main menu or removes that player's character from
 * play.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace PhysCoop.Tests
{
    public class StartAndProfileTests
    {
        [Fact]
        public void StartOnAPadNotSignedInSignsItInAndTheNextStartMakesItTheMainPlayer()
        {
            using (GameHarness h = new GameHarness())
            {
                // The long wait lets the opening screens settle before input is sent.
                h.Wait(200);
                h.Press("P2.Start");
                // The first Start on pad two only signs its profile in; the start screen stays on
                // top.
                h.Wait(60);

                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.Two]);
                Assert.NotNull(h.Top<StartMenuScreen>());
                Assert.Null(h.Top<MainMenuScreen>());

                // A second Start from the now signed-in pad moves on to the main menu and makes
                // that pad the main player.
                h.Press("P2.Start");
                h.Wait(60);

                Assert.NotNull(h.Top<MainMenuScreen>());
                Assert.Equal(PlayerIndex.Two, h.ScreenManager.MainPlayer);
                // Slot 1 of `PlayerIsInGame` belongs to `PlayerIndex.Two`.
                Assert.True(h.ScreenManager.PlayerIsInGame[1]);
            }
        }

        [Fact]
        public void TheChosenStorageGivesTheSettingsFilesOrTheDefaults()
        {
            using (GameHarness h = new GameHarness())
            {
                // Only the player file is written before storage is chosen. The profile values
                // come from disk, while global brightness falls from 2 to 5 because no global
                // settings file exists.
                Directory.CreateDirectory(h.SaveFolder);
                File.WriteAllText(Path.Combine(h.SaveFolder, "Player1.cfg"),
                    "<ProfileSettings><Sensitivity>8</Sensitivity><GamePadVibration>false</GamePadVibration></ProfileSettings>");
                h.ScreenManager.GlobalSettings.Brightness = 2;

                h.ToMainMenu();

                Assert.NotNull(h.ScreenManager.selectedStorage);
                Assert.Equal(5, h.ScreenManager.GlobalSettings.Brightness);
                // `Player1.cfg` fills slot 0 of `PersonalSettings`.
                Assert.Equal(8, h.ScreenManager.PersonalSettings[0].Sensitivity);
                Assert.False(h.ScreenManager.PersonalSettings[0].GamePadVibration);
                Assert.NotNull(h.Top<MainMenuScreen>());
            }
        }

        [Fact]
        public void TheMainPlayerSigningOutReturnsEveryoneToTheStartScreen()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press("P1.A");
                h.Wait(60);
                Assert.NotNull(h.Top<GameSetupMenuScreen>());

                h.Press("P1.SignedOut");
                h.Wait(60);

                Assert.NotNull(h.Top<StartMenuScreen>());
                Assert.Null(h.Top<GameSetupMenuScreen>());
                Assert.Contains("The Main Player Signed Out,\nyou are now returned to the Start Menu.", h.Text);
            }
        }

        [Fact]
        public void TheMainPlayerSigningOutWhileAMapLoadsReturnsToTheStartScreen()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToGameSetup();
                h.Press("P1.A");
                // Start Game on game setup puts the loading screen on top straight away, before
                // any frame passes.
                Assert.NotNull(h.Top<LoadingScreen>());
                h.Press("P1.SignedOut");
                h.Wait(60);

                Assert.NotNull(h.Top<StartMenuScreen>());
                Assert.Null(h.Top<LoadingScreen>());
                Assert.Null(h.Top<GameplayScreen>());
            }
        }

        [Fact]
        public void AnotherPlayerSigningOutWithOneMenuLeftGoesToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Another player is signed in through the Guide, so pad two has a profile to sign
                // out.
                Guide.ShowSignIn(4, false);
                h.Wait(1);
                MainMenuScreen menu = h.Top<MainMenuScreen>();
                // With the background gone, only the main menu is left, which is the case this
                // test covers.
                h.ScreenManager.RemoveScreen(h.Top<BackgroundScreen>());

                h.Press("P2.SignedOut");
                h.Wait(60);

                Assert.NotNull(h.Top<BackgroundScreen>());
                Assert.NotSame(menu, h.Top<MainMenuScreen>());
                // Sign-out replaces the old menu with a new main menu and background.
                Assert.DoesNotContain(menu, h.Screens);
            }
        }

        [Fact]
        public void AnotherPlayerSigningOutDuringPlayLeavesTheGame()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press("P1.A");
                h.Wait(60);
                h.Press("P2.X");
                h.Wait(5);
                h.Press("P2.X");
                h.Wait(5);
                // Two X presses from pad two on game setup leave player two in the game before the
                // map starts.
                Assert.True(h.ScreenManager.PlayerIsInGame[1]);
                h.Press("P1.A");
                h.Wait(200);
                GameplayScreen play = h.Top<GameplayScreen>();
                Assert.Contains(play.playerList[1], play.AllCharactersInGame);

                h.Press("P2.SignedOut");
                h.Wait(30);

                Assert.False(h.ScreenManager.PlayerIsInGame[1]);
                Assert.DoesNotContain(play.playerList[1], play.AllCharactersInGame);
                Assert.Contains(play.playerList[0], play.AllCharactersInGame);
                // The same gameplay screen keeps running with player one's character only.
                Assert.Same(play, h.Top<GameplayScreen>());
            }
        }
    }
}
