/*
 * Holds small AI helpers: a pool that reuses List<T> objects, a target-and-priority pair, and two
 * save-game records that describe scripted AI plays. FTempLists hands out a pooled list when it
 * has one and creates a new list otherwise. Callers give lists back through ReturnList, which
 * empties them before pooling. Both ISaveNonRef records write and read their fields in one fixed
 * order, so Save and Load must change together.
 */
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	public class FTempLists<T>
	{
		public List<T> GetList()
		{
			List<T> result = null;
			if (this.mLists.Count > 0)
			{
				// Takes the list from the end of the pool, so nothing has to shift. For example,
				// with three pooled lists, index 2 is handed out and two remain.
				result = this.mLists[this.mLists.Count - 1];
				this.mLists.RemoveAt(this.mLists.Count - 1);
			}
			else
				result = new List<T>();

			return result;
		}

		public void ReturnList(List<T> r)
		{
			// Clearing here means GetList only ever hands out empty lists. A list must not be
			// returned twice, because each call adds it to the pool again.
			r.Clear();
			this.mLists.Add(r);
		}

		protected List<List<T>> mLists = new List<List<T>>();
	}



	public class FSimPlayerAITargetPriority
	{
		public FSimID TargetID = FSimID.Invalid;
		public Fix64 Priority = Fix64.Zero;
	}

	[SaveVersion(0)]
	public class FSimAIPlayInstruction : ISaveNonRef
	{
		public string CardName;
		public int Offest;
		public int Frequency = 1;

		public FSimAIPlayInstruction()
		{
		}

		public FSimAIPlayInstruction(string name, int freq, int offset)
		{
			this.CardName = name;
			this.Frequency = freq;
			this.Offest = offset;
		}

		/// <summary>
		/// The field order (name, frequency, offset) must match Load.
		/// </summary>
		public void Save(FSavegameWriter writer)
		{
			writer.Write(this.CardName);
			writer.Write(this.Frequency);
			writer.Write(this.Offest);
		}

		public void Load(FSavegameReader reader)
		{
			this.CardName = reader.ReadString();
			this.Frequency = reader.ReadInt();
			this.Offest = reader.ReadInt();
		}
	}


	[SaveVersion(0)]
	public class FSimAITriggeredPlay : ISaveNonRef
	{
		[SaveEnum]
		public enum PlayType
		{
			None,

			Move,
			Attack,
			PlayCard
		}

		public PlayType Play;
		public string Name;
		public string TargetName;
		public FPoint2 TargetPosition = FPoint2.invalid;


		public FSimAITriggeredPlay()
		{
		}

		public bool LoadXML(XmlElement root)
		{
			if (root == null)
				return false;

			// The element's tag name, not an attribute, chooses the play type. An unrecognized tag
			// gives None.
			if (!FEnum.TryParse(root.Name, ref Play))
				this.Play = PlayType.None;

			// Each attribute keeps the field's current value when it is absent.
			this.Name = root.GetAttrib("Name", this.Name);
			this.TargetName = root.GetAttrib("Target", this.TargetName);
			this.TargetPosition = root.GetAttrib("Tile", this.TargetPosition);

			// Returns false for None, even though Name, TargetName and TargetPosition have already
			// been filled in.
			if (this.Play != PlayType.None)
				return true;

			return false;
		}


		public void Save(FSavegameWriter writer)
		{
			writer.WriteEnum(this.Play);
			writer.Write(this.Name);
			writer.Write(this.TargetName);
			writer.Write(this.TargetPosition);
		}

		public void Load(FSavegameReader reader)
		{
			this.Play = reader.ReadEnum(PlayType.None);
			this.Name = reader.ReadString();
			this.TargetName = reader.ReadString();
			this.TargetPosition = reader.ReadFPoint2();
		}

		public override string ToString()
		{
			return string.Format("FSimAITriggeredPlay {0} {1} {2} {3}", Play, Name, TargetName, TargetPosition);
		}
	}
}
