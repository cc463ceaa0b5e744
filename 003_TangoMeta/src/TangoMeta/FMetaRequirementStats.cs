/*
 * Abstract contract for stat-counting requirements. It holds a Name and a stored EndValue target,
 * plus hooks to set that target, read progress and goal, and repair progress.
 */
namespace TangoMeta {
	public abstract class FMetaRequirementStats : FMetaRequirement {
		public string Name;
		public int EndValue;

		public abstract bool ValidateQuestProgress (FStatsManager statsManager);

		public abstract int GetGoal ();

		public abstract void InitEndValue(FStatsManager statsManager);
		
		public abstract int GetCount ();

		public abstract int GetProgress (IPlayerStats playerStats);
	}
}
