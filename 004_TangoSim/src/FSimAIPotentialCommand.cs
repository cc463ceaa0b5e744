/*
 * Represents a single AI candidate action that can be tried on a simulated world and then turned
 * into a real command. Each subclass implements Apply, which changes the given FSimAIWorld (moving
 * a unit, casting a unit spell, or playing a card). It also implements CreateCommand, which calls
 * Apply on the world it is given and then builds the matching FSimCommand. Because CreateCommand
 * calls Apply, it changes that world as well, and the unit-spell variant relies on the gear and
 * spell that Apply stores.
 */
using System;
using BXPCoreUtil;

namespace TangoSim
{
	public abstract class FSimAIPotentialCommand
	{
		/// <summary>
		/// Set by a card play whose spell reports a trigger, signalling that the search should run
		/// again afterwards.
		/// </summary>
		public bool RerunSearchAfter = false;
		public abstract bool Apply(FSimAIWorld world, out int failedEffect);
		public abstract FSimCommand CreateCommand(FSimAIWorld world);
		// -1 command set means its part of no sets.
		public int CommandSet = -1;
	}

	public class FSimAIPotentialCommandUnitSpell : FSimAIPotentialCommand
	{
		public int actor;
		public int target;
		public FPoint2 position;
		public FSimProtoGear gear;
		public FSimSpell spell;
		
		public FSimAIPotentialCommandUnitSpell(FSimAIUnit a, FSimAIUnit t)
		{
			actor = a.SimID.ID;
			target = t.SimID.ID;
			position = FPoint2.invalid;
		}
		
		public FSimAIPotentialCommandUnitSpell(int a, int t)
		{
			actor = a;
			target = t;
			position = FPoint2.invalid;
		}
		
		public virtual bool Apply(FSimAIWorld world)
		{
			int failedEffect;
			return Apply(world, out failedEffect);
		}
		public override bool Apply(FSimAIWorld world, out int failedEffect)
		{
			failedEffect = -1;
			FSimAIUnit unitActor = world.GetUnit(actor);
			FSimAIUnit unitTarget = world.GetUnit(target);
			if(unitActor == null || unitTarget == null)
			{
				FCoreUtil.Error("Could not find unit during UnitSpell in the AI Apply! a {0} t {1}", actor, target);
				return false;
			}

			// Looks up the gear and spell for acting on this target, and stores them on the
			// command for CreateCommand.
			gear = unitActor.GetActionGear(unitTarget, out spell);
			if(gear == null || spell == null)
			{
				FCoreUtil.Error("Could not find gear during UnitSpell in AI Apply! a {0} t {1}", unitActor, unitTarget);
				return false;
			}
			position = unitTarget.Position;

			unitActor.DoSpell(unitActor.SimID, unitTarget.SimID, spell, world);
			unitActor.AttackedThisTurn = true;

			// An Attack by a unit that spends all AP on attack drops AP to 0. Any other spell
			// subtracts its own ActionPoints.
			if(spell.Name == SpellNames.Attack && unitActor.ProtoUnit.UsesAllActionPointsOnAttack)
				unitActor.AP = 0;
			else unitActor.AP -= spell.ActionPoints;

			return true;
		}
		
		public override FSimCommand CreateCommand(FSimAIWorld world)
		{
			// Need to apply before we can generate the command.
			Apply(world);
			// If Apply could not find the units or the gear, gear and spell stay unset and this
			// returns null.
			if(gear == null || spell == null)
			{
				FCoreUtil.Error("Incoming Nullref! {0} to {1}! Either command was never test applied before Create called or it didn't find a valid attack; neither should be possible. {2} {3}", actor, target, gear == null ? "gear==null" : "", spell == null ? "spell==null" : "");
				return null;
			}
			// The gear key passed to the command is the gear name joined to the actor ID with a
			// dot.
			return new FSimCommandUnitSpell(actor, gear.Name + "." + actor, spell.Name, target, position);
		}
		
		public override string ToString()
		{
			return String.Format("CmdUnitSpell: {0} to {1} at {2}", actor, target, position);
		}
	}
	
