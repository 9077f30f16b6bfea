using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace PhysCoop
{
    /// <summary>
    /// Trial reminder. Select pages forward, X starts a purchase, back quits the game.
    /// </summary>
    internal class NagMenuScreen : MenuScreen
    {
        private int page;
        private ContentManager content;
        private int maxPages = 1;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public NagMenuScreen(int p_page)
            : base("INFO")
        {
            IsPopup = true;
            inputDelay = 60;
            page = p_page;

            MenuEntry entry1 = new MenuEntry("", false, false, false);
            entry1.Selected += HiddenMenuEntrySelected;
            MenuEntries.Add(entry1);

            infoEntryList = new List<InfoEntry>();
            // Next is listed only while pages remain. With maxPages 1, page 1 never shows it.
            if (page < maxPages)
                infoEntryList.Add(new InfoEntry("\u0096 Next", false));
            infoEntryList.Add(new InfoEntry("\u0098 Unlock Full Version", false));
            infoEntryList.Add(new InfoEntry("\u0097 Exit Game", false));
        }


        /// <summary>
        /// Loads graphics content for this screen, using a ContentManager
        /// owned by this screen.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            //a nice durable dark background!
            infoBackground = content.Load<Texture2D>("ScreenManagerResources\\info_Background");

            //the image we display normally
            infoTexture = content.Load<Texture2D>("ScreenManagerResources\\Nag");
        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }
        /// <summary>
        /// Event handler for when the user selects the X button - flags the purchase request
        /// and returns to the start menu
        /// </summary>
        protected override void OnSelectX(PlayerIndex playerIndex)
        {
            // Flags are set before GoToStartMenu, so they are already in place when it runs.
            ScreenManager.UserWantsToBuy = true;
            ScreenManager.BuyerIndex = playerIndex;
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            ScreenManager.GoToStartMenu();
        }

        /// <summary>
        /// Event handler for when the Next Page is selected
        /// </summary>
        void HiddenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            // On the last page selecting only plays the sound and the screen stays.
            if (page < maxPages)
            {
                page++;
                // Added with no controlling player.
                ScreenManager.AddScreen(new NagMenuScreen(page), null);
                ExitScreen();
            }
        }
        /// <summary>
        /// When the user cancels the Exit Game screen, quit the game ...
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cancel exits the whole game, not just this screen.
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            ScreenManager.Game.Exit();
        }
    }
}
