/*
 * Scores a simulated board from the AI player's point of view, where a higher score means a better
 * position for that player. Score first asks the world to build its per-unit threat tables using
 * this object, then reads world.UnitThreats. It starts from a base of 400, subtracts for enemy
 * crystals and live enemy threats, and adds for our surviving units, attacks made, summons, cards
 * played and banked mana. Hard outcomes short-circuit the sum: a board with no enemy crystals
 * returns the win score, and losing every crystal or every boss returns 0. RawUnitThreat,
 * UnitThreat and UnitPriority are the three per-unit callbacks, and UnitThreat reads
 * world.RawUnitThreats, so raw threats must be filled before it runs.
 */
using System;
using System.Collections.Generic;


namespace TangoSim
{
	public class FSimAIBoardScoreControl : IFSimAIBoardScoring
	{
		/// <summary>
		/// Set by Init; while it is null, Score returns 0.
		/// </summary>
		protected FSimPlayerAI2 mAI = null;
		
		protected FTempLists<FSimAIUnit> mTempUnitLists = new FTempLists<FSimAIUnit>();
		
		public FSimAIBoardScoreControl()
		{
			
		}
		
		#region IFSimAIScoring
		
		public string Name {get{return "Control";}}
		public void Init(FSimPlayerAI2 ai)
		{
			mAI = ai;
		}
		
		public float Score(FSimAIWorld world, Action<string> log = null)
		{
			if(world == null || mAI == null) return 0;
			// Has to run before any read of world.UnitThreats below, and receives this scorer so
			// its per-unit threat callbacks can be used.
			world.CalculateUnitPriorities(this);
			
			const float CrystalUnitValue = 30f;
			const float OurCrystalValue = 20f;
			const float EnemyUnitValue = 5f;
			const float NoCrystalSupport = 20f;
			const float ManaUnusedValue = 2f;
			const float ManaCapValue = 5f;
			const float OurUnitBaseValue = 2.5f;
			const float IgnoreWhenThreatenedMax = 35f;
			const float AttackValue = 2f;
			const float ActionPointValue = 2f;
			const float NoSkipTurnPenalty = 5f;
			const float BossDamagePenalty = 0.5f;
			const float SummonValue = 5f;
			const float PlayCardValue = 3f;
			const float BossMissedIgnoringCrystalsValue = 30f;
			const float BadHeroDisadvantageValue = 10f;
			
			float score = 400f;
			int heroCount = 0;
			int enemyHeroes = 0;
			int enemyCrystalLife = 0;

			List<FSimAIUnit> enemyCrystals = world.GetUnits(TagNames.Types.Crystal, mAI.SimPlayer, FSimPlayer.Alliances.Enemy);
			// No enemy crystals left: this board is a win.
			if(enemyCrystals.Count < 1)
				return FSimPlayerAI2.GameOverWinScore;
			score -= enemyCrystals.Count * CrystalUnitValue;
			
			List<FSimAIUnit> enemyUnits = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Enemy);
			for(int i = 0; i < enemyUnits.Count; ++i)
			{
				if(enemyUnits[i].ProtoUnit.IsTag(TagNames.Types.Crystal))
				{
					// Crystals earn a small bonus that grows with missing health: at 25 of 100
					// health, (1 - 0.25)^1.5 is about 0.65.
					float lowLifeThreat = ((float)enemyUnits[i].Health / (float)enemyUnits[i].MaxHealth);
					lowLifeThreat = 1f - lowLifeThreat;
					lowLifeThreat = (float)Math.Pow(lowLifeThreat, 1.5f);
					score += lowLifeThreat;
				}
				else if(!enemyUnits[i].KO && !enemyUnits[i].WillKONextTurnStart())
				{
					// A live enemy costs its threat scaled by health, capped at 35, plus a flat 5.
					// For example, threat 40 at health 16 gives 40 * (0.8 + 4 * 0.2) = 64, which
					// is capped to 35, for a total of -40.
					score -= Math.Min(world.UnitThreats[enemyUnits[i].SimID.ID] * (0.8f + (float)Math.Sqrt(enemyUnits[i].Health) * 0.2f), IgnoreWhenThreatenedMax);
					score -= EnemyUnitValue;
				}
				else
				{
					// Enemies that are KO or will be KO at the start of next turn still cost a
					// fifth of their threat.
					score -= world.UnitThreats[enemyUnits[i].SimID.ID] * 0.2f;
				}
				
				// Enemy heroes are counted whether or not they are KO, unlike our heroCount, which
				// skips KO units.
				if(enemyUnits[i].ProtoUnit.IsTag(TagNames.Types.Hero))
					enemyHeroes++;
				if(enemyUnits[i].ProtoUnit.IsTag(TagNames.Types.Crystal))
					enemyCrystalLife += enemyUnits[i].Health;
			}

