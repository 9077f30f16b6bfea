/*
 * Popup where one player edits their own controller settings, stored in
 * ScreenManager.PersonalSettings at that player's index. Every entry is built and wired in the
 * constructor, but only the ones enabled by ScreenManager's option flags are added to the menu.
 * UpdateVisuals rewrites each entry's text from the current settings after every change. Left and
 * right input change a setting directly, Y restores defaults, the layout entry opens a further
 * screen, and cancel requests a profile save before closing.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace PhysCoop
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class PlayerSettingsMenuScreen : MenuScreen
    {
        #region Fields

        MenuEntry aimTurnLeftRightMenuEntry;
        MenuEntry switchThumbStickMenuEntry;
        MenuEntry vibrationMenuEntry;
        MenuEntry sensitivityMenuEntry;
        MenuEntry layoutMenuEntry;

        PlayerIndex playerIndex;

        #endregion

        #region Initialization

        public PlayerSettingsMenuScreen(ScreenManager sm, PlayerIndex playerIndex) : base("Player Settings")
        {
            IsPopup = true;
            this.playerIndex = playerIndex;
            // Assigned here because UpdateVisuals, called at the end of this constructor, reads
            // ScreenManager.PersonalSettings.
            ScreenManager = sm;

            // Create our menu entries.
            aimTurnLeftRightMenuEntry = new MenuEntry(string.Empty, false, false, false);
            // Every entry is created even when it is left out of the menu below, since
            // UpdateVisuals sets text on all of them.
            switchThumbStickMenuEntry = new MenuEntry(string.Empty, false, false, false);
            vibrationMenuEntry = new MenuEntry(string.Empty, false, false, false);
            sensitivityMenuEntry = new MenuEntry(string.Empty, false, false, false);
            layoutMenuEntry = new MenuEntry(string.Empty, false, false, false);

            MenuEntry back = new MenuEntry("Back", false, false, false);

            // Hook up menu event handlers.
            aimTurnLeftRightMenuEntry.SelectRight += AimTurnLeftRightMenuEntrySelectRight;
            aimTurnLeftRightMenuEntry.SelectLeft += AimTurnLeftRightMenuEntrySelectLeft;
            switchThumbStickMenuEntry.SelectRight += SwitchThumbStickMenuEntrySelectRight;
            switchThumbStickMenuEntry.SelectLeft += SwitchThumbStickMenuEntrySelectLeft;
            vibrationMenuEntry.SelectRight += VibrationMenuEntrySelectRight;
            vibrationMenuEntry.SelectLeft += VibrationMenuEntrySelectLeft;
            sensitivityMenuEntry.SelectRight += SensitivityMenuEntrySelectRight;
            sensitivityMenuEntry.SelectLeft += SensitivityMenuEntrySelectLeft;
            layoutMenuEntry.Selected += LayoutMenuEntrySelected;

            // Back has no handler of its own and is bound to OnCancel.
            back.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(aimTurnLeftRightMenuEntry);
            // The aiming entry and Back are always present. The other four appear only when their
            // option flag is on, in this order.
            if (sm.UseOptionSensitivity) MenuEntries.Add(sensitivityMenuEntry);
            if (sm.UseOptionControllerLayouts) MenuEntries.Add(layoutMenuEntry);
            if (sm.UseOptionSwitchThumbSticks) MenuEntries.Add(switchThumbStickMenuEntry);
            if (sm.UseOptionVibration) MenuEntries.Add(vibrationMenuEntry);
            MenuEntries.Add(back);

            infoEntryList = new System.Collections.Generic.List<GameScreen.InfoEntry>();
            infoEntryList.Add(new GameScreen.InfoEntry("£ Modify Option", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0099 Defaults", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0097 Back", false));

            UpdateVisuals();
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void UpdateVisuals()
        {
            // " On" carries a leading space so both states are three characters long, like "Off".
            aimTurnLeftRightMenuEntry.Text = @"Turn Left/Right Aiming: " + (ScreenManager.PersonalSettings[(int)playerIndex].AimTurnLeftRightMode ? " On" : "Off");
            switchThumbStickMenuEntry.Text = @"Switch Thumbsticks: " + (ScreenManager.PersonalSettings[(int)playerIndex].SwitchThumbSticks ? " On" : "Off");
            vibrationMenuEntry.Text = @"Gamepad Vibration: " + (ScreenManager.PersonalSettings[(int)playerIndex].GamePadVibration ? " On" : "Off");
            sensitivityMenuEntry.Text = @"Look Sensitivity: " + ScreenManager.PersonalSettings[(int)playerIndex].Sensitivity.ToString();
            layoutMenuEntry.Text = @"Controller Layout";
        }

        #endregion

        #region Handle Input

        // When the user cancels the options screen, the settings are saved and the screen closes.
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Here playerIndex is the method parameter, which hides the field of the same name.
            // Nothing is written to storage in this method; the save is only requested through
            // these flags.
            ScreenManager.NeedToUseStorage = true;
            ScreenManager.RequestSaveProfileSettings[(int)playerIndex] = true;
            
            ExitScreen();
            
            ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
        }

        /// <summary>
        /// Y resets the settings of the player given by the parameter. A fresh ProfileSettings
        /// replaces the whole entry, so every option, including the controller layout, takes the
        /// values that constructor gives.
        /// </summary>
        protected override void OnSelectY(PlayerIndex playerIndex)
        {
            // Set Default Values
            ScreenManager.PersonalSettings[(int)playerIndex] = new ProfileSettings();
            UpdateVisuals();

            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
        }

        #region Handle Select Left and Right

        /// <summary>
        /// Both directions flip the flag with ^= true, so left and right do the same thing for each
        /// on/off option. These handlers use the playerIndex field, the player the screen was
        /// opened for.
        /// </summary>
        void AimTurnLeftRightMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].AimTurnLeftRightMode ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void AimTurnLeftRightMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].AimTurnLeftRightMode ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void SwitchThumbStickMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].SwitchThumbSticks ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void SwitchThumbStickMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].SwitchThumbSticks ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void VibrationMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].GamePadVibration ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void VibrationMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].GamePadVibration ^= true;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            UpdateVisuals();
        }

        void SensitivityMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            // The change is made in place through the ref, so the new number needs no separate
            // write-back before UpdateVisuals shows it.
            IncMenuOption(ref ScreenManager.PersonalSettings[(int)playerIndex].Sensitivity, 1, 9, false);
            UpdateVisuals();
        }

        void SensitivityMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            DecMenuOption(ref ScreenManager.PersonalSettings[(int)playerIndex].Sensitivity, 1, 9, false);
            UpdateVisuals();
        }

        #endregion

        private void LayoutMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The new screen receives the current ControllerLayout value, read through
            // e.PlayerIndex rather than through the playerIndex field.
            ScreenManager.AddScreen(new ControllerLayoutSelectMenuScreen(ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout), e.PlayerIndex);
        }

        #endregion
    }
}
