using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysCoop
{
    /// <summary>
    /// Popup after a lost map: Select restarts it, Cancel returns to setup or the main menu.
    /// </summary>
    class MapFailedMenuScreen : MenuScreen
    {
        #region Variables

        private ContentManager content;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MapFailedMenuScreen()
            : base("Map Failed")
        {
            IsPopup = true;
            // 90 frames of input delay stop a button press from gameplay from choosing at once.
            inputDelay = 90;

            // The entry has no text but still takes Select, which means restart.
            MenuEntry OkMenuEntry = new MenuEntry("", false, false, false); //Invisible! Special peculiarity ^^

            // Hook up menu event handlers.
            OkMenuEntry.Selected += OkMenuEntrySelected;

            // Add our menu entries to our menu.
            MenuEntries.Add(OkMenuEntry);

            infoEntryList = new System.Collections.Generic.List<GameScreen.InfoEntry>();
            infoEntryList.Add(new GameScreen.InfoEntry("\u0096 Restart Map", false));
            infoEntryList.Add(new GameScreen.InfoEntry("\u0097 Game Setup", false));
        }

        /// <summary>
        /// Event handler for when the Ok menu entry is selected.
        /// </summary>
        private void OkMenuEntrySelected(object sender, PlayerIndexEventArgs e) // Map restart!
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");

            // Reloads the current map id, which is unchanged after a loss.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayScreen(ScreenManager.GameSaveInfo.CurrentMapId));
        }

        /// <summary>
        /// When the user cancels the replayscreen, it should act
        /// like the player chose 'back to gamesetup'.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Just go back to gamesetup
            if (ScreenManager.UseGameSetup)
            {
                ScreenManager.GoToGameSetup();
            }
            else
            {
                ScreenManager.GoToMainMenu();
            }
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // Only one content manager per screen instance.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            infoTexture = content.Load<Texture2D>(@"ScreenManagerResources\MapFailedImage");
        }


        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Frees only what this screen's own content manager loaded.
            content.Unload();
        }

        #endregion
    }
}
