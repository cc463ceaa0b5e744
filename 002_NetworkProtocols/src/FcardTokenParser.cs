/*
 * Expands brace-delimited tokens in card detail text into values taken from a sim proto card, its
 * summoned unit, its spell effects or its gear's equip spell. ProcessDetailTextMarkup finds each
 * token, and ReplaceToken splits it on dots into a keyword list. Each handler then removes the
 * front keyword and either resolves it or passes the rest of the list and a chosen effect list
 * further down. Every path ends in text.Replace on the raw token, with a value or with an empty
 * string, so a token that cannot be resolved disappears from the output rather than staying in it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TangoSim;

// Card token parsing
// Allows card detail text to contain special tokens that get replaced by card-specific text
// Tokens are made up of keywords separated by dots and enclosed in braces, like "{DeckLimit}" and "{Unit.Type}"
// Each keyword may serve as a title or modifier, e.g. "Spell.DrawCard.Value" identifies the first draw card effect in the spell and returns its value
//
// The keywords are:
//
// Root level:
// - "Unit"               - Summon card's unit. Sub-tokens are the unit type tokens listed below
// - "Spell"              - Spell effects. Sub-tokens are: "Effect"N for effect at index N, "DrawCard"N for Nth draw card,
//                          "GrantCard"N for Nth card grant, "AddMana"N for Nth mana grant. Effect type-specific tokens will apply
//                          to the effect identified.
// - "Rarity"             - Card rarity (common, rare, etc.)
// - "Cost"               - Card cost
// - "DeckLimit"          - Deck limit
// - "Name"               - Card name
// - "Type"               - Card type (spell, house power, etc.)
// - "Faction"            - Card faction
// - "Gear"               - Gear card's equip spell. Sub-token is "EquipSpell", followed by spell tokens
//
// Unit type tokens are:
// Armor, AP, AuraSpell, BaseDamage, BaseDamageArea, BaseHeal, DeathSpell, EnrageSpell, MaximumHitpoints, MoveRange, PopCount, SummonAP, SummonSpell, TurnEndSpell, TurnStartSpell
// The *Spell unit tokens are followed by spell tokens
//
// Effect type tokens are:
// All effects: Value, Value2
// AddMana: Amount
// DrawCard: Count, CostValue
// GrantCard: CostValue
public static class FCardTokenParser {
    /// <summary>
    /// Pairs a token string with the function that produces its replacement text from a card.
    /// </summary>
    private struct TokenReplaceInfo {
        public readonly string Token;
        public readonly DetailTokenReplaceFunc ReplaceFunc;

        public TokenReplaceInfo(string token, DetailTokenReplaceFunc replaceFunc) {
            Token = token;
            ReplaceFunc = replaceFunc;
        }
    }

    /// <summary>
    /// Takes the card whose data fills the token and returns the replacement text.
    /// </summary>
    private delegate string DetailTokenReplaceFunc(FSimProtoCard simProtoCard);

    public static string ProcessDetailTextMarkup(FSimProtoCard simProtoCard, string src) {
        string result = src;
        int beginTokenIndex = result.IndexOf('{');
        // Searches for '}' only after the '{', so a stray closing brace earlier in the text is not
        // taken as the end of a token.
        int endTokenIndex = result.IndexOf('}', beginTokenIndex + 1);
        // The loop ends when no '{' is left or when it has no closing brace after it; the
        // remaining text is returned unchanged.
        while (beginTokenIndex >= 0 && endTokenIndex > beginTokenIndex) {
            // The raw token keeps its braces so that Replace matches it exactly. For example,
            // "Costs {Cost}" becomes "Costs 3 <image name='IconMana.32.png'/>".
            string rawToken = result.Substring(beginTokenIndex, 1 + endTokenIndex - beginTokenIndex);
            result = ReplaceToken(simProtoCard, result, rawToken);
            // Each pass searches again from the start of the updated string, because Replace
            // rewrites every copy of the token and shifts later positions.
            beginTokenIndex = result.IndexOf('{');
            endTokenIndex = result.IndexOf('}', beginTokenIndex + 1);
        }
        
        return result;
    }
    
    private static string ReplaceToken(FSimProtoCard simProtoCard, string text, string token) {
        // A null card empties the whole text, not only the token, and that empty result also ends
        // the loop in ProcessDetailTextMarkup.
        if (simProtoCard == null) {
            return string.Empty; // not worth replacing with placeholder text
        }
        
        // TrimStart and TrimEnd remove all leading and trailing braces, and Split always returns
        // at least one element, even an empty one. For example, "{Spell.DrawCard2.Count}" becomes
        // ["Spell", "DrawCard2", "Count"].
        List<string> tokens = new List<string>(token.TrimStart('{').TrimEnd('}').Split('.'));
        if (tokens.Count > 0) {
            // A single keyword such as "{DeckLimit}" is a card-level token. A root keyword on its
            // own, such as "{Unit}", also goes here and is removed.
            if (tokens.Count == 1) {
                return ReplaceCardToken(simProtoCard, text, token, tokens);
            }
            
            // Removing the root keyword here means each handler below receives a list that starts
            // with its own first keyword, and that list has at least one element.
            string rootToken = tokens[0];
            tokens.RemoveAt(0);

            switch (rootToken) {
            case "Unit":
                return ReplaceUnitToken(simProtoCard, text, token, tokens);

            case "Spell":
                return ReplaceSpellToken(simProtoCard, text, token, tokens, simProtoCard.Spell.Effects);

            case "Gear":
                return ReplaceGearToken(simProtoCard, text, token, tokens);
            }
        }
    
        // Token not replaced - remove it
        return text.Replace(token, string.Empty);
    }

    /// <summary>
    /// Consumes one keyword. Keywords it does not handle, and any further keywords, are dropped
    /// along with the token.
    /// </summary>
    private static string ReplaceCardToken(FSimProtoCard simProtoCard, string text, string token, List<string> subTokens) {
        string subToken = subTokens[0];
        subTokens.RemoveAt(0);
        
        switch (subToken) {
        case "Rarity":
            return text.Replace(token, string.Format("<image name='CardIconRarity{0}.png'/>", simProtoCard.Rarity));
        case "Cost":
            return text.Replace(token, string.Format("{0} <image name='IconMana.32.png'/>", simProtoCard.Cost));
        case "DeckLimit":
            return text.Replace(token, string.Format("{0}", simProtoCard.DeckLimit));
        case "Name":
            return text.Replace(token, string.Format("{0}", simProtoCard.Name));
        // The tags are checked in a fixed order and the first match wins, so a card tagged both
        // GearCard and SpellCard shows as Gear. A card with none of these tags shows nothing.
        case "Type":
            if (simProtoCard.IsTag("GearCard")) {
                return text.Replace(token, FLoc.GetString("ProtoCard.Type.Gear"));
            }
            else if (simProtoCard.IsTag("SummonCard")) {
                return text.Replace(token, FLoc.GetString("ProtoCard.Type.Summon"));
            }
            else if (simProtoCard.IsTag("HousePowerCard")) {
                return text.Replace(token, FLoc.GetString("ProtoCard.Type.HousePower"));
            }
            else if (simProtoCard.IsTag("SpellCard")) {
                return text.Replace(token, FLoc.GetString("ProtoCard.Type.Spell"));
            }
            return text.Replace(token, string.Empty);
        // The faction is looked up by DBID. If the lookup fails, the token becomes an empty
        // string.
        case "Faction":
            string factionName = string.Empty;
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(simProtoCard.FactionID);
            if (faction != null) {
                factionName = FLocUtil.VisibleName(faction);
            }
            return text.Replace(token, factionName);
        }
        
        return text.Replace(token, string.Empty);
    }
    
    /// <summary>
    /// Takes the first FSimEffectSummonUnit in the card's spell and looks up its unit prototype. It
    /// returns null when the card has no spell or no summon effect.
    /// </summary>
    private static FSimProtoUnit GetSummonUnitProtoUnit(FSimProtoCard simProtoCard) {
        if (simProtoCard.Spell != null) {
            FSimEffectSummonUnit effectSummonUnit = GetNthEffect<FSimEffectSummonUnit>(0, simProtoCard.Spell.Effects) as FSimEffectSummonUnit;
            if (effectSummonUnit != null) {
                return FSimProtoUnitManager.GetProtoUnit(effectSummonUnit.UnitTypeName);
            }
        }
        return null;
    }
    
    private static string ReplaceUnitToken(FSimProtoCard simProtoCard, string text, string token, List<string> subTokens) {
        FSimProtoUnit protoUnit = GetSummonUnitProtoUnit(simProtoCard);
        // Without a summoned unit prototype, every "Unit." token is removed.
        if (protoUnit != null) {
            string subToken = subTokens[0];
            subTokens.RemoveAt(0);
        
            // Stat keywords are passed through a localized format string that takes the stat as
            // its single argument. Any keywords after the stat are ignored.
            switch (subToken) {
            case "Type":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.Type"), protoUnit.Name));
            case "MaximumHitpoints":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.MaximumHitpoints"), protoUnit.MaximumHitpoints));
            case "BaseDamage":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.BaseDamage"), protoUnit.BaseDamage));
            case "Armor":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.Armor"), protoUnit.Armor));
            case "BaseHeal":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.BaseHeal"), protoUnit.BaseHeal));
            case "AP":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.ActionPoints"), protoUnit.ActionPoints));
            case "SummonAP":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.SummonActionPoints"), protoUnit.SummonActionPoints));
            case "MoveRange":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.MoveRange"), protoUnit.MoveRange));
            case "PopCount":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.PopCount"), protoUnit.PopCount));
            case "BaseDamageArea":
                return text.Replace(token, string.Format(FLoc.GetString("TokenFormat.Unit.BaseDamageArea"), protoUnit.BaseDamageArea));
            // The *Spell keywords send the remaining keywords to the unit's own spell effects, not
            // the card's. For example, "{Unit.DeathSpell.Effect1.Value}" reads the first effect of
            // the unit's death spell.
            case "AuraSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.AuraSpell.Effects);
            case "EnrageSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.EnrageSpell.Effects);
            case "SummonSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.SummonSpell.Effects);
            case "DeathSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.DeathSpell.Effects);
            case "TurnStartSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.TurnStartSpell.Effects);
            case "TurnEndSpell":
                return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoUnit.TurnEndSpell.Effects);
            }
        }
        
        return text.Replace(token, string.Empty);
    }

    /// <summary>
    /// The index n is zero-based and counts only effects of type T. For the list [X, DrawCard, Y,
    /// DrawCard] with T = FSimEffectDrawCard and n = 1, it skips the first DrawCard and returns the
    /// one at position 3. With T = FSimEffect, every effect counts, so n is a plain list index. It
    /// returns null when fewer than n + 1 effects match.
    /// </summary>
    private static FSimEffect GetNthEffect<T>(int n, List<FSimEffect> spellEffects) where T : FSimEffect {
        int effectIdx = 0;
        for (int i = 0; i < spellEffects.Count; ++i) {
            if (spellEffects[i] is T) {
                if (effectIdx >= n) {
                    return spellEffects[i];
                }
                ++effectIdx;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Selects one effect from the given list by prefix and 1-based position, then hands the
    /// remaining keywords to ReplaceSimEffectToken. A missing keyword or a missing effect removes
    /// the token.
    /// </summary>
    private static string ReplaceSpellToken(FSimProtoCard simProtoCard, string text, string token, List<string> subTokens, List<FSimEffect> spellEffects) {
        // "Effect1.X",
        // "DrawCard1.X",
        // "GrantCard1.X",
        // "AddMana1.X",
        if (subTokens.Count > 0) {
            string subToken = subTokens[0];
            subTokens.RemoveAt(0);
            
            if (subToken.StartsWith("Effect")) {
                // The number after the prefix is 1-based. Subtracting one and clamping at zero
                // maps "Effect1", "Effect0" and any parsed value of 1 or below to the first
                // effect. For example, "Effect3" gives index 2.
                int effectIdx = Mathf.Max(FParse.ParseInt(subToken.Substring("Effect".Length), 0) - 1, 0);
                FSimEffect effect = GetNthEffect<FSimEffect>(effectIdx, spellEffects);
                if (effect != null) {
                    return ReplaceSimEffectToken(text, token, subTokens, effect);
                }
            }
            else if (subToken.StartsWith("DrawCard")) {
                int eqDrawCardIdx = Mathf.Max(FParse.ParseInt(subToken.Substring("DrawCard".Length), 0) - 1, 0);
                FSimEffect effect = GetNthEffect<FSimEffectDrawCard>(eqDrawCardIdx, spellEffects);
                if (effect != null) {
                    return ReplaceSimEffectToken(text, token, subTokens, effect);
                }
            }
            else if (subToken.StartsWith("GrantCard")) {
                int eqGrantCardIdx = Mathf.Max(FParse.ParseInt(subToken.Substring("GrantCard".Length), 0) - 1, 0);
                FSimEffect effect = GetNthEffect<FSimEffectGrantCard>(eqGrantCardIdx, spellEffects);
                if (effect != null) {
                    return ReplaceSimEffectToken(text, token, subTokens, effect);
                }
            }
            else if (subToken.StartsWith("AddMana")) {
                int eqAddManaIdx = Mathf.Max(FParse.ParseInt(subToken.Substring("AddMana".Length), 0) - 1, 0);
                FSimEffect effect = GetNthEffect<FSimEffectAddMana>(eqAddManaIdx, spellEffects);
                if (effect != null) {
                    return ReplaceSimEffectToken(text, token, subTokens, effect);
                }
            }
        }
        
        return text.Replace(token, string.Empty);
    }
    
    /// <summary>
    /// Resolves the last keyword against the chosen effect. Value and Value2 work for any effect
    /// type, while the other keywords need a specific subclass and otherwise fall through to
    /// removal.
    /// </summary>
    private static string ReplaceSimEffectToken(string text, string token, List<string> subTokens, FSimEffect simEffect) {
        if (subTokens.Count > 0) {
            string subToken = subTokens[0];
            subTokens.RemoveAt(0);
            
            switch (subToken) {
            case "Value":
                return text.Replace(token, simEffect.ValueString);
            case "Value2":
                return text.Replace(token, simEffect.Value2String);
            // Amount gives the same ValueString as Value, but only for add-mana effects.
            case "Amount":
                FSimEffectAddMana effectAddMana = simEffect as FSimEffectAddMana;
                if (effectAddMana != null) {
                    return text.Replace(token, effectAddMana.ValueString);
                }
                break;
            case "Count":
                FSimEffectDrawCard effectDrawCard = simEffect as FSimEffectDrawCard;
                if (effectDrawCard != null) {
                    return text.Replace(token, effectDrawCard.Count.ToString());
                }
                break;
            // Grant-card effects are tried first, then draw-card effects. Each is used only when
            // its CostValueString is non-null, so a null string removes the token.
            case "CostValue":
                FSimEffectGrantCard effectGrantCard = simEffect as FSimEffectGrantCard;
                if (effectGrantCard != null && effectGrantCard.CostValueString != null) {
                    return text.Replace(token, effectGrantCard.CostValueString);
                }
                FSimEffectDrawCard effectDrawCard2 = simEffect as FSimEffectDrawCard;
                if (effectDrawCard2 != null && effectDrawCard2.CostValueString != null) {
                    return text.Replace(token, effectDrawCard2.CostValueString);
                }
                break;
            }
        }
        
        // Token not replaced - remove it
        return text.Replace(token, string.Empty);
    }
    
    /// <summary>
    /// Scans the card's spell for equip-gear effects and uses the first one whose gear prototype
    /// resolves.
    /// </summary>
    private static string ReplaceGearToken(FSimProtoCard simProtoCard, string text, string token, List<string> subTokens) {
        if (simProtoCard.Spell != null && subTokens.Count > 0) {
            // Find the EquipGear effect
            List<FSimEffect> spellEffects = simProtoCard.Spell.Effects;
            for (int i = 0; i < spellEffects.Count; ++i) {
                FSimEffectEquipGear effectEquipGear = spellEffects[i] as FSimEffectEquipGear;
                if (effectEquipGear != null) {
                    FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(effectEquipGear.GearTypeName);
                    if (protoGear != null) {
                        // The keyword is taken from the list only after a gear prototype is found.
                        string subToken = subTokens[0];
                        subTokens.RemoveAt(0);
                        
                        // Target the equip spell's tree, and handle spell-specific tokens
                        switch (subToken) {
                        // "EquipSpell" sends the remaining keywords to the gear's equip spell. For
                        // example, "{Gear.EquipSpell.AddMana1.Amount}" gives the first add-mana
                        // effect's value in that spell.
                        case "EquipSpell":
                            return ReplaceSpellToken(simProtoCard, text, token, subTokens, protoGear.EquipSpell.Effects);
                        }
                    }
                }
            }
        }
        
        // Token not replaced - remove it
        return text.Replace(token, string.Empty);
    }
}
