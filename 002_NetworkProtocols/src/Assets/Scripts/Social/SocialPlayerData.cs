/*
 * Holds one player's social profile fields and turns a Steam avatar image into a Futile atlas
 * named after the player's Steam ID. OnSteamAvatar is the entry point and skips images flagged as
 * errors. AvatarName is set only after a load succeeds.
 */
using Facepunch.Steamworks;
using System;

namespace Assets.Scripts.Social
{
    public class SocialPlayerData
    {
        /// <summary>
        /// Compares against the account ID of the current meta connection on every read, so the
        /// result follows whoever is connected at that moment.
        /// </summary>
        public bool IsMe { get { return FApp.MetaConnection.GetAccountId() == AccountSUID; } }
        public ulong AccountSUID { get; set; }
        public String Name { get; set; }
        public ulong FacebookID { get; set; }
        public ulong SteamID { get; set; }
        public String AvatarName { get; set; }
        public ulong GuildID { get; set; }
        public String GuildTag { get; set; }
        public String GuildName { get; set; }
        public DateTime LastLogout { get; set; }
        public Boolean FriendlyGamesBlocked { get; set; }
        public NetworkProtocols.ePlayerPresence Presence { get; set; }
        public Int32 Level { get; set; }
        public NetworkProtocols.eGuildMemberRank MemberRank { get; set; }
        public Int32 RankedScore { get; set; }
        public Boolean IsFriend { get; set; }
        public Boolean IsAutoAddFriend { get; set; }
        internal void OnSteamAvatar(Image image)
        {
            if (!image.IsError)
            {
                LoadAtlasFromSteamAvatar(SteamID.ToString(), image);
            }
        }
        private void LoadAtlasFromSteamAvatar(String avatarName, Image image)
        {
            UnityEngine.Texture2D newTexture = new UnityEngine.Texture2D(image.Width, image.Height);
            for (Int32 x = 0; x < image.Width; ++x)
                for (Int32 y = 0; y < image.Height; ++y)
                {
                    Color pixel = image.GetPixel(x, y);
                    // Rows are flipped vertically, so source row 0 lands on row Height-1. Channels
                    // are scaled from 0–255 into Unity's 0–1 range, so 255 becomes 1 and 51
                    // becomes 0.2.
                    newTexture.SetPixel(x, image.Height - 1 - y, new UnityEngine.Color(pixel.r / 255f, pixel.g / 255f, pixel.b / 255f, pixel.a / 255f));
                }
            newTexture.Apply();
            Futile.AtlasManager.LoadAtlasFromTexture(avatarName, newTexture);
            AvatarName = avatarName;
        }
    }
}
