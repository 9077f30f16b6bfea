using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace PhysCoop
{
    /// <summary>
    /// Popup that shows the credits image over the info background.
    /// </summary>
    internal class CreditsMenuScreen : MenuScreen
    {
        private ContentManager content;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public CreditsMenuScreen()
            : base("INFO")
        {
            IsPopup = true;

            // A single blank entry gives the menu something to hold. Selecting it does nothing, so
            // the screen closes through OnCancel.
            MenuEntry hiddenMenuEntry = new MenuEntry("", false, false, false);
            hiddenMenuEntry.Selected += HiddenMenuEntrySelected;
            MenuEntries.Add(hiddenMenuEntry);

            infoEntryList = new List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\u0097 Back", false));
        }


        /// <summary>
        /// Loads graphics content for this screen, using a ContentManager
        /// owned by this screen.
        /// </summary>
        public override void LoadContent()
        {
            // Created once and owned by this screen. A repeated LoadContent reuses it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            //a nice durable dark background!
            infoBackground = content.Load<Texture2D>("ScreenManagerResources\\info_Background");
            
            //the image we display normally
            infoTexture = content.Load<Texture2D>("ScreenManagerResources\\Credits");
        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases both textures. LoadContent must have run first, or content is null.
            content.Unload();
        }


        /// <summary>
        /// Event handler for when the hidden menu entry is selected.
        /// </summary>
        void HiddenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            //did nothing here ...
        }
        /// <summary>
        /// When the user cancels the credits screen, it is closed.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
            ExitScreen();
        }
    }
}
