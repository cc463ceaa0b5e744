/*
 * Reads a player summaries response into a dictionary keyed by SteamID. Status becomes Success as
 * soon as a players element is seen, even an empty one. Each player child is parsed by
 * GetPlayerSummariesResponsePlayer and added under its SteamID. Lookups refuse to answer unless
 * the response succeeded without an error.
 */
namespace TangoMetaShared
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class GetPlayerSummariesResponse : SteamResultBase, ISteamXmlReadable
    {
        public Dictionary<ulong, GetPlayerSummariesResponsePlayer> Players
        {
            get;
            set;
        }

        public GetPlayerSummariesResponse()
        {
            // Created once and never cleared, so loading a second response adds to the players
            // already held.
            this.Players = new Dictionary<ulong, GetPlayerSummariesResponsePlayer>();
        }

        public void LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            if (!node.Name.Equals("response"))
            {
                return;
            }

            foreach (XmlNode current in node.ChildNodes)
            {
                if (current.Name == "players")
                {
                    this.Status = SteamResultStatus.Success;
                    this.LoadPlayers(current);
                }
                else if (current.Name == "error")
                {
                    this.Error = new SteamResponseError();
                    this.Error.LoadFromXml(current);
                }
            }
        }

        private void LoadPlayers(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            if (!node.Name.Equals("players"))
            {
                return;
            }

            foreach (XmlNode current in node.ChildNodes)
            {
                if (current.Name == "player")
                {
                    GetPlayerSummariesResponsePlayer getPlayerSummariesResponsePlayer = new GetPlayerSummariesResponsePlayer();
                    getPlayerSummariesResponsePlayer.LoadFromXml(current);
                    // Dictionary.Add throws ArgumentException when two players share a SteamID,
                    // and nothing here catches it.
                    this.Players.Add(getPlayerSummariesResponsePlayer.SteamID, getPlayerSummariesResponsePlayer);
                }
            }
        }

        /// <summary>
        /// Returns null when the response failed, carries an error, or has no player with that
        /// SteamID.
        /// </summary>
        public GetPlayerSummariesResponsePlayer GetPlayerBySteamID(ulong steamId)
        {
            if (this.Status != SteamResultStatus.Success)
            {
                return null;
            }

            if (this.Error != null)
            {
                return null;
            }

            GetPlayerSummariesResponsePlayer result = null;
            this.Players.TryGetValue(steamId, out result);
            return result;
        }
    }
}
