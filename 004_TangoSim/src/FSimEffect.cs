using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// Base of every spell effect. An effect is made from an Effect element of a spell by its Type
	/// attribute (Type="DamageUnit" makes an FSimEffectDamageUnit), and reaches its recipients
	/// through the AddTo* calls: an effect that applies once and is never unapplied acts at once,
	/// any other lives on as an effect instance on its recipient that applies and unapplies at the
	/// turn phases its ApplyType and UnapplyType name.
	/// </summary>
	[SaveVersion(0)]
	public class FSimEffect : ISaveRef
	{
		[SaveEnum]
		public enum Ops
		{
			None,
			Add,
			Set,
			Multiply,
			Divide,
		}

		[SaveEnum]
		public enum ApplyTypes
		{
			None,
			Once,
			Persist,
			TurnStart,
			OtherTurnStart,
			AnyTurnStart,
			TurnEnd,
			OtherTurnEnd,
			AnyTurnEnd,
		}

		public string Name { get; protected set; }
		/// <summary>The spell that holds the effect (not saved; the spell sets it when loaded).</summary>
		public FSimSpell Spell { get; set; }
		public ApplyTypes ApplyType { get; protected set; }
		public ApplyTypes UnapplyType { get; protected set; }
		public string WaitEvent { get; protected set; }
		public bool WaitEventToSourceUnit { get; protected set; }
		/// <summary>A failure of this effect does not fail the spell.</summary>
		public bool ApplyAlwaysPasses { get; protected set; }
		/// <summary>The spell's CanApply check skips this effect.</summary>
		public bool CheckEffectsAlwaysPasses { get; protected set; }
		public virtual string ValueString { get; protected set; }
		public virtual string Value2String { get; protected set; }
		public virtual string BaseValueString { get; protected set; }

		/// <summary>
		/// The logical recipient, as GetLogicalSimIDs reads it: the first tag picks the recipients,
		/// the others filter them. Empty means the spell's first target.
		/// </summary>
		protected List<string> mRecipientTags = new List<string>();
		public List<string> RecipientTags { get { return mRecipientTags; } }

		public static FSimEffect CreateFromXmlNode(XmlElement root, FSimSpell spell)
		{
			string type = root.GetAttrib("Type");
			Type effectType = string.IsNullOrEmpty(type) ? null : typeof(FSimEffect).Assembly.GetType("TangoSim.FSimEffect" + type);
			if (effectType == null || effectType.IsAbstract || effectType.ContainsGenericParameters || !typeof(FSimEffect).IsAssignableFrom(effectType))
			{
				FSim.Error("FSimEffect::CreateFromXmlNode: unknown effect type '" + type + "'.");
				return null;
			}

			var effect = (FSimEffect)FCoreUtil.CreateInstance(effectType);
			effect.Spell = spell;
			if (!effect.LoadXml(root))
				return null;
			return effect;
		}

		public virtual void Init()
		{
			Name = "";
			mRecipientTags.Clear();
			ApplyType = ApplyTypes.Once;
			UnapplyType = ApplyTypes.None;
			WaitEvent = "";
			WaitEventToSourceUnit = false;
			ApplyAlwaysPasses = false;
			CheckEffectsAlwaysPasses = false;
			ValueString = "";
			Value2String = "";
			BaseValueString = "";
		}

		/// <summary>
		/// Runs Init, then reads Name, Recipient (dot-separated tags), Apply, Unapply, WaitEvent,
		/// WaitEventToSourceUnit, ApplyAlwaysPasses and CheckEffectsAlwaysPasses.
		/// </summary>
		public virtual bool LoadXml(XmlElement root)
		{
			Init();

			Name = root.GetAttrib("Name", Name);
			AddRecipientTag(root.GetAttrib("Recipient", ""), true);

			ApplyTypes applyType = ApplyType;
			if (root.HasAttribute("Apply") && !FEnum.TryParse(root.GetAttribute("Apply"), ref applyType))
			{
				FSim.Error("FSimEffect::LoadXml: '" + root.GetAttribute("Apply") + "' is invalid Apply type.");
				return false;
			}
			ApplyType = applyType;

			applyType = UnapplyType;
			if (root.HasAttribute("Unapply") && !FEnum.TryParse(root.GetAttribute("Unapply"), ref applyType))
			{
				FSim.Error("FSimEffect::LoadXml: '" + root.GetAttribute("Unapply") + "' is invalid Unapply type.");
				return false;
			}
			UnapplyType = applyType;

			WaitEvent = root.GetAttrib("WaitEvent", WaitEvent);
			WaitEventToSourceUnit = root.GetAttrib("WaitEventToSourceUnit", WaitEventToSourceUnit);
			ApplyAlwaysPasses = root.GetAttrib("ApplyAlwaysPasses", ApplyAlwaysPasses);
			CheckEffectsAlwaysPasses = root.GetAttrib("CheckEffectsAlwaysPasses", CheckEffectsAlwaysPasses);
			return true;
		}

		/// <summary>
		/// Adds the tag, or with split each of its dot-separated parts ("Target.Enemy" adds two).
		/// </summary>
		public void AddRecipientTag(string tag, bool split)
		{
			if (string.IsNullOrEmpty(tag))
				return;
			if (split)
				mRecipientTags.AddRange(tag.Split('.'));
			else
				mRecipientTags.Add(tag);
		}

		public string GetRecipientTagsAsString()
		{
			return string.Join(".", mRecipientTags);
		}

		public override string ToString()
		{
			return "Name=" + Name + ", Recipient=" + GetRecipientTagsAsString() + ", Apply=" + ApplyType + ", Unapply=" + UnapplyType;
		}

		public void Dump(string indention, string indent, Action<string> log)
		{
			log(indention + GetType().Name + ": " + ToString());
		}

		/// <summary>
		/// A copy of the same type that belongs to spell.
		/// </summary>
		public FSimEffect DeepCopy(FSimSpell spell)
		{
			var copy = (FSimEffect)FCoreUtil.CreateInstance(GetType());
			DeepCopyData(copy);
			copy.Spell = spell;
			return copy;
		}

		protected virtual void DeepCopyData(FSimEffect effect)
		{
			effect.Name = Name;
			effect.mRecipientTags = new List<string>(mRecipientTags);
			effect.ApplyType = ApplyType;
			effect.UnapplyType = UnapplyType;
			effect.WaitEvent = WaitEvent;
			effect.WaitEventToSourceUnit = WaitEventToSourceUnit;
			effect.ApplyAlwaysPasses = ApplyAlwaysPasses;
			effect.CheckEffectsAlwaysPasses = CheckEffectsAlwaysPasses;
		}

		public virtual void SaveInternal(FSavegameWriter writer)
		{
			writer.Write(Name);
			writer.Write(mRecipientTags);
			writer.WriteEnum(ApplyType);
			writer.WriteEnum(UnapplyType);
			writer.Write(WaitEvent);
			writer.Write(WaitEventToSourceUnit);
			writer.Write(ApplyAlwaysPasses);
			writer.Write(CheckEffectsAlwaysPasses);
		}

		public virtual void LoadInternal(FSavegameReader reader)
		{
			Name = reader.ReadString();
			mRecipientTags = reader.ReadStringList(false);
			ApplyType = reader.ReadEnum(ApplyTypes.Once);
			UnapplyType = reader.ReadEnum(ApplyTypes.None);
			WaitEvent = reader.ReadString();
			WaitEventToSourceUnit = reader.ReadBool();
			ApplyAlwaysPasses = reader.ReadBool();
			CheckEffectsAlwaysPasses = reader.ReadBool();
		}

		// -------- values --------

		/// <summary>
		/// Reads a value: a number ("3", "-2"), "Random.min.max" (both included, drawn from the
		/// world's random stream), or the name of a result or property that the target data
		/// resolves (see FSimTargetData.GetResult), looked up for ownerSimID.
		/// </summary>
		protected int GetValueAsInt(FSimWorld simWorld, FSimTargetData parms, string valueString, FSimID ownerSimID, out bool success)
		{
			int value;
			success = false;
			if (string.IsNullOrEmpty(valueString))
				return 0;
			if (int.TryParse(valueString, out value))
			{
				success = true;
				return value;
			}

			int min, max;
			if (ParseRandom(valueString, out min, out max))
			{
				if (simWorld == null)
					return 0;
				success = true;
				return simWorld.Random.RangeInt(min, max, "FSimEffect.GetValueAsInt " + Name);
			}

			string result;
			FSimID resultSimID;
			if (parms != null && parms.GetResult(simWorld, valueString, ownerSimID, out result, out resultSimID) && int.TryParse(result, out value))
			{
				success = true;
				return value;
			}
			return 0;
		}

		/// <summary>
		/// The AI's guess of GetValueAsInt: a random value counts as the middle of its range.
		/// </summary>
		protected int AIGetValueAsInt(FSimAIWorld world, FSimTargetData parms, string valueString, out bool success)
		{
			int value;
			success = false;
			if (string.IsNullOrEmpty(valueString))
				return 0;
			if (int.TryParse(valueString, out value))
			{
				success = true;
				return value;
			}

			int min, max;
			if (ParseRandom(valueString, out min, out max))
			{
				success = true;
				return (min + max) / 2;
			}

			string result;
			if (parms != null && parms.AIGetResult(world, valueString, out result) && int.TryParse(result, out value))
			{
				success = true;
				return value;
			}
			return 0;
		}

		static bool ParseRandom(string valueString, out int min, out int max)
		{
			min = max = 0;
			string[] parts = valueString.Split('.');
			return parts.Length == 3 && parts[0] == "Random" && int.TryParse(parts[1], out min) && int.TryParse(parts[2], out max);
		}

		/// <summary>
		/// Reads a tile: "x,z" as it stands, or a result or property that resolves to one;
		/// FPoint2.invalid when neither does.
		/// </summary>
		protected FPoint2 GetValueAsFPoint2(FSimWorld simWorld, FSimTargetData parms, string valueString, out bool success)
		{
			FPoint2 point;
			success = FPoint2.TryParse(valueString, out point);
			if (success)
				return point;

			string result;
			FSimID resultSimID;
			if (parms != null && parms.GetResult(simWorld, valueString, FSimID.Invalid, out result, out resultSimID))
				success = FPoint2.TryParse(result, out point);
			return point;
		}

		protected FPoint2 AIGetValueAsFPoint2(FSimAIWorld world, FSimTargetData parms, string valueString, out bool success)
		{
			FPoint2 point;
			success = FPoint2.TryParse(valueString, out point);
			if (success)
				return point;

			string result;
			if (parms != null && parms.AIGetResult(world, valueString, out result))
				success = FPoint2.TryParse(result, out point);
			return point;
		}

		/// <summary>
		/// The AI's form of an Op applied to a value; dividing by 0 leaves the value as it was.
		/// </summary>
		public static int AIApplyOp(int initialValue, int value, Ops op)
		{
			switch (op)
			{
				case Ops.Set: return value;
				case Ops.Add: return initialValue + value;
				case Ops.Multiply: return initialValue * value;
				case Ops.Divide: return value == 0 ? initialValue : initialValue / value;
			}
			return initialValue;
		}

		/// <summary>
		/// Whether a change to unit sends its change events. The target data says so, except
		/// that while a unit is being summoned (its OnSummon spells run without change events)
		/// only the summoned unit itself stays quiet.
		/// </summary>
		protected bool ShouldSummonSensitiveChangeEventsBeSent(FSimUnit unit, FSimTargetData parms)
		{
			if (parms.SendChangeEvents)
				return true;
			return unit == null || unit.SimID != parms.OnSummonUnitRestrictions;
		}

		// -------- reaching recipients --------

		/// <summary>
		/// An effect that applies once and is never unapplied acts at once; any other is kept as
		/// an effect instance on its recipient.
		/// </summary>
		protected bool NeedsInstance()
		{
			bool appliesOnce = ApplyType == ApplyTypes.None || ApplyType == ApplyTypes.Once;
			return !appliesOnce || UnapplyType != ApplyTypes.None;
		}

		/// <summary>
		/// Once and Persist apply when the effect arrives; the turn-phase types wait for their
		/// phase.
		/// </summary>
		protected bool AppliesOnArrival()
		{
			return ApplyType == ApplyTypes.None || ApplyType == ApplyTypes.Once || ApplyType == ApplyTypes.Persist;
		}

		protected bool AddInstance(FSimThing thing, FSimEffectInstance sei, FSimTargetData parms, out int effectInstanceID)
		{
			sei.Init(thing.GetNextEffectInstanceID(), this, parms);
			effectInstanceID = sei.ID;
			bool result = true;
			if (AppliesOnArrival())
				result = sei.Apply();
			thing.AddEffectInstance(sei);
			return result;
		}

		public virtual bool AddToUnit(FSimUnit unit, FSimTargetData parms, out int effectInstanceID)
		{
			effectInstanceID = -1;
			if (unit == null)
				return false;
			if (!NeedsInstance())
				return ApplyUnit(unit, null, parms);
			var sei = new FSimEffectInstanceUnit();
			sei.Unit = unit;
			return AddInstance(unit, sei, parms, out effectInstanceID);
		}

		public virtual bool AddToPlayer(FSimPlayer player, FSimTargetData parms)
		{
			if (player == null)
				return false;
			if (!NeedsInstance())
				return ApplyPlayer(player, null, parms);
			var sei = new FSimEffectInstancePlayer();
			sei.Player = player;
			int id;
			return AddInstance(player, sei, parms, out id);
		}

		public virtual bool AddToCard(FSimCard card, FSimTargetData parms)
		{
			if (card == null)
				return false;
			if (!NeedsInstance())
				return ApplyCard(card, null, parms);
			var sei = new FSimEffectInstanceCard();
			sei.Card = card;
			int id;
			return AddInstance(card, sei, parms, out id);
		}

		public virtual bool AddToWorld(FSimWorld world, FSimTargetData parms)
		{
			return world != null && ApplyWorld(world, parms);
		}

		public virtual bool AddToTile(FPoint2 tile, FSimPlayer player, FSimTargetData parms)
		{
			return ApplyTile(tile, player, parms);
		}

		public virtual bool CanApply(FSimUnit unit, FSimTargetData parms) { return unit != null; }
		public virtual bool CanApply(FSimPlayer player, FSimTargetData parms) { return player != null; }
		public virtual bool CanApply(FSimCard card, FSimTargetData parms) { return card != null; }
		public virtual bool CanApply(FSimWorld world, FSimTargetData parms) { return world != null; }
		public virtual bool CanApply(FPoint2 tile, FSimPlayer player, FSimTargetData parms) { return true; }

		// -------- what each effect does (an effect overrides those of the recipients it takes) --------
		public virtual bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) { return false; }
		public virtual bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms) { return false; }
		public virtual bool ApplyCard(FSimCard card, FSimEffectInstance sei, FSimTargetData parms) { return false; }
		public virtual bool ApplyWorld(FSimWorld world, FSimTargetData parms) { return false; }
		public virtual bool ApplyTile(FPoint2 tile, FSimPlayer player, FSimTargetData parms) { return false; }

		// -------- the AI's prediction on its copy of the board --------
		public virtual bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) { return false; }
		public virtual bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms) { return false; }
		public virtual bool AIApplyCard(FSimAICard card, FSimAIWorld world, FSimTargetData parms) { return false; }
		public virtual bool AIApplyWorld(FSimAIWorld world, FSimTargetData parms) { return false; }
		public virtual bool AIApplyTile(FPoint2 tile, FSimAIWorld world, FSimTargetData parms) { return false; }
		/// <summary>Whether the AI can foresee the effect's result.</summary>
		public virtual bool AIPredictable() { return false; }
		/// <summary>Whether the AI may leave out an effect it can't foresee.</summary>
		public virtual bool AIIgnorable() { return false; }

		// -------- what the client and the AI read about an effect --------
		public virtual string GetDisplayString(FSimTargetData parms, out string propertyName)
		{
			propertyName = "";
			return "";
		}
		public virtual string GetDamageString(FSimPlayer player) { return ""; }
		public virtual string GetSummonProtoUnit() { return null; }
		public virtual string GetEquipProtoGear() { return null; }
		public virtual int GetPopCount() { return 0; }
		public virtual bool GetDoesStun() { return false; }
		public virtual bool GetDoesRoot() { return false; }
		public virtual bool GetDoesRend() { return false; }
		public virtual bool GetDoesPoison() { return false; }
		public virtual bool GetDoesHeal() { return false; }
		public virtual bool GetDoesDamage() { return false; }
		public virtual bool GetDoesConvertKO() { return false; }
	}
}
