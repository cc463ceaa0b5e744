/*
 * Defines one gear prototype: a tag set, seven optional event spells (equip, enrage, damage taken,
 * damage dealt, KO, turn start, turn end), an ordered list of ordinary spells, client info and an
 * Execute flag. A prototype starts either empty through Init or as a DeepCopy of a parent, and
 * LoadXml then applies the element's attributes and children on top, so children can add, reload,
 * remove or clear what was inherited. LoadXml registers the gear's Name as a new base tag with
 * FSimTagManager and rejects a Name that is already a tag. The remaining methods answer tag,
 * spell, range and damage queries against that loaded state.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
	public class FSimProtoGear
	{
		public int					ID { get; protected set; }
		public string				Name { get; protected set; }
		public int					BaseTagID { get; protected set; }
		/// <summary>
		/// Stays -1 (set by Init) when there is no parent; the manager sets it to the parent's
		/// BaseTagID after copying, and Dump tests it with &lt; 0.
		/// </summary>
		public int					ParentTagID { get; set; }
		/// <summary>
		/// Set by ParseTagNode from a Tag child marked Excludes, so the last such child in document
		/// order wins.
		/// </summary>
		public int					ExcludesTagID { get; set; }
		public HashSet<int>			Tags { get { return mTags; } }
		public FSimSpell			EquipSpell { get; protected set; }
		public FSimSpell			EnrageSpell { get; protected set; }
		public FSimSpell			DamageTakenSpell { get; protected set; }
		public FSimSpell			DamageDealtSpell { get; protected set; }
		public FSimSpell			KOSpell { get; protected set; }
		public FSimSpell			TurnStartSpell { get; protected set; }
		public FSimSpell			TurnEndSpell { get; protected set; }
		public List<FSimSpell>		Spells { get { return mSpells; } }
		public FSimProtoGearClientInfo	ClientInfo { get; set; }
		public bool					Execute { get; set; }

		protected HashSet<int>				mTags = new HashSet<int>();
		protected List<FSimSpell>			mSpells = new List<FSimSpell>();

		public FSimProtoGear()
		{
		}

		public void					Dump(string indention, string indent, Action<string> log)
		{
			// Excludes is only printed for gears that have a parent; a parent-less gear logs
			// NoParent instead.
			if (ParentTagID < 0)
			{
				log(indention + "Name=" + Name + ", ID=" + ID + ", NoParent.");
			}
			else
			{
				log(indention + "Name=" + Name + ", ID=" + ID + ", Parent=" + FSimTagManager.GetTagName(ParentTagID) + ", Excludes=" + FSimTagManager.GetTagName(ExcludesTagID) + ".");
			}

			// Tag names come out in HashSet enumeration order, which is not sorted.
			string tagString = "";
			foreach (int tagID in mTags)
			{
				if (tagString.Length > 0)
				{
					tagString += ", ";
				}
				tagString += FSimTagManager.GetTagName(tagID);
			}
			log(indention + indent + "Tags: " + tagString);

			// Only the equip slot logs its absence; the other empty event slots are skipped
			// without output.
			if (EquipSpell == null)
			{
				log(indention + indent + "No Equip Spell.");
			}
			else
			{
				log(indention + indent + "Equip Spell:");
				EquipSpell.Dump(indention + indent + indent, indent, log);
			}

			if (EnrageSpell != null)
			{
				log(indention + indent + "Enrage Spell:");
				EnrageSpell.Dump(indention + indent + indent, indent, log);
			}

			if (DamageTakenSpell != null)
			{
				log(indention + indent + "Damage Taken Spell:");
				DamageTakenSpell.Dump(indention + indent + indent, indent, log);
			}

			if (DamageDealtSpell != null)
			{
				log(indention + indent + "Damage Dealt Spell:");
				DamageDealtSpell.Dump(indention + indent + indent, indent, log);
			}

			if (KOSpell != null)
			{
				log(indention + indent + "KO Spell:");
				KOSpell.Dump(indention + indent + indent, indent, log);
			}

			if (TurnStartSpell != null)
			{
				log(indention + indent + "TurnStart Spell:");
				TurnStartSpell.Dump(indention + indent + indent, indent, log);
			}

			if (TurnEndSpell != null)
			{
				log(indention + indent + "TurnEnd Spell:");
				TurnEndSpell.Dump(indention + indent + indent, indent, log);
			}

            if (mSpells.Count <= 0)
            {
                log(indention + indent + "No Spells.");
            }
            else
            {
                log(indention + indent + mSpells.Count + " Spells:");
                for (int i = 0; i < mSpells.Count; i++)
                {
                    mSpells[i].Dump(indention + indent + indent, indent, log);
                }
            }
    
            if (Execute)
            {
                log(indention + indent + "Executes");
            }
        }

		/// <summary>
		/// Resets everything except ClientInfo to the empty state, with -1 meaning "no tag"; it
		/// always returns true.
		/// </summary>
		public bool					Init(int id)
		{
			ID = id;
			Name = "";
			BaseTagID = -1;
			ParentTagID = -1;
			ExcludesTagID = -1;
			mTags.Clear();
			EquipSpell = null;
			EnrageSpell = null;
			DamageDealtSpell = null;
			DamageTakenSpell = null;
			KOSpell = null;
			TurnStartSpell = null;
			TurnEndSpell = null;

			mSpells.Clear();
			Execute = false;
			return true;
		}

		/// <summary>
		/// Builds a fresh object instead of cloning this one, so the new ID and prefixed name can
		/// be set directly, for example prefix "A_" on "Sword" gives "A_Sword". Each present spell
		/// and ClientInfo is passed through its own DeepCopy rather than shared by reference.
		/// </summary>
		public FSimProtoGear		DeepCopy(int newID, string namePrefix)
		{
			FSimProtoGear result = new FSimProtoGear();
			result.ID = newID;
			result.Name = namePrefix + Name;
			result.BaseTagID = BaseTagID;
			result.ParentTagID = ParentTagID;
			result.ExcludesTagID = ExcludesTagID;

			// The copied tags include the parent's own base tag, so IsTag on the parent's name is
			// true for the child too.
			foreach (int tag in mTags)
			{
				result.mTags.Add(tag);
			}

			if (EquipSpell != null)
			{
				result.EquipSpell = EquipSpell.DeepCopy();
			}
			else
			{
				result.EquipSpell = null;
			}

			if (EnrageSpell != null)
			{
				result.EnrageSpell = EnrageSpell.DeepCopy();
			}
			else
			{
				result.EnrageSpell = null;
			}

			if (DamageTakenSpell != null)
			{
				result.DamageTakenSpell = DamageTakenSpell.DeepCopy();
			}
			else
			{
				result.DamageTakenSpell = null;
			}

			if (DamageDealtSpell != null)
			{
				result.DamageDealtSpell = DamageDealtSpell.DeepCopy();
			}
			else
			{
				result.DamageDealtSpell = null;
			}

			if (KOSpell != null)
			{
				result.KOSpell = KOSpell.DeepCopy();
			}
			else
			{
				result.KOSpell = null;
			}

			if (TurnStartSpell != null)
			{
				result.TurnStartSpell = TurnStartSpell.DeepCopy();
			}
			else
			{
				result.TurnStartSpell = null;
			}

			if (TurnEndSpell != null)
			{
				result.TurnEndSpell = TurnEndSpell.DeepCopy();
			}
			else
			{
				result.TurnEndSpell = null;
			}

			// List order is kept, so spell indices used by GetMinimumRange and GetMaximumRange
			// match the parent's.
			for (int i = 0; i < mSpells.Count; ++i)
			{
				result.mSpells.Add(mSpells[i].DeepCopy());
			}

			if (ClientInfo != null)
			{
				result.ClientInfo = ClientInfo.DeepCopy();
			}

			result.Execute = Execute;

			return result;
		}

		public bool					LoadXml(XmlElement root, string namePrefix)
		{
			// Both attributes default to the current values, so a copied child keeps the inherited
			// name and flag when they are absent. With no Name attribute the name stays the
			// parent's, whose base tag already exists, so the check below fails the load.
			Name = namePrefix + root.GetAttrib<string>("Name", Name);
			Execute = root.GetAttrib<bool>("Execute", Execute);
			// Excludes will be loaded as a tag child node.

			// See if the name already has a BaseTagID.
			if (FSimTagManager.GetTagID(Name) >= 0)
			{
				FSim.Error("FSimProtoGear::LoadXml: Error, BaseTag of '" + Name + "' is already defined.");
				return false;
			}

			// Every gear carries its own base tag plus AllTagID, so queries for the all tag match
			// any loaded gear.
			BaseTagID = FSimTagManager.GetOrCreateTagID(Name);
			mTags.Add(BaseTagID);
			mTags.Add(FSimTagManager.AllTagID);

			// Spell load failures are collected here so the remaining children still load, but KO,
			// TurnStart and TurnEnd failures return false straight away instead.
			bool success = true;

			// Children are applied in document order, so a Clear element placed after a slot
			// element empties it, while one placed before lets it be rebuilt.
			foreach (XmlNode childNode in root.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element)
				{
					XmlElement childElement = childNode as XmlElement;
					if (childElement.Name == "Tag")
					{
						ParseTagNode(childElement);
					}
					else if (childElement.Name == "Spell")
					{
						// Spells are matched by their Name attribute; a matching inherited spell
						// is reloaded in place, and otherwise a new one is appended.
						FSimSpell spell = GetSpell(childElement.GetAttrib<string>("Name"));
						// Removing a spell that is not present only warns and does not affect
						// success.
						if (childElement.GetAttrib<bool>("Remove", false))
						{
							if (spell == null)
							{
								FSim.Warning("FSimProtoGear::LoadXml: Trying to remove spell '" + childElement.GetAttrib<string>("Name") + "', but it does not exist.");
							}
							else
							{
								mSpells.Remove(spell);
							}
						}
						else
						{
							bool createdIt = false;
							if (spell == null)
							{
								createdIt = true;
								spell = new FSimSpell();
							}
							// List spells get an empty final argument, whereas event-slot spells
							// below get Name plus a suffix such as ".Equip".
							if (!spell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Gear, ""))
							{
								FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for Spell.");
								success = false;
							}

							// A newly created spell is appended even when its LoadXml returned
							// false.
							if (createdIt)
							{
								mSpells.Add(spell);
							}

							// Find any target effect without a spell pointer.
							for (int i = 0; i < spell.Effects.Count; ++i)
							{
								// Null entries are skipped, and effects that already reference a
								// spell keep that reference.
								FSimEffect effect = spell.Effects[i];
								if (effect != null)
								{
									if (effect.Spell == null)
									{
										effect.Spell = spell;
									}
								}
							}
						}
					}
					else if (childElement.Name == "ClearEquipSpell")
					{
						// Nulling the slot makes a later EquipSpell element build a fresh spell
						// instead of reloading the inherited one.
						EquipSpell = null;
					}
					else if (childElement.Name == "EquipSpell")
					{
						// An inherited equip spell is reloaded in place rather than replaced.
						if (EquipSpell == null)
						{
							EquipSpell = new FSimSpell();
						}
						if (!EquipSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Gear, Name + ".Equip"))
						{
							FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for equip spell.");
							success = false;
						}
					}
					else if (childElement.Name == "ClearEnrageSpell")
					{
						EnrageSpell = null;
					}
					else if (childElement.Name == "EnrageSpell")
					{
						if (EnrageSpell == null)
						{
							EnrageSpell = new FSimSpell();
						}
						if (!EnrageSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Gear, Name + ".Enrage"))
						{
							FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for enrage spell.");
							success = false;
						}
					}
					else if (childElement.Name == "ClearDamageTakenSpell")
					{
						DamageTakenSpell = null;
					}
					else if (childElement.Name == "DamageTakenSpell")
					{
						if (DamageTakenSpell == null)
						{
							DamageTakenSpell = new FSimSpell();
						}
						if (!DamageTakenSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Gear, Name + ".DamageTaken"))
						{
							FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for damage taken spell.");
							success = false;
						}
					}
					else if (childElement.Name == "ClearDamageDealtSpell")
					{
						DamageDealtSpell = null;
					}
					else if (childElement.Name == "DamageDealtSpell")
					{
						if (DamageDealtSpell == null)
						{
							DamageDealtSpell = new FSimSpell();
						}
						if (!DamageDealtSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Gear, Name + ".DamageDealt"))
						{
							FSim.Error("FSimProtoGear::LoadXml: Error loading Xml for damage dealt spell.");
							success = false;
						}
					}
					else if (childElement.Name == "KOSpell")
					{
						if (KOSpell == null)
						{
							KOSpell = new FSimSpell();
						}
						// KO, TurnStart and TurnEnd load with OwnerTypes.Unit, while the slots
						// above use OwnerTypes.Gear.
						if (!KOSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Unit, Name + ".KO"))
						{
							FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for KO spell.");
							return false;
						}
					}
					else if (childElement.Name == "ClearKOSpell")
					{
						KOSpell = null;
					}
					else if (childElement.Name == "TurnStartSpell")
					{
						if (TurnStartSpell == null)
						{
							TurnStartSpell = new FSimSpell();
						}
						if (!TurnStartSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Unit, Name + ".TurnStart"))
						{
							FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for turn start spell.");
							return false;
						}
					}
					else if (childElement.Name == "ClearTurnStartSpell")
					{
						TurnStartSpell = null;
					}
					else if (childElement.Name == "TurnEndSpell")
					{
						if (TurnEndSpell == null)
						{
							TurnEndSpell = new FSimSpell();
						}
						if (!TurnEndSpell.LoadXml(childElement, Name, FSimSpell.OwnerTypes.Unit, Name + ".TurnEnd"))
						{
							FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for turn end spell.");
							return false;
						}
					}
					else if (childElement.Name == "ClearTurnEndSpell")
					{
						TurnEndSpell = null;
					}
					else if (childElement.Name == "ClientInfo")
					{
						// Created on the first ClientInfo child; later ones load into the same
						// object.
						if (ClientInfo == null)
						{
							ClientInfo = new FSimProtoGearClientInfo();
						}
						ClientInfo.LoadXml(childElement);
					}
	            }
			}

			// Runs after all children so OwnerName holds the final Name, including any prefix. It
			// covers the equip, enrage, damage taken and damage dealt slots and the spell list,
			// not the KO, TurnStart or TurnEnd slots.
			if (EquipSpell != null)
			{
				EquipSpell.OwnerName = Name;
			}
			if (EnrageSpell != null)
			{
				EnrageSpell.OwnerName = Name;
			}
			if (DamageTakenSpell != null)
			{
				DamageTakenSpell.OwnerName = Name;
			}

			if (DamageDealtSpell != null)
			{
				DamageDealtSpell.OwnerName = Name;
			}
			for (int i = 0; i < mSpells.Count; ++i)
			{
				mSpells[i].OwnerName = Name;
			}

			return success;
		}

		/// <summary>
		/// Creates the tag if its name is unknown, then adds or removes it. The Excludes attribute
		/// is checked separately, so a removed tag can still become ExcludesTagID.
		/// </summary>
		protected void				ParseTagNode(XmlElement root)
		{
			string tagName = root.GetAttrib<string>("Name", "");
			int tagID = FSimTagManager.GetOrCreateTagID(tagName);

			bool remove = root.GetAttrib<bool>("Remove", false);
			if (remove)
			{
				mTags.Remove(tagID);
			}
			else
			{
				mTags.Add(tagID);
			}

			if (root.GetAttrib<bool>("Excludes", false))
			{
				ExcludesTagID = tagID;
			}
		}

		public bool					IsTag(int id)
		{
			return mTags.Contains(id);
		}

		/// <summary>
		/// Resolves the name through FSimTagManager and then tests membership using the resulting
		/// ID.
		/// </summary>
		public bool					IsTag(string tag)
		{
			int tagID = FSimTagManager.GetTagID(tag);

			return IsTag(tagID);
		}

		/// <summary>
		/// Linear search that returns the first spell with an equal Name, or null.
		/// </summary>
		public FSimSpell			GetSpell(string name)
		{
			for (int i = 0; i < mSpells.Count; ++i)
			{
				if (mSpells[i].Name == name)
				{
					return mSpells[i];
				}
			}

			return null;
		}

		/// <summary>
		/// An out-of-range index yields 0 instead of throwing, for example the -1 that
		/// GetDamageSpellIndex returns when no spell deals damage.
		/// </summary>
		public int					GetMinimumRange(int index)
		{
			if (index < 0 || index >= mSpells.Count)
			{
				return 0;
			}
			return mSpells[index].MinimumRange;
		}

		public int					GetMaximumRange(int index)
		{
			if (index < 0 || index >= mSpells.Count)
			{
				return 0;
			}
			return mSpells[index].MaximumRange;
		}

		public bool					GetDoesDamage()
		{
			for (int i = 0; i < mSpells.Count; ++i)
			{
				if (mSpells[i].GetDoesDamage())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same first-match scan as GetDoesDamage, so GetDoesDamage is true exactly when
		/// this returns 0 or more.
		/// </summary>
		public int					GetDamageSpellIndex()
		{
			for (int i = 0; i < mSpells.Count; ++i)
			{
				if (mSpells[i].GetDoesDamage())
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Only the equip spell is consulted; the list spells never contribute to this string.
		/// </summary>
		public string				GetDamageString(FSimPlayer simPlayer)
		{
			if (EquipSpell == null)
			{
				return "";
			}
			return EquipSpell.GetDamageString(simPlayer);
		}
	}
}
