/*
 * Checks drop-in play and pausing on a running level. MapPlay.ToWave1 brings a fresh harness game
 * to wave 1 and hands back its GameplayScreen, after which pads are pressed or held through
 * scripted input. One test signs in and joins pad two mid-game, then moves its player. The other
 * test pauses with pad one's Start, and by pad two's disconnection once that pad has joined.
 */
using Xunit;

namespace PhysCoop.Tests
{
    public class JoinAndPauseTests
    {
        [Fact]
        public void ASecondPadIsSignedInOnItsFirstPressDuringPlayAndJoinsOnItsNext()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                h.Press("P2.Start");
                Assert.True(h.ScreenManager.PlayerIsSignedIn[1]);
                Assert.False(h.ScreenManager.PlayerIsInGame[1]);

                h.Press("P2.X");
                Assert.True(h.ScreenManager.PlayerIsInGame[1]);
                Player q = g.playerList[1];
                Assert.Contains(q, g.AllCharactersInGame);
                float x = q.Position.X;
                // Thirty frames with the stick fully right must move the player more than 150
                // units, about five a frame.
                h.Hold(30, "P2.LeftStick=1,0");
                Assert.True(q.Position.X > x + 150);
            }
        }

        [Fact]
        public void TheMainPlayersStartOrAJoinedPadsDisconnectionPausesTheGame()
        {
            using (GameHarness h = new GameHarness())
            {
                GameplayScreen g = MapPlay.ToWave1(h);
                h.Press("P1.Start");
                Assert.NotNull(h.Top<PauseMenuScreen>());
                Weapon gun = g.playerList[0].SelectedWeapon;
                // A trigger held under the pause menu must fire nothing, so the magazine still
                // reads 30.
                h.Hold(30, "P1.RightTrigger=1");
                Assert.Equal(30, gun.BulletsLeftInMagazine);
                Assert.Contains("Paused", h.Text);
                h.Press("P1.B");
                h.Wait(30);
                Assert.Null(h.Top<PauseMenuScreen>());

                // Pad two is not in the game yet: its disconnection does not pause.
                h.Hold(5, "P2.Disconnected");
                Assert.Null(h.Top<PauseMenuScreen>());
                MapPlay.JoinPadTwo(h, g);
                h.Hold(5, "P2.Disconnected");
                Assert.NotNull(h.Top<PauseMenuScreen>());
            }
        }
    }
}
