/// <summary>
/// Holds one player's entry in social lists. Create merges a server friend entry with an optional
/// social-network record, and SocialName prefers the social-network name over the game name.
/// GuildID and MemberRank are not set by Create and keep their defaults. Clear drops only the
/// social-network identity.
/// </summary>
public class SocialPlayerData
{
    public SocialPlayerData()
    {
    }

    public bool IsMe
    {
        get
        {
            // True when this entry's account matches the connected account.
            return FApp.MetaConnection.GetAccountId() == AccountSUID;
        }
    }

    public string SocialName
    {
        get
        {
            // An empty or null social name falls back to the in-game PlayerName.
            return string.IsNullOrEmpty(FacebookName) ? PlayerName : FacebookName;
        }
    }

    public ulong AccountSUID { get; set; }
    public string PlayerName { get; set; }
    public ulong FacebookID { get; set; }
    public string FacebookName { get; set; }
    public string AvatarName { get; set; }
    public ulong GuildID { get; set; }
    public string GuildTag { get; set; }
    public string GuildName { get; set; }
    public NetworkProtocols.ePlayerPresence Presence { get; set; }
    public int Level { get; set; }
    public NetworkProtocols.eGuildMemberRank MemberRank { get; set; }
    public int RankedScore { get; set; }

    internal static SocialPlayerData Create(NetworkProtocols.FriendItem entry, SocialPlayerData facebookFriend)
    {
        // The avatar defaults to the icon for the entry's avatar ID and is replaced below only
        // when an atlas named after the social-network ID is loaded.
        string avatarName = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(entry.AvatarDBID);

        ulong facebookID = 0L;
        string facebookName = string.Empty;
        if (facebookFriend != null)
        {
            facebookID = facebookFriend.FacebookID;
            // SocialName of the given record may itself be its PlayerName when it has no social
            // name.
            facebookName = facebookFriend.SocialName;

            if (Futile.AtlasManager.DoesContainAtlas(facebookFriend.FacebookID.ToString()))
            {
                avatarName = facebookFriend.FacebookID.ToString();
            }
        }

        return new SocialPlayerData()
        {
            AccountSUID = entry.AccountSUID,
            PlayerName = entry.PlayerName,
            FacebookName = facebookName,
            FacebookID = facebookID,
            AvatarName = avatarName,
            GuildTag = entry.GuildTag,
            GuildName = entry.GuildName,
            Presence = entry.Presence,
            Level = entry.Level,
            RankedScore = entry.RankedScore
        };
    }

    internal void Clear()
    {
        // Only social fields are reset, so SocialName afterwards returns PlayerName.
        FacebookID = 0;
        FacebookName = string.Empty;
    }
}
