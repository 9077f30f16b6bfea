using System.IO;
using System.Reflection;

namespace PhysCoop.Tests
{
    /// Steps through the menus that several tests pass on their way.
    static class Steps
    {
        /// From the start to game setup: Start on pad one, then Start Game.
        public static void ToGameSetup(this GameHarness h)
        {
            h.ToMainMenu();
            h.Press("P1.A");
            h.Wait(60);
        }

        /// From game setup: Start Game, through the loading screen, into play on the current map.
        public static void StartMap(this GameHarness h)
        {
            h.Press("P1.A");
            h.Wait(300);
        }

        public static string SavedFile(this GameHarness h, string name)
        {
            return File.ReadAllText(Path.Combine(h.SaveFolder, name));
        }

        /// A private field of the game, for what it hands to the stand-in (audio categories, effects).
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
