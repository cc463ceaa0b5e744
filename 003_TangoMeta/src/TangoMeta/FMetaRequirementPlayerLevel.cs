/*
 * Compares the player's level against a configured Value using a configured MathOperator,
 * delegating the comparison to the base's EvaluateCount. Value and operator come from the "Value"
 * and "Op" XML attributes or from the savegame.
 */
using System;
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementPlayerLevel : FMetaRequirement {
		public int Value { get; protected set; }
		public MathOperator Operator { get; protected set; }

		public override void Init() {
			base.Init();

			Value = 0;
			// Until XML or a savegame supplies an operator, the requirement means a level of at
			// least Value.
			Operator = MathOperator.GREATER_THAN_OR_EQUAL;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherPlayerLevelRequirement = otherRequirement as FMetaRequirementPlayerLevel;
			if(otherPlayerLevelRequirement == null) {
				return false;
			}
		
			Value = otherPlayerLevelRequirement.Value;
			Operator = otherPlayerLevelRequirement.Operator;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementPlayerLevel();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

		public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			Value = root.GetAttrib("Value", Value);
			
			// The "Op" text must be accepted by GetMathOperator. If it is not, LoadXml returns
			// false and Operator keeps its earlier value.
			var opText = root.GetAttrib("Op", "");
			MathOperator op;
			if(!GetMathOperator(opText, out op)) {
				return false;
			}
			Operator = op;

			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			// Missing data or meta is an error; otherwise the result code comes entirely from
			// EvaluateCount on the current player level.
			return EvaluateCount(data.PlayerMeta.PlayerLevel, Operator, Value);
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal (writer);

			writer.Write(Value);
			writer.WriteEnum(Operator);
		}
		
		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal (reader);

			Value = reader.ReadInt();
			// Reads Value then Operator, the same order SaveInternal writes them.
			Operator = reader.ReadEnum<MathOperator>(MathOperator.EQUAL);
		}
	}
}
