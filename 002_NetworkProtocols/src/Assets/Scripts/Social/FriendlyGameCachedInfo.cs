/*
 * Wraps a FriendlyGameInfo in a subclass that adds an IsExpired flag. The constructor copies the
 * ten shown fields from the given info into the new object.
 */
using UnityEngine;
using NetworkProtocols;

namespace Assets.Scripts.Social
{
    public class FriendlyGameCachedInfo : FriendlyGameInfo
    {
        public FriendlyGameCachedInfo( FriendlyGameInfo info )
        {
            DocID = info.DocID;
            HostSUID = info.HostSUID;
            HostSocialName = info.HostSocialName;
            HostDeckName = info.HostDeckName;
            GuildID = info.GuildID;
            GuestSUID = info.GuestSUID;
            GuestSocialName = info.GuestSocialName;
            GuestDeckName = info.GuestDeckName;
            ExpiresOnUTC = info.ExpiresOnUTC;
            CreatedOnUTC = info.CreatedOnUTC;
        }

        /// <summary>
        /// Not set by the constructor, so a new instance starts as false until a caller marks it.
        /// </summary>
        public bool IsExpired
        {
            get;
            set;
        }

    }
}
