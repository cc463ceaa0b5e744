/*
 * Plain data record for a game code campaign: its ID, the pack DBID linked to it, a name, a
 * description and its created and updated times.
 */
using System;


namespace TangoMeta
{
    public class GameCodeCampaign
    {
        public ulong CampaignID { get; set; }
        public uint PackDBID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
