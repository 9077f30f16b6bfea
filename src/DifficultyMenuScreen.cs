/*
 * Shows Easy, Normal and Hard in a popup menu. Picking any of them stores the difficulty in the
 * save info and starts gameplay through the loading screen. The three handlers run the same steps
 * in the same order and differ only in the value they store.
 */
namespace PhysCoop
{
    internal class DifficultyMenuScreen : MenuScreen
    {
        #region Constructor

        public DifficultyMenuScreen() : base("Select Difficulty")
        {
            IsPopup = true;

            // The entries are added below in this order, so Easy is the first item in the menu and
            // Hard the last.
            MenuEntry easyDifficultyMenuEntry = new MenuEntry("Easy", false, false, false);
            MenuEntry normalDifficultyMenuEntry = new MenuEntry("Normal", false, false, false);
            MenuEntry hardDifficultyMenuEntry = new MenuEntry("Hard", false, false, false);

            easyDifficultyMenuEntry.Selected += EasyMenuEntrySelected;
            normalDifficultyMenuEntry.Selected += NormalMenuEntrySelected;
            hardDifficultyMenuEntry.Selected += HardMenuEntrySelected;

            MenuEntries.Add(easyDifficultyMenuEntry);
            MenuEntries.Add(normalDifficultyMenuEntry);
            MenuEntries.Add(hardDifficultyMenuEntry);

            infoEntryList = new System.Collections.Generic.List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\u0096 Select", false));
            infoEntryList.Add(new InfoEntry("\u0097 Back", false));
        }

        #endregion

        void EasyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.SwitchToInGameMusic();

            // The difficulty is written before the GameplayScreen on the next line is built, so
            // that screen already sees the new value when it is constructed. The enum value is
            // stored as an int.
            this.ScreenManager.GameSaveInfo.GameDifficulty = (int)ScreenManager.GameDifficulty.Easy;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void NormalMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.SwitchToInGameMusic();

            this.ScreenManager.GameSaveInfo.GameDifficulty = (int)ScreenManager.GameDifficulty.Normal;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void HardMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Hard follows the same order as Easy and Normal: switch the music, store the
            // difficulty, start loading, and play the select cue last.
            this.ScreenManager.SwitchToInGameMusic();

            this.ScreenManager.GameSaveInfo.GameDifficulty = (int)ScreenManager.GameDifficulty.Hard;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }
    }
}
