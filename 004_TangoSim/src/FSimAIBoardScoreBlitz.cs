/*
 * Scores boards for the AI's blitz mode. A board's score comes only from the world's summoned-unit
 * count, at ten points per unit. RawUnitThreat computes a threat value per unit, while UnitThreat
 * and UnitPriority read the world's per-unit arrays indexed by sim ID.
 */
using System;

namespace TangoSim
{
	/// <summary>
	/// Scores boards for a blitz deck, which is very different from a normal deck.
	/// </summary>
	public class FSimAIBoardScoreBlitz : IFSimAIBoardScoring
	{
		protected FSimPlayerAI2 mAI;
		protected FTempLists<FSimAIUnit> mTempUnitLists = new FTempLists<FSimAIUnit>();

		public string Name { get { return "Blitz"; } }

		public void Init(FSimPlayerAI2 ai)
		{
			mAI = ai;
		}

		public float Score(FSimAIWorld world, Action<string> log = null)
		{
			float result = 0;

			result += world.UnitsSummoned * 10;
			return result;
		}

		#region ThreatInfo

		public float RawUnitThreat(FSimAIWorld world, FSimAIUnit unit)
		{
			// Crystals rate higher the more damage they have taken. Other units add their attack
			// to their lost health, and ranged units multiply that sum by twice their attack:
			// attack 3, max health 10 and health 6 give 7, or 42 if ranged.
			if (unit.ProtoUnit.IsTag("Crystal"))
				return 100.0f - unit.Health;
			float result = unit.Attack + (unit.MaxHealth - unit.Health);
			if (unit.RangeMax > 1)
				result *= unit.Attack * 2; // RANGED.
			return result;
		}

		public float UnitThreat(FSimAIWorld world, FSimAIUnit unit)
		{
			return world.RawUnitThreats[unit.SimID.ID];
		}

		public float UnitPriority(FSimAIWorld world, FSimAIUnit unit)
		{
			return world.UnitThreats[unit.SimID.ID];
		}

		#endregion

	}
}
