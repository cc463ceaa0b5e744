/*
 * Holds the AI's lightweight copies of game state used during search. FSimAIPlayer snapshots a
 * player's mana, caps, deck size, playable cards and passive powers, and can clone itself and fire
 * passives when units are summoned, KO'd or equipped. FSimAIMap answers passability questions for
 * an AI world, combining terrain from the real map with an occupancy table built from non-KO
 * units. FSimAICard mirrors a card with its cost and an FSimAISpell, and checks whether it can
 * target a unit through tag matching.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using FSimPlayer = TangoSim.FSimPlayer;
using BXPCoreUtil;


namespace TangoSim
{
	
	public class FSimAIPlayer
	{
		public FSimPlayer Player = null;
		
		public int PopCap;
		public int Mana;
		public int ManaCap;
		
		public int RemainingDeck;

		public List<FSimAICard> Cards = new List<FSimAICard>();
		public List<FSimAICard> PassivePowers = new List<FSimAICard>();
		
		protected Dictionary<int, float> UnitPriorities = new Dictionary<int, float>();
		
		public FSimAIPlayer()
		{
		}		
		public FSimAIPlayer(FSimPlayer p)
		{
			Player = p;
			// Values are copied once, so later changes to the real player are not seen here.
			PopCap = p.PopCap.Value;
			Mana = p.Mana;
			ManaCap = p.ManaCap.Value;
			RemainingDeck = p.Piles.DrawPile.Count;
			
			for(int i = 0; i < p.Piles.Hand.Count; ++i)
			{
				FSimCard c = p.Piles.Hand[i];
				// A hand card is kept unless it is a HousePower that has already been played or is
				// Passive.
				if(c.IsTag("HousePower") == false || (p.Piles.HasPlayedPower(c.ID) == false && c.IsTag("Passive") == false))
				{
					Cards.Add(new FSimAICard(p.Piles.Hand[i]));
				}
			}
			
			
			for(int i = 0; i < p.Piles.Powers.Count; ++i)
			{
				FSimCard c = p.Piles.Powers[i];
				// Unplayed non-passive powers become playable Cards. Every passive power, played
				// or not, goes to PassivePowers. Played non-passive powers are dropped.
				if(p.Piles.HasPlayedPower(c.ID) == false && c.IsTag("Passive") == false)
				{
					Cards.Add(new FSimAICard(c));
				}
				else if(c.IsTag("Passive"))
				{
					PassivePowers.Add(new FSimAICard(c));
				}
			}			
		}
		
		public FSimAIPlayer Clone()
		{
			// Cards and passives are cloned one by one, so removing a card from the clone's list
			// does not touch this list.
			FSimAIPlayer p = new FSimAIPlayer();
			p.Player = this.Player;
			p.PopCap = this.PopCap;
			p.Mana = this.Mana;
			p.ManaCap = this.ManaCap;
			p.RemainingDeck = this.RemainingDeck;

			for(int i = 0; i < Cards.Count; ++i)
			{
				p.Cards.Add(Cards[i].Clone());
			}
			
			for(int i = 0; i < PassivePowers.Count; ++i)
			{
				p.PassivePowers.Add(PassivePowers[i].Clone());
			}
			
			return p;
		}
		
		public bool ApplySimInt(string name, int value, FSimEffect.Ops op, out int initialValue, out int finalValue)
		{
			initialValue = 0;
			finalValue = 0;			
			// Only ManaCap and PopCap are handled. Any other name returns false with both out
			// values at 0.
			switch(name)
			{
			case "ManaCap":
				initialValue = ManaCap;
				ManaCap = FSimEffect.AIApplyOp(initialValue, value, op);
				finalValue = ManaCap;
				return true;
			case "PopCap":
				initialValue = PopCap;
				PopCap = FSimEffect.AIApplyOp(initialValue, value, op);
				finalValue = PopCap;
				return true;				
			}
			return false;
		}
		
		public void Dump(string indentation, string indent, Action<string> log)
		{
			log(indentation + string.Format("AIPlayer:Player{0} Mana:{1}/{2} PopCap:{3}", Player.ID, Mana, ManaCap, PopCap));
			log(indentation + indent + "Deck: " + RemainingDeck + " remaining");
			log(indentation + indent + "Hand: " + Cards.Count + " cards plus unused powers");
			for(int i = 0; i < Cards.Count; ++i)
			{
				log(indentation + indent + indent + Cards[i].DebugString(true));
			}
		}
		
		public int FacingModifier()
		{
			// An x of 0 or less faces -1, so a zero vector counts as facing negative.
			if(Player.SimWorld.GetVectorToFaceEnemy(Player.ID).x <= 0)
				return -1;
			else
				return 1;
		}
		
		public bool GetCard(string cardName, out FSimAICard card)
		{
			card = null;
			// Returns the first card whose proto name matches, or false with card set to null.
			for(int i = 0; i < Cards.Count; ++i)
			{
				if(Cards[i].ProtoCard.Name == cardName)
				{
					card = Cards[i];
					return true;
				}
			}
			return false;
		}
		
		public FSimAICard CreateCard(FSimProtoCard proto)
		{
			return null;
		}
		
		public void ApplySummonPassives(FSimAIWorld world, FSimAIUnit summonUnit)
		{
			for(int i = 0; i < PassivePowers.Count; ++i)
			{
				if(PassivePowers[i].IsTag("ApplyToSummon"))
				{
					FSimSpell s = PassivePowers[i].Spell.BaseSpell;
					// A passive fires when its spell has no target requirements, or exactly one
					// requirement whose tags this unit matches. Spells with two or more
					// requirements are skipped.
					if(s.TargetReqs.Count <= 0 || (s.TargetReqs.Count <= 1 && summonUnit.IsTags(this.Player, s.TargetReqs[0].TargetTags)))
					{
						FSimTargetData data = new FSimTargetData();
						data.SourceID = this.Player.SimID;
						data.AddTarget(summonUnit.SimID, world.World);
						data.SpellKey = PassivePowers[i].ProtoCard.Name;
						bool triggerAI;
						PassivePowers[i].Spell.Apply(world, data, out triggerAI);
					}
				}				
			}			
		}
		public void ApplyKOPassives(FSimAIWorld world, FSimAIUnit kodUnit)
		{
			for(int i = 0; i < PassivePowers.Count; ++i)
			{
				// Because && binds tighter than ||, ApplyToKO fires for any KO'd unit, while the
				// Ally and Enemy variants fire only for that side.
				if(PassivePowers[i].IsTag("ApplyToKO") || 
				   PassivePowers[i].IsTag("ApplyToAllyKO") && kodUnit.Player.IsAlly(this.Player) ||
				   PassivePowers[i].IsTag("ApplyToEnemyKO") && kodUnit.Player.IsEnemy(this.Player))
				{
					FSimSpell s = PassivePowers[i].Spell.BaseSpell;
					if(s.TargetReqs.Count <= 0 || (s.TargetReqs.Count <= 1 && kodUnit.IsTags(this.Player, s.TargetReqs[0].TargetTags)))
					{
						FSimTargetData data = new FSimTargetData();
						data.SourceID = this.Player.SimID;
						data.AddTarget(kodUnit.SimID, world.World);
						data.SpellKey = PassivePowers[i].ProtoCard.Name;
						bool triggerAI;
						PassivePowers[i].Spell.Apply(world, data, out triggerAI);
					}
				}				
			}			
		}		
		public void ApplyEquipPassives(FSimAIWorld world, FSimAIUnit equippedUnit)
		{
			for(int i = 0; i < PassivePowers.Count; ++i)
			{
				// Uses the same tag and alliance grouping as ApplyKOPassives, but for equip
				// events.
				if(PassivePowers[i].IsTag("ApplyToEquip") || 
				   PassivePowers[i].IsTag("ApplyToAllyEquip") && equippedUnit.Player.IsAlly(this.Player) ||
				   PassivePowers[i].IsTag("ApplyToEnemyEquip") && equippedUnit.Player.IsEnemy(this.Player))
				{
					FSimSpell s = PassivePowers[i].Spell.BaseSpell;
					if(s.TargetReqs.Count <= 0 || (s.TargetReqs.Count <= 1 && equippedUnit.IsTags(this.Player, s.TargetReqs[0].TargetTags)))
					{
						FSimTargetData data = new FSimTargetData();
						data.SourceID = this.Player.SimID;
						data.AddTarget(equippedUnit.SimID, world.World);
						data.SpellKey = PassivePowers[i].ProtoCard.Name;
						bool triggerAI;
						PassivePowers[i].Spell.Apply(world, data, out triggerAI);
					}
				}				
			}			
		}
	}
	
	public class FSimAIMap : IFSimMap
	{
		public FSimMap Map;
		public FSimAIWorld World;
		
		/// <summary>
		/// Maps each occupied cell to the ID of the unit standing there.
		/// </summary>
		protected Dictionary<FPoint2, int> mOccupancy = new Dictionary<FPoint2, int>();
		/// <summary>
		/// Keyed by terrain layer. Each value holds the impassable cells of that layer, despite the
		/// name.
		/// </summary>
		protected Dictionary<int, HashSet<FPoint2>> mPassabilityCache = new Dictionary<int, HashSet<FPoint2>>();
		
		/// <summary>
		/// A scratch point that GetPassable sets before each occupancy lookup, so it is shared
		/// between calls.
		/// </summary>
		protected FPoint2 mPoint = new FPoint2();
		
		public FSimAIMap(FSimAIWorld w)
		{
			SetAIWorld(w);
		}
		
		public void SetAIWorld(FSimAIWorld w)
		{
			World = w;
			Map = w.World.Map;
			// Both caches are rebuilt for the new world, because occupancy and map come from it.
			mPassabilityCache.Clear();
			
			mOccupancy.Clear();
			for(int i = 0; i < w.Units.Count; ++i)
			{
				FSimAIUnit unit = w.Units[i];
				if(unit.KO == false)
				{
					// On a position clash, the first unit keeps the cell and the clash is only
					// logged.
					if(mOccupancy.ContainsKey(unit.Position) == false)
					{
						mOccupancy.Add(unit.Position, unit.SimID.ID);
					}
					else
					{
						FSim.LogAI(string.Format("Uh oh! Trying to add {0} to map at {1} but unit {2} is already there!", unit.LogName, unit.Position, mOccupancy[unit.Position]));
					}
				}
			}
		}
		
		public FPoint2 GetSize()
		{
			return Map.GetSize();
		}
		
		/// <summary>
		/// Scans the whole map once per layer and caches the result. Later calls return the same
		/// set instance, so callers should not modify it.
		/// </summary>
		public HashSet<FPoint2> GetTerrainPassability(int terrainLayer)
		{
			if(mPassabilityCache.ContainsKey(terrainLayer))
				return mPassabilityCache[terrainLayer];
			
			HashSet<FPoint2> impassable = new HashSet<FPoint2>();
			
			if(Map != null)
			{
				for(int x = 0; x < Map.Size.x; ++x)
				{
					for(int z = 0; z < Map.Size.z; ++z)
					{
						if(!Map.GetTerrainPassable(x, z, terrainLayer))
						{
							impassable.Add(new FPoint2(x, z));
						}
					}
				}
			}
			mPassabilityCache.Add(terrainLayer, impassable);
			return impassable;
		}

		public bool GetTerrainPassable(int x, int z, int terrainLayer)
		{
			return Map.GetTerrainPassable(x, z, terrainLayer);
		}
		
		public bool GetPassable(FPoint2 point, List<int> ignoreUnits = null)
		{
			// This overload always checks terrain layer 0.
			return GetPassable(point.x, point.z, 0, ignoreUnits);
		}
		
		public bool GetPassable(int x, int z, int terrainLayer, List<int> ignoreUnits = null)
		{
			if(!GetTerrainPassable(x, z, terrainLayer)) return false;
			mPoint.Set(x, z);
			// A cell is passable when terrain allows it and it is either empty or occupied by a
			// unit whose ID is in ignoreUnits.
			if(!mOccupancy.ContainsKey(mPoint)) return true;
			if(ignoreUnits != null && ignoreUnits.Contains(mOccupancy[mPoint])) return true;
			return false;
		}
	}
	
	public class FSimAICard
	{
		public FSimProtoCard ProtoCard;
		public FSimPlayer Player;
		public FSimID SimID;
		public int Cost;
		public FSimAISpell Spell;
		
		public FSimAICard()
		{
		}
		public FSimAICard(FSimCard card)
		{
			ProtoCard = card.ProtoCard;
			Player = card.Player;
			SimID = card.SimID;
			Cost = card.Cost;
			Spell = new FSimAISpell(card.ProtoCard.Spell);
		}
		public FSimAICard(FSimProtoCard proto, FSimPlayer player, int id)
		{
			ProtoCard = proto;
			Player = player;
			// Builds a card ID from a raw integer and takes the proto's base cost rather than a
			// live card's cost.
			SimID = new FSimID(FSimID.IDTypes.Card, id);
			Cost = proto.Cost;
			Spell = new FSimAISpell(proto.Spell);
		}
		
		public FSimAICard Clone()
		{
			return new FSimAICard()
			{
				ProtoCard = this.ProtoCard,
				Player = this.Player,
				SimID = this.SimID,
				Cost = this.Cost,
				Spell = this.Spell
			};
		}
		
		public bool ApplySimInt(string name, int value, FSimEffect.Ops op, out int initialValue, out int finalValue)
		{
			initialValue = 0;
			finalValue = 0;			
			return false;
		}
		
		public bool CanTarget(FSimAIUnit unit)
		{
			if(ProtoCard == null || ProtoCard.Spell == null)
				return false;
			// Every target requirement must match the unit, so a spell with no requirements
			// accepts any unit.
			for(int i = 0; i < ProtoCard.Spell.TargetReqs.Count; ++i)
			{
				FSimTargetReq req = ProtoCard.Spell.TargetReqs[i];
				List<string> tags = req.TargetTags;
				if(!unit.IsTags(this.Player, tags))
					return false;
			}
			return true;
		}
		
		public bool IsTag(string tag, FSimPlayer referencePlayer = null)
		{
			if(referencePlayer != null)
			{
				FSimPlayer.Alliances alliance = FSimPlayer.Alliances.None;
				// A tag that parses as an alliance name matches when the reference player has that
				// alliance with this card's owner. Otherwise it falls back to the proto card's
				// tags.
				if(FEnum.TryParse(tag, ref alliance) && referencePlayer.IsValidAlliance(this.Player, alliance))
				{
					return true;
				}
			}
			
			if(ProtoCard == null)
				return false;
			int tagID = FSimTagManager.GetTagID(tag);
			return ProtoCard.IsTag(tagID);
		}

		public bool IsTags(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex = 0)
		{
			for(int i = tagsStartIndex; i < tags.Count; ++i)
			{
				if(IsTag(tags[i], referencePlayer) == false)
				{
					// A failed tag is tolerated only in two cases: "InHand" on a card without
					// HousePowerCard, or "InPowers" on a card with it. Any other failed tag
					// returns false.
					if(tags[i] != "InHand" || ProtoCard.IsTag("HousePowerCard"))
					{
						if(tags[i] != "InPowers" || !ProtoCard.IsTag("HousePowerCard"))
							return false;
					}
				}
			}
			return true;
		}
		
		public int ID
		{
			get {return SimID.ID;}
		}
		
		public string DebugString(bool showFlags)
		{
			string s = string.Format("AICard:{0}:{1}:{2}", ID, ProtoCard.Name, Cost);
			if(showFlags)
			{
				for(int i = 0; i < Spell.Hints.Count; ++i)
				{
					s += " " + Spell.Hints[i].ToString();
				}
			}
			return s;
		}
		
		public override string ToString()
		{
			return DebugString(false);
		}
	}
}