			List<FSimAIUnit> ourUnits = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Self);
			int deadBossCount = 0;
			int kodUnits = 0;
			int unitsWithFullDodge = 0;
			int ourCrystals = 0;
			for(int i = 0; i < ourUnits.Count; ++i)
			{
				if(ourUnits[i].Dodge == 100)
					unitsWithFullDodge++;
				
				if(ourUnits[i].KO)
				{
					// A KO unit of ours still earns the attack bonus if it attacked this turn, and
					// then contributes nothing else.
					if(ourUnits[i].AttackedThisTurn)
					{
						kodUnits += 1;
						score += AttackValue;
					}
					continue;
				}
				
				float unitValue = 0f;
				
				
				// Threaten others
				float threat = world.UnitThreats[ourUnits[i].SimID.ID];
				float sqrtHealth = (float)Math.Sqrt(ourUnits[i].Health);
				float sqrtArmor = (float)Math.Sqrt(ourUnits[i].Armor);
				float effHealthVal = sqrtHealth * 0.1f + sqrtArmor * 0.05f;
				float movementMod = (0.9f + effHealthVal);
				// Our unit's value is its threat scaled by toughness: health 16 and armor 4 give
				// 0.9 + 0.4 + 0.1 = 1.4 times the threat.
				float unitThreatValue = threat * movementMod;
				unitValue += unitThreatValue;
				
				// Maintenance value - prevents "suicide" by AI units.
				unitValue += OurUnitBaseValue;
				
				// Update total score
				score += unitValue * mAI.OurUnitValueMultiplier;
				
				if(ourUnits[i].AttackedThisTurn)
				{
					kodUnits += 1;
					score += AttackValue;
				}

				// Fully unspent ActionPoints bad
				score -= ourUnits[i].AP * ActionPointValue;
				// Punish unused AP for bosses.
				if(ourUnits[i].ProtoUnit.IsTag(TagNames.Types.Boss))
				{
					// Bosses lose 5 per leftover AP on top of the general 2 per AP, plus half a
					// point per missing health.
					score -= ourUnits[i].AP * NoSkipTurnPenalty;
					score -= (ourUnits[i].MaxHealth - ourUnits[i].Health) * BossDamagePenalty;
				}

				// The count covers only non-KO boss-tagged units, because KO units left the loop
				// at the continue above.
				if(ourUnits[i].ProtoUnit.IsTag(TagNames.Types.Boss))
					deadBossCount++;
				
				if(ourUnits[i].ProtoUnit.IsTag(TagNames.Types.Crystal))
				{
					score += OurCrystalValue;
					enemyCrystalLife -= ourUnits[i].Health;
					ourCrystals++;
				}
				if(ourUnits[i].ProtoUnit.IsTag(TagNames.Types.Hero))
					heroCount++;
			}
			// Immediate very strong penalty to any board state that meaningfully results in a lost crystal.
			if(ourCrystals == 0 && mAI.HasCrystalsAtStart)
				return 0f;
			
			// If any unit has 100 dodge, the board is penalised unless some unit attacked this
			// turn.
			if(unitsWithFullDodge > 0 && kodUnits == 0)
				score -= NoCrystalSupport;
			
			// These counters are raised by FSimAIPotentialCommandPlayCard.Apply.
			if(world.UnitsSummoned > 0)
				score += SummonValue;
			if(world.CardsPlayed > 0)
				score += PlayCardValue;
			
