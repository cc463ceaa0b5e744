/*
 * Tracks which things a player has not yet seen, grouped by category, with each thing reduced to a
 * 64-bit value. FNewThingCollection keeps one HashSet of values per category and drops a category
 * once its set empties. It writes and reads those sets in a compact binary layout or as XML, and
 * can emit one Set change per value. String names become values through HashString, while
 * inventory items use a value built by FItemGDBIDHelper from an entity and DBID. FNewThing is a
 * single category and value pair with its own binary form, value equality and a readable
 * description that resolves the value back to a prototype or level name.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TangoMeta {
    public class FNewThingCollection : IBinReadWrite
    {
        public const uint cCurrentBinaryVersion = 0;

        public bool LoadedFromStorage { get; protected set; }
        /// <summary>
        /// Static, so every instance shares this one SHA-1 object; HashString uses it.
        /// </summary>
        protected static HashAlgorithm sHashAlgorithm = SHA1.Create();
        /// <summary>
        /// SetNewThing and PruneEmptyCategories keep a category key present only while it has
        /// values, though GetHashSet with createIfNew and BinRead can briefly store empty sets.
        /// </summary>
        protected Dictionary<NewThingCategory, HashSet<ulong>> mNewThings;

        #region Constructors
        public FNewThingCollection()
        {
            mNewThings = new Dictionary<NewThingCategory, HashSet<ulong>>();
        }
        #endregion

        #region Public API
        /// <summary>
        /// Returns a 64-bit hash of str. Useful for converting any string to ulong. 
        /// </summary>
        public static ulong HashString(string str)
        {
            // Text is encoded as ASCII, so any non-ASCII character becomes '?' before hashing; the
            // result is the first 8 bytes of the SHA-1 digest, read in the machine's byte order.
            byte[] data = sHashAlgorithm.ComputeHash(System.Text.Encoding.ASCII.GetBytes(str));

            return BitConverter.ToUInt64(data, 0);
        }

        public bool HaveOfCategory(NewThingCategory cat) {
            HashSet<ulong> hashSet;
            if (mNewThings.TryGetValue(cat, out hashSet)) {
                return hashSet.Count > 0;
            }
            return false;
        }

        public int CountOfCategory(NewThingCategory cat) {
            HashSet<ulong> hashSet;
            if (mNewThings.TryGetValue(cat, out hashSet)) {
                return hashSet.Count;
            }
            return 0;
        }

        /// <summary>
        /// Walks every value in the category and counts those whose entity part, as
        /// FItemGDBIDHelper decodes it, equals entity; the cost grows with the set size.
        /// </summary>
        public int CountOfCategoryAndEntity(NewThingCategory cat, MetaChangeEntity entity) {
            int r = 0;
            HashSet<ulong> hashSet;
            if (mNewThings.TryGetValue(cat, out hashSet)) {
                foreach (ulong value in hashSet) {
                    if (FItemGDBIDHelper.ExtractEntity(value) == entity) {
                        r++;
                    }
                }
            }
            return r;
        }

        public IEnumerable<ulong> IterateCategory(NewThingCategory cat) {
            // Passing createIfNew as false keeps a read from adding an empty category.
            HashSet<ulong> hashSet = GetHashSet(cat, createIfNew: false);
            if (hashSet == null) {
                return Enumerable.Empty<ulong>();
            }
            return hashSet.AsEnumerable();
        }

        /// <summary>
        /// Returns whether a given value is in this thing list. That is, a simple set look up.
        /// </summary>
        public bool IsNewThing(NewThingCategory cat, ulong value) {
            HashSet<ulong> hashSet;
            return mNewThings.TryGetValue(cat, out hashSet) && hashSet.Contains(value);
        }

        public bool IsNewThing(NewThingCategory cat, string thingName) {
            HashSet<ulong> hashSet;
            if (mNewThings.TryGetValue(cat, out hashSet)) {
                // Hashing happens only after the category is found, so an absent category skips
                // the SHA-1 work.
                ulong value = HashString(thingName);
                return hashSet.Contains(value);
            }
            return false;
        }

        public bool SetNewThing(NewThingCategory cat, string name, bool isNew) {
            return SetNewThing(cat, HashString(name), isNew);
        }

        /// <summary>
        /// To modify this new thing collection, use SetNewThing. Behavior matches that of a hash set insert.
        /// </summary>
        /// <returns>True if an insert or remove was performed (that is, this is false if value was already in or not in thingCol).</returns>
        public bool SetNewThing(NewThingCategory cat, ulong value, bool isNew) {
            // createIfNew follows isNew: marking something new may create the category's set,
            // which is already stored in the dictionary, while clearing never creates one.
            HashSet<ulong> hashSet = GetHashSet(cat, isNew);
            bool currentlyNotNew = hashSet == null || !hashSet.Contains(value);
            // changed is true only when the request flips the state. For isNew true on an absent
            // value, true == true, so the value is added; for isNew false on an absent value,
            // false == true, so nothing happens.
            bool changed = isNew == currentlyNotNew;
            if (changed) {
                if (isNew) {
                    if (hashSet == null) {
                        hashSet = new HashSet<ulong>();
                    }
                    hashSet.Add(value);
                }
                else if (hashSet != null) {
                    // The value is known to be in the set here, so a count of 1 means it is the
                    // only member, and the whole category is dropped instead of leaving an empty
                    // set.
                    if (hashSet.Count == 1) {
                        // remove dict entry if the hashSet list is empty
                        mNewThings.Remove(cat);
                    }
                    else {
                        hashSet.Remove(value);
                    }
                }
            }
            return changed;
        }

        public bool SetNewThing(FNewThing newThing, bool isNew) {
            if (newThing == null) {
                return false;
            }
            return SetNewThing(newThing.Category, newThing.Value, isNew);
        }

        public void Clear() {
            // Also resets LoadedFromStorage, so a cleared collection reports that it was not
            // loaded.
            LoadedFromStorage = false;
            mNewThings.Clear();
        }

        /// <summary>
        /// Returns a string representation of this class. Useful for saving state in a way that is immediately humanly readable.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            foreach (var kvp in mNewThings) {
                var cat = kvp.Key;
                var hashSet = kvp.Value;
                // Empty categories are skipped so the text lists only categories that hold values.
                if (hashSet == null || hashSet.Count == 0) continue;
                sb.AppendLine("Category: " + cat.ToString());
                foreach (var value in hashSet) {
                    var thing = new FNewThing(cat, value);
                    sb.AppendLine("  " + thing.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Produces one FMetaChangeNewThing with verb Set per stored value, in dictionary and set
        /// enumeration order.
        /// </summary>
        public IEnumerable<FMetaChange> ToChanges() {
            var changes = new List<FMetaChange>();
            foreach (var kvp in mNewThings) {
                var cat = kvp.Key;
                var hashSet = mNewThings[cat];
                foreach (var val in hashSet) {
                    changes.Add(new FMetaChangeNewThing(MetaChangeVerb.Set, cat, val));
                }
            }
            return changes;
        }

        #region BinaryReadWrite
        public bool BinRead(FBinReader reader) {
            // reset internal state
            mNewThings.Clear();

            // The version is read to advance past it. The layout is a uint version, an int
            // category count, then for each category a byte key, an int value count and that many
            // ulongs.
            uint binaryVer = reader.ReadUInt();

            int catCount = reader.ReadInt();
            for (int i = 0; i < catCount; ++i) {
                byte catByte = reader.ReadByte();
                NewThingCategory cat = (NewThingCategory)catByte;
                // A category byte repeated in the stream merges into the same set, because
                // GetHashSet returns the existing one.
                HashSet<ulong> catHashSet = GetHashSet(cat, createIfNew: true);

                int count = reader.ReadInt();
                for (int j = 0; j < count; ++j) {
                    ulong value = reader.ReadUlong();
                    catHashSet.Add(value);
                }
            }
            return true;
        }

        public void BinWrite(FBinWriter writer) {
            // Pruning first makes the written category count match the blocks that follow, with no
            // empty blocks.
            PruneEmptyCategories();

            writer.Write(cCurrentBinaryVersion);
            writer.Write(mNewThings.Count);

            foreach (var kvp in mNewThings) {
                HashSet<ulong> hashSet = kvp.Value;
                // Category is written as a single byte, so enum values must fit in 0 to 255 for
                // BinRead's cast to restore them.
                writer.Write((byte)kvp.Key);
                writer.Write(hashSet.Count);
                foreach (ulong value in hashSet) {
                    writer.Write(value);
                }
            }
        }
        #endregion

        #region XMLReadWrite
        public void SaveXml(XmlElement root, string createParentName) {
            if (!string.IsNullOrEmpty(createParentName)) {
                root = root.AddChild(createParentName);
            }

            foreach (var kvp in mNewThings) {
                XmlElement catElement = root.AddChild("Category", null, new object[] {
                                                                                              "Name", kvp.Key.ToString()
                    });
                foreach (ulong value in kvp.Value) {
                    catElement.AddChild("Item", value);
                }
            }
        }

        public bool LoadXml(XmlElement root, string findParentName) {
            if (!string.IsNullOrEmpty(findParentName)) {
                root = root.GetChild(findParentName);
                if (root == null) {
                    LoadedFromStorage = false;
                    return false;
                }
            }

            // Existing entries are not cleared first; a category that is already present, whether
            // from an earlier load or a repeated Category element, makes Dictionary.Add throw.
            foreach (XmlNode node in root.ChildNodes) {
                if (node.NodeType != XmlNodeType.Element) continue;
                var child = node as XmlElement;
                if (child.Name == "Category") {
                    string categoryName = child.GetAttrib("Name");
                    if (string.IsNullOrEmpty(categoryName)) continue;
                    // Enum.Parse is case-sensitive and throws on a name that is not a
                    // NewThingCategory member; a missing or empty Name is skipped instead.
                    var category = (NewThingCategory)Enum.Parse(typeof(NewThingCategory), categoryName);
                    var hashSet = new HashSet<ulong>();
                    foreach (XmlNode itemNode in child.ChildNodes) {
                        if (itemNode.NodeType != XmlNodeType.Element) continue;
                        var itemChild = itemNode as XmlElement;
                        if (itemChild.Name != "Item") continue;
                        ulong itemValue;
                        // Item text that does not parse as a ulong is skipped, and categories with
                        // no valid items are not added, which keeps the no-empty-sets rule.
                        if (ulong.TryParse(itemChild.InnerText, out itemValue)) {
                            hashSet.Add(itemValue);
                        }
                    }
                    if (hashSet.Count > 0) {
                        mNewThings.Add(category, hashSet);
                    }
                }
            }

            LoadedFromStorage = true;
            return true;
        }
        #endregion
        #endregion

        #region "Non-public" helpers
        /// <summary>
        /// Returns null when the category is absent and createIfNew is false; otherwise the
        /// returned set is the one stored in the dictionary, so adding to it updates the
        /// collection.
        /// </summary>
        protected HashSet<ulong> GetHashSet(NewThingCategory cat, bool createIfNew) {
            HashSet<ulong> hashSet = null;
            if (!mNewThings.TryGetValue(cat, out hashSet)) {
                if (createIfNew) {
                    hashSet = new HashSet<ulong>();
                    mNewThings.Add(cat, hashSet);
                }
            }
            return hashSet;
        }

        protected void PruneEmptyCategories() {
            // The keys are copied to a list first because removing from a Dictionary while
            // enumerating its keys throws.
            foreach (var cat in new List<NewThingCategory>(mNewThings.Keys)) {
                var hashSet = mNewThings[cat];
                if (hashSet == null || hashSet.Count == 0) {
                    mNewThings.Remove(cat);
                }
            }
        }
        #endregion
    }

    public class FNewThing : IBinReadWrite, IEquatable<FNewThing>
    {
        const ushort cCurrentBinaryVersion = 0;

        /// <summary>
        /// JsonProperty lets Json.NET set these through their protected setters; SourceString
        /// carries no such attribute and is not part of the binary output.
        /// </summary>
        [JsonProperty]
        public NewThingCategory Category { get; protected set; }
        [JsonProperty]
        public ulong Value { get; protected set; }

        public string SourceString { get; protected set; }

        public FNewThing() {
        }

        public FNewThing(NewThingCategory category, ulong value, string sourceString = null) {
            Category = category;
            Value = value;
            SourceString = sourceString;
        }

        /// <summary>
        /// Alternate constructor for use with json import, which ignores anything larger than an int. 
        /// </summary>
        public FNewThing(NewThingCategory category, int shortValue, string sourceString = null) {
            // Convert.ToUInt64 throws OverflowException for a negative int such as -1, rather than
            // wrapping.
            Category = category;
            Value = Convert.ToUInt64(shortValue);
            SourceString = sourceString;
        }

        public FNewThing(MetaChangeEntity entity, int dbid, string sourceString = null) {
            Category = NewThingCategory.Inventory;
            SourceString = sourceString;
            ulong value;
            // If GetGDBID fails, Value keeps its default of 0 while Category is still Inventory.
            if (FItemGDBIDHelper.GetGDBID(entity, dbid, out value)) {
                Value = value;
            }
        }

        /// <summary>
        /// The feature's enum value is stored directly as the Value.
        /// </summary>
        public FNewThing(PlayerFeatures feature, string sourceString = null)
            : this(NewThingCategory.Feature, (ulong)feature, sourceString) {
        }

        #region BinaryReadWrite
        public bool BinRead(FBinReader reader) {
            // The layout is a ushort version, a byte category and a ulong value; SourceString is
            // not read, so it is null after BinRead.
            var binaryVer = reader.ReadUshort();

            byte categoryByte = reader.ReadByte();
            Category = (NewThingCategory)categoryByte;

            Value = reader.ReadUlong();
            return true;
        }

        public void BinWrite(FBinWriter writer) {
            writer.Write(cCurrentBinaryVersion);
            writer.Write((byte)Category);
            writer.Write(Value);
        }
        #endregion

        #region Equality
        public bool Equals(FNewThing other) {
            if (other == null) return false;
            // Equality ignores SourceString: two things match when both category and value match.
            return this.Category == other.Category && this.Value == other.Value;
        }

        // for object comparisons
        public override bool Equals(object other) {
            if (other == null) return false;
            if (!(other is FNewThing)) return false;
            return this.Equals(other as FNewThing);
        }

        public override int GetHashCode() {
            // Adds the category byte to Value and truncates to int, so equal things hash alike;
            // for example, Value 5 with category byte 2 gives 7. Unchecked lets the cast drop high
            // bits instead of throwing.
            return unchecked((int)(this.Value + (byte)Category));
        }
        #endregion

        public override string ToString() {
            string result;
            switch (Category) {
                case NewThingCategory.Inventory:
                    string dbName;
                    MetaChangeEntity dbType = default(MetaChangeEntity);
                    int dbid = 0;
                    // The inventory value is split back into entity type and DBID, which choose
                    // the prototype manager used to look up the name.
                    FItemGDBIDHelper.ExtractEntityAndDBID(Value, out dbType, out dbid);
                    switch (dbType) {
                        case MetaChangeEntity.Card:
                        case MetaChangeEntity.Shard:
                            TangoSim.FSimProtoCard proto = TangoSim.FSimProtoCardManager.GetProtoCardByDBID(dbid);
                            if (proto != null) {
                                dbName = proto.Name;
                            }
                            else {
                                dbName = "Card DBID doesn't exist";
                            }
                            break;
                        case MetaChangeEntity.Avatar:
                            var avatarProto = FMeta.AvatarManager.GetProtoAvatar(dbid);
                            if (avatarProto != null) {
                                dbName = avatarProto.Name;
                            }
                            else {
                                dbName = "Avatar DBID doesn't exist";
                            }
                            break;
                        case MetaChangeEntity.VanityCrystal:
                            var vanityProto = FMeta.VanityManager.GetProtoVanityCrystal(dbid);
                            if (vanityProto != null) {
                                dbName = vanityProto.Name;
                            }
                            else {
                                dbName = "Vanity DBID doesn't exist";
                            }
                            break;
                        default:
                            dbName = "Don't know how to identify this inventory MetaChangeEntity";
                            break;
                    }
                    result = string.Format("{0}.{1} ({2})", dbType.ToString(), dbid, dbName);
                    break;
                case NewThingCategory.Campaign:
                case NewThingCategory.Challenge:
                    // Convert.ToInt32 throws OverflowException if Value exceeds int.MaxValue, so
                    // only values that fit an int can describe a level.
                    int levelSetKey = Convert.ToInt32(Value);
                    var levelTuple = FMeta.LevelDefManager.GetLevelTuple(levelSetKey);
                    result = string.Format("{0}.{1}.{2}", levelTuple.Group.Name, levelTuple.LevelSet.Name, levelTuple.Level.Difficulty);
                    break;
                case NewThingCategory.Feature:
                default:
                    result = string.Format("Don't know how to parse category ({0})", Value);
                    break;
            }

            // Value is appended again in parentheses after the description, as in "Card.42 (name)
            // (value)".
            return string.Format("{0} ({1})", result, Value);
        }
    }
}
