/*
 * Defines an effect that puts cards into a player's hand. A card is chosen in one of three ways:
 * by a fixed card name, by evaluating a loot table, or by a random pick among cards matching
 * dot-separated tags, with an optional cost filter. Settings come from XML attributes in LoadXml,
 * are copied by DeepCopyData, and are persisted by SaveInternal and LoadInternal, which reads
 * according to the saved class version. Applying to a player and applying to a unit both go
 * through AddCards, which creates the cards, can change their base cost with the configured
 * operator, and queues visual commands. AIApplyPlayer repeats the fixed-name case on the AI's
 * simpler card model.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
	/// <summary>
	/// SaveInternal writes version 3. LoadInternal still reads versions 0 to 2 by defaulting the
	/// fields those versions lack.
	/// </summary>
	[SaveVersion(3)]
	public class FSimEffectGrantCard : FSimEffect
	{
		public string CardName { get; protected set; }
		public bool IsLootTable { get; protected set; }
		/// <summary>
		/// Resolved only when the effect is applied, through GetValueAsInt or AIGetValueAsInt; it
		/// is not parsed on load.
		/// </summary>
		public string CostValueString { get; protected set; }
		public FSimEffect.Ops Op { get; protected set; }
		public bool AddToDeck { get; protected set; }
		public string CardTags { get; protected set; }
		/// <summary>
		/// Looked up through parms.GetResult inside AddCards. The integer it yields limits tag
		/// matches to cards of exactly that cost.
		/// </summary>
		public string CardTagCost { get; protected set; }

		public override string ToString()
		{
			return string.Concat(new object[] {
				"DrawCard: CardName=", this.CardName,
				", IsLootTable=", this.IsLootTable,
				", CostValue=", this.CostValueString,
				", Op=", this.Op,
				", AddToDeck=", this.AddToDeck,
				", CardTags=", this.CardTags,
				", CardTagCost", this.CardTagCost,
				", ", base.ToString()
			});
		}

		/// <summary>
		/// Resets every field to an empty default, so LoadXml only overrides the attributes that
		/// are present.
		/// </summary>
		public override void Init()
		{
			base.Init();

			this.CardName = "";
			this.IsLootTable = false;
			this.CostValueString = "";
			this.Op = FSimEffect.Ops.None;
			this.AddToDeck = false;
			this.CardTags = "";
			this.CardTagCost = "";
		}

		public override bool LoadXml(XmlElement root)
		{
			if (!base.LoadXml(root))
				return false;

			this.CardName = root.GetAttrib("CardName", this.CardName);
			this.IsLootTable = root.GetAttrib("IsLootTable", this.IsLootTable);
			this.CostValueString = root.GetAttrib("CostValue", this.CostValueString);
			// Op is read with no default. A missing or unparseable value leaves Op at None, which
			// turns off cost changes in both apply paths.
			string opString = root.GetAttrib("Op");
			FSimEffect.Ops opValue = FSimEffect.Ops.None;
			if (!FEnum.TryParse(opString, ref opValue))
				this.Op = FSimEffect.Ops.None;
			else
				this.Op = opValue;

			this.AddToDeck = root.GetAttrib("AddToDeck", this.AddToDeck);
			this.CardTags = root.GetAttrib("CardTags", this.CardTags);
			this.CardTagCost = root.GetAttrib("CardTagCost", this.CardTagCost);

			return true;
		}

		protected override void DeepCopyData(FSimEffect effect)
		{
			base.DeepCopyData(effect);
			// The cast requires effect to be an FSimEffectGrantCard; any other type throws
			// InvalidCastException.
			FSimEffectGrantCard that = (FSimEffectGrantCard)effect;
			that.CardName = this.CardName;
			that.IsLootTable = this.IsLootTable;
			that.CostValueString = this.CostValueString;
			that.Op = this.Op;
			that.AddToDeck = this.AddToDeck;
			that.CardTags = this.CardTags;
			that.CardTagCost = this.CardTagCost;
		}

		/// <summary>
		/// This write order must match LoadInternal exactly.
		/// </summary>
		public override void SaveInternal(FSavegameWriter writer)
		{
			base.SaveInternal(writer);
			writer.Write(this.CardName);
			writer.Write(this.IsLootTable);
			writer.Write(this.CostValueString);
			writer.WriteEnum(this.Op);
			writer.Write(this.AddToDeck);
			writer.Write(this.CardTags);
			writer.Write(this.CardTagCost);
		}

		public override void LoadInternal(FSavegameReader reader)
		{
			base.LoadInternal(reader);
			// Version 0 has only the name and loot flag. Version 1 adds the cost value and Op,
			// version 2 adds AddToDeck, and version 3 adds the two tag fields.
			int version = reader.GetVersion(typeof(FSimEffectGrantCard));
			this.CardName = reader.ReadString();
			this.IsLootTable = reader.ReadBool();
			// For version 0, CostValueString and Op are not read and keep their current values.
			if (version > 0)
			{
				this.CostValueString = reader.ReadString();
				this.Op = reader.ReadEnum<FSimEffect.Ops>(FSimEffect.Ops.None);
			}
			if (version >= 2)
				this.AddToDeck = reader.ReadBool();
			else
				this.AddToDeck = false;

			if (version >= 3)
			{
				this.CardTags = reader.ReadString();
				this.CardTagCost = reader.ReadString();
			}
			else
			{
				this.CardTags = "";
				this.CardTagCost = "";
			}
		}

		public override bool CanApply(FSimPlayer simPlayer, FSimTargetData parms)
		{
			// Only checks that a player with piles exists. Whether a card source resolves is
			// checked later, in AddCards.
			if (simPlayer == null || simPlayer.Piles == null)
				return false;
			return true;
		}

		public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
		{
			return this.AddCards(player, sei, parms);
		}

		public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
		{
			// The unit's owner receives the cards. Passing the unit makes AddCards queue one
			// visual command per card, tied to that unit.
			return this.AddCards(unit.Player, sei, parms, unit);
		}

		/// <summary>
		/// Only one card source runs, in this priority: loot table, then a non-empty CardName, then
		/// CardTags. Returns false only when parms is null or the named loot table is missing. When
		/// no card is created it still returns true and still queues visuals.
		/// </summary>
		protected bool AddCards(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms, FSimUnit unit = null)
		{
			if (parms == null)
				return false;

			List<FSimCard> cardsCreated = new List<FSimCard>();

			if (this.IsLootTable)
			{
				FSimLootTable lootTable = FSim.LootTableManager.GetLootTable(this.CardName);
				if (lootTable == null)
				{
					FSim.Warning("SimEffectGrantCard failed: could not find loot table {0}", this.CardName);
					return false;
				}

				List<string> lootCards = new List<string>();
				// The table appends any number of card names using the world's random source, so
				// the result depends on the random state.
				lootTable.Evaluate(player.SimWorld, lootCards, player.SimWorld.Random);

				// If this is evaluated stand alone for the player (not via a unit on the map)
				// then do not create the VisCommand because the AddCardToHand already did it.
				for (int i = 0; i < lootCards.Count; ++i)
				{
					// Cards for which AddCardToHand returns null are skipped, so cardsCreated can
					// be shorter than lootCards.
					FSimCard card = player.Piles.AddCardToHand(lootCards[i], false, this.AddToDeck, CardSource.GrantCardEffect);

					if (card != null)
						cardsCreated.Add(card);
				}
			}
			else if (!String.IsNullOrEmpty(this.CardName))
			{
				// If this is evaluated stand alone for the player (not via a unit on the map)
				// then do not create the VisCommand because the AddCardToHand already did it.
				FSimCard card = player.Piles.AddCardToHand(this.CardName, false, this.AddToDeck, CardSource.GrantCardEffect);
				if (card != null)
					cardsCreated.Add(card);
			}
			else if (!string.IsNullOrEmpty(this.CardTags))
			{
				// The value -1 means no cost filter. It stays -1 when CardTagCost is empty or
				// GetResult fails. If GetResult succeeds but the text is not an integer,
				// int.TryParse sets cardCost to 0, and only cost-0 cards match.
				int cardCost = -1;
				if (!string.IsNullOrEmpty(this.CardTagCost))
				{
					string valueString = "";
					FSimID elementEffectInstanceID = FSimID.Invalid;
					if (parms.GetResult(player.SimWorld, this.CardTagCost, player.SimID, out valueString, out elementEffectInstanceID))
					{
						int.TryParse(valueString, out cardCost);
					}
				}

				// Tags are dot-separated and every tag must be present on a card. For example,
				// "Fire.Spell" matches only cards tagged with both. Split always returns at least
				// one element.
				string[] tags = this.CardTags.Split('.');
				if (tags.Length > 0)
				{
					List<FSimProtoCard> matchedCards = new List<FSimProtoCard>();
					for (int i = 0; i < FSimProtoCardManager.NumberProtoCards; ++i)
					{
						FSimProtoCard protoCard = FSimProtoCardManager.ProtoCardsByID[i];
						if (protoCard.UseableInPlayerDecks)
						{
							// The cost filter applies only when cardCost is not negative. For
							// example, cardCost 3 rejects a card that costs 2.
							if (cardCost >= 0 && protoCard.Cost != cardCost)
								continue;

							// The base cards are not used IE Spells, Powers, and Summons classes, however some of there tags are, so return
							// them to the exception list.
							if (protoCard.Name == "BaseSpell" || protoCard.Name == "BaseSummon"
								|| protoCard.Name == "BaseHousePower" || protoCard.Name == "BaseGear")
							{
								continue;
							}

							bool matches = true;
							for (int tagIndex = 0; tagIndex < tags.Length; ++tagIndex)
							{
								if (!protoCard.IsTag(tags[tagIndex]))
								{
									matches = false;
									break;
								}
							}

							if (matches)
								matchedCards.Add(protoCard);
						}
					}

					if (matchedCards.Count > 0)
					{
						// Picks one index from 0 up to Count minus 1, so exactly one matching card
						// is granted.
						int matchedIndex = player.SimWorld.Random.RangeIntExclusive(0, matchedCards.Count);
						FSimProtoCard matchedCard = matchedCards[matchedIndex];
						FSimCard card = player.Piles.AddCardToHand(matchedCard.Name, false, this.AddToDeck, CardSource.GrantCardEffect);
						if (card != null)
							cardsCreated.Add(card);
					}
				}
			}



			// rightValue is computed even when Op is None. A cost change applies only when the
			// value parsed and Op is set. Every created card gets the same change; for example,
			// Add with 2 adds an Add modifier of 2 to each card's BaseCost.
			bool castParsed = true;
			int rightValue = GetValueAsInt(player.SimWorld, parms, this.CostValueString, player.SimID, out castParsed);
			if (castParsed && this.Op != FSimEffect.Ops.None)
			{
				for (int i = 0; i < cardsCreated.Count; ++i)
				{
					switch (this.Op)
					{
						case FSimEffect.Ops.Add: cardsCreated[i].BaseCost.AddAdd(player.SimWorld, player.SimID, rightValue, -1, null); break;
						case FSimEffect.Ops.Set: cardsCreated[i].BaseCost.AddSet(player.SimWorld, player.SimID, rightValue, -1, null); break;
						case FSimEffect.Ops.Multiply: cardsCreated[i].BaseCost.AddMultiply(player.SimWorld, player.SimID, rightValue, -1, null); break;
						case FSimEffect.Ops.Divide: cardsCreated[i].BaseCost.AddDivide(player.SimWorld, player.SimID, rightValue, -1, null); break;
					}
				}
			}

			// With a unit, one add-card command per new card names the unit as its source. Without
			// a unit, a single hand sync is queued for the player.
			if (unit != null)
			{
				// We are evaluating this on a specific unit, make sure the corrected player gets it.
				foreach (var newCard in cardsCreated)
				{
					FVisCommandAddCardToHand cmd = new FVisCommandAddCardToHand(player.SimID, newCard.ID, unit.ID);
					player.SimWorld.AddVisCommand(cmd);
				}
			}
			else
			{
				// We have no unit to control which player needs its hand synced...
				FVisCommandSyncHand cmd = new FVisCommandSyncHand(player.SimID);
				player.SimWorld.AddVisCommand(cmd);
			}

			return true;
		}

		/// <summary>
		/// Works only from CardName; there is no tag-based selection in this path. Loot tables
		/// return false, which matches AIPredictable.
		/// </summary>
		public override bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms)
		{
			if (this.IsLootTable)
				return false;

			// Give the specific card and as a bonus, if there is a cost modifier, apply it.
			FSimProtoCard proto = FSimProtoCardManager.GetProtoCard(this.CardName);
			if (proto == null)
				return false;

			FSimAICard newCard = player.CreateCard(proto);
			if (newCard == null)
				return false;

			// Unlike AddCards, the cost change is written straight into newCard.Cost rather than
			// added as a modifier.
			if (!string.IsNullOrEmpty(this.CostValueString) && this.Op != FSimEffect.Ops.None)
			{
				bool castParsed = true;
				int rightValue = this.AIGetValueAsInt(world, parms, this.CostValueString, out castParsed);
				if (castParsed)
				{
					switch (this.Op)
					{
						case FSimEffect.Ops.Add: { newCard.Cost = newCard.Cost + rightValue; break; }
						case FSimEffect.Ops.Set: newCard.Cost = rightValue; break;
						case FSimEffect.Ops.Multiply: newCard.Cost = newCard.Cost * rightValue; break;
						case FSimEffect.Ops.Divide:
							{
								// A divisor of 0 sets the cost to 0 instead of dividing.
								if (rightValue == 0)
									newCard.Cost = 0;
								else
									newCard.Cost = newCard.Cost / rightValue;
								break;
							}
					}
				}
			}

			return true;
		}
		/// <summary>
		/// Loot-table grants are evaluated with the world's random source in AddCards, so only
		/// fixed grants report themselves as predictable.
		/// </summary>
		public override bool AIPredictable()
		{
			return !this.IsLootTable;
		}
	}
}
