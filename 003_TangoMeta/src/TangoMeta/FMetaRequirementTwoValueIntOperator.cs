/*
 * Abstract base for requirements configured with two integers and a MathOperator. It loads, copies
 * and serializes those three values, and subclasses supply the evaluation.
 */
using System;
using System.Xml;

namespace TangoMeta {
	public abstract class FMetaRequirementTwoValueIntOperator : FMetaRequirement {
		public int Value1 { get; protected set; }
		public int Value2 { get; protected set; }
		public MathOperator Operator { get; protected set; }

		public override void Init() {
			base.Init();

			// These stay -1 after LoadXml when the matching attribute is absent, since the current
			// value is passed as the fallback.
			Value1 = -1;
			Value2 = -1;
			Operator = MathOperator.EQUAL;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherMapComplete = otherRequirement as FMetaRequirementTwoValueIntOperator;
			if (otherMapComplete == null) {
				return false;
			}

			Value1 = otherMapComplete.Value1;
			Value2 = otherMapComplete.Value2;
			Operator = otherMapComplete.Operator;

			return true;
		}

		public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if (!result) {
				return false;
			}

			// The first value is read from the attribute named "Value", not "Value1".
			Value1 = root.GetAttrib("Value", Value1);
			Value2 = root.GetAttrib("Value2", Value2);

			var opText = root.GetAttrib("Op", "");
			MathOperator op;
			// An unrecognized "Op" text fails the load and leaves Operator at its earlier value.
			if (!GetMathOperator(opText, out op)) {
				return false;
			}
			Operator = op;

			return true;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.Write(Value1);
			writer.Write(Value2);
			writer.WriteEnum(Operator);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			// Read in the same order SaveInternal writes them.
			Value1 = reader.ReadInt();
			Value2 = reader.ReadInt();
			Operator = reader.ReadEnum<MathOperator>(MathOperator.EQUAL);
		}
	}
}
