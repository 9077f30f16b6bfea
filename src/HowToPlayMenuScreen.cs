using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace PhysCoop
{
    /// <summary>
    /// Popup screen that shows the how-to-play instructions, one page per screen.
    /// </summary>
    internal class HowToPlayMenuScreen : MenuScreen
    {
        private int page;
        ContentManager content;
        /// <summary>
        /// Must match the number of image cases in LoadContent.
        /// </summary>
        private int maxPages = 6;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public HowToPlayMenuScreen(int p_page)
            : base("INFO")
        {
            IsPopup = true;

            page = p_page;
            instantAppear = true;

            // Page 0 means opened from a menu: start at page 1 with a normal transition. Page
            // changes pass a nonzero page and appear instantly.
            if (page == 0)
            {
                page = 1;
                instantAppear = false;
            }
            // Page 1 shows the controller layout on a blank texture instead of an image.
            if (page == 1)
                drawControllerLayout = true;

            //create an empty menu so we can hook changing pages like a menu
            MenuEntry hiddenMenuEntry = new MenuEntry("", false, false, false);
            // The hidden entry only exists so left and right can be hooked like menu changes.
            hiddenMenuEntry.SelectRight += HiddenMenuEntrySelectRight;
            hiddenMenuEntry.SelectLeft += HiddenMenuEntrySelectLeft;
            MenuEntries.Add(hiddenMenuEntry);

            infoEntryList = new List<InfoEntry>();
            infoEntryList.Add(new InfoEntry("£ Change Page", false));
            // Fixed at construction, because every page is a separate screen.
            infoEntryList.Add(new InfoEntry(page + " of " + maxPages, false));
            infoEntryList.Add(new InfoEntry("\u0097 Back", false));
        }


        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            //Which background to use
            infoBackground = content.Load<Texture2D>("ScreenManagerResources\\info_Background");
            //which image (instructions) to display

            switch (page)
            {
                // Page N loads image N-1. Page 1 has no image.
                case 1:
                    infoTexture = ScreenManager.BlankTexture;
                    break;
                case 2:
                    infoTexture = content.Load<Texture2D>("ScreenManagerResources\\howtoimages\\Page01");
                    break;
                case 3:
                    infoTexture = content.Load<Texture2D>("ScreenManagerResources\\howtoimages\\Page02");
                    break;
                case 4:
                    infoTexture = content.Load<Texture2D>("ScreenManagerResources\\howtoimages\\Page03");
                    break;
                case 5:
                    infoTexture = content.Load<Texture2D>("ScreenManagerResources\\howtoimages\\Page04");
                    break;
                case 6:
                    infoTexture = content.Load<Texture2D>("ScreenManagerResources\\howtoimages\\Page05");
                    break;
                // Reached only for a page outside 1..6 passed to the constructor.
                default:
                    infoTexture = ScreenManager.BlankTexture; //not actually possible
                    break;
            }
        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            // LoadContent must have run first, or content is null.
            content.Unload();
        }



        /// <summary>
        /// Event handler for when the HowToPlayMenuEntry is selected.  This is bit hackish,
        /// but it works.  Each time you call a "Right" change (which moves analog right or
        /// presses the right key), it adds a new screen which instantly displays the
        /// next image in the series, and deletes the current screen.
        /// </summary>
        void HiddenMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            page++; //move to the next page.
            // At the last page the increment is undone and no screen is added.
            if (page > maxPages)
            {
                page = maxPages; //don't go above the max number of pages, play the deny sound.
                ScreenManager.MenuSoundBank.PlayCue("Menu_Deny");
            }
            else
            {
                // The next page is added before this one exits, keeping the same player index.
                ScreenManager.AddScreen(new HowToPlayMenuScreen(page), e.PlayerIndex);
                ExitScreen();
                ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            }
        }
        /// <summary>
        /// Event handler for when the HowToPlayMenuScreen is selected.  This is a bit hackish,
        /// but it works.  Each time you call a "Left" change (which moves analog left or
        /// presses the left key), it adds a new screen which instantly displays the
        /// prior image in the series, and deletes the current screen.
        /// </summary>
        void HiddenMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            page--; //move to the prior image.
            // At page 1 the decrement is undone and no screen is added.
            if (page < 1)
            {
                page = 1; //don't go below 1, play the deny sound.
                ScreenManager.MenuSoundBank.PlayCue("Menu_Deny");
            }
            else
            {
                ScreenManager.AddScreen(new HowToPlayMenuScreen(page), e.PlayerIndex);
                ExitScreen();
                ScreenManager.MenuSoundBank.PlayCue("Menu_Change");
            }
        }

    }
}
