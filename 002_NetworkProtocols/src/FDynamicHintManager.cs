using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Owns the in-game tutorial hints of one vis world. Every update it asks each hint whether it
/// wants to show (Evaluate) and queues it on the vis world page, and drops queued hints that are
/// no longer valid. Gameplay code arms hints by message name (SignalHintsMessage), which calls the
/// TriggerHint method of every hint registered under that name whose parameters fit the message.
/// </summary>
public class FDynamicHintManager
{
	public enum HintLevel
	{
		Regular,
		ShowImmediately,
	}

	/// <summary>
	/// Regular hints are queued at most once per this many sim steps.
	/// </summary>
	public const int cHintBandwidthSteps = 2;

	protected FVisWorld mVisWorld;
	protected List<FDynamicHint> mHints = new List<FDynamicHint>();
	protected Dictionary<string, List<FDynamicHint>> mHintsByMessage = new Dictionary<string, List<FDynamicHint>>();
	protected FDynamicHint_ManualHint mManualHint;
	protected float mManualHintDelay = -1.0f;
	protected int mLastQueuedSimStep = -1;

	public List<FDynamicHint> Hints { get { return mHints; } }

	public void Init(FVisWorld visWorld)
	{
		mVisWorld = visWorld;
		mHints.Clear();
		mHintsByMessage.Clear();

		Add(new FDynamicHint_EndTurnButton("EndTurnButton", "EndTurnButton", visWorld), "EndTurnButton");
		Add(new FDynamicHint_SummonExpansion("SummonExpansion", "SummonExpansion", visWorld), "SummonColumnsUnlocked");
		Add(new FDynamicHint_AvoidRevenge("AvoidRevenge", "AvoidRevenge", visWorld), "AvoidRevenge");
		Add(new FDynamicHint_NoAP("NoAP", "NoAP", visWorld), "NoActionPoints");
		Add(new FDynamicHint_SummonSickness("SummonSickness", "SummonSickness", visWorld), "NoActionPoints");
		Add(new FDynamicHint_TooCloseToAttack("TooCloseToAttack", "TooCloseToAttack", visWorld), "TooCloseToAttack");
		Add(new FDynamicHint_PopCappedTriesSummon("PopCapped", "PopCapped", visWorld), "PopCapped");
		Add(new FDynamicHint_GearType("GearType", "GearType", visWorld), "GearTypeMismatch");
		Add(new FDynamicHint_ChainAttacks("ChainAttacks", "ChainAttacks", visWorld), "ChainAttacks");
		Add(new FDynamicHint_ManaCappedHasUnit("ManaCappedHasUnit", "ManaCappedHasUnit", visWorld), null);
		Add(new FDynamicHint_AttackCrystals("AttackCrystals", "AttackCrystals", visWorld), null);
		Add(new FDynamicHint_ReviveHero("ReviveHero", "ReviveHero", visWorld), null);
		Add(new FDynamicHint_Discard("Discard", "Discard", visWorld), null);
		Add(new FDynamicHint_ArmorRegen("ArmorRegen", "ArmorRegen", visWorld), null);
		Add(new FDynamicHint_AttackArmor("AttackArmor", "AttackArmor", visWorld), null);
		Add(new FDynamicHint_ChainViaEnvObj("ChainViaEnvObj", "ChainViaEnvObj", visWorld), null);
		Add(new FDynamicHint_CurePoison("CurePoison", "CurePoison", visWorld), null);
		Add(new FDynamicHint_FirstPlayerMana("FirstPlayerMana", "FirstPlayerMana", visWorld), null);
		Add(new FDynamicHint_InactiveUnitsWithAP("InactiveUnitsWithAP", "InactiveUnitsWithAP", visWorld), null);
		Add(new FDynamicHint_InactiveWithSummonableCards("InactiveWithSummonableCards", "InactiveWithSummonableCards", visWorld), null);
		Add(new FDynamicHint_ManaRollover("ManaRollover", "ManaRollover", visWorld), null);
		Add(new FDynamicHint_Overtime("Overtime", "Overtime", visWorld), null);
		Add(new FDynamicHint_Poison("Poison", "Poison", visWorld), null);
		Add(new FDynamicHint_PoisonArmor("PoisonArmor", "PoisonArmor", visWorld), null);
		Add(new FDynamicHint_RestoreAP("RestoreAP", "RestoreAP", visWorld), null);
		Add(new FDynamicHint_Revenge("Revenge", "Revenge", visWorld), null);
		Add(new FDynamicHint_SaveMana("SaveMana", "SaveMana", visWorld), null);
		Add(new FDynamicHint_StompBody("StompBody", "StompBody", visWorld), null);
		Add(new FDynamicHint_SummonAttack("SummonAttack", "SummonAttack", visWorld), null);
		Add(new FDynamicHint_TurnTimer("TurnTimer", "TurnTimer", visWorld), null);
		Add(new FDynamicHint_WasteMana("WasteMana", "WasteMana", visWorld), null);
		Add(new FDynamicHint_WeaponClass("WeaponClass", "WeaponClass", visWorld), null);

		mManualHint = new FDynamicHint_ManualHint("ManualHint", "ManualHint", visWorld, false, true, HintLevel.ShowImmediately);
		mHints.Add(mManualHint);
	}

