/*
 * Records a change to the player's count of one card, named by its card DBID. It is placed in the
 * inventory bucket and awarded as item credit. Its detail is parsed from a single card identifier,
 * and its binary form is a version number followed by the DBID.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;

namespace TangoMeta
{
	[MetaChange( MetaChangeEntity.CardEarned )]
	public class FMetaChangeCardEarned : FMetaChange, IAwardable
	{
		private const uint cCurrentBinaryVersion = 0;

		public int CardDBID { get; protected set; }

		public override string GetLootString()
		{
			return base.GetLootString() + "." + CardDBID;
		}

		public override bool IsSimilarTo( FMetaChange other )
		{
			if( !base.IsSimilarTo( other ) )
			{
				return false;
			}

			// Two changes are similar only when the base check passes and both name the same card.
			FMetaChangeCardEarned otherCard = other as FMetaChangeCardEarned;
			if( otherCard == null )
			{
				return false;
			}

			if( otherCard.CardDBID != CardDBID )
			{
				return false;
			}

			return true;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Inventory;
		}

		#region Item GDBID
		public Nullable<ulong> GetGDBID()
		{
			int protoID = 0;

			ulong itemGdbid = 0;

			// The ID is used only when it is positive and names a known card; otherwise no GDBID
			// is returned.
			if( this.CardDBID > 0 )
			{
				FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID( this.CardDBID );
				if( protoCard != null )
				{
					protoID = this.CardDBID;
				}
			}

			if( protoID == 0 )
			{
				return null;
			}

			FItemGDBIDHelper.GetGDBID( Entity, protoID, out itemGdbid );

			return itemGdbid;
		}
		#endregion // Item GDBID

		#region Loot
		public HardAwardTypes GetHardAwardType()
		{
			return HardAwardTypes.ItemCredit;
		}
		/// <summary>
		/// Builds one Create change per entry, taking the key as the card DBID and the value as the
		/// quantity.
		/// </summary>
		public static IEnumerable<FMetaChange> Create( Dictionary<int, int> dict )
		{
			List<FMetaChange> list = new List<FMetaChange>(dict.Count);
			foreach (KeyValuePair<int, int> kvp in dict)
			{
				list.Add(new FMetaChangeCardEarned( MetaChangeVerb.Create, kvp.Key, kvp.Value ));
			}
			return list;
		}
		#endregion // Loot

		#region Constructors
		public FMetaChangeCardEarned()
		{
		}

		public FMetaChangeCardEarned( MetaChangeVerb verb, int cardDBID, int quantity )
			: base( verb, quantity )
		{
			CardDBID = cardDBID;
		}

		public FMetaChangeCardEarned( FMetaChangeCardEarned other )
			: base( other )
		{
			CardDBID = other.CardDBID;
		}
		#endregion // Constructors

		#region Parsing
		public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity )
		{
			if( !ParseBase(verb, quantity) )
			{
				return false;
			}

			// Verify types
			if( detail.Count != 1 )
			{
				FCoreUtil.Warning( "Detail for FMetaChangeCard has incorrect count({0})", detail.Count );
				return false;
			}

			return ResolveIdentifier( detail[ 0 ] );
		}

		protected bool ResolveIdentifier( string identifier )
		{
			int cardDbid;
			FSimProtoCard protoCard;
			// A numeric identifier is looked up as a DBID and anything else as a card name. Either
			// way CardDBID is taken from the card that was found, so both forms store the same
			// value.
			if( int.TryParse( identifier, out cardDbid ) )
			{
				protoCard = FSimProtoCardManager.GetProtoCardByDBID( cardDbid );
			}
			else
			{
				protoCard = FSimProtoCardManager.GetProtoCard( identifier );
			}

			if( protoCard == null )
			{
				FCoreUtil.Warning( "Detail '{0}' for FMetaChangeCard does not reference a valid card", identifier );
				return false;
			}

			CardDBID = protoCard.DBID;

			return true;
		}
		#endregion // Parsing

		#region Binary
		public override bool ReadChildData( FBinReader reader )
		{
			// The version is read to stay in step with the writer, which puts it before the DBID.
			uint version = reader.ReadUInt();
			CardDBID = reader.ReadInt();

			return true;
		}

		public override void WriteChildData( FBinWriter writer )
		{
			writer.Write( cCurrentBinaryVersion );
			writer.Write( CardDBID );
		}
		#endregion // Binary
	}
}
