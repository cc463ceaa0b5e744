namespace TangoSim
{
    /// <summary>
    /// An identifier to specify the source of a card drawn, so we know which pile to reduce count from
    /// </summary>
    public enum CardSource
    {
        /// <summary>
        /// Only PlayerDeck has an explicit value. The members after it take the following numbers
        /// in order.
        /// </summary>
        None = 0,
        PlayerDeck = 1,
        CheatPlayer,
        UnsummonEffect,
        GrantCardEffect,
        NonPlayerDeck
    }
}
