/*
 * Lets the player adjust brightness and the sound, menu-music and in-game-music volumes held in
 * ScreenManager.GlobalSettings. The two music entries appear only when ScreenManager enables them.
 * Pressing left or right on an entry changes its value by ref through the base-class helpers.
 * UpdateText then rewrites every label from the settings, and volume changes are applied at once
 * through UpdateVolumes. The Y action restores the defaults, and leaving the screen asks
 * ScreenManager to save the global settings to storage.
 */
using Microsoft.Xna.Framework;

namespace PhysCoop
{
    internal class GameOptionsMenuScreen : MenuScreen
    {
        #region Private Fields

        MenuEntry brightnessMenuEntry;
        MenuEntry soundVolumeMenuEntry;
        MenuEntry menuMusicVolumeMenuEntry;
        MenuEntry inGameMusicVolumeMenuEntry;

        #endregion

        #region Constructor

        public GameOptionsMenuScreen(ScreenManager sm)
            : base("Game Options")
        {
            // Flag that there is no need for the game to transition
            // off when the game options are entered.
            IsPopup = true;
            // UpdateText at the end of this constructor reads ScreenManager.GlobalSettings, so the
            // manager has to be assigned here, before that call.
            this.ScreenManager = sm;

            // Create our menu entries.
            brightnessMenuEntry = new MenuEntry(string.Empty, false, false, false);
            soundVolumeMenuEntry = new MenuEntry(string.Empty, false, false, false);
            // A hidden music option leaves its field null, and the null checks below and in
            // UpdateText depend on that.
            if (sm.ShowMenuMusicVolumeOption)
                menuMusicVolumeMenuEntry = new MenuEntry(string.Empty, false, false, false);
            if (sm.ShowInGameMusicVolumeOption)
                inGameMusicVolumeMenuEntry = new MenuEntry(string.Empty, false, false, false);

            MenuEntry backMenuEntry = new MenuEntry("Back", false, false, false);

            // Hook up menu event handlers.
            brightnessMenuEntry.SelectRight += BrightnessMenuEntrySelectRight;
            brightnessMenuEntry.SelectLeft += BrightnessMenuEntrySelectLeft;
            soundVolumeMenuEntry.SelectRight += SoundVolumeMenuEntrySelectRight;
            soundVolumeMenuEntry.SelectLeft += SoundVolumeMenuEntrySelectLeft;

            if (menuMusicVolumeMenuEntry != null)
            {
                menuMusicVolumeMenuEntry.SelectRight += MenuMusicVolumeMenuEntrySelectRight;
                menuMusicVolumeMenuEntry.SelectLeft += MenuMusicVolumeMenuEntrySelectLeft;
            }

            if (inGameMusicVolumeMenuEntry != null)
            {
                inGameMusicVolumeMenuEntry.SelectRight += InGameMusicVolumeMenuEntrySelectRight;
                inGameMusicVolumeMenuEntry.SelectLeft += InGameMusicVolumeMenuEntrySelectLeft;
            }

            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(brightnessMenuEntry);
            MenuEntries.Add(soundVolumeMenuEntry);
            if (sm.ShowMenuMusicVolumeOption)
                MenuEntries.Add(menuMusicVolumeMenuEntry);
            if (sm.ShowInGameMusicVolumeOption)
                MenuEntries.Add(inGameMusicVolumeMenuEntry);
            MenuEntries.Add(backMenuEntry);

            infoEntryList = new System.Collections.Generic.List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("£ Modify Option", false));
            infoEntryList.Add(new InfoEntry("\u0099 Defaults", false));
            infoEntryList.Add(new InfoEntry("\u0097 Back", false));

            UpdateText(); // Update the menu entries to show our current settings
        }

        #endregion

        /// <summary>
        /// Builds each label from the current value in GlobalSettings and skips the music entries
        /// that were never created. It must run after any change to the settings, or the labels
        /// will show old numbers.
        /// </summary>
        private void UpdateText()
        {
            // Update the text for each of our menu options.
            brightnessMenuEntry.Text =
                "Brightness   : " + ScreenManager.GlobalSettings.Brightness.ToString();
            soundVolumeMenuEntry.Text =
                "Sound Volume : " + ScreenManager.GlobalSettings.SoundVolume.ToString();
            if (menuMusicVolumeMenuEntry != null)
                menuMusicVolumeMenuEntry.Text =
                    "Menu Music Volume : " + ScreenManager.GlobalSettings.MenuMusicVolume.ToString();
            if (inGameMusicVolumeMenuEntry != null)
                inGameMusicVolumeMenuEntry.Text =
                    "Game Music Volume : " + ScreenManager.GlobalSettings.InGameMusicVolume.ToString();
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Both Back and cancel come here. Both flags are raised before ExitScreen, and the
            // back cue plays after it.
            ScreenManager.NeedToUseStorage = true;
            ScreenManager.RequestSaveGlobalSettings = true;
            ExitScreen();

            ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
        }

        /// <summary>
        /// Swaps in a fresh GameSettings holding the defaults, and applies its volumes at once.
        /// </summary>
        protected override void OnSelectY(PlayerIndex playerIndex)
        {
            // Reset game settings on screen to defaults
            ScreenManager.GlobalSettings = new GameSettings();
            // The labels still show the old object's values until UpdateText runs, so it has to
            // follow the swap.
            UpdateText();
            ScreenManager.UpdateVolumes();
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
        }

        #region Handle Input

        /// <summary>
        /// Event handler for when the To Brightness menu entry is selected.
        /// </summary>
        void BrightnessMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            // The field is passed by ref, so IncMenuOption changes GlobalSettings.Brightness
            // itself. Brightness passes the bounds 1 and 9, while the volume entries below pass 0
            // and 9. No UpdateVolumes call follows a brightness change.
            IncMenuOption(ref ScreenManager.GlobalSettings.Brightness, 1, 9, false);
            UpdateText();
        }

        void BrightnessMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            DecMenuOption(ref ScreenManager.GlobalSettings.Brightness, 1, 9, false);
            UpdateText();
        }

        /// <summary>
        /// Event handler for when the To Sound Volume menu entry is selected.
        /// </summary>
        void SoundVolumeMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            // The label is refreshed first, then the new volume takes effect immediately through
            // UpdateVolumes.
            IncMenuOption(ref ScreenManager.GlobalSettings.SoundVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        void SoundVolumeMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            DecMenuOption(ref ScreenManager.GlobalSettings.SoundVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        void MenuMusicVolumeMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            IncMenuOption(ref ScreenManager.GlobalSettings.MenuMusicVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        void MenuMusicVolumeMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            // Menu music follows the same pattern: step down with bounds 0 and 9, refresh the
            // labels, then apply the volumes.
            DecMenuOption(ref ScreenManager.GlobalSettings.MenuMusicVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        void InGameMusicVolumeMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            IncMenuOption(ref ScreenManager.GlobalSettings.InGameMusicVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        void InGameMusicVolumeMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            // This handler is attached only when the in-game music entry exists.
            DecMenuOption(ref ScreenManager.GlobalSettings.InGameMusicVolume, 0, 9, false);
            UpdateText();
            ScreenManager.UpdateVolumes();
        }

        #endregion
    }
}