	public class FSimAIPotentialCommandMove : FSimAIPotentialCommand
	{
		public FSimAIUnit actor;
		
		public FPoint2 destination;
		
		public FSimAIPotentialCommandMove(FSimAIUnit a, FPoint2 d)
		{
			actor = a;
			destination = d;
		}
		
		public virtual bool Apply(FSimAIWorld world)
		{
			int failedEffect;
			return Apply(world, out failedEffect);
		}
		public override bool Apply(FSimAIWorld world, out int failedEffect)
		{
			failedEffect = -1;
			if(actor == null || world == null)
				return false;
			// Re-fetches the unit by ID so the move changes the unit held by the world passed in,
			// not necessarily the stored actor instance.
			FSimAIUnit unit = world.GetUnit(actor.SimID.ID);
			
			if(unit == null)
				return false;
	
			unit.DoMove(world, destination, 1);
			
			return true;
		}
		
		public override FSimCommand CreateCommand(FSimAIWorld world)
		{
			Apply(world);
			return new FSimCommandMove(actor.SimID.ID, destination);
		}
		
		public override string ToString()
		{
			// The stored actor instance supplies the position and AP shown, with one subtracted
			// from AP.
			return String.Format("CmdMove: {0} from {1} to {2}, remaining AP {3}", actor.LogName, actor.Position, destination, actor.AP-1);
		}
	}
	
	public class FSimAIPotentialCommandPlayCard : FSimAIPotentialCommand
	{
		public FSimAICard card;
		
		public FSimTargetData data;
		
		public FSimAIPotentialCommandPlayCard(FSimAICard c, FSimTargetData d)
		{
			card = c;
			data = d;
		}
		
		public virtual bool Apply(FSimAIWorld world)
		{
			int failedEffect;
			return Apply(world, out failedEffect);
		}
		public override bool Apply(FSimAIWorld world, out int failedEffect)
		{
			failedEffect = -1;
			if(world == null || card == null || data == null)
				return false;
			
			FSimAIPlayer p = world.GetPlayer(card.Player);
			if(p != null)
			{
				// Removes the first hand card with this ID, then pays its cost with mana floored
				// at 0: 2 mana and cost 3 leave 0. Both happen before the spell runs, so a false
				// return leaves them applied.
				for(int i = 0; i < p.Cards.Count; ++i)
				{
					if(p.Cards[i].ID == card.ID)
					{
						p.Cards.RemoveAt(i);
						break;
					}
				}
				p.Mana = Math.Max(p.Mana - card.Cost, 0);			
			}
			
			if(card.Spell != null)
			{
				bool triggerAI = false;
				if(!card.Spell.Apply(world, data, out triggerAI, out failedEffect))
				{
					return false;
				}
				// If a card triggers Help, the AI should re-calculate what to do.
				// Since there's too much complexity involved, its easier to just re-calc once.
				RerunSearchAfter = triggerAI;
			}
			// Avoid incorrectly calculating the crystal value by pretending crystals summoning themselves count.
			if(card.IsTag(TagNames.Types.SummonCard, card.Player) && card.Cost > 0)
				world.UnitsSummoned++;
			world.CardsPlayed++;
			
			return true;
		}
		
		public override FSimCommand CreateCommand(FSimAIWorld world)
		{
			Apply(world);
			return new FSimCommandPlayCard(card.ID, data);
		}
		
		public override string ToString()
		{
			// The label lists up to two targets from data.Targets.
			if(data.Targets.Count > 1)
				return String.Format("CmdPlayCard: {0}:{1} to {2} {3}, T2 {4} {5}", card.ID, card.ProtoCard.Name, data.Targets[0].IDType, data.Targets[0].ID, data.Targets[1].IDType, data.Targets[1].ID);
			else if(data.Targets.Count > 0)
				return String.Format("CmdPlayCard: {0}:{1} to {2} {3}", card.ID, card.ProtoCard.Name, data.Targets[0].IDType, data.Targets[0].ID);
			else
				return String.Format("CmdPlayCard: {0}:{1}", card.ID, card.ProtoCard.Name);
		}
	}
}
