/*
 * Collects the assets a map, deck, unit or spell needs by walking game data definitions and
 * recording each reachable asset name into a shared FContentWalkResults. The Walk methods look
 * definitions up by name through the managers and descend. Map XML yields cards, units, scenes,
 * themes and impact effects. Cards and units lead to spells, and spells lead to summoned units,
 * gear, sequences and visual effects. Sequences, animation entries and impact effects lead to
 * sound sets and spawn tags, and the Handle methods are the leaves that call AddWalkObject with a
 * type and path. Flags on results steer the walk: CastCardPreloadPass trims it, WalkIntoGOTrees
 * and WalkUnitSoundSets extend it, and several walkers set Incomplete.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using TangoSim;
using UnityEngine;

public static class FPreloadHelpers
{	
	/// <summary>
	/// Gathers names from the map XML into sets first, so a name repeated across the map is walked
	/// once, then walks cards, units, scenes, sound sets and impact effects in that order. If the
	/// map asset fails to load, every set stays empty and nothing is recorded.
	/// </summary>
	public static void WalkMap(string mapName, FContentWalkResults results)
	{
		// The map name is appended to a fixed data folder; e.g. Forest01 loads
		// TangoSimData/Maps/Forest01.
		string mapPath = "TangoSimData/Maps/" + mapName;
		HashSet<string> cardNames = new HashSet<string>();
		HashSet<string> unitNames = new HashSet<string>();
		HashSet<string> sceneNames = new HashSet<string>();
		HashSet<string> soundSetNames = new HashSet<string>();
		HashSet<string> impactEffectNames = new HashSet<string>();
		XmlElement mapXml = FUtil.LoadXmlAsset(mapPath);
		if(mapXml != null)
		{
			// .//Card matches Card elements at any depth below the map root, not only direct
			// children; the same holds for each query below, and cardNodes is reused for all of
			// them whatever the element kind.
			XmlNodeList cardNodes = mapXml.SelectNodes(".//Card");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement cardElement = cardNodes[i] as XmlElement;
				cardNames.Add(cardElement.GetAttrib("Name"));
			}

			// Cards can also enter play through GrantCard effects, which name the card in CardName
			// rather than Name, so both feed the same set.
			cardNodes = mapXml.SelectNodes(".//Effect[@Type='GrantCard']");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement effectElement = cardNodes[i] as XmlElement;
				cardNames.Add(effectElement.GetAttrib("CardName"));
			}

			cardNodes = mapXml.SelectNodes(".//Unit");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement unitElement = cardNodes[i] as XmlElement;
				unitNames.Add(unitElement.GetAttrib("ProtoUnit"));
			}

			// Units summoned by SummonUnit effects are collected alongside placed units; their
			// name is in UnitTypeName instead of ProtoUnit.
			cardNodes = mapXml.SelectNodes(".//Effect[@Type='SummonUnit']");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement effectElement = cardNodes[i] as XmlElement;
				unitNames.Add(effectElement.GetAttrib("UnitTypeName"));
			}

			// Walk all scene files (map won't specify default ones)
			cardNodes = mapXml.SelectNodes(".//Scene");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement sceneElement = cardNodes[i] as XmlElement;
				sceneNames.Add(sceneElement.GetAttrib("Name"));
			}
			
			// TapGroundExplosion names are treated as impact effect names and are resolved later
			// through WalkImpactEffect.
			cardNodes = mapXml.SelectNodes(".//TapGroundExplosion");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement tapElement = cardNodes[i] as XmlElement;
				impactEffectNames.Add(tapElement.GetAttrib("Name"));
			}

			// Walk all theme sets (map won't specify default ones)
			cardNodes = mapXml.SelectNodes(".//Theme");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement themeElement = cardNodes[i] as XmlElement;
				soundSetNames.Add(themeElement.GetAttrib("Name"));
			}
			// Walk all ambient sound loops
			cardNodes = mapXml.SelectNodes(".//AmbientLoop");
			for(int i=0; i<cardNodes.Count; ++i)
			{
				if(cardNodes[i].NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement themeElement = cardNodes[i] as XmlElement;
				// Themes and ambient loops share soundSetNames, so both are expanded through
				// WalkSoundSet.
				soundSetNames.Add(themeElement.GetAttrib("Name"));
			}
		}

		// Walk and resolve cards
		foreach(string cardName in cardNames)
		{
			// The result of GetProtoCard is passed straight in, and WalkSimCard skips a null
			// card, so a map card name with no proto card is ignored here.
			FPreloadHelpers.WalkSimCard(FSimProtoCardManager.GetProtoCard(cardName), results);
		}

		// Walk & resolve units
		foreach(string unitName in unitNames)
		{
			// HandleUnitName records the unit's GOTrees, death FX and damage sound, then WalkUnit
			// follows its gear, spells and animations.
			FPreloadHelpers.HandleUnitName(unitName, results);
			FPreloadHelpers.WalkUnit(unitName, results);
		}

		// walk scenes
		foreach (string sceneName in sceneNames)
		{
			FPreloadHelpers.WalkScene(sceneName, results);
		}

		// walk sound sets
		foreach (string effect in soundSetNames)
		{
			FPreloadHelpers.WalkSoundSet(effect, results);
		}

		// walk impact effects
		foreach (string impactEffect in impactEffectNames)
		{
			FPreloadHelpers.WalkImpactEffect(impactEffect, results);
		}
	}

	/// <summary>
	/// Walks power cards before non-power cards; null entries from either list are skipped by
	/// WalkSimCard.
	/// </summary>
	public static void WalkDeck (FSimDeck deck, FContentWalkResults results)
	{
		foreach (FSimProtoCard card in deck.GetPowerProtoCards())
		{
			FPreloadHelpers.WalkSimCard(card, results);
		}

		foreach (FSimProtoCard card in deck.GetNonPowerProtoCards())
		{
			FPreloadHelpers.WalkSimCard(card, results);
		}
	}

	// handle scene
	public static void WalkScene(string sceneName, FContentWalkResults results)
	{
		FPreloadHelpers.HandleSceneName(sceneName, results);
	}

	// Walk gotree
	public static void WalkGOTree(string gotreeName, FContentWalkResults results)
	{
		// EnumerateObject fills both sets by ref; names gathered in soundNames are recorded as
		// Prefab entries through HandlePrefabName, and each animation def found is walked by its
		// Name.
		HashSet<string> soundNames = new HashSet<string>();
		HashSet<FAnimDef> animSets = new HashSet<FAnimDef>();
		FGOTreeManager.EnumerateObject(gotreeName, ref soundNames, ref animSets);
		foreach(string soundName in soundNames)
		{
			FPreloadHelpers.HandlePrefabName(soundName, results);
		}
		foreach(FAnimDef animSet in animSets)
		{
			FPreloadHelpers.WalkAnimDef(animSet.Name, results);
		}
	}

	// Walk sim cards for contained GOTree names and animation sounds
	public static void WalkSimCard(FSimProtoCard protoCard, FContentWalkResults results)
	{
		// A null proto card, e.g. from a failed lookup in WalkMap, records nothing.
		if (protoCard == null)
		{
			return;
		}
		// Walk spell (summon/spell card)
		if(protoCard.Spell != null)
		{
			FPreloadHelpers.WalkSpell(protoCard.Spell, results);
		}
		// Impact effect sounds
		if(protoCard.ClientInfo != null)
		{
			// The card's impact effect is walked by name; WalkImpactEffect only descends when the
			// manager finds it.
			string impactEffectName = protoCard.ClientInfo.CardImpactEffect;
			FPreloadHelpers.WalkImpactEffect(impactEffectName, results);
		}
	}

	/// <summary>
	/// Resolves a sequence def by name and walks it when found; an unknown name records nothing.
	/// </summary>
	public static void WalkSequence(string sequenceName, FContentWalkResults results)
	{
		FVisSequenceDef sequenceDef = FVisSequenceDefManager.GetSequenceDef(sequenceName);

		if(sequenceDef != null)
		{
			FPreloadHelpers.WalkSequence(sequenceDef, results);
		}
	}

	/// <summary>
	/// Walks every sequence in the def, then recurses into each sub-sequence def, so nested defs
	/// are covered at any depth.
	/// </summary>
	public static void WalkSequence(FVisSequenceDef sequenceDef, FContentWalkResults results, FVisSequenceDef topSequenceDef = null)
	{
		for(int i=0; i<sequenceDef.Sequences.Count; ++i)
		{
			FVisSequence sequence = sequenceDef.Sequences[i];
			FPreloadHelpers.WalkSequence(sequence, sequenceDef, results);
		}
		// walk sub-sequences
		using(var subSequenceEnumerator = sequenceDef.SubSequences.GetEnumerator())
		{
			while(subSequenceEnumerator.MoveNext())
			{
				// SubSequences is enumerated as key/value pairs; only the def in Value is walked.
				FVisSequenceDef subSequence = subSequenceEnumerator.Current.Value;
				WalkSequence(subSequence, results, sequenceDef);
			}
		}
	}

	/// <summary>
	/// Scans each tag of one sequence; the type checks are separate ifs rather than else-ifs, so
	/// every branch that applies to a tag runs.
	/// </summary>
	public static void WalkSequence(FVisSequence sequence, FVisSequenceDef parent, FContentWalkResults results)
	{
		
		for(int i=0; i<sequence.mSequenceTags.Count; ++i)
		{
			
			FSeqTag tag = sequence.mSequenceTags[i];
			if(tag is FSeqTagImpactEffect)
			{
				var impactEffect = tag as FSeqTagImpactEffect;

				FImpactEffect simImpactEffect = FImpactEffectManager.GetImpactEffect(impactEffect.Name);
				if(simImpactEffect != null)
				{
					FPreloadHelpers.WalkImpactEffect(simImpactEffect, results);
				}
			}
			if (tag is FSeqTagSpawn)
			{
				var spawnTag = tag as FSeqTagSpawn;
				// Spawn tags record their Prefab as an AssetRef; HandleAssetName drops null or
				// empty names.
				FPreloadHelpers.HandleAssetName(spawnTag.Prefab, results);
			}
			if(tag is FSeqTagImpactEffect)
			{
				var effectTag = tag as FSeqTagImpactEffect;
				FPreloadHelpers.WalkImpactEffect(effectTag.Name, results);
			}
			if(tag is FSeqTagSound)
			{
				var soundTag = tag as FSeqTagSound;
				// Both the regular and the VO sound set are walked, each only when FCoreUtil.Valid
				// accepts the name.
				if(FCoreUtil.Valid(soundTag.SoundSetName))
				{
					FPreloadHelpers.WalkSoundSet(soundTag.SoundSetName, results);
				}
				if(FCoreUtil.Valid(soundTag.SoundSetNameVO))
				{
					FPreloadHelpers.WalkSoundSet(soundTag.SoundSetNameVO, results);
				}
			}

			// Vis behaviors that spawn impact FX
			for(int j=0; j<tag.VisBehaviours.Count; j++)
			{
				var visBehaviour = tag.VisBehaviours[j];

				// Vis behaviours carry asset names in ResolvedProperties keyed by property name;
				// only the listed keys of VisAnimHandler, VisDustDevil and VisSeeker are followed,
				// and other behaviours are ignored.
				if(visBehaviour.Name == "VisAnimHandler")
				{
					for(int k=0; k<visBehaviour.ResolvedProperties.Count; k++)
					{
						var keyValue = visBehaviour.ResolvedProperties[k];

						// spawn ImpactFX1
						if(keyValue.Key == "ImpactFX1")
						{
							FPreloadHelpers.WalkImpactEffect(keyValue.Value, results);
						}
						// spawn ImpactFX2
						else if(keyValue.Key == "ImpactFX2")
						{
							FPreloadHelpers.WalkImpactEffect(keyValue.Value, results);
						}
					}
				}
				// Walk sound sets (dust devil)
				else if(visBehaviour.Name == "VisDustDevil")
				{
					for(int k=0; k<visBehaviour.ResolvedProperties.Count; k++)
					{
						var keyValue = visBehaviour.ResolvedProperties[k];
						if(keyValue.Key == "StartSound")
						{
							FPreloadHelpers.WalkSoundSet(keyValue.Value, results);
						}
						else if(keyValue.Key == "IdleSound")
						{
							FPreloadHelpers.WalkSoundSet(keyValue.Value, results);
						}
						else if(keyValue.Key == "DropSound")
						{
							FPreloadHelpers.WalkSoundSet(keyValue.Value, results);
						}
						else if(keyValue.Key == "EndSound")
						{
							FPreloadHelpers.WalkSoundSet(keyValue.Value, results);
						}
					}
				}
				// Walk ImpactFX (Chained Lightning)
				else if(visBehaviour.Name == "VisSeeker")
				{
					for(int k=0; k<visBehaviour.ResolvedProperties.Count; k++)
					{
						var keyValue = visBehaviour.ResolvedProperties[k];
						if (keyValue.Key == "HitUnitFX")
						{
							FPreloadHelpers.WalkImpactEffect(keyValue.Value, results);
						}
					}
				}
			}

			// Set once per tag, so any sequence with at least one tag marks the results
			// Incomplete.
			results.Incomplete = true;
		}
	}

	/// <summary>
	/// Looks the unit up by name; an unknown unit is skipped.
	/// </summary>
	public static void WalkUnit(string unitName, FContentWalkResults results)
	{
		FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(unitName);
		if(protoUnit != null)
		{
			WalkUnit(protoUnit, results);
		}
	}


	public static void WalkUnit(FSimProtoUnit protoUnit, FContentWalkResults results)
	{
		// Each gear name is resolved and walked; WalkGear ignores names whose lookup returns null.
		for(int i=0; i<protoUnit.GearNames.Count; ++i)
		{
			var protoGear = FSimProtoGearManager.GetProtoGear(protoUnit.GearNames[i]);
			FPreloadHelpers.WalkGear(protoGear, results);
		}

		if(protoUnit.SummonSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.SummonSpell, results);
		}

		// In the cast-card preload pass only the unit's gear and summon spell are walked;
		// returning here skips the other spells, the anim def and the sound-set scan.
		if(results.CastCardPreloadPass)
		{
			return;
		}

		// Walk Spells
		if(protoUnit.DeathSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.DeathSpell, results);
		}
		if(protoUnit.KOSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.KOSpell, results);
		}
		if(protoUnit.AuraSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.AuraSpell, results);
		}
		if(protoUnit.TurnStartSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.TurnStartSpell, results);
		}
		if(protoUnit.TurnEndSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.TurnEndSpell, results);
		}
		if(protoUnit.EnrageSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.EnrageSpell, results);
		}
		// A null or empty ConsumeGearSpells list walks nothing; each entry goes to WalkSpell,
		// which skips null entries.
		if((protoUnit.ConsumeGearSpells != null) && (protoUnit.ConsumeGearSpells.Count > 0))
		{
			for(int x = 0; x < protoUnit.ConsumeGearSpells.Count; x++)
			{
				FPreloadHelpers.WalkSpell(protoUnit.ConsumeGearSpells[x], results);
			}
		}
		if (protoUnit.DamageTakenSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.DamageTakenSpell, results);
		}
		if (protoUnit.DamageDealtSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.DamageDealtSpell, results);
		}
		if (protoUnit.StompSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.StompSpell, results);
		}
		if (protoUnit.MovedThisTurnSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.MovedThisTurnSpell, results);
		}
		if (protoUnit.UnitKODSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.UnitKODSpell, results);
		}
		if (protoUnit.UnitHealedSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.UnitHealedSpell, results);
		}
		if (protoUnit.UnitEquippedSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.UnitEquippedSpell, results);
		}
		if (protoUnit.UnitSummonedSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.UnitSummonedSpell, results);
		}
		if (protoUnit.TrapSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.TrapSpell, results);
		}
		if (protoUnit.KillSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoUnit.KillSpell, results);
		}

		// Walk full animation def if it exists.
		FPreloadHelpers.WalkFullAnimDef(protoUnit, results);

		// Some units use sound sets that aren't directly referenced in their animation set.
		if (results.WalkUnitSoundSets)
		{
			// Walks every registered sound set whose key starts with the unit name, reaching sets
			// no animation tag references; e.g. unit FTUEKnight becomes Knight and matches
			// KnightHit and KnightDeath.
			string name = protoUnit.Name;
			// remove "FTUE" prefix
			if (name.StartsWith("FTUE"))
			{
				// Replace removes every occurrence of FTUE in the name, not only the leading one.
				name = name.Replace("FTUE", string.Empty);
			}
			foreach (KeyValuePair<string, FSoundSet> pair in FApp.SoundManager.SoundSets)
			{
				if(pair.Key.StartsWith(name))
				{
					FPreloadHelpers.WalkSoundSet(pair.Key, results);
				}
			}
		}
	}

	/// <summary>
	/// Walks the gear's trigger spells, then its custom projectile GOTree, then each spell in
	/// Spells; a null gear from a failed lookup is ignored.
	/// </summary>
	public static void WalkGear(FSimProtoGear protoGear, FContentWalkResults results)
	{
		if (protoGear == null)
		{
			return;
		}
		if(protoGear.EquipSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoGear.EquipSpell, results);
		}
		if(protoGear.EnrageSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoGear.EnrageSpell, results);
		}
		if (protoGear.DamageTakenSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoGear.DamageTakenSpell, results);
		}
		if (protoGear.DamageDealtSpell != null)
		{
			FPreloadHelpers.WalkSpell(protoGear.DamageDealtSpell, results);
		}

		// Handle gear projectiles (cactus)
		if((protoGear.ClientInfo != null) && (!string.IsNullOrEmpty(protoGear.ClientInfo.CustomProjectile)))
		{
			// The projectile tree is walked directly with WalkGOTree, so this path does not go
			// through HandleGOTree and does not depend on WalkIntoGOTrees.
			FPreloadHelpers.WalkGOTree(protoGear.ClientInfo.CustomProjectile, results);
		}

		for(int i=0; i<protoGear.Spells.Count; ++i)
		{
			FSimSpell spell = protoGear.Spells[i];
			FPreloadHelpers.WalkSpell(spell, results);
		}
	}

	/// <summary>
	/// Records the spell's custom projectile as a prefab, walks each effect by its type, then walks
	/// the spell's sequences; a null spell is ignored.
	/// </summary>
	public static void WalkSpell(FSimSpell spell, FContentWalkResults results)
	{
		if (spell == null)
		{
			return;
		}
		// Handle spell projectiles (launchpad)
		if((FClientInfoHelpers.GetClientInfo(spell) != null) && (!string.IsNullOrEmpty(FClientInfoHelpers.GetClientInfo(spell).CustomProjectile)))
		{
			FPreloadHelpers.HandlePrefabName(FClientInfoHelpers.GetClientInfo(spell).CustomProjectile, results);
		}

		// Walk effects
		for(int i=0; i<spell.Effects.Count; ++i)
		{
			FSimEffect effect = spell.Effects[i];

			// A summoned unit is both handled (GOTree, death FX, damage sound) and walked (gear,
			// spells, animations), which can recurse into further spells.
			if(effect is FSimEffectSummonUnit)
			{
				var summonEffect = effect as FSimEffectSummonUnit;
				FPreloadHelpers.HandleUnitName(summonEffect.UnitTypeName, results);
				FPreloadHelpers.WalkUnit(summonEffect.UnitTypeName, results);
			}

			if(effect is FSimEffectVisEffect)
			{
				var visEffect = effect as FSimEffectVisEffect;
				FPreloadHelpers.WalkSimEffectVisEffect(visEffect, results);
			}

			if(effect is FSimEffectEquipGear)
			{
				var equipEffect = effect as FSimEffectEquipGear;
				string equipGear = equipEffect.GetEquipProtoGear();
				FSimProtoGear gear = FSimProtoGearManager.GetProtoGear(equipGear);
				// The gear name is recorded before the gear is walked. WalkGear skips a null
				// lookup result.
				FPreloadHelpers.HandleGearName(equipGear, results);
				FPreloadHelpers.WalkGear(gear, results);
			}

			// Walk animations
			if(effect is FSimEffectAnimation)
			{
				var animationEffect = effect as FSimEffectAnimation;
				FPreloadHelpers.WalkAnimation(animationEffect, results);
			}
			// Set once per effect, so any spell with at least one effect marks the results
			// Incomplete.
			results.Incomplete = true;
		}

		// Walk sequences
		for(int i = 0; i < spell.SimSequences.Count; i++)
		{
			var seqName = spell.SimSequences[i].Name;
			FPreloadHelpers.WalkSequence(seqName, results);
		}

        // Walk sequence if single sequence with same name (FTUE)
        if((spell.SimSequences.Count <= 0) && (!string.IsNullOrEmpty(spell.Name)))
        {
        	// A spell with no listed sequences falls back to a sequence def named like the spell;
        	// WalkSequence ignores the name if no such def exists.
        	FPreloadHelpers.WalkSequence(spell.Name, results);
        }
	}

	/// <summary>
	/// VisData is read as a dotted kind.name pair; e.g. ImpactEffect.Spark walks impact effect
	/// Spark, while ShootProjectile.Arrow only sets Incomplete. Data with no dot returns early, and
	/// parts after the second are ignored.
	/// </summary>
	public static void WalkSimEffectVisEffect(FSimEffectVisEffect effect, FContentWalkResults results)
	{
		string[] visDataSplit = effect.VisData.Split('.');
		if(visDataSplit.Length < 2)
		{
			return;
		}

		switch(visDataSplit[0])
		{
			// impact
			case "ImpactEffect":
				if(FCoreUtil.Valid(visDataSplit[1]))
				{
					FPreloadHelpers.WalkImpactEffect(visDataSplit[1], results);
				}
				break;
			// Projectile
			case "ShootProjectile":
				if(FCoreUtil.Valid(visDataSplit[1]))
				{
					results.Incomplete = true;
				}
				break;
			default:
				break;
		}
	}

	public static void WalkFullAnimDef(FSimProtoUnit unit, FContentWalkResults results)
	{
		FPreloadHelpers.WalkAnimDef(unit.Name, results);
	}

	public static void WalkAnimDef(string animDefName, FContentWalkResults results)
	{
		// When the def is missing, a name starting with FTUE is retried with every FTUE removed,
		// e.g. FTUEKnight retries as Knight; each retry is shorter, so the recursion ends.
		FAnimDef animDef = FAnimDefManager.GetAnimDef(animDefName);

		if(animDef == null)
		{
			// remove "FTUE" prefix
			if (animDefName.StartsWith("FTUE"))
			{
				FPreloadHelpers.WalkAnimDef(animDefName.Replace("FTUE", string.Empty), results);
			}
			return;
		}

		// The -1 values stay in place outside the cast-card pass, where the filter below is not
		// applied.
		int summonTypeID = -1;
		int idleTypeID = -1;
		// HACK - quick load only needs summon & idle sets
		if(results.CastCardPreloadPass)
		{
			summonTypeID = FAnimDefManager.GetOrCreateAnimTypeID("Summon");
			idleTypeID = FAnimDefManager.GetOrCreateAnimTypeID("Idle");
		}

		// Walk all animation sets
		List<FAnimSet> sets = animDef.GetAllAnimSets();
		for(int i=0; i<sets.Count; ++i)
		{
			FAnimSet animSet = sets[i];
			// In the cast-card pass only Summon and Idle sets are walked; all other anim types are
			// skipped.
			if (results.CastCardPreloadPass && animSet.AnimType != summonTypeID && animSet.AnimType != idleTypeID)
			{
				continue;
			}
			FPreloadHelpers.WalkAnimationSet(animSet, results);
		}
	}

	public static void WalkAnimationSet(FAnimSet animSet, FContentWalkResults results)
	{
		// Walk each animation entry
		List<FAnimEntry> entries = animSet.GetAllEntries();
		for(int i=0; i<entries.Count; ++i)
		{
			FPreloadHelpers.WalkAnimationEntry(entries[i], results);
		}
	}

	/// <summary>
	/// Each tag is tested against the impact effect, sound and spawn types independently, and
	/// Incomplete is set once per tag, so any entry with tags marks the results Incomplete.
	/// </summary>
	public static void WalkAnimationEntry(FAnimEntry animEntry, FContentWalkResults results)
	{
		List<FAnimTag> animTags = animEntry.GetAllTags();
		for(int j=0; j<animTags.Count; ++j)
		{
			FAnimTag animTag = animTags[j];

			// impact effect!
			if(animTag is FAnimTagImpactEffect)
			{
				var impactEffectTagData = animTag as FAnimTagImpactEffect;
				FPreloadHelpers.WalkImpactEffect(impactEffectTagData.ImpactEffectName, results);
			}
			// Is sound tag data
			if(animTag is FAnimTagSound)
			{
				var soundTagData = animTag as FAnimTagSound;
				FPreloadHelpers.WalkSoundSet(soundTagData.SoundSetName, results);
			}
			// is spawn tag data
			if(animTag is FAnimTagSpawn)
			{
				var spawnTagData = animTag as FAnimTagSpawn;
				FPreloadHelpers.WalkSpawnTag(spawnTagData, results);
			}

			results.Incomplete = true;
		}
	}

	/// <summary>
	/// Records no assets; it only marks the results Incomplete.
	/// </summary>
	public static void WalkAnimation(FSimEffectAnimation animation, FContentWalkResults results)
	{
		results.Incomplete = true;
	}

	/// <summary>
	/// Records no assets; it only marks the results Incomplete.
	/// </summary>
	public static void WalkLootTable(FSimLootTable lootTable, FContentWalkResults results)
	{
		results.Incomplete = true;
	}

	/// <summary>
	/// Resolves the effect by name and walks it when the manager returns one.
	/// </summary>
	public static void WalkImpactEffect(string name, FContentWalkResults results)
	{
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(name);
		if(impactEffect != null)
		{
			FPreloadHelpers.WalkImpactEffect(impactEffect, results);
		}
	}

	public static void WalkImpactEffect(FImpactEffect impactEffect, FContentWalkResults results)
	{
		// A null or empty SoundSet is skipped before reaching WalkSoundSet.
		if(impactEffect.SoundSet != "" && impactEffect.SoundSet != null)
		{
			FPreloadHelpers.WalkSoundSet(impactEffect.SoundSet, results);
		}

		if(impactEffect.Spawn != null)
		{
			FPreloadHelpers.WalkSpawnTag(impactEffect.Spawn, results);
		}
	}

	/// <summary>
	/// PrefabName is recorded as an AssetRef and GOTree goes through HandleGOTree, each only when
	/// non-empty; a tag may carry both.
	/// </summary>
	public static void WalkSpawnTag(FAnimTagSpawn spawnTag, FContentWalkResults results)
	{
		if (spawnTag.PrefabName != null && spawnTag.PrefabName != string.Empty)
		{
			FPreloadHelpers.HandleAssetName(spawnTag.PrefabName, results);
		}
		if (spawnTag.GOTree != null && spawnTag.GOTree != string.Empty)
		{
			FPreloadHelpers.HandleGOTree(spawnTag.GOTree, results);
		}
	}

	/// <summary>
	/// Expands a sound set into its entries and records each entry's AssetName as a sound
	/// reference; an empty or unknown set name records nothing.
	/// </summary>
	public static void WalkSoundSet(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		FSoundSet set = FApp.SoundManager.GetSoundSet(name);
		if(set != null)
		{
			for (int i=0; i<set.Entries.Count; ++i)
			{
				FSoundSetEntry entry = set.Entries[i];
				FPreloadHelpers.HandleSoundAssetName(entry.AssetName, results);
			}
		}
	}

	// HANDLERS --------
	public static void HandleGOTree(string goTreeName, FContentWalkResults results)
	{
		// The GOTree is recorded first, then walked into only when WalkIntoGOTrees is set.
		results.AddWalkObject(goTreeName, FContentWalkObject.eType.GoTree, string.Empty);
		if(results.WalkIntoGOTrees)
		{
			FPreloadHelpers.WalkGOTree(goTreeName, results);
		}
	}
	public static void HandleUnitName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		// Resolves the unit and defers to HandleUnit, which ignores a failed lookup.
		FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(name);
		FPreloadHelpers.HandleUnit(protoUnit, results);
	}

	// handle unit
	public static void HandleUnit(FSimProtoUnit unit, FContentWalkResults results)
	{
		if (unit == null)
		{
			return;
		}

		// Without client info nothing is recorded. The unit's GOTree comes from GOTreeName or,
		// when that is empty, from the unit Name.
		FSimProtoUnitClientInfo clientInfo = FClientInfoHelpers.GetClientInfo(unit);
		if(clientInfo != null)
		{
			if(!string.IsNullOrEmpty(clientInfo.GOTreeName))
			{
				FPreloadHelpers.HandleGOTree(clientInfo.GOTreeName, results);
			}
			else
			{
				FPreloadHelpers.HandleGOTree(unit.Name, results);
			}
			if(!string.IsNullOrEmpty(clientInfo.ProjectileGOTree))
			{
				FPreloadHelpers.HandleGOTree(clientInfo.ProjectileGOTree, results);
			}

			// DeathFX and DamageTakenSoundSet are passed without checks here; WalkSoundSet rejects
			// null or empty names, and WalkImpactEffect descends only for a found effect.
			FPreloadHelpers.WalkImpactEffect(clientInfo.DeathFX, results);
			// Some units use sound sets that you don't see in the animation files.
			FPreloadHelpers.WalkSoundSet(clientInfo.DamageTakenSoundSet, results);
		}
	}

	public static void HandleGearName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}

		// The gear's GOTree is named like the gear; here it is walked before it is recorded, the
		// reverse order of HandleGOTree.
		if(results.WalkIntoGOTrees)
		{
			FPreloadHelpers.WalkGOTree(name, results);
		}
		results.AddWalkObject(name, FContentWalkObject.eType.GoTree, string.Empty);
	}

	public static void HandleAssetName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		results.AddWalkObject(name, FContentWalkObject.eType.AssetRef, string.Empty);
	}

	public static void HandleSoundAssetName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		// Sound entries are recorded under a Sounds/ prefix, e.g. Boom becomes Sounds/Boom.
		results.AddWalkObject("Sounds/" + name, FContentWalkObject.eType.SoundRef, string.Empty);
	}

	public static void HandleSceneName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		// Scenes get a Scenes/ prefix. The name is lowercased only for the match below, so PVP004
		// also adds the three FX prefabs.
		results.AddWalkObject("Scenes/" + name, FContentWalkObject.eType.Scene, string.Empty);
		switch (name.ToLower())
		{
		case "pvp004":
			results.AddWalkObject("Prefabs/FX/FXMtnEdgeRockDust", FContentWalkObject.eType.Prefab, string.Empty);
			results.AddWalkObject("Prefabs/FX/FXMtnRain", FContentWalkObject.eType.Prefab, string.Empty);
			results.AddWalkObject("Prefabs/FX/FXMtnWindGust", FContentWalkObject.eType.Prefab, string.Empty);
			break;
		}

	}

	public static void HandlePrefabName(string name, FContentWalkResults results)
	{
		if (name == null || name == string.Empty)
		{
			return;
		}
		results.AddWalkObject(name, FContentWalkObject.eType.Prefab, string.Empty);
	}
}
