/*
 * Builds an AI summary of a spell and predicts its outcome on an AI world copy. The constructor
 * calls GenerateHints, which counts the targets the caster picks and then takes one of three
 * paths: none, one, or two or more. Each path maps every useful effect to a targeting style and an
 * alliance, and merges it into a hint keyed by style, alliance and target index. CheckMixins then
 * builds nested FSimAISpell objects for equipped gear and summoned units and folds their hints in.
 * Apply runs the spell's effects in order against an FSimAIWorld, and IsPredictable reports
 * whether that prediction can be relied on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
    public class FSimAISpell
    {
        /// <summary>
        /// Hints made through GetHint are unique per (How, Who, Target) key, but CheckMixins
        /// appends nested hints directly, so two entries can share a key.
        /// </summary>
        public List<FSimAIPlayHint> Hints = new List<FSimAIPlayHint>();
        /// <summary>
        /// Source spell for both hint generation and Apply; when it is null, no hints are built,
        /// Apply returns false and IsPredictable returns true.
        /// </summary>
        public FSimSpell BaseSpell;

        /// <summary>
        /// Highest target index across all hints: 0 for spells with no picked target, 1 for the
        /// single-target path, and 2 when the second of two picked targets has a hint. Mixin hints
        /// keep the index from their own spell, so they can raise this value too.
        /// </summary>
        public int TargetCount
        {
            get
            {
                if (Hints == null || Hints.Count == 0) return 0;
                return Hints.Max(x => x.Target);
            }
        }


        /// <summary>
        /// Hints are built right away, so the object is ready to use once constructed; a null spell
        /// leaves Hints empty.
        /// </summary>
        public FSimAISpell(FSimSpell spell)
        {
            BaseSpell = spell;
            GenerateHints(spell);
        }

        /// <summary>
        /// Find-or-create by exact key, so effects in one spell that share targeting, alliance and
        /// index all accumulate in one hint instead of producing duplicates. The search is linear
        /// over Hints.
        /// </summary>
        protected FSimAIPlayHint GetHint(FSimAIPlayHint.Targeting t, FSimAIPlayHint.Alliance a, int n)
        {
            FSimAIPlayHint hint = Hints.FirstOrDefault(x => x.How == t && x.Who == a && x.Target == n);
            if (hint == null)
            {
                hint = new FSimAIPlayHint(t, a, n);
                Hints.Add(hint);
            }
            return hint;
        }

        /// <summary>
        /// Clearing first means a second call rebuilds the list rather than appending to it.
        /// </summary>
        protected void GenerateHints(FSimSpell spell)
        {
            Hints.Clear();
            if (spell == null) return;

            // Set up defaults
            FSimAIPlayHint.Targeting how = FSimAIPlayHint.Targeting.None;
            FSimAIPlayHint.Alliance who = FSimAIPlayHint.Alliance.None;
            FSimAIPlayHint.Purpose what = FSimAIPlayHint.Purpose.None;
            FSimAIPlayHint.Stat which = FSimAIPlayHint.Stat.None;
            int? amount = null;
            List<string> unitCountProp = null;
            Dictionary<string, int> namedValues = new Dictionary<string, int>();
            List<string> targetParams = null;

            // Counts only requirements the caster picks (FindTarget false); the engine chooses the
            // others. If any picked requirement carries a "KO" tag, toKO is set, and every heal in
            // the spell is then classed as Rez, not Heal.
            int targetCount = 0;
            bool toKO = false;
            for (int i = 0; i < spell.TargetReqs.Count; i++)
            {
                if (!spell.TargetReqs[i].FindTarget)
                {
                    if (spell.TargetReqs[i].TargetTags.Contains("KO"))
                        toKO = true;

                    targetCount++;
                }
            }


            if (targetCount == 0)   // We only care about no targets or up to 2.
            {
                // With no picked target, every hint built here uses target index 0 and the
                // targeting comes from the effect's recipient tags alone.
                for (int i = 0; i < spell.Effects.Count; i++)
                {
                    FSimEffect effect = spell.Effects[i];
                    // These three effect types never produce hints in any of the three paths.
                    if (effect is FSimEffectExtraTargets || effect is FSimEffectManaPerTurn || effect is FSimEffectSetHitpoints) continue;
                    what = GetPurposeFromEffect(effect, toKO);
                    // Effects with no recognised purpose are dropped before stat and amount are
                    // worked out.
                    if (what == FSimAIPlayHint.Purpose.None) continue;
                    which = GetStatFromEffect(effect);
                    // namedValues is shared by all effects of this spell in list order. An effect
                    // named "Hit" with ValueString "3" records "Hit.DeltaValue" = 3, and a later
                    // effect whose ValueString is "Hit.DeltaValue" then resolves to 3; an earlier
                    // one would get null.
                    amount = GetValueFromEffect(effect, namedValues);
                    // Reset on each effect so a property path from a previous effect is not
                    // attached to this one.
                    unitCountProp = null;
                    // For a value like "UnitCount.Enemy.Units" the path becomes ["Enemy",
                    // "Units"], and the amount falls back to parsing BaseValueString instead.
                    if (amount == null && effect.ValueString.StartsWith("UnitCount."))
                    {
                        unitCountProp = effect.ValueString.Replace("UnitCount.", "").Split('.').ToList();
                        amount = GetValueFromEffect(effect, namedValues, true);
                    }

                    // Defaults to the effect's own recipient tags; the card "Target" branch swaps
                    // in the find-target tags, because there the engine picks the target.
                    List<string> tags = effect.RecipientTags;

                    // Cards
                    if (spell.OwnerType == FSimSpell.OwnerTypes.Card)
                    {
                        if (effect.RecipientTags.Contains("Target"))
                        {
                            // A card effect on "Target" with no picked target must take its target
                            // from find-target data, and only the first entry is consulted.
                            if (spell.FindTargetDatas.Count > 0)
                            {
                                how = FSimAIPlayHint.Targeting.Random;
                                FSimFindTargetData findData = spell.FindTargetDatas[0];
                                who = GetAllianceFromTags(findData.Tags);
                                tags = findData.Tags;
                            }
                            else
                                continue;   // shouldn't get here, but just incase
                        }
                        else if (effect.RecipientTags.Contains("Source"))
                        {
                            // A source-addressed SimIntCard effect changes the owner's cards, not
                            // the owning player.
                            if (effect is FSimEffectSimIntCard)
                            {
                                how = FSimAIPlayHint.Targeting.Cards;
                                who = FSimAIPlayHint.Alliance.Self;
                            }
                            else
                            {
                                how = FSimAIPlayHint.Targeting.Player;
                                who = FSimAIPlayHint.Alliance.Self;
                            }
                        }
                        else if (effect.RecipientTags.Contains("AllPlayers"))
                        {
                            how = FSimAIPlayHint.Targeting.Player;
                            who = FSimAIPlayHint.Alliance.Any;
                        }
                        else if (effect.RecipientTags.Contains("RandomUnit") || effect.RecipientTags.Contains("RandomUnits"))
                        {
                            how = FSimAIPlayHint.Targeting.Random;
                            who = GetAllianceFromTags(effect.RecipientTags);
                        }
                        else
                        {
                            // Any other card recipient set is treated as hitting many units, with
                            // alliance taken from the tags.
                            how = FSimAIPlayHint.Targeting.Many;
                            who = GetAllianceFromTags(effect.RecipientTags);
                        }
                    }
                    else
                    {
                        // Units
                        if (effect.RecipientTags.Contains("Target"))
                        {
                            // For a unit-owned spell, a "Target" effect with no picked target is
                            // assumed to be a single enemy.
                            how = FSimAIPlayHint.Targeting.Single;
                            who = FSimAIPlayHint.Alliance.Enemy;
                        }
                        else if (effect.RecipientTags.Contains("Source"))
                        {
                            // A source effect tagged "Position" is read as an area around the
                            // caster that can hit either side.
                            if (effect.RecipientTags.Contains("Position"))
                            {
                                how = FSimAIPlayHint.Targeting.Area;
                                who = FSimAIPlayHint.Alliance.Any;
                            }
                            else if (effect.RecipientTags.Contains("Player"))
                            {
                                how = FSimAIPlayHint.Targeting.Player;
                                who = FSimAIPlayHint.Alliance.Self;
                            }
                            else
                            {
                                how = FSimAIPlayHint.Targeting.Self;
                                who = FSimAIPlayHint.Alliance.Self;
                            }
                        }
                        else if (effect.RecipientTags.Contains("SecondarySource"))
                        {
                            // SecondarySource effects get no targeting style and are grouped under
                            // the caster's own side.
                            how = FSimAIPlayHint.Targeting.None;
                            who = FSimAIPlayHint.Alliance.Self;
                        }
                        else if (effect.RecipientTags.Contains("AllUnits"))
                        {
                            how = FSimAIPlayHint.Targeting.Many;
                            who = GetAllianceFromTags(effect.RecipientTags);
                        }
                        else if (effect.RecipientTags.Contains("RandomUnit") || effect.RecipientTags.Contains("RandomUnits"))
                        {
                            how = FSimAIPlayHint.Targeting.Random;
                            who = GetAllianceFromTags(effect.RecipientTags);
                        }
                        else
                        {
                            // Unit effects with recipient tags not handled above produce no hint.
                            continue;       // shouldn't get here
                        }
                    }
                    // Every branch above either sets both how and who or skips the effect, so no
                    // value carries over from a previous effect.
                    FSimAIPlayHint hint = GetHint(how, who, 0);
                    hint.AddEffect(what, which, amount, unitCountProp);

                    // Add recipient tags for the simint effects, supports
                    // stuff like only targeting structures
                    if (tags != null && hint.Tags.Count == 0)
                    {
                        hint.SetTags(tags);
                    }


                    // Runs after AddEffect so that a gear hint already has its Buff/Gear effect
                    // when CheckMixins tests it.
                    CheckMixins(effect, hint);
                }
                // Return keeps the one-target and multi-target paths from also running.
                return;
            }

            // Single Target
            if (targetCount == 1)
            {
                // With exactly one picked requirement the loop assigns once, so targetNum is its
                // position in TargetReqs, which can be non-zero when find-target requirements come
                // first. For example [FindTarget, Unit tagged "Enemy"] gives targetNum 1, how
                // Single, who Enemy.
                int targetNum = 0;
                targetParams = null;
                for (int i = 0; i < spell.TargetReqs.Count; i++)
                {
                    if (!spell.TargetReqs[i].FindTarget)
                    {
                        targetNum = i;
                        FSimTargetReq r = spell.TargetReqs[i];
                        how = GetTargetingFromCastMode(r);
                        who = GetAllianceFromTags(r.TargetTags);
                    }
                }

                for (int i = 0; i < spell.Effects.Count; i++)
                {
                    amount = null;
                    unitCountProp = null;
                    // Reset for each effect to the picked target's tags; the branches below may
                    // replace them.
                    targetParams = spell.TargetReqs[targetNum].TargetTags;

                    FSimEffect effect = spell.Effects[i];
                    FSimAIPlayHint.Targeting effectHow = FSimAIPlayHint.Targeting.None;
                    FSimAIPlayHint.Alliance effectWho = FSimAIPlayHint.Alliance.None;

                    if (effect is FSimEffectExtraTargets || effect is FSimEffectManaPerTurn || effect is FSimEffectSetHitpoints) continue;
                    what = GetPurposeFromEffect(effect, toKO);
                    if (what == FSimAIPlayHint.Purpose.None) continue;
                    which = GetStatFromEffect(effect);
                    amount = GetValueFromEffect(effect, namedValues);
                    if (amount == null && effect.ValueString.StartsWith("UnitCount."))
                    {
                        unitCountProp = effect.ValueString.Replace("UnitCount.", "").Split('.').ToList();
                        amount = GetValueFromEffect(effect, namedValues, true);
                    }

                    // Matches tags like ["Target", "1"], where the second entry is a TargetReqs
                    // index. A bare ["Target"] with no index fails this test and, lacking the
                    // other tags, is dropped below. Area damage is checked first, so it becomes
                    // Area/Any whatever the index.
                    if (effect.RecipientTags.Count > 1 && effect.RecipientTags[0] == "Target")
                    {
                        if (effect is FSimEffectDamageArea)
                        {
                            effectHow = FSimAIPlayHint.Targeting.Area;
                            effectWho = FSimAIPlayHint.Alliance.Any;
                        }
                        else if (effect.RecipientTags[1] == targetNum.ToString())
                        {
                            // The index names the picked requirement, so the effect inherits its
                            // cast-mode targeting and alliance.
                            effectHow = how;
                            effectWho = who;
                        }
                        else
                        {
                            // Any other index points at a requirement the engine fills, so the
                            // first find-target data supplies alliance and tags.
                            if (spell.FindTargetDatas.Count > 0)
                            {
                                effectHow = FSimAIPlayHint.Targeting.Random;
                                FSimFindTargetData findData = spell.FindTargetDatas[0];
                                effectWho = GetAllianceFromTags(findData.Tags);
                                targetParams = findData.Tags;
                            }
                            else
                                continue;   // shouldn't get here, but just incase
                        }
                    }
                    else if (effect.RecipientTags.Contains("Source"))
                    {
                        // On a card spell the source is the owning player.
                        if (spell.OwnerType == FSimSpell.OwnerTypes.Card)
                        {
                            effectHow = FSimAIPlayHint.Targeting.Player;
                            effectWho = FSimAIPlayHint.Alliance.Self;
                        }
                        else if (effect is FSimEffectAnimation)
                        {
                            // On a unit spell, a source-tagged attack or heal animation is read as
                            // striking one enemy or healing one ally; other animations give no
                            // hint.
                            FSimEffectAnimation anim = effect as FSimEffectAnimation;
                            if (anim.Attack)
                            {
                                effectHow = FSimAIPlayHint.Targeting.Single;
                                effectWho = FSimAIPlayHint.Alliance.Enemy;
                            }
                            else if (anim.Heal)
                            {
                                effectHow = FSimAIPlayHint.Targeting.Single;
                                effectWho = FSimAIPlayHint.Alliance.Ally;
                            }
                            else
                                continue;   // not a hint
                        }
                        else
                        {
                            // Other source effects on a unit spell change the caster itself;
                            // targetParams still holds the picked target's tags here.
                            effectHow = FSimAIPlayHint.Targeting.Self;
                            effectWho = FSimAIPlayHint.Alliance.Self;
                        }
                    }
                    else if (effect.RecipientTags.Contains("AllUnits"))
                    {
                        effectHow = FSimAIPlayHint.Targeting.Many;
                        effectWho = GetAllianceFromTags(effect.RecipientTags);
                        targetParams = effect.RecipientTags;
                    }
                    else if (effect.RecipientTags.Contains("RandomUnit") || effect.RecipientTags.Contains("RandomUnits"))
                    {
                        effectHow = FSimAIPlayHint.Targeting.Random;
                        effectWho = GetAllianceFromTags(effect.RecipientTags);
                        targetParams = effect.RecipientTags;
                    }
                    else
                    {
                        continue;       // shouldn't get here
                    }

                    // All hints in this path use index 1, including self and player hints.
                    FSimAIPlayHint hint = GetHint(effectHow, effectWho, 1);
                    hint.AddEffect(what, which, amount, unitCountProp);

                    // Add recipient tags for the simint effects, supports
                    // stuff like only targeting structures
                    if (targetParams != null && hint.Tags.Count == 0)
                    {
                        hint.SetTags(targetParams);
                    }

                    CheckMixins(effect, hint);
                }
                return;
            }

            // Multi Targets
            if (spell.TargetReqs.Count < 2) return;

            FSimAIPlayHint.Targeting how1 = FSimAIPlayHint.Targeting.None;
            FSimAIPlayHint.Alliance who1 = FSimAIPlayHint.Alliance.None;
            List<string> tags1 = null;
            FSimAIPlayHint.Targeting how2 = FSimAIPlayHint.Targeting.None;
            FSimAIPlayHint.Alliance who2 = FSimAIPlayHint.Alliance.None;
            List<string> tags2 = null;

            FSimTargetReq req = spell.TargetReqs[0];
            how1 = GetTargetingFromCastMode(req);
            who1 = GetAllianceFromTags(req.TargetTags);
            tags1 = req.TargetTags;

            req = spell.TargetReqs[1];
            how2 = GetTargetingFromCastMode(req);
            who2 = GetAllianceFromTags(req.TargetTags);
            tags2 = req.TargetTags;
            for (int i = 0; i < spell.Effects.Count; i++)
            {
                amount = null;
                unitCountProp = null;
                int targetNum = 0;
                targetParams = null;

                FSimEffect effect = spell.Effects[i];
                if (effect is FSimEffectExtraTargets || effect is FSimEffectManaPerTurn || effect is FSimEffectSetHitpoints) continue;
                what = GetPurposeFromEffect(effect, toKO);
                if (what == FSimAIPlayHint.Purpose.None) continue;
                which = GetStatFromEffect(effect);
                amount = GetValueFromEffect(effect, namedValues);
                if (amount == null && effect.ValueString.StartsWith("UnitCount."))
                {
                    unitCountProp = effect.ValueString.Replace("UnitCount.", "").Split('.').ToList();
                    amount = GetValueFromEffect(effect, namedValues, true);
                }

                // Only effects addressed as ["Target", "0"] or ["Target", "1"] produce hints here;
                // source, all-unit and random-unit effects are dropped. Index 0 becomes hint
                // target 1 and index 1 becomes target 2.
                if (effect.RecipientTags.Count > 1 && effect.RecipientTags[0] == "Target")
                {
                    if (effect.RecipientTags[1] == "0")
                    {
                        how = how1;
                        who = who1;
                        targetParams = tags1;
                        targetNum = 0;
                    }
                    else if (effect.RecipientTags[1] == "1")
                    {
                        how = how2;
                        who = who2;
                        targetParams = tags2;
                        targetNum = 1;
                    }
                    else
                        continue;
                }
                else
                    continue;

                // how and who were set in the branch above, since every other case skips the
                // effect.
                FSimAIPlayHint hint = GetHint(how, who, targetNum + 1);
                hint.AddEffect(what, which, amount, unitCountProp);

                // Add recipient tags for the simint effects, supports
                // stuff like only targeting structures
                if (targetParams != null && hint.Tags.Count == 0)
                {
                    hint.SetTags(targetParams);
                }

                CheckMixins(effect, hint);
            }
        }

        /// <summary>
        /// Type tests run top to bottom and the first match returns.
        /// </summary>
        protected FSimAIPlayHint.Purpose GetPurposeFromEffect(FSimEffect e, bool toKO)
        {
            if (e is FSimEffectAddActionPoint)
                return FSimAIPlayHint.Purpose.AP;
            else if (e is FSimEffectAddMana)
                return FSimAIPlayHint.Purpose.Mana;
            else if (e is FSimEffectAnimation)
            {
                // An animation that is neither attack nor heal falls out of this branch and
                // reaches the final None.
                FSimEffectAnimation anim = e as FSimEffectAnimation;

                if (anim.Attack)
                    return FSimAIPlayHint.Purpose.Attack;
                else if (anim.Heal)
                {
                    // Either a picked KO requirement anywhere in the spell or a KO tag on this
                    // effect makes a heal a Rez.
                    if (toKO || e.RecipientTags.Contains("KO"))
                        return FSimAIPlayHint.Purpose.Rez;
                    else
                        return FSimAIPlayHint.Purpose.Heal;
                }
            }
            else if (e is FSimEffectArmorUnit)
            {
                // "X.DeltaValue" gives None, so the effect is dropped, and "X.MaximumArmor" gives
                // Buff. An integer above 0 is Buff and 0 or below is Debuff, so "5" is Buff while
                // "0" and "-2" are Debuff. Any other string is AmbiBuff.
                if (e.ValueString.Contains(".DeltaValue")) return FSimAIPlayHint.Purpose.None;
                else if (e.ValueString.Contains(".MaximumArmor")) return FSimAIPlayHint.Purpose.Buff;

                int param;
                if (int.TryParse(e.ValueString, out param))
                {
                    if (param > 0)
                        return FSimAIPlayHint.Purpose.Buff;
                    return FSimAIPlayHint.Purpose.Debuff;
                }
                return FSimAIPlayHint.Purpose.AmbiBuff;
            }
            else if (e is FSimEffectCleanseUnit)
                return FSimAIPlayHint.Purpose.Cleanse;
            else if (e is FSimEffectConvertUnit || e is FSimEffectDestroyUnit ||
                e is FSimEffectDestroyAndSummon || e is FSimEffectUnsummon)
                return FSimAIPlayHint.Purpose.Destroy;
            else if (e is FSimEffectDamageArea || e is FSimEffectDamageCrystals ||
                e is FSimEffectDamageUnit)
                return FSimAIPlayHint.Purpose.Damage;
            else if (e is FSimEffectDrawCard || e is FSimEffectGrantCard || e is FSimEffectMulligan)
                return FSimAIPlayHint.Purpose.CardDraw;
            else if (e is FSimEffectEquipGear || e is FSimEffectShieldUnit || e is FSimEffectVeil)
                return FSimAIPlayHint.Purpose.Buff;
            else if (e is FSimEffectForcedMove || e is FSimEffectSetPosition || e is FSimEffectSlideRow ||
                e is FSimEffectSlideUnit)
                return FSimAIPlayHint.Purpose.Movement;
            else if (e is FSimEffectHealUnit)
            {
                // Same KO rule as the heal animation above.
                if (toKO || e.RecipientTags.Contains("KO"))
                    return FSimAIPlayHint.Purpose.Rez;
                else
                    return FSimAIPlayHint.Purpose.Heal;
            }
            else if (e is FSimEffectPoisonUnit)
                return FSimAIPlayHint.Purpose.Poison;
            else if (e is FSimEffectRevenge || e is FSimEffectRootUnit || e is FSimEffectStunUnit)
                return FSimAIPlayHint.Purpose.Debuff;
            else if (e is FSimEffectSetHitpoints)
            {
                if (e.ValueString.Contains(".FinalValue")) return FSimAIPlayHint.Purpose.None;
                return FSimAIPlayHint.Purpose.Debuff;
            }
            else if (e is FSimEffectSimIntCard)
            {
                // Every SimIntCard effect is classed as Mana, whatever it changes.
                return FSimAIPlayHint.Purpose.Mana;
            }
            else if (e is FSimEffectArmorUnit && e.ValueString.Contains(".MaximumArmor"))
                return FSimAIPlayHint.Purpose.ArmorRestore;
            else if (e is FSimEffectSimIntUnit)
            {
                // Set to "0" is Debuff and any other Set is AmbiBuff. Multiply is Buff and Divide
                // is Debuff. Add is Debuff only for a negative integer literal, so "-1" is Debuff
                // while "2" or "Hit.DeltaValue" is Buff. Any other op gives None.
                FSimEffectSimIntUnit eUnit = e as FSimEffectSimIntUnit;
                if (eUnit.Op == FSimEffect.Ops.Set)
                {
                    if (e.ValueString == "0")
                        return FSimAIPlayHint.Purpose.Debuff;
                    return FSimAIPlayHint.Purpose.AmbiBuff;
                }
                else if (eUnit.Op == FSimEffect.Ops.Multiply)
                    return FSimAIPlayHint.Purpose.Buff;
                else if (eUnit.Op == FSimEffect.Ops.Divide)
                    return FSimAIPlayHint.Purpose.Debuff;
                else if (eUnit.Op == FSimEffect.Ops.Add)
                {
                    int param;
                    if (int.TryParse(e.ValueString, out param) && param < 0)
                        return FSimAIPlayHint.Purpose.Debuff;
                    return FSimAIPlayHint.Purpose.Buff;
                }

                return FSimAIPlayHint.Purpose.None;
            }
            else if (e is FSimEffectSummonUnit)
            {
                return FSimAIPlayHint.Purpose.Summon;
            }
            return FSimAIPlayHint.Purpose.None;
        }

        /// <summary>
        /// A stat is reported only for SimIntUnit properties and a few status effects; damage,
        /// heal, movement and similar effects give None.
        /// </summary>
        public FSimAIPlayHint.Stat GetStatFromEffect(FSimEffect e)
        {
            if (e is FSimEffectSimIntUnit)
                return GetStatFromSimIntUnit(e as FSimEffectSimIntUnit);
            else if (e is FSimEffectStunUnit)
                return FSimAIPlayHint.Stat.Stun;
            else if (e is FSimEffectRootUnit)
                return FSimAIPlayHint.Stat.Root;
            else if (e is FSimEffectEquipGear)
                return FSimAIPlayHint.Stat.Gear;
            else if (e is FSimEffectVeil)
                return FSimAIPlayHint.Stat.Veil;
            else if (e is FSimEffectRevenge)
                return FSimAIPlayHint.Stat.Revenge;
            else if (e is FSimEffectShieldUnit)
                return FSimAIPlayHint.Stat.Shield;

            return FSimAIPlayHint.Stat.None;
        }

        /// <summary>
        /// Property names not listed map to None, so such an effect keeps its purpose but has no
        /// stat.
        /// </summary>
        public FSimAIPlayHint.Stat GetStatFromSimIntUnit(FSimEffectSimIntUnit eUnit)
        {
            if (eUnit == null)
                return FSimAIPlayHint.Stat.None;

            switch (eUnit.PropertyName)
            {
                case "MaximumHitpoints":
                    return FSimAIPlayHint.Stat.Health;
                case "BaseDamage":
                    return FSimAIPlayHint.Stat.Attack;
                case "BaseHeal":
                    return FSimAIPlayHint.Stat.Healing;
                case "Chain":
                    return FSimAIPlayHint.Stat.Chain;
                case "MaximumArmor":
                    return FSimAIPlayHint.Stat.Armor;
                case "MaximumActionPoints":
                    return FSimAIPlayHint.Stat.AP;
                case "MoveRange":
                    return FSimAIPlayHint.Stat.Move;
                case "Pierce":
                    return FSimAIPlayHint.Stat.Pierce;
                case "BaseDamageArea":
                    return FSimAIPlayHint.Stat.DamageArea;
                default:
                    return FSimAIPlayHint.Stat.None;
            }
        }

        /// <summary>
        /// Parses the raw value or, failing that, looks it up among values recorded earlier. A
        /// parsed value is also stored under "Name.DeltaValue", and only the first value for a name
        /// is kept. With checkBase, an effect "Hit" with ValueString "UnitCount.Enemy" and
        /// BaseValueString "2" returns 2 and records "Hit.DeltaValue" = 2. Non-numeric strings not
        /// yet recorded return null.
        /// </summary>
        public int? GetValueFromEffect(FSimEffect e, Dictionary<string, int> namedValues, bool checkBase = false)
        {
            int amount = 0;
            string valueString = checkBase ? e.BaseValueString : e.ValueString;

            if (int.TryParse(valueString, out amount))
            {
                if (!String.IsNullOrEmpty(e.Name) && !namedValues.ContainsKey(e.Name + ".DeltaValue"))
                    namedValues.Add(e.Name + ".DeltaValue", amount);
                return amount;
            }
            else if (namedValues.ContainsKey(valueString))
            {
                return namedValues[valueString];
            }
            return null;
        }

        /// <summary>
        /// Both row cast modes fold into Row; cast modes not listed give None.
        /// </summary>
        public FSimAIPlayHint.Targeting GetTargetingFromCastMode(FSimTargetReq req)
        {
            switch (req.CastMode)
            {
                case FSimSpell.CastModes.AnyTile:
                    return FSimAIPlayHint.Targeting.AnyTile;
                case FSimSpell.CastModes.EmptyTile:
                    return FSimAIPlayHint.Targeting.EmptyTile;
                case FSimSpell.CastModes.SummonPosition:
                    return FSimAIPlayHint.Targeting.SummonTile;
                case FSimSpell.CastModes.AnyRow:
                case FSimSpell.CastModes.AnyRowWithHero:
                    return FSimAIPlayHint.Targeting.Row;
                case FSimSpell.CastModes.Unit:
                    return FSimAIPlayHint.Targeting.Single;
                default:
                    return FSimAIPlayHint.Targeting.None;
            }
        }

        /// <summary>
        /// "Ally" wins over "Enemy" when both are present, and a list with neither gives Any.
        /// </summary>
        public FSimAIPlayHint.Alliance GetAllianceFromTags(List<string> list)
        {
            if (list.Contains("Ally"))
                return FSimAIPlayHint.Alliance.Ally;
            else if (list.Contains("Enemy"))
                return FSimAIPlayHint.Alliance.Enemy;
            return FSimAIPlayHint.Alliance.Any;
        }

        /// <summary>
        /// Nested FSimAISpell objects run their own GenerateHints, so mixins can nest. When this
        /// hint is a gear buff, the equip spell's effects whose hint is Single targeting are merged
        /// into this hint without unit-count paths. The equip spell's other hints, and every hint
        /// of a summoned unit's summon spell, are appended as-is, outside GetHint.
        /// </summary>
        public void CheckMixins(FSimEffect e, FSimAIPlayHint hint)
        {
            if (e is FSimEffectEquipGear && e.AIPredictable())
            {
                FSimEffectEquipGear eGear = e as FSimEffectEquipGear;

                FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(eGear.GearTypeName);

                if (protoGear != null && protoGear.EquipSpell != null)
                {
                    // Built only for effects marked AI-predictable and when the gear lookup
                    // returns a proto with an equip spell.
                    FSimAISpell spellHints = new FSimAISpell(protoGear.EquipSpell);

                    if (hint.Is(null, null, FSimAIPlayHint.Purpose.Buff, FSimAIPlayHint.Stat.Gear))
                    {
                        for (int i = 0; i < spellHints.Hints.Count; i++)
                        {
                            if (spellHints.Hints[i].Is(FSimAIPlayHint.Targeting.Single, null, null, null))
                            {
                                for (int j = 0; j < spellHints.Hints[i].Effects.Count; j++)
                                {
                                    FSimAIPlayHint.EffectHint eHint = spellHints.Hints[i].Effects[j];
                                    hint.AddEffect(eHint.What, eHint.Which, eHint.Amount, null);
                                }
                            }
                            else
                                Hints.Add(spellHints.Hints[i]);
                        }
                    }
                    else
                        Hints.AddRange(spellHints.Hints);
                }
            }
            if (e is FSimEffectSummonUnit && e.AIPredictable())
            {
                FSimEffectSummonUnit eUnit = e as FSimEffectSummonUnit;

                FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(eUnit.UnitTypeName);

                if (protoUnit != null && protoUnit.SummonSpell != null)
                {
                    FSimAISpell spellHints = new FSimAISpell(protoUnit.SummonSpell);

                    Hints.AddRange(spellHints.Hints);
                }
            }
        }

        /// <summary>
        /// Same as the overload below but drops the index of the failing effect.
        /// </summary>
        public bool Apply(FSimAIWorld world, FSimTargetData data, out bool includesNonPredictible)
        {
            int failed;
            return Apply(world, data, out includesNonPredictible, out failed);
        }

        /// <summary>
        /// Add-results are resolved first, because effects can read them from data; a result that
        /// AIGetResult cannot resolve is skipped. Effects then run in list order. Unpredictable
        /// effects are not applied but set includesNonPredictible, and ignorable ones are skipped.
        /// The first failure returns false unless that effect is marked ApplyAlwaysPasses, and
        /// effects already applied are not undone here.
        /// </summary>
        public bool Apply(FSimAIWorld world, FSimTargetData data, out bool includesNonPredictible, out int failedEffect)
        {
            // Outputs are set before the null check, so a null spell returns false with
            // failedEffect at -1.
            includesNonPredictible = false;
            failedEffect = -1;
            if (BaseSpell == null)
                return false;

            for (int i = 0; i < BaseSpell.AddResults.Count; i++)
            {
                FSimAddTargetResult r = BaseSpell.AddResults[i];
                if (!String.IsNullOrEmpty(r.ResultName) && !String.IsNullOrEmpty(r.ValueString))
                {
                    string val = "";
                    if (data.AIGetResult(world, r.ValueString, out val))
                    {
                        data.AddResult(r.ResultName, FSimID.Invalid, val);
                    }
                }
            }

            // The KO passive stack is pushed before effects run and popped after, including on an
            // early return on a failed effect.
            world.KOPassiveStackPushAI();
            for (int i = 0; i < BaseSpell.Effects.Count; i++)
            {
                // Set before each attempt so that an early return leaves the failing position.
                // With effects [a, b, c] and b failing, failedEffect is 1; after full success it
                // is reset to -1.
                failedEffect = i;

                if (!BaseSpell.Effects[i].AIPredictable())
                {
                    includesNonPredictible = true;
                }
                else if (!BaseSpell.Effects[i].AIIgnorable())
                {
                    bool succeed = ApplySpellEffect(BaseSpell.Effects[i], world, data);
                    if (!succeed && !BaseSpell.Effects[i].ApplyAlwaysPasses)
                    {
                        world.KOPassiveStackPopAI();
                        return false;
                    }
                }
            }
            world.KOPassiveStackPopAI();

            failedEffect = -1;
            return true;
        }

        /// <summary>
        /// The world resolves the effect's recipient tags against data into concrete IDs, and
        /// failing to resolve or getting no IDs counts as failure. Each ID is dispatched by type to
        /// the effect's matching AIApply method. A missing unit, card or player, an invalid tile,
        /// an unknown ID type or any one failed target returns false at once, with earlier targets
        /// already changed.
        /// </summary>
        protected bool ApplySpellEffect(FSimEffect effect, FSimAIWorld world, FSimTargetData data)
        {
            List<FSimID> targets = new List<FSimID>();
            if (!world.GetLogicalSimIDs(data, effect.RecipientTags, targets))
                return false;

            if (targets.Count == 0)
                return false;

            for (int i = 0; i < targets.Count; i++)
            {
                FSimID targetID = targets[i];
                bool succeed = false;
                switch (targetID.IDType)
                {
                    case FSimID.IDTypes.Unit:
                        FSimAIUnit u = world.GetUnit(targetID.ID);
                        if (u == null)
                            return false;
                        succeed = effect.AIApplyUnit(u, world, data);
                        break;
                    case FSimID.IDTypes.Card:
                        FSimAICard c = world.GetCard(targetID.ID);
                        if (c == null)
                            return false;
                        succeed = effect.AIApplyCard(c, world, data);
                        break;
                    case FSimID.IDTypes.Player:
                        FSimAIPlayer p = world.GetPlayer(targetID.ID);
                        if (p == null)
                            return false;
                        succeed = effect.AIApplyPlayer(p, world, data);
                        break;
                    case FSimID.IDTypes.Tile:
                        FPoint2 tile = world.World.ConvertIDToFPoint2(targetID.ID);
                        if (tile.IsInvalid)
                            return false;
                        succeed = effect.AIApplyTile(tile, world, data);
                        break;
                    case FSimID.IDTypes.World:
                        succeed = effect.AIApplyWorld(world, data);
                        break;
                    default:
                        return false;
                }
                if (!succeed)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A recipient-tag string containing "Random" (such as RandomUnit or RandomUnits) makes the
        /// spell unpredictable, as does any effect not marked AI-predictable. This is stricter than
        /// Apply, which only flags effects that are not AI-predictable and still reports success.
        /// </summary>
        public bool IsPredictable()
        {
            if (BaseSpell == null)
                return true;

            for (int i = 0; i < BaseSpell.Effects.Count; i++)
            {
                if (BaseSpell.Effects[i].GetRecipientTagsAsString().Contains("Random"))
                    return false;

                if (!BaseSpell.Effects[i].AIPredictable())
                    return false;
            }
            return true;
        }
    }
}