			// The boss count is compared with the AI's BossUnitIDs list, not with tags. When none
			// of our boss-tagged units are left alive, the score is 0. Otherwise each missing boss
			// costs 30.
			if(mAI.BossUnitIDs.Count > 0 && deadBossCount < mAI.BossUnitIDs.Count)
			{
				// Missing all bosses is a really bad loss.
				if(deadBossCount == 0)
					return 0;
				score -= (mAI.BossUnitIDs.Count - deadBossCount) * BossMissedIgnoringCrystalsValue;
			}
			
			// Prefer winning trades and prefer making them.
			int kills = enemyHeroes - heroCount - mAI.UnitDisadvantageGoal;
			if(mAI.UnitDisadvantageGoal >= 0 && kills < 0 && heroCount > 2)
				score -= -kills * BadHeroDisadvantageValue;
			
			FSimAIPlayer aip = world.GetPlayer(mAI.SimPlayer);
			int curMana = aip.Mana;
			int curManaCap = aip.ManaCap;
			int manaPerTurn = mAI.SimPlayer.ManaPerTurn.Value;
			// Extra mana may be lost, and is a tiny priority anyway, so no big deal.
			int nextTotalMana = curMana + manaPerTurn;
			// Outside overtime, mana that would pass the cap next turn is penalised. With 8 mana,
			// 3 per turn and a cap of 10, the overflow of 1 costs 5, while banking 8 adds 16.
			if(!world.World.InOvertime && nextTotalMana > curManaCap)
			{
				score -= ManaCapValue * (nextTotalMana - curManaCap);
			}
			// Having high mana generates tempo for cards and just in general.
			score += ManaUnusedValue * curMana;
			
