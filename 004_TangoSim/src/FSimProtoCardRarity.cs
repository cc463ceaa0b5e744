using System.Linq;
using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
    /// <summary>
    /// Per-rarity settings for donation, fusion, crafting and ink, loaded from XML; values the XML
    /// omits keep the defaults below, or zero where no default is given.
    /// </summary>
    public class FSimProtoCardRarity
    {
        protected int mDonationsEarnedCap;  //Max number of "Coins" players are awarded
        protected int mDonationCap;         //How many of this card's rarity does the player have to donate before donating to the faction for rewards?
        protected int mDonationGoldReward;  //How much gold are you awarded for donating? (until earned cap is reached)
        protected int mDonationXPReward;    //How much XP is awarded for donating?
        protected int mDonationLevel;       //Need to have this quest level unlocked to be able to donate for quests.
        protected int mCraftingValue;   //the amount contributed by each carddata when crafted
        protected int mCraftingMaxPerSlot;  //max count of cards of this rarity that may fill a recipe slot
        protected int mInkValue;        // Number of ink gained for scrapping / extracting ink from a single card

        #region --- ProtoCardRarity XML Properties ---
        public int ID
        {
            get { return mID; }
            set { mID = value; }
        }
        public int DBID
        {
            get { return mDBID; }
            set { mDBID = value; }
        }
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
        public string ColorString
        {
            get { return mColorString; }
            set { mColorString = value; }
        }
        public string Icon
        {
            get { return mIcon; }
            set { mIcon = value; }
        }
        public bool ShowIcon
        {
            get { return mShowIcon; }
            set { mShowIcon = value; }
        }
        public int DonationsEarnedCap
        {
            get { return mDonationsEarnedCap; }
        }
        public int DonationCap
        {
            get { return mDonationCap; }
        }
        public int DonationGoldReward
        {
            get { return mDonationGoldReward; }
        }
        public int DonationXPReward
        {
            get { return mDonationXPReward; }
        }
        public int DonationLevel
        {
            get { return mDonationLevel; }
        }
        public int FusionCost
        {
            get { return mFusionCost; }
        }
        public int FusionSeconds
        {
            get { return mFusionSeconds; }
        }
        public int FusionShardsNeeded
        {
            get { return mFusionShardsNeeded; }
        }
        public int CraftingValue
        {
            get { return mCraftingValue; }
        }
        public int CraftingMaxPerSlot
        {
            get { return mCraftingMaxPerSlot; }
        }
        public int CraftingCost
        {
            get { return mCraftingCost; }
        }
        public int CraftingSeconds
        {
            get { return mCraftingSeconds; }
        }
        public int InkValue
        {
            get { return mInkValue; }
        }
        #endregion

        #region Manual XML Default Values - These are the defaults used if these are not specified in XML
        protected int mID = -1;
        protected int mDBID = -1;
        protected string mName = "";
        protected string mColorString = "ffffff";
        protected string mIcon = "";
        protected bool mShowIcon = true;
        protected int mFusionCost = 10;
        protected int mFusionSeconds = 60;
        protected int mFusionShardsNeeded = 3;
        protected int mCraftingCost = 10;
        protected int mCraftingSeconds = 60;
        #endregion

        public FSimProtoCardRarity()
        {
        }

        /// <summary>
        /// Returns false when DBID is missing or -1; only Name has been read by then and the other
        /// values keep their defaults.
        /// </summary>
        public bool LoadXml(XmlElement root)
        {
            mName = root.GetAttrib("Name", mName);
            mDBID = root.GetAttrib("DBID", -1);
            // A DBID of -1 cannot be told apart from a missing attribute, so it is rejected too.
            if (DBID == -1) // break out if invalid
                return false;

            mColorString = root.GetAttrib("Color", mColorString);
            mShowIcon = root.GetAttrib("ShowIcon", mShowIcon);
            mDonationsEarnedCap = root.GetAttrib("DonationsEarnedCap", mDonationsEarnedCap);
            mDonationCap = root.GetAttrib("DonationCap", mDonationCap);
            mDonationGoldReward = root.GetAttrib("DonationGoldReward", mDonationGoldReward);
            mDonationXPReward = root.GetAttrib("DonationXPReward", mDonationXPReward);
            mDonationLevel = root.GetAttrib("DonationLevel", mDonationLevel);
            mFusionCost = root.GetAttrib("FusionCost", mFusionCost);
            mFusionSeconds = root.GetAttrib("FusionSeconds", mFusionSeconds);
            mFusionShardsNeeded = root.GetAttrib("FusionShardsNeeded", mFusionShardsNeeded);
            mCraftingValue = root.GetAttrib("CraftingValue", mCraftingValue);
            mCraftingMaxPerSlot = root.GetAttrib("CraftingMaxPerSlot", mCraftingMaxPerSlot);
            mCraftingCost = root.GetAttrib("CraftingCost", mCraftingCost);
            mCraftingSeconds = root.GetAttrib("CraftingSeconds", mCraftingSeconds);
            mInkValue = root.GetAttrib("InkValue", mInkValue);
            // The icon name is built from ID, not DBID, and ID is not read here, so it stays -1
            // unless it was set before loading.
            mIcon = "CardIconRarity" + ID + ".png";

            return true;
        }
    }
}
