namespace Assets.Scripts.Social
{
    /// <summary>
    /// A friend of the player on a platform (Facebook): the platform's account ID and display name.
    /// </summary>
    public class PlatformFriend
    {
        public ulong PlatformID { get; set; }
        public string PlatformName { get; set; }
    }
}
