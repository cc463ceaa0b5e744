/*
 * Describes what a play does in terms the AI can query: how it targets, which side it affects, a
 * target number, and a list of effect hints. Each effect hint pairs a purpose with a stat and an
 * optional amount. Effects are added through AddEffect, which keeps at most one hint per purpose
 * and stat pair. They are read back through GetEffect, Is, IsNot and IsOnly, where a null filter
 * matches any value. ToString builds a compact text form of the hint followed by its effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
    public class FSimAIPlayHint
    {
        public enum Targeting { None, Player, Many, Single, AnyTile, EmptyTile, SummonTile, Row, Area, Random, Self, Cards }
        public enum Alliance { None, Any, Ally, Enemy, Self }
        public enum Purpose { None, Attack, Damage, Destroy, Heal, Rez, Buff, Debuff, AmbiBuff, Summon, TechnicalHeal, Stomp, CardDraw, AP, Mana, Cleanse, Movement, Poison, ArmorRestore }
        public enum Stat { None, Attack, Healing, Health, Armor, AP, Move, Chain, Pierce, DamageArea, Gear, Stun, Root, Veil, Shield, Revenge }

        /// <summary>
        /// One effect of a play. Amount may be null when unknown. AmountTags, when set, make the
        /// amount depend on how many units on the board match those tags.
        /// </summary>
        public class EffectHint
        {
            public Purpose What;
            public Stat Which;
            public int? Amount;
            public List<string> AmountTags;
            public EffectHint(Purpose p, Stat s, int? a, List<string> aTags)
            {
                What = p;
                Which = s;
                Amount = a;
                AmountTags = aTags;
            }

            /// <summary>
            /// Counts units matching AmountTags for the player and adds the fixed Amount if
            /// present; 3 matching units and Amount 2 give 5. Without tags, world or player, it
            /// falls back to Amount, or null when that is unset.
            /// </summary>
            public int? GetAmount(FSimAIWorld world, FSimPlayer player)
            {
                if (AmountTags != null && world != null && player != null)
                {
                    int amt = world.GetUnitsByTags(AmountTags, player).Count;
                    if (Amount.HasValue)
                        amt += Amount.Value;
                    return amt;
                }

                if (Amount.HasValue)
                    return Amount.Value;
                return null;
            }

            public override string ToString()
            {
                // ToString shows only the fixed Amount, so a tag-based amount with no fixed part
                // prints as ?.
                string amt = Amount.HasValue ? Amount.Value.ToString() : "?";
                switch (What)
                {
                    case Purpose.Destroy:
                        return String.Format("[{0}]", What);
                    case Purpose.Buff:
                    case Purpose.Debuff:
                    case Purpose.AmbiBuff:
                        // Status-like stats print without an amount; numeric stats such as Attack,
                        // Health or Armor include it.
                        switch (Which)
                        {
                            case Stat.None:
                            case Stat.Pierce:
                            case Stat.Gear:
                            case Stat.Stun:
                            case Stat.Root:
                            case Stat.Veil:
                            case Stat.Shield:
                            case Stat.Revenge:
                                return String.Format("[{0} {1}]", What, Which);
                            default:
                                return String.Format("[{0} {1} {2}]", What, Which, amt);
                        }
                    case Purpose.Summon:
                        return String.Format("[{0}]", What);

                    case Purpose.TechnicalHeal:
                        return String.Format("[{0}]", What);
                    case Purpose.Stomp:
                        return String.Format("[{0}]", What);
                    case Purpose.CardDraw:
                        return String.Format("[{0}]", What);

                    case Purpose.Cleanse:
                        return String.Format("[{0}]", What);

                    case Purpose.Movement:
                        return String.Format("[{0}]", What);

                    case Purpose.Poison:
                        return String.Format("[{0}]", What);

                    default:
                        // Example: Purpose.Attack with Amount 3 prints [Attack 3].
                        return String.Format("[{0} {1}]", What, amt);
                }
            }
        }

        public Targeting How;
        public Alliance Who;
        /// <summary>
        /// ToString prints this after targeting and alliance unless it is 0.
        /// </summary>
        public int Target;
        public List<EffectHint> Effects = new List<EffectHint>();
        public List<string> Tags = new List<string>();

        public FSimAIPlayHint(Targeting t, Alliance a, int n)
        {
            How = t;
            Who = a;
            Target = n;
        }

        /// <summary>
        /// Clears Tags first, so a null or empty list leaves no tags. A first tag such as Target or
        /// Source adds nothing. A first tag of AllUnits, RandomUnits or RandomUnit is dropped and
        /// the tags after it are kept, so [RandomUnits, X] becomes [X]. Any other first tag keeps
        /// the whole list.
        /// </summary>
        public void SetTags(List<string> tags)
        {
            Tags.Clear();
            if (tags == null)
                return;

            // only add tags that can indicate how many targets there are; otherwise the state of the board could imply the wrong spell type
            if (tags.Count > 0)
            {
                switch(tags[0])
                {
                    case "Target":
                    case "Source":
                    case "AllPlayers":
                    case "Result":
                    case "RandomEmptyTile":
                        break; // should not see these (right?), and mean just 1 target anyway
                    case "AllUnits":
                    case "RandomUnits":
                    case "RandomUnit":
                        // should have second tag indicating range to add
                        Tags.AddRange(tags.GetRange(1, tags.Count - 1));
                        break;
                    default:
                        // just 1 tag = something like attack, BattleReactions, etc so just use
                        Tags.AddRange(tags);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the first effect that matches every given filter. With both filters null it
        /// returns the first effect, and it returns null when nothing matches or Effects is empty.
        /// </summary>
        public EffectHint GetEffect(Purpose? p, Stat? s)
        {
            for (int i = 0; i < Effects.Count; i++)
            {
                if (p.HasValue && p.Value != Effects[i].What)
                    continue;
                if (s.HasValue && s.Value != Effects[i].Which)
                    continue;
                return Effects[i];
            }
            return null;
        }

        /// <summary>
        /// Adds an effect unless one with the same purpose and stat already exists; in that case
        /// the existing hint is returned and a and aTags are ignored. A Heal is stored as
        /// TechnicalHeal once a Buff Health effect is present, so the order in which effects are
        /// added decides which purpose a heal gets.
        /// </summary>
        public EffectHint AddEffect(Purpose p, Stat s = Stat.None, int? a = null, List<string> aTags = null)
        {
            if (p == Purpose.Heal && Is(null, null, Purpose.Buff, Stat.Health)) // temp
                p = Purpose.TechnicalHeal;

            EffectHint hint = Effects.FirstOrDefault(x => x.What == p && x.Which == s);
            if (hint == null)
            {
                hint = new EffectHint(p, s, a, aTags);
                Effects.Add(hint);
            }
            return hint;
        }

        /// <summary>
        /// True when the given targeting and alliance match and, if a purpose or stat is given, at
        /// least one effect matches all given effect filters. With an effect filter and no effects
        /// it returns false.
        /// </summary>
        public bool Is(Targeting? t, Alliance? a, Purpose? p, Stat? s)
        {
            if (t.HasValue && t.Value != How)
                return false;
            if (a.HasValue && a.Value != Who)
                return false;
            if (!p.HasValue && !s.HasValue)
                return true;
            for (int i = 0; i < Effects.Count; i++)
            {
                if (p.HasValue && p.Value != Effects[i].What)
                    continue;
                if (s.HasValue && s.Value != Effects[i].Which)
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is not the negation of Is. It returns false if the targeting or alliance equals the
        /// given one, or if any effect has the given purpose or the given stat; either match is
        /// enough. With no effects it returns true once the targeting and alliance checks pass.
        /// </summary>
        public bool IsNot(Targeting? t, Alliance? a, Purpose? p, Stat? s)
        {
            if (t.HasValue && t.Value == How)
                return false;
            if (a.HasValue && a.Value == Who)
                return false;
            if (!p.HasValue && !s.HasValue)
                return true;
            for (int i = 0; i < Effects.Count; i++)
            {
                if (p.HasValue && p.Value == Effects[i].What || s.HasValue && s.Value == Effects[i].Which)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Requires every effect to match all given filters, so a hint with no effects passes.
        /// Example: effects Buff Attack and Buff Armor pass with purpose Buff and no stat, but fail
        /// with stat Attack.
        /// </summary>
        public bool IsOnly(Targeting? t, Alliance? a, Purpose? p, Stat? s)
        {
            if (t.HasValue && t.Value != How)
                return false;
            if (a.HasValue && a.Value != Who)
                return false;
            if (!p.HasValue && !s.HasValue)
                return true;
            for (int i = 0; i < Effects.Count; i++)
            {
                if (p.HasValue && p.Value != Effects[i].What || s.HasValue && s.Value != Effects[i].Which)
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            // Example: Single targeting of Enemy with Target 1 and an Attack 3 effect gives
            // Hint<Single Enemy 1>[Attack 3].
            string output = String.Format("Hint<{0} {1}{2}>", How, Who, Target == 0 ? "" : " " + Target);
            for (int i = 0; i < Effects.Count; i++)
                output += Effects[i].ToString();
            return output;
        }
    }
}
