/*
 * Holds the template for one kind of unit: its base stats, tag IDs, triggered spells and starting
 * gear names, read from XML and copied under a new ID. The expected order is Init, which resets
 * every value to its default, then LoadXml. LoadXml reads each attribute with the current value as
 * its default and creates each spell slot only when it is still null. As a result, loading XML
 * into an object that already holds data, such as one returned by DeepCopy, changes only what the
 * XML names. Tags are kept as integer IDs issued by FSimTagManager, while gear is kept by name and
 * resolved through FSimProtoGearManager when it is queried.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
    /// <summary>
    /// FProtoUnit defines the original state of a type of unit.  The proto-unit
    /// provides a basis for an FSimUnit.
    /// </summary>
    public class FSimProtoUnit
    {
        /// <summary>
        /// Assigned only by Init and DeepCopy; LoadXml never touches it, so the ID chosen by the
        /// caller survives loading.
        /// </summary>
        public int ID { get; protected set; }

        /// <summary>
        /// Read from the Name attribute in LoadXml. It is reused as the base tag name, as the
        /// prefix of each spell identifier (for example "Archer.Summon"), as the prefix for inline
        /// proto-gear, and in the card name looked up by GetCost.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The tag ID that LoadXml creates from Name. It stays -1 after Init until a load succeeds
        /// past the name check.
        /// </summary>
        public int BaseTagID { get; protected set; }

        /// <summary>
        /// Unlike most fields here, this one has a public setter. Init resets it to -1, and Dump
        /// treats any negative value as having no parent.
        /// </summary>
        public int ParentTagID { get; set; }

        /// <summary>
        /// Returns the live set, not a copy, so adding or removing IDs through it changes this
        /// prototype and every later IsTag answer.
        /// </summary>
        public HashSet<int> Tags
        {
            get { return mTags; }
        }

        /// <summary>
        /// Ordered list of tag IDs whose Tag element carried ClassTag="true". It is the live list,
        /// so callers that edit it edit the prototype.
        /// </summary>
        public List<int> ClassTagIDs
        {
            get { return mClassTagIDs; }
        }

        /// <summary>
        /// Every stat below has a protected setter, so code outside this class and its subclasses
        /// can only read it; the values come from Init, LoadXml or DeepCopy.
        /// </summary>
        public bool ForceToWorld { get; protected set; }
        public int PopCount { get; protected set; }
        public bool Moveable { get; protected set; }
        public int MoveRange { get; protected set; }
        public bool Obstructs { get; protected set; }
        public bool Invulnerable { get; protected set; }
        public bool CanKO { get; protected set; }
        public bool CanBeStunned { get; protected set; }
        public bool CanBeRooted { get; protected set; }
        public bool CanBePoisoned { get; protected set; }
        public bool Execute { get; protected set; }
        public bool Veil { get; protected set; }
        public int TerrainLayer { get; protected set; }
        public int MaximumHitpoints { get; protected set; }
        public int MinimumRange { get; protected set; }
        public int MaximumRange { get; protected set; }
        public int BaseDamage { get; protected set; }
        public int BaseDamageArea { get; protected set; }
        public int BaseDefend { get; protected set; }
        public FSimWorld.AreaDamagePattern DamageAreaPattern { get; protected set; }
        public int PoisonUnitDamageMultiplier { get; protected set; }
        public int BaseHeal { get; protected set; }
        public int Armor { get; protected set; }
        /// <summary>
        /// Derived rather than stored: true only for a positive Armor, so zero and any negative
        /// value both count as having no armor.
        /// </summary>
        public bool HasArmor { get { return (Armor > 0); } }
        public int Shield { get; protected set; }
        public int BaseLeech { get; protected set; }
        public int ActionPoints { get; protected set; }
        public int SummonActionPoints { get; protected set; }
        public bool UsesAllActionPointsOnAttack { get; protected set; }
        public int Dodge { get; protected set; }
        public int Knockback { get; protected set; }
        public int Smash { get; protected set; }
        public int Pierce { get; protected set; }
        public int Critical { get; protected set; }
        public int Chain { get; protected set; }
        public int ChainDistance { get; protected set; }
        /// <summary>
        /// Init starts this at Fix64.MinusOne. LoadXml reads it through the GetAttrib overload for
        /// Fix64, keeping the current value when the attribute is absent.
        /// </summary>
        public Fix64 ChainAngle { get; protected set; }
        public bool Selectable { get; protected set; }

        /// <summary>
        /// Each spell slot is null when the unit has no such spell. LoadXml creates the spell on
        /// the first matching child element, and Dump and DeepCopy skip null slots.
        /// </summary>
        public FSimSpell SummonSpell { get; protected set; }
        public FSimSpell DeathSpell { get; protected set; }
        public FSimSpell KOSpell { get; protected set; }
        public FSimSpell AuraSpell { get; protected set; }
        public int AuraDistance { get; protected set; }
        public FSimSpell TurnStartSpell { get; protected set; }
        public FSimSpell TurnEndSpell { get; protected set; }
        public FSimSpell EnrageSpell { get; protected set; }
        /// <summary>
        /// A list rather than a single slot, because several consume-gear spells can coexist.
        /// LoadXml matches entries by the Name attribute, and Init and DeepCopy always leave a
        /// non-null list.
        /// </summary>
        public List<FSimSpell> ConsumeGearSpells { get; protected set; }
        public FSimSpell DamageTakenSpell { get; protected set; }
        public FSimSpell DamageDealtSpell { get; protected set; }
        public FSimSpell StompSpell { get; protected set; }
        public FSimSpell MovedThisTurnSpell { get; protected set; }

        /// <summary>
        /// This spell and the three below each pair with a list of tag names kept as strings, not
        /// IDs. LoadXml fills the list from the element's dot-separated Tags attribute.
        /// </summary>
        public FSimSpell UnitKODSpell { get; protected set; }
        /// <summary>
        /// Backing list for UnitKODSpellTags. The getter hands out this same instance, and Init
        /// clears it in place.
        /// </summary>
        protected List<string> mUnitKODSpellTags = new List<string>();
        public List<string> UnitKODSpellTags
        {
            get { return mUnitKODSpellTags; }
        }

        public FSimSpell UnitHealedSpell { get; protected set; }
        protected List<string> mUnitHealedSpellTags = new List<string>();
        public List<string> UnitHealedSpellTags
        {
            get { return mUnitHealedSpellTags; }
        }

        public FSimSpell UnitEquippedSpell { get; protected set; }
        protected List<string> mUnitEquippedSpellTags = new List<string>();
        public List<string> UnitEquippedSpellTags
        {
            get { return mUnitEquippedSpellTags; }
        }

        public FSimSpell UnitSummonedSpell { get; protected set; }
        protected List<string> mUnitSummonedSpellTags = new List<string>();
        public List<string> UnitSummonedSpellTags
        {
            get { return mUnitSummonedSpellTags; }
        }

        public FSimSpell TrapSpell { get; protected set; }
        /// <summary>
        /// Derived from the trap slot, so a unit counts as a trap exactly when a TrapSpell element
        /// was loaded or copied.
        /// </summary>
        public bool IsTrap { get { return (TrapSpell != null); } }
        public FSimSpell KillSpell { get; protected set; }
        /// <summary>
        /// Starting gear names in the order they were added. Gear and ProtoGear elements append to
        /// it, ClearGear empties it, and IsStartingGear and GetGearEffects read it.
        /// </summary>
        protected List<string> mGearNames = new List<string>();
        public List<string> GearNames
        {
            get { return mGearNames; }
        }

        public int Regen { get; protected set; }

        /// <summary>
        /// Public and filled by FSim.ProtoUnitClientInfoLoader at the end of LoadXml. DeepCopy
        /// copies it through its own DeepCopy only when it is non-null.
        /// </summary>
        public IClientInfo ClientInfo { get; set; }


        /// <summary>
        /// As a set, adding the same ID twice has no effect. Its iteration order is not specified,
        /// which sets the order of the names printed by Dump and returned by GetExplanationTags.
        /// </summary>
        protected HashSet<int> mTags = new HashSet<int>();
        protected List<int> mClassTagIDs = new List<int>();


        /// <summary>
        /// Leaves every member at its language default: ints zero, bools false, spells null and
        /// ConsumeGearSpells null. Call Init to get the game defaults before LoadXml.
        /// </summary>
        public FSimProtoUnit()
        {

        }

        /// <summary>
        /// Writes a readable description through the log callback. indention is the current prefix,
        /// and indent is added once for each nesting level, so nested spell dumps sit one level
        /// deeper than their heading.
        /// </summary>
        public void Dump(string indention, string indent, Action<string> log)
        {
            // A negative ParentTagID, as Init leaves it, prints NoParent instead of asking
            // FSimTagManager for a name.
            if (ParentTagID < 0)
            {
                log(indention + "Name=" + Name + ", ID=" + ID + ", NoParent.");
            }
            else
            {
                log(indention + "Name=" + Name + ", ID=" + ID + ", Parent=" + FSimTagManager.GetTagName(ParentTagID) + ".");
            }

            // Tag names are batched into lines of at most six: perLine counts the names in the
            // pending text and resets after each flush.
            string tagText = "";
            int perLine = 0;
            foreach (int tag in mTags)
            {
                if (perLine > 0)
                {
                    tagText += ", ";
                }
                tagText += FSimTagManager.GetTagName(tag);
                perLine++;
                // The flush fires when the count reaches 6. For example, eight tags produce one
                // line of six names and, after the loop, one line of two.
                if (perLine > 5)
                {
                    log(indention + indent + "Tags=" + tagText);
                    tagText = "";
                    perLine = 0;
                }
            }
            // Prints any partial batch left when the set size is not a multiple of six. An empty
            // tag set prints no Tags line at all.
            if (perLine > 0)
            {
                log(indention + indent + "Tags=" + tagText);
            }

            // These three lines cover only a subset of the stats. Flags such as Invulnerable or
            // the Dodge and Chain values are not printed.
            log(indention + indent + "PopCount=" + PopCount + ", MaxHP=" + MaximumHitpoints + ", MinRange=" + MinimumRange + ", MaxRange=" + MaximumRange);
            log(indention + indent + "BaseDamage=" + BaseDamage + ", BaseDamageArea=" + BaseDamageArea + " DamageAreaPattern=" + DamageAreaPattern + ", BaseHeal=" + BaseHeal + ", Armor=" + Armor + ", BaseDefend=" + BaseDefend);
            log(indention + indent + "ForceToWorld=" + ForceToWorld + ", Moveable=" + Moveable + ", MoveRange=" + MoveRange + ", PoisonUnitDamageMultiplier=" + PoisonUnitDamageMultiplier + ", Regen=" + Regen);

            // Each present spell gets a heading at one extra indent, then its own dump at two
            // extra indents. The indent is passed along so the spell can nest further.
            if (SummonSpell != null)
            {
                log(indention + indent + "Summon Spell:");
                SummonSpell.Dump(indention + indent + indent, indent, log);
            }
            if (DeathSpell != null)
            {
                log(indention + indent + "Death Spell:");
                DeathSpell.Dump(indention + indent + indent, indent, log);
            }
            if (KOSpell != null)
            {
                log(indention + indent + "KO Spell:");
                KOSpell.Dump(indention + indent + indent, indent, log);
            }
            if (AuraSpell != null)
            {
                // The aura heading also shows AuraDistance, which is stored here rather than on
                // the spell.
                log(indention + indent + "Aura Spell: Distance=" + AuraDistance);
                AuraSpell.Dump(indention + indent + indent, indent, log);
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
            if (EnrageSpell != null)
            {
                log(indention + indent + "Enrage Spell:");
                EnrageSpell.Dump(indention + indent + indent, indent, log);
            }
            // Only a null check guards this, and Init and DeepCopy always supply a list. The
            // heading therefore prints even when there are no consume-gear spells.
            if (ConsumeGearSpells != null)
            {
                log(indention + indent + "ConsumeGear Spells:");
                for (int i = 0; i < ConsumeGearSpells.Count; i++)
                {
                    ConsumeGearSpells[i].Dump(indention + indent + indent, indent, log);
                }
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
            if (StompSpell != null)
            {
                log(indention + indent + "Stomp Spell:");
                StompSpell.Dump(indention + indent + indent, indent, log);
            }
            if (MovedThisTurnSpell != null)
            {
                log(indention + indent + "MovedThisTurn Spell:");
                MovedThisTurnSpell.Dump(indention + indent + indent, indent, log);
            }
            if (UnitKODSpell != null)
            {
                log(indention + indent + "UnitKOD Spell:");
                UnitKODSpell.Dump(indention + indent + indent, indent, log);
            }
            if (UnitHealedSpell != null)
            {
                log(indention + indent + "UnitHealed Spell:");
                UnitHealedSpell.Dump(indention + indent + indent, indent, log);
            }
            if (UnitEquippedSpell != null)
            {
                log(indention + indent + "UnitEquipped Spell:");
                UnitEquippedSpell.Dump(indention + indent + indent, indent, log);
            }
            if (UnitSummonedSpell != null)
            {
                log(indention + indent + "UnitSummoned Spell:");
                UnitSummonedSpell.Dump(indention + indent + indent, indent, log);
            }
            if (TrapSpell != null)
            {
                log(indention + indent + "Trap Spell:");
                TrapSpell.Dump(indention + indent + indent, indent, log);
            }
            if (KillSpell != null)
            {
                log(indention + indent + "Kill Spell:");
                KillSpell.Dump(indention + indent + indent, indent, log);
            }

            // Gear names are printed at two extra indents with their list index, for example
            // "Gear[0]: Sword".
            for (int i = 0; i < mGearNames.Count; i++)
            {
                log(indention + indent + indent + "Gear[" + i + "]: " + mGearNames[i]);
            }
        }

        /// <summary>
        /// Resets every member to its starting value and assigns the given ID, so one instance can
        /// be reused. It always returns true.
        /// </summary>
        public bool Init(int id)
        {
            ID = id;

            Name = "";
            // -1 marks "no tag yet", matching the negative check that Dump applies to ParentTagID.
            BaseTagID = -1;
            ParentTagID = -1;
            mTags.Clear();
            mClassTagIDs.Clear();
            ForceToWorld = false;
            PopCount = 0;
            Moveable = false;
            MoveRange = 0;
            // Several flags default to true here, so a unit obstructs, can be KO'd and can be
            // stunned, rooted or poisoned unless its XML sets them false.
            Obstructs = true;
            Invulnerable = false;
            CanKO = true;
            CanBeStunned = true;
            CanBeRooted = true;
            CanBePoisoned = true;
            Execute = false;
            Veil = false;
            TerrainLayer = 0;
            MaximumHitpoints = 0;
            MinimumRange = 0;
            MaximumRange = 0;
            BaseDamage = 0;
            BaseDamageArea = 0;
            BaseDefend = 0;
            // Square is the area pattern used when the XML gives no DamageAreaPattern or gives one
            // that FEnum.TryParse rejects.
            DamageAreaPattern = FSimWorld.AreaDamagePattern.Square;
            // The multiplier, Chain and AuraDistance start at 1 rather than 0.
            PoisonUnitDamageMultiplier = 1;
            BaseHeal = 0;
            Armor = 0;
            Shield = 0;
            BaseLeech = 0;
            ActionPoints = 0;
            SummonActionPoints = 0;
            // Defaults to true, so the XML must set UsesAllActionPointsOnAttack="false" to turn it
            // off.
            UsesAllActionPointsOnAttack = true;
            Dodge = 0;
            Knockback = 0;
            Smash = 0;
            Pierce = 0;
            Critical = 0;
            Chain = 1;
            ChainDistance = 0;
            ChainAngle = Fix64.MinusOne;
            Selectable = true;
            SummonSpell = null;
            DeathSpell = null;
            KOSpell = null;
            AuraSpell = null;
            AuraDistance = 1;
            TurnStartSpell = null;
            TurnEndSpell = null;
            EnrageSpell = null;
            // Replaces the list instead of clearing it, so a list a caller fetched earlier keeps
            // its spells. LoadXml needs this non-null list when it searches ConsumeGearSpells.
            ConsumeGearSpells = new List<FSimSpell>();
            DamageTakenSpell = null;
            DamageDealtSpell = null;
            StompSpell = null;
            MovedThisTurnSpell = null;
            UnitKODSpell = null;
            // The tag-name lists are cleared in place, so references handed out by their getters
            // see the empty list.
            mUnitKODSpellTags.Clear();
            UnitHealedSpell = null;
            mUnitHealedSpellTags.Clear();
            UnitEquippedSpell = null;
            mUnitEquippedSpellTags.Clear();
            UnitSummonedSpell = null;
            mUnitSummonedSpellTags.Clear();
            TrapSpell = null;
            KillSpell = null;
            mGearNames.Clear();
            Regen = 0;

            return true;
        }

        /// <summary>
        /// Builds an independent prototype with newID. Every collection is refilled element by
        /// element and every spell is copied through FSimSpell.DeepCopy, so later edits or LoadXml
        /// calls on either object leave the other unchanged.
        /// </summary>
        public FSimProtoUnit DeepCopy(int newID)
        {
            FSimProtoUnit result = new FSimProtoUnit();
            result.ID = newID;

            result.Name = Name;
            result.BaseTagID = BaseTagID;
            // Adds to the fresh object's own set and list instead of assigning the references, so
            // the copy shares no tag collection with the source.
            foreach (int tag in mTags)
            {
                result.mTags.Add(tag);
            }
            foreach (int tag in mClassTagIDs)
            {
                result.mClassTagIDs.Add(tag);
            }
            result.ForceToWorld = ForceToWorld;
            result.PopCount = PopCount;
            result.Moveable = Moveable;
            result.MoveRange = MoveRange;
            result.Obstructs = Obstructs;
            result.Invulnerable = Invulnerable;
            result.CanKO = CanKO;
            result.CanBeStunned = CanBeStunned;
            result.CanBeRooted = CanBeRooted;
            result.CanBePoisoned = CanBePoisoned;
            result.Execute = Execute;
            result.Veil = Veil;
            result.TerrainLayer = TerrainLayer;
            result.MaximumHitpoints = MaximumHitpoints;
            result.MinimumRange = MinimumRange;
            result.MaximumRange = MaximumRange;
            result.BaseDamage = BaseDamage;
            result.BaseDamageArea = BaseDamageArea;
            result.BaseDefend = BaseDefend;
            result.DamageAreaPattern = DamageAreaPattern;
            result.PoisonUnitDamageMultiplier = PoisonUnitDamageMultiplier;
            result.BaseHeal = BaseHeal;
            result.Armor = Armor;
            result.Shield = Shield;
            result.BaseLeech = BaseLeech;
            result.ActionPoints = ActionPoints;
            result.SummonActionPoints = SummonActionPoints;
            result.UsesAllActionPointsOnAttack = UsesAllActionPointsOnAttack;
            result.Dodge = Dodge;
            result.Knockback = Knockback;
            result.Smash = Smash;
            result.Pierce = Pierce;
            result.Critical = Critical;
            result.Chain = Chain;
            result.ChainDistance = ChainDistance;
            result.ChainAngle = ChainAngle;
            result.Selectable = Selectable;
            result.Regen = Regen;

            // Each present spell slot gets its own copy. A null slot stays null, so IsTrap and the
            // Dump checks answer the same on the copy.
            if (SummonSpell != null)
            {
                result.SummonSpell = SummonSpell.DeepCopy();
            }
            else
            {
                result.SummonSpell = null;
            }
            if (DeathSpell != null)
            {
                result.DeathSpell = DeathSpell.DeepCopy();
            }
            else
            {
                result.DeathSpell = null;
            }
            if (KOSpell != null)
            {
                result.KOSpell = KOSpell.DeepCopy();
            }
            else
            {
                result.KOSpell = null;
            }
            if (AuraSpell != null)
            {
                result.AuraSpell = AuraSpell.DeepCopy();
            }
            else
            {
                result.AuraSpell = null;
            }
            // The aura distance is copied whether or not an aura spell exists.
            result.AuraDistance = AuraDistance;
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
            if (EnrageSpell != null)
            {
                result.EnrageSpell = EnrageSpell.DeepCopy();
            }
            else
            {
                result.EnrageSpell = null;
            }
            // Always gives the copy a fresh list, empty when the source list is null or empty, so
            // a later LoadXml on the copy can search it.
            result.ConsumeGearSpells = new List<FSimSpell>();
            if (ConsumeGearSpells != null)
            {
                for (int i = 0; i < ConsumeGearSpells.Count; i++)
                {
                    result.ConsumeGearSpells.Add(ConsumeGearSpells[i].DeepCopy());
                }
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
            if (StompSpell != null)
            {
                result.StompSpell = StompSpell.DeepCopy();
            }
            else
            {
                result.StompSpell = null;
            }
            // These slots have no else branch. The copy was just constructed, so a missing spell
            // leaves its slot at null anyway.
            if (MovedThisTurnSpell != null)
            {
                result.MovedThisTurnSpell = MovedThisTurnSpell.DeepCopy();
            }
            if (UnitKODSpell != null)
            {
                result.UnitKODSpell = UnitKODSpell.DeepCopy();
            }
            // Strings are immutable, so copying the references into a new list is enough to make
            // the list independent.
            for (int i = 0; i < mUnitKODSpellTags.Count; i++)
            {
                result.mUnitKODSpellTags.Add(mUnitKODSpellTags[i]);
            }
            if (UnitHealedSpell != null)
            {
                result.UnitHealedSpell = UnitHealedSpell.DeepCopy();
            }
            for (int i = 0; i < mUnitHealedSpellTags.Count; i++)
            {
                result.mUnitHealedSpellTags.Add(mUnitHealedSpellTags[i]);
            }
            if (UnitEquippedSpell != null)
            {
                result.UnitEquippedSpell = UnitEquippedSpell.DeepCopy();
            }
            for (int i = 0; i < mUnitEquippedSpellTags.Count; i++)
            {
                result.mUnitEquippedSpellTags.Add(mUnitEquippedSpellTags[i]);
            }
            if (UnitSummonedSpell != null)
            {
                result.UnitSummonedSpell = UnitSummonedSpell.DeepCopy();
            }
            for (int i = 0; i < mUnitSummonedSpellTags.Count; i++)
            {
                result.mUnitSummonedSpellTags.Add(mUnitSummonedSpellTags[i]);
            }
            if (TrapSpell != null)
            {
                result.TrapSpell = TrapSpell.DeepCopy();
            }
            else
            {
                result.TrapSpell = null;
            }
            if (KillSpell != null)
            {
                result.KillSpell = KillSpell.DeepCopy();
            }
            else
            {
                result.KillSpell = null;
            }
            for (int i = 0; i < mGearNames.Count; i++)
            {
                result.mGearNames.Add(mGearNames[i]);
            }
            // A null ClientInfo is left null on the copy. Otherwise the copy gets its own
            // ClientInfo from its DeepCopy.
            if (ClientInfo != null)
            {
                result.ClientInfo = ClientInfo.DeepCopy();
            }

            return result;
        }

        /// <summary>
        /// Reads one unit definition from the element's attributes and child elements into this
        /// object. It returns false, after reporting through FSim.Error, on a duplicate name or on
        /// any spell that fails to load. Anything already read before the failure stays set.
        /// </summary>
        public bool LoadXml(XmlElement root)
        {
            // When the Name attribute is missing, the current Name is kept, for example the name
            // carried over by DeepCopy.
            Name = root.GetAttrib("Name", Name);
            // The unit name must not already exist as a tag. A name already used by another unit
            // or tag stops the load before any tags are added.
            if (FSimTagManager.GetTagID(Name) >= 0)
            {
                FSim.Error("FSimProtoUnit::LoadXml: Error, BaseTag of '" + Name + "' is already defined.");
                return false;
            }
            // Creates the base tag from the name. Every unit also gets the shared AllTagID, so
            // selecting by that tag matches all units.
            BaseTagID = FSimTagManager.GetOrCreateTagID(Name);
            mTags.Add(BaseTagID);
            mTags.Add(FSimTagManager.AllTagID);
            
            // Each stat passes its current value as the default, so an absent attribute keeps the
            // Init value or the value inherited through DeepCopy.
            ForceToWorld = root.GetAttrib("ForceToWorld", ForceToWorld);
            PopCount = root.GetAttrib("PopCount", PopCount);
            Moveable = root.GetAttrib("Moveable", Moveable);
            MoveRange = root.GetAttrib("MoveRange", MoveRange);
            Obstructs = root.GetAttrib("Obstructs", Obstructs);
            Invulnerable = root.GetAttrib("Invulnerable", Invulnerable);
            CanKO = root.GetAttrib("CanKO", CanKO);
            CanBeStunned = root.GetAttrib("CanBeStunned", CanBeStunned);
            CanBeRooted = root.GetAttrib("CanBeRooted", CanBeRooted);
            CanBePoisoned = root.GetAttrib("CanBePoisoned", CanBePoisoned);
            Execute = root.GetAttrib("Execute", Execute);
            Veil = root.GetAttrib("Veil", Veil);
            TerrainLayer = root.GetAttrib("TerrainLayer", TerrainLayer);
            MaximumHitpoints = root.GetAttrib("MaximumHitpoints", MaximumHitpoints);
            MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
            MaximumRange = root.GetAttrib("MaximumRange", MaximumRange);
            BaseDamage = root.GetAttrib("BaseDamage", BaseDamage);
            BaseDamageArea = root.GetAttrib("BaseDamageArea", BaseDamageArea);
            // An empty or missing attribute leaves the pattern unchanged. A string that
            // FEnum.TryParse rejects is ignored, and the earlier pattern is kept without an error.
            string damageAreaPatternStr = root.GetAttrib("DamageAreaPattern", "");
            if (!String.IsNullOrEmpty(damageAreaPatternStr))
            {
                FSimWorld.AreaDamagePattern pattern = FSimWorld.AreaDamagePattern.None;
                if (FEnum.TryParse(damageAreaPatternStr, out pattern))
                {
                    DamageAreaPattern = pattern;
                }
            }
            BaseDefend = root.GetAttrib("BaseDefend", BaseDefend);
            PoisonUnitDamageMultiplier = root.GetAttrib("PoisonUnitDamageMultiplier", PoisonUnitDamageMultiplier);
            BaseHeal = root.GetAttrib("BaseHeal", BaseHeal);
            Armor = root.GetAttrib("Armor", Armor);
            Shield = root.GetAttrib("Shield", Shield);
            BaseLeech = root.GetAttrib("BaseLeech", BaseLeech);
            // The XML attribute names are AP and SummonAP, not the property names.
            ActionPoints = root.GetAttrib("AP", ActionPoints);
            SummonActionPoints = root.GetAttrib("SummonAP", SummonActionPoints);
            UsesAllActionPointsOnAttack = root.GetAttrib("UsesAllActionPointsOnAttack", UsesAllActionPointsOnAttack);
            Dodge = root.GetAttrib("Dodge", Dodge);
            Knockback = root.GetAttrib("Knockback", Knockback);
            Smash = root.GetAttrib("Smash", Smash);
            Pierce = root.GetAttrib("Pierce", Pierce);
            Critical = root.GetAttrib("Critical", Critical);
            Chain = root.GetAttrib("Chain", Chain);
            ChainDistance = root.GetAttrib("ChainDistance", ChainDistance);
            ChainAngle = root.GetAttrib("ChainAngle", ChainAngle);
            Selectable = root.GetAttrib("Selectable", Selectable);
            Regen = root.GetAttrib("Regen", Regen);

            // The last ClientInfo element seen is kept and handed to the loader once, after all
            // children have been read.
            XmlElement clientInfoElement = null;

            // Only element nodes are examined, and names that match no branch below are skipped
            // without any error.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement child = node as XmlElement;
                    if (child.Name == "Tag")
                    {
                        // Tag elements add or remove tag IDs in document order, so a later Remove
                        // can drop a tag added earlier, including one inherited through DeepCopy.
                        ParseTagNode(child);
                    }
                    else if (child.Name == "SummonSpell")
                    {
                        // Create-if-null is used for every single spell slot. A slot that already
                        // holds a spell has the new XML loaded into that same object, not
                        // replaced.
                        if (SummonSpell == null)
                        {
                            SummonSpell = new FSimSpell();
                        }
                        // Passes the unit name as owner, the Unit owner type and a dotted
                        // identifier built from the unit name. A failure aborts the whole load
                        // immediately.
                        if (!SummonSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Summon"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for summon spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "DeathSpell")
                    {
                        if (DeathSpell == null)
                        {
                            DeathSpell = new FSimSpell();
                        }
                        if (!DeathSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Death"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for death spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "KOSpell")
                    {
                        if (KOSpell == null)
                        {
                            KOSpell = new FSimSpell();
                        }
                        if (!KOSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".KO"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for KO spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "AuraSpell")
                    {
                        if (AuraSpell == null)
                        {
                            AuraSpell = new FSimSpell();
                        }
                        // Distance is read from the AuraSpell element itself before the spell
                        // loads. When it is absent, the current AuraDistance (1 after Init) is
                        // kept.
                        AuraDistance = child.GetAttrib("Distance", AuraDistance);
                        if (!AuraSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Aura"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for aura spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "TurnStartSpell")
                    {
                        if (TurnStartSpell == null)
                        {
                            TurnStartSpell = new FSimSpell();
                        }
                        if (!TurnStartSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".TurnStart"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for turn start spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "TurnEndSpell")
                    {
                        if (TurnEndSpell == null)
                        {
                            TurnEndSpell = new FSimSpell();
                        }
                        if (!TurnEndSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".TurnEnd"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for turn end spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "EnrageSpell")
                    {
                        if (EnrageSpell == null)
                        {
                            EnrageSpell = new FSimSpell();
                        }
                        if (!EnrageSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Enrage"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for enrage spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "ConsumeGearSpell")
                    {
                        // Consume-gear spells are matched by the element's Name attribute, which
                        // defaults to the unit name. A match is reloaded in place; otherwise a new
                        // spell is made.
                        FSimSpell spell = null;
                        bool isNewSpell = false;
                        string consumeName = child.GetAttrib("Name", Name);
                        for (int i = 0; i < ConsumeGearSpells.Count; i++)
                        {
                            if (ConsumeGearSpells[i].Name == consumeName)
                            {
                                spell = ConsumeGearSpells[i];
                                break;
                            }
                        }
                        if (spell == null)
                        {
                            spell = new FSimSpell();
                            isNewSpell = true;
                        }
                        if (!spell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".ConsumeGear"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for consume gear spell.");
                            return false;
                        }
                        // A new spell joins the list only after it loads successfully, so a failed
                        // load leaves the list as it was.
                        if (isNewSpell)
                        {
                            ConsumeGearSpells.Add(spell);
                        }
                    }
                    else if (child.Name == "DamageTakenSpell")
                    {
                        if (DamageTakenSpell == null)
                        {
                            DamageTakenSpell = new FSimSpell();
                        }
                        if (!DamageTakenSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".DamageTaken"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for damage taken spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "DamageDealtSpell")
                    {
                        if (DamageDealtSpell == null)
                        {
                            DamageDealtSpell = new FSimSpell();
                        }
                        if (!DamageDealtSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".DamageDealt"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for damage dealt spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "StompSpell")
                    {
                        if (StompSpell == null)
                        {
                            StompSpell = new FSimSpell();
                        }
                        if (!StompSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Stomp"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for stomp spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "MovedThisTurnSpell")
                    {
                        if (MovedThisTurnSpell == null)
                        {
                            MovedThisTurnSpell = new FSimSpell();
                        }
                        if (!MovedThisTurnSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".MovedThisTurn"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for moved this turn spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "UnitKODSpell")
                    {
                        if (UnitKODSpell == null)
                        {
                            UnitKODSpell = new FSimSpell();
                        }
                        if (!UnitKODSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".UnitKOD"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for unit KOD spell.");
                            return false;
                        }
                        // Tags is a dot-separated list of tag names. For example, "Beast.Undead"
                        // adds "Beast" and "Undead", and names already in the list are not added
                        // again when XML is layered.
                        string tagsStr = child.GetAttrib("Tags", "");
                        string[] tagNames = tagsStr.Split(new char[] { '.' });
                        if (tagNames.Length > 0)
                        {
                            for (int i = 0; i < tagNames.Length; i++)
                            {
                                if (!mUnitKODSpellTags.Contains(tagNames[i]))
                                {
                                    mUnitKODSpellTags.Add(tagNames[i]);
                                }
                            }
                        }
                    }
                    else if (child.Name == "UnitHealedSpell")
                    {
                        if (UnitHealedSpell == null)
                        {
                            UnitHealedSpell = new FSimSpell();
                        }
                        if (!UnitHealedSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".UnitHealed"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for unit Healed spell.");
                            return false;
                        }
                        string tagsStr = child.GetAttrib("Tags", "");
                        string[] tagNames = tagsStr.Split(new char[] { '.' });
                        if (tagNames.Length > 0)
                        {
                            for (int i = 0; i < tagNames.Length; i++)
                            {
                                if (!mUnitHealedSpellTags.Contains(tagNames[i]))
                                {
                                    mUnitHealedSpellTags.Add(tagNames[i]);
                                }
                            }
                        }
                    }
                    else if (child.Name == "UnitEquippedSpell")
                    {
                        if (UnitEquippedSpell == null)
                        {
                            UnitEquippedSpell = new FSimSpell();
                        }
                        if (!UnitEquippedSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".UnitEquipped"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for unit Equipped spell.");
                            return false;
                        }
                        string tagsStr = child.GetAttrib("Tags", "");
                        string[] tagNames = tagsStr.Split(new char[] { '.' });
                        if (tagNames.Length > 0)
                        {
                            for (int i = 0; i < tagNames.Length; i++)
                            {
                                if (!mUnitEquippedSpellTags.Contains(tagNames[i]))
                                {
                                    mUnitEquippedSpellTags.Add(tagNames[i]);
                                }
                            }
                        }
                    }
                    else if (child.Name == "UnitSummonedSpell")
                    {
                        if (UnitSummonedSpell == null)
                        {
                            UnitSummonedSpell = new FSimSpell();
                        }
                        if (!UnitSummonedSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".UnitSummoned"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for unit Summoned spell.");
                            return false;
                        }
                        string tagsStr = child.GetAttrib("Tags", "");
                        string[] tagNames = tagsStr.Split(new char[] { '.' });
                        if (tagNames.Length > 0)
                        {
                            for (int i = 0; i < tagNames.Length; i++)
                            {
                                if (!mUnitSummonedSpellTags.Contains(tagNames[i]))
                                {
                                    mUnitSummonedSpellTags.Add(tagNames[i]);
                                }
                            }
                        }
                    }
                    else if (child.Name == "TrapSpell")
                    {
                        if (TrapSpell == null)
                        {
                            TrapSpell = new FSimSpell();
                        }
                        if (!TrapSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Trap"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for trap spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "KillSpell")
                    {
                        if (KillSpell == null)
                        {
                            KillSpell = new FSimSpell();
                        }
                        if (!KillSpell.LoadXml(child, Name, FSimSpell.OwnerTypes.Unit, Name + ".Kill"))
                        {
                            FSim.Error("FSimProtoUnit::LoadXml: Error loading Xml for kill spell.");
                            return false;
                        }
                    }
                    else if (child.Name == "ClearGear")
                    {
                        // Empties the gear list at its position in the document, so starting gear
                        // carried over from a copy can be dropped before new Gear entries are
                        // added. A ClearGear placed after Gear elements removes them too.
                        mGearNames.Clear();
                    }
                    else if (child.Name == "Gear")
                    {
                        // Appends the name as written, with no check against FSimProtoGearManager.
                        // A missing Name attribute appends an empty string.
                        string gearName = child.GetAttrib("Name", "");
                        mGearNames.Add(gearName);
                    }
                    else if (child.Name == "ProtoGear")
                    {
                        // Defines a gear item inline and adds it as starting gear; see
                        // ParseProtoGearNode.
                        ParseProtoGearNode(child);
                    }
                    else if (child.Name == "ClientInfo" && FSim.ProtoUnitClientInfoLoader != null)
                    {
                        clientInfoElement = child;
                    }
                }
            }

            // The loader runs on every load when registered, even with no ClientInfo element: it
            // then receives null and the current ClientInfo and returns the value to store.
            if (FSim.ProtoUnitClientInfoLoader != null)
            {
                ClientInfo = FSim.ProtoUnitClientInfoLoader(clientInfoElement, ClientInfo);
            }

            return true;
        }

        /// <summary>
        /// Asks FSimProtoGearManager to create a gear prototype from the element, with the unit
        /// name plus "." as prefix. The gear's resulting Name goes into the starting gear list. A
        /// null result adds nothing and reports nothing here.
        /// </summary>
        protected void ParseProtoGearNode(XmlElement root)
        {
            FSimProtoGear gear = FSimProtoGearManager.CreateProtoGear(root, Name + ".");
            if (gear == null)
            {
                return;
            }
            mGearNames.Add(gear.Name);
        }

        /// <summary>
        /// An exact, case-sensitive match against the starting gear names, using the default string
        /// equality of List.Contains.
        /// </summary>
        public bool IsStartingGear(string gearName)
        {
            if (mGearNames.Contains(gearName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ORs the effects of every spell on every starting gear item, looked up by name through
        /// FSimProtoGearManager. Each flag ends true if any one spell reports that effect, and
        /// false when there is no gear.
        /// </summary>
        public void GetGearEffects(out bool stuns, out bool roots, out bool poisons, out bool rends)
        {
            stuns = false;
            roots = false;
            poisons = false;
            rends = false;

            for (int i = 0; i < mGearNames.Count; i++)
            {
                FSimProtoGear gear = FSimProtoGearManager.GetProtoGear(mGearNames[i]);
                for (int j = 0; j < gear.Spells.Count; j++)
                {
                    FSimSpell spell = gear.Spells[j];
                    if (spell.GetDoesStun())
                    {
                        stuns = true;
                    }
                    if (spell.GetDoesRoot())
                    {
                        roots = true;
                    }
                    if (spell.GetDoesPoison())
                    {
                        poisons = true;
                    }
                    if (spell.GetDoesRend())
                    {
                        rends = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the Name attribute to a tag ID, creating the tag if needed, even when the
        /// element removes it. The ID is then added to or removed from the set depending on Remove,
        /// which defaults to false.
        /// </summary>
        protected void ParseTagNode(XmlElement root)
        {
            string tag = root.GetAttrib("Name", "");
            int tagID = FSimTagManager.GetOrCreateTagID(tag);
            bool remove = root.GetAttrib("Remove", false);
            if (remove)
            {
                mTags.Remove(tagID);
            }
            else
            {
                mTags.Add(tagID);
            }
            // The class list is checked separately from Remove, so ClassTag="true" records the ID
            // even on a removing element. Being a list, it also records an ID each time it
            // appears.
            if (root.HasAttribute("ClassTag"))
            {
                bool isClassTag = root.GetAttrib("ClassTag", false);
                if (isClassTag)
                {
                    mClassTagIDs.Add(tagID);
                }
            }
        }

        /// <summary>
        /// A plain set lookup, with no check that the ID is valid.
        /// </summary>
        public bool IsTag(int id)
        {
            return mTags.Contains(id);
        }

        public bool IsTag(string tag)
        {
            // The name is resolved without creating a tag, so a name that does not map to an ID
            // held in the set returns false.
            int tagID = FSimTagManager.GetTagID(tag);
            return IsTag(tagID);
        }

        /// <summary>
        /// Stops at the first missing tag. An empty sequence returns true.
        /// </summary>
        public bool HasAllTags(IEnumerable<string> tags)
        {
            foreach (string tag in tags)
            {
                if (!IsTag(tag))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Stops at the first tag found. An empty sequence returns false.
        /// </summary>
        public bool HasAnyTag(IEnumerable<string> tags)
        {
            foreach (string tag in tags)
            {
                if (IsTag(tag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Each tag name containing "Explanation"
        /// has every occurrence of that word removed, so "StunExplanation" adds "Stun", and names
        /// already in the list are skipped.
        /// </summary>
        public void GetExplanationTags(List<string> r)
        {
            foreach (int tag in mTags)
            {
                string tagStr = FSimTagManager.GetTagName(tag);
                if (tagStr.Contains("Explanation"))
                {
                    string explanationStr = tagStr.Replace("Explanation", "");
                    if (!r.Contains(explanationStr))
                    {
                        r.Add(explanationStr);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored MinimumRange unchanged, with no adjustment from gear or spells.
        /// </summary>
        public int GetDamageMinimumRange()
        {
            return MinimumRange;
        }

        /// <summary>
        /// Returns the stored MaximumRange unchanged, matching GetDamageMinimumRange.
        /// </summary>
        public int GetDamageMaximumRange()
        {
            return MaximumRange;
        }

        /// <summary>
        /// Looks up the card named "Summon" plus the unit name (for example "SummonArcher") and
        /// returns its Cost. It returns 0 when no such card exists.
        /// </summary>
        public int GetCost()
        {
            FSimProtoCard card = FSimProtoCardManager.GetProtoCard("Summon" + Name);
            if (card == null)
            {
                return 0;
            }
            return card.Cost;
        }
    }
}
