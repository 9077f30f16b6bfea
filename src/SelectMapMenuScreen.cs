/*
 * A popup listing every map as a menu entry in difficulty order, starting on the player's current
 * map. The map list is sorted before the current map's position is looked up and before the
 * entries are built, so entry positions, SelectedEntry and the list index all refer to the same
 * order. Selecting an entry raises the storage and save request flags and closes; cancelling
 * reapplies the map that was current on opening.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion //Using Statements
namespace PhysCoop
{
    class SelectMapMenuScreen : MenuScreen
    {
        MenuEntry tempMenuEntry;
        /// <summary>
        /// Kept as a map id rather than a list position, because sorting reorders the list.
        /// </summary>
        int oldMapId;

        public SelectMapMenuScreen(ScreenManager sm)
            : base("")
        {
            IsPopup = true;
            menuUpDownDelay = 10;

            oldMapId = sm.GameSaveInfo.CurrentMapId;
            // Must come before FindMapListIndex and the entry loop, since both depend on the
            // sorted order.
            sm.MapsContainer.SortByDifficulty();
            sm.MapsContainer.ListMapIndex = sm.FindMapListIndex(oldMapId);
            SelectedEntry = sm.MapsContainer.ListMapIndex;

            foreach (MapContainer.MapItem map in sm.MapsContainer.Maps)
            {
                tempMenuEntry = new MenuEntry(map.Name, map.LockedOnTrial, false, false);
                tempMenuEntry.Selected += new EventHandler<PlayerIndexEventArgs>(MapMenuEntrySelected);
                MenuEntries.Add(tempMenuEntry);
            }

            infoEntryList = new List<GameScreen.InfoEntry>();
            infoEntryList.Add(new GameScreen.InfoEntry(GamePadController.A + " Select", false));
            infoEntryList.Add(new GameScreen.InfoEntry(GamePadController.B + " Back", false));
            // Third info slot is left blank.
            infoEntryList.Add(new GameScreen.InfoEntry("", false));
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            this.ScreenManager.NewMapSelected(this.ScreenManager.FindMapListIndex(oldMapId));
            this.ExitScreen();
            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Back");
        }

        /// <summary>
        /// The Y button does nothing on this screen.
        /// </summary>
        protected override void OnSelectY(PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// Sets only the two request flags; it doesn't read which entry was chosen.
        /// </summary>
        void MapMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.NeedToUseStorage = true;
            ScreenManager.RequestSaveGame = true;
            this.ExitScreen();
            this.ScreenManager.MenuSoundBank.PlayCue("Menu_Select");
        }
    }
}
