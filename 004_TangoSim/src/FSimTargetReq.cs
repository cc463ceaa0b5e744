/*
 * Describes what a spell may target: a cast mode, a list of target tags, a summon buffer, and
 * flags for range checks, automatic target finding and optional targets. LoadXml layers XML
 * attributes and child Tag elements over the current values, so it can refine a copy made with
 * DeepCopy. IsValidCastMode and IsValidTargetUnit check a chosen tile or unit against these
 * settings. SaveInternal and LoadInternal persist them, with version checks for fields added
 * later.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SaveVersion = BXPCoreUtil.SaveVersionAttribute;
using SaveMember = BXPCoreUtil.SaveMemberAttribute;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// Version 1 added FindTarget, version 2 SummonBuffer and version 3 OptionalIfNoTargets;
	/// LoadInternal gives each a default for older saves.
	/// </summary>
	[SaveVersion(3)]
	public class FSimTargetReq : ISaveRef
	{
		public FSimSpell.CastModes CastMode { get; protected set; }
		public int SummonBuffer { get; protected set; }
		public List<string> TargetTags
		{
			get { return mTargetTags; }
		}
		public bool CheckRange { get; protected set; }
		public bool FindTarget { get; protected set; }
		public bool OptionalIfNoTargets { get; protected set; }

		protected List<string> mTargetTags = new List<string>();

		// -------------------------
		// Public functions...
		// -------------------------
		public FSimTargetReq()
		{

		}

		/// <summary>
		/// Joins the tags with '.' in the same form the Tags attribute takes, so [Enemy, Unit]
		/// prints as "Enemy.Unit".
		/// </summary>
		public void Dump(string indention, string indent, Action<string> log)
		{
			string sTags = "";
			for (int i = 0; i < mTargetTags.Count; ++i)
			{
				if (!string.IsNullOrEmpty(sTags))
				{
					sTags += ".";
				}
				sTags += mTargetTags[i];
			}
			log(indention + "TargetReq: CastMode=" + CastMode +
				", Tags=" + sTags +
				", CheckRange=" + CheckRange +
				", FindTarget=" + FindTarget +
				", OptionalIfNoTargets=" + OptionalIfNoTargets +
				", SummonBuffer=" + SummonBuffer);
		}

		public void Init()
		{
			CastMode = FSimSpell.CastModes.None;
			SummonBuffer = 0;
			mTargetTags.Clear();
			CheckRange = false;
			FindTarget = false;
			OptionalIfNoTargets = false;
		}

		public FSimTargetReq DeepCopy()
		{
			FSimTargetReq copy = new FSimTargetReq();
			copy.CastMode = CastMode;
			copy.SummonBuffer = SummonBuffer;
			for (int i = 0; i < mTargetTags.Count; ++i)
			{
				copy.mTargetTags.Add(mTargetTags[i]);
			}
			copy.CheckRange = CheckRange;
			copy.FindTarget = FindTarget;
			copy.OptionalIfNoTargets = OptionalIfNoTargets;
			return copy;
		}

		/// <summary>
		/// Each attribute falls back to the current value, so a missing attribute keeps what is
		/// already set. An unknown cast mode logs an error and returns false before any property is
		/// changed.
		/// </summary>
		public bool LoadXml(XmlElement root)
		{
			string sCastMode = root.GetAttrib<string>("CastMode", CastMode.ToString());
			FSimSpell.CastModes eCastMode = this.CastMode;
			if (!FEnum.TryParse(sCastMode, ref eCastMode))
			{
				FSim.Error("FSimTargetReq::LoadXml: Error, invalid cast mode '" + sCastMode + "'.");
				return false;
			}
			
			this.CastMode = eCastMode;
			this.SummonBuffer = root.GetAttrib("SummonBuffer", this.SummonBuffer);
			// Tag edits run in order: ClearTags empties the list, Tags appends its dotted parts,
			// then each Tag child adds or removes one tag. For example, existing [Enemy] with
			// Tags="Unit.Ground" gives [Enemy, Unit, Ground], and a child Tag with Name="Enemy"
			// and Remove="true" then leaves [Unit, Ground].
			if (root.GetAttrib("ClearTags", false))
			{
				mTargetTags.Clear();
			}
			string sTags = root.GetAttrib("Tags", "");
			if (!String.IsNullOrEmpty(sTags))
			{
				string[] sTagsArr = sTags.Split('.');
				for (int i = 0; i < sTagsArr.Length; ++i)
				{
					mTargetTags.Add(sTagsArr[i]);
				}
			}
			CheckRange = root.GetAttrib("CheckRange", CheckRange);
			FindTarget = root.GetAttrib("FindTarget", FindTarget);
			OptionalIfNoTargets = root.GetAttrib("OptionalIfNoTargets", OptionalIfNoTargets);

			foreach (XmlNode childNode in root.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element)
				{
					XmlElement childElement = childNode as XmlElement;
					if (childElement.Name == "Tag")
					{
						ParseTagNode(childElement);
					}
				}
			}
			return true;
		}

		protected void ParseTagNode(XmlElement root)
		{
			string sTag = root.GetAttrib("Name", "");
			bool bRemove = root.GetAttrib("Remove", false);
			if (bRemove)
			{
				// List.Remove drops only the first matching entry, so a tag that was added twice
				// remains once.
				mTargetTags.Remove(sTag);
			}
			else
			{
				mTargetTags.Add(sTag);
			}
		}

		/// <summary>
		/// Passes only when the player has a world and a map, and the world's CanCastOnTile reports
		/// Success for this cast mode on the tile.
		/// </summary>
		public bool IsValidCastMode(FSimPlayer actionPlayer, FSimUnit targetUnit, FPoint2 tile)
		{
			if (actionPlayer == null ||
				actionPlayer.SimWorld == null ||
				actionPlayer.SimWorld.Map == null)
			{
				return false;
			}
			FSimWorld.CanCastOnTileResults castResult = actionPlayer.SimWorld.CanCastOnTile(actionPlayer, this.CastMode, tile);
			if (castResult != FSimWorld.CanCastOnTileResults.Success)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A unit may target itself only with the UnitSelf cast mode. When the tags don't match,
		/// the requirement includes "NotVeil" and the target lacks that tag, the veiled failure is
		/// returned instead of the general invalid-target result.
		/// </summary>
		public CanPlayCardResults IsValidTargetUnit(FSimPlayer actionPlayer, FSimUnit actionUnit, FSimUnit targetUnit)
		{
			if (targetUnit == null)
			{
				return CanPlayCardResults.FailInvalidTarget;
			}
			if (actionUnit == targetUnit && this.CastMode != FSimSpell.CastModes.UnitSelf)
			{
				return CanPlayCardResults.FailInvalidTarget;
			}
			if (!targetUnit.IsTags(actionPlayer, mTargetTags, 0))
			{
				if (!targetUnit.IsTag("NotVeil") && mTargetTags.Contains("NotVeil"))
				{
					return CanPlayCardResults.FailInvalidTargetUnitIsVeiled;
				}
				return CanPlayCardResults.FailInvalidTarget;
			}
			return CanPlayCardResults.Success;
		}

		public void SaveInternal(FSavegameWriter writer)
		{
			writer.WriteEnum<FSimSpell.CastModes>(CastMode);
			writer.Write(SummonBuffer);
			writer.Write(mTargetTags);
			writer.Write(CheckRange);
			writer.Write(FindTarget);
			writer.Write(OptionalIfNoTargets);
		}

		/// <summary>
		/// Fields are read in the order SaveInternal writes them, skipping the ones the save's
		/// version predates.
		/// </summary>
		public void LoadInternal(FSavegameReader reader)
		{
			int version = reader.GetVersion(typeof(FSimTargetReq));
			CastMode = reader.ReadEnum<FSimSpell.CastModes>(FSimSpell.CastModes.None);
			if (version >= 2)
				SummonBuffer = reader.ReadInt();
			else
				SummonBuffer = 0;
			mTargetTags = reader.ReadStringList(false);
			CheckRange = reader.ReadBool();
			if (version >= 1)
			{
				FindTarget = reader.ReadBool();
			}
			else
			{
				FindTarget = false;
			}
			if (version >= 3)
				OptionalIfNoTargets = reader.ReadBool();
			else
				OptionalIfNoTargets = false;
		}
	}
}