	protected void Add(FDynamicHint hint, string message)
	{
		mHints.Add(hint);
		if (string.IsNullOrEmpty(message))
		{
			return;
		}
		List<FDynamicHint> list;
		if (!mHintsByMessage.TryGetValue(message, out list))
		{
			list = new List<FDynamicHint>();
			mHintsByMessage[message] = list;
		}
		list.Add(hint);
	}

	public FDynamicHint GetHint(string name)
	{
		return mHints.Find(h => h.Name == name);
	}

	/// <summary>
	/// Arms the hints registered under the message; the arguments are passed on to their
	/// TriggerHint.
	/// </summary>
	public void SignalHintsMessage(string message, params object[] args)
	{
		List<FDynamicHint> list;
		if (!mHintsByMessage.TryGetValue(message, out list))
		{
			return;
		}
		if (args == null)
		{
			args = new object[0];
		}
		foreach (FDynamicHint hint in list)
		{
			foreach (MethodInfo method in hint.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name != "TriggerHint")
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != args.Length)
				{
					continue;
				}
				bool fits = true;
				for (int i = 0; i < parameters.Length && fits; i++)
				{
					fits = args[i] == null || parameters[i].ParameterType.IsInstanceOfType(args[i]);
				}
				if (fits)
				{
					method.Invoke(hint, args);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Shows a hint given by text (a vis effect in a level script), after the delay.
	/// </summary>
	public void ForceTriggerHint(string title, string body, string avatar, float delay)
	{
		mManualHint.SetData(title, body, avatar);
		mManualHintDelay = Math.Max(delay, 0.0f);
	}

	public void NotifyDialogAddedToStage(string hintName)
	{
		FDynamicHint hint = GetHint(hintName);
		if (hint != null)
		{
			hint.OnStage = true;
		}
	}

	/// <summary>
	/// The hint's dialog was read and closed: it is off stage and starts over.
	/// </summary>
	public void NotifyDialogClosedSuccessfully(string hintName)
	{
		FDynamicHint hint = GetHint(hintName);
		if (hint != null)
		{
			hint.OnStage = false;
			hint.Clear();
		}
	}

	public void Update()
	{
		if (mVisWorld == null || mVisWorld.SimWorld == null || mVisWorld.PageVisWorld == null)
		{
			return;
		}
		FPageVisWorld page = mVisWorld.PageVisWorld;

		if (mManualHintDelay >= 0.0f)
		{
			mManualHintDelay -= UnityEngine.Time.deltaTime;
			if (mManualHintDelay < 0.0f)
			{
				page.QueueHint(mManualHint);
			}
		}

		// Queued hints that no longer hold are dropped.
		for (int i = page.QueuedHints.Count - 1; i >= 0; i--)
		{
			FDynamicHint queued = page.QueuedHints[i];
			if (queued != mManualHint && !queued.Validate())
			{
				page.RemoveHintFromQueue(queued);
				queued.Clear();
			}
		}

		int step = mVisWorld.SimWorld.StepNumber;
		foreach (FDynamicHint hint in mHints)
		{
			if (hint == mManualHint)
			{
				continue;
			}
			bool wants = hint.Evaluate();
			hint.IncrementUpdateCounts();
			if (!wants)
			{
				continue;
			}
			bool bandwidth = hint.IgnoreHintBandwidthCheck || hint.HintLevel == HintLevel.ShowImmediately
				|| mLastQueuedSimStep < 0 || step - mLastQueuedSimStep >= cHintBandwidthSteps;
			if (!bandwidth || !page.QueueHint(hint))
			{
				hint.NotifyFailedToQueue();
				continue;
			}
			if (!hint.Validate())
			{
				page.RemoveHintFromQueue(hint);
				hint.NotifyFailedToQueue();
				continue;
			}
			mLastQueuedSimStep = step;
		}
	}
}
