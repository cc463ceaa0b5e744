/*
 * A single card in play, tied to a proto card and an owning player. It is pooled: Init() wipes it,
 * and Init(simWorld, id, pc, simPlayer) binds it and seeds its base cost from the proto card's
 * cost. Cost adds the player's per-type bonuses to that base cost. Tag tests read the proto card,
 * and targeting and effects go through the proto card's spell, with Apply marking effects so that
 * Unapply can strip them again. State is saved in a versioned layout that LoadInternal reads back.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
	/// <summary>
	/// Savegame version 4. LoadInternal branches on older versions.
	/// </summary>
	[SaveVersion(4)]
	public class FSimCard : FSimThing
	{
		protected FSimProtoCard mProtoCard;
		public FSimPlayer Player { get; protected set; }

		/// <summary>
		/// Cost before player bonuses; set from the proto card's cost at Init and saved by
		/// reference.
		/// </summary>
		protected FSimInt mBaseCost = new FSimInt("BaseCost", 0);

		protected uint mCardInstanceID;

		protected CardSource mSource;

		public FSimProtoCard ProtoCard { get { return mProtoCard; } }
		public int ProtoCardID { get { return mProtoCard != null ? mProtoCard.ID : -1; } }
		public string ProtoCardName { get { return mProtoCard != null ? mProtoCard.Name : ""; } }
		public string LogName { get { int id = SimID.ID; return id + ":" + ProtoCard.Name; } }

		public FSimInt BaseCost { get { return mBaseCost; } }
		public int Cost { get { return GetCost(); } }
		public int PopCount { get { return GetPopCount(); } }

		public uint CardInstanceID { get { return mCardInstanceID; } }

		public CardSource Source { get { return mSource; } set { mSource = value; } }

		public FSimCard()
		{}

		public override void Dump(string indention, string indent, int pageNumber, Action<string> log)
		{
			log(indention + "Card: ID=" + SimID.ID +
				", ProtoCard=" + mProtoCard.Name +
				", Player=" + Player.Name +
				", BaseCost=" + mBaseCost.Value +
				", Cost=" + Cost +
				".");
		}
		public override void SyncState()
		{
 			base.SyncState();

			SyncLog("BaseCost", mBaseCost.Value);
		}

		public override int GetPlayerID()
		{
			return Player != null ? Player.ID : -1;
		}

		/// <summary>
		/// This should initialize the card when it is allocated from a pool.
		/// </summary>
		public override void Init()
		{
 			base.Init();

			Player = null;
			mProtoCard = null;

			mBaseCost.Init();
		}

		public bool Init(FSimWorld simWorld, int id, FSimProtoCard pc, FSimPlayer simPlayer)
		{
			// Returns false and leaves the card untouched if any argument is null.
			if (simWorld == null || pc == null || simPlayer == null)
				return false;

			Init();

			mSimWorld = simWorld;
			SimID = new FSimID(FSimID.IDTypes.Card, id);
			Player = simPlayer;

			mProtoCard = pc;

			mBaseCost.Init();
			mBaseCost.SetDefaultValue(SimWorld, SimID, mProtoCard.Cost);

			// Drawn from the world's random generator, so initializing a card advances that
			// generator's sequence.
			mCardInstanceID = simWorld.Random.NextUInt32();

			mSource = CardSource.None;

			return true;
		}

		public int GetCost()
		{
			if (mProtoCard == null || Player == null)
				return 0;

			// Each tag present adds its player bonus, and a card with several tags gets all of
			// them. For example, base 3 with SummonCard and a HeroCardCostBonus of -5 gives -2,
			// which is clamped to 0.
			int cost = mBaseCost.Value;

			if (IsTag("SummonCard", null))
				cost += Player.HeroCardCostBonus.Value;
			if (IsTag("GearCard", null))
				cost += Player.GearCardCostBonus.Value;
			if (IsTag("SpellCard", null))
				cost += Player.SpellCardCostBonus.Value;

			if (cost < 0)
				return 0;

			return cost;
		}
		public int GetPopCount()
		{
			if (mProtoCard == null || mProtoCard.Spell == null)
				return 0;

			return mProtoCard.Spell.PopCount;
		}

		/// <summary>
		/// referencePlayer is not used here; only the proto card's tags are checked.
		/// </summary>
		public bool IsTag(int id, FSimPlayer referencePlayer)
		{
			if (mProtoCard == null)
				return false;

			return mProtoCard.IsTag(id);
		}
		public bool IsTag(string tag, FSimPlayer referencePlayer = null)
		{
			// With a reference player, a tag that parses as an Alliances name matches when that
			// player's alliance check against this card's owner passes. A failed check falls
			// through to the ordinary tag lookup.
			if (referencePlayer != null)
			{
				var alliance = FSimPlayer.Alliances.None;
				if (FEnum.TryParse(tag, ref alliance) && referencePlayer.IsValidAlliance(Player, alliance))
					return true;
			}

			if (mProtoCard == null)
				return false;

			int tagid = FSimTagManager.GetTagID(tag);
			return mProtoCard.IsTag(tagid);
		}
		public bool IsTags(FSimPlayer referencePlayer, FSimPiles simPiles, List<string> tags, int tagsStartIndex)
		{
			// Every tag from tagsStartIndex on must match, either as a tag or as one of the pile
			// pseudo-tags InHand, InDiscards, InDrawPile and InPowers checked against simPiles. A
			// start index at or past the count returns true.
			for (int t = tagsStartIndex; t < tags.Count; ++t)
			{
				if (!IsTag(tags[t], referencePlayer))
					if (!(tags[t] == "InHand" && simPiles.GetIsCardInHand(mSimID.ID)))
						if (!(tags[t] == "InDiscards" && simPiles.GetIsCardInDiscards(mSimID.ID)))
							if (!(tags[t] == "InDrawPile" && simPiles.GetIsCardInDrawPile(mSimID.ID)))
								if (!(tags[t] == "InPowers" && simPiles.GetIsCardInPowers(mSimID.ID)))
									return false;
			}

			return true;
		}

		public bool FindTargets(FSimWorld simWorld, FRandom random, FSimTargetData parms)
		{
			if (mProtoCard == null || parms == null || mProtoCard.Spell == null)
				return false;

			return mProtoCard.Spell.FindTargets(simWorld, random, parms);
		}

		public FSimSpell.CanApplyStatus CanApply(FRandom random, FSimTargetData parms, int targetCheckLimit)
		{
			if (mProtoCard == null || parms == null || mProtoCard.Spell == null)
				return FSimSpell.CanApplyStatus.Fail;

			return mProtoCard.Spell.CanApply(SimWorld, random, parms, targetCheckLimit);
		}

		public bool Apply(FSimTargetData parms)
		{
			if (mProtoCard == null || parms == null || mProtoCard.Spell == null)
				return false;

			// Stamping this card as the secondary source is what lets Unapply later find and
			// remove the effects this call creates.
			parms.SecondarySourceID = SimID;
			bool result = mProtoCard.Spell.Apply(SimWorld, parms, true);

			return result;
		}

		public bool Unapply(FSimUnit unit)
		{
			if (unit == null)
				return false;

			// The empty spell key makes every effect instance on the unit whose secondary source
			// is this card match.
			return unit.UnapplyEffectInstancesFromSecondarySource(SimID, "");
		}

		public override void OnStartTurn(int turnPlayerID)
		{
			base.OnStartTurn(turnPlayerID);
		}
		public override void OnEndTurn(int turnPlayerID)
		{
			base.OnEndTurn(turnPlayerID);
		}

		public override void SaveInternal(FSavegameWriter writer)
		{
			// Field order here must match the version-4 read order in LoadInternal. mProtoCard
			// must be set, because its ID is written directly.
			base.SaveInternal(writer);

			FSaveRef.WriteRef(writer, Player);
			writer.Write(mProtoCard.ID);

			FSaveRef.WriteRef(writer, mBaseCost);
			writer.Write(mCardInstanceID);
			writer.WriteEnum(mSource);
		}
		public override void LoadInternal(FSavegameReader reader)
		{
			// Version below 2 stored only the world ref. Below 3 an extra SimID follows and is
			// skipped. Below 1 there is no saved base cost, so it is rebuilt from the proto card's
			// cost. Below 4 there is no saved instance ID or source; they stay 0 and None.
			int version = reader.GetVersion(typeof(FSimCard));

			if (version < 2)
				mSimWorld = FSaveRef.ReadRef<FSimWorld>(reader);
			else
				base.LoadInternal(reader);

			if (version < 3)
				FSaveNonRef.Read<FSimID>(reader); // skip old SimID

			Player = FSaveRef.ReadRef<FSimPlayer>(reader);
			int protoCardID = reader.ReadInt();
			// The proto card is looked up by its saved ID, so loading depends on the proto card
			// data that is currently loaded.
			mProtoCard = FSimProtoCardManager.GetProtoCard(protoCardID);

			if (version >= 1)
				mBaseCost = FSaveRef.ReadRef<FSimInt>(reader);
			else
				mBaseCost.SetDefaultValue(SimWorld, SimID, ProtoCard.Cost);

			if (version >= 4)
			{
				mCardInstanceID = reader.ReadUInt();
				mSource = reader.ReadEnum(CardSource.None);
			}
		}
	}
}
