/*
 * Checks menu rules that need no play. It covers how an option steps inside a range of 1 to 3,
 * with or without wrapping, and the sound each step plays. It also covers sorting the map list and
 * turning a map id into a list index with a fallback.
 */
using System.Linq;
using Xunit;

namespace PhysCoop.Tests
{
    public class MenuRuleTests
    {
        /// A bare menu that hands out the protected option steps.
        class OptionMenu : MenuScreen
        {
            public OptionMenu() : base("") { }

            /// <summary>
            /// Each helper passes the range 1 to 3 and returns the value after the protected step
            /// has changed it by reference.
            /// </summary>
            public int Inc(int value, bool loop) { IncMenuOption(ref value, 1, 3, loop); return value; }

            public int Dec(int value, bool loop) { DecMenuOption(ref value, 1, 3, loop); return value; }
        }

        [Fact]
        public void MenuOptionsStepWithinTheirRangeAndLoopOrStopWithTheDenySound()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Wait(1);
                OptionMenu menu = new OptionMenu();
                // The menu is never added to the screen manager, so ScreenManager is set by hand
                // for the steps to reach the menu sound bank whose Played list is checked.
                menu.ScreenManager = h.ScreenManager;
                var played = h.ScreenManager.MenuSoundBank.Played;

                Assert.Equal(2, menu.Inc(1, false));
                Assert.Equal(2, menu.Dec(3, false));
                Assert.Equal("Menu_Change", played.Last());
                // With loop on, 3 goes up to 1 and 1 goes down to 3, and Menu_Change still plays.
                Assert.Equal(1, menu.Inc(3, true));
                Assert.Equal(3, menu.Dec(1, true));
                Assert.Equal("Menu_Change", played.Last());
                // With loop off, the value stays at its end and Menu_Deny plays in place of
                // Menu_Change.
                Assert.Equal(3, menu.Inc(3, false));
                Assert.Equal("Menu_Deny", played.Last());
                Assert.Equal(1, menu.Dec(1, false));
                Assert.Equal("Menu_Deny", played.Last());
            }
        }

        [Fact]
        public void MapListSortsByDifficultyNameAndId()
        {
            MapContainer maps = new MapContainer();
            // Maps[0] and Maps[3] hold ids 1 and 4 while the list is still in index order.
            maps.Maps[0].Difficulty = 3;
            maps.Maps[3].Difficulty = 2;

            maps.SortByDifficulty();
            Assert.Equal(new[] { 2, 3, 5, 4, 1 }, maps.Maps.Select(m => m.Id));
            maps.SortByName();
            Assert.Equal(new[] { "Beta Systems Lab", "Bio Engineering", "D-Facility", "Science Lab", "Sector 4" },
                maps.Maps.Select(m => m.Name));
            maps.SortByIndex();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, maps.Maps.Select(m => m.Id));
        }

        [Fact]
        public void FindMapListIndexFallsBackToTheFirstMapForAnUnknownId()
        {
            using (GameHarness h = new GameHarness())
            {
                ScreenManager sm = h.ScreenManager;
                sm.GameSaveInfo.CurrentMapId = 4;
                sm.MapsContainer.ListMapIndex = 3;
                // ListMapIndex is already 3, yet id 3 is found at index 2, so the lookup goes by
                // id. The unknown id 42 gives 0 and also resets ListMapIndex to 0 and CurrentMapId
                // to 1.
                Assert.Equal(2, sm.FindMapListIndex(3));

                Assert.Equal(0, sm.FindMapListIndex(42));
                Assert.Equal(0, sm.MapsContainer.ListMapIndex);
                Assert.Equal(1, sm.GameSaveInfo.CurrentMapId);
            }
        }
    }
}
