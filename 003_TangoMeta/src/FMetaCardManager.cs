/*
 * Loads reward and vanity card prototypes from XML into two dictionaries keyed by ProtoCardDBID.
 * Cards are found by a sim card's DBID, and vanity options by their own DBID. LoadXml clears both
 * dictionaries and sends each RewardCards or VanityCards section to its loader, ignoring other
 * elements. Loading stops at the first card whose LoadXml fails, and cards read before that one
 * stay stored.
 */
using System.Xml;
using System.Collections.Generic;

using TangoSim;

public class FMetaCardManager
{
	public Dictionary<int, FProtoRewardCard> RewardCards { get { return mRewardCards; } }
	public Dictionary<int, FProtoVanityCard> VanityCards { get { return mVanityCards; } }

	protected Dictionary<int, FProtoRewardCard>		mRewardCards = new Dictionary<int, FProtoRewardCard>();
	protected Dictionary<int, FProtoVanityCard>	mVanityCards = new Dictionary<int, FProtoVanityCard>();
  
	public FMetaCardManager()
  {
  }

	/// <summary>
	/// Reward and vanity cards are both cleared here before the sections are loaded.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
    mRewardCards.Clear();
    mVanityCards.Clear();
    bool success = true;

    foreach (XmlNode node in root.ChildNodes)
    {
      if (node.NodeType != XmlNodeType.Element)
        continue;

      XmlElement child = node as XmlElement;

      if (child.Name == "RewardCards")
      {
        success = LoadRewardCards(child);
      }
      else if (child.Name == "VanityCards")
      {
        success = LoadVanityCards(child);
      }

      // Each section overwrites success, so the loop breaks on the first section that fails and
      // later sections are never read.
      if (!success)
      {
        break;
      }
    }

    return success;
	}

	/// <summary>
	/// This method does not clear mRewardCards, so calling it outside LoadXml adds to the cards
	/// already held.
	/// </summary>
	public bool LoadRewardCards(XmlElement root)
	{
    bool success = true;

    foreach (XmlNode node in root.ChildNodes)
    {
      if (node.NodeType != XmlNodeType.Element)
        continue;

      XmlElement child = node as XmlElement;

      if (child.Name == "RewardCard")
      {
        FProtoRewardCard proto = new FProtoRewardCard();
        success = proto.LoadXml(child);
        // Dictionary.Add throws ArgumentException when a ProtoCardDBID is already present, and
        // nothing here catches it.
        mRewardCards.Add(proto.ProtoCardDBID, proto);
      }

      if (!success)
      {
        break;
      }
    }

    return success;
	}

  public bool LoadVanityCards(XmlElement root)
  {
    bool success = true;

    foreach (XmlNode node in root.ChildNodes)
    {
      if (node.NodeType != XmlNodeType.Element)
        continue;

      XmlElement child = node as XmlElement;

      if (child.Name == "VanityCard")
      {
        FProtoVanityCard proto = new FProtoVanityCard();
        success = proto.LoadXml(child);
        mVanityCards.Add(proto.ProtoCardDBID, proto);
      }

      if (!success)
      {
        break;
      }
    }

    return success;
  }

  public FProtoRewardCard GetRewardCard(FSimProtoCard protoCard)
  {
    if (protoCard == null)
    {
      return null;
    }

    // Lookup is by the sim card's DBID; a null card or an unknown DBID gives null.
    if (mRewardCards.ContainsKey(protoCard.DBID))
    {
      return mRewardCards[protoCard.DBID];
    }
    else
    {
      return null;
    }
  }

  public FProtoVanityCard GetVanityCard(FSimProtoCard protoCard)
  {
    if (protoCard == null)
    {
      return null;
    }

    if (mVanityCards.ContainsKey(protoCard.DBID))
    {
      return mVanityCards[protoCard.DBID];
    }
    else
    {
      return null;
    }
  }

  public FProtoVanityCardOption GetProtoVanityCardOption(int dbid)
  {
    if (VanityCards == null)
    {
      return null;
    }

    // Every option of every vanity card is scanned, so cost grows with the total number of
    // options; the first option with a matching DBID is returned.
    foreach (var vCard in VanityCards.Values)
    {
      if (vCard != null)
      {
        if (vCard.VanityOptions != null)
        {
          foreach (var vcOption in vCard.VanityOptions.Values)
          {
            if (vcOption.DBID == dbid)
            {
              return vcOption;
            }
          }
        }
      }
    }

    return null;
  }
}
