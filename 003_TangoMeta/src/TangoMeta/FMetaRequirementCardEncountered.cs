/*
 * Met when the player stats' encountered-card collection contains the configured card name; the
 * name comes from the "Card" XML attribute or from the savegame.
 */
using System;
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementCardEncountered : FMetaRequirement {
		public string Card { get; protected set; }

		public override void Init() {
			base.Init();

			Card = string.Empty;
		}

		/// <summary>
		/// The base copy runs first for shared state. A source of another requirement type leaves
		/// Card untouched and returns false.
		/// </summary>
		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherCardEncounteredRequirement = otherRequirement as FMetaRequirementCardEncountered;
			if(otherCardEncounteredRequirement == null) {
				return false;
			}
		
			Card = otherCardEncounteredRequirement.Card;
			
			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementCardEncountered();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

		public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			// Passing the current Card as the fallback keeps the empty string set by Init when the
			// attribute is absent.
			Card = root.GetAttrib("Card", Card);
			
			return true;
		}

		/// <summary>
		/// Missing data or missing stats is reported as an error rather than not met, so callers
		/// can tell absent input from an unmet condition.
		/// </summary>
		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerStats == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerStats.CardsEncountered.Contains(Card)) {
				return EvaluateReturnCode.EVALUATE_MET;
			}
			
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}
		
		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal (writer);

			// Card is written after the base fields, and LoadInternal reads it at the same
			// position, so both must change together.
			writer.Write(Card);
		}
		
		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal (reader);

			Card = reader.ReadString();
		}
	}
}
