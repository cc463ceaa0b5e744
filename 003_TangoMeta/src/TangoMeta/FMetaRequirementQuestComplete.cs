/*
 * Requirement met once the player's stats record at least one completion of the named quest.
 * QuestName is loaded from XML, cloned by DeepCopy and persisted after the base fields.
 */
using System.Xml;
using TangoSim;

namespace TangoMeta {
	public class FMetaRequirementQuestComplete : FMetaRequirement {
		public string QuestName { get; protected set; }

		public override void Init() {
			base.Init();
			QuestName = string.Empty;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var requirement = otherRequirement as FMetaRequirementQuestComplete;
			if (requirement == null) { return false; }

			QuestName = requirement.QuestName;
			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var req = new FMetaRequirementQuestComplete();
			req.DeepCopy(this);
			return req;
		}

		public override bool LoadXml(XmlElement root) {
			var loadSuccess = base.LoadXml(root);
			if (!loadSuccess) {
				return false;
			}

			QuestName = root.GetAttrib("QuestName", QuestName);

			return true;
		}

		protected override FRequirement<FMetaRequirementData>.EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return default(EvaluateReturnCode);
			}

			if (data.PlayerMeta == null) {
				return default(EvaluateReturnCode);
			}

			// An empty QuestName yields the default return code rather than met or not met.
			if (string.IsNullOrEmpty(QuestName)) {
				return default(EvaluateReturnCode);
			}

			// A quest absent from QuestsCompleted leaves qc at 0, because TryGetValue sets its out
			// value to the default on a miss, so it counts as not met.
			ulong qc = 0;
			data.PlayerStats.QuestsCompleted.TryGetValue(QuestName, out qc);
			return qc > 0 ? EvaluateReturnCode.EVALUATE_MET : EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.Write(QuestName);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			QuestName = reader.ReadString();
		}
	}
}
