/*
 * Met when player meta reports the configured PlayerFeatures value as unlocked. The value is
 * parsed by name from the "Feature" XML attribute and stored in the savegame as an enum.
 */
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementPlayerFeatureUnlocked : FMetaRequirement {
		public PlayerFeatures Feature { get; protected set; }

		public override void Init() {
			base.Init();

			Feature = PlayerFeatures.None;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherStatsIntRequirement = otherRequirement as FMetaRequirementPlayerFeatureUnlocked;
			if(otherStatsIntRequirement == null) {
				return false;
			}

			Feature = otherStatsIntRequirement.Feature;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementPlayerFeatureUnlocked();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

        public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			// A missing attribute yields an empty string, which goes to the parser like any other
			// name.
			var eFeature = root.GetAttrib("Feature", "");
			var enumFeature = PlayerFeatures.None;
			if( FEnum.TryParse(eFeature, out enumFeature) ) {
				// The parsed value is OR-ed into Feature, so the result equals the parsed value
				// only while Feature still holds None from Init. A second load would combine both
				// values.
				this.Feature |= enumFeature;
			}else{
				// A name the parser rejects is logged and fails the whole load.
				FCoreUtil.Error("Error Parsing Feature - could not find feature <"+eFeature+">");
				return false;
			}

			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta.IsPlayerFeatureUnlocked(Feature)) {
				return EvaluateReturnCode.EVALUATE_MET;
			}
			
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.WriteEnum(Feature);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			// Read at the same position SaveInternal writes Feature, after the base fields.
			Feature = reader.ReadEnum<PlayerFeatures>(PlayerFeatures.None);
		}
	}
}
