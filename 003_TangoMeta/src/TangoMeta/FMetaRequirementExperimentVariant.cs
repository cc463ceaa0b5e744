/*
 * Gates on the player's assigned experiment variant, with an escape hatch through a completed
 * quest. Configuration comes from XML or the savegame. EvaluateCore looks up the active variant
 * for ExperimentName and compares its VariantName. When the player has no variant, or a different
 * one, it can still pass if OtherExperimentQuest has been completed at least once.
 */
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementExperimentVariant : FMetaRequirement {
		public string ExperimentName { get; protected set; }
		public string VariantName { get; protected set; }
		/// <summary>
		/// An empty value disables the quest fallback in both mismatch branches of EvaluateCore.
		/// </summary>
		public string OtherExperimentQuest { get; protected set; }
		/// <summary>
		/// Only consulted when the player has no variant for the experiment and
		/// OtherExperimentQuest is set; it then passes without checking any quest counts.
		/// </summary>
		public bool FirstQuestSafety { get; protected set; }

		public override void Init() {
			base.Init();

			ExperimentName = string.Empty;
			VariantName = string.Empty;
            OtherExperimentQuest = string.Empty;
            FirstQuestSafety = false;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherExperimentNameRequirement = otherRequirement as FMetaRequirementExperimentVariant;
			if (otherExperimentNameRequirement == null) {
				return false;
			}

			ExperimentName = otherExperimentNameRequirement.ExperimentName;
			VariantName = otherExperimentNameRequirement.VariantName;
            OtherExperimentQuest = otherExperimentNameRequirement.OtherExperimentQuest;
            FirstQuestSafety = otherExperimentNameRequirement.FirstQuestSafety;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementExperimentVariant();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

		public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if (!result) {
				return false;
			}

			ExperimentName = root.GetAttrib("ExperimentName", ExperimentName);
			VariantName = root.GetAttrib("VariantName", VariantName);
            OtherExperimentQuest = root.GetAttrib("OtherExperimentQuest", OtherExperimentQuest);
            FirstQuestSafety = root.GetAttrib("FirstQuestSafety", FirstQuestSafety);

			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			// At least one name is required. With only VariantName set, the lookup below runs with
			// an empty experiment name.
			if (string.IsNullOrEmpty(ExperimentName) && string.IsNullOrEmpty(VariantName)) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			var active = data.PlayerMeta.GetExperimentVariant(ExperimentName);

			// Example: no variant, OtherExperimentQuest "Q", FirstQuestSafety false, and stats
			// show Q completed 2 times, so the result is met. With 0 completions or no entry, the
			// count stays 0 and the result is not met.
			if (active == null) {
				if (!string.IsNullOrEmpty(OtherExperimentQuest)) {
					if (FirstQuestSafety) {
						return EvaluateReturnCode.EVALUATE_MET;
					}

					if (data.PlayerStats == null) {
						return EvaluateReturnCode.EVALUATE_ERROR;
					}

					ulong completedCount = 0;
					// TryGetValue leaves completedCount at 0 when the quest has no entry.
					data.PlayerStats.QuestsCompleted.TryGetValue(OtherExperimentQuest, out completedCount);
					if (completedCount > 0) {
						return EvaluateReturnCode.EVALUATE_MET;
					}
				}
				return EvaluateReturnCode.EVALUATE_NOT_MET;
			}
			// The comparison is ordinal and case-sensitive. On a mismatch FirstQuestSafety is
			// ignored, and only a completed quest can pass.
			if (active.VariantName != VariantName) {
				if (!string.IsNullOrEmpty(OtherExperimentQuest)) {
					if (data.PlayerStats == null) {
						return EvaluateReturnCode.EVALUATE_ERROR;
					}

					ulong completedCount = 0;
					data.PlayerStats.QuestsCompleted.TryGetValue(OtherExperimentQuest, out completedCount);
					if (completedCount > 0) {
						return EvaluateReturnCode.EVALUATE_MET;
					}
				}
				return EvaluateReturnCode.EVALUATE_NOT_MET;
			}
			return EvaluateReturnCode.EVALUATE_MET;
		}
		
		/// <summary>
		/// The field order here must mirror LoadInternal exactly.
		/// </summary>
		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal (writer);

			writer.Write(ExperimentName);
			writer.Write(VariantName);
			writer.Write(OtherExperimentQuest);
			writer.Write(FirstQuestSafety);
		}
		
		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal (reader);

			ExperimentName = reader.ReadString();
			VariantName = reader.ReadString();
			OtherExperimentQuest = reader.ReadString();
			FirstQuestSafety = reader.ReadBool();
		}
	}
}
