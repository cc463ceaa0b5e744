/*
 * Met when player meta reports FTUEDone as true. It carries no settings of its own, so its
 * copying, XML loading and savegame methods only defer to the base. Copying additionally checks
 * that the source is the same type.
 */
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementFTUEDone : FMetaRequirement {
		public override void Init() {
			base.Init();
		}
				
		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherStatsIntRequirement = otherRequirement as FMetaRequirementFTUEDone;
			if(otherStatsIntRequirement == null) {
				return false;
			}

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementFTUEDone();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

        public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Missing data or missing player meta yields an error instead of not met, keeping absent
		/// input distinct from an unfinished state.
		/// </summary>
		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta.FTUEDone) {
				return EvaluateReturnCode.EVALUATE_MET;
			}
			
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);
		}
	}
}
