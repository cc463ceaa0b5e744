/*
 * Defines a spell for the deterministic simulation and the logic that validates and applies it,
 * plus FSimSequence, a named visual sequence a spell carries. A spell is filled from XML by
 * LoadXml or from a savegame by LoadInternal into ordered lists of target requirements,
 * find-target rules, added results, effects and sequences. At cast time CanApply and
 * CanApplyTargetReq check the source and targets, FindTargets appends random targets and derived
 * results to the target data, and Apply runs each effect on its resolved recipients and queues one
 * vis command per sequence. The XML, copy and load paths each hand the owning spell to the effects
 * they create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    // This is a sequence that goes in an FSimSpell record (see below).
    // The purpose of FSimSequences is to enable complex VFX chains for the interpretation (visualization) layer.
    [SaveVersion(0)]
    public class FSimSequence : ISaveRef
    {
        /// <summary>
        /// Apply uses this as the name of the vis command sequence it emits for the record.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        protected string mName;


        /// <summary>
        /// A missing Name attribute keeps the current name, and the method returns true in every
        /// case, so the return value never reports a bad element.
        /// </summary>
        public bool LoadXml(XmlElement root)
        {
            mName = root.GetAttrib("Name", mName);
            return true;
        }

        /// <summary>
        /// Copies only the name, the one field the class holds.
        /// </summary>
        public FSimSequence DeepCopy()
        {
            FSimSequence r = new FSimSequence();
            r.mName = mName;
            return r;
        }

        /// <summary>
        /// Writes only the name; LoadInternal reads that single string back, so the two must change
        /// together.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(mName);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            mName = reader.ReadString();
        }
    }

    /// <summary>
    /// Save version 6; LoadInternal branches on lower versions to read older layouts, so a new
    /// field in SaveInternal needs a version bump and a matching branch there.
    /// </summary>
    [SaveVersion(6)]
    public class FSimSpell : ISaveRef
    {
        public string Name { get; protected set; }
        /// <summary>
        /// Action point cost; CanApplyTargetReq checks it only when it is above zero and the caller
        /// asks for the check.
        /// </summary>
        public int ActionPoints { get; protected set; }
        /// <summary>
        /// Spell-specific range bounds; Init sets -1, and CanApplyTargetReq only uses them in place
        /// of the unit's range when both are zero or more.
        /// </summary>
        public int MinimumRange { get; protected set; }
        public int MaximumRange { get; protected set; }
        /// <summary>
        /// These list properties return the live lists, not copies, so caller edits change the
        /// spell; LoadInternal assigns new list objects, after which references taken earlier no
        /// longer belong to the spell.
        /// </summary>
        public List<FSimFindTargetData> FindTargetDatas => mFindTargetDatas;
        public List<FSimTargetReq> TargetReqs => mTargetReqs;
        public List<FSimEffect> Effects => mEffects;
        /// <summary>
        /// Recomputed on every read by summing the effects' pop counts.
        /// </summary>
        public int PopCount => GetPopCount();
        public List<FSimSequence> SimSequences => mSimSequences;
        public string BuffEffectTag { get; protected set; }
        public string BuffEffect { get; protected set; }
        public List<FSimAddTargetResult> AddResults => mAddResults;
        public OwnerTypes OwnerType { get; protected set; }

        /// <summary>
        /// Publicly settable, and overwritten by LoadXml from its ownerName argument.
        /// </summary>
        public string OwnerName { get; set; }


        protected List<FSimFindTargetData> mFindTargetDatas = new List<FSimFindTargetData>();
        protected List<FSimTargetReq> mTargetReqs = new List<FSimTargetReq>();
        protected List<FSimEffect> mEffects = new List<FSimEffect>();
        protected List<FSimSequence> mSimSequences = new List<FSimSequence>();
        protected List<FSimAddTargetResult> mAddResults = new List<FSimAddTargetResult>();
        /// <summary>
        /// Controls whether Apply adds sequence time to the world's vis time bucket; LoadXml
        /// overwrites it when it builds the default sequence, and Init leaves it untouched.
        /// </summary>
        bool mApplyToVisTimeBucket = true; // By design, this defaults to true

        // This floater is a non-reproducible item containing client-specific information that is not part of the true
        // deterministic simulation, but is included in the FSimSpell record for convenience. It is of type IClientInfo
        // from which client code can inherit any variant they desire.
        public IClientInfo ClientInfo { get; set; } = null;


        /// <summary>
        /// Cast mode held by each target requirement and returned by GetCastMode.
        /// </summary>
        [SaveEnum]
        public enum CastModes
        {
            None,
            SummonPosition,
            AnyTile,
            AnyRow,
            AnyRowWithHero,
            EmptyTile,
            NeighborTileRandom,
            NeighborTileEnemy,
            NeighborTileAlly,
            TargetTileNeighborTileRandom,
            TargetTile,
            Unit,     // For Gear-owned spells (such as attacking)
            UnitSelf,
            Column,
            SummonEnemy,
        };


        /// <summary>
        /// Kind of owner passed into LoadXml; saved from version 4 on.
        /// </summary>
        [SaveEnum]
        public enum OwnerTypes
        {
            None,
            Unit,
            Gear,
            Card,
            Trigger,
        };


        /// <summary>
        /// Running Init here gives a new spell empty lists, empty strings and the -1 range bounds.
        /// </summary>
        public FSimSpell() { Init(); }

        /// <summary>
        /// Logs the spell header and owner, then each target requirement, find-target rule, added
        /// result and effect one indent deeper; sequences and client info are not printed. With
        /// indention "" and indent "  ", the header starts at column zero and each child line at
        /// two spaces.
        /// </summary>
        public void Dump(string indention, string indent, Action<string> log)
        {
            log(indention + "Name=" + Name + ", AP=" + ActionPoints + ", MinRange=" + MinimumRange
                                          + ", MaxRange=" + MaximumRange + ", " + mTargetReqs.Count + " TargetReqs.");
            log(indention + indent + "Owner=" + OwnerName + ", OwnerType=" + OwnerType);
            for (int i = 0; i < mTargetReqs.Count; i++)
                mTargetReqs[i].Dump(indention + indent, indent, log);

            for (int i = 0; i < mFindTargetDatas.Count; i++)
                mFindTargetDatas[i].Dump(indention + indent, indent, log);

            for (int i = 0; i < mAddResults.Count; i++)
                mAddResults[i].Dump(indention + indent, indent, log);

            for (int i = 0; i < mEffects.Count; i++)
                mEffects[i].Dump(indention + indent, indent, log);
        }

        /// <summary>
        /// Clears the lists in place, so references taken from the list properties see the emptied
        /// lists. mApplyToVisTimeBucket and ClientInfo keep their current values.
        /// </summary>
        public void Init()
        {
            Name = "";
            ActionPoints = 0;
            MinimumRange = -1;
            MaximumRange = -1;
            mFindTargetDatas.Clear();
            mTargetReqs.Clear();
            mAddResults.Clear();
            mEffects.Clear();
            mSimSequences.Clear();
            BuffEffectTag = "";
            BuffEffect = "";
            OwnerName = "";
            OwnerType = OwnerTypes.None;
        }

        /// <summary>
        /// Each nested record is copied through its own DeepCopy; effects receive r as their spell
        /// argument, so the copies belong to the new spell rather than this one.
        /// </summary>
        public FSimSpell DeepCopy()
        {
            FSimSpell r = new FSimSpell();

            r.Name = Name;
            r.ActionPoints = ActionPoints;
            r.MinimumRange = MinimumRange;
            r.MaximumRange = MaximumRange;
            for (int i = 0; i < mFindTargetDatas.Count; i++)
                r.mFindTargetDatas.Add(mFindTargetDatas[i].DeepCopy());
            for (int i = 0; i < mTargetReqs.Count; i++)
                r.mTargetReqs.Add(mTargetReqs[i].DeepCopy());
            for (int i = 0; i < mAddResults.Count; i++)
                r.mAddResults.Add(mAddResults[i].DeepCopy());
            for (int i = 0; i < mEffects.Count; i++)
            {
                FSimEffect effect = mEffects[i].DeepCopy(r);
                r.mEffects.Add(effect);
            }
            for (int i = 0; i < mSimSequences.Count; i++)
            {
                FSimSequence sequence = mSimSequences[i].DeepCopy();
                r.mSimSequences.Add(sequence);
            }
            r.mApplyToVisTimeBucket = mApplyToVisTimeBucket;

            r.BuffEffectTag = BuffEffectTag;
            r.BuffEffect = BuffEffect;
            r.OwnerName = OwnerName;
            r.OwnerType = OwnerType;
            // Without client info, the copy keeps the null it was built with.
            if (ClientInfo != null)
                r.ClientInfo = ClientInfo.DeepCopy();
            return r;
        }


        /// <summary>
        /// Reads on top of the current state: owner fields are overwritten, each attribute falls
        /// back to the current value, and child records are appended to the lists instead of
        /// replacing them. A TargetReq or Effect that fails to load is logged and makes the result
        /// false, but loading carries on with the next child.
        /// </summary>
        public bool LoadXml(XmlElement root, string ownerName, OwnerTypes ownerType, string defaultName)
        {
            OwnerName = ownerName;
            OwnerType = ownerType;
            // defaultName only seeds the fallback, so a Name attribute still wins; with neither,
            // Name keeps its value from before the call.
            if (!string.IsNullOrEmpty(defaultName))
                Name = defaultName;

            Name = root.GetAttrib("Name", Name);
            ActionPoints = root.GetAttrib("AP", ActionPoints);
            MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
            MaximumRange = root.GetAttrib("MaximumRange", MaximumRange);
            BuffEffectTag = root.GetAttrib("BuffEffectTag", BuffEffectTag);
            BuffEffect = root.GetAttrib("BuffEffect", BuffEffect);

            XmlElement clientInfoElement = null;
            bool result = true;

            // Text, comment and other non-element nodes are skipped; elements are handled in
            // document order.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement element = (XmlElement) node;
                    if (element.Name == "TargetReq")
                    {
                        FSimTargetReq targetReq = new FSimTargetReq();
                        // Init runs before LoadXml so the requirement starts from its defaults.
                        targetReq.Init();
                        if (targetReq.LoadXml(element) == false)
                        {
                            FSim.Error("FSimSpell::LoadXml: TargetReq loadXML failed for '" + Name + "'.");
                            result = false;
                        }
                        else
                        {
                            mTargetReqs.Add(targetReq);
                        }
                    }
                    else if (element.Name == "ClearEffects")
                    {
                        // Removes every effect gathered so far, including any the spell held
                        // before this call; only Effect elements after this point survive.
                        mEffects.Clear();
                    }
                    else if (element.Name == "Effect")
                    {
                        // The factory receives this spell as owner of the new effect; a null
                        // return marks a failed element.
                        FSimEffect effect = FSimEffect.CreateFromXmlNode(element, this);
                        if (effect == null)
                        {
                            FSim.Error("FSimSpell::LoadXml: Error creating effect for '" + Name + "'.");
                            result = false;
                        }
                        else
                        {
                            mEffects.Add(effect);
                        }
                    }
                    else if (element.Name == "Sequence")
                    {
                        FSimSequence simSequence = new FSimSequence();
                        // The sequence's load result is not checked, so every Sequence element
                        // adds an entry.
                        simSequence.LoadXml(element);
                        mSimSequences.Add(simSequence);
                    }
                    else if (element.Name == "FindTarget")
                    {
                        FSimFindTargetData findTargetData = new FSimFindTargetData();
                        // FindTarget and AddResult entries are kept only when their own load
                        // succeeds; a failure logs nothing and leaves the result true.
                        if (findTargetData.LoadXml(element))
                        {
                            mFindTargetDatas.Add(findTargetData);
                        }
                    }
                    else if (element.Name == "AddResult")
                    {
                        FSimAddTargetResult addResult = new FSimAddTargetResult();
                        if (addResult.LoadXml(element))
                        {
                            mAddResults.Add(addResult);
                        }
                            
                    }
                    else if (element.Name == "ClientInfo")
                    {
                        // Remembered only when a loader callback exists, and with several
                        // ClientInfo elements the last one wins; the loader below is still called
                        // with null when no such element appears.
                        if (FSim.SpellClientInfoLoader != null)
                            clientInfoElement = element;
                    }
                }
            }

            // If a client system wants to handle XML data related to spells in their own way,
            // they can provide a callback that gets a chance to load up the ClientInfo floater.
            if (FSim.SpellClientInfoLoader != null)
                ClientInfo = FSim.SpellClientInfoLoader(clientInfoElement, ClientInfo);

            // If we don't have an explicit sequence here, then the sequence defaults to the spell's name.
            if (mSimSequences.Count == 0 && !string.IsNullOrEmpty(Name))
            {
                // Example: a spell named SummonWolf with no Sequence child gets one sequence named
                // SummonWolf and the bucket flag true, while Fireball gets a Fireball sequence and
                // the flag false; the Contains test is case sensitive. When Sequence children
                // exist the flag keeps its current value, which is true on a new spell.
                FSimSequence newSequence = new FSimSequence();
                newSequence.Name = Name;
                mSimSequences.Add(newSequence);
                // Defaults to false, except for Summon spells.
                mApplyToVisTimeBucket = false;
                if (Name.Contains("Summon"))
                    mApplyToVisTimeBucket = true;
            }

            // Validate that no targetReq is specified AFTER a FindTarget req.
            bool gotFindTarget = false;
            // FindTarget requirements must all come after the ordinary ones. With [ordinary,
            // FindTarget, ordinary] the check fails at the third entry and returns false at once,
            // although the lists already hold what was loaded.
            for (int i = 0; i < mTargetReqs.Count; i++)
            {
                if (mTargetReqs[i].FindTarget)
                    gotFindTarget = true;
                else if (gotFindTarget)
                {
                    FSim.Error("FSimSpell::LoadXml: There is a FindTarget req BEFORE a non-FindTarget req.");
                    return false;
                }
            }

            // Reaching here means the ordering check passed; the value still reflects any
            // TargetReq or Effect failure above.
            return result;
        }

        /// <summary>
        /// Only effects with no recipient tags get the tag, so effects with explicit recipients are
        /// left alone.
        /// </summary>
        public void SetEmptyEffectRecipientTag(string recipientTag)
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].RecipientTags.Count <= 0)
                {
                    mEffects[i].AddRecipientTag(recipientTag, true);
                }
            }
        }

        // Returns only the target reqs specified in this spell.  NOT the ones implied by the sequence.
        public int GetNumberTargetReqs(bool countFindTargets)
        {
            // Counting everything is the list size; otherwise FindTarget requirements are left
            // out. With [ordinary, ordinary, FindTarget], true gives 3 and false gives 2.
            if (countFindTargets)
                return mTargetReqs.Count;

            int count = 0;
            for (int i = 0; i < mTargetReqs.Count; i++)
            {
                if (!mTargetReqs[i].FindTarget)
                    count++;
            }

            return count;
        }

        public FSimTargetReq GetTargetReq(int index)
        {
            // Out-of-range indexes, negatives included, give null instead of throwing.
            if (index < 0 || index >= mTargetReqs.Count)
                return null;
            return mTargetReqs[index];
        }

        // Return the total number of pops that this spell will generate (for UI).
        public int GetPopCount()
        {
            // A spell with no effects gives 0.
            int count = 0;

            for (int i = 0; i < mEffects.Count; i++)
                count += mEffects[i].GetPopCount();

            return count;
        }

        public string GetDamageString(FSimPlayer simPlayer)
        {
            // The first non-empty damage string in effect order wins, so later damaging effects
            // are not shown; empty when no effect produces one.
            for (int i = 0; i < mEffects.Count; i++)
            {
                string str = mEffects[i].GetDamageString(simPlayer);
                if (!string.IsNullOrEmpty(str))
                    return str;
            }
            return "";
        }

        // Sometimes the UI cares if a spell will do any damage or not.
        public bool GetDoesDamage()
        {
            // Like the other GetDoes queries, true as soon as any one effect reports it; a spell
            // with no effects answers false.
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesDamage())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will root/stun or not.
        public bool GetDoesRootOrStun()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                // Either flag on any one effect is enough; a root on one effect and a stun on
                // another both count.
                if (mEffects[i].GetDoesRoot() || mEffects[i].GetDoesStun())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will stun or not.
        public bool GetDoesStun()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesStun())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will root or not.
        public bool GetDoesRoot()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesRoot())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will poison or not.
        public bool GetDoesPoison()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesPoison())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will rend or not.
        public bool GetDoesRend()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesRend())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will heal or not.
        public bool GetDoesHeal()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesHeal())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will conver KO or not.
        public bool GetDoesConvertKO()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                if (mEffects[i].GetDoesConvertKO())
                    return true;
            }
            return false;
        }

        // Sometimes the UI cares if a spell will summon a unit, and if so, which one.
        public string GetSummonProtoUnit()
        {
            for (int i = 0; i < mEffects.Count; i++)
            {
                // First non-empty prototype in effect order; GetSummonProtoUnits below collects
                // all of them.
                string s = mEffects[i].GetSummonProtoUnit();
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
            return "";
        }

        // Compatibility.
        public void GetSummonProtoUnits(List<string> r)
        {
            // Appends to the caller's list without clearing it and skips effects with no summon
            // prototype; equal prototypes from several effects are each added.
            for (int i = 0;i < mEffects.Count;i++)
            {
                string s = mEffects[i].GetSummonProtoUnit();
                if (string.IsNullOrEmpty(s))
                    continue;
                r.Add(s);
            }
        }

        // Sometimes the UI cares if a spell will equip a piece of gear, and if so, which one.
        public string GetEquipProtoGear()
        {
            // First non-empty gear prototype in effect order, or empty when no effect equips gear.
            for (int i = 0; i < mEffects.Count; i++)
            {
                string g = mEffects[i].GetEquipProtoGear();
                if (!string.IsNullOrEmpty(g))
                    return g;
            }
            return "";
        }

        /// <summary>
        /// summonBuffer is zeroed first so every return path sets it. With no requirements every
        /// index reports AnyTile; with some, an out-of-range index reports None.
        /// </summary>
        public CastModes GetCastMode(int index, out int summonBuffer)
        {
            summonBuffer = 0;

            if (mTargetReqs.Count <= 0)
                return CastModes.AnyTile;

            if (index < 0 || index >= mTargetReqs.Count)
                return CastModes.None;

            summonBuffer = mTargetReqs[index].SummonBuffer;
            return mTargetReqs[index].CastMode;
        }

        // Is no targets are needed, this converts a targetData=>resultData.
        public bool FindTargets(FSimWorld simWorld, FRandom random, FSimTargetData parms)
        {
            // validate.
            if (simWorld == null || parms == null)
                return false;

            // Rules run in order, each resolving its tags against the current targets and results
            // and appending picks to parms. A rule whose resolver fails, finds nothing or cannot
            // reach its count makes the call return false, and targets already appended stay in
            // parms.
            for (int i = 0; i < mFindTargetDatas.Count; i++)
            {
                FSimFindTargetData findTargetData = mFindTargetDatas[i];
                FSimPlayer player = parms.GetSourcePlayer(simWorld);
                // A fresh list per rule, so candidates never carry over from one rule to the next.
                List<FSimID> results = new List<FSimID>();
                if (!simWorld.GetLogicalSimIDs(random, parms.SourceID, parms.SecondarySourceID, player,
                                               findTargetData.Tags, parms.Targets, parms.Results, results))
                {
                    return false;
                }
                if (results.Count <= 0)
                    return false;
                // A negative count takes every candidate. The break also leaves the loop over
                // rules, so later rules are not run, though UpdateAddResults still runs.
                if (findTargetData.Count < 0)
                {
                    // Infinite unique results.
                    for (int j = 0;j < results.Count;j++)
                        parms.AddTarget(results[j], simWorld);
                    break;
                }
                // Finite unique results.
                int got = 0;
                // Picks draw from the passed random. Unique removes each pick. UniqueIfPossible
                // removes it only once enough candidates remain to fill the count: with count 3
                // and two candidates, the first pick stays (1 + 2 is not above 3) and can repeat,
                // then later picks are removed. Any other unique type allows repeats.
                while (got < findTargetData.Count && results.Count > 0)
                {
                    // Pick a random unit from the list.
                    int index = random.RangeIntExclusive(0, results.Count);
                    FSimID id = results[index];
                    parms.AddTarget(id, simWorld);
                    got++;
                    if (findTargetData.UniqueType == FSimFindTargetData.UniqueTypes.Unique)
                    {
                        results.Remove(id);
                    }
                    else if (findTargetData.UniqueType == FSimFindTargetData.UniqueTypes.UniqueIfPossible
                             && (got + results.Count) > findTargetData.Count)
                    {
                        results.Remove(id);
                    }
                    
                }
                // Only Unique can fall short here, since the other types never drop the last
                // candidate: with count 3 and two candidates, got stops at 2 and the call fails.
                if (got < findTargetData.Count)
                {
                    return false;
                }
            }

            // Runs last, so added results can read targets picked above.
            UpdateAddResults(simWorld, parms);
            return true;
        }


        /// <summary>
        /// For each rule, the ValueString is resolved through parms.GetResult and, on success, a
        /// result named ResultName is added on top of existing ones; rules that do not resolve are
        /// skipped silently. IgnoreSimID stores FSimID.Ignore with the string instead of the
        /// resolved ID.
        /// </summary>
        public void UpdateAddResults(FSimWorld simWorld, FSimTargetData parms)
        {
            // COMPONENTS can visit there here and add results (on top of existing results).
            for (int i = 0; i < mAddResults.Count; i++)
            {
                string valueString = "";
                FSimID valueID = FSimID.Invalid;
                if (parms.GetResult(simWorld, mAddResults[i].ValueString, FSimID.Invalid, out valueString, out valueID))
                {
                    if (mAddResults[i].IgnoreSimID)
                    {
                        parms.AddResult(mAddResults[i].ResultName, FSimID.Ignore, valueString);
                    }
                    else
                    {
                        parms.AddResult(mAddResults[i].ResultName, valueID, valueString);
                    }
                }
            }

        }

        /// <summary>
        /// Checks in order: the action unit's damage and heal ability, action point payment, then,
        /// only with a requirement, cast mode, target-unit validity and range; the first failing
        /// check returns false. A null targetReq limits the test to the spell-level checks, which
        /// is how CanApply treats targets beyond its requirement list.
        /// </summary>
        public bool CanApplyTargetReq(FSimUnit actionUnit, FPoint2 actionUnitPosition, FSimPlayer actionPlayer, 
            FSimUnit targetUnit, FPoint2 targetPosition, FSimPlayer targetPlayer, FSimTargetReq targetReq, 
            bool checkActionPoints)
        {
            // A damaging spell needs an action unit that does some damage.
            if (GetDoesDamage())
            {
                // A damaging spell fails without an action unit; a healing spell below still
                // dereferences actionUnit, so it needs a non-null action unit.
                if (actionUnit == null || actionUnit.GetDamage() <= 0)
                    return false;
            }


            // same pattern as damage above
            if (GetDoesHeal() && actionUnit.BaseHeal.Value <= 0)
                return false;


            // A zero-cost spell skips this even when checkActionPoints is true.
            if (checkActionPoints && ActionPoints > 0)
            {
                // If the CardID doesn't point to a unit, then there is no ActionUnit.  
                if (actionUnit == null)
                    return false;
                // Check if the action unit can pay the required action points.
                if (actionUnit.CanPayActionPoints(ActionPoints) == false)
                    return false;
            }

            // With the targetReq we start checking if certain target units are fatally flawed.
            if (targetReq != null)
            {
                // If this is a floor tile castMode, the unit must be on floor.
                if (!targetReq.IsValidCastMode(actionPlayer, targetUnit, targetPosition))
                    return false;
                // Unit validity is checked only when a unit is targeted; CanApply passes null for
                // player and tile targets.
                if (targetUnit != null && targetReq.IsValidTargetUnit(actionPlayer, actionUnit, targetUnit) != CanPlayCardResults.Success)
                    return false;
                // Check action-unit-to-target-tile range.
                if (targetReq.CheckRange)
                {
                    // If the CardID doesn't point to a unit, then there is no ActionUnit.  
                    if (actionUnit == null)
                        return false;

                    // Example: action unit at (1,1), target at (3,2) gives distance 3. If the
                    // spell sets min 1 and max 2 and the unit has a max bonus of 1 with no min
                    // bonus, the window is 1 to 3 and distance 3 passes; both bounds are
                    // inclusive.
                    int distance = actionUnitPosition.ManhattanDistanceTo(targetPosition);

                    int minRange = actionUnit.MinimumRange.Value;
                    int maxRange = actionUnit.GetDamageMaximumRange();

                    // If this spell sets its own min/max range, it overrides the unit's range.
                    if (MinimumRange >= 0 && MaximumRange >= 0)
                    {
                        // Unit range bonuses are added on top of the spell's own values.
                        minRange = this.MinimumRange + actionUnit.MinimumRangeBonus;
                        maxRange = this.MaximumRange + actionUnit.MaximumRangeBonus;
                    }
                    if (distance < minRange)
                        return false;
                    if (distance > maxRange)
                        return false;
                }
            }

            return true;
        }


        // Return true if all of the specified spell's effects would pass
        protected bool CheckEffects(FSimWorld simWorld, FRandom random, FSimTargetData parms)
        {
            // One list is reused across effects and cleared before each resolve.
            List<FSimID> simIDs = new List<FSimID>();
            FSimPlayer player = parms.GetSourcePlayer(simWorld);
            for (int i = 0; i < mEffects.Count; i++)
            {
                // Effects flagged to always pass are skipped, so their recipients are not resolved
                // here.
                if (mEffects[i].CheckEffectsAlwaysPasses)
                    continue;

                simIDs.Clear();
                // An unresolvable recipient set fails the whole check; an empty one passes.
                if (!simWorld.GetLogicalSimIDs(random, parms.SourceID, parms.SecondarySourceID, player,
                                               mEffects[i].RecipientTags, parms.Targets, parms.Results, simIDs))
                {
                    return false;
                }
                for (int j = 0; j < simIDs.Count; j++)
                {
                    FSimID id = simIDs[j];
                    // Dispatches on ID type to the matching CanApply overload; an ID of a type not
                    // listed here is not checked.
                    if (id.IDType == FSimID.IDTypes.Unit)
                    {
                        FSimUnit unit = simWorld.GetUnitByID(id.ID);
                        if (!mEffects[i].CanApply(unit, parms))
                        {
                            return false;
                        }
                    }
                    else if (id.IDType == FSimID.IDTypes.Player)
                    {
                        FSimPlayer pl = simWorld.GetPlayer(id.ID);
                        if (!mEffects[i].CanApply(pl, parms))
                        {
                            return false;
                        }
                    }
                    else if (id.IDType == FSimID.IDTypes.Card)
                    {
                        FSimCard card = simWorld.GetCardByID(id.ID);
                        if (!mEffects[i].CanApply(card, parms))
                        {
                            return false;
                        }
                    }
                    else if (id.IDType == FSimID.IDTypes.World)
                    {
                        if (!mEffects[i].CanApply(simWorld, parms))
                        {
                            return false;
                        }
                    }
                    else if (id.IDType == FSimID.IDTypes.Tile)
                    {
                        FPoint2 tile = simWorld.ConvertIDToFPoint2(id.ID);
                        if (!mEffects[i].CanApply(tile, player, parms))
                        {
                            return false;
                        }
                    }
                }
            }
            // All effects passed!
            return true;
        }

        // targetCheckLimit: 
        //    -: don't check effects.
        //    0: just check effects if no targetreqs.
        //    >0: just check number of targets in targetdata, and then effects.
        public CanApplyStatus CanApply(FSimWorld simWorld, FRandom random, FSimTargetData parms, int targetCheckLimit)
        {
            // Negative targetCheckLimit: effects are checked, the target count must equal the
            // requirement count, and every target is tested. Zero: effects are checked only when
            // the spell has no requirements, and no target is tested. Positive: effects are not
            // checked here, at least that many targets must exist, and only the first limit
            // targets are tested. A spell without requirements returns Success after any effect
            // check.
            if (targetCheckLimit < 0 && !CheckEffects(simWorld, random, parms))
            {
                return CanApplyStatus.Fail;
            }

            if (targetCheckLimit == 0 && mTargetReqs.Count <= 0 && !CheckEffects(simWorld, random, parms))
            {
                return CanApplyStatus.Fail;
            }
            if (mTargetReqs.Count <= 0)
                return CanApplyStatus.Success;

            FSimPlayer player = null;
            FSimUnit actionUnit = null;
            FPoint2 actionUnitPosition = FPoint2.invalid;
            // A unit source supplies the player, the action unit and its position; a card or
            // player source supplies only the player, leaving actionUnit null and the position
            // invalid, so any check needing an action unit fails for them.
            if (parms.SourceID.IDType == FSimID.IDTypes.Unit)
            {
                actionUnit = simWorld.GetUnitByID(parms.SourceID.ID);
                if (actionUnit != null)
                {
                    player = actionUnit.Player;
                    actionUnitPosition = actionUnit.Position;
                }
                    
            }
            else if (parms.SourceID.IDType == FSimID.IDTypes.Card)
            {
                FSimCard card = simWorld.GetCardByID(parms.SourceID.ID);
                player = card.Player;
            }
            else if (parms.SourceID.IDType == FSimID.IDTypes.Player)
            {
                player = simWorld.GetPlayer(parms.SourceID.ID);
            }

            if (targetCheckLimit < 0)
            {
                if (parms.Targets.Count != mTargetReqs.Count)
                    return CanApplyStatus.Fail;
            }
            else if (parms.Targets.Count < targetCheckLimit)
            {
                return CanApplyStatus.Fail;
            }

            // For a revenge spell, targets need not be KO'able.
            bool checkKO = true;
            // checkKO is passed into CanApplyTargetReq's checkActionPoints parameter, so a revenge
            // cast skips the action point check.
            if (parms.Revenge)
                checkKO = false;    
            // With a non-negative limit only the first limit targets are tested; a limit of 0
            // tests none.
            int max = parms.Targets.Count;
            if (targetCheckLimit >= 0)
                max = targetCheckLimit;
            for (int idx = 0; idx < max; idx++)
            {
                // A target beyond the requirement list gets a null requirement, so only the
                // spell-level checks apply to it.
                FSimTargetReq targetReq = null;
                if (idx < mTargetReqs.Count)
                    targetReq = mTargetReqs[idx];

                // An optional requirement whose slot holds the placeholder ID is skipped instead
                // of failed.
                if (targetReq != null && targetReq.OptionalIfNoTargets && parms.Targets[idx] == FSimID.OptionalTargetPlaceholder)
                    continue;

                // Targets of other ID types, such as cards, pass without checks.
                if (parms.Targets[idx].IDType == FSimID.IDTypes.Unit)
                {
                    FSimUnit targetUnit = simWorld.GetUnitByID(parms.Targets[idx].ID);
                    // A unit ID that no longer resolves fails the whole check.
                    if (targetUnit == null)
                        return CanApplyStatus.Fail;

                    if (!CanApplyTargetReq(actionUnit, actionUnitPosition, player,
                        targetUnit, targetUnit.Position, targetUnit.Player, targetReq, checkKO))
                    {
                        // The veiled status comes back only when the requirement lists the NotVeil
                        // tag; any other failure, including a veiled unit without that tag, is a
                        // plain Fail.
                        if (targetUnit.Veil && targetReq != null && targetReq.TargetTags.Contains("NotVeil"))
                            return CanApplyStatus.FailTargetVeiled;
                        return CanApplyStatus.Fail;
                    }
                       
                }
                else if (parms.Targets[idx].IDType == FSimID.IDTypes.Player)
                {
                    FSimPlayer targetPlayer = simWorld.GetPlayer(parms.Targets[idx].ID);
                    if (!CanApplyTargetReq(actionUnit, actionUnitPosition, player,
                        null, FPoint2.invalid, targetPlayer, targetReq, checkKO))
                    {
                        return CanApplyStatus.Fail;
                    }
                        
                }
                else if (parms.Targets[idx].IDType == FSimID.IDTypes.Tile)
                {
                    // The tile is converted through the source player's world, and the source
                    // player also stands in as target player.
                    FPoint2 targetPosition = parms.GetTargetAsTile(idx, player.SimWorld);
                    if (!CanApplyTargetReq(actionUnit, actionUnitPosition, player,
                        null, targetPosition, player, targetReq, checkKO))
                    {
                        return CanApplyStatus.Fail;
                    }
                        
                }
            }

            return CanApplyStatus.Success;
        }

        /// <summary>
        /// Effects run on their resolved recipients inside a sub-step and a KO passive stack
        /// bracket, and one vis sequence command is queued per sequence. With checkCanApply the
        /// strictest CanApply mode (limit -1) must succeed first.
        /// </summary>
        public bool Apply(FSimWorld simWorld, FSimTargetData parms, bool checkCanApply)
        {
            if (parms == null)
            {
                FSim.Error("SimSpell::Apply called with null parms, Name=" + Name);
                return false;
            }

            if (checkCanApply && CanApply(simWorld, simWorld.Random, parms, -1) != CanApplyStatus.Success)
                return false;


            // Pushed before any effect runs and popped after the vis commands are added; no return
            // statement sits between the two calls.
            simWorld.SubStepManager.Push(0f, false);

            // Every targets.Add is followed by one AddGroupFlag call, and the extra-targets swap
            // only amends the last flag, so positions in the two stay matched.
            List<List<FSimID>> targets = new List<List<FSimID>>();
            GroupFlags flags = new GroupFlags();

            // If any of the effects were able to apply to anybody, the entire spell was successful.
            simWorld.KOPassiveStackPush();
            // Starts true and is only ever cleared: an effect without ApplyAlwaysPasses that fails
            // to resolve, or fails on any one recipient, makes it false.
            bool result = true;
            FSimPlayer player = parms.GetSourcePlayer(simWorld);
            for (int i = 0; i < mEffects.Count; i++)
            {
                List<FSimID> simIDs = new List<FSimID>();
                if (!simWorld.GetLogicalSimIDs(simWorld.Random, parms.SourceID, parms.SecondarySourceID, player,
                                               mEffects[i].RecipientTags, parms.Targets, parms.Results, simIDs))
                {
                    if (!mEffects[i].ApplyAlwaysPasses)
                        result = false;
                }
                else
                {
                    // Recipient groups are recorded only when the spell has sequences to show
                    // them.
                    if (mSimSequences.Count > 0)
                    {
                        targets.Add(new List<FSimID>(simIDs));
                        flags.AddGroupFlag(1);
                        // For an extra-targets effect, the visual group is replaced by its own
                        // recipients when they resolve; the logical effect below still uses
                        // simIDs.
                        FSimEffectExtraTargets extra = mEffects[i] as FSimEffectExtraTargets;
                        if (extra != null)
                        {
                            List<FSimID> extraTargetsForSequence = new List<FSimID>();
                            if (simWorld.GetLogicalSimIDs(simWorld.Random, parms.SourceID, parms.SecondarySourceID, player,
                                                          extra.RecipientTags, parms.Targets, 
                                                          parms.Results, extraTargetsForSequence))
                            {
                                // For the sequence visualization, these extra targets appear instead of the default ones used
                                // for the actual logical effect.
                                targets[targets.Count - 1] = extraTargetsForSequence;
                                flags.AddToLastAddedFlag(3);
                            }
                        }
                    }

                    // Recipients are applied in resolver order through the AddTo method for their
                    // ID type; the applied ID from AddToUnit is discarded.
                    for (int j = 0; j < simIDs.Count; j++)
                    {
                        FSimID id = simIDs[j];
                        if (id.IDType == FSimID.IDTypes.Unit)
                        {
                            FSimUnit unit = simWorld.GetUnitByID(id.ID);
                            int unitAppliedID = -1; // not used.
                            if (!mEffects[i].AddToUnit(unit, parms, out unitAppliedID) && !mEffects[i].ApplyAlwaysPasses)
                                result = false;
                        }
                        else if (id.IDType == FSimID.IDTypes.Player)
                        {
                            FSimPlayer pl = simWorld.GetPlayer(id.ID);
                            if (!mEffects[i].AddToPlayer(pl, parms) && !mEffects[i].ApplyAlwaysPasses)
                                result = false;
                        }
                        else if (id.IDType == FSimID.IDTypes.Card)
                        {
                            FSimCard card = simWorld.GetCardByID(id.ID);
                            if (!mEffects[i].AddToCard(card, parms) && !mEffects[i].ApplyAlwaysPasses)
                                result = false;
                        }
                        else if (id.IDType == FSimID.IDTypes.World)
                        {
                            if (!mEffects[i].AddToWorld(simWorld, parms) && !mEffects[i].ApplyAlwaysPasses)
                                result = false;
                        }
                        else if (id.IDType == FSimID.IDTypes.Tile)
                        {
                            FPoint2 tile = simWorld.ConvertIDToFPoint2(id.ID);
                            if (!mEffects[i].AddToTile(tile, player, parms) && !mEffects[i].ApplyAlwaysPasses)
                                result = false;
                        }
                    }
                }
            }
            simWorld.KOPassiveStackPop();

            int playerID = -1;
            // The source player's ID goes to each command and the player forms a final one-entry
            // group; with no source player the ID stays -1 and no group is added.
            if (player != null)
            {
                playerID = player.ID;
                // Add the player as a target now.
                List<FSimID> singleID = new List<FSimID>();
                singleID.Add(player.SimID);
                targets.Add(singleID);
                flags.AddGroupFlag(4);
            }

            // Add vis command sequences for each of the spell's sequences.
            for (int i = 0; i < mSimSequences.Count; i++)
            {
                // Every command is given the same targets list, flags object and parms instance.
                FSimSequence sequence = mSimSequences[i];
                FVisCommandSequence visCommand = new FVisCommandSequence(sequence.Name, playerID, targets);
                visCommand.mTargetData = parms;
                visCommand.mGroupFlags = flags;
                visCommand.mDefaultFlags = 2;

                simWorld.AddVisCommand(visCommand, false);
            }

            // Add more time if a sequence was added and this spell applies to the vis time bucket.
            if (mSimSequences.Count > 0 && mApplyToVisTimeBucket)
                simWorld.VisTimeBucket += FSimWorld.cBucketTimeSequence;

            simWorld.SubStepManager.Pop();

            // With no target requirements the effect outcome is ignored and the spell counts as
            // applied.
            if (mTargetReqs.Count <= 0)
            {
                return true;
            }
           
            return result;
        }

        // Enum for results from mUnit.CanApply()
        public enum CanApplyStatus
        {
            /// <summary>
            /// Apply compares against Success, so any other value is a rejection.
            /// </summary>
            Success = 0,
            Fail = 1,
            FailTargetVeiled = 2,
        }



        #region Saving
        /// <summary>
        /// Field order here is the stream layout LoadInternal reads back; ClientInfo is not
        /// written, and LoadInternal leaves it as it is.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(Name);
            writer.Write(ActionPoints);
            writer.Write(MinimumRange);
            writer.Write(MaximumRange);
            writer.WriteRefList(mFindTargetDatas);
            writer.WriteRefList(mTargetReqs);
            writer.WriteRefList(mAddResults);
            writer.WriteRefList(mEffects);
            writer.WriteRefList(mSimSequences);
            writer.Write(OwnerName);
            writer.WriteEnum(OwnerType);
            writer.Write(mApplyToVisTimeBucket);
            writer.Write(BuffEffectTag);
            writer.Write(BuffEffect);
        }

        /// <summary>
        /// Reads fields in the order SaveInternal writes them, gated on the saved version of this
        /// type: before 3 an extra bool is read and discarded, version 0 holds a single find-target
        /// record, before 2 there are no added results, before 4 no owner fields, and before 5 the
        /// bucket flag is false.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            Name = reader.ReadString();
            int version = reader.GetVersion(typeof(FSimSpell));
            ActionPoints = reader.ReadInt();
            MinimumRange = reader.ReadInt();
            MaximumRange = reader.ReadInt();
            if (version < 3)
                reader.ReadBool();
            if (version <= 0)
            {
                // Version 0 stored one record instead of a list; it is appended, so any records
                // already in the list stay.
                FSimFindTargetData findTargetData = reader.ReadRef<FSimFindTargetData>();
                mFindTargetDatas.Add(findTargetData);
            }
            else
            {
                mFindTargetDatas = reader.ReadRefList<FSimFindTargetData>();
            }

            mTargetReqs = reader.ReadRefList<FSimTargetReq>();
            if (version >= 2)
            {
                mAddResults = reader.ReadRefList<FSimAddTargetResult>();
            }
            else
            {
                // Clearing keeps the existing list object instead of assigning a new one.
                mAddResults.Clear();
            }
            mEffects = reader.ReadRefList<FSimEffect>();
            // Loaded effects are pointed back at this spell, as the XML and copy paths do when
            // they create effects.
            for (int i = 0; i < mEffects.Count; i++)
            {
                mEffects[i].Spell = this;
            }
            mSimSequences = reader.ReadRefList<FSimSequence>();
            if (version >= 4)
            {
                OwnerName = reader.ReadString();
                OwnerType = reader.ReadEnum(OwnerTypes.None);
            }
            else
            {
                OwnerName = "";
                OwnerType = OwnerTypes.None;
            }
            if (version >= 5)
            {
                mApplyToVisTimeBucket = reader.ReadBool();
            }
            else
            {
                mApplyToVisTimeBucket = false;
            }
            // Saves before version 6 carry no buff effect; it keeps what Init set.
            if (version >= 6)
            {
                BuffEffectTag = reader.ReadString();
                BuffEffect = reader.ReadString();
            }
        }
        #endregion
    }
}
