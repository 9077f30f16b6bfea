/*
 * Checks that Start on pad one reaches the main menu, showing its "Start Game" entry, and that the
 * storage save folder has been created by then.
 */
using System.IO;
using Xunit;

namespace PhysCoop.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOnPadOneReachesTheMainMenuWithTheStorageFolderInUse()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();

                Assert.NotNull(h.Top<MainMenuScreen>());
                Assert.Null(h.Top<StartMenuScreen>());
                Assert.Contains("Start Game", h.Text);
                Assert.True(Directory.Exists(h.SaveFolder));
            }
        }
    }
}
