/*
 * Carries a player's meta state and readable stats into requirement checks, such as quest
 * eligibility.
 */
namespace TangoMeta
{
    public class FMetaRequirementData
    {
        public FPlayerMeta PlayerMeta { get; set; }
        public IPlayerStats PlayerStats { get; set; }

        public bool HaveAllData
        {
            // Stats can be null, as GetNewQuest leaves them unset without a stats manager.
            get { return ((PlayerMeta != null) && (PlayerStats != null)); }
        }
    }
}
