/*
 * Runs the popup menu shown before play: it starts a level on the saved map, opens the map,
 * options and instruction screens, and cycles the saved difficulty. Difficulty is stored as an int
 * in the screen manager's save info. Each change goes through the base class's inc/dec helpers,
 * then UpdateText rebuilds the label, then the manager's storage and save-request flags are
 * raised. Backing out raises the same flags before returning to the main menu, and the X and Y
 * buttons handle per-pad joining and personal settings.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace PhysCoop
{
    /// <summary>
    /// The game setup menu screen, shown as a popup before starting a game.
    /// </summary>
    class GameSetupMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Kept as fields, unlike the Back entry, so UpdateText can rewrite their labels after
        /// creation.
        /// </summary>
        MenuEntry playGameMenuEntry;
        MenuEntry selectMapMenuEntry;
        MenuEntry difficultyMenuEntry;
        MenuEntry optionsMenuEntry;
        MenuEntry howToPlayMenuEntry;

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public GameSetupMenuScreen(ScreenManager sm)
            : base("Game Setup")
        {
            IsPopup = true;

            // Create our menu entries.
            playGameMenuEntry = new MenuEntry("Start Game", false, false, false);
            howToPlayMenuEntry = new MenuEntry("How To Play", false, false, false);
            // Created with an empty label that the switch below fills in; a stored difficulty that
            // matches no case leaves it empty.
            difficultyMenuEntry = new MenuEntry(string.Empty, false, false, false);
            selectMapMenuEntry = new MenuEntry("Select Map", false, false, false);
            optionsMenuEntry = new MenuEntry("Game Options", false, false, false);
            MenuEntry backMenuEntry = new MenuEntry("Back", false, false, false);

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            difficultyMenuEntry.SelectLeft += DifficultyMenuEntrySelectLeft;
            difficultyMenuEntry.SelectRight += DifficultyMenuEntrySelectRight;
            // Selecting the difficulty entry is wired to the same handler as pressing right, so it
            // steps the difficulty forward instead of opening a screen.
            difficultyMenuEntry.Selected += DifficultyMenuEntrySelectRight;
            selectMapMenuEntry.Selected += SelectMapMenuEntrySelected;
            howToPlayMenuEntry.Selected += HowToPlayMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(selectMapMenuEntry);
            MenuEntries.Add(difficultyMenuEntry);
            MenuEntries.Add(howToPlayMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(backMenuEntry);

            // Reads the save info through the sm argument, while the same switch in UpdateText
            // goes through the ScreenManager property and so depends on that property being set.
            switch((ScreenManager.GameDifficulty)sm.GameSaveInfo.GameDifficulty)
            {
                case ScreenManager.GameDifficulty.Easy:
                    difficultyMenuEntry.Text = "Difficulty: Easy   ";
                    break;
                case ScreenManager.GameDifficulty.Normal:
                    difficultyMenuEntry.Text = "Difficulty: Normal";
                    break;
                case ScreenManager.GameDifficulty.Hard:
                    difficultyMenuEntry.Text = "Difficulty: Hard   ";
                    break;
                case ScreenManager.GameDifficulty.Master:
                    difficultyMenuEntry.Text = "Difficulty: Master";
                    break;
            }

            #region InfoList
            // Button hints for this screen, one for selecting and one for going back.
            infoEntryList = new List<GameScreen.InfoEntry>();

            infoEntryList.Add(new GameScreen.InfoEntry("\u0096 Select", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0097 Back", false));
            #endregion
        }

        /// <summary>
        /// Resets every entry label from current state, though only the difficulty text varies;
        /// when no case matches, the previous difficulty text stays.
        /// </summary>
        public void UpdateText()
        {
            playGameMenuEntry.Text = "Start Game";
            selectMapMenuEntry.Text = "Select Map";

            switch ((ScreenManager.GameDifficulty)this.ScreenManager.GameSaveInfo.GameDifficulty)
            {
                case ScreenManager.GameDifficulty.Easy:
                    difficultyMenuEntry.Text = "Difficulty: Easy   ";
                    break;
                case ScreenManager.GameDifficulty.Normal:
                    difficultyMenuEntry.Text = "Difficulty: Normal";
                    break;
                case ScreenManager.GameDifficulty.Hard:
                    difficultyMenuEntry.Text = "Difficulty: Hard   ";
                    break;
                case ScreenManager.GameDifficulty.Master:
                    difficultyMenuEntry.Text = "Difficulty: Master";
                    break;
            }

            howToPlayMenuEntry.Text = "How To Play";
            optionsMenuEntry.Text = "Game Options";
        }

        #endregion

        #region Public Overides

        /// <summary>
        /// Raises the same storage and save-request flags as the difficulty handlers, then closes
        /// this popup, returns to the main menu and plays the select cue.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            this.ScreenManager.NeedToUseStorage = true;
            this.ScreenManager.RequestSaveGame = true;

          ExitScreen();
            this.ScreenManager.GoToMainMenu();
          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        /// <summary>
        /// Opens the personal settings screen only when personal settings are on and this pad's
        /// player is both signed in and in the game; the select cue plays either way.
        /// </summary>
        protected override void OnSelectY(PlayerIndex playerIndex)
        {
            if (this.ScreenManager.UsePersonalSettings && this.ScreenManager.PlayerIsSignedIn[(int)playerIndex] && this.ScreenManager.PlayerIsInGame[(int)playerIndex])
                this.ScreenManager.AddScreen(new PlayerSettingsMenuScreen(this.ScreenManager, playerIndex), playerIndex);

          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        protected override void OnSelectX(PlayerIndex playerIndex)
        {
            // A pad with no signed-in player opens the sign-in Guide with four panes, without
            // requiring online profiles. If the Guide is already visible, such a pad goes to the
            // join toggle below instead.
            if (!this.ScreenManager.PlayerIsSignedIn[(int)playerIndex] && !Guide.IsVisible)
            {
                Guide.ShowSignIn(4, false);
            }
            else
            {
                // Toggles participation: a pad that is out of the game joins, and a pad that is in
                // the game leaves, except the main player, who is never removed here.
                if(!this.ScreenManager.PlayerIsInGame[(int) playerIndex])
                    this.ScreenManager.PlayerIsInGame[(int) playerIndex] = true;
                else
                {
                    if(playerIndex != this.ScreenManager.MainPlayer)
                        this.ScreenManager.PlayerIsInGame[(int)playerIndex] = false;
                }
            }
        }

        #endregion

        #region Private Events

        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Starts the gameplay screen for the map id stored in the save info, going through the
            // loading screen, then plays the cue and switches to in-game music.
            LoadingScreen.Load(this.ScreenManager, false, e.PlayerIndex,
                                   new GameplayScreen(this.ScreenManager.GameSaveInfo.CurrentMapId));

          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");

          // Music
          this.ScreenManager.SwitchToInGameMusic();
        }

        void SelectMapMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Passes null as the controlling player, whereas the options screen below is tied to
            // the pad that selected it.
            this.ScreenManager.AddScreen(new SelectMapMenuScreen(this.ScreenManager), null);

          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.AddScreen(new GameOptionsMenuScreen(this.ScreenManager), e.PlayerIndex);

          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.AddScreen(new HowToPlayMenuScreen(0), null);

          this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }

        #region Difficulty
        /// <summary>
        /// Steps the stored difficulty up within the Easy to Master range by reference, so the save
        /// info itself changes. UpdateText must run after the change to refresh the label, and the
        /// save flags are raised last.
        /// </summary>
        void DifficultyMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            IncMenuOption(ref this.ScreenManager.GameSaveInfo.GameDifficulty, (int)ScreenManager.GameDifficulty.Easy,
                                                        (int)ScreenManager.GameDifficulty.Master, true);
            UpdateText();

            this.ScreenManager.NeedToUseStorage = true;
            this.ScreenManager.RequestSaveGame = true;
        }

        /// <summary>
        /// Mirror of the right handler, stepping the difficulty down within the same range.
        /// </summary>
        void DifficultyMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            DecMenuOption(ref this.ScreenManager.GameSaveInfo.GameDifficulty, (int)ScreenManager.GameDifficulty.Easy,
                                                        (int)ScreenManager.GameDifficulty.Master, true);

            UpdateText();

            this.ScreenManager.NeedToUseStorage = true;
            this.ScreenManager.RequestSaveGame = true;
        }
        #endregion

        #endregion
    }
}
