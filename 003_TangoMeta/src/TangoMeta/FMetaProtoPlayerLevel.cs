/*
 * Describes one player level: its ID, the XP it costs, its reward loot table and its reward image.
 * GetValidCards lazily builds and caches the set of card prototypes whose minimum player level is
 * at or below this level.
 */
using System.Collections.Generic;
using System.Xml;

using TangoSim;

using BXPCoreUtil;

namespace TangoMeta
{
public class FMetaProtoPlayerLevel
{

	public int Id { get; protected set; }
	public int XpCost { get; protected set; }
	public string LootTable { get; protected set; }
	public bool EnsureLootAtInit {get; protected set;}
	public string RewardImage { get; protected set; }
	public float RewardImageRatio { get; protected set; }

	protected HashSet<FSimProtoCard> mValidCards;

	public bool LoadXml(XmlElement xmlRoot)
	{
		Id = xmlRoot.GetAttrib<int>("ID", 0);
		XpCost = xmlRoot.GetAttrib<int>("XpCost", 0);
		LootTable = xmlRoot.GetAttrib<string>("LootTable", string.Empty);
		EnsureLootAtInit = xmlRoot.GetAttrib<bool>("EnsureLootAtInit", false);
		// RewardImage defaults to "WhiteSquare.png" and RewardImageRatio defaults to 1.0.
		RewardImage = xmlRoot.GetAttrib<string>("RewardImage","WhiteSquare.png");
		RewardImageRatio =  xmlRoot.GetAttrib<float>("RewardImageRatio",1.0f);

		return true;
	}

	public HashSet<FSimProtoCard> GetValidCards()
	{
		// The set is built on the first call and then reused. Later changes to the card list do
		// not reach a set that is already built.
		if (mValidCards == null)
		{
			mValidCards = new HashSet<FSimProtoCard>();
			var xProtoCards = FSimProtoCardManager.ProtoCardsByID;
			for (int i = 0, iend = xProtoCards.Count; i < iend; ++i)
			{
				var xProtoCard = xProtoCards[i];
				// A card is valid when its MinPlayerLevel is at or below this level's Id, so level
				// 5 includes a card with MinPlayerLevel 5.
				if (Id >= xProtoCard.MinPlayerLevel)
				{
					mValidCards.Add(xProtoCard);
				}
			}
		}
		return mValidCards;
	}
}

}
