/*
 * Loads three kinds of chest definitions from XML child elements into separate lists. It then
 * looks them up by name, by DBID, or at random by weight. The constructor only creates empty
 * lists, so lookups find nothing until LoadXml has run. Each lookup scans its list in order and
 * returns the first match or null.
 */
using System.Collections.Generic;
using System.Xml;
using TangoSim;

public class FRewardChestManager
{
	public List<FRewardChest> RewardChests { get; protected set; }
	public List<FPunchCardChest> PunchCardChests { get; protected set; }
	public List<FDuelChest> DuelChests { get; protected set; }

	public FRewardChestManager()
	{
		RewardChests = new List<FRewardChest>();
		PunchCardChests = new List<FPunchCardChest>();
		DuelChests = new List<FDuelChest>();
	}

	public bool LoadXml(XmlElement root)
	{
		// Non-element nodes and elements with other names are skipped. A chest whose own LoadXml
		// fails stops the whole load with false, and chests loaded before it stay in their lists.
		foreach( XmlNode node in root.ChildNodes )
		{
			if( node.NodeType == XmlNodeType.Element )
			{
				XmlElement element = node as XmlElement;

				if( element.Name == "RewardChest" )
				{
					FRewardChest chest = new FRewardChest();
					if( chest == null )
					{
						return false;
					}
					if( !chest.LoadXml( element ) )
					{
						return false;
					}
					RewardChests.Add( chest );
				}
				else if( element.Name == "PunchCardChest" )
				{
					FPunchCardChest newChest = new FPunchCardChest();
					if( newChest == null )
					{
						return false;
					}
					if(!newChest.LoadXml( element ) )
					{
						return false;
					}
					PunchCardChests.Add( newChest );
				}
				else if( element.Name == "DuelChest" )
				{
					FDuelChest newChest = new FDuelChest();
					if( newChest == null )
					{
						return false;
					}
					if( !newChest.LoadXml( element ) )
					{
						return false;
					}
					DuelChests.Add( newChest );
				}
			}
		}
		return true;
	}


	// Reward Chests

	public FRewardChest GetRewardChest( string name )
	{
		var items = RewardChests;
		int count = items.Count;
		// The first chest whose Name matches exactly is returned, so later chests with the same
		// name are never reached.
		for( int i = 0; i < count; ++i )
		{
			FRewardChest chest = items[ i ];

			if( chest.Name == name )
			{
				return chest;
			}
		}
		return null;
	}


	// Punch Card Chests

	public FPunchCardChest GetPunchCardChest( string name )
	{
		var items = PunchCardChests;
		int count = items.Count;
		for( int i = 0; i < count; ++i )
		{
			FPunchCardChest chest = items[ i ];

			if( chest.Name == name )
			{
				return chest;
			}
		}
		return null;
	}


	// Duel Chests

	public FDuelChest GetDuelChestByName( string name )
	{
		var items = DuelChests;
		int count = items.Count;
		for( int i = 0; i < count; ++i )
		{
			FDuelChest chest = items[ i ];

			if( chest.Name == name )
			{
				return chest;
			}
		}
		return null;
	}
	public FDuelChest GetDuelChestByDBID( int dbid )
	{
		var items = DuelChests;
		int count = items.Count;
		for( int i = 0; i < count; ++i )
		{
			FDuelChest chest = items[ i ];

			if( chest.DBID == dbid )
			{
				return chest;
			}
		}
		return null;
	}
	public FDuelChest GetRandomWeightedDuelChest( FRandom rand )
	{
		if( DuelChests == null )
		{
			return null;
		}

		int count = DuelChests.Count;
		if( count <= 0 )
		{
			return null;
		}

		// Sums all weights; a chest's chance is its weight over this total.
		int totalWeight = 0;
		for( int i = 0; i < count; ++i )
		{
			totalWeight += DuelChests[ i ].Weight;
		}

		int chosenIndex = rand.RangeInt( 0, totalWeight - 1 );
		
		// Walks the chests, subtracting each weight until one exceeds what is left of the index.
		// With weights 3 and 2 and an index of 4: 3 is not above 4, leaving 1; then 2 is above 1,
		// so the second chest is returned.
		for( int j = 0; j < count; ++j )
		{
			FDuelChest chest = DuelChests[ j ];

			int weight = chest.Weight;

			// A chest is taken while its weight is greater than the remaining index; with weights 3
			// and 2 the index range is 0..4.
			if( weight > chosenIndex )
			{
				return chest;
			}
			else
			{
				chosenIndex -= weight;
			}
		}

		// Reached only if the loop took no chest; the first chest is then returned.
		return DuelChests[ 0 ];
	}
}
