using BXPCoreUtil;
using System;
using System.Collections.Generic;

namespace TangoSim {
    /// <summary>
    /// Score the situation based on how much damage the crystal takes
    /// </summary>
    public class FSimAIBoardScoreCrystalRush : IFSimAIBoardScoring {

        protected FSimPlayerAI2 mAI;
        protected FTempLists<FSimAIUnit> mTempUnitLists = new FTempLists<FSimAIUnit>();

        public string Name { get { return "CrystalRush"; } }

        public void Init(FSimPlayerAI2 ai) {
            this.mAI = ai;
        }

        public float Score(FSimAIWorld world, Action<string> log = null) {
            float totalScore = 0.0f;

            List<FSimAIUnit> crystals = world.GetUnits("Crystal", mAI.SimPlayer, FSimPlayer.Alliances.Enemy);
            if (crystals.Count < 1) {
                // With no enemy crystal left, this fixed value is returned in place of any
                // computed score.
                return FSimPlayerAI2.GameOverWinScore; // crystal kill = best possible outcome
            }

            float totalCrystalHP = 0;
            float maxCrystalHP = 0;
            for (int index = 0; index < crystals.Count; ++index) {
                totalCrystalHP += crystals[index].Health;
                maxCrystalHP = crystals[index].MaxHealth * 2;
            }
            // Clamping keeps the damage fraction from going negative when total health exceeds the
            // cap.
            totalCrystalHP = Math.Min(totalCrystalHP, maxCrystalHP);

            // Crystal damage is scaled to at most 1000, e.g. a cap of 200 with 150 HP left gives
            // 1000 * 50 / 200 = 250.
            totalScore += 1000f * ((maxCrystalHP - totalCrystalHP) / maxCrystalHP); // a lot of marginal damage puts sim on same playing field as positioning

            // When possible, we want the crystal closer to being destroyed.  Minimizing enemy HP minimizes the danger we put our units in though,
            // so let's proritize crystal destruction, but also include when reasonable support unit positioning so they'd at least move relative 
            // to each other as the crystal approaches
            List<FSimAIUnit> allEnemies = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Enemy);
            for (int index = 0; index < allEnemies.Count; ++index) {
            	// Crystals and KO'd enemies are skipped, so only living fighters lower the score.
            	if (!allEnemies[index].ProtoUnit.IsTag("Crystal") && !allEnemies[index].KO) {
                    totalScore -= allEnemies[index].Attack;
            	}
            }

            // Support units should be closer to crystal
            List<FSimAIUnit> allies = world.GetUnits("", mAI.SimPlayer, FSimPlayer.Alliances.Self);
            for (int index = 0; index < allies.Count; ++index) {
                if (!allies[index].KO) {
                    // The 999 start leaves an ally at 0 support score unless a crystal is within
                    // 30 tiles.
                    int distToCrystal = 999;
                    for (int cIndex = 0; cIndex < crystals.Count; ++cIndex) {
                        int thisDist = allies[index].Position.ManhattanDistanceTo(crystals[cIndex].Position);
                        if (thisDist < distToCrystal) {
                            distToCrystal = thisDist;
                        }
                    }
                    // Give back support score proportional to distance closer
                    totalScore += Math.Max((30-distToCrystal) * allies[index].Attack,0);
                    // Each remaining AP point costs a quarter point.
                    totalScore -= allies[index].AP * 0.25f;
                }
            }

            return totalScore;
        }

        public float RawUnitThreat(FSimAIWorld world, FSimAIUnit unit) {
            // crystals are rated by how much damage they have taken
            if (unit.ProtoUnit.IsTag("Crystal")) {
                // A crystal at 60 health rates 40.
                return 100f - unit.Health;
            }

            float threat = unit.Attack + (unit.MaxHealth - unit.Health);
            if (unit.RangeMax > 1) {
                // expect a ranged attack to be more dangerous as it can come from a distance
                threat *= unit.Attack * 2;
            }

            return threat;
        }

        public float UnitThreat(FSimAIWorld world, FSimAIUnit unit) {
            // Reads the per-unit value already stored in the world, indexed by SimID.ID.
            return world.RawUnitThreats[unit.SimID.ID]; // no need to modify further
        }

        public float UnitPriority(FSimAIWorld world, FSimAIUnit unit) {
            return world.UnitThreats[unit.SimID.ID];
        }
    }
} // TangoSim
