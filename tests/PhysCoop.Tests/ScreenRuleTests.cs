/*
 * Runs the real screen manager inside a game harness to check its frame rules. It checks that
 * queued storage requests are processed in one frame in a fixed order and then cleared, and that
 * they are dropped when no storage is selected. It checks transition fades and which screens are
 * shown, instant screens, and the trial-mode locking and removal of menu entries. Each test starts
 * from the main menu through `ToMainMenu`, changes state on the `ScreenManager` or pushes screens,
 * and then advances frames with `Wait` or sends input with `Press`.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace PhysCoop.Tests
{
    public class ScreenRuleTests
    {
        /// <summary>
        /// All the request flags are raised together and handled in a single `Wait(1)`, so every
        /// assertion below depends on the order in which that one frame processes them.
        /// </summary>
        [Fact]
        public void StorageRequestsRunInOrderInOneFrameAndAreAllCleared()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                ScreenManager sm = h.ScreenManager;
                // Difficulty starts at 0 so the later check for 1 shows that the create-new-game
                // request reset it. It also shows that the value written to `Save0.sav` came after
                // that reset.
                sm.GameSaveInfo.GameDifficulty = 0;
                sm.GlobalSettings.Brightness = 8;
                sm.PersonalSettings[0].Sensitivity = 2;
                sm.RequestCreateNewGame = sm.RequestSaveGame = true;
                // Save and load of the same settings are both requested. The values set above only
                // survive if the save writes them before the load reads them back.
                sm.RequestSaveGlobalSettings = sm.RequestLoadGlobalSettings = true;
                sm.RequestSaveProfileSettings[0] = sm.RequestLoadProfileSettings[0] = true;
                sm.NeedToUseStorage = true;

                // One frame at 60 per second, the same rate by which the fade test below counts 6
                // frames as 0.1 s.
                h.Wait(1);

                // The new game comes before its save; each save comes before its load.
                Assert.Equal(1, sm.GameSaveInfo.GameDifficulty);
                // The save files are XML, so a value reaching disk appears as an element with that
                // value.
                Assert.Contains("<GameDifficulty>1</GameDifficulty>", File.ReadAllText(Path.Combine(h.SaveFolder, "Save0.sav")));
                Assert.Equal(8, sm.GlobalSettings.Brightness);
                Assert.Contains("<Brightness>8</Brightness>", File.ReadAllText(Path.Combine(h.SaveFolder, "GlobalSettings.cfg")));
                Assert.Equal(2, sm.PersonalSettings[0].Sensitivity);
                Assert.Contains("<Sensitivity>2</Sensitivity>", File.ReadAllText(Path.Combine(h.SaveFolder, "Player1.cfg")));
                // `RequestLoadGame` was never raised here and must still read false, along with
                // every flag that was raised.
                Assert.False(sm.NeedToUseStorage || sm.RequestCreateNewGame || sm.RequestSaveGame || sm.RequestLoadGame
                    || sm.RequestSaveGlobalSettings || sm.RequestLoadGlobalSettings
                    || sm.RequestSaveProfileSettings[0] || sm.RequestLoadProfileSettings[0]);
            }
        }

        [Fact]
        public void StorageRequestsWithoutADeviceAreDroppedAndPlayGoesToTheStartScreen()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                ScreenManager sm = h.ScreenManager;
                // With no storage selected, no storage work can be done, so this exercises the
                // path where the requests are thrown away.
                sm.selectedStorage = null;
                sm.NeedToUseStorage = sm.RequestSaveGame = sm.RequestSaveGlobalSettings = true;

                // 40 frames leaves time for the screens to move from the main menu back to the
                // start screen.
                h.Wait(40);

                Assert.False(sm.NeedToUseStorage || sm.RequestSaveGame || sm.RequestSaveGlobalSettings);
                // No settings file is written, which shows the request was dropped rather than
                // handled.
                Assert.False(File.Exists(Path.Combine(h.SaveFolder, "GlobalSettings.cfg")));
                Assert.NotNull(h.Top<StartMenuScreen>());
                Assert.Null(h.Top<MainMenuScreen>());
                // The drop happens silently: no message box is left on top.
                Assert.Null(h.Top<MessageBoxScreen>());
            }
        }

        [Fact]
        public void ScreensFadeOverTheirTransitionTimesAndAPopupBelowIsHiddenUntilTheTopExits()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                MainMenuScreen menu = h.Top<MainMenuScreen>();
                Assert.Equal(ScreenState.Active, menu.ScreenState);
                MessageBoxScreen box = new MessageBoxScreen("Sure?", true);
                h.ScreenManager.AddScreen(box, null);

                h.Wait(6);   // 0.1 s of the box's 0.2 s fade in
                Assert.Equal(ScreenState.TransitionOn, box.ScreenState);
                // Halfway through the fade-in, the position has moved from 1 toward 0 and sits
                // near 0.5. It reaches exactly 0 once the box is Active.
                Assert.InRange(box.TransitionPosition, 0.4f, 0.6f);
                // A popup covering the menu pushes the menu into `TransitionOff`, and it goes
                // fully Hidden once the box is Active.
                Assert.Equal(ScreenState.TransitionOff, menu.ScreenState);
                h.Wait(30);
                Assert.Equal(ScreenState.Active, box.ScreenState);
                Assert.Equal(0f, box.TransitionPosition);
                Assert.Equal(ScreenState.Hidden, menu.ScreenState);

                box.ExitScreen();
                // `ExitScreen` only marks the screen as exiting; the screen stays in the list
                // while it fades out.
                Assert.True(box.IsExiting);
                h.Wait(6);
                Assert.Equal(ScreenState.TransitionOff, box.ScreenState);
                Assert.Contains(box, h.Screens);
                // 14 frames after exit the box is gone, so its fade-out ends between 6 and 14
                // frames, about 0.1 to 0.23 s.
                h.Wait(8);
                Assert.DoesNotContain(box, h.Screens);
                h.Wait(32);
                // The menu below fades back to Active only after the box has been removed.
                Assert.Equal(ScreenState.Active, menu.ScreenState);
            }
        }

        [Fact]
        public void InstantScreensChangeInOneUpdateAndAScreenWithNoFadeOutLeavesAtOnce()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                TutorialMessageMenuScreen message = new TutorialMessageMenuScreen("Hi", Vector2.Zero);
                h.ScreenManager.AddScreen(message, null);
                h.Wait(1);
                Assert.Equal(ScreenState.Active, message.ScreenState);

                message.ExitScreen();
                Assert.Contains(message, h.Screens);
                // An instant screen is still listed right after `ExitScreen` and is removed on the
                // next update.
                h.Wait(1);
                Assert.DoesNotContain(message, h.Screens);

                LoadingScreen.Load(h.ScreenManager, false, null);
                LoadingScreen loading = h.Top<LoadingScreen>();
                loading.ExitScreen();
                // The loading screen is removed inside `ExitScreen` itself, with no frame passing.
                Assert.DoesNotContain(loading, h.Screens);
            }
        }

        /// <summary>
        /// Menu with one entry that trial mode locks, one entry that the full version removes, and
        /// one plain entry. `Chosen` counts how often the locked entry's `Selected` event fires.
        /// </summary>
        class TrialMenu : MenuScreen
        {
            public readonly MenuEntry Locked = new MenuEntry("Locked", true, false, false);
            public readonly MenuEntry Removed = new MenuEntry("Removed", false, true, false);
            public int Chosen;

            public TrialMenu() : base("")
            {
                Locked.Selected += delegate { Chosen++; };
                MenuEntries.Add(Locked);
                MenuEntries.Add(Removed);
                MenuEntries.Add(new MenuEntry("Kept"));
            }

            public int Count { get { return MenuEntries.Count; } }
        }

        [Fact]
        public void EntriesAreLockedOnTrialAndRemovedInTheFullVersion()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                TrialMenu menu = new TrialMenu();
                h.ScreenManager.AddScreen(menu, null);
                h.Wait(10);
                Assert.True(menu.Locked.IsLocked);

                // Pressing A on the locked entry does not raise `Selected`; the deny sound is
                // played as the last sound instead.
                h.Press("P1.A");
                Assert.Equal(0, menu.Chosen);
                Assert.Equal("Menu_Deny", h.ScreenManager.MenuSoundBank.Played[^1]);

                try
                {
                    // `Guide.SimulateTrialMode` is static and shared by every test, so the
                    // `finally` block puts it back to true even when an assertion fails.
                    Guide.SimulateTrialMode = false;
                    menu.SelectedEntry = 2;
                    h.Wait(1);
                    Assert.False(menu.Locked.IsLocked);
                    Assert.Equal(2, menu.Count);
                    // Removing an entry leaves two, so the old selection of 2 would be out of
                    // range; the selection is reset to 0.
                    Assert.Equal(0, menu.SelectedEntry);
                    h.Press("P1.A");
                    Assert.Equal(1, menu.Chosen);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
                // Going back to trial locks the entry again, but the removed entry stays gone and
                // the count remains 2.
                h.Wait(1);
                Assert.True(menu.Locked.IsLocked);
                Assert.Equal(2, menu.Count);
            }
        }
    }
}
