namespace PhysCoop
{
    /// <summary>
    /// Sizes that the gameplay screen shares with its managers.
    /// </summary>
    public static class GameLimits
    {
        /// <summary>
        /// The size of the per-player arrays; InputState.MaxInputs and the four pads.
        /// </summary>
        public const int MaxPlayers = 4;

        /// <summary>
        /// The waves of a map.
        /// </summary>
        public const int MAXWAVE = AIManager.MAXWAVES;
    }
}
