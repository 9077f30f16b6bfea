/*
 * Shows a one-button popup that stores a message and a 2D arrow target in fields. Its single menu
 * entry has empty text, and choosing it or cancelling both exit the screen with the select cue.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    class TutorialMessageMenuScreen : MenuScreen
    {
        public string message;
        public Texture2D messageBackground;

        public TutorialMessageMenuScreen(string p_message, Vector2 p_arrowTarget2D)
            : base("INFO")
        {
            message = p_message;
            arrowTarget2D = p_arrowTarget2D;

            // Sets base-class options: input delay, popup mode and instant appear and disappear.
            inputDelay = 60;

            IsPopup = true;

            instantAppear = true;
            instantDisappear = true;

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("");

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += HiddenMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);

            infoEntryList = new List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("\x96 Ok", false));
        }

        void HiddenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }


        /// <summary>
        /// Overridden so that cancel closes just this screen, the same as the Ok entry.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {

            ExitScreen();
            ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }


        public override void LoadContent()
        {
            // Loads through the game's shared ContentManager, so this texture is cached with the
            // other assets loaded under that name.
            ContentManager content = ScreenManager.Game.Content;
            messageBackground = content.Load<Texture2D>("ScreenManagerResources\\MessageBoxBg");
        }

    }
}
