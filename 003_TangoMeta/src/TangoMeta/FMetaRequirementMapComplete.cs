/*
 * Met when the player has at least one win on a specific level at a given difficulty, found either
 * in a campaign or in a challenge. The four names come from XML or the savegame. EvaluateCore
 * validates them, GetLevelInfo picks the matching lookup on player meta, and the win count decides
 * the result.
 */
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirementMapComplete : FMetaRequirement {
		public string CampaignName { get; protected set; }
		public string ChallengeName { get; protected set; }
		public string LevelName { get; protected set; }
		public string Difficulty { get; protected set; }

		public override void Init() {
			base.Init();

			CampaignName = string.Empty;
			ChallengeName = string.Empty;
			LevelName = string.Empty;
			Difficulty = string.Empty;
		}

		public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
			base.DeepCopy(otherRequirement);

			var otherMapComplete = otherRequirement as FMetaRequirementMapComplete;
			if (otherMapComplete == null) {
				return false;
			}

			CampaignName = otherMapComplete.CampaignName;
			ChallengeName = otherMapComplete.ChallengeName;
			LevelName = otherMapComplete.LevelName;
			Difficulty = otherMapComplete.Difficulty;

			return true;
		}
		
		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
			var newRequirement = new FMetaRequirementMapComplete();
			newRequirement.DeepCopy(this);
			return newRequirement;
		}

		public override bool LoadXml(XmlElement root) {
			var result = base.LoadXml(root);
			if (!result) {
				return false;
			}

			CampaignName = root.GetAttrib("CampaignName", CampaignName);
			ChallengeName = root.GetAttrib("ChallengeName", ChallengeName);
			LevelName = root.GetAttrib("LevelName", LevelName);
			Difficulty = root.GetAttrib("Difficulty", Difficulty);

			return true;
		}

		protected override EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
			if (data == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			if (data.PlayerMeta == null) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			// Error unless LevelName and Difficulty are both set and at least one of CampaignName
			// or ChallengeName is set. For example, campaign "C" with an empty Difficulty is an
			// error, not a miss.
			if ((string.IsNullOrEmpty(CampaignName) && string.IsNullOrEmpty(ChallengeName)) || 
				(string.IsNullOrEmpty(LevelName) || string.IsNullOrEmpty(Difficulty))) {
				return EvaluateReturnCode.EVALUATE_ERROR;
			}

			var levelInfo = GetLevelInfo(data);
			// A level with no record, or with zero wins, is not met.
			if (levelInfo == null || levelInfo.Wins <= 0)
            {
				return EvaluateReturnCode.EVALUATE_NOT_MET;
			}
			else
            {
                return EvaluateReturnCode.EVALUATE_MET;
            }
		}

		/// <summary>
		/// Campaign takes precedence: when both CampaignName and ChallengeName are set, only the
		/// campaign lookup runs. It dereferences data.PlayerMeta without checking it, so callers
		/// outside EvaluateCore must pass non-null meta.
		/// </summary>
		public FLevelInfo GetLevelInfo(FMetaRequirementData data)
        {
            if (!string.IsNullOrEmpty(CampaignName))
            {
                return data.PlayerMeta.GetCampaignLevelInfo(CampaignName, LevelName, Difficulty);
            }
            else if (!string.IsNullOrEmpty(ChallengeName))
            {
                return data.PlayerMeta.GetChallengeLevelInfo(ChallengeName, LevelName, Difficulty);
            }
            else
            {
                return null;
            }
        }

		/// <summary>
		/// Written in the same order LoadInternal reads them; reordering either side shifts every
		/// later value.
		/// </summary>
		public override void SaveInternal(FSavegameWriter writer) {
			base.SaveInternal (writer);

			writer.Write(CampaignName);
			writer.Write(ChallengeName);
			writer.Write(LevelName);
			writer.Write(Difficulty);
		}

		public override void LoadInternal(FSavegameReader reader) {
			base.LoadInternal (reader);

			CampaignName = reader.ReadString();
			ChallengeName = reader.ReadString();
			LevelName = reader.ReadString();
			Difficulty = reader.ReadString();
		}
	}
}
