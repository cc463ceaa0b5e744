/*
 * Met when player meta reports the configured PlayerFlags value as set. The value is parsed by
 * name from the "Flag" XML attribute and stored in the savegame as an enum.
 */
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementPlayerFlagUnlocked : FMetaRequirement {
		public PlayerFlags Flag { get; protected set; }

		public override void Init() {
			base.Init();

			Flag = PlayerFlags.None;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherPlayerFlagRequirement = otherRequirement as FMetaRequirementPlayerFlagUnlocked;
			if(otherPlayerFlagRequirement == null) {
				return false;
			}

			Flag = otherPlayerFlagRequirement.Flag;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementPlayerFlagUnlocked();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

        public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			var eFlag = root.GetAttrib("Flag", "");
			var enumFlag = PlayerFlags.None;
			if ( FEnum.TryParse(eFlag, out enumFlag) ) {
				// OR-ing into Flag means the result is the parsed flag only while Flag still holds
				// None from Init.
				this.Flag |= enumFlag;
			}else{
				// Unknown flag names are logged and make LoadXml return false, so callers see the
				// requirement as not loaded.
				FCoreUtil.Error("Error Parsing Flag - could not find flag <"+eFlag+">");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Missing data or missing player meta is an error; otherwise the outcome is whatever
		/// IsFlagSet reports for Flag.
		/// </summary>
		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta.IsFlagSet(Flag)) {
				return EvaluateReturnCode.EVALUATE_MET;
			}
			
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.WriteEnum(Flag);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			// Read at the position SaveInternal writes Flag, after the base fields.
			Flag = reader.ReadEnum<PlayerFlags>(PlayerFlags.None);
		}
	}
}
