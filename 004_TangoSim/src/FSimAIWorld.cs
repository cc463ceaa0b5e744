using System;
using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>
	/// The AI's light copy of the board: its units, players and cards, on which it tries out move
	/// sets (Clone, then apply) and scores the outcome. The live world is read, never changed.
	/// </summary>
	public class FSimAIWorld
	{
		public FSimWorld World;
		public List<FSimAIUnit> Units = new List<FSimAIUnit>();
		public List<FSimAIPlayer> Players = new List<FSimAIPlayer>();

		/// <summary>The ID the next summoned unit gets, as the live world will give it.</summary>
		public int NextUnitID;
		public int CardsPlayed;
		public int UnitsSummoned;

		/// <summary>Scores by unit ID, filled by CalculateUnitPriorities.</summary>
		public Dictionary<int, float> RawUnitThreats = new Dictionary<int, float>();
		public Dictionary<int, float> UnitThreats = new Dictionary<int, float>();
		public Dictionary<int, float> UnitPriorities = new Dictionary<int, float>();
		protected bool mPrioritiesValid;

		protected int mKOPassiveStackPosition;
		protected List<FSimAIUnit> mDelayedKOUnits = new List<FSimAIUnit>();

		protected FSimAIWorld()
		{
		}

		public FSimAIWorld(FSimWorld world)
		{
			World = world;
			NextUnitID = world.NextUnitID;
			foreach (FSimUnit unit in world.Units.Snapshot)
			{
				if (unit.Alive && !unit.IsInLimbo)
					Units.Add(new FSimAIUnit(unit));
			}
			for (int i = 0; i < world.Players.Count; ++i)
				Players.Add(new FSimAIPlayer(world.Players[i]));
		}

		/// <summary>
		/// A copy whose units and players can change without touching this one.
		/// </summary>
		public FSimAIWorld Clone()
		{
			var w = new FSimAIWorld();
			w.World = World;
			w.NextUnitID = NextUnitID;
			w.CardsPlayed = CardsPlayed;
			w.UnitsSummoned = UnitsSummoned;
			for (int i = 0; i < Units.Count; ++i)
				w.Units.Add(Units[i].Clone());
			for (int i = 0; i < Players.Count; ++i)
				w.Players.Add(Players[i].Clone());
			return w;
		}

		public FSimAIPlayer TurnPlayer { get { return GetPlayer(World.TurnPlayerID); } }

		public FSimAIPlayer GetPlayer(int id)
		{
			for (int i = 0; i < Players.Count; ++i)
			{
				if (Players[i].Player.ID == id)
					return Players[i];
			}
			return null;
		}

		public FSimAIPlayer GetPlayer(FSimPlayer player)
		{
			return player == null ? null : GetPlayer(player.ID);
		}

		public FSimAIUnit GetUnit(int id)
		{
			for (int i = 0; i < Units.Count; ++i)
			{
				if (Units[i].SimID.ID == id)
					return Units[i];
			}
			return null;
		}

		public FSimAIUnit GetUnit(FSimAIUnit unit)
		{
			return unit == null ? null : GetUnit(unit.SimID.ID);
		}

		/// <summary>A card in a player's hand or passive powers.</summary>
		public FSimAICard GetCard(int id)
		{
			for (int p = 0; p < Players.Count; ++p)
			{
				List<FSimAICard> cards = Players[p].Cards;
				for (int i = 0; i < cards.Count; ++i)
				{
					if (cards[i].SimID.ID == id)
						return cards[i];
				}
				cards = Players[p].PassivePowers;
				for (int i = 0; i < cards.Count; ++i)
				{
					if (cards[i].SimID.ID == id)
						return cards[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Units with the tag ("" for any) whose owner stands in the given alliance to
		/// referencePlayer. KO'd units are included.
		/// </summary>
		public List<FSimAIUnit> GetUnits(string tag, FSimPlayer referencePlayer, FSimPlayer.Alliances alliance)
		{
			var result = new List<FSimAIUnit>();
			for (int i = 0; i < Units.Count; ++i)
			{
				FSimAIUnit unit = Units[i];
				if (unit.Dead)
					continue;
				if (!string.IsNullOrEmpty(tag) && !unit.IsTag(tag))
					continue;
				if (referencePlayer != null && !referencePlayer.IsValidAlliance(unit.Player, alliance))
					continue;
				result.Add(unit);
			}
			return result;
		}

		public List<FSimAIUnit> GetUnitsByTags(List<string> tags, FSimPlayer referencePlayer)
		{
			var result = new List<FSimAIUnit>();
			for (int i = 0; i < Units.Count; ++i)
			{
				if (!Units[i].Dead && Units[i].IsTags(referencePlayer, tags))
					result.Add(Units[i]);
			}
			return result;
		}

		public List<FSimAIUnit> GetUnitsOnTile(FPoint2 tile)
		{
			var result = new List<FSimAIUnit>();
			for (int i = 0; i < Units.Count; ++i)
			{
				if (!Units[i].Dead && Units[i].Position == tile)
					result.Add(Units[i]);
			}
			return result;
		}

		// -------- changes --------

		/// <summary>
		/// A unit that may stay KO'd (allowKO and a proto that can be KO'd) is KO'd; any other is
		/// destroyed and leaves Units.
		/// </summary>
		public void DestroyUnit(FSimAIUnit unit, bool allowKO)
		{
			if (unit == null || unit.Dead)
				return;
			if (allowKO && unit.ProtoUnit.CanKO)
			{
				if (!unit.KO)
					unit.DoKO(FSimID.Invalid, this);
				return;
			}
			unit.DoDestroy(FSimID.Invalid, this, true);
			Units.Remove(unit);
		}

		public FSimAIUnit SummonUnit(FSimProtoUnit protoUnit, FPoint2 position, FSimPlayer player)
		{
			if (protoUnit == null || player == null)
				return null;
			var unit = new FSimAIUnit(NextUnitID, protoUnit, player, position);
			NextUnitID++;
			Units.Add(unit);
			if (protoUnit.AuraSpell != null)
				unit.ApplyAura(this);
			unit.OnSummon(this);
			FSimAIPlayer aiPlayer = GetPlayer(player);
			if (aiPlayer != null)
				aiPlayer.ApplySummonPassives(this, unit);
			return unit;
		}

		/// <summary>
		/// Damages every unit in the pattern around center (see FSimWorld.DoAreaDamage), except
		/// those in ignoreUnits; a KO'd unit there is destroyed. Returns the damage done.
		/// </summary>
		public int DoAreaDamage(FSimID sourceID, FPoint2 center, FPoint2 start, int radius, int damage, FSimWorld.AreaDamagePattern pattern, List<FSimID> ignoreUnits)
		{
			FPoint2 tile1 = new FPoint2(center);
			FPoint2 tile2 = new FPoint2(center);
			switch (pattern)
			{
				case FSimWorld.AreaDamagePattern.Square:
				case FSimWorld.AreaDamagePattern.SquareWithCenterHole:
					tile1.x -= radius;
					tile1.z -= radius;
					tile2.x += radius;
					tile2.z += radius;
					break;
				case FSimWorld.AreaDamagePattern.Lateral:
					if (Math.Abs(center.x - start.x) >= Math.Abs(center.z - start.z))
					{
						tile1.z -= radius;
						tile2.z += radius;
					}
					else
					{
						tile1.x -= radius;
						tile2.x += radius;
					}
					break;
				default:
					return 0;
			}

			var hit = new List<FSimAIUnit>();
			for (int i = 0; i < Units.Count; ++i)
			{
				FSimAIUnit unit = Units[i];
				FPoint2 p = unit.Position;
				if (unit.Dead || p.x < tile1.x || p.x > tile2.x || p.z < tile1.z || p.z > tile2.z)
					continue;
				if (pattern != FSimWorld.AreaDamagePattern.Square && p == center)
					continue;
				if (ignoreUnits != null && ignoreUnits.Contains(unit.SimID))
					continue;
				hit.Add(unit);
			}

			int total = 0;
			KOPassiveStackPushAI();
			for (int i = 0; i < hit.Count; ++i)
			{
				FSimAIUnit unit = hit[i];
				if (unit.KO)
				{
					DestroyUnit(unit, false);
					continue;
				}
				bool kill;
				total += unit.TakeDamage(sourceID, this, damage, false, true, out kill);
				if (kill)
					DestroyUnit(unit, false);
			}
			KOPassiveStackPopAI();
			return total;
		}

		/// <summary>
		/// Crystal damage, one hitpoint at a time round the player's crystals (as
		/// FSimPlayer.TakeCrystalDamage does, starting from the first crystal, since the AI
		/// can't know the live world's random pick).
		/// </summary>
		public int TakeCrystalDamage(FSimAIPlayer player, int damage)
		{
			if (player == null || damage <= 0)
				return 0;
			List<FSimAIUnit> crystals = GetUnits(TagNames.Types.Crystal, player.Player, FSimPlayer.Alliances.Self);
			crystals.RemoveAll(c => c.KO);
			int done = 0;
			int index = 0;
			while (damage > 0 && crystals.Count > 0)
			{
				FSimAIUnit crystal = crystals[index];
				crystal.Health -= 1;
				damage--;
				done++;
				if (crystal.Health <= 0)
				{
					crystal.DoKO(player.Player.SimID, this);
					crystals.RemoveAt(index);
					if (crystals.Count == 0)
						break;
					index %= crystals.Count;
				}
				else
					index = (index + 1) % crystals.Count;
			}
			return done;
		}

		/// <summary>
		/// Slides the unit up to distance tiles (see FSimWorld.SlideUnit), pushing movable units
		/// in the way when pushUnits; a KO'd unit in the way is destroyed.
		/// </summary>
		public bool SlideUnit(FSimAIUnit unit, FSimWorld.SlideUnitDirections direction, int distance, bool pushUnits)
		{
			if (unit == null || World.Map == null)
				return false;
			if (direction == FSimWorld.SlideUnitDirections.TowardsAlly)
				direction = World.GetVectorToFaceEnemy(unit.Player.ID).x < 0 ? FSimWorld.SlideUnitDirections.Right : FSimWorld.SlideUnitDirections.Left;
			else if (direction == FSimWorld.SlideUnitDirections.TowardsEnemy)
				direction = World.GetVectorToFaceEnemy(unit.Player.ID).x < 0 ? FSimWorld.SlideUnitDirections.Left : FSimWorld.SlideUnitDirections.Right;

			FPoint2 vector = FPoint2.zero;
			switch (direction)
			{
				case FSimWorld.SlideUnitDirections.Up: vector.z = 1; break;
				case FSimWorld.SlideUnitDirections.Down: vector.z = -1; break;
				case FSimWorld.SlideUnitDirections.Left: vector.x = -1; break;
				case FSimWorld.SlideUnitDirections.Right: vector.x = 1; break;
			}

			FPoint2 iter = unit.Position;
			FPoint2 end = unit.Position;
			int travel = 0;
			for (int i = 0; i < distance; ++i)
			{
				iter += vector;
				if (!World.Map.GetTerrainPassable(iter.x, iter.z, unit.ProtoUnit.TerrainLayer))
					break;
				List<FSimAIUnit> others = GetUnitsOnTile(iter);
				if (others.Count > 0)
				{
					FSimAIUnit other = others[0];
					if (other.KO)
						DestroyUnit(other, false);
					else if (!other.CanMove || !pushUnits || !SlideUnit(other, direction, distance - travel, pushUnits))
						break;
				}
				travel++;
				end = iter;
			}
			if (travel <= 0)
				return false;
			unit.DoMove(this, end, 0);
			return true;
		}

		/// <summary>
		/// Adds to targetUnits the next link of a chain from its last unit (see
		/// FSimWorld.FindChainTarget): the weakest unit within chainDistance that is not in the
		/// chain yet, a unit of the first target's side before any other.
		/// </summary>
		public bool FindChainTarget(FSimAIUnit instigator, List<FSimAIUnit> targetUnits, int chainDistance, Fix64 chainAngle, bool isHeal, bool isConvertKO)
		{
			if (instigator == null || targetUnits.Count <= 0 || targetUnits[targetUnits.Count - 1] == null)
				return false;

			FSimAIUnit previous = targetUnits[targetUnits.Count - 1];
			FSimPlayer.Alliances alliance = instigator.Player.GetAlliance(targetUnits[0].Player);
			FSimAIUnit bestSameSide = null;
			FSimAIUnit bestOther = null;
			for (int i = 0; i < Units.Count; ++i)
			{
				FSimAIUnit unit = Units[i];
				if (unit.Dead || unit.ProtoUnit.Invulnerable || targetUnits.Contains(unit))
					continue;
				if (isConvertKO)
				{
					if (!unit.KO)
						continue;
				}
				else if (isHeal)
				{
					if (unit.KO || !unit.IsTag("Hero") || (!unit.Poison && unit.Health >= unit.MaxHealth))
						continue;
				}
				else if (unit.KO)
					continue;

				if (previous.Position.ManhattanDistanceTo(unit.Position) > chainDistance)
					continue;
				if (instigator.Player.GetAlliance(unit.Player) == alliance)
				{
					if (bestSameSide == null || unit.Health < bestSameSide.Health)
						bestSameSide = unit;
				}
				else if (bestOther == null || unit.Health < bestOther.Health)
					bestOther = unit;
			}

			FSimAIUnit best = bestSameSide ?? bestOther;
			if (best == null)
				return false;
			targetUnits.Add(best);
			return true;
		}

		// -------- reactions to KO, heals and gear --------

		public void KOPassiveStackPushAI()
		{
			if (mKOPassiveStackPosition == 0)
				mDelayedKOUnits.Clear();
			mKOPassiveStackPosition++;
		}

		public void KOPassiveStackPopAI()
		{
			if (mKOPassiveStackPosition > 0)
				mKOPassiveStackPosition--;
			while (mKOPassiveStackPosition == 0 && mDelayedKOUnits.Count > 0)
			{
				var units = new List<FSimAIUnit>(mDelayedKOUnits);
				mDelayedKOUnits.Clear();
				for (int i = 0; i < units.Count; ++i)
					RunKODUnitSpells(units[i]);
			}
		}

		/// <summary>
		/// Other units' UnitKOD spells and the players' KO passives for a unit just KO'd; while the
		/// KO passive stack is pushed they wait for the outermost pop.
		/// </summary>
		public void CheckKODUnitSpells(FSimAIUnit kodUnit)
		{
			if (mKOPassiveStackPosition > 0)
			{
				mDelayedKOUnits.Add(kodUnit);
				return;
			}
			RunKODUnitSpells(kodUnit);
		}

		protected void RunKODUnitSpells(FSimAIUnit kodUnit)
		{
			var units = new List<FSimAIUnit>(Units);
			for (int i = 0; i < units.Count; ++i)
			{
				FSimAIUnit unit = units[i];
				FSimProtoUnit proto = unit.ProtoUnit;
				if (unit != kodUnit && !unit.Dead && proto.UnitKODSpell != null && kodUnit.IsTags(unit.Player, proto.UnitKODSpellTags))
					unit.DoSpell(unit.SimID, kodUnit.SimID, proto.UnitKODSpell, this);
			}
			for (int i = 0; i < Players.Count; ++i)
				Players[i].ApplyKOPassives(this, kodUnit);
		}

		public void CheckHealedUnitSpells(FSimAIUnit healedUnit)
		{
			var units = new List<FSimAIUnit>(Units);
			for (int i = 0; i < units.Count; ++i)
			{
				FSimAIUnit unit = units[i];
				FSimProtoUnit proto = unit.ProtoUnit;
				if (unit != healedUnit && !unit.Dead && proto.UnitHealedSpell != null && healedUnit.IsTags(unit.Player, proto.UnitHealedSpellTags))
					unit.DoSpell(unit.SimID, healedUnit.SimID, proto.UnitHealedSpell, this);
			}
		}

		public void CheckEquippedUnitSpells(FSimAIUnit equippedUnit)
		{
			var units = new List<FSimAIUnit>(Units);
			for (int i = 0; i < units.Count; ++i)
			{
				FSimAIUnit unit = units[i];
				FSimProtoUnit proto = unit.ProtoUnit;
				if (unit != equippedUnit && !unit.Dead && proto.UnitEquippedSpell != null && equippedUnit.IsTags(unit.Player, proto.UnitEquippedSpellTags))
					unit.DoSpell(unit.SimID, equippedUnit.SimID, proto.UnitEquippedSpell, this);
			}
			for (int i = 0; i < Players.Count; ++i)
				Players[i].ApplyEquipPassives(this, equippedUnit);
		}

		// -------- recipients --------

		/// <summary>
		/// The AI's form of FSimWorld.GetLogicalSimIDs for the recipients it can foresee: none (the
		/// first target), World, Targets, Source, SecondarySource, Source.Player, AllUnits.tags and
		/// index forms (Target.0, Target.0.Player, Target.0.Position). Random picks are not
		/// foreseeable and give false.
		/// </summary>
		public bool GetLogicalSimIDs(FSimTargetData data, List<string> tags, List<FSimID> r)
		{
			List<FSimID> targets = data.Targets;
			if (tags == null || tags.Count == 0 || (tags.Count == 1 && string.IsNullOrEmpty(tags[0])))
			{
				if (targets.Count <= 0)
					return false;
				r.Add(targets[0]);
				return true;
			}

			string first = tags[0];
			if (tags.Count == 1)
			{
				switch (first)
				{
					case "World": r.Add(new FSimID(FSimID.IDTypes.World, -1)); return true;
					case "Targets": r.AddRange(targets); return true;
					case "Source": r.Add(data.SourceID); return true;
					case "SecondarySource": r.Add(data.SecondarySourceID); return true;
				}
			}
			if (first.StartsWith("Random"))
				return false;

			FSimPlayer sourcePlayer = data.GetSourcePlayer(this);
			if (first == "Source" && tags[1] == "Player")
			{
				if (sourcePlayer == null || tags.Count != 2)
					return false;
				r.Add(sourcePlayer.SimID);
				return true;
			}
			if (first == "AllUnits")
			{
				List<FSimAIUnit> units = GetUnitsByTags(tags.GetRange(1, tags.Count - 1), sourcePlayer);
				for (int i = 0; i < units.Count; ++i)
					r.Add(units[i].SimID);
				return r.Count > 0;
			}

			int index;
			if (tags.Count < 2 || !int.TryParse(tags[1], out index) || index < 0 || index >= targets.Count)
				return false;
			FSimID target = targets[index];
			if (tags.Count == 2)
			{
				r.Add(target);
				return true;
			}
			FSimAIUnit unit = target.IDType == FSimID.IDTypes.Unit ? GetUnit(target.ID) : null;
			if (tags.Count == 3 && tags[2] == "Player")
			{
				if (target.IDType == FSimID.IDTypes.Player)
					r.Add(target);
				else if (unit != null)
					r.Add(unit.Player.SimID);
				else
					return false;
				return true;
			}
			if (tags.Count == 3 && tags[2] == "Position")
			{
				if (target.IDType == FSimID.IDTypes.Tile)
					r.Add(target);
				else if (unit != null)
					r.Add(new FSimID(FSimID.IDTypes.Tile, World.ConvertFPoint2ToID(unit.Position)));
				else
					return false;
				return true;
			}
			return false;
		}

		// -------- the AI's view of the units --------

		/// <summary>
		/// Fills RawUnitThreats, UnitThreats and UnitPriorities from the scorer, in that order, so
		/// each may read the ones before. Without force, values already worked out for this world
		/// are kept.
		/// </summary>
		public void CalculateUnitPriorities(IFSimAIBoardScoring scorer, bool force = true)
		{
			if (mPrioritiesValid && !force)
				return;
			RawUnitThreats.Clear();
			UnitThreats.Clear();
			UnitPriorities.Clear();
			for (int i = 0; i < Units.Count; ++i)
				RawUnitThreats[Units[i].SimID.ID] = scorer.RawUnitThreat(this, Units[i]);
			for (int i = 0; i < Units.Count; ++i)
				UnitThreats[Units[i].SimID.ID] = scorer.UnitThreat(this, Units[i]);
			for (int i = 0; i < Units.Count; ++i)
				UnitPriorities[Units[i].SimID.ID] = scorer.UnitPriority(this, Units[i]);
			mPrioritiesValid = true;
		}

		public float GetUnitPriority(FSimAIUnit unit)
		{
			float priority;
			return UnitPriorities.TryGetValue(unit.SimID.ID, out priority) ? priority : 0f;
		}

		/// <summary>
		/// Sorts higher priority first; equal priorities by unit ID, so the order never depends on
		/// the list's earlier order.
		/// </summary>
		public int TargetPrioritySort(FSimAIUnit a, FSimAIUnit b)
		{
			int byPriority = GetUnitPriority(b).CompareTo(GetUnitPriority(a));
			return byPriority != 0 ? byPriority : a.SimID.ID.CompareTo(b.SimID.ID);
		}

		/// <summary>
		/// The units the spell could target from where the unit stands (in its range, or in reach
		/// of a move and the range for a unit that can still move), whose owners stand in the
		/// alliance to the unit's owner, or that carry one of triggerNames, and that meet the
		/// spell's first target requirement.
		/// </summary>
		public void GetTargetsInRange(FSimAIUnit unit, FSimAISpell spell, FSimPlayer.Alliances alliance, List<string> triggerNames, List<FSimAIUnit> targets)
		{
			FSimSpell baseSpell = spell != null ? spell.BaseSpell : null;
			int reach = unit.RangeMax;
			if (unit.CanMove && !unit.MovedThisTurn && unit.AP > 1)
				reach += unit.Move;
			for (int i = 0; i < Units.Count; ++i)
			{
				FSimAIUnit other = Units[i];
				if (other == unit || other.Dead)
					continue;
				bool triggerTarget = triggerNames != null && other.TriggerName.Valid() && triggerNames.Contains(other.TriggerName);
				if (!triggerTarget && !unit.Player.IsValidAlliance(other.Player, alliance))
					continue;
				if (unit.Position.ManhattanDistanceTo(other.Position) > reach)
					continue;
				if (baseSpell != null && baseSpell.TargetReqs.Count > 0 && !other.IsTags(unit.Player, baseSpell.TargetReqs[0].TargetTags))
					continue;
				targets.Add(other);
			}
		}

		/// <summary>
		/// The enemies of the unit (and the units named by triggerNames) with their priorities,
		/// highest first.
		/// </summary>
		public void GetTargetsWithPriority(int unitID, IFSimAIBoardScoring scorer, List<string> triggerNames, List<FSimAIUnit> targets, List<float> scores)
		{
			FSimAIUnit unit = GetUnit(unitID);
			if (unit == null)
				return;
			CalculateUnitPriorities(scorer, false);
			var found = new List<FSimAIUnit>();
			for (int i = 0; i < Units.Count; ++i)
			{
				FSimAIUnit other = Units[i];
				if (other.Dead || other == unit)
					continue;
				if (unit.Player.IsValidAlliance(other.Player, FSimPlayer.Alliances.Enemy) || (triggerNames != null && other.TriggerName.Valid() && triggerNames.Contains(other.TriggerName)))
					found.Add(other);
			}
			found.Sort(TargetPrioritySort);
			for (int i = 0; i < found.Count; ++i)
			{
				targets.Add(found[i]);
				scores.Add(GetUnitPriority(found[i]));
			}
		}

		/// <summary>
		/// Finds a path for the unit on this world's board: the map is brought up to this world's
		/// units first, and the waypoints are cleared before the pather fills them. A unit already
		/// within stopRange of the goal gets InRangeAtStart unless it must move.
		/// </summary>
		public FSimPather.PathResult PatherLowLevel(FSimPather pather, FSimAIMap map, FSimAIUnit unit, FPoint2 start, FSimAIUnit target, FPoint2 goal, int stopRange, int moveRange, List<FPoint2> waypoints, bool smooth, bool mustMove)
		{
			waypoints.Clear();
			if (!mustMove && stopRange >= 0 && start.ManhattanDistanceTo(goal) <= stopRange)
				return FSimPather.PathResult.InRangeAtStart;
			map.SetAIWorld(this);
			pather.CleanUp();
			pather.SetStopRange(stopRange);
			pather.SetMoveRange(moveRange);
			pather.SetTerrainLayer(unit.ProtoUnit.TerrainLayer);
			return pather.FindPath(start, goal, unit.SimID.ID, target != null ? target.SimID.ID : 0, waypoints, smooth, mustMove);
		}

		public void Dump(string indentation, string indent, Action<string> log)
		{
			log(indentation + "AIWorld: " + Units.Count + " units, cards played " + CardsPlayed + ", units summoned " + UnitsSummoned);
			for (int i = 0; i < Players.Count; ++i)
				Players[i].Dump(indentation + indent, indent, log);
			for (int i = 0; i < Units.Count; ++i)
				log(indentation + indent + Units[i].ToString());
		}
	}

	/// <summary>
	/// One step of an AI plan: commands played in order.
	/// </summary>
	public class FSimAIMoveset
	{
		public List<FSimAIPotentialCommand> Commands = new List<FSimAIPotentialCommand>();

		/// <summary>
		/// Applies the commands to world in order; on a failure stops and returns false with the
		/// index of the failed command and of its failed effect (-1 when none).
		/// </summary>
		public bool Apply(FSimAIWorld world, out int failedCommand, out int failedEffect)
		{
			failedCommand = -1;
			failedEffect = -1;
			for (int i = 0; i < Commands.Count; ++i)
			{
				if (!Commands[i].Apply(world, out failedEffect))
				{
					failedCommand = i;
					return false;
				}
			}
			return true;
		}

		public void Dump(string indentation, string indent, Action<string> log)
		{
			log(indentation + "Moveset: " + Commands.Count + " commands");
			for (int i = 0; i < Commands.Count; ++i)
				log(indentation + indent + Commands[i].ToString());
		}
	}
}
