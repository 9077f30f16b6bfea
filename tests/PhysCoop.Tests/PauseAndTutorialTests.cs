/*
 * Checks the pause menu's entries and actions, the tutorial message whose delay counts only while
 * play is not covered, and the frame-rate counter's text over seconds of game time.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace PhysCoop.Tests
{
    public class PauseAndTutorialTests
    {
        [Fact]
        public void PauseMenuResumesOpensPlayerSettingsForAJoinedPlayerAndExitMapConfirmsToGameSetup()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToGameSetup();
                h.StartMap();
                h.Press("P1.Start");
                h.Wait(10);
                foreach (string entry in new[] { "Resume Game", "Unlock Full Game", "How To Play", "Game Options", "Player Settings", "Exit Map" })
                    Assert.Contains(entry, h.Text);
                // A on the first entry, Resume Game, closes the pause menu.
                h.Press("P1.A");
                h.Wait(40);
                Assert.Null(h.Top<PauseMenuScreen>());

                h.Press("P1.Start");
                h.Wait(10);
                for (int i = 0; i < 4; i++)
                    h.Press("P1.DPadDown");
                // A from pad two does not open Player Settings, because pad two never joined.
                // Player one's A opens it for PlayerIndex.One.
                h.Press("P2.A");
                h.Wait(10);
                Assert.Null(h.Top<PlayerSettingsMenuScreen>());
                h.Press("P1.A");
                h.Wait(10);
                Assert.Equal(PlayerIndex.One, h.Top<PlayerSettingsMenuScreen>().ControllingPlayer);
                h.Press("P1.B");
                h.Wait(40);

                // Back on the pause menu after B, one more down reaches Exit Map. Its confirmation
                // leaves the GameplayScreen in place until A is pressed.
                h.Press("P1.DPadDown");
                h.Press("P1.A");
                h.Wait(10);
                Assert.Contains("Are you sure you want to quit this game?", h.Text);
                Assert.NotNull(h.Top<GameplayScreen>());
                h.Press("P1.A");
                h.Wait(100);
                Assert.Null(h.Top<GameplayScreen>());
                Assert.NotNull(h.Top<GameSetupMenuScreen>());
            }
        }

        [Fact]
        public void TutorialMessageOpensAfterItsDelayCountedOnlyWhilePlayIsNotCovered()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToGameSetup();
                h.StartMap();
                h.Press("P1.Start");
                h.Wait(10);
                // The message is added while the pause menu covers play, so 100 frames pass
                // without its delay of 30 running out. After B resumes play, the next 100 frames
                // let it open.
                h.ScreenManager.AddTutorialMessage("Pull the trigger to fire", Vector2.Zero, 30);
                h.Wait(100);
                Assert.Null(h.Top<TutorialMessageMenuScreen>());

                h.Press("P1.B");
                h.Wait(100);
                Assert.NotNull(h.Top<TutorialMessageMenuScreen>());
                Assert.Contains("Pull the trigger to fire", h.Text);
            }
        }

        [Fact]
        public void FrameRateCounterShowsTheFramesDrawnInEachSecondOfGameTime()
        {
            // A bare Game with no harness, in which each Tick runs one frame.
            Game game = new Game();
            new GraphicsDeviceManager(game);
            game.Components.Add(new FrameRateCounter(game));
            for (int i = 0; i < 60; i++)
                game.Tick();
            // After 60 ticks the counter still shows 0. The next tick completes a second of game
            // time and shows 60, and 60 more ticks show 60 again.
            Assert.Contains("0", game.LastFrameText);

            game.Tick();
            Assert.Contains("60", game.LastFrameText);
            for (int i = 0; i < 60; i++)
                game.Tick();
            Assert.Contains("60", game.LastFrameText);
        }
    }
}
