/*
 * Models one change to a player's meta state as an entity/verb pair with a signed quantity, plus
 * data specific to each subclass. It converts that change to and from two forms: a dotted loot
 * string and a versioned binary record. A subclass registers itself by carrying a
 * MetaChangeAttribute that names its entity, and EnsureTypeMap scans the loaded assemblies once,
 * under a lock, to build the entity-to-type map and its reverse. CreateFromLootString and Read
 * both look the subclass up in that map, create it through its parameterless constructor, fill the
 * base fields and then hand the rest to ParseDetail or ReadChildData. Write emits the base fields
 * and then WriteChildData, in the order Read expects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using TangoSim;

public abstract class FMetaChange
{
    /// <summary>
    /// Set by the parameterless constructor from the reverse map, and set again by
    /// CreateFromLootString and Read with the key they looked up; a type with no registered
    /// attribute keeps the enum's default value.
    /// </summary>
    [JsonProperty]
    public MetaChangeEntity Entity { get; private set; }

    [JsonProperty]
    public MetaChangeVerb Verb { get; protected set; }

    /// <summary>
    /// Signed; FMetaChangeVanityOptionOwned.GetHardAwardType treats a positive value as a credit
    /// and zero or less as a debit.
    /// </summary>
    public int Quantity { get; set; }

    /// <summary>
    /// Math.Abs throws OverflowException for int.MinValue; every other int has an absolute value
    /// that fits in uint.
    /// </summary>
    public virtual uint GetAbsoluteQuantity() { return (uint)System.Math.Abs(Quantity); }

    /// <summary>
    /// Guards only the one-time build in EnsureTypeMap; readers of the maps take no lock.
    /// </summary>
    protected static volatile object sTypeMapCreateLock = new object();
    /// <summary>
    /// Null until the first EnsureTypeMap call, which publishes it after the reverse map, so a
    /// non-null value means both maps are complete.
    /// </summary>
    protected static volatile Dictionary<MetaChangeEntity, Type> sTypeMap = null;
    /// <summary>
    /// Reverse of sTypeMap, used by the constructor and GetEntityByType; both maps receive the same
    /// pairs, since they are filled together.
    /// </summary>
    protected static Dictionary<Type, MetaChangeEntity> sTypeToEntityMap = null;

    public virtual string GetLootString()
    {
        // Yields the first two dotted segments, for example "Deck.Create"; subclasses append their
        // detail after another period.
        return string.Format("{0}.{1}", Entity.ToString(), Verb.ToString());
    }

    /// <summary>
    /// Compares only the runtime type and Quantity, not Verb or any subclass field, so two changes
    /// of one class with different verbs still count as similar.
    /// </summary>
    public virtual bool IsSimilarTo(FMetaChange other)
    {
        if (other.GetType() != GetType())
        {
            return false;
        }

        if (Quantity != other.Quantity)
        {
            return false;
        }

        return true;  
    }

    public bool IsComplex()
    {
        return IsVerbComplex(Verb);
    }

    /// <summary>
    /// CreateFromLootString calls this with the parsed verb, the detail entries (possibly an empty
    /// list) and the caller's quantity; a false return only logs a warning there, and the instance
    /// is still returned.
    /// </summary>
    public abstract bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity);

    /// <summary>
    /// Builds the maps on first use, so the result is not null.
    /// </summary>
    public static Dictionary<MetaChangeEntity, Type> GetTypeMap()
    {
        EnsureTypeMap();
        return sTypeMap;
    }

    /// <summary>
    /// Returns null for a type without a MetaChangeAttribute, or for one whose entity was already
    /// claimed by another type during the scan.
    /// </summary>
    public static MetaChangeEntity? GetEntityByType(Type type)
    {
        EnsureTypeMap();
        MetaChangeEntity entity;
        if (sTypeToEntityMap.TryGetValue(type, out entity))
        {
            return entity;
        }
        return null;
    }

    /// <summary>
    /// A verb counts as complex when its numeric value is below 1000.
    /// </summary>
    public static bool IsVerbComplex(MetaChangeVerb verb)
    {
        return ((int)verb < 1000);
    }

    /// <summary>
    /// Written first by Write as the version of the base record.
    /// </summary>
    const uint cCurrentBaseVersion = 0;

    /// <summary>
    /// Runs for each subclass instance made through a parameterless constructor, including the
    /// Activator calls in CreateFromLootString and Read, so Entity comes from the runtime type;
    /// Verb and Quantity stay at their defaults here.
    /// </summary>
    protected FMetaChange()
    {
        EnsureTypeMap();
        MetaChangeEntity entity;
        if (sTypeToEntityMap.TryGetValue(this.GetType(), out entity))
        {
            Entity = entity;
        }
    }

    /// <summary>
    /// Reached from DeepCopy through each subclass's copy constructor; it copies the three base
    /// fields and does not consult the type map.
    /// </summary>
    public FMetaChange(FMetaChange other)
    {
        Entity = other.Entity;
        Verb = other.Verb;
        Quantity = other.Quantity;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so Entity is resolved before the verb and
    /// quantity are stored.
    /// </summary>
    public FMetaChange(MetaChangeVerb verb, int quantity)
        : this()
    {
        Verb = verb;
        Quantity = quantity;
    }

    /// <summary>
    /// Shared first step of the ParseDetail overrides; it always returns true.
    /// </summary>
    protected bool ParseBase(MetaChangeVerb verb, int quantity)
    {
        Verb = verb;
        Quantity = quantity;
        return true;
    }

    /// <summary>
    /// Example: "Deck.Create.[Main].3" parses to entity Deck, verb Create and detail ["Main", "3"];
    /// the type registered for Deck is created and its ParseDetail reads that detail. Returns null
    /// only when the string cannot be split or its entity has no registered type.
    /// </summary>
    public static FMetaChange CreateFromLootString(string lootString, int quantity)
    {
        EnsureTypeMap();

        MetaChangeEntity entity;
        MetaChangeVerb verb;
        List<string> detail;
        if (!ParseLootString(lootString, out entity, out verb, out detail))
        {
            FCoreUtil.Warning("Don't know how to parse loot string '{0}'", lootString);
            return null;
        }

        Type type;
        if (!sTypeMap.TryGetValue(entity, out type))
        {
            FCoreUtil.Warning("No type mapped for entity {0} in loot string '{1}'", entity.ToString(), lootString);
            return null;
        }

        // The registered type needs a public parameterless constructor for this call.
        FMetaChange change = (FMetaChange)Activator.CreateInstance(type);

        // Matches what the constructor already set, because both maps were filled with the same
        // pairs.
        change.Entity = entity;
        if (!change.ParseDetail(verb, detail, quantity))
        {
            FCoreUtil.Warning("Failed to parse detail of loot string '{0}'", lootString);
        }

        return change;
    }

    /// <summary>
    /// Double-checked creation of the entity/type maps. Note that the readers' fast path tests
    /// sTypeMap, which is assigned after sTypeToEntityMap.
    /// </summary>
    protected static void EnsureTypeMap()
    {
        // Cheap test to verify we need to create the type map in the first place
        if (sTypeMap == null)
        {
            // Otherwise lock against creation of the map so that two threads don't create and assign different instances of it
            lock (sTypeMapCreateLock)
            {
                // Re-test, because it could have been created while we were starting the lock
                if (sTypeMap == null)
                {
                    // Both maps are filled locally and published only once complete, sTypeMap
                    // last, since the fast path tests it.
                    Dictionary<MetaChangeEntity, Type> typeMap = new Dictionary<MetaChangeEntity, Type>();
                    Dictionary<Type, MetaChangeEntity> typeToEntityMap = new Dictionary<Type, MetaChangeEntity>();

                    // Only assemblies already loaded at the first call are scanned; once the map
                    // is published it is never rebuilt, so later assemblies are not seen.
                    Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                    for (int assemblyIndex = 0; assemblyIndex < allAssemblies.Length; ++assemblyIndex)
                    {
                        Type attribType = typeof(MetaChangeAttribute);

                        Type[] allTypes;

                        // GetTypes can throw ReflectionTypeLoadException; an assembly that throws
                        // is skipped entirely rather than ending the scan.
                        try
                        {
                            allTypes = allAssemblies[assemblyIndex].GetTypes();
                        }
                        catch
                        {
                            continue;
                        }

                        for (int typeIndex = 0; typeIndex < allTypes.Length; ++typeIndex)
                        {
                            // GetCustomAttributes is called with inherit set to false, so a
                            // subclass of a registered type needs its own attribute to be
                            // registered.
                            Type thisType = allTypes[typeIndex];

                            // Find metachangeattrib on each type
                            Object[] attribs = thisType.GetCustomAttributes(attribType, false);

                            // Pull the entity enum out and use it as a key
                            if (attribs.Length == 1)
                            {
                                MetaChangeAttribute attrib = attribs[0] as MetaChangeAttribute;
                                // On a duplicate entity, the first type scanned keeps the entry
                                // and later ones only produce a warning; which one comes first
                                // depends on the order of GetAssemblies and GetTypes.
                                if (typeMap.ContainsKey(attrib.Entity))
                                {
                                    FCoreUtil.Warning("Class {0} has MetaChangeAttribute for entity {1}, but that entity is already registered for class {2}.", thisType.Name, attrib.Entity, typeMap[attrib.Entity].Name);
                                }
                                else
                                {
                                    typeMap.Add(attrib.Entity, thisType);
                                    typeToEntityMap.Add(thisType, attrib.Entity);
                                }
                            }
                        }
                    }

                    sTypeToEntityMap = typeToEntityMap;
                    sTypeMap = typeMap;
                }
            }
        }
    }

    /// <summary>
    /// Reads an int count, then that many records through Read. A count of zero or less gives null
    /// when nullForEmpty is set, and an empty list otherwise. WriteList writes 0 for a null list,
    /// so a null list comes back as null only with nullForEmpty.
    /// </summary>
    public static List<FMetaChange> ReadList(FBinReader reader, bool nullForEmpty = false)
    {
        if (reader == null)
        {
            return null;
        }

        List<FMetaChange> changes;

        int changeCount = reader.ReadInt();
        if (changeCount <= 0 && nullForEmpty == true)
        {
            changes = null;
        }
        else
        {
            changes = new List<FMetaChange>();

            for (int i = 0; i < changeCount; ++i)
            {
                FMetaChange change = Read(reader);
                changes.Add(change);
            }
        }

        return changes;
    }

    /// <summary>
    /// Reads the layout Write produces: base version, entity and verb as ints, quantity, then the
    /// subclass's own data. Returns null when either enum cannot be read, when the entity has no
    /// registered type, or when ReadChildData fails.
    /// </summary>
    public static FMetaChange Read(FBinReader reader)
    {
        FMetaChange change = null;

        uint baseVersion = reader.ReadUInt(); 

        MetaChangeEntity entity;
        if (!reader.ReadUnremappedEnumFromInt<MetaChangeEntity>(out entity, MetaChangeEntity.None))
        {
            return change;
        }

        MetaChangeVerb verb;
        if (!reader.ReadUnremappedEnumFromInt<MetaChangeVerb>(out verb, MetaChangeVerb.None))
        {
            return change;
        }

        int quantity = reader.ReadInt();

        EnsureTypeMap();
        Type type;
        if (!sTypeMap.TryGetValue(entity, out type))
        {
            FCoreUtil.Warning("No type mapped for entity {0} in given binary data", entity.ToString());
            return change;
        }

        // Verb and Quantity are assigned after construction because the parameterless constructor
        // leaves them at their defaults.
        change = (FMetaChange)Activator.CreateInstance(type);
        change.Entity = entity;
        change.Verb = verb;
        change.Quantity = quantity;

        if (!change.ReadChildData(reader))
        {
            return null;
        }

        return change;
    }

    /// <summary>
    /// A null writer writes nothing; a null list is written as a count of 0 with no records.
    /// </summary>
    public static void WriteList(FBinWriter writer, List<FMetaChange> list)
    {
        if (writer == null)
        {
            return;
        }

        int listCount = (list == null) ? 0 : list.Count;

        writer.Write(listCount);

        for (int i = 0; i < listCount; ++i)
        {
            list[i].Write(writer);
        }
    }

    /// <summary>
    /// Read depends on this field order, so a new base field needs a matching read at the same
    /// position there.
    /// </summary>
    public void Write(FBinWriter writer)
    {
        // Write base writer
        writer.Write(cCurrentBaseVersion);

        writer.Write((int)Entity);
        writer.Write((int)Verb);
        writer.Write(Quantity);

        // Ask the child class to write itself
        WriteChildData(writer);
    }

    /// <summary>
    /// Each override writes its own version number first and reads it back first, so records in an
    /// older layout can be read by branching on it.
    /// </summary>
    public abstract bool ReadChildData(FBinReader reader);
    public abstract void WriteChildData(FBinWriter writer);

    /// <summary>
    /// Splits "Entity.Verb[.detail]" at its first two periods. Returns false only for a null string
    /// or one whose first period is missing or at index 0. An unknown entity or verb name is only
    /// warned about and left as None, and the method still returns true.
    /// </summary>
    protected static bool ParseLootString(string lootString, out MetaChangeEntity entity, out MetaChangeVerb verb, out List<string> detail)
    {
        entity = MetaChangeEntity.None;
        verb = MetaChangeVerb.None;
        detail = null;

        if (lootString == null)
        {
            return false;
        }

        int subStringStartIndex = 0;

        int periodIndex = lootString.IndexOf('.');
        if (periodIndex <= 0)
        {
            return false;
        }

        try
        {
            // The text before the first period is the entity name; this Enum.Parse overload is
            // case-sensitive.
            entity = (MetaChangeEntity)Enum.Parse(typeof(MetaChangeEntity), lootString.Substring(subStringStartIndex, periodIndex));
        }
        catch (Exception)
        {
            FCoreUtil.Warning("Could not figure out an entity for loot string '{0}'", lootString);
            entity = MetaChangeEntity.None;
        }

        subStringStartIndex = periodIndex + 1;
        // With no further period, the verb runs to the end of the string and the detail is empty.
        periodIndex = lootString.IndexOf('.', subStringStartIndex);
        if (periodIndex < 0)
        {
            periodIndex = lootString.Length;
        }

        try
        {
            // The length is counted from just past the first period; for "Deck.Create.[Main]" the
            // verb is the 6 characters starting at index 5.
            verb = (MetaChangeVerb)Enum.Parse(typeof(MetaChangeVerb), lootString.Substring(subStringStartIndex, periodIndex - subStringStartIndex));
        }
        catch (Exception)
        {
            FCoreUtil.Warning("Could not figure out a verb for loot string '{0}'", lootString);
            verb = MetaChangeVerb.None;
        }

        // Everything after the second period becomes the detail string; with no such period, an
        // empty string is passed and an empty list comes back.
        detail = ParseDetailString(periodIndex < lootString.Length ? lootString.Substring(periodIndex + 1, lootString.Length - periodIndex - 1) : string.Empty);

        return true;
    }

    /// <summary>
    /// Splits on periods, but an entry that starts with '[' runs to the next ']' and may contain
    /// periods. Example: "[My.Deck].5" gives ["My.Deck", "5"]. Returns null when a '[' is never
    /// closed.
    /// </summary>
    protected static List<string> ParseDetailString(String detailString)
    {
        List<string> details = new List<string>();
        int lowerIndex = 0;
        int upperIndex = 0;
        int postDetailIndex = detailString.Length;
        // Two adjacent periods produce an empty entry, while a trailing period adds none.
        while (lowerIndex <= detailString.Length - 1)
        {
            if (detailString[lowerIndex] == '[')
            {
                lowerIndex++;
                postDetailIndex = detailString.IndexOf(']', lowerIndex);
                if (postDetailIndex < 0)
                {
                    return null;
                }
                // Skips both the ']' and the character after it, which is expected to be a period
                // but is not checked.
                upperIndex = postDetailIndex + 2;
            }
            else
            {
                // An unbracketed entry ends at the next period or at the end of the string.
                postDetailIndex = detailString.IndexOf('.', lowerIndex);
                if (postDetailIndex < 0)
                {
                    postDetailIndex = detailString.Length;
                }
                upperIndex = postDetailIndex + 1;
            }
            
            details.Add(detailString.Substring(lowerIndex, postDetailIndex - lowerIndex));
            lowerIndex = upperIndex;
        }
        return details;
    }

    /// <summary>
    /// Subclasses override this to name their group; the base reports None.
    /// </summary>
    public virtual MetaChangeBucket GetBucket()
    {
        return MetaChangeBucket.None;
    }

    /// <summary>
    /// Calls the runtime type's public constructor that takes one argument of that type; each
    /// subclass in these files defines such a copy constructor.
    /// </summary>
    public FMetaChange DeepCopy()
    {
        return (FMetaChange)Activator.CreateInstance(this.GetType(), new object[] { this });
    }
}
