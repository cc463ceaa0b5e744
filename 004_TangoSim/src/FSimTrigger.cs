/*
 * Models a scripted trigger: a named, tagged object with a state, a list of requirements and an
 * invoke spell loaded from XML. Invoke checks the state and requirements, builds an FSimTargetData
 * whose source is resolved from InvokeSource, finds targets and applies the spell. It then counts
 * the invocation and completes the trigger once InvokeLimit is reached. Complete is final, since
 * ChangeState refuses any later transition. Init must run before LoadXml so the defaults that XML
 * attributes fall back to are in place.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SaveVersion = BXPCoreUtil.SaveVersionAttribute;
using SaveMember = BXPCoreUtil.SaveMemberAttribute;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	[SaveVersion(0)]
	public class FSimTrigger : ISaveRef
	{
		protected FSimTriggerManager mTriggerManager;
		protected FSimSpell mInvokeSpell;

		public FSimTriggerManager TriggerManager
		{
			get { return mTriggerManager; }
		}
		
		public int ID { get; protected set; }

		public string Name { get; protected set; }

		[SaveEnum]
		public enum States
		{
			None = 0,
			Inactive,
			Active,
			Complete
		};
		public States State { get; protected set; }
		public bool IsInactive { get { return State == States.Inactive; } }
		public bool IsActive { get { return State == States.Active; } }
		public bool IsComplete { get { return State == States.Complete; } }

		public HashSet<int> Tags
		{
			get { return mTags; }
		}
		public List<FRequirement<FSimWorld>> Requirements
		{
			get { return mRequirements; }
		}
		protected HashSet<int> mTags = new HashSet<int>();
		/// <summary>
		/// CheckRequirements evaluates every requirement in this list; any failure blocks an Invoke
		/// that is not pre-authorized.
		/// </summary>
		protected List<FRequirement<FSimWorld>> mRequirements = new List<FRequirement<FSimWorld>>();
		public string InvokeSource { get; protected set; }
		/// <summary>
		/// Init sets InvokeLimit to 1; a negative limit means Invoke never completes the trigger.
		/// </summary>
		public int InvokeCount { get; protected set; }
		public int InvokeLimit { get; protected set; }

		public FSimTrigger()
		{
		}

		public override string ToString()
		{
			return Name + "(TriggerID:" + ID + ":State:" + State.ToString() + ")";
		}

		public void Init(FSimTriggerManager tm)
		{
			mTriggerManager = tm;
			ID = -1;
			Name = "";
			State = States.Active;
			mTags.Clear();
			mRequirements.Clear();
			InvokeSource = "World";
			mInvokeSpell = null;
			InvokeCount = 0;
			InvokeLimit = 1;
		}

		/// <summary>
		/// Call after Init. An invalid State attribute returns false at once, before any child
		/// element is read. A bad Require or InvokeSpell element only marks the result false, and
		/// loading continues. If several InvokeSpell elements appear, the last one replaces the
		/// earlier spells.
		/// </summary>
		public bool LoadXml(XmlElement root, int newID)
		{
			bool bSuccess = true;

			ID = newID;
			Name = root.GetAttrib("Name", Name);
			if (string.IsNullOrEmpty(Name))
			{
				// An unnamed trigger is named from its ID; for example, ID 4 gives "Trigger4".
				Name = "Trigger" + ID;
			}
			// Every loaded trigger carries the all-tag ID unless a Tag child removes it.
			mTags.Add(FSimTagManager.AllTagID);
			string sState = root.GetAttrib("State", "Active");
			States eState = States.None;
			if (!FEnum.TryParse(sState, ref eState))
			{
				FSim.Error("FSimTrigger::LoadXml: Error, invalid state '" + sState + "'.");
				return false;
			}
			State = eState;
			InvokeCount = 0;
			InvokeLimit = root.GetAttrib("InvokeLimit", InvokeLimit);

			foreach (XmlNode childNode in root.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element)
				{
					XmlElement childElement = childNode as XmlElement;
					if (childElement != null)
					{
						if (childNode.Name == "Require")
						{
							FRequirement<FSimWorld> req = FRequirement<FSimWorld>.CreateFromXml(
								childElement, FSim.LootTableManager);
							if (req == null)
							{
								bSuccess = false;
								continue;
							}
							mRequirements.Add(req);
						}
						else if (childNode.Name == "InvokeSpell")
						{
							InvokeSource = childElement.GetAttrib("Source", InvokeSource);
							mInvokeSpell = new FSimSpell();
							if (mInvokeSpell == null)
							{
								bSuccess = false;
								continue;
							}
							if (!mInvokeSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Trigger, Name + ".Invoke"))
							{
								bSuccess = false;
							}
						}
						if (childNode.Name == "Tag")
						{
							ParseTagNode(childElement);
						}
					}
				}
			}
			if (mInvokeSpell == null)
			{
				FSim.Warning("FSimTrigger::LoadXml: Warning, Trigger '" + Name + "' has no invoke spell.");
			}
			else
			{
				// Effects with no recipient tag are pointed at "World", the same default that Init
				// gives InvokeSource.
				mInvokeSpell.SetEmptyEffectRecipientTag("World");
			}
			return bSuccess;
		}
		
		/// <summary>
		/// Tag names become IDs through GetOrCreateTagID, so an unknown name is registered as a new
		/// ID rather than dropped.
		/// </summary>
		protected void ParseTagNode(XmlElement root)
		{
			string sTag = root.GetAttrib("Name", "");
			int tagID = FSimTagManager.GetOrCreateTagID(sTag);

			bool bRemove = root.GetAttrib("Remove", false);
			if (bRemove)
			{
				mTags.Remove(tagID);
			}
			else
			{
				mTags.Add(tagID);
			}
		}

		/// <summary>
		/// True when the invoke spell has a game-over effect that names this player by name and has
		/// the matching win flag.
		/// </summary>
		public bool IsGameOverTrigger(FSimPlayer referencePlayer, bool win)
		{
			if (mInvokeSpell == null)
			{
				return false;
			}
			if (referencePlayer == null)
			{
				return false;
			}
			for (int i = 0; i < mInvokeSpell.Effects.Count; ++i)
			{
				FSimEffectGameOver gameOverEffect = mInvokeSpell.Effects[i] as FSimEffectGameOver;
				if (gameOverEffect != null && 
					gameOverEffect.PlayerName == referencePlayer.Name &&
					gameOverEffect.Win == win)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsTag(int id)
		{
			return mTags.Contains(id);
		}

		public bool IsTag(string tag)
		{
			// Uses GetTagID rather than GetOrCreateTagID, so a query does not register new tag
			// names.
			int tagID = FSimTagManager.GetTagID(tag);
			return IsTag(tagID);
		}

		public void AddRequirement(FSimRequirement req)
		{
			if(mRequirements == null || req == null)
			{
				return;
			}
			mRequirements.Add(req);
		}

		/// <summary>
		/// Once the trigger is Complete, no transition is allowed and false is returned; from any
		/// other state, any state can be set.
		/// </summary>
		protected bool ChangeState(States newState)
		{
			if (IsComplete)
			{
				return false;
			}
			State = newState;
			return true;
		}

		public bool Activate()
		{
			return ChangeState(States.Active);
		}

		public bool Deactivate()
		{
			return ChangeState(States.Inactive);
		}

		public bool Complete()
		{
			return ChangeState(States.Complete);
		}

		public bool CanInvoke(FSimWorld simWorld)
		{
			if (State != States.Active)
			{
				return false;
			}
			if (!CheckRequirements(simWorld))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// preAuthorized skips CanInvoke, so neither the state nor the requirements are checked,
		/// even for a Complete trigger. The source is resolved from the InvokeSource tag path (for
		/// example "World"), and SpellKey is set to the trigger name. If FindTargets fails, nothing
		/// is applied and InvokeCount stays unchanged.
		/// </summary>
		public bool Invoke(FSimWorld simWorld, bool preAuthorized)
		{
			if (mInvokeSpell == null)
			{
				return false;
			}
			if (!preAuthorized && !CanInvoke(simWorld))
			{
				return false;
			}
			FSimTargetData td = new FSimTargetData();
			td.SourceID = td.GetSimpleLogicalSimID(simWorld, simWorld.Random, this.InvokeSource);
			td.SpellKey = this.Name;
			if(!mInvokeSpell.FindTargets(simWorld, simWorld.Random, td))
			{
				return false;
			}
			mInvokeSpell.Apply(simWorld, td, false);
			InvokeCount++;
			// With InvokeLimit 3, the third successful invoke completes the trigger; with -1, it
			// never does.
			if (InvokeLimit >= 0 && InvokeCount >= InvokeLimit)
			{
				Complete();
			}
			return true;
		}

		/// <summary>
		/// An empty requirement list passes; evaluation stops at the first failing requirement.
		/// </summary>
		public bool CheckRequirements(FSimWorld simWorld)
		{
			int numSimReqs = mRequirements.Count;
			for (int i = 0; i < numSimReqs; ++i)
			{
				bool pass = mRequirements[i].Evaluate(simWorld);
				if (!pass)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The manager, the requirements and the spell are written as references, the rest by
		/// value. LoadInternal reads them back in the same order.
		/// </summary>
		public void SaveInternal(FSavegameWriter writer)
		{
			FSaveRef.WriteRef<FSimTriggerManager>(writer, mTriggerManager);
			writer.Write(ID);
			writer.Write(Name);
			writer.WriteEnum<States>(State);
			writer.Write(mTags);
			FSaveRef.WriteRefList<FRequirement<FSimWorld>>(writer, mRequirements);
			writer.Write(InvokeSource);
			FSaveRef.WriteRef(writer, mInvokeSpell);
			writer.Write(InvokeCount);
			writer.Write(InvokeLimit);
		}

		public void LoadInternal(FSavegameReader reader)
		{
			mTriggerManager = FSaveRef.ReadRef<FSimTriggerManager>(reader);
			ID = reader.ReadInt();
			Name = reader.ReadString();
			State = reader.ReadEnum<States>(States.None);
			mTags = reader.ReadIntHashSet();
			mRequirements = FSaveRef.ReadRefList<FRequirement<FSimWorld>>(reader);
			InvokeSource = reader.ReadString();
			mInvokeSpell = FSaveRef.ReadRef<FSimSpell>(reader);
			InvokeCount = reader.ReadInt();
			InvokeLimit = reader.ReadInt();
		}
	}
}
