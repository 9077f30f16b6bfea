/*
 * Builds the top-level popup menu and sends each choice to the right place: play, load, how to
 * play, unlock, options, credits and exit. Starting a game sets the new-game and storage flags on
 * ScreenManager. It then opens the setup screen, the difficulty menu or gameplay directly,
 * depending on ScreenManager switches. Exiting, by the Exit entry or by cancel, always goes
 * through a confirmation box. In trial mode with nag screens enabled, that box leads to a nag
 * screen instead of closing the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysCoop
{
    internal class MainMenuScreen : MenuScreen
    {
        #region Constructor

        public MainMenuScreen(ScreenManager sm)
            : base("")
        {
            IsPopup = true;

            MenuEntry playGameMenuEntry;

            // When loading is allowed, Load Game is added to MenuEntries here, before any other
            // entry, so it sits above Start New Game. Otherwise the play entry is labelled Start
            // Game.
            if (sm.AllowMenuLoadGame)
            {
                playGameMenuEntry = new MenuEntry("Start New Game", false, false, false);

                MenuEntry loadGameMenuEntry = new MenuEntry("Load Game", false, false, false);
                loadGameMenuEntry.Selected += LoadGameMenuEntrySelected;

                MenuEntries.Add(loadGameMenuEntry);
            }
            else
                playGameMenuEntry = new MenuEntry("Start Game", false, false, false);

            MenuEntry howToPlayMenuEntry = new MenuEntry("How to Play", false, false, false);
            MenuEntry unlockGameMenuEntry = new MenuEntry("Unlock Full Game", false, true, true);
            MenuEntry optionsMenuEntry = new MenuEntry("Game Options", false, false, false);
            MenuEntry creditsMenuEntry = new MenuEntry("Credits", false, false, false);
            MenuEntry exitMenuEntry = new MenuEntry("Exit Game", false, false, false);

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            howToPlayMenuEntry.Selected += HowToPlayMenuEntrySelected;
            unlockGameMenuEntry.Selected += UnlockMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            // Exit Game uses the cancel path, so choosing it and pressing back both lead to the
            // confirmation box.
            exitMenuEntry.Selected += OnCancel;

            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(howToPlayMenuEntry);
            MenuEntries.Add(unlockGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            infoEntryList = new System.Collections.Generic.List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\u0096 Select", false));
            infoEntryList.Add(new InfoEntry("© Miteno Studios 2010", false));
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Both flags are set before the branch, so they are in place whichever screen comes
            // next.
            ScreenManager.NeedToUseStorage = true;
            ScreenManager.RequestCreateNewGame = true;

            // Where do we go from here?

            if (ScreenManager.UseGameSetup || ScreenManager.AutoLoadSingleGlobalSave)
            {
                ScreenManager.AddScreen(new GameSetupMenuScreen(ScreenManager), null);
            }
            else if (ScreenManager.UseDifficultyMenu)
            {
                ScreenManager.AddScreen(new DifficultyMenuScreen(), null);
            }
            else
            {
                // Start the game with defaults

                ScreenManager.SwitchToInGameMusic();
                LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen(1));
            }
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void LoadGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Options and How to Play pass the selecting player to AddScreen, while the setup,
            // difficulty and credits screens are added with null.
            ScreenManager.AddScreen(new GameOptionsMenuScreen(ScreenManager), e.PlayerIndex);
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HowToPlayMenuScreen(0), e.PlayerIndex);
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void UnlockMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // This handler only records the wish to buy and which player asked; it opens no screen
            // itself.
            ScreenManager.UserWantsToBuy = true;
            ScreenManager.BuyerIndex = e.PlayerIndex;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsMenuScreen(), null);
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen("Are you sure you want to exit?", true);

            // Only Accepted is handled, so nothing in this class runs when the box closes without
            // acceptance.
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            
            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
            ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
        }

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Guide.IsTrialMode reports whether the game is running as a trial. When it is and nag
            // screens are on, the nag screen is shown in place of Game.Exit.
            if (Guide.IsTrialMode && ScreenManager.UseNagScreens)
            {
                ScreenManager.AddScreen(new NagMenuScreen(1), null);
            }
            else
            {
                ScreenManager.Game.Exit();
            }
        }

        #endregion
    }
}
