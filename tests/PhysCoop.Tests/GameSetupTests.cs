/*
 * Drives the game setup menu through GameHarness, with one fresh game and storage folder per test:
 * it presses scripted pad buttons, then checks the drawn text, the screen stack, ScreenManager's
 * player flags and the Save0.sav on disk. The three tests cover three things: the difficulty
 * option wrapping both ways and being saved; pads signing in, joining, leaving and opening player
 * settings; and the map list, which denies a locked map in trial mode but saves the choice in the
 * full version. Guide.SimulateTrialMode is static and shared by every test, so the test that
 * clears it sets it back in a finally block.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace PhysCoop.Tests
{
    public class GameSetupTests
    {
        [Fact]
        public void DifficultyStepsAroundAndIsSavedAndBackSavesToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToGameSetup();
                // h.Text is a list of drawn strings, so Assert.Contains here needs one whole
                // string to match exactly, while SavedFile's result is searched as a substring.
                Assert.Contains("Difficulty: Normal", h.Text);
                // Two presses down reach the difficulty row. Right then steps Normal to Hard, and
                // A also steps forward, to Master, which the save stores as 3.
                h.Press("P1.DPadDown");
                h.Press("P1.DPadDown");
                h.Press("P1.DPadRight");
                // The trailing spaces are part of the drawn label, and the whole-string match
                // fails without them.
                Assert.Contains("Difficulty: Hard   ", h.Text);
                h.Press("P1.A");
                Assert.Contains("Difficulty: Master", h.Text);
                Assert.Contains("<GameDifficulty>3</GameDifficulty>", h.SavedFile("Save0.sav"));
                // Right past the last value, Master, wraps to Easy, and Left from Easy wraps back
                // to Master.
                h.Press("P1.DPadRight");
                Assert.Contains("Difficulty: Easy   ", h.Text);
                h.Press("P1.DPadLeft");
                Assert.Contains("Difficulty: Master", h.Text);

                // The save is deleted before Back, so finding it again with difficulty 3 proves
                // that leaving the menu writes the save, not just the earlier A press.
                File.Delete(Path.Combine(h.SaveFolder, "Save0.sav"));
                h.Press("P1.B");
                h.Wait(60);
                Assert.NotNull(h.Top<MainMenuScreen>());
                Assert.Null(h.Top<GameSetupMenuScreen>());
                Assert.Contains("<GameDifficulty>3</GameDifficulty>", h.SavedFile("Save0.sav"));
            }
        }

        [Fact]
        public void XSignsInJoinsAndLeavesAndYOpensPlayerSettingsForAJoinedPlayer()
        {
            using (GameHarness h = new GameHarness())
            {
                ScreenManager sm = h.ScreenManager;
                h.ToGameSetup();
                // Pad two's first X only signs it in. Index 1 of the player arrays is pad two, as
                // in PlayerIndex.Two.
                h.Press("P2.X");
                h.Wait(2);
                Assert.True(sm.PlayerIsSignedIn[1]);
                Assert.False(sm.PlayerIsInGame[1]);
                Assert.Contains("Player2", h.Text);

                // The second X joins the game. Y from pad three, which has not joined, must open
                // no player settings screen, while Y from pad two opens one controlled by that
                // pad.
                h.Press("P2.X");
                Assert.True(sm.PlayerIsInGame[1]);
                h.Press("P3.Y");
                h.Wait(10);
                Assert.Null(h.Top<PlayerSettingsMenuScreen>());
                h.Press("P2.Y");
                h.Wait(10);
                Assert.Equal(PlayerIndex.Two, h.Top<PlayerSettingsMenuScreen>().ControllingPlayer);
                h.Press("P2.B");
                h.Wait(40);

                // X toggles membership: pad two, already in the game, leaves on this press.
                h.Press("P2.X");
                h.Press("P1.X");
                Assert.False(sm.PlayerIsInGame[1]);
                Assert.True(sm.PlayerIsInGame[0]);
            }
        }

        [Fact]
        public void SelectMapListsTheMapsDeniesTrialLocksAndSavesTheChoice()
        {
            using (GameHarness h = new GameHarness())
            {
                ScreenManager sm = h.ScreenManager;
                h.ToGameSetup();
                // One press down from the top of the setup menu reaches Select Map.
                h.Press("P1.DPadDown");
                h.Press("P1.A");
                h.Wait(10);
                SelectMapMenuScreen select = h.Top<SelectMapMenuScreen>();
                // Five maps with ids 1 to 5 are expected, and each map's name must appear among
                // the drawn strings.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, sm.MapsContainer.Maps.Select(m => m.Id));
                foreach (MapContainer.MapItem map in sm.MapsContainer.Maps)
                    Assert.Contains(map.Name, h.Text);

                // Moving the cursor writes CurrentMapId at once, so map 2 is current before
                // anything is confirmed.
                h.Press("P1.DPadDown");
                Assert.Equal(2, sm.GameSaveInfo.CurrentMapId);
                // In trial mode map 2 is locked: A plays the Menu_Deny cue and the list stays
                // open.
                h.Press("P1.A");
                Assert.Equal("Menu_Deny", sm.MenuSoundBank.Played.Last());
                Assert.False(select.IsExiting);
                // B closes the list and puts CurrentMapId back to 1, dropping the browsed map 2.
                h.Press("P1.B");
                Assert.True(select.IsExiting);
                Assert.Equal(1, sm.GameSaveInfo.CurrentMapId);
                h.Wait(40);

                // With trial mode off the same path opens the list again, two presses down pick
                // map 3, and A accepts it and closes the list.
                Guide.SimulateTrialMode = false;
                try
                {
                    h.Press("P1.A");
                    h.Wait(10);
                    h.Press("P1.DPadDown");
                    h.Press("P1.DPadDown");
                    h.Press("P1.A");
                    h.Wait(2);
                    // An exiting screen stays on the stack while it transitions out, so only
                    // screens not yet exiting are checked.
                    Assert.Null(h.Screens.OfType<SelectMapMenuScreen>().FirstOrDefault(s => !s.IsExiting));
                    Assert.Contains("<CurrentMapId>3</CurrentMapId>", h.SavedFile("Save0.sav"));
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            }
        }
    }
}
