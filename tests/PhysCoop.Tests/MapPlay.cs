using Xunit.Sdk;

namespace PhysCoop.Tests
{
    /// <summary>
    /// Steps that the tests of play on a map share.
    /// </summary>
    static class MapPlay
    {
        /// From the start: Start Game, then Start Game in game setup (after the setup presses given,
        /// e.g. to change the difficulty), then steps until wave 1 of map 1 has spawned.
        public static GameplayScreen ToWave1(GameHarness h, params string[] setupPresses)
        {
            h.ToGameSetup();
            foreach (string press in setupPresses)
            {
                h.Press(press);
                h.Wait(5);
            }
            h.Press("P1.A");
            for (int i = 0; i < 600; i++)
            {
                h.Wait(1);
                GameplayScreen g = h.Top<GameplayScreen>();
                if (g != null && g.ai != null && g.ai.EnemiesToUpdate.Count > 0)
                    return g;
            }
            throw new XunitException("Wave 1 did not spawn");
        }

        /// Pad two presses Start, which signs it in, then A, which joins it.
        public static Player JoinPadTwo(GameHarness h, GameplayScreen g)
        {
            h.Press("P2.Start");
            h.Press("P2.A");
            return g.playerList[1];
        }
    }
}
