/*
 * Scores a simulated board for an AI whose aim is to KO the units whose trigger names appear in
 * its TargetTriggerNames. Score first has the world compute per-unit values by calling
 * CalculateUnitPriorities with this scorer, then reads world.UnitThreats. The three per-unit
 * methods form a chain: UnitThreat builds on world.RawUnitThreats and UnitPriority builds on
 * world.UnitThreats, so raw threats must be filled before UnitThreat runs. Init must be called
 * before Score or UnitPriority, because both read the AI through mAI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
    public class FSimAIBoardScoreHuntTarget : IFSimAIBoardScoring
    {
        /// <summary>
        /// Set only by Init. It supplies the scoring player, its target trigger names and whether
        /// it had crystals at the start.
        /// </summary>
        protected FSimPlayerAI2 mAI;
        protected FTempLists<FSimAIUnit> mTempUnitLists = new FTempLists<FSimAIUnit>();

        public FSimAIBoardScoreHuntTarget()
        {
        }

        public string Name { get { return "HuntTarget"; } }

        public void Init(FSimPlayerAI2 ai)
        {
            mAI = ai;
        }

        public float Score(FSimAIWorld world, Action<string> log = null)
        {
            // Must run before the UnitThreats lookups below, which are indexed by each unit's
            // SimID.ID.
            world.CalculateUnitPriorities(this, false);

            // Baseline score. Enemy strength is subtracted from it; friendly strength, kills and
            // mana use are added.
            float score = 400f;

            List<FSimAIUnit> enemies = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Enemy);
            List<FSimAIUnit> targetsLeft = new List<FSimAIUnit>();
            for (int index = 0; index < enemies.Count; index++)
            {
                if (enemies[index].KO)
                    continue;
                // Each living enemy costs its threat scaled by health, capped at 20, plus a flat
                // 5. Example: threat 10 and Health 9 give 10 * (0.8 + 3 * 0.2) = 14, so 19 is
                // subtracted.
                score -= Math.Min(world.UnitThreats[enemies[index].SimID.ID] * (0.8f + (float)Math.Sqrt(enemies[index].Health) * 0.2f), 20f);
                score -= 5f;
            }

            // Targets are sought among all non-allied units, a wider set than the Enemy list
            // above. KO targets count as removed.
            enemies = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.NonAlly);
            for (int index = 0; index < enemies.Count; index++)
            {
                if (enemies[index].KO)
                    continue;
                if (enemies[index].TriggerName.Valid() && mAI.TargetTriggerNames.Contains(enemies[index].TriggerName))
                    targetsLeft.Add(enemies[index]);
            }
            // Adds 1000 for each target name beyond the number of living target units, so removing
            // a target outweighs every other term.
            score += 1000f * (mAI.TargetTriggerNames.Count - targetsLeft.Count);
            // Each remaining target subtracts up to 20 in proportion to its health fraction.
            // Example: a target at 6 of 8 Health costs 15.
            for (int index = 0; index < targetsLeft.Count; index++)
                score -= 20f * ((float)targetsLeft[index].Health / targetsLeft[index].MaxHealth); // prefer a few targets each with 50% than one with 75% over one 100%

            // look for success patterns: any non-KO troops, willing to move closer to targets, KO / immobilized targets
            List<FSimAIUnit> friends = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Self);
            int attackers = 0;
            int dodgers = 0;
            int crystals = 0;
            for (int index = 0; index < friends.Count; index++)
            {
                if (friends[index].AttackedThisTurn)
                    attackers += 1; // many attackers very wanted
                if (friends[index].Dodge == 100)
                    dodgers++; // dodgers very unwanted
                if (!friends[index].KO)
                {
                    if (friends[index].ProtoUnit.IsTag("Crystal"))
                        crystals++;
                    score += world.UnitThreats[friends[index].SimID.ID] * (0.9f + (float)Math.Sqrt(friends[index].Health) * 0.1f + (float)Math.Sqrt(friends[index].Armor) * 0.05f); // preference for healthy troops remaining
                    score += 2.5f; // preference for any living troops
                    score -= friends[index].AP * 2f; // don't save action points for later

                    if (targetsLeft.Count > 0)
                    {
                        // 99 is only a starting value. Because targetsLeft is non-empty here, the
                        // first target's distance always replaces it.
                        int dist = 99;
                        for (int pos = 0; pos < targetsLeft.Count; pos++)
                        {
                            int d = friends[index].Position.ManhattanDistanceTo(targetsLeft[pos].Position);
                            if (d < dist)
                                dist = d;
                        }
                        // The multiplier is 1.0 at distance 1 and reaches 0 at distance 21.
                        // Example: Attack 4 at distance 5 adds 16 * 0.8 = 12.8.
                        score += (12f + friends[index].Attack) * Math.Max(1.05f - 0.05f * dist, 0f); // less de-facto score for distant army
                    }
                }
            }
            // Applies only when some friendly unit has Dodge exactly 100 and no friendly unit
            // attacked this turn. KO friends count here too, since these checks come before the KO
            // test.
            if (dodgers > 0 && attackers == 0)
                score -= 20f;
            // If the AI had crystals at the start and none of its crystals are alive now, the
            // result is 0 regardless of everything summed so far.
            if (crystals == 0 && mAI.HasCrystalsAtStart)
                return 0f;

            // token check for resources -- make sure stuff is most likely to actually get played
            FSimAIPlayer me = world.GetPlayer(mAI.SimPlayer);
            int mana = me.Mana;
            int manaCap = me.ManaCap;
            int manaPer = mAI.SimPlayer.ManaPerTurn.Value;
            int manaTomorrow = mana + manaPer;
            // Example: Mana 3, ManaPerTurn 2 and ManaCap 4 give 5 tomorrow, which is 1 over the
            // cap, so 5 is subtracted; the unspent 3 still add 6.
            if (manaTomorrow > manaCap)
                score -= (manaTomorrow - manaCap) * 5f; // try not to waste mana!
            score += mana * 2f; // ALSO try not to keep mana, yay

            return score;
        }

        /// <summary>
        /// Base threat from a unit's own stats, ignoring the board. KO units and poisoned units on
        /// 1 Health count as 1, and buildings as 3. Crystals and crates score higher the more
        /// damaged they are, with a floor of 5: MaxHealth 10 at Health 10 gives 7. All other units
        /// use 2 * Attack (times 1.5 when RangeMax exceeds 1) plus a quarter of MaxHealth +
        /// MaxArmor. Example: Attack 3, RangeMax 2, MaxHealth 8 and MaxArmor 0 give 9 + 2 = 11.
        /// </summary>
        public float RawUnitThreat(FSimAIWorld world, FSimAIUnit unit)
        {
            if (unit.KO)
                return 1f;

            if (unit.Poison && unit.Health == 1)
                return 1f; // I don't know and no one cares

            if (unit.ProtoUnit.IsTag("Crystal") || unit.ProtoUnit.IsTag("Crate"))
                return Math.Max(unit.MaxHealth - unit.Health * 0.3f, 5f);
            if (unit.ProtoUnit.IsTag("Building"))
                return 3f;

            float life = (float)unit.MaxHealth + unit.MaxArmor;
            float attack = (float)unit.Attack;
            float attackBonus = unit.RangeMax > 1 ? 1.5f : 1f; // SWAG!
            return Math.Max(attack * attackBonus * 2f + life * 0.25f, 0f);
        }

        /// <summary>
        /// Adds board context to the raw threat. It takes the highest raw threat among enemies
        /// within this unit's RangeMax by Manhattan distance, scales it by 0.2 * Attack, and
        /// reduces it for KO or stunned units. It then adds a bonus for each enemy crystal in
        /// range. Crystals, crates and buildings return their raw threat unchanged.
        /// </summary>
        public float UnitThreat(FSimAIWorld world, FSimAIUnit unit)
        {
            float baseThreat = world.RawUnitThreats[unit.SimID.ID];

            if (unit.ProtoUnit.IsTag("Crystal") || unit.ProtoUnit.IsTag("Crate") || unit.ProtoUnit.IsTag("Building"))
                return baseThreat;

            float enemyThreat = 0f;
            float koDamper = unit.KO ? 0.3f : 1f; // !?
            float stunDamper = unit.Stunned ? 0.75f : 1f; // !?
            float crystalScore = 0f;
            for (int move = 0; move < world.Units.Count; move++)
            {
                FSimAIUnit other = world.Units[move];
                if (!unit.Player.IsValidAlliance(other.Player, FSimPlayer.Alliances.Enemy))
                    continue;
                int moveDist = unit.Position.ManhattanDistanceTo(other.Position);
                if (moveDist > unit.RangeMax)
                    continue; // we're not dum!
                if (world.RawUnitThreats[other.SimID.ID] > enemyThreat)
                    enemyThreat = world.RawUnitThreats[other.SimID.ID];
                if (other.ProtoUnit.IsTag("Crystal"))
                {
                    // Both comparisons are strict. Attack exactly equal to the crystal's Health
                    // earns only the 3 bonus, and Attack exactly half its Health earns nothing.
                    if (unit.Attack > other.Health)
                        crystalScore += 10f;
                    else if (unit.Attack > other.Health / 2f)
                        crystalScore += 3f;
                }
            }

            return baseThreat + enemyThreat * (unit.Attack * 0.2f) * koDamper * stunDamper + crystalScore;
        }

        /// <summary>
        /// Weights threat toward damaged units. The multiplier runs from 1.0 at full Health to 1.3
        /// at 0 Health; half Health gives 1.15. Units whose trigger name is a target get a flat 20
        /// on top. A MaxHealth of 0 counts as full health, which avoids a division by zero.
        /// </summary>
        public float UnitPriority(FSimAIWorld world, FSimAIUnit unit)
        {
            float healthDamp = unit.MaxHealth != 0 ? (float)unit.Health / (float)unit.MaxHealth : 1f;
            float bonus = 0f;
            if (unit.TriggerName.Valid() && mAI.TargetTriggerNames.Contains(unit.TriggerName))
                bonus = 20f;

            return world.UnitThreats[unit.SimID.ID] * (1.3f - healthDamp * 0.3f) + bonus; // damaged targets seem +/- equal priority (are nearby anyway!)
        }
    }
}
