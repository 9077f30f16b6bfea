/*
 * A popup menu that lets a player step through the available controller layouts and either keep
 * the choice or revert it. Its single menu entry has no label and only carries input: left and
 * right move the pressing player's layout index one step within the list of layouts, select plays
 * a cue and closes, and cancel writes back the layout passed to the constructor before closing.
 * The index lives in that player's personal settings, so it changes as the player browses rather
 * than only on confirm.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion //Using Statements
namespace PhysCoop
{
    class ControllerLayoutSelectMenuScreen : MenuScreen
    {
        /// <summary>
        /// Layout value handed in at construction; OnCancel restores it.
        /// </summary>
        int oldLayout = 0;

        public ControllerLayoutSelectMenuScreen(int layout)
            : base("Controller Layout")
        {
            IsPopup = true;
            instantAppear = false;           
            oldLayout = layout;
            drawControllerLayout = true;

            // The one entry is invisible and exists only so the menu base routes left, right and
            // select presses to the handlers below.
            MenuEntry hiddenMenuEntry = new MenuEntry("", false, false, false);
            hiddenMenuEntry.SelectRight += new EventHandler<PlayerIndexEventArgs>(HiddenMenuEntrySelectRight);
            hiddenMenuEntry.SelectLeft += new EventHandler<PlayerIndexEventArgs>(HiddenMenuEntrySelectLeft);
            hiddenMenuEntry.Selected += new EventHandler<PlayerIndexEventArgs>(HiddenMenuEntrySelected);
            MenuEntries.Add(hiddenMenuEntry);

            infoEntryList = new List<GameScreen.InfoEntry>();
            infoEntryList.Add(new GameScreen.InfoEntry(GamePadController.A + " Select", false));
            infoEntryList.Add(new GameScreen.InfoEntry(GamePadController.X + " Change Layout", false));
            infoEntryList.Add(new GameScreen.InfoEntry(GamePadController.B + " Back", false));
        }

        void HiddenMenuEntrySelectRight(object sender, PlayerIndexEventArgs e)
        {
            // Steps up and clamps to the last index. Example: with 3 layouts and the player on 2,
            // a press gives 3, which exceeds 2, so it is set back to 2 and the deny cue plays.
            ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout++;
            if(ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout > ScreenManager.ControllerLayouts.Layouts.Count - 1)
            {
                ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout = ScreenManager.ControllerLayouts.Layouts.Count - 1;
                ScreenManager.MenuSoundBank.PlayCue("Menu_Deny");
            }
        }

        void HiddenMenuEntrySelectLeft(object sender, PlayerIndexEventArgs e)
        {
            // Steps down and clamps at 0, playing the deny cue when the player was already on the
            // first layout.
            ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout--;
            if(ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout < 0)
            {
                ScreenManager.PersonalSettings[(int)e.PlayerIndex].ControllerLayout = 0;
                ScreenManager.MenuSoundBank.PlayCue("Menu_Deny");
            }

        }

        void HiddenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
            this.ExitScreen();
        }

        /// <summary>
        /// Cancelling writes the constructor's layout into the settings of the player who pressed
        /// back, undoing any browsing.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.PersonalSettings[(int)playerIndex].ControllerLayout = oldLayout;
            this.ExitScreen();
        }

    }    
}
