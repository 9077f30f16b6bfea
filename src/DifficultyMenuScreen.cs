namespace PhysCoop
{
    /// <summary>
    /// Popup screen offering three difficulties; each choice stores a difficulty value in the save
    /// info and starts gameplay.
    /// </summary>
    internal class DifficultyMenuScreen : MenuScreen
    {
        #region Constructor

        public DifficultyMenuScreen() : base("Select Difficulty")
        {
            IsPopup = true;

            // Variable names lag the labels by one step: the "normal" variable shows "Easy",
            // "hard" shows "Normal" and "insane" shows "Hard". Go by the label and the stored
            // value, not the name.
            MenuEntry normalDifficultyMenuEntry = new MenuEntry("Easy", false, false, false);
            MenuEntry hardDifficultyMenuEntry = new MenuEntry("Normal", false, false, false);
            MenuEntry insaneDifficulty = new MenuEntry("Hard", false, false, false);

            normalDifficultyMenuEntry.Selected += NormalMenuEntrySelected;
            hardDifficultyMenuEntry.Selected += HardMenuEntrySelected;
            insaneDifficulty.Selected += InsaneMenuEntrySelected;

            // Add order sets the on-screen order, top to bottom: Easy, Normal, Hard.
            MenuEntries.Add(normalDifficultyMenuEntry);
            MenuEntries.Add(hardDifficultyMenuEntry);
            MenuEntries.Add(insaneDifficulty);

            infoEntryList = new System.Collections.Generic.List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\u0096 Select", false));
            infoEntryList.Add(new InfoEntry("\u0097 Back", false));
        }

        #endregion

        /// <summary>
        /// Easy stores difficulty 0; all three handlers start the same GameplayScreen(1) and differ
        /// only in the stored value.
        /// </summary>
        void NormalMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.SwitchToInGameMusic();

            // Difficulty is written before the load is queued so the new gameplay screen can read
            // it from the save info.
            this.ScreenManager.GameSaveInfo.GameDifficulty = 0;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void HardMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.SwitchToInGameMusic();

            // Normal stores difficulty 1.
            this.ScreenManager.GameSaveInfo.GameDifficulty = 1;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void InsaneMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.SwitchToInGameMusic();

            // Hard stores difficulty 2.
            this.ScreenManager.GameSaveInfo.GameDifficulty = 2;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));

            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }
    }
}
