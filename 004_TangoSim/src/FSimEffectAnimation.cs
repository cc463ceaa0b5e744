/*
 * Defines an effect that resolves an attack, heal or KO-conversion against a resolved target and
 * queues the matching animation for the visual layer. The full simulation runs through ApplyUnit
 * and a cheaper AI prediction runs through AIApplyUnit; both share GetKnockbackDirection and the
 * configured flags. Settings come from XML in LoadXml, are copied by DeepCopyData and are saved in
 * a fixed versioned field order. ApplyUnit's steps are ordered: it pushes the KO passive stack,
 * applies effects per target, chooses animation and kill cam, then revenge, then delayed KO
 * spells, then the animation command, and pops the KO stack last.
 */
using BXPCoreUtil;
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim {
    /// <summary>
    /// LoadInternal reads this number back with reader.GetVersion, so any new saved field needs
    /// this raised and its read gated on the new version.
    /// </summary>
    [SaveVersion(6)]
    public class FSimEffectAnimation : FSimEffect {
        public string AnimationName { get; protected set; }
        public string KillAnimationName { get; protected set; }
        public string CritAnimationName { get; protected set; }
        public bool Attack { get; protected set; }
        public bool Heal { get; protected set; }
        public bool ConvertKO { get; protected set; }
        public string ConvertUnitType { get; protected set; }
        public bool KillCam { get; protected set; }
        /// <summary>
        /// Added on top of FSimWorld.cBucketTimeAttackAnim to the world's VisTimeBucket each time
        /// ApplyUnit runs; saves older than version 6 load it as 0.
        /// </summary>
        public float ExtraBucketTime { get; protected set; }

        public override string ToString() {
            return "Animation: Animation=" + AnimationName + ", KillAnimation=" + KillAnimationName + ", CritAnimation=" + CritAnimationName + ", Attack=" + Attack + ", Heal=" + Heal + ", ConvertKO=" + ConvertKO + ", ConvertUnitType=" + ConvertUnitType + ", KillCam=" + KillCam + ", ExtraTime=" + ExtraBucketTime + ", " + base.ToString();
        }

        public override bool GetDoesDamage() {
            // Note: Many child effects might do damage, but none can unless "Attack" is set to true.
            return Attack;
        }

        public override bool GetDoesHeal() {
            // Note: Many child effects might do heal, but none can unless "Heal" is set to true.
            return Heal;
        }

        public override bool GetDoesConvertKO() {
            return ConvertKO;
        }

        /// <summary>
        /// LoadXml passes the current values as defaults to GetAttrib, so any attribute missing
        /// from the XML keeps the value set here.
        /// </summary>
        public override void Init() {
            base.Init();

            AnimationName = "";
            KillAnimationName = "";
            CritAnimationName = "";
            Attack = false;
            Heal = false;
            ConvertKO = false;
            ConvertUnitType = "";
            KillCam = false;
        }

        /// <summary>
        /// The base effect is loaded first and a base failure stops loading. "Animation" is the
        /// only required attribute: if it is empty or absent, an error is logged and false is
        /// returned before the later attributes are read.
        /// </summary>
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) return false;

            AnimationName = root.GetAttrib("Animation", AnimationName);
            if (string.IsNullOrEmpty(AnimationName)) {
                FSim.Error("No animation specified for effect: " + Name);
                return false;
            }
            KillAnimationName = root.GetAttrib("KillAnimation", KillAnimationName);
            CritAnimationName = root.GetAttrib("CritAnimation", CritAnimationName);

            Attack = root.GetAttrib("Attack", Attack);
            Heal = root.GetAttrib("Heal", Heal);
            ConvertKO = root.GetAttrib("ConvertKO", ConvertKO);
            ConvertUnitType = root.GetAttrib("ConvertUnitType", ConvertUnitType);
            KillCam = root.GetAttrib("KillCam", KillCam);
            ExtraBucketTime = root.GetAttrib("ExtraBucketTime", ExtraBucketTime);

            return true;
        }

        /// <summary>
        /// The target must be an FSimEffectAnimation, or the cast throws InvalidCastException.
        /// String fields are shared references and value fields are copied.
        /// </summary>
        protected override void DeepCopyData(FSimEffect effect) {
            base.DeepCopyData(effect);
            FSimEffectAnimation newEffect = (FSimEffectAnimation)effect;

            newEffect.AnimationName = AnimationName;
            newEffect.KillAnimationName = KillAnimationName;
            newEffect.CritAnimationName = CritAnimationName;

            newEffect.Attack = Attack;
            newEffect.Heal = Heal;
            newEffect.ConvertKO = ConvertKO;
            newEffect.ConvertUnitType = ConvertUnitType;
            newEffect.KillCam = KillCam;
            newEffect.ExtraBucketTime = ExtraBucketTime;
        }

        /// <summary>
        /// The write order here must match the read order in LoadInternal for the current
        /// SaveVersion, field for field.
        /// </summary>
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);

            writer.Write(AnimationName);
            writer.Write(KillAnimationName);
            writer.Write(CritAnimationName);
            writer.Write(Attack);
            writer.Write(Heal);
            writer.Write(ConvertKO);
            writer.Write(ConvertUnitType);
            writer.Write(KillCam);
            writer.Write(ExtraBucketTime);
        }

        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);

            // Older saves lack later fields, so each read is gated. For example, a version 3 save
            // yields the three names and Attack and Heal, then ConvertKO false, ConvertUnitType
            // "", KillCam read, and ExtraBucketTime 0.
            int version = reader.GetVersion(typeof(FSimEffectAnimation));

            AnimationName = reader.ReadString();
            KillAnimationName = reader.ReadString();
            if (version >= 3) {
                CritAnimationName = reader.ReadString();
            } else {
                CritAnimationName = "";
            }
            Attack = reader.ReadBool();
            Heal = reader.ReadBool();

            // Saves below version 2 hold an extra int, and version 1 also holds a Fix64 and
            // another int. These are read and thrown away only to keep the stream aligned with the
            // fields that follow.
            if (version < 2) {
                reader.ReadInt();
                if (version >= 1) {
                    reader.ReadFix64();
                    reader.ReadInt();
                }
            }

            if (version >= 4) {
                ConvertKO = reader.ReadBool();
            } else {
                ConvertKO = false;
            }

            if (version >= 5) {
                ConvertUnitType = reader.ReadString();
            } else {
                ConvertUnitType = "";
            }

            KillCam = reader.ReadBool();

            if (version >= 6) {
                ExtraBucketTime = reader.ReadFloat();
            } else {
                ExtraBucketTime = 0;
            }
        }

        /// <summary>
        /// Returns false without changing anything if the target does not resolve, or if it is a
        /// unit ID with no live unit. Otherwise it applies the effect to the primary target and any
        /// chained targets, then returns true.
        /// </summary>
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            // Make sure we got a valid target.
            FSimID simId = parms.GetSimpleLogicalSimID(unit.SimWorld, unit.SimWorld.Random, "");
            if (simId == FSimID.Invalid) return false;

            // targets holds units to affect and is grown by chaining. targetPosition holds only
            // the primary position, from either the unit or the tile.
            List<FSimUnit> targets = new List<FSimUnit>();
            List<FPoint2> targetPosition = new List<FPoint2>();
            // A tile target adds a position but no unit, so the targets list stays empty.
            if (simId.IDType == FSimID.IDTypes.Unit) {
                FSimUnit target = unit.SimWorld.GetUnitByID(simId.ID);
                if (target == null) return false;
                targets.Add(target);
                targetPosition.Add(target.Position);
            } else if (simId.IDType == FSimID.IDTypes.Tile) {
                targetPosition.Add(unit.SimWorld.ConvertIDToFPoint2(simId.ID));
            } else {
                return false;
            }

            // Chains
            int iChains = unit.Chain.Value;
            // FindChainTarget is handed the growing targets list. For example, Chain 3 allows at
            // most two extra calls, and the loop stops at the first call that finds nothing.
            if (iChains > 1) {
                for (int step = 1; step < iChains; ++step) {
                    bool chained = unit.SimWorld.FindChainTarget(unit, targets, unit.ProtoUnit.ChainDistance, unit.ProtoUnit.ChainAngle, Heal, ConvertKO);
                    if (!chained) break;
                }
            }

            // A spell owned by gear uses that gear. Otherwise an attack falls back to the unit's
            // damage gear. A heal or convert not owned by gear leaves it null.
            FSimGear damageGear = null;
            if (Spell != null && Spell.OwnerType == FSimSpell.OwnerTypes.Gear) {
                damageGear = unit.GetGearByProtoGearName(Spell.OwnerName);
            }
            if (damageGear == null && Attack) {
                damageGear = unit.GetDamageGear();
            }

            // This and the unit's own Execute flag together decide the flag passed to TakeDamage,
            // and whether the kill spell path below is considered.
            bool executeGear = damageGear != null && damageGear.ProtoGear != null && damageGear.ProtoGear.Execute;

            int damageDealt = 0;
            int healApplied = 0;
            List<int> damageVector = new List<int>();
            List<int> healVector = new List<int>();
            bool revengeKO = false;
            bool damageCrited = false;
            bool smash = false;

            // KO and death spells raised during TakeDamage are collected here instead of running
            // at once. They are invoked after revenge and kill cam are decided. The KO passive
            // stack pushed here is popped at the very end.
            List<FDelayedSpellInvoke> delayedKoList = new List<FDelayedSpellInvoke>();
            unit.SimWorld.KOPassiveStackPush();

            bool targetKilled = false;
            for (int count = 0; count < targets.Count; ++count) {
                FSimUnit target = targets[count];
                // The primary target's state is taken before any damage. If it was already KO or
                // stunned, this suppresses revenge later.
                if (target != null && count == 0) {
                    if (target.IsKO || target.IsStunned) {
                        revengeKO = true;
                    }
                }

                // Damage and heal are read fresh for each target, so smash bonuses do not carry
                // from one chained target to the next.
                int damageDone = unit.GetDamage();
                int healDone = unit.BaseHeal.Value;
                if (Attack && damageDone > 0) {
                    // Reset turns without attack.
                    if (!parms.Revenge && unit.SimWorld.TurnPlayerID == unit.PlayerID) {
                        // This runs for each damaged target in the loop, so a chain of three adds
                        // the extra turn time three times.
                        unit.SetAttackedThisTurn(true);
                        if (unit.SimWorld != null) {
                            unit.SimWorld.AddTurnTimeRemaining(FSimWorld.cExtraTurnTimeOnAction);
                        }
                    }
                    if (target != null) {
                        // Smash adds its full value when the target cannot move. For example,
                        // damage 4 with Smash 2 against a rooted target passes 6 to TakeDamage.
                        if (!target.GetCanMove(true, false, true) && unit.Smash.Value > 0) {
                            damageDone += unit.Smash.Value;
                            smash = true;
                        }
                        bool killed = false;

                        // Only the first target of a non-revenge attack counts as primary, and
                        // this is passed on to TakeDamage.
                        bool kIsPrimaryTarget = true;
                        if (parms.Revenge || count > 0) kIsPrimaryTarget = false;
                        // While these flags are set, the target's KO and death spells go into
                        // delayedKoList. They are cleared straight after the call so that later
                        // damage behaves normally.
                        target.SimWorld.CurrentDelayedSpellList = delayedKoList;
                        target.DelayKoSpell = true;
                        target.DelayDeathSpell = true;
                        int damageTaken = target.TakeDamage(damageDone, unit.SimID, FSimID.Invalid, !unit.ProtoUnit.Execute && !executeGear, false,
                            null, kIsPrimaryTarget, out killed, unit.Pierce.Value, unit.ProtoUnit.PoisonUnitDamageMultiplier, unit.Critical.Value, out damageCrited);
                        damageDealt += damageTaken;

                        target.DelayKoSpell = false;
                        target.DelayDeathSpell = false;

                        // A killed target records the fixed value -100000 rather than the damage
                        // taken. Only a kill of the first target blocks revenge.
                        if (killed) {
                            damageVector.Add(-100000);
                            if (count == 0) {
                                targetKilled = true;
                            }
                        } else {                            
                            // Passive spells run only for targets that survived TakeDamage's kill
                            // result. DamageDealt comes from the unit and from the gear.
                            bool unitHasDamageDealt = false;
                            bool gearHasDamageDealt = false;
                            bool unitHasKill = false;
                            if (unit.ProtoUnit.DamageDealtSpell != null) {
                                unitHasDamageDealt = true;
                            }
                            if (damageGear != null && damageGear.ProtoGear != null && damageGear.ProtoGear.DamageDealtSpell != null) {
                                gearHasDamageDealt = true;
                            }
                            // The kill spell fires here only for executing attacks where the
                            // target is no longer Alive. The target must also match the tags of
                            // every TargetReqs entry, and any one mismatch cancels it.
                            if (unit.ProtoUnit.Execute || executeGear) {
                                if (!target.Alive && unit.ProtoUnit.KillSpell != null) {
                                    unitHasKill = true;
                                    FSimSpell killSpell = unit.ProtoUnit.KillSpell;
                                    for (int j = 0; j < killSpell.TargetReqs.Count; ++j) {
                                        var req = killSpell.TargetReqs[j];
                                        if (!target.IsTags(unit.Player, req.TargetTags)) {
                                            unitHasKill = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Each PushLowerAndDelay is paired with a Pop in a finally, so the
                            // substep depth is restored even if a spell throws. The kill spell
                            // runs two levels deeper than the damage-dealt spells.
                            if ((unitHasDamageDealt || gearHasDamageDealt || unitHasKill)) {
                                try {
                                    unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                    unit.SimWorld.SubStepManager.PushLowerAndDelay();

                                    if (unitHasDamageDealt) {
                                        unit.DoSpell(unit.SimID, FSimID.Invalid, target.SimID, unit.ProtoUnit.DamageDealtSpell, false, false, true);
                                    }
                                    if (gearHasDamageDealt) {
                                        unit.DoSpell(unit.SimID, damageGear.SimID, target.SimID, damageGear.ProtoGear.DamageDealtSpell, false, false, true);
                                    }

                                    try {
                                        unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                        unit.SimWorld.SubStepManager.PushLowerAndDelay();

                                        if (unitHasKill) {
                                            unit.DoSpell(unit.SimID, FSimID.Invalid, target.SimID, unit.ProtoUnit.KillSpell, false, false, true);
                                        }
                                    } finally {
                                        unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                        unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                    }
                                } finally {
                                    unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                    unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                }
                            }

                            damageVector.Add(damageTaken);
                        }
                    }
                    // AoE damage
                    if (unit.GetDamageArea() > 0) {
                        // Area damage is centred on the primary target and excludes it, so it is
                        // not hit twice. Its total is added to damageDealt.
                        List<FSimID> kExcludedIDs = new List<FSimID>();
                        if (target != null) {
                            kExcludedIDs.Add(target.SimID);
                        }

                        int areaDamage = unit.SimWorld.DoAreaDamage(unit, unit.Player, unit.Position, target.Position,
                            unit.ProtoUnit.DamageAreaPattern, unit.GetDamageArea(), damageDone, kExcludedIDs, unit.SimID, "Tag.AttackAnimation.Attack", false);
                        damageDealt += areaDamage;
                    }

                    // The reported value is damageDone, which includes any smash bonus, not the
                    // amount the target actually took.
                    if (!string.IsNullOrEmpty(Name)) {
                        if (target == null) {
                            parms.AddResult(Name + ".DamageValue", FSimID.Invalid, damageDone.ToString());
                        } else {
                            parms.AddResult(Name + ".DamageValue", target.SimID, damageDone.ToString());
                        }
                    }
                } else if (Heal && healDone > 0) {
                    // As with damage, the result records healDone, the requested heal, rather than
                    // healTaken, while healVector holds what was actually applied.
                    if (target != null) {
                        int healTaken = target.TakeHeal(healDone, unit.SimID, FSimID.Invalid);
                        healApplied += healTaken;
                        healVector.Add(healTaken);

                        if (!string.IsNullOrEmpty(Name)) {
                            parms.AddResult(Name + ".HealValue", target.SimID, healDone.ToString());
                        }
                    }
                } else if (ConvertKO) {
                    // The target is destroyed and a ConvertUnitType unit is summoned on its tile
                    // for the acting unit's player. The destroy is credited to parms.SourceID
                    // instead of the unit when WaitEventToSourceUnit is set.
                    FPoint2 pos = target.Position;
                    FSimID destroySourceId = unit.SimID;
                    if (WaitEventToSourceUnit) {
                        destroySourceId = parms.SourceID;
                    }
                    unit.SimWorld.DestroyUnit(target, true, true, true, "Death", destroySourceId, WaitEvent, true);

                    FSimUnit summonUnit = unit.Player.SummonUnit(ConvertUnitType, pos,
                        FSimSpell.CastModes.EmptyTile, parms.SourceID, parms.SecondarySourceID, false, parms.SourceID, WaitEvent);
                    
                    if (!string.IsNullOrEmpty(Name)) {
                        parms.AddResult(Name + ".SummonedUnitID", summonUnit.SimID, summonUnit.ID.ToString());
                    }
                }
            }

            // Animation name
            bool doKillCam = false;
            // Index 0 is the animation played first. Later inserts at 0 push the configured name
            // back.
            List<string> animationNameStack = new List<string>();
            animationNameStack.Insert(0, AnimationName);


            // Special case animations
            if (unit.ProtoUnit.Name == "ShadowWraith" && animationNameStack[0] == "Attack") {
                // The variant follows how far current damage exceeds base damage. For example,
                // base 3 and current 5 give 2, which selects "Attack3". Deltas outside 1 to 4 keep
                // "Attack".
                int apDamageDelta = unit.GetDamage() - unit.ProtoUnit.BaseDamage;
                switch (apDamageDelta) {
                    case 1:
                        animationNameStack[0] = "Attack2";
                        break;
                    case 2:
                        animationNameStack[0] = "Attack3";
                        break;
                    case 3:
                        animationNameStack[0] = "Attack4";
                        break;
                    case 4:
                        animationNameStack[0] = "Attack5";
                        break;
                }
            }

            // A crit puts the crit animation in front of the attack animation, with "Critical"
            // used when CritAnimationName is empty.
            if (damageCrited) {
                if (!string.IsNullOrEmpty(CritAnimationName)) {
                    animationNameStack.Insert(0, CritAnimationName);
                } else {
                    animationNameStack.Insert(0, "Critical");
                }
            }

            // Kill cam is considered only for downed targets tagged Hero or Crystal. It is
            // triggered by a ShadowAssassin crit, or by a Crystal whose player's crystal hitpoints
            // reach zero or less.
            for (int targetIndex = 0; targetIndex < targets.Count; ++targetIndex) {
                var target = targets[targetIndex];
                if (target.IsKO || !target.Alive) {
                    if (target.IsTag("Hero") || target.IsTag("Crystal")) {
                        if (unit.ProtoUnit.Name == "ShadowAssassin" && damageCrited != false) {
                            doKillCam = true;
                        } else if (target.IsTag("Crystal")) {
                            if (target.Player.CrystalHitpoints <= 0) {
                                doKillCam = true;
                            }
                        }
                        // Any downed Hero or Crystal records the current step. If the previous
                        // step already recorded one, the kill cam is cancelled here.
                        if (unit.SimWorld.StepNumber - unit.SimWorld.LastKillCamStep == 1) {
                            // We're already killcamming this step, no need to repeat it.
                            doKillCam = false;
                        } else {
                            unit.SimWorld.LastKillCamStep = unit.SimWorld.StepNumber;
                        }

                        if (doKillCam) {
                            FVisCommandKillCamIn killCamCommIn = new FVisCommandKillCamIn(unit.ID, target.ID);
                            unit.SimWorld.AddVisCommand(killCamCommIn, false);
                            FVisCommandKillCamOut killCamCommOut = new FVisCommandKillCamOut(unit.ID, target.ID);
                            killCamCommOut.SetWaitData(unit.SimID, "Tag.AttackAnimation.End");
                            unit.SimWorld.AddVisCommand(killCamCommOut, false);

                            // Only need to KillCam each side once per turn. 
                            break;
                        }
                    }
                }
            }

            // Knockback applies only when a unit target exists.
            if (unit.Knockback.Value > 0 && !parms.Revenge && targets.Count > 0 && targets[0].IsTag("Hero")) {
                // Knockback needs a primary target tagged Hero and is skipped for revenge attacks.
                FSimWorld.SlideUnitDirections knockbackDirection = GetKnockbackDirection(unit.Position, targets[0].Position);
                if (knockbackDirection != FSimWorld.SlideUnitDirections.None) {
                    unit.SimWorld.SlideUnit(targets[0], knockbackDirection, unit.Knockback.Value, true);
                }
            }

            // Do revenge
            bool doRevenge = true;
            // Revenge is skipped if the primary target was already KO or stunned before the
            // attack, or if it died from it.
            if (revengeKO || targetKilled) {
                doRevenge = false;
            }

            bool revengeDone = false;
            // Revenge is attempted only for a non-revenge attack on a non-allied primary target.
            // Its result goes to the animation command.
            if (targets.Count > 0 && !parms.Revenge && !unit.Player.IsAlly(targets[0].PlayerID)) {
                if (doRevenge)
                    revengeDone = targets[0].DoRevenge(unit);

            }

            // Process the ko list at end.
            try {
                // Delayed KO and death spells run after damage, revenge and kill cam, three
                // substep levels lower. Null entries are skipped.
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                for (int count = 0; count < delayedKoList.Count; ++count) {
                    FDelayedSpellInvoke delayedSpell = delayedKoList[count];
                    if (delayedSpell != null) {
                        delayedSpell.Invoke();
                    }
                }
            } finally {
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            }

            // The names are empty strings when there is no gear or spell, so the animation command
            // always gets non-null strings.
            String sourceGearName = "";
            String sourceSpellName = "";
            if (damageGear != null) {
                sourceGearName = damageGear.ProtoGear.Name;
            }
            if (Spell != null) {
                sourceSpellName = Spell.Name;
            }

            // Add vis command
            FVisCommandAnimation visAnimComm = new FVisCommandAnimation(unit, Name, animationNameStack, sourceGearName, sourceSpellName, targets, targetPosition, damageVector, healVector, revengeDone, damageCrited, smash);
            // With a kill cam, the animation waits for the kill cam intro to finish before it
            // plays.
            if (doKillCam) {
                visAnimComm.SetWaitData(FSimID.Invalid, "Event.KillCamIn.Done");
            }
            unit.SimWorld.AddVisCommand(visAnimComm, false);
            // Every application adds the fixed attack bucket time plus ExtraBucketTime. For
            // example, ExtraBucketTime 0.5 adds half a unit to the fixed amount.
            unit.SimWorld.VisTimeBucket += FSimWorld.cBucketTimeAttackAnim + (Fix64)ExtraBucketTime;

            // Pop KO stack
            try {
                // This balances the KOPassiveStackPush at the start of ApplyUnit and runs under
                // three lowered substep levels.
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                unit.SimWorld.KOPassiveStackPop();
            } finally {
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            }

            return true;
        }

        /// <summary>
        /// The x axis wins over z. For example, unit (2,5) and target (4,1) give Right. Equal x
        /// with a larger target z gives Up, and identical positions give None, so no slide happens.
        /// </summary>
        protected FSimWorld.SlideUnitDirections GetKnockbackDirection(FPoint2 unitPos, FPoint2 targetPos) {
            FSimWorld.SlideUnitDirections knockbackDirection = FSimWorld.SlideUnitDirections.None;
            if (targetPos.x > unitPos.x) {
                knockbackDirection = FSimWorld.SlideUnitDirections.Right;
            } else if (targetPos.x < unitPos.x) {
                knockbackDirection = FSimWorld.SlideUnitDirections.Left;
            } else if (targetPos.z > unitPos.z) {
                knockbackDirection = FSimWorld.SlideUnitDirections.Up;
            } else if (targetPos.z < unitPos.z) {
                knockbackDirection = FSimWorld.SlideUnitDirections.Down;
            }
            return knockbackDirection;
        }

        /// <summary>
        /// This predicts the attack for AI search on AI world copies. It returns true with no work
        /// if the effect neither attacks, heals nor converts. It returns false when no gear matches
        /// the spell owner or the first target is not a live unit.
        /// </summary>
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            if (!Attack && !Heal && !ConvertKO) return true;

            // Setup the owner Proto Gear
            FSimProtoGear protoGear = null;
            if (Spell != null && !string.IsNullOrEmpty(Spell.OwnerName)) {
                protoGear = FSimProtoGearManager.GetProtoGear(Spell.OwnerName);
            }

            if (protoGear == null) return false;

            // Make sure we got a valid target.
            if (parms.Targets == null || parms.Targets.Count == 0 || parms.Targets[0].IDType != FSimID.IDTypes.Unit) return false;

            int targetId = parms.Targets[0].ID;
            FSimAIUnit target = world.GetUnit(targetId);
            if (target == null) return false;
            List<FSimAIUnit> targets = new List<FSimAIUnit>();
            targets.Add(target);

            // Chains
            if (unit.Chain > 1) {
                for (int step = 1; step < unit.Chain; ++step) {
                    bool chained = world.FindChainTarget(unit, targets, unit.ChainDistance, unit.ChainAngle, Heal, ConvertKO);
                    if (!chained) break;
                }
            }

            // Unlike ApplyUnit, this flag is true when revenge can happen: the primary target is
            // not KO, can revenge and is not stunned, all checked before damage.
            bool revengeKO = !target.KO && target.CanRevenge && !target.Stunned;

            world.KOPassiveStackPushAI();
            for (int count = 0; count < targets.Count; ++count) {
                // isPrimaryTarget is true only for the first target, so chained targets never
                // trigger the dodge rule in AIApplyDamage.
                bool isPrimaryTarget = targets[count] == target;
                if (Attack && unit.Attack > 0) {
                    // Turn off the revenge for primary targets if the target is able to Dodge.
                    AIApplyDamage(unit, targets[count], world, protoGear, isPrimaryTarget && !parms.Revenge);
                }

                if (Heal && unit.Heal > 0) {
                    AIApplyHeal(unit, targets[count], world, protoGear);
                }

                if (ConvertKO) {
                    AIApplyConvert(unit, targets[count], world, parms);
                }
            }

            // Do revenge
            if (revengeKO && !parms.Revenge && !unit.Player.IsAlly(target.Player)) {
                FSimSpell revengeAttackSpell = target.GetSpell("Attack", unit);
                target.DoSpell(target.SimID, unit.SimID, revengeAttackSpell, world, true);
            }

            world.KOPassiveStackPopAI();
            return true;
        }

        /// <summary>
        /// The order matters: damage, then passive spells, then area damage, then knockback, and
        /// finally destroying a killed target, so the passives still see it in the world.
        /// </summary>
        protected void AIApplyDamage(FSimAIUnit source, FSimAIUnit target, FSimAIWorld world, FSimProtoGear gear, bool primaryTargetNonRevenge) {
            // A primary non-revenge target with Dodge of 100 or more takes no direct damage and
            // triggers no passives, but it still gets area damage and knockback.
            if (primaryTargetNonRevenge && target.Dodge >= 100) {
                // Target can "Dodge": Don't do damage, don't do KO calls.
                if (source.DamageArea > 0) {
                    // They should get AoE damage tho.
                    List<FSimID> excludedIDs = new List<FSimID>();
                    excludedIDs.Add(target.SimID);
                    world.DoAreaDamage(source.SimID, target.Position, source.Position, source.DamageArea, source.Attack, source.ProtoUnit.DamageAreaPattern, excludedIDs);
                }
                // Apply knockback
                if (source.Knockback > 0) {
                    AIApplyKnockback(world, source, target);
                }
                return;
            }

            if (target.KO) return;

            // Poison gear
            int poisonMultiplier = target.Poison ? source.ProtoUnit.PoisonUnitDamageMultiplier : 1;

            // Executing gear or an executing unit turns off KO revenge in TakeDamage, and makes
            // DestroyUnit pass allowKO false.
            bool executeGear = gear != null && gear.Execute;

            // Smash applies when the target cannot move for any reason. For example, Attack 3 and
            // Smash 2 against a poisoned target with multiplier 2 deal (3+2)*2 = 10. Area damage
            // still uses the plain Attack.
            int smash = source.Smash > 0 && (!target.ProtoUnit.Moveable || target.Rooted || target.Stunned || target.Move <= 0) ? source.Smash : 0;

            // Do damage to target
            bool killed;
            bool AllowKORevenge = (!source.ProtoUnit.Execute && !executeGear);
            target.TakeDamage(source.SimID, world, (source.Attack + smash) * poisonMultiplier, source.Pierce, AllowKORevenge, out killed);

            // Trigger unit damage dealt passive.
            if (source.ProtoUnit.DamageDealtSpell != null) {
                source.DoSpell(source.SimID, target.SimID, source.ProtoUnit.DamageDealtSpell, world, false);
            }

            // Trigger gear damage dealt passive
            if (gear.DamageDealtSpell != null) {
                source.DoSpell(source.SimID, target.SimID, gear.DamageDealtSpell, world, false);
            }

            // Trigger unit kill passive
            if (killed && source.ProtoUnit.KillSpell != null) {
                source.DoSpell(source.SimID, target.SimID, source.ProtoUnit.KillSpell, world, false);
            }

            // AoE damage
            if (source.DamageArea > 0) {
                List<FSimID> excludedIDs = new List<FSimID>();
                excludedIDs.Add(target.SimID);
                world.DoAreaDamage(source.SimID, target.Position, source.Position, source.DamageArea, source.Attack, source.ProtoUnit.DamageAreaPattern, excludedIDs);
            }

            // Knockback
            if (source.Knockback > 0) {
                AIApplyKnockback(world, source, target);
            }

            // Destroy unit
            if (killed) {
                // Executing attacks destroy the target without a KO state.
                bool allowKO = !(source.ProtoUnit.Execute || executeGear);
                world.DestroyUnit(target, allowKO);
            }
        }

        /// <summary>
        /// The gear parameter is not used, and the heal amount is the source's Heal value.
        /// </summary>
        protected void AIApplyHeal(FSimAIUnit source, FSimAIUnit target, FSimAIWorld world, FSimProtoGear gear) {
            target.TakeHeal(world, source.Heal);
        }

        /// <summary>
        /// This uses the same axis rule as the simulation path, and slides the target by the
        /// source's Knockback.
        /// </summary>
        protected void AIApplyKnockback(FSimAIWorld world, FSimAIUnit unit, FSimAIUnit target) {
            FSimWorld.SlideUnitDirections knockbackDirection = GetKnockbackDirection(unit.Position, target.Position);
            if (knockbackDirection != FSimWorld.SlideUnitDirections.None)
                world.SlideUnit(target, knockbackDirection, unit.Knockback, true);
        }

        /// <summary>
        /// The target is destroyed before the proto unit is looked up. An unknown ConvertUnitType
        /// therefore leaves the tile empty, with no result recorded.
        /// </summary>
        protected void AIApplyConvert(FSimAIUnit source, FSimAIUnit target, FSimAIWorld world, FSimTargetData parms) {
            FPoint2 pos = target.Position;
            world.DestroyUnit(target, true);
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(ConvertUnitType);
            if (protoUnit == null) return;

            FSimAIUnit aiUnit = world.SummonUnit(protoUnit, pos, source.Player);

            // Return sim ID of the summoned unit.
            if (!string.IsNullOrEmpty(Name)) {
                parms.AddResult(Name + ".SummonedUnitID", aiUnit.SimID, aiUnit.SimID.ID.ToString());
            }
        }
    }
}
