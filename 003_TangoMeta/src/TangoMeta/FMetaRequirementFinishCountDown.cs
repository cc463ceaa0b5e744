/*
 * Tracks a countdown of Seconds starting from when a timed quest was created, and counts as met
 * once that window has elapsed. The quest to watch is set through SetQuest rather than loaded from
 * XML or the savegame. EvaluateCore finds the live copy of that quest by name in the player's
 * quest list and measures against its creation time.
 */
using System;
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementFinishCountDown : FMetaRequirement {
		/// <summary>
		/// Only this reference's Name is used during evaluation, while the public GetTimeRemaining
		/// overload reads its creation time directly.
		/// </summary>
		public FQuest Quest { get; protected set; }
		/// <summary>
		/// Countdown length in seconds; it is 0 when the XML attribute is absent.
		/// </summary>
		public int Seconds;

		public override void Init() {
			base.Init();
		}

		public void SetQuest(FQuest _quest) {
			Quest = _quest;
		}
				
		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherStatsIntRequirement = otherRequirement as FMetaRequirementFinishCountDown;
			if(otherStatsIntRequirement == null) {
				return false;
			}

			Quest = otherStatsIntRequirement.Quest;
			Seconds = otherStatsIntRequirement.Seconds;

			return true;
		}

		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementFinishCountDown();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

        public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if(!result) {
				return false;
			}

			Seconds = root.GetAttrib("Seconds", 0);
			
			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta.Quests == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			// Picks the first quest that is off cooldown, flagged as a timer quest and has the
			// same name; finding none is an error.
			FQuest quest = null;
			for (var i = 0; i < data.PlayerMeta.Quests.Count; ++i) {
				var currQuest = data.PlayerMeta.Quests[i];
				if (!currQuest.OnCooldown 
					&& currQuest.IsTimerQuest 
					&& currQuest.Name == Quest.Name) {
					quest = currQuest;
					break;
				}
			}

			if (quest == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			var timeSpan = GetTimeRemaining(quest.QuestCreatedOnUTC);
			
			// MinValue is the sentinel from GetTimeRemaining meaning no time is left.
			if ( timeSpan == TimeSpan.MinValue ) {
				return EvaluateReturnCode.EVALUATE_MET;
			}
			
			return EvaluateReturnCode.EVALUATE_NOT_MET;
		}

		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal(writer);

			writer.Write(Seconds);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal(reader);

			Seconds = reader.ReadInt();
		}

		public TimeSpan GetTimeRemaining () {
			return GetTimeRemaining(Quest.QuestCreatedOnUTC);
		}

		/// <summary>
		/// Example: Seconds 300 and a quest created 120 seconds ago give 300 - 120 = 180 seconds
		/// remaining. At 300 or more seconds elapsed the difference is zero or negative, and
		/// TimeSpan.MinValue is returned instead.
		/// </summary>
		TimeSpan GetTimeRemaining (DateTime createdTime) {
			var nowUTC = DateTime.UtcNow;
			var diff = new TimeSpan (0, 0, Seconds) - (nowUTC - createdTime);

			if ( diff.TotalSeconds > 0 ) {
				return diff;
			}
			return TimeSpan.MinValue;
		}
	}
}
