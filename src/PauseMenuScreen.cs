/*
 * Builds the in-game pause popup, whose entries are fixed at construction from flags on the
 * ScreenManager passed in. Each entry's Selected event goes to a handler that pushes another
 * screen, records a purchase request, or asks for quit confirmation. Confirming the quit hands
 * LoadingScreen.Load a background screen plus either the game setup menu or the main menu. The
 * handlers work through the screen's own ScreenManager property and play the Menu_Select cue after
 * acting.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    class PauseMenuScreen : MenuScreen
    {
        public PauseMenuScreen(ScreenManager sm)
            : base("Paused")
        {
            IsPopup = true;

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game");
            MenuEntry BuyGameMenuEntry = new MenuEntry("Unlock Full Game", false, true, true);
            MenuEntry HowToGameMenuEntry = new MenuEntry("How To Play");
            MenuEntry OptionsGameMenuEntry = new MenuEntry("Game Options");
            MenuEntry SettingsMenuEntry = new MenuEntry("Player Settings");
            MenuEntry quitGameMenuEntry = new MenuEntry("Exit to Main Menu");
            // In game-setup mode, quitting returns to the setup menu, so the label reads Exit Map
            // to match.
            if(sm.UseGameSetup)
                quitGameMenuEntry.Text = "Exit Map";

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            BuyGameMenuEntry.Selected += UnlockMenuEntrySelected;
            HowToGameMenuEntry.Selected += HowToPlayMenuEntrySelected;
            OptionsGameMenuEntry.Selected += OptionsMenuEntrySelected;
            SettingsMenuEntry.Selected += SettingsMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;


            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(BuyGameMenuEntry);
            MenuEntries.Add(HowToGameMenuEntry);
            MenuEntries.Add(OptionsGameMenuEntry);
            // Without personal settings this entry is not listed, so Exit moves up one place.
            if(sm.UsePersonalSettings)
                MenuEntries.Add(SettingsMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);


            infoEntryList = new List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\x96 Select", false));
            infoEntryList.Add(new InfoEntry("\x97 Back", false));
        }


        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Quitting needs a yes answer: only Accepted is subscribed, so nothing here reacts to
            // declining.
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to quit this game?", true);

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            // Opened for the player who controls this menu.
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);


            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Follows the constructor's Exit Map label: in setup mode it goes back to game setup
            // and switches to the menu music, otherwise it goes to the main menu.
            if (this.ScreenManager.UseGameSetup)
            {
                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new GameSetupMenuScreen(ScreenManager));
                ScreenManager.SwitchToMenuMusic();
            }
            else
            {
                LoadingScreen.Load(
                     ScreenManager,
                     false,
                     null,
                     new BackgroundScreen(),
                     new MainMenuScreen(ScreenManager)
                     );
            }
        }

        void UnlockMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Only records the request and the requesting pad on the ScreenManager; no screen is
            // opened here.
            ScreenManager.UserWantsToBuy = true;
            ScreenManager.BuyerIndex = e.PlayerIndex;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new GameOptionsMenuScreen(ScreenManager), e.PlayerIndex);
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void SettingsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens settings only for a player marked as in game; any other player gets no screen
            // and no sound.
            if (ScreenManager.PlayerIsInGame[(int)e.PlayerIndex])
            {
                ScreenManager.AddScreen(new PlayerSettingsMenuScreen(ScreenManager, e.PlayerIndex), e.PlayerIndex);
                ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            }
        }

        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HowToPlayMenuScreen(1), e.PlayerIndex );
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }
    }
}
