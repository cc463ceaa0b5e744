/*
 * Measures progress toward a stat-based goal, where the stat is any public property of
 * IPlayerStats looked up by name through reflection. InitEndValue records the target as the
 * current stat plus Count. GetProgress later turns the gap between that target and the live stat
 * into progress capped at Count, and EvaluateCore compares it to GetGoal. The reflection map is
 * shared by all instances and built once on the first lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementStatsInt : FMetaRequirementStats {
		protected static volatile object sPropertyMapLock = new Object();
		/// <summary>
		/// Keyed by property name exactly as IPlayerStats declares it, and filled by MapProperties.
		/// </summary>
		protected static Dictionary<string, PropertyInfo> sPropertyMap;

		/// <summary>
		/// An unknown name logs a warning and returns null, which GetStatCurrent treats as a stat
		/// of zero.
		/// </summary>
		public static PropertyInfo LookupProperty (string name) {
			PropertyInfo returnProperty = null;

			MapProperties();

			if (!sPropertyMap.TryGetValue(name, out returnProperty)) {
				FCoreUtil.Warning ("Unknown IPlayerStats property '{0}'", name);
			}

			return returnProperty;
		}

		/// <summary>
		/// Uses double-checked locking so concurrent first callers build the map only once; later
		/// calls skip the lock entirely.
		/// </summary>
		protected static void MapProperties () {
			if (sPropertyMap == null) {
				lock (sPropertyMapLock) {
					if (sPropertyMap == null) {
						sPropertyMap = new Dictionary<string, PropertyInfo>();
						PropertyInfo[] properties = typeof (IPlayerStats).GetProperties (BindingFlags.Public | BindingFlags.Instance);

						foreach (PropertyInfo property in properties) {
							sPropertyMap.Add (property.Name, property);
						}
					}
				}
			}
		}

		public string StatName;
		public string Identifier;
		/// <summary>
		/// Number of stat increments required from the moment InitEndValue runs; it is also the
		/// goal.
		/// </summary>
		public int Count;

		public override void Init() {
			base.Init();
		}
				
		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherStatsIntRequirement = otherRequirement as FMetaRequirementStatsInt;
			if(otherStatsIntRequirement == null) {
				return false;
			}

			Name = otherStatsIntRequirement.Name;
			StatName = otherStatsIntRequirement.StatName;
			Identifier = otherStatsIntRequirement.Identifier;
			Count = otherStatsIntRequirement.Count;
			EndValue = otherStatsIntRequirement.EndValue;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementStatsInt();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

		/// <summary>
		/// Must run before progress is read, so the target is anchored to the stat at that moment.
		/// For example, stat 10 and Count 5 give EndValue 15.
		/// </summary>
		public override void InitEndValue(FStatsManager statsManager) {
			EndValue = GetStatCurrent (statsManager.PlayerStatsReadable) + Count;
		}
		
		public override int GetCount() {
			return Count;
		}

		/// <summary>
		/// Supports only ulong properties and string-keyed ulong dictionaries. Any other property
		/// type, a null stats object or an empty StatName yields 0.
		/// </summary>
		public int GetStatCurrent(IPlayerStats playerStats) {
			var stat = 0;
			if (playerStats == null || string.IsNullOrEmpty(StatName)) {
				return stat;
			}

			PropertyInfo property = LookupProperty (StatName);
			if (property == null) {
				return stat;
			}

			var identifier = Identifier;
			
			if(property.PropertyType == typeof(ulong)) {
				stat = (int)(ulong)property.GetValue(playerStats, null);
			} else if(property.PropertyType == typeof(Dictionary<string, ulong>)) {
				var statsDictionary = (Dictionary<string, ulong>)property.GetValue(playerStats, null);

				// An empty Identifier reads the dictionary's "Any" entry, and a missing key leaves
				// the stat at 0.
				if (string.IsNullOrEmpty(identifier)) {
					identifier = "Any";
				}

				if (statsDictionary.ContainsKey(identifier)) {
					stat = (int)statsDictionary[identifier];
				}
			}
			
			return stat;
		}

        public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			Name = root.GetAttrib("Name", string.Empty);
			StatName = root.GetAttrib("StatName", string.Empty);
			// Loading fails when StatName is not Valid, so a requirement without a stat is
			// rejected up front.
			if (!StatName.Valid()) {
				return false;
			}

			Identifier = root.GetAttrib("Identifier", string.Empty);
			Count = root.GetAttrib("Count", 0);
			
			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerStats == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			var progress = GetProgress (data.PlayerStats);
			var goal = GetGoal();

			if (progress < goal) {
				return EvaluateReturnCode.EVALUATE_NOT_MET;
			}

			return EvaluateReturnCode.EVALUATE_MET;
		}

		/// <summary>
		/// The field order must match LoadInternal, including EndValue, so a restored requirement
		/// keeps its anchored target.
		/// </summary>
		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.Write(Name);
			writer.Write(StatName);
			writer.Write(Identifier);
			writer.Write(Count);
			writer.Write(EndValue);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			Name = reader.ReadString();
			StatName = reader.ReadString();
			Identifier = reader.ReadString();
			Count = reader.ReadInt();
			EndValue = reader.ReadInt();
		}

		public override int GetGoal () {
			return Count;
		}

		/// <summary>
		/// Example with EndValue 15 and Count 5. Stat 12 gives a gap of max(15-12,0)=3 and progress
		/// 5-3=2. Stat 20 gives gap 0 and progress 5, never above Count. Stat 8 gives gap 7 and
		/// progress -2.
		/// </summary>
		public override int GetProgress (IPlayerStats playerStats) {
			var stat = GetStatCurrent (playerStats);
			var startValue = Math.Max(EndValue - stat, 0);
			var ret = Count - startValue;

			return ret;
		}

		/// <summary>
		/// When the stat has fallen below where it started, progress is negative, and lowering
		/// EndValue by that amount rebases it. With the values above, stat 8 moves EndValue to 13,
		/// after which progress is 0. Returns true only if a correction was made.
		/// </summary>
		public override bool ValidateQuestProgress (FStatsManager statsManager) {
			bool foundBad = false;
			var progress = GetProgress (statsManager.PlayerStatsReadable);
			if (progress < 0) {
				EndValue += progress;
				foundBad = true;
			}
			return foundBad;
		}
	}
}
