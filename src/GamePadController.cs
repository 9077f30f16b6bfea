namespace PhysCoop
{
    /// <summary>
    /// The font's glyphs for the gamepad buttons, as the menu info lines write them.
    /// </summary>
    public static class GamePadController
    {
        public const string A = "\u0096";
        public const string B = "\u0097";
        public const string X = "\u0098";
    }
}
