#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace PhysCoop
{
    /// <summary>
    /// Custom EventArgs which includes the PlayerIndex responsible for this event.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Tells handlers which controller triggered the event.
        /// </summary>
        PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
