/*
 * Holds the outcome of redeeming a game code: a status plus the campaign, batch and code IDs.
 */
namespace TangoMeta
{
    public class GameCodeRedemption
    {
        public eGameCodeRedemptionStatus Status { get; set; }
        public ulong CampaignID { get; set; }
        public ulong BatchID { get; set; }
        public ulong CodeID { get; set; }

        /// <summary>
        /// BatchID and CodeID keep their default 0 here.
        /// </summary>
        public GameCodeRedemption(eGameCodeRedemptionStatus status)
        {
            Status = status;
            CampaignID = 0;
        }
    }
}