			return score;
		}
		
		public float RawUnitThreat(FSimAIWorld world, FSimAIUnit unit)
		{
			// A KO unit, or a poisoned unit at 1 health, has a flat threat of 1.
			if(unit.KO) return 1f;
			if(unit.Poison && unit.Health == 1) return 1f;
			
			// A crystal or crate scores missing-ish health with a floor of 5: at max 30 and health
			// 20, 30 - 6 = 24.
			if(unit.ProtoUnit.IsTag(TagNames.Types.Crystal) || unit.ProtoUnit.IsTag(TagNames.Types.Crate)) return Math.Max(unit.MaxHealth - unit.Health * 0.3f, 5f);
			if(unit.ProtoUnit.IsTag(TagNames.Types.Building)) return 3f;
			
			
			// Threat combines attack with total durability. Example: attack 4, ranged, no chain,
			// 10 max health and 2 max armor give 4 * 1.5 * 2 = 12, plus 12 * 0.25 = 3, plus
			// bonuses. Keeping AP after an attack adds 4 * 0.5 + 2 = 4 more, for 19.
			float health = unit.MaxHealth + unit.MaxArmor;
			
			float attackValue = unit.AttackNextTurn;
			
			// Ranged units are more threatening.
			float rangeMod = unit.RangeMax > 1 ? 1.5f : 1f;
			// Each chain step past 1 adds half: chain 3 gives a multiplier of 2.
			float chainMod = unit.Chain > 1 ? (1f + (unit.Chain-1) * 0.5f) : 1f;
			
			float threatBonus = 0f;
			// Dodge is a defensive value to boost how "threatening" a unit is considered.
			threatBonus += unit.Dodge / 100f * 3f;
			// Units that move are generally potential threats.
			if(unit.MovedThisTurnSpell != null && !unit.Rooted)
				threatBonus += 3f;
			// The name match is on the proto unit's exact name string.
			if(unit.ProtoUnit.Name == "Wisp")
				threatBonus += 2f;
			if(unit.DamageDealtSpell != null)
				threatBonus += 2f;
			if(unit.StompSpell != null)
				threatBonus += 2f;
			// Units that keep action points after attacking still put out threat.
			if(!unit.ProtoUnit.UsesAllActionPointsOnAttack)
				threatBonus += (unit.AttackNextTurn * 0.5f + 2f);
			
			return Math.Max(attackValue * rangeMod * chainMod * 2f + health * 0.25f + threatBonus, 0);
		}
		
		public float UnitThreat(FSimAIWorld world, FSimAIUnit unit)
		{
			// Reads the table filled from RawUnitThreat, so that table must be complete before
			// this is called.
			float RawThreat = world.RawUnitThreats[unit.SimID.ID];
			
			if(unit.ProtoUnit.IsTag(TagNames.Types.Crystal) || unit.ProtoUnit.IsTag(TagNames.Types.Crate) || unit.ProtoUnit.IsTag(TagNames.Types.Building))
			{
				return RawThreat;
			}
			
			float primaryThreat = 0f;
			float secondaryThreat = 0f;
			
			// Determine which units are in the general threat set right now under our control.
			int chasingOurForces = 0;
			
			// Adjust threats based on unit state
			float koMod = unit.KO ? 0.3f : 1f;
			float ccMod = unit.Stunned ? (1f - 0.25f) : 1f;
			
			float crystalChase = 0f;
			int ourMaxRange = unit.RangeMax;
			// Reach is the larger of the unit's own RangeMax and the longest MaximumRange among
			// its gear spells.
			for(int i = 0; i < unit.ProtoGears.Count; ++i)
			{
				for(int j = 0; j < unit.ProtoGears[i].Spells.Count; ++j)
				{
					if(unit.ProtoGears[i].Spells[j].MaximumRange > ourMaxRange)
						ourMaxRange = unit.ProtoGears[i].Spells[j].MaximumRange;
				}
			}
			for(int i = 0; i < world.Units.Count; ++i)
			{
				FSimAIUnit unit2 = world.Units[i];
				if(unit != unit2)
				{
					if(unit.Player.IsValidAlliance(unit2.Player, FSimPlayer.Alliances.Enemy))
					{
						int dist = unit.Position.ManhattanDistanceTo(unit2.Position);
						if(dist <= ourMaxRange)
						{
							// primaryThreat tracks the largest raw threat among enemies in reach.
							// secondaryThreat only takes the old primary when a larger one
							// appears, so a later value below primary leaves it unchanged.
							if(world.RawUnitThreats[unit2.SimID.ID] > primaryThreat)
							{
								secondaryThreat = primaryThreat;
								primaryThreat = world.RawUnitThreats[unit2.SimID.ID];
							}
							
							if(unit2.ProtoUnit.IsTag(TagNames.Types.Crystal))
							{
								// An enemy crystal in reach adds 10 if next turn's attack exceeds
								// its health, or 3 if it exceeds half its health.
								if(unit.AttackNextTurn > unit2.Health)
								{
									crystalChase += 10;
								}
								else if(unit.AttackNextTurn > unit2.Health / 2f)
								{
									crystalChase += 3;
								}
							}
						}
					}
					else if(unit.Player.IsValidAlliance(unit2.Player, FSimPlayer.Alliances.Ally))
					{
						// Allied units within Manhattan distance 1 count toward chasingOurForces.
						int dist = unit.Position.ManhattanDistanceTo(unit2.Position);
						if(dist <= 1)
						{
							chasingOurForces++;
						}
					}
				}
			}
			
			// Generally this represents commitment to the unit.
			float chasingMod = chasingOurForces >= 4 ? 0.7f : (1f-chasingOurForces*0.075f);
			// Threat is the primary threat (what its going to target) plus some secondary, modified by commitment.
			float threatCalculation = chasingMod * primaryThreat + (1-chasingMod) * secondaryThreat;
			// Example: 2 adjacent allies give chasingMod 0.85, so with primary 20 and secondary 10
			// the blend is 18.5. An attack of 5 makes atkThreat 1.0, which adds 18.5 to RawThreat
			// for a unit that is neither KO nor stunned.
			float atkThreat = (unit.AttackNextTurn * 0.2f);
			
			// KO'd units or almost KO'd units (stunned) aren't very important.
			return RawThreat + threatCalculation * atkThreat * koMod * ccMod + crystalChase;
		}
		
		public float UnitPriority(FSimAIWorld world, FSimAIUnit unit)
		{
			// The health ratio defaults to 1 when MaxHealth is 0. The multiplier runs from 1.0 at
			// full health to 1.3 at zero, so threat 10 at half health gives 11.5.
			float health = (unit.MaxHealth != 0) ? unit.Health / (float)unit.MaxHealth : 1f;
			return world.UnitThreats[unit.SimID.ID] * (1.3f - (health) * 0.3f);
		}
		
		#endregion
	}
	
}
