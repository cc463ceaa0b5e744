namespace FUI
{
    /// <summary>
    /// Names of shared UI sprites in the UI atlas.
    /// </summary>
    public static class SpriteNames
    {
        public const string SpindleButtonBlue = "SpindleButtonBlue.png";
    }
}
