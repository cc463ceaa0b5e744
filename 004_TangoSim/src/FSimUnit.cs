/*
 * Models one unit on the simulated battlefield. It copies stats from an FSimProtoUnit into
 * per-unit FSimInt values, then tracks hitpoints, armor, action points, status counters (stun,
 * root, poison, shield), gear, auras and turn flags. Damage flows through TakeDamage (dodge,
 * shield, poison multiplier, critical, armor) into SetHitpoints, which turns zero hitpoints into
 * either OnKO, or OnDeath plus DestroyUnit; healing goes through TakeHeal into the same setter.
 * Gear drives combat: FindSpell picks a gear spell that can reach a target, DoSpellWithPay casts
 * it and pays action points, and the first damage-dealing gear supplies ranges and reaction
 * spells. Aura links are kept on both sides and must be changed together, and SaveInternal and
 * LoadInternal must write and read fields in the same order.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// LoadInternal reads this number back through reader.GetVersion and uses it to decide which
    /// fields are present in a save. Raising it lets new fields be read conditionally while older
    /// saves still load with defaults.
    /// </summary>
    [SaveVersion(21)]
    public class FSimUnit : FSimThing
    {
        /// <summary>
        /// Template that supplies default stats, spells, tags and starting gear. Most methods
        /// dereference it without a null check, so it must be set by Init(world, ...) or
        /// LoadInternal before anything else runs.
        /// </summary>
        protected FSimProtoUnit mProtoUnit = null;
        public FSimPlayer Player { get; protected set; } = null;
        /// <summary>
        /// Assignment goes through SetProtoUnit, which silently keeps the current template when
        /// given null.
        /// </summary>
        public FSimProtoUnit ProtoUnit { get { return mProtoUnit; } set { SetProtoUnit(value); } }
        /// <summary>
        /// Returns -1 when no template is set, so callers can compare IDs without a null check of
        /// their own.
        /// </summary>
        public int ProtoUnitID { get { if (mProtoUnit == null) return -1; return mProtoUnit.ID; } }
        public string TriggerName { get; set; } = "";

        /// <summary>
        /// Builds the identifier used in log and error text, for example ID 12 with template
        /// "Archer" gives "12:Archer". It needs mProtoUnit to be set.
        /// </summary>
        public string LogName {get { return mSimID.ID.ToString() + ":" + mProtoUnit.Name;}}

        protected FSimInt mPopCount = new FSimInt("PopCount", 0, null, null);
        public FSimInt PopCount { get { return mPopCount; } }
        public FPoint2 Position { get; set; } = FPoint2.invalid;

        protected FSimInt mMoveRange = new FSimInt("MoveRange", 0, 0, null);
        public FSimInt MoveRange { get { return mMoveRange; } }
        /// <summary>
        /// Every move costs exactly one action point; GetCanMove, DoMoveTo and GetCanDoAnything all
        /// go through this value.
        /// </summary>
        public int MoveActionPointCost { get { return 1; } }

        protected FSimInt mMinimumRange = new FSimInt("MinimumRange", 0, null, null);
        public FSimInt MinimumRange {get {return mMinimumRange;}}
        /// <summary>
        /// How far buffs have shifted the minimum range from its template default. For example,
        /// default 1 buffed to 3 gives a bonus of 2, which GetDamageMinimumRange adds on top of a
        /// gear spell's own minimum.
        /// </summary>
        public int MinimumRangeBonus { get { return mMinimumRange.Value - mMinimumRange.DefaultValue; } }
        
        protected FSimInt mMaximumRange = new FSimInt("MaximumRange", 0, null, null);
        public FSimInt MaximumRange {get {return mMaximumRange;}}
        /// <summary>
        /// Same idea for the maximum range: Value minus DefaultValue, added to the gear spell's
        /// range in GetDamageMaximumRange.
        /// </summary>
        public int MaximumRangeBonus { get { return mMaximumRange.Value - mMaximumRange.DefaultValue; } }

        protected FSimInt mMaximumHitpoints = new FSimInt("MaximumHitpoints", 0, null, null);
        protected int mHitpoints = 0;
        /// <summary>
        /// Hitpoints recorded at the last OnEndStep. Comparing the current value against it tells
        /// OnEndStep whether the unit lost health during the step, which is the trigger for enrage
        /// spells.
        /// </summary>
        protected int mEndStepHitpoints = 0;
        public FSimInt MaximumHitpoints { get { return mMaximumHitpoints; } }
        public int Hitpoints { get { return mHitpoints; } }
        /// <summary>
        /// IsKO and Alive are separate: a KO'd unit is still Alive until DieFromKO or OnDeath
        /// clears Alive. A limbo unit is taken off the map and out of its player's unit list but
        /// keeps its state.
        /// </summary>
        public bool IsKO {get; protected set;} = false;
        public bool Alive { get; protected set; } = false;
        public bool IsInLimbo { get; protected set; } = false;

        protected FSimInt mMaximumActionPoints = new FSimInt("MaximumActionPoints", 0, null, null);
        protected int mActionPoints = 0;
        public FSimInt MaximumActionPoints { get { return mMaximumActionPoints; } }
        public int ActionPoints { get { return mActionPoints; } }

        /// <summary>
        /// Current armor, absorbed before hitpoints in TakeDamage. SetArmor clamps it into
        /// 0..MaximumArmor, and OnStartTurnPass1_ResetArmor refills it at the start of the owner's
        /// turn.
        /// </summary>
        protected int mArmor = 0;
        public int Armor { get { return mArmor; } }
        protected FSimInt mMaximumArmor = new FSimInt("MaximumArmor", 0, null, null);
        public FSimInt MaximumArmor { get { return mMaximumArmor; } }

        protected FSimInt mBaseDamage = new FSimInt("BaseDamage", 0, 0, null);
        protected FSimInt mBaseDamageArea = new FSimInt("BaseDamageArea", 0, null, null);
        protected FSimInt mBaseDefend = new FSimInt("BaseDefend", 0, 0, null);
        protected FSimInt mBaseHeal = new FSimInt("BaseHeal", 0, null, null);

        public FSimInt BaseDamage {get { return mBaseDamage; }}
        public FSimInt BaseDamageArea {get { return mBaseDamageArea; }}
        public FSimInt BaseDefend {get { return mBaseDefend; }}
        public FSimInt BaseHeal { get { return mBaseHeal; } }
        public int Damage { get { return GetDamage(); } }

        /// <summary>
        /// Remaining stun turns; any value above zero blocks actions and action-point refill.
        /// OnEndTurn counts it down by one only when the unit was already stunned as its turn
        /// began.
        /// </summary>
        protected int mStunTurns = 0;
        public bool IsStunned { get { return mStunTurns > 0; } }
        public int StunTurns { get { return mStunTurns; } }
        /// <summary>
        /// Snapshot taken in OnStartTurnPass4_SetActionPoints. It makes OnEndTurn count down only
        /// stuns that were in force for the whole turn, so a stun applied mid-turn still costs the
        /// unit its next turn.
        /// </summary>
        protected bool mStartTurnStunned = false;

        protected int mRootTurns = 0;
        public bool IsRooted { get { return mRootTurns > 0; } }
        public int RootTurns { get { return mRootTurns; } }
        /// <summary>
        /// Root counterpart of mStartTurnStunned, with the same snapshot and countdown rule.
        /// </summary>
        protected bool mStartTurnRooted = false;

        /// <summary>
        /// Poison amount: dealt as damage at the owner's turn start by OnStartTurnPass6_Poison,
        /// used to multiply incoming hits, and cleared by any heal attempt.
        /// </summary>
        protected int mPoison = 0;
        public int Poison { get { return mPoison; } }
        public bool IsPoisoned { get { return mPoison > 0; } }

        /// <summary>
        /// Number of hits the shield still absorbs. TakeDamage spends one point per hit and returns
        /// zero damage for that hit.
        /// </summary>
        protected int mShield = 0;
        public int Shield { get { return mShield; } }
        public bool IsShielded { get { return mShield > 0; } }

        protected FSimInt mDodge = new FSimInt("Dodge", 0, null, null);
        protected FSimInt mKnockback = new FSimInt("Knockback", 0, null, null);
        protected FSimInt mSmash = new FSimInt("Smash", 0, null, null);
        protected FSimInt mPierce = new FSimInt("Pierce", 0, null, null);
        protected FSimInt mChain = new FSimInt("Chain", 0, null, null);
        protected FSimInt mChargeTurns = new FSimInt("ChargeTurns", 0, null, null);
        protected FSimInt mCritical = new FSimInt("Critical", 0, null, null);
        /// <summary>
        /// Whether the unit may strike back through DoRevenge. Cleanse restores it to true, and
        /// HasEffects treats false as an active effect.
        /// </summary>
        protected bool mCanRevenge = true;
        public FSimInt Dodge { get { return mDodge; } }
        public FSimInt Knockback { get { return mKnockback; } }
        public FSimInt Smash { get { return mSmash; } }
        public FSimInt Pierce {get { return mPierce; }}
        public FSimInt Chain {get { return mChain; }}
        public FSimInt ChargeTurns {get { return mChargeTurns; }}
        public FSimInt Critical {get { return mCritical; }}
        public bool CanRevenge { get { return mCanRevenge; } set { SetCanRevenge(value); } }
        /// <summary>
        /// Victory points paid out by AwardBounty when this unit is KO'd or dies. Init sets it from
        /// the summon card cost, and OnStartTurnPass8_LowerBounty lowers it by one per owner turn
        /// down to a floor of 1.
        /// </summary>
        public int Bounty {get; protected set; } = 0;
        protected bool mVeil = false;
        public bool Veil { get { return mVeil; } set { SetVeil(value); } }
        protected FSimInt mRegen = new FSimInt("Regen", 0, null, null);
        public FSimInt Regen { get { return mRegen; } }

        /// <summary>
        /// Per-turn flags. mMovedThisTurn makes MovedThisTurnSpell fire only on the first move of a
        /// turn, and both flags can be tested by IsTags.
        /// </summary>
        protected bool mMovedThisTurn = false;
        protected bool mAttackedThisTurn = false;

        /// <summary>
        /// Equipped gear in equip order. Several lookups (GetDamageGear, FindSpell, the range
        /// getters) return the first match, so order decides which gear wins.
        /// </summary>
        protected List<FSimGear> mGearList = new List<FSimGear>();
        public List<FSimGear> GearList { get { return mGearList; } }

        /// <summary>
        /// Aura links are two-sided: a provider lists the units it buffs in mAuraRecipients, and
        /// each recipient lists its providers in mAuraProviders. AddAuraToUnit,
        /// UpdateAuraRecipients and RemoveAuras update both sides together.
        /// </summary>
        protected List<FSimID> mAuraRecipients = new List<FSimID>();
        protected List<FSimID> mAuraProviders = new List<FSimID>();
        public List<FSimID> AuraProviders { get { return mAuraProviders; } }

        public int CreatedStepNumber = -1;
        public int CreatedRoundNumber = -1;

        /// <summary>
        /// ID of a limbo unit tied to this one; -1 means none. OnDeath and DieFromDestroy release
        /// it through RemoveUnitFromLimbo and then reset it to -1.
        /// </summary>
        public int DeathLimboUnitID {get; set; } = -1;

        public bool DiedFromKO = false;

        /// <summary>
        /// When a flag is set and the world exposes the matching delayed list, OnKO or OnDeath
        /// queue the work there instead of running it at once. DelayKOPassive defers
        /// CheckKODSpells, DelayKoSpell defers KO spells, and DelayDeathSpell defers death spells
        /// and frail KO spells.
        /// </summary>
        public bool DelayKOPassive = true;
        public bool DelayKoSpell = false;
        public bool DelayDeathSpell = false;

        public FSimUnit()
        {
        }

        /// <summary>
        /// Writes a multi-line debug description through the supplied log callback, adding one
        /// indent per nesting level. Aura IDs are resolved through the world, and any that no
        /// longer resolve are printed as INVALID UNIT. It dereferences mProtoUnit and Player, so it
        /// only works on an initialised unit.
        /// </summary>
        public override void Dump(string indention, string indent, int pageNumber, Action<string> log)
        {
            log(indention + mSimID.ToString() + ", ProtoUnit=" + mProtoUnit.Name + ", Player=" + Player.Name + ".");
            base.Dump(indention + indent, indent, pageNumber, log);
            log(indention + indent + "Position=" + Position.ToString() + ", AP=" + ActionPoints + ", MaxAP=" + mMaximumActionPoints.Value + ", Alive=" + Alive + ", KO=" + IsKO + ", Limbo=" + IsInLimbo);
            log(indention + indent + "PopCount=" + mPopCount.Value + ", HP=" + mHitpoints + ", Max=" + mMaximumHitpoints.Value + ", EndStepHitpoints=" + mEndStepHitpoints + ", Inv=" + mProtoUnit.Invulnerable + ", Armor=" + Armor + ", Max=" + mMaximumArmor.Value);
            log(indention + indent + "BaseDamage=" + mBaseDamage.Value + ", BaseDamageArea=" + mBaseDamageArea.Value + ", BaseDefend=" + mBaseDefend.Value + ", BaseHeal=" + mBaseHeal.Value + ", MinRange=" + mMinimumRange.Value + ", MaxRange=" + mMaximumRange.Value);
            log(indention + indent + "CanMove=" + GetCanMove(false, false, false) + ", PU.Moveable=" + mProtoUnit.Moveable + ", MoveRange=" + mMoveRange.Value+ ", Dodge=" + mDodge.Value + ", Knockback=" + mKnockback.Value + ", Smash=" + mSmash.Value + ", CanRevenge=" + mCanRevenge);
            log(indention + indent + "Stun=" + mStunTurns + " (Started=" + mStartTurnStunned + "), Root=" + mRootTurns + " (Started=" + mStartTurnRooted + "), Poison=" + mPoison + ", Shield=" + mShield + ", Crit=" + mCritical.Value);
            log(indention + indent + "Pierce=" + mPierce + ", Bounty=" + Bounty + ", Veil=" + Veil + ", Chain=" + mChain + ", Regen=" + mRegen.Value + ", MovedThisTurn=" + mMovedThisTurn + ", AttackedThisTurn=" + mAttackedThisTurn + ", ChargeTurns=" + mChargeTurns.Value);
            log(indention + indent + mGearList.Count + " Gear:");
            for(int i=0; i<mGearList.Count; i++)
            {
                // Each gear is dumped two indents deep so it nests under the "Gear:" header line.
                mGearList[i].Dump(indention + indent + indent, indent, log);
            }
            if(mAuraProviders.Count > 0)
            {
                log(indention + indent + mAuraProviders.Count + " Aura Providers:");
                for(int i=0; i< mAuraProviders.Count; i++)
                {
                    // Provider entries are stored as FSimIDs and must be resolved through the
                    // world to print a name; the recipients loop below does the same.
                    FSimUnit simUnit = mSimWorld.GetUnitByID(mAuraProviders[i].ID);
                    if (simUnit == null)
                        log(indention + indent + indent + mAuraProviders[i].ToString() + " INVALID UNIT.");
                    else
                        log(indention + indent + indent + simUnit.LogName);
                }
            }
            if(mAuraRecipients.Count > 0)
            {
                log(indention + indent + mAuraRecipients.Count + " Aura Recipients:");
                for (int i = 0; i < mAuraRecipients.Count; i++)
                {
                    FSimUnit simUnit = mSimWorld.GetUnitByID(mAuraRecipients[i].ID);
                    if (simUnit == null)
                        log(indention + indent + indent + mAuraRecipients[i].ToString() + " INVALID UNIT.");
                    else
                        log(indention + indent + indent + simUnit.LogName);
                }
            }
        }

        public override string ToString()
        {
            string playerName;
            if(Player != null)
                playerName = ("Plyr" + Player.ID);
            else
                playerName = "<none>";
            return LogName + ":" + playerName;
        }

        /// <summary>
        /// Passes each simulation value to SyncLog after the base class's own entries. A new
        /// gameplay field needs a line here to take part in it.
        /// </summary>
        public override void SyncState()
        {
            base.SyncState();
            SyncLog("Position.x", Position.x);
            SyncLog("Position.z", Position.z);
            SyncLog("HP", Hitpoints);
            SyncLog("EndStepHP", mEndStepHitpoints);
            SyncLog("MaxHP", MaximumHitpoints.Value);
            SyncLog("BaseDamage", BaseDamage.Value);
            SyncLog("BaseDamageArea", BaseDamageArea.Value);
            SyncLog("BaseDefend", BaseDefend.Value);
            SyncLog("BaseHeal", BaseHeal.Value);
            SyncLog("MaxAP", MaximumActionPoints.Value);
            SyncLog("AP", ActionPoints);
            SyncLog("Armor", Armor);
            SyncLog("MaximumArmor", MaximumArmor.Value);
            SyncLog("MoveRange", mMoveRange.Value);
            SyncLog("StunTurns", mStunTurns);
            SyncLog("RootTurns", mRootTurns);
            SyncLog("Poison", Poison);
            SyncLog("Shield", Shield);
            SyncLog("Dodge", Dodge.Value);
            SyncLog("Knockback", Knockback.Value);
            SyncLog("Smash", Smash.Value);
            SyncLog("Pierce", Pierce.Value);
            SyncLog("Chain", Chain.Value);
            SyncLog("ChargeTurns", ChargeTurns.Value);
            SyncLog("Critical", Critical.Value);
            SyncLog("Veil", mVeil);
            SyncLog("MovedThisTurn", mMovedThisTurn);
            SyncLog("AttackedThisTurn", mAttackedThisTurn);
            SyncLog("DeathLimboUnitID", DeathLimboUnitID);
            SyncLog("Regen", mRegen.Value);
        }

        /// <summary>
        /// Returns -1 for an unowned unit instead of throwing, matching the ProtoUnitID convention.
        /// </summary>
        public override int GetPlayerID()
        {
            if(Player == null)
                return -1;
            return Player.ID;
        }

        /// <summary>
        /// Resets every field to its blank state so a pooled or reused object carries nothing over.
        /// Alive is set to true here, unlike its declared default, because a reset unit is about to
        /// be placed into play. The aura lists are not cleared here.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Player = null;
            mProtoUnit = null;
            TriggerName = "";
            mPopCount.Init();
            Position = FPoint2.invalid;
            mMoveRange.Init();
            mMinimumRange.Init();
            mMaximumRange.Init();
            mMaximumHitpoints.Init();
            mHitpoints = 0;
            mEndStepHitpoints = 0;
            IsKO = false;
            IsInLimbo = false;
            Alive = true;
            mMaximumActionPoints.Init();
            mActionPoints = 0;
            mArmor = 0;
            mMaximumArmor.Init();
            mBaseDamage.Init();
            mBaseDamageArea.Init();
            mBaseDefend.Init();
            mBaseHeal.Init();
            mStunTurns = 0;
            mRootTurns = 0;
            mPoison = 0;
            mShield = 0;
            mDodge.Init();
            mKnockback.Init();
            mSmash.Init();
            mPierce.Init();
            mChain.Init();
            mChargeTurns.Init();
            mCritical.Init();
            Bounty = 0;
            mVeil = false;
            mMovedThisTurn = false;
            mAttackedThisTurn = false;
            mRegen.Init();
            mCanRevenge = true;
            mGearList.Clear();
            DeathLimboUnitID = -1;
        }

        /// <summary>
        /// Creates a live unit from a template. It returns false when the world, template or player
        /// is null, or when the template cannot be set. The order matters: world, ID and Player are
        /// assigned before any SetDefaultValue or SetHitpoints call, because those calls pass
        /// mSimWorld and mSimID, and SetHitpoints may call Player.SyncCrystalHitpoints.
        /// </summary>
        public bool Init(FSimWorld simWorld, int id, FSimProtoUnit pu, FSimPlayer player)
        {
            if (simWorld == null || pu == null || player == null)
                return false;
            // Runs the full reset first, so the values set below start from zeroed state and empty
            // gear.
            Init();

            mSimWorld = simWorld;
            mSimID = new FSimID(FSimID.IDTypes.Unit, id);
            Player = player;


            if (!SetProtoUnit(pu))
                return false;

            // Maximum hitpoints must get their default before SetHitpoints, because SetHitpoints
            // clamps to mMaximumHitpoints.Value. Done the other way round, the clamp against a
            // zero maximum would leave the unit at 0 and trigger the death path.
            mMaximumHitpoints.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.MaximumHitpoints);
            // Fills hitpoints to the maximum without visual commands. If the maximum is 0,
            // SetHitpoints returns at once because the value is unchanged.
            SetHitpoints(mMaximumHitpoints.Value, FSimID.Invalid, FSimID.Invalid, true, false, 0, 0, false, null, true, "", false);
            // Seeds the end-step baseline at full health so the first OnEndStep does not read the
            // spawn as damage taken.
            mEndStepHitpoints = mHitpoints;
            mPopCount.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.PopCount);
            mMoveRange.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.MoveRange);
            mMinimumRange.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.MinimumRange);
            mMaximumRange.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.MaximumRange);
            mMaximumActionPoints.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.ActionPoints);
            // New units start with no action points; they receive them from
            // OnStartTurnPass4_SetActionPoints or from RemoveFromLimbo.
            SetActionPoints(0, false, FSimID.Invalid);
            mMaximumArmor.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Armor);
            // Armor is filled only after MaximumArmor has its default, since SetArmor clamps to
            // that maximum.
            SetArmor(mMaximumArmor.Value, FSimID.Invalid, FSimID.Invalid, false);
            mBaseDamage.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.BaseDamage);
            mBaseDamageArea.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.BaseDamageArea);
            mBaseDefend.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.BaseDefend);
            mBaseHeal.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.BaseHeal);
            mPoison = 0;
            // Shield is a plain counter copied straight from the template, not an FSimInt with a
            // default.
            mShield = mProtoUnit.Shield;
            mCanRevenge = true;
            mDodge.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Dodge);
            mKnockback.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Knockback);
            mSmash.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Smash);
            mPierce.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Pierce);
            mChain.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Chain);
            mChargeTurns.SetDefaultValue(mSimWorld, mSimID, 0);
            mCritical.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Critical);
            // With bounty points enabled, the bounty is the cost of the card named "Summon" plus
            // the template name; if no such card exists it falls back to 1. With bounty points
            // disabled it is 0.
            if (mSimWorld.VictoryPointsForBounty) {
				FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard("Summon"+mProtoUnit.Name);
				if(protoCard != null)
				{
					Bounty = protoCard.Cost;
				}
				else
				{
					Bounty = 1;
				}
			} else {
				Bounty = 0;
			}
            // Veil is copied directly into the field instead of going through SetVeil, so no
            // visual command is queued during construction.
            mVeil = mProtoUnit.Veil;
            mRegen.SetDefaultValue(mSimWorld, mSimID, mProtoUnit.Regen);

            return true;
        }

        /// <summary>
        /// Second stage of setup, once the unit has a position: it applies passive summon powers,
        /// equips starting gear, then runs spells of the tile it stands on. A unit summoned by
        /// another player gets both players' passives, while the same player is applied only once.
        /// </summary>
        public void InitDynamicThings(FSimPlayer ownerPlayer,  FSimPlayer summonPlayer)
        {
            ownerPlayer.ApplyPassiveSummonPowers(this);
            if(ownerPlayer != summonPlayer)
            {
                summonPlayer.ApplyPassiveSummonPowers(this);
            }
            EquipStartingGear();
            // The tile lookup uses Position, so it must already be set; when GetTile returns null,
            // no tile spells run.
            FSimMapTile tile = SimWorld.Map.GetTile(Position);
            if(tile != null)
            {
                tile.ApplyTileSpells(this);
            }
                
        }

        /// <summary>
        /// Rejects null and keeps the current template, returning false; otherwise it swaps the
        /// template without touching any stats copied from it.
        /// </summary>
        public bool SetProtoUnit(FSimProtoUnit pu)
        {
            if (pu == null)
                return false;
            mProtoUnit = pu;
            return true;
        }

        /// <summary>
        /// Moves the unit to another player's roster. Passing null or the current owner returns
        /// false with nothing changed, as does a failed removal from the old owner.
        /// </summary>
        public bool ConvertPlayer(FSimPlayer newPlayer)
        {
            if (newPlayer == null || newPlayer == Player)
                return false;

            if (!Player.RemoveUnit(this))
                return false;
            if (!newPlayer.AddUnit(this))
                return false;

            // Ownership changes only after both roster updates succeed. The new owner's passive
            // summon powers are then applied on top of whatever the unit already carries.
            Player = newPlayer;
            newPlayer.ApplyPassiveSummonPowers(this);

            return true;
        }

        /// <summary>
        /// Strips the unit back to its base state. It removes effect instances except current aura
        /// buffs, clears stun, root, poison, shield and veil, cuts armor above the maximum,
        /// restores revenge, re-equips missing starting gear, and finally clamps hitpoints.
        /// </summary>
        public void Cleanse(FSimTargetData parms, bool sendVisCommand)
        {
            List<FSimEffectInstance> savedEffects = new List<FSimEffectInstance>();
            // Only providers that still resolve to a unit are considered. For each, the first
            // effect instance whose source is that provider and whose spell key is its aura
            // spell's name is set aside.
            foreach (FSimID simID in mAuraProviders)
            {
                FSimUnit auraProviderSimUnit = SimWorld.GetUnitByID(simID.ID);
                if (auraProviderSimUnit != null)
                {
                    for (int j = 0; j < mEffectInstances.Count; j++)
                    {
                        if (mEffectInstances[j].Parms.SourceID == simID && mEffectInstances[j].Parms.SpellKey == auraProviderSimUnit.ProtoUnit.AuraSpell.Name)
                        {
                            savedEffects.Add(mEffectInstances[j]);
                            // The break right after RemoveAt keeps the loop index valid and limits
                            // each provider to one saved instance.
                            mEffectInstances.RemoveAt(j);
                            break;
                        }
                    }
                }
            }
            UnapplyAllEffectInstances();
            // The aura instances are appended back after the mass unapply, so aura buffs survive a
            // cleanse while the providers stay in range.
            mEffectInstances.AddRange(savedEffects);
            if (IsStunned)
                SetStunTurns(0, false, true, FSimID.Invalid, "");
            if (IsRooted)
                SetRootTurns(0, false, true, FSimID.Invalid, "");
            // Armor above the maximum can only come from effects, so it is cut back to the
            // maximum. Armor at or below the maximum is left alone.
            if (Armor > MaximumArmor.Value)
                SetArmor(MaximumArmor.Value, FSimID.Invalid, FSimID.Invalid, true);
            if (mPoison > 0)
                SetPoison(0, true, FSimID.Invalid, "");
            SetCanRevenge(true);
            if (mVeil)
                SetVeil(false);
            if (IsShielded)
                SetShield(0, true, FSimID.Invalid, "");
            //gear
            ReequipStartingGear(parms, sendVisCommand, true);
            // Hitpoints are validated inside their own sub-step. Removing a maximum-hitpoints buff
            // can leave current health above the new maximum, and this clamps it.
            SimWorld.SubStepManager.Push(0f, false);
            try
            {
                ValidateHitpoints(true);
            }
            finally
            {
                SimWorld.SubStepManager.Pop();
            }
        }

        public bool IsTag(int id) { return mProtoUnit.IsTag(id); }
        public bool IsTag(string tag) { return mProtoUnit.IsTag(tag); }
        /// <summary>
        /// Returns true only if every tag from tagsStartIndex onward matches (a logical AND); an
        /// empty range returns true. Each branch that matches continues to the next tag, and a tag
        /// that no branch accepts reaches the final return false. Alliance tags are judged from
        /// referencePlayer's point of view.
        /// </summary>
        public bool IsTags(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex = 0)
        {
            for(int i=tagsStartIndex; i<tags.Count; i++)
            {
                string tag = tags[i];
                // Template tags are checked first, so a real template tag with the same text as a
                // state keyword is satisfied by the template alone.
                if (IsTag(tag))
                    continue;
                // Keyword tags below test live state instead of the template. For example,
                // "Damaged" passes when hitpoints are below the maximum, "NotDamaged" when they
                // are at or above it.
                if(tag == "Damaged")
                {
                    if (Hitpoints < mMaximumHitpoints.Value)
                        continue;
                }
                if(tag == "DamagedOrPoisoned")
                {
                    if(Hitpoints < mMaximumHitpoints.Value || IsPoisoned)
                        continue;
                }
                if (tag == "NotDamaged")
                {
                    if (Hitpoints >= mMaximumHitpoints.Value)
                        continue;
                }
                if(tag == "Stunned")
                {
                    if (IsStunned)
                        continue;
                }
                if(tag == "NotStunned")
                {
                    if (!IsStunned)
                        continue;
                }
                if(tag == "Rooted")
                {
                    if (IsRooted)
                        continue;
                }
                if(tag == "NotRooted")
                {
                    if (!IsRooted)
                        continue;
                }
                if(tag == "Poisoned")
                {
                    if (IsPoisoned)
                        continue;
                }
                if(tag == "NotPoisoned")
                {
                    if (!IsPoisoned)
                        continue;
                }
                if(tag == "KO")
                {
                    if (IsKO)
                        continue;
                }
                if(tag == "NotKO")
                {
                    if (!IsKO)
                        continue;
                }
                if(tag == "Armored")
                {
                    // "Armored" counts either current armor or a nonzero maximum. A unit whose
                    // armor was stripped to 0 but whose maximum is 2 is still Armored.
                    if (mArmor > 0 || mMaximumArmor.Value > 0)
                        continue;
                }
                if(tag == "NotArmored")
                {
                    if (mArmor <= 0 && mMaximumArmor.Value <= 0)
                        continue;
                }
                // The Fully/NotFully pair both require a positive maximum, so a unit with no armor
                // capacity fails both.
                if(tag == "FullyArmored")
                {
                    if (mMaximumArmor.Value > 0 && mArmor >= mMaximumArmor.Value)
                        continue;
                }
                if(tag == "NotFullyArmored")
                {
                    if (mMaximumArmor.Value > 0 && mArmor < mMaximumArmor.Value)
                        continue;
                }
                if(tag == "Veil")
                {
                    if (Veil)
                        continue;
                }
                if(tag == "NotVeil")
                {
                    if (!Veil)
                        continue;
                }
                // The starting-gear and effects keywords reuse HasStartingGear and HasEffects, so
                // they follow those methods' rules, including the ExcludesTagID filter.
                if(tag == "HasStartingGear")
                {
                    if (HasStartingGear())
                        continue;
                }
                if(tag == "NotHasStartingGear")
                {
                    if (!HasStartingGear())
                        continue;
                }
                if(tag == "HasEffects")
                {
                    if (HasEffects())
                        continue;
                }
                if(tag == "NotHasEffects")
                {
                    if (!HasEffects())
                        continue;
                }
                if(tag == "MovedThisTurn")
                {
                    if (mMovedThisTurn)
                        continue;
                }
                if(tag == "NotMovedThisTurn")
                {
                    if (!mMovedThisTurn)
                        continue;
                }
                if(tag == "AttackedThisTurn")
                {
                    if (mAttackedThisTurn)
                        continue;
                }
                if(tag == "NotAttackedThisTurn")
                {
                    if (!mAttackedThisTurn)
                        continue;
                }
                if(tag == "Regens")
                {
                    if (mRegen.Value > 0)
                        continue;
                }
                if(tag == "NotRegens")
                {
                    if (mRegen.Value <= 0)
                        continue;
                }
                // A tag that parses as an FSimPlayer.Alliances name passes when referencePlayer
                // accepts this unit's owner under that alliance. With a null referencePlayer such
                // tags never pass.
                FSimPlayer.Alliances alliance = FSimPlayer.Alliances.None;
                if (referencePlayer != null && FEnum.TryParse<FSimPlayer.Alliances>(tag, out alliance))
                {
                    if (referencePlayer.IsValidAlliance(Player, alliance))
                        continue;
                }

                // Comparison tags have the form property, operator, number, e.g. "HitpointsLTE3"
                // passes when hitpoints are 3 or less. Damage, MoveRange and Cost use their
                // derived getters (bonuses and floors included), while Hitpoints, ActionPoints and
                // Armor use raw current values.
                TagMathOperators op = TagMathOperators.None;
                int value = 0;
                int currValue = 0;
                // A comparison tag that parses but fails its test is not rejected at once. It
                // falls through to the remaining checks and is refused only at the final return
                // false.
                if (ParseTagMath(tag, "Damage", out op, out value))
                {
                    currValue = GetDamage();
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (currValue < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if(currValue <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if(currValue == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if(currValue > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (currValue >= value)
                                continue;
                            break;
                    }
                }
                if(ParseTagMath(tag, "Hitpoints", out op, out value))
                {
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (mHitpoints < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if (mHitpoints <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if (mHitpoints == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if (mHitpoints > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (mHitpoints >= value)
                                continue;
                            break;
                    }
                }
                if(ParseTagMath(tag, "ActionPoints", out op, out value))
                {
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (mActionPoints < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if (mActionPoints <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if (mActionPoints == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if (mActionPoints > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (mActionPoints >= value)
                                continue;
                            break;
                    }
                }
                if(ParseTagMath(tag, "Armor", out op, out value))
                {
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (Armor < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if (Armor <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if (Armor == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if (Armor > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (Armor >= value)
                                continue;
                            break;
                    }
                }
                if(ParseTagMath(tag, "Cost", out op, out value))
                {
                    currValue = GetCost();
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (currValue < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if (currValue <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if (currValue == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if (currValue > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (currValue >= value)
                                continue;
                            break;
                    }
                }
                if(ParseTagMath(tag, "MoveRange", out op, out value))
                {
                    currValue = GetMoveRange();
                    switch (op)
                    {
                        case TagMathOperators.LessThan:
                            if (currValue < value)
                                continue;
                            break;
                        case TagMathOperators.LessThanEqual:
                            if (currValue <= value)
                                continue;
                            break;
                        case TagMathOperators.Equal:
                            if (currValue == value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThan:
                            if (currValue > value)
                                continue;
                            break;
                        case TagMathOperators.GreaterThanEqual:
                            if (currValue >= value)
                                continue;
                            break;
                    }
                }

                // Tile tags name one tile by the single digits at positions 4 and 5, e.g. "Tile35"
                // passes only for a unit at x=3, z=5, so only coordinates 0 to 9 can be expressed.
                if (tag.Contains("Tile"))
                {
                    string xString = tag[4].ToString();
                    string zString = tag[5].ToString();
                    int x = -1;
                    int z = -1;
                    if (Int32.TryParse(xString, out x) && Int32.TryParse(zString, out z))
                    {
                        if (x == Position.x && z == Position.z)
                            continue;
                    }
                }

                // As a last resort the tag may match the name this unit was given by a trigger,
                // letting scripts single out one specific unit.
                if (!String.IsNullOrEmpty(tag) && tag == TriggerName)
                    continue;
                // The tag matched nothing, so the whole AND fails.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Operators recognised by ParseTagMath in tag strings: LT, LTE, EQ, GTE and GT.
        /// </summary>
        public enum TagMathOperators
        {
            None,
            LessThan,
            LessThanEqual,
            Equal,
            GreaterThanEqual,
            GreaterThan
        }
        /// <summary>
        /// Splits a comparison tag by deleting the property name, then the operator, and parsing
        /// what is left as an int. For example, "ArmorGTE2" with "Armor" leaves "GTE2", then "2",
        /// giving GreaterThanEqual and 2. It returns false when the name is absent, no operator is
        /// found, or the remainder is not a number.
        /// </summary>
        public static bool ParseTagMath(string tag, string propertyName, out TagMathOperators propertyOperator, out int propertyValue)
        {
            propertyOperator = TagMathOperators.None;
            propertyValue = 0;
            if (!tag.Contains(propertyName))
                return false;
            // Replace removes every occurrence of the property name, not just a leading one, so
            // the name may appear anywhere in the tag.
            string tempTag = tag.Replace(propertyName, "");
            // LTE and GTE must be tested before LT and GT, because "LT" is a substring of "LTE".
            // Checked in the other order, "LTE3" would leave "E3", and the number would fail to
            // parse.
            if (tempTag.Contains("LTE"))
            {
                propertyOperator = TagMathOperators.LessThanEqual;
                tempTag = tempTag.Replace("LTE", "");
                return Int32.TryParse(tempTag, out propertyValue);
            }
            if (tempTag.Contains("GTE"))
            {
                propertyOperator = TagMathOperators.GreaterThanEqual;
                tempTag = tempTag.Replace("GTE", "");
                return Int32.TryParse(tempTag, out propertyValue);
            }
            if(tempTag.Contains("EQ"))
            {
                propertyOperator = TagMathOperators.Equal;
                tempTag = tempTag.Replace("EQ", "");
                return Int32.TryParse(tempTag, out propertyValue);
            }
            if(tempTag.Contains("LT"))
            {
                propertyOperator = TagMathOperators.LessThan;
                tempTag = tempTag.Replace("LT", "");
                return Int32.TryParse(tempTag, out propertyValue);
            }
            if(tempTag.Contains("GT"))
            {
                propertyOperator = TagMathOperators.GreaterThan;
                tempTag = tempTag.Replace("GT", "");
                return Int32.TryParse(tempTag, out propertyValue);
            }
            return false;
        }

        /// <summary>
        /// True if anything would be removed by Cleanse or is out of the unit's base state: effect
        /// instances, stun, root, armor above the maximum, poison, lost revenge, or missing
        /// starting gear. Shield and veil are not considered here.
        /// </summary>
        public bool HasEffects()
        {
            if (mEffectInstances.Count > 0)
                return true;
            if (IsStunned)
                return true;
            if (IsRooted)
                return true;
            if (Armor > MaximumArmor.Value)
                return true;
            if (mPoison > 0)
                return true;
            if (!mCanRevenge)
                return true;
            if (!HasStartingGear())
                return true;
            return false;
        }

        /// <summary>
        /// Equips every starting gear name in template order. Each one gets its own target data
        /// aimed at the unit itself, with no visual command, since the summon visuals come
        /// separately.
        /// </summary>
        protected void EquipStartingGear()
        {
            for (int i = 0; i < mProtoUnit.GearNames.Count; i++)
            {
                // A fresh FSimTargetData is built per gear because AddGear writes
                // SecondarySourceID into it; sharing one object would let a later gear see the
                // earlier gear's ID.
                FSimTargetData parms = new FSimTargetData();
                parms.SourceID = mSimID;
                parms.AddTarget(mSimID, SimWorld);
                parms.SpellKey = mProtoUnit.GearNames[i];
                EquipGear(mProtoUnit.GearNames[i], true, parms, false, false);
            }
        }
        /// <summary>
        /// True when every starting gear that has an exclusion tag is still equipped. Unknown gear
        /// names, and gear with a negative ExcludesTagID, are skipped, so a template without such
        /// gear always counts as having its starting gear.
        /// </summary>
        public bool HasStartingGear()
        {
            for(int i=0; i<mProtoUnit.GearNames.Count; i++)
            {
                FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(mProtoUnit.GearNames[i]);
                if (protoGear == null)
                    continue;
                // A negative ExcludesTagID means the gear does not take a tagged slot, and such
                // gear is not tracked for "still equipped" purposes.
                if (protoGear.ExcludesTagID < 0)
                    continue;
                if (!HasGear(protoGear.Name))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Matches by template gear name, not by the equipped instance's own Name, so it answers
        /// "is any gear of this kind equipped".
        /// </summary>
        public bool HasGear(string gearTypeName)
        {
            for(int i=0; i<mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                if (gear.ProtoGear.Name == gearTypeName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Restores missing starting gear, using the same filter as HasStartingGear, and equips
        /// only what is absent. It returns false if any EquipGear call returned a negative ID, but
        /// it still tries the remaining gear.
        /// </summary>
        public bool ReequipStartingGear(FSimTargetData parms, bool sendVisCommand, bool suppressEquipAnim)
        {
            bool retval = true;
            for (int i = 0; i < mProtoUnit.GearNames.Count; i++)
            {
                FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(mProtoUnit.GearNames[i]);
                if (protoGear == null)
                    continue;
                if (protoGear.ExcludesTagID < 0)
                    continue;
                if (HasGear(protoGear.Name))
                    continue;
                int gearID = EquipGear(protoGear.Name, true, parms, sendVisCommand, suppressEquipAnim);
                if (gearID < 0)
                    retval = false;
            }
            return retval;
        }
        /// <summary>
        /// Creates a gear instance from its template name, attaches it through AddGear, notifies
        /// other units and queues the equip visual. It returns the new gear's ID, or -1 when the
        /// name is unknown or AddGear fails.
        /// </summary>
        public int EquipGear(string gearTypeName, bool startingGear, FSimTargetData parms, bool sendVisCommand, bool suppressEquipAnim = false)
        {
            // Units whose template lists ConsumeGearSpells never actually hold non-starting gear.
            // Instead, one of those spells is picked at random and cast on the unit itself, and 0
            // is returned without creating any gear.
            if(mProtoUnit.ConsumeGearSpells != null && mProtoUnit.ConsumeGearSpells.Count > 0 && !mProtoUnit.IsStartingGear(gearTypeName))
            {
                int spellIndex = SimWorld.Random.RangeIntExclusive(0, mProtoUnit.ConsumeGearSpells.Count);
                FSimSpell spell = mProtoUnit.ConsumeGearSpells[spellIndex];
                DoSpell(SimID, FSimID.Invalid, SimID, spell, false, false, true, null);
                return 0;
            }
            // The world builds the instance so it gets a world-registered ID; a null result means
            // the template name is unknown.
            FSimGear gear = mSimWorld.CreateGear(gearTypeName, this);
            if (gear == null)
            {
                FSim.Error(LogName + "::EquipGear: '" + gearTypeName + "' is an invalid proto gear name.");
                return -1;
            }
            if (!AddGear(gear, parms))
                return -1;
            // Only gear picked up in play triggers other units' "unit equipped" reactions.
            // Starting gear stays silent so spawning does not fire them.
            if (!startingGear)
                mSimWorld.CheckUnitEquippedSpells(this);
            if (sendVisCommand)
            {
                FVisCommandEquipGear visCmd = new FVisCommandEquipGear(this, gear);
                visCmd.SuppressEquipAnim = suppressEquipAnim;
                SimWorld.AddVisCommand(visCmd, false);
            }
            // Callers such as ReequipStartingGear only test the returned ID for being negative.
            return gear.ID;
        }
        /// <summary>
        /// Equips an already created gear instance. Exclusive-slot gear first clears gear with the
        /// same tag, then the equip spell runs, and the gear joins mGearList only if both succeed.
        /// It returns false for null gear or a null template.
        /// </summary>
        public bool AddGear(FSimGear gear, FSimTargetData parms)
        {
            if (gear == null || gear.ProtoGear == null)
                return false;
            // Slot exclusivity: a gear whose ExcludesTagID is 2 first removes every equipped gear
            // tagged 2, so at most one gear per tagged slot is held.
            if (gear.ProtoGear.ExcludesTagID >= 0)
                if (!RemoveGearWithTag(gear.ProtoGear.ExcludesTagID))
                    return false;
            if (gear.ProtoGear.EquipSpell != null)
            {
                // The equip spell's effects are stamped with this gear as the secondary source.
                // RemoveGear relies on that stamp to strip exactly those effects later. This
                // writes into the caller's parms object.
                parms.SecondarySourceID = gear.SimID;
                if (!gear.ProtoGear.EquipSpell.Apply(mSimWorld, parms, true))
                    return false;
            }
            // Adding to the list last means a failed equip spell leaves no half-equipped gear
            // behind.
            mGearList.Add(gear);
            return true;
        }
        /// <summary>
        /// Unapplies every effect whose secondary source is this gear (the equip spell's buffs and
        /// anything else stamped with it), then drops the gear from the list.
        /// </summary>
        public bool RemoveGear(FSimGear gear)
        {
            if (gear == null)
                return false;
            UnapplyEffectInstancesFromSecondarySource(gear.SimID, "");
            mGearList.Remove(gear);
            return true;
        }
        /// <summary>
        /// Removal shrinks the list, so the index advances only when a removal fails; otherwise the
        /// same index now holds the next gear.
        /// </summary>
        public bool RemoveAllGear()
        {
            bool retval = true;
            int index = 0;
            while(index < mGearList.Count)
            {
                FSimGear gear = mGearList[index];
                if (!RemoveGear(gear))
                {
                    retval = false;
                    index++;
                }
            }
            return retval;
        }
        /// <summary>
        /// After a successful removal the index steps back, because the following gear has shifted
        /// into the current slot. It returns false if any matching removal failed, but keeps going.
        /// </summary>
        public bool RemoveGearWithTag(int tagID)
        {
            bool retval = true;
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                if (gear.ProtoGear.IsTag(tagID))
                {
                    if (!RemoveGear(gear))
                        retval = false;
                    else
                        i--;
                }
            }

            return retval;
        }

        public int GetCost()
        {
            return mProtoUnit.GetCost();
        }
        /// <summary>
        /// Attack damage is base damage plus the owner's BaseDamageBonus, floored at 0. It is also
        /// forced to 0 when no gear carries a damage spell. For example, base 3 with bonus -5 gives
        /// 0, and base 3 with bonus 1 but no damaging gear also gives 0.
        /// </summary>
        public int GetDamage()
        {
            //damage
            int v = mBaseDamage.Value;
            v += Player.BaseDamageBonus.Value;
            if (v < 0)
                return 0;
			
			if(!GetHasDamageSpell())
				return 0;
				
            return v;
        }
        public int GetDamageArea()
        {
            return mBaseDamageArea.Value;
        }
        /// <summary>
        /// Minimum attack range comes from the first gear whose template reports a damage spell
        /// index. A non-negative gear range gets MinimumRangeBonus added, while a negative one
        /// means "no gear value" and uses the unit's own MinimumRange. With no such gear the result
        /// is 0.
        /// </summary>
        public int GetDamageMinimumRange()
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                int index = gear.ProtoGear.GetDamageSpellIndex();
                if (index >= 0)
                {
                    int v = gear.ProtoGear.GetMinimumRange(index);
                    if (v >= 0)
                    { 
                        v += MinimumRangeBonus;
                    }
                    else 
                    {
                        v = mMinimumRange.Value;
                    }
                    return v;
                }
            }
            return 0;
        }

        /// <summary>
        /// Move range is the unit's value plus the owner's HeroMoveRangeBonus, floored at 0.
        /// GetCanMove treats 0 as unable to move.
        /// </summary>
        public int GetMoveRange()
        {
            int v = mMoveRange.Value;
            v += Player.HeroMoveRangeBonus.Value;
            if (v < 0)
                return 0;
            return v;
        }

        /// <summary>
        /// Maximum attack range is chosen like the minimum, from the first gear with a damage spell
        /// index. The owner's HeroMaximumRangeBonus is then added even when no such gear exists,
        /// starting from 0, and the result is floored at 0. For example, gear range 2, unit bonus 1
        /// and owner bonus 1 give 4.
        /// </summary>
        public int GetDamageMaximumRange()
        {
            int v = 0;
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                int index = gear.ProtoGear.GetDamageSpellIndex();
                if (index >= 0)
                {
                    v = gear.ProtoGear.GetMaximumRange(index);
                    if (v >= 0)
                    {
                        v += MaximumRangeBonus;
                        break;
                    }
                    else
                    {
                        v = mMaximumRange.Value;
                        break;
                    }
                }
            }

            v += Player.HeroMaximumRangeBonus.Value;
            if (v < 0)
                return 0;
            return v;
        }

        /// <summary>
        /// Resolves one incoming hit and returns the damage counted, armor loss included. The hit
        /// is checked in this order: invulnerability, already at zero, dodge, shield, poison
        /// multiplier, critical, victory points, armor, then hitpoints via SetHitpoints. The dodged
        /// and didCritical outputs report the random outcomes, and any path that returns early
        /// leaves them false unless it set them.
        /// </summary>
        public int TakeDamage(int value, FSimID sourceID, FSimID secondarySourceID, bool allowKO, bool sendChangeCommands, string waitEvent, bool canDodge, out bool dodged, int pierce, int poisonMultiplier, int critical, out bool didCritical, bool deathAutoFlyoff = true, string damageFX = "")
        {
            didCritical = false;
            dodged = false;
            if (mProtoUnit.Invulnerable)
                return 0;
            // A unit already at 0 hitpoints, for example a KO'd one, takes nothing further, so a
            // repeat hit cannot re-run KO or death handling.
            if(mHitpoints <= 0)
            {
				return 0;
			}
            // Only hits from a unit source can be dodged, and only when the caller allows it and
            // the target is neither stunned nor rooted. Poison ticks, which pass an invalid source
            // and canDodge false, never miss.
            if (mDodge.Value > 0 && sourceID.IDType == FSimID.IDTypes.Unit)
            {    //check if can dodge
                if (canDodge)
                {
                    if (!IsStunned && !IsRooted)
                    {
                        // The dodge succeeds when Dodge is at least the roll. For example, Dodge
                        // 30 avoids a roll of 25 but not a roll of 31.
                        int score = mSimWorld.Random.RangeIntExclusive(0, 99);
                        if (mDodge.Value >= score)
                        {
                            //dodge!
                            if (sendChangeCommands)
                            {
                                FVisCommandFlyoff visComm = new FVisCommandFlyoff(this, FVisCommandFlyoff.FlyoffTypes.Dodge, 0);
                                if (!String.IsNullOrEmpty(waitEvent))
                                    visComm.SetWaitData(mSimID, waitEvent);
                                mSimWorld.AddVisCommand(visComm, false);
                            }
                            dodged = true;
                            return 0;
                        }
                    }
                }
            }
            // A shield soaks an entire hit regardless of size and loses one charge; poison,
            // critical, armor and victory points are all skipped for that hit.
            if (mShield > 0)
            {
                SetShield(mShield - 1, true, mSimID, waitEvent);
                return 0;
            }
            // Poison amplifies hits: with poisonMultiplier 2, a 3-damage hit on a poisoned unit
            // becomes 6. Callers pass 1 when poison should not scale the hit, as the poison tick
            // does.
            if (IsPoisoned)
            {
                value *= poisonMultiplier;
            }
            // A critical doubles the already poison-scaled value. For example, 3 damage, poisoned
            // with multiplier 2, then critical, gives 12. The roll uses the same at-least rule as
            // dodge, with the attacker's critical passed in as the parameter.
            if (critical > 0)
            {
                int score = mSimWorld.Random.RangeIntExclusive(0, 99);
                if (critical >= score)
                {
                    if (sendChangeCommands)
                    {
                        FVisCommandFlyoff visComm = new FVisCommandFlyoff(this, FVisCommandFlyoff.FlyoffTypes.Critical, 0);
                        if (!String.IsNullOrEmpty(waitEvent))
                            visComm.SetWaitData(mSimID, waitEvent);
                        mSimWorld.AddVisCommand(visComm, false);
                    }
                    didCritical = true;
                    value *= 2;
                }
            }

            // Tracking variables: realDamage is what remains to be applied, totalDamage is what
            // has been counted so far, and originalValue keeps the full hit for the damage visual.
            int realDamage = value;
            int totalDamage = 0;

            // Credit goes to the source's player, either a player ID directly or the owner of a
            // source unit. The secondary source is used only when the primary gives no player. The
            // same lookup appears in SetHitpoints and AwardBounty.
            FSimPlayer victoryPointPlayer = null;

            if (sourceID.IDType == FSimID.IDTypes.Player)
            {
                victoryPointPlayer = mSimWorld.GetPlayer(sourceID.ID);
            }
            else if (sourceID.IDType == FSimID.IDTypes.Unit)
            {
                FSimUnit pl = mSimWorld.GetUnitByID(sourceID.ID);
                if (pl != null)
                    victoryPointPlayer = pl.Player;
            }
            if (victoryPointPlayer == null)
            {
                if (secondarySourceID.IDType == FSimID.IDTypes.Player)
                {
                    victoryPointPlayer = mSimWorld.GetPlayer(secondarySourceID.ID);
                }
                else if (secondarySourceID.IDType == FSimID.IDTypes.Unit)
                {
                    FSimUnit pl = mSimWorld.GetUnitByID(secondarySourceID.ID);
                    if (pl != null)
                        victoryPointPlayer = pl.Player;
                }
            }
            // Damage victory points count the full scaled hit before armor, so armor-absorbed
            // damage still scores.
            if (mSimWorld.VictoryPointsForDamage && realDamage > 0 && victoryPointPlayer != null)
                victoryPointPlayer.VictoryPoints += realDamage;

            int armorValue = mArmor;
            int originalValue = realDamage;

            // Apply to Armor first
            if (realDamage > 0 && mArmor > 0 && pierce <= 0)
            {
                // With pierce at 0 or below and armor present, armor absorbs first. For example, a
                // hit of 5 against armor 3 strips the armor, counts 3, and carries 2 on to
                // hitpoints. A pierce above 0 skips this block entirely, so the whole hit lands on
                // hitpoints.
                if (realDamage > mArmor)
                {
                    totalDamage = mArmor;
                    realDamage -= mArmor;
                    SetArmor(0, sourceID, secondarySourceID, false);
                    if (sendChangeCommands)
                    {
                        FVisCommandDamageUnit damageComm = new FVisCommandDamageUnit(this, totalDamage, pierce, 0, armorValue);
                        if (!String.IsNullOrEmpty(waitEvent))
                            damageComm.SetWaitData(mSimID, waitEvent);
                        if(FCoreUtil.Valid(damageFX))
                            damageComm.DamageFX = damageFX;
                        mSimWorld.AddVisCommand(damageComm, false);
                    }
                }
                else
                {
                    // The hit fits inside the armor. For example, 2 against armor 3 leaves armor
                    // 1, and the method returns early, so hitpoints, DamageTakenSpell and crystal
                    // damage are untouched.
                    totalDamage = realDamage;
                    int armorRemainder = mArmor - realDamage;
                    SetArmor(armorRemainder, sourceID, secondarySourceID, false);
                    if (sendChangeCommands)
                    {
                        FVisCommandDamageUnit damageComm = new FVisCommandDamageUnit(this, totalDamage, pierce, totalDamage, armorValue);
                        if (!String.IsNullOrEmpty(waitEvent))
                            damageComm.SetWaitData(mSimID, waitEvent);
                        if (FCoreUtil.Valid(damageFX))
                            damageComm.DamageFX = damageFX;
                        mSimWorld.AddVisCommand(damageComm, false);
                    }
                    if (victoryPointPlayer != null)
                        victoryPointPlayer.AddDamageDone(totalDamage);
                    return totalDamage;
                }
            }

            // The leftover reaches hitpoints. SetHitpoints is told the original hit size for
            // visuals and queues its own damage command, and it may trigger KO or death before the
            // reaction spells below run.
            totalDamage += realDamage;
            int newHealth = mHitpoints - realDamage;
            // Hitpoints actually lost, capped at what the unit had. For example, 7 damage against
            // 4 hitpoints counts 4, and that capped figure is what crystal damage records.
            int totalRealDamage = Math.Min(realDamage, mHitpoints);
            SetHitpoints(newHealth, sourceID, secondarySourceID, allowKO, false, pierce, originalValue, sendChangeCommands, waitEvent, deathAutoFlyoff, damageFX, false);
            // The template's and damage gear's DamageTakenSpell fire only when damage got past
            // armor into the hitpoint step, even if that damage was 0.
            if (mProtoUnit.DamageTakenSpell != null)
                DoSpell(SimID, FSimID.Invalid, SimID, mProtoUnit.DamageTakenSpell, false, false, true, null);
            FSimGear gear = GetDamageGear();
            if (gear != null && gear.ProtoGear != null && gear.ProtoGear.DamageTakenSpell != null)
                DoSpell(SimID, gear.SimID, SimID, gear.ProtoGear.DamageTakenSpell, false, false, true, null);

            // Damage done is credited with totalDamage, armor included. For "Crystal" units the
            // capped hitpoint loss is also credited: normally to the attacker's player, but when
            // that player owns the crystal, it goes instead to every non-world, non-AI player that
            // is that player's enemy.
            if (victoryPointPlayer != null)
            {
                victoryPointPlayer.AddDamageDone(totalDamage);
                if (IsTag("Crystal"))
                {
                    if (victoryPointPlayer.PlayerID != PlayerID)
                        victoryPointPlayer.AddCrystalDamageDone(totalRealDamage);
                    else
                    {
                        for (int i = 0; i < victoryPointPlayer.SimWorld.Players.Count; i++)
                        {
                            if (victoryPointPlayer.SimWorld.Players[i].IsWorld || victoryPointPlayer.SimWorld.Players[i].IsAI)
                                continue;
                            if (!victoryPointPlayer.SimWorld.Players[i].IsEnemy(victoryPointPlayer))
                                continue;
                            victoryPointPlayer.SimWorld.Players[i].AddCrystalDamageDone(totalRealDamage);
                        }
                    }
                }
            }
            
            return totalDamage;
        }

        /// <summary>
        /// Heals up to the missing hitpoints unless allowOverHeal is set, and returns the amount
        /// actually restored. Any heal attempt, even one that restores 0, clears poison, and if
        /// poison was removed or health rose, other units' "unit healed" spells are checked.
        /// Invulnerable units return 0 without clearing poison.
        /// </summary>
        public int TakeHeal(int value, FSimID sourceID, FSimID secondarySourceID, bool allowOverHeal = false, bool sendChangeCommands = true, string waitEvent = "", bool regenHeal = false)
        {
            if (mProtoUnit.Invulnerable)
                return 0;

            bool healedUnit = false;

            if (IsPoisoned)
                healedUnit = true;
            // Poison is cleared before the amount is computed, so a full-health poisoned unit
            // still counts as healed through the poison removal alone.
            SetPoison(0, true, FSimID.Invalid, "");
            int realHealAmount = value;
            // Capping example: maximum 10, current 7, heal 5 restores 3. With allowOverHeal the
            // full 5 applies and SetHitpoints is allowed past the maximum.
            if (!allowOverHeal && realHealAmount > (mMaximumHitpoints.Value - mHitpoints))
                realHealAmount = mMaximumHitpoints.Value - mHitpoints;
            if (realHealAmount < 0)
                realHealAmount = 0;
            if (realHealAmount > 0)
            {
                int newHealth = mHitpoints + realHealAmount;
                SetHitpoints(newHealth, sourceID, secondarySourceID, true, allowOverHeal, 0, 0, sendChangeCommands, waitEvent, true, "", regenHeal);
                healedUnit = true;
            }
            if(healedUnit)
                mSimWorld.CheckUnitHealedSpells(this);
            return realHealAmount;
        }

        /// <summary>
        /// The single path through which hitpoints change. It clamps the value, clears KO when
        /// health returns, queues a heal or damage visual, and at 0 runs either KO or death.
        /// Callers pass source IDs so kills and bounties are credited, and allowKO chooses whether
        /// a KO-capable unit is knocked out or dies outright.
        /// </summary>
        public void SetHitpoints(int value, FSimID sourceID, FSimID secondarySourceID, bool allowKO, bool allowOverMax = false, int pierce = 0, int visualDamage = 0, bool sendChangeCommands = true, string waitEvent = null, bool deathAutoFlyoff = true, string damageFX = "", bool regenHeal = false)
        {
            bool startingUnitActive = false;
            // The comparison uses the requested value before clamping, so asking for the current
            // value does nothing at all, not even a visual.
            if(mHitpoints == value)
                return;

            int oldValue = mHitpoints;
            mHitpoints = value;
            // Hitpoints never go negative. They are capped at the maximum unless allowOverMax is
            // set, which is how over-heals exceed it.
            if (mHitpoints < 0)
                mHitpoints = 0;
            else if (!allowOverMax && mHitpoints > mMaximumHitpoints.Value)
                mHitpoints = mMaximumHitpoints.Value;

            // Crystal units push their health to the owning player after every change, so the
            // player's crystal total stays in step.
            if (IsTag("Crystal"))
                Player.SyncCrystalHitpoints();

            bool isUnitHealed = false;
            // Any rise above 0 revives a KO'd unit; the heal visual is told so, through
            // isUnitHealed.
            if (IsKO && mHitpoints > 0)
            {
                IsKO = false;
                isUnitHealed = true;
            }
            
            int armor = mArmor;

            // A rise in health queues a heal visual; anything else, including no net change after
            // clamping, queues a damage visual with the pierce, visual-damage and armor figures
            // supplied by the caller.
            if (sendChangeCommands)
            {
                if (oldValue < mHitpoints)
                {
                    //heal
                    FVisCommandHealUnit visC = new FVisCommandHealUnit(this, mHitpoints - oldValue, isUnitHealed, regenHeal);
                    if (!String.IsNullOrEmpty(waitEvent))
                        visC.SetWaitData(mSimID, waitEvent);
                    mSimWorld.AddVisCommand(visC, false);
                }
                else
                {
                    //damage
                    FVisCommandDamageUnit visC = new FVisCommandDamageUnit(this, oldValue - Hitpoints, pierce, visualDamage, armor);
                    if (!String.IsNullOrEmpty(waitEvent))
                        visC.SetWaitData(mSimID, waitEvent);
                    if(FCoreUtil.Valid(damageFX))
                        visC.DamageFX = damageFX;
                    mSimWorld.AddVisCommand(visC, false);
                }
            }
            if (mHitpoints <= 0)
            {
                // A unit tagged "Hero" dropping to 0 awards one hero kill to the source's player.
                // Only the primary source is considered here, not the secondary one.
                if(IsTag("Hero"))
                {
                    FSimPlayer victoryPointPlayer = null;
                    if (sourceID.IDType == FSimID.IDTypes.Player)
                    {
                        victoryPointPlayer = mSimWorld.GetPlayer(sourceID.ID);
                    }
                    else if (sourceID.IDType == FSimID.IDTypes.Unit)
                    {
                        FSimUnit pl = mSimWorld.GetUnitByID(sourceID.ID);
                        if (pl != null)
                            victoryPointPlayer = pl.Player;
                    }
                    if(victoryPointPlayer != null)
                        victoryPointPlayer.AddHeroesKilled(1);
                }

                mSimWorld.SubStepManager.PushLowerAndDelay();
                try
                {
                    // The unit is knocked out instead of killed only when its template allows KO,
                    // the caller passes allowKO, and its maximum hitpoints are above 0; otherwise
                    // it dies.
                    if (mProtoUnit.CanKO && allowKO != false && mMaximumHitpoints.Value > 0)
                    {
                        OnKO(sourceID, secondarySourceID);
                        // startingUnitActive is fixed at false above, so this condition always
                        // holds and the KO visual is queued even when sendChangeCommands is false.
                        if (sendChangeCommands || !startingUnitActive)
                        {
                            
                            FVisCommandKOUnit visC = new FVisCommandKOUnit(this);
                            visC.DeathAutoFlyoff = deathAutoFlyoff;
                            if (!String.IsNullOrEmpty(waitEvent))
                                visC.SetWaitData(mSimID, waitEvent);
                            mSimWorld.AddVisCommand(visC, false);
                        }
                    }
                    else
                    {
                        //unit is dead
                        try
                        {
                            // Death runs two sub-step levels deeper than KO. OnDeath's spells and
                            // DestroyUnit are sequenced after the damage visuals, and the finally
                            // block pops both levels.
                            SimWorld.SubStepManager.PushLowerAndDelay();
                            SimWorld.SubStepManager.PushLowerAndDelay();
                            // allowKO is passed on as OnDeath's allowFrailKOSpell flag, so a unit
                            // that cannot be KO'd still fires its KO spells when it dies from an
                            // ordinary KO-permitting hit.
                            bool alwaysAllow = allowKO;
                            OnDeath(sourceID, secondarySourceID, alwaysAllow);
                            mSimWorld.DestroyUnit(this, true, !allowKO, true, "Death", mSimID, waitEvent, deathAutoFlyoff);
                            
                        }
                        finally
                        {
                            SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                            SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                        }
                    }
                }
                finally
                {
                    mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
                }
            }
        }
        /// <summary>
        /// Pulls hitpoints down to the maximum after the maximum has shrunk. The setter runs
        /// silently, and a dedicated set-hitpoints visual is queued instead of a damage number.
        /// Health at or below the maximum is left untouched.
        /// </summary>
        public void ValidateHitpoints(bool sendChangeCommands)
        {
            if (mHitpoints > mMaximumHitpoints.Value)
            {
                SetHitpoints(mMaximumHitpoints.Value, mSimID, FSimID.Invalid, true, false, 0, 0, false, null, true, "", false);
                if (sendChangeCommands)
                {
                    FVisCommandSetHitpoints visC = new FVisCommandSetHitpoints(this, mMaximumHitpoints.Value);
                    SimWorld.AddVisCommand(visC, false);
                }
            }
        }


        public void SwitchStats(FSimID sourceID, FSimID secondarySourceID, bool sendChangeCommands, string waitEvent)
        {
        }

        /// <summary>
        /// Clamps armor into 0..MaximumArmor. The visual is queued only when the stored value
        /// actually changes. Its change figure uses the requested value, not the clamped one: armor
        /// 2, maximum 3, requesting 5 stores 3 but reports a change of 3.
        /// </summary>
        public void SetArmor(int value, FSimID sourceID, FSimID secondarySourceID, bool sendVisCommand)
        {
            int lastValue = mArmor;
            mArmor = value;
            if (mArmor < 0)
                mArmor = 0;
            if (mArmor >= mMaximumArmor.Value)
                mArmor = mMaximumArmor.Value;
            int changeValue = value - lastValue;
            if (sendVisCommand && lastValue != mArmor)
            {
                FVisCommandSetArmor comm = new FVisCommandSetArmor(this, mArmor, changeValue, lastValue);
                mSimWorld.AddVisCommand(comm, false);
            }
        }

        /// <summary>
        /// Sets the stun counter. It returns false when the template is immune, or when
        /// onlyIncrease is set and the new value is not larger than the current one, which lets
        /// stacking effects keep the longest stun. KO'd units ignore new stuns but report success;
        /// clearing to 0 still works while KO'd, which OnKO relies on.
        /// </summary>
        public bool SetStunTurns(int v, bool onlyIncrease, bool sendVisCommand, FSimID waitSimID, string waitEvent)
        {
            if (!mProtoUnit.CanBeStunned)
                return false;
            if (IsKO && v > 0)
                return true;

            if (onlyIncrease && v <= mStunTurns)
                return false;

            int lastValue = mStunTurns;
            mStunTurns = v;
            if (mStunTurns < 0)
                mStunTurns = 0;
            if (sendVisCommand && lastValue != mStunTurns)
            {
                FVisCommandSetStun comm = new FVisCommandSetStun(this, mStunTurns);
                comm.SetWaitData(waitSimID, waitEvent);
                mSimWorld.AddVisCommand(comm, false);
            }
            return true;
        }
        
        /// <summary>
        /// Root counterpart of SetStunTurns, with the same immunity, KO and onlyIncrease rules.
        /// </summary>
        public bool SetRootTurns(int v, bool onlyIncrease, bool sendVisCommand, FSimID waitSimID, string waitEvent)
        {
            if (!mProtoUnit.CanBeRooted)
                return false;
            if (IsKO && v > 0)
                return true;

            if (onlyIncrease && v <= mRootTurns)
                return false;

            int lastValue = mRootTurns;
            mRootTurns = v;
            if (mRootTurns < 0)
                mRootTurns = 0;
            if (sendVisCommand && lastValue != mRootTurns)
            {
                FVisCommandSetRoot comm = new FVisCommandSetRoot(this, mRootTurns);
                comm.SetWaitData(waitSimID, waitEvent);
                mSimWorld.AddVisCommand(comm, false);
            }
            return true;
        }
        
        /// <summary>
        /// Sets poison, with immunity and KO handled as for stun. There is no onlyIncrease option,
        /// so a new value replaces the old one outright.
        /// </summary>
        public bool SetPoison(int v, bool sendVisCommand, FSimID waitSimID, string waitEvent)
        {
            if (!mProtoUnit.CanBePoisoned)
                return false;
            if (IsKO && v > 0)
                return true;

            int lastValue = mPoison;
            mPoison = v;
            if (mPoison < 0)
                mPoison = 0;
            if (sendVisCommand && lastValue != mPoison)
            {
                FVisCommandSetPoison comm = new FVisCommandSetPoison(this, mPoison);
                comm.SetWaitData(waitSimID, waitEvent);
                mSimWorld.AddVisCommand(comm, false);
            }
            return true;
        }

        /// <summary>
        /// Shorthand that passes no wait target or wait event.
        /// </summary>
        public bool SetShield(int v, bool sendVisCommand)
        {
            return SetShield(v, sendVisCommand, FSimID.Invalid, "");
        }

        /// <summary>
        /// Shield changes are ignored while KO'd but reported as successful. Negative values clamp
        /// to 0, and the visual runs inside its own sub-step so it can interleave with the hit that
        /// spent the charge.
        /// </summary>
        public bool SetShield(int v, bool sendVisCommand, FSimID waitSimID, string waitEvent)
        {
            if (IsKO)
                return true;
            
            int lastValue = mShield;
            mShield = v;
            if (mShield < 0)
                mShield = 0;
            
            mSimWorld.SubStepManager.Push(0f, true);
            try
            {
                if (sendVisCommand && lastValue != mShield)
                {
                    FVisCommandSetShield comm = new FVisCommandSetShield(this, mShield);
                    comm.SetWaitData(waitSimID, waitEvent);
                    mSimWorld.AddVisCommand(comm, false);
                }
            }
            finally
            {
                mSimWorld.SubStepManager.Pop();
            }
            return true;
        }

        /// <summary>
        /// Shorthand that passes no wait target.
        /// </summary>
        public void SetActionPoints(int value, bool sendVisCommand = true)
        {
            SetActionPoints(value, sendVisCommand, FSimID.Invalid);
        }

        /// <summary>
        /// Stores the new amount, clamped at 0, and queues a visual. Wait data is attached only
        /// when a wait event is given. The early-out compares the unclamped request, so an
        /// unchanged request sends nothing.
        /// </summary>
        public void SetActionPoints(int value, bool sendVisCommand, FSimID waitSimID, string waitEvent = "")
        {
            if (mActionPoints == value)
                return;
            mActionPoints = value;
            if (mActionPoints < 0)
                mActionPoints = 0;
            if (sendVisCommand)
            {
                FVisCommandSetActionPoints comm = new FVisCommandSetActionPoints(this, mActionPoints);
                if(FCoreUtil.Valid(waitEvent))
                    comm.SetWaitData(waitSimID, waitEvent);
                mSimWorld.AddVisCommand(comm, false);
            }
        }

        /// <summary>
        /// True when the unit holds at least the requested number of action points.
        /// </summary>
        public bool CanPayActionPoints(int value)
        {
            if (mActionPoints < value)
                return false;
            return true;
        }

        /// <summary>
        /// Non-positive costs are free and succeed. Otherwise it fails without change if the unit
        /// cannot afford the cost. With setToZero, all points are spent regardless of cost: 3 AP
        /// paying 1 ends at 0 instead of 2.
        /// </summary>
        public bool PayActionPoints(int value, bool setToZero)
        {
            if (value <= 0)
                return true;
            if (!CanPayActionPoints(value))
                return false;

            if (setToZero)
            {
                SetActionPoints(0, true, FSimID.Invalid, "");
            }
            else
            {
                SetActionPoints(mActionPoints - value, true, FSimID.Invalid, "");
            }
            return true;
        }

        /// <summary>
        /// Recipient-side half of an aura link; duplicates are ignored, and the visual reports how
        /// many providers now buff the unit.
        /// </summary>
        protected void AddAuraProvider(FSimID simID, bool sendVisCommand)
        {
            if (mAuraProviders.Contains(simID))
                return;
            mAuraProviders.Add(simID);
            if (sendVisCommand)
            {
                FVisCommandSetHasAura comm = new FVisCommandSetHasAura(this, mAuraProviders.Count);
                mSimWorld.AddVisCommand(comm, false);
            }
        }
        /// <summary>
        /// Removes the recipient-side half of a link. Unknown providers are ignored, so it is safe
        /// to call after the link is already gone.
        /// </summary>
        protected void RemoveAuraProvider(FSimID simID, bool sendVisCommand)
        {
            if (!mAuraProviders.Contains(simID))
                return;
            mAuraProviders.Remove(simID);
            if (sendVisCommand)
            {
                FVisCommandSetHasAura comm = new FVisCommandSetHasAura(this, mAuraProviders.Count);
                mSimWorld.AddVisCommand(comm, false);
            }
        }

        /// <summary>
        /// Refreshes this unit's aura reach. It first drops recipients that vanished, died, were
        /// KO'd or entered limbo, and those out of range, whose aura effects are also unapplied. It
        /// then offers the aura to nearby or all units through AddAuraToUnit. Units whose template
        /// has no aura spell return at once.
        /// </summary>
        public void UpdateAuraRecipients()
        {
            if (mProtoUnit == null || mProtoUnit.AuraSpell == null)
                return;
            int sizeBefore = mAuraRecipients.Count;
            // Removing inside the loop is paired with i-- so the element that shifts into slot i
            // is not skipped.
            for (int i = 0; i < mAuraRecipients.Count; i++)
            {
                FSimUnit recipient = mSimWorld.GetUnitByID(mAuraRecipients[i].ID);
                if (recipient == null || !recipient.Alive || recipient.IsKO || recipient.IsInLimbo)
                {
                    mAuraRecipients.RemoveAt(i);
                    i--;
                    continue;
                }
                // A non-negative AuraDistance is a radius in DistanceToTileMelee terms. A negative
                // one means unlimited, so no recipient is ever dropped for range.
                if (mProtoUnit.AuraDistance >= 0)
                {
                    int dist = recipient.DistanceToTileMelee(Position);
                    if (dist > mProtoUnit.AuraDistance)
                    {
                        recipient.UnapplyEffectInstances(mSimID, null);
                        recipient.RemoveAuraProvider(mSimID, true);
                        mAuraRecipients.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
            }
            // With a limited radius, only the eight surrounding tiles are scanned for new
            // recipients, whatever AuraDistance is. The walk starts at (x-1, z-1) and moves
            // clockwise through (x, z-1), (x+1, z-1), (x+1, z), (x+1, z+1), (x, z+1), (x-1, z+1)
            // and (x-1, z).
            if (mProtoUnit.AuraDistance >= 0)
            {
                FPoint2 tile = new FPoint2(Position);
                for (int i = 0; i < 8; i++)
                {
                    switch (i)
                    {
                        case 0: tile.x = tile.x - 1; tile.z = tile.z - 1; break;
                        case 1: tile.x = tile.x + 1; break;
                        case 2: tile.x = tile.x + 1; break;
                        case 3: tile.z = tile.z + 1; break;
                        case 4: tile.z = tile.z + 1; break;
                        case 5: tile.x = tile.x - 1; break;
                        case 6: tile.x = tile.x - 1; break;
                        case 7: tile.z = tile.z - 1; break;
                    }
                    FSimUnit unit = mSimWorld.GetUnitOnTile(tile, false);
                    if (unit != null)
                        AddAuraToUnit(unit);
                }
            }
            else
            {
                // With unlimited reach, every searchable unit except this one is offered the aura,
                // and AddAuraToUnit filters out existing and unsuitable recipients.
                for (int i = 0; i < mSimWorld.SearchableUnits.Count; i++)
                {
                    FSimUnit unit = mSimWorld.SearchableUnits[i];
                    if (unit == this || unit == null)
                        continue;
                    AddAuraToUnit(unit);
                }
            }
            // The visual fires only when the count differs from before, so swapping one recipient
            // for another in the same pass sends nothing.
            if (mAuraRecipients.Count != sizeBefore)
            {
                FVisCommandSetGivesAura comm = new FVisCommandSetGivesAura(this, mAuraRecipients.Count);
                mSimWorld.AddVisCommand(comm, false);
            }
        }
        /// <summary>
        /// Links a new recipient: it must not be this unit, not already linked, within range, and
        /// accepted by the aura spell's CanApply. Then the spell is cast with this unit as source,
        /// and both sides of the link are recorded.
        /// </summary>
        protected void AddAuraToUnit(FSimUnit auraRecipient)
        {
            if (auraRecipient == null || mProtoUnit == null || mProtoUnit.AuraSpell == null)
                return;
            if (auraRecipient == this)
                return;
            if (mAuraRecipients.Contains(auraRecipient.SimID))
                return;
            if(mProtoUnit.AuraDistance >= 0 && DistanceToTileMelee(auraRecipient.Position) > mProtoUnit.AuraDistance)
                return;
            FSimTargetData parms = new FSimTargetData();
            parms.SourceID = mSimID;
            parms.AddTarget(auraRecipient.SimID, SimWorld);
            parms.SpellKey = mProtoUnit.AuraSpell.Name;
            if (mProtoUnit.AuraSpell.CanApply(mSimWorld, mSimWorld.Random, parms, 1) != FSimSpell.CanApplyStatus.Success)
                return;
            // The aura's effects carry this unit's ID as their source, which is what
            // UnapplyEffectInstances(mSimID, ...) and Cleanse later match on.
            auraRecipient.DoSpell(parms, mProtoUnit.AuraSpell);
            auraRecipient.AddAuraProvider(mSimID, true);
            mAuraRecipients.Add(auraRecipient.SimID);
        }
        /// <summary>
        /// Entry point that only refreshes auras for a living, active, on-map unit; otherwise it
        /// does nothing.
        /// </summary>
        public void AddAuras()
        {
            if (!Alive || IsKO || IsInLimbo)
                return;
            UpdateAuraRecipients();
        }
        /// <summary>
        /// Tears down both directions of every aura link. Recipients lose this unit's effects and
        /// their provider entry, and providers lose this unit from their recipient lists, edited
        /// directly through the field. Visuals report zero counts only if links existed.
        /// </summary>
        public void RemoveAuras()
        {
            for (int i = 0; i < mAuraRecipients.Count; i++)
            {
                FSimUnit auraRecipientSimUnit = mSimWorld.GetUnitByID(mAuraRecipients[i].ID);
                if (auraRecipientSimUnit != null)
                {
                    auraRecipientSimUnit.UnapplyEffectInstances(mSimID, null);
                    auraRecipientSimUnit.RemoveAuraProvider(mSimID, true);
                }
            }
            if (mAuraRecipients.Count > 0)
            {
                FVisCommandSetGivesAura comm = new FVisCommandSetGivesAura(this, 0);
                mSimWorld.AddVisCommand(comm, false);
            }
            mAuraRecipients.Clear();

            // This unit's own buffs from each provider are unapplied here even when the provider
            // no longer resolves to a unit.
            for (int i = 0; i < mAuraProviders.Count; i++)
            {
                UnapplyEffectInstances(mAuraProviders[i], null);
                FSimUnit auraProviderSimUnit = mSimWorld.GetUnitByID(mAuraProviders[i].ID);
                if (auraProviderSimUnit != null)
                    auraProviderSimUnit.mAuraRecipients.Remove(mSimID);
            }
            if (mAuraProviders.Count > 0)
            {
                FVisCommandSetHasAura comm = new FVisCommandSetHasAura(this, 0);
                mSimWorld.AddVisCommand(comm, false);
            }
            mAuraProviders.Clear();
        }
        /// <summary>
        /// Per-step refresh: a unit that died, was KO'd or went into limbo loses all auras in both
        /// directions; otherwise its outgoing auras are recomputed.
        /// </summary>
        public void UpdateAuras()
        {
            if (!Alive || IsKO || IsInLimbo)
            {
                RemoveAuras();
                return;
            }
            UpdateAuraRecipients();
        }

        /// <summary>
        /// Moves the unit on the map by removing it from its old tile and adding it at the new one,
        /// with doTileSpells deciding whether the new tile's spells run. It returns false when the
        /// world has no map.
        /// </summary>
        public bool SetPosition(FPoint2 position, bool force, bool doTileSpells)
        {
            if (mSimWorld.Map == null)
                return false;
            if (Position == position && !force)
                return false;  //need force for re-equip and summoning in place                  
            mSimWorld.Map.RemoveUnit(this);
            Position = position;
            mSimWorld.Map.AddUnit(this, doTileSpells);
            return true;
        }

        /// <summary>
        /// Moves along a found path and returns whether the move happened. The order of steps is:
        /// optional move and AP check, destination passability, pathfinding, AP payment, stomping
        /// KO'd units, position change, visual, and the first-move spell. Everything runs inside
        /// one sub-step. Failures before payment cost no action points.
        /// </summary>
        public bool DoMoveTo(FPoint2 destPosition, bool checkMoveAndPayment, List<FSimUnit> ignoreUnits, bool isKnockback, int moveRange = -1, bool skipVis = false)
        {
            mSimWorld.SubStepManager.Push(0f, false);
            try
            {
                if (checkMoveAndPayment)
                    if (!GetCanMove(true, true, true))
                        return false;
                if (mSimWorld.Map != null && !mSimWorld.Map.GetPassable(destPosition))
                {
                    FSim.Error("DoMoveTo: Failed, " + LogName + ", Pos=" + Position + ", tried to move to " + destPosition + ", but it is not passable.");
                    return false;
                }
                List<FPoint2> points = new List<FPoint2>();
                mSimWorld.Pather.CleanUp();
                // The world's pather is configured right before FindPath: caller-supplied units
                // and every unit of a player this unit's owner counts as an ally are ignored, so
                // the path may pass through friends.
                if (ignoreUnits != null && ignoreUnits.Count > 0)
                    mSimWorld.Pather.AddIgnoreUnits(ignoreUnits, false);
                mSimWorld.Pather.SetMoveRange(moveRange);
                for (int i = 0; i < mSimWorld.Players.Count; i++)
                {
                    if (Player.IsAlly(mSimWorld.Players[i]))
                        mSimWorld.Pather.AddIgnoreUnits(mSimWorld.Players[i].NonBuildingUnits, false);
                }

                // Anything short of a complete path aborts the move with an error log, before any
                // cost is paid.
                FSimPather.PathResult res = mSimWorld.Pather.FindPath(Position, destPosition, this, null, points, false);
                if (res != FSimPather.PathResult.Complete)
                {
                    FSim.Error("DoMoveTo: Failed, " + LogName + ", Pos=" + Position + ", tried to move to " + destPosition);
                    return false;
                }
                // Payment happens only after the path is known to exist and only when
                // checkMoveAndPayment is set. Knockback and blitz callers decide this themselves.
                if (checkMoveAndPayment)
                {
                    if (!PayActionPoints(MoveActionPointCost, false))
                        return false;
                }
                // KO'd units on the destination tile are finished off before the unit arrives, so
                // the tile is free when SetPosition adds it.
                StompUnits(destPosition, true);
                if (SimWorld != null)
                    SimWorld.AddTurnTimeRemaining(FSimWorld.cExtraTurnTimeOnAction);

                // force is false, so a move onto the current tile fails here and returns false.
                bool setPositionRes = SetPosition(destPosition, false, true);
                if (!setPositionRes)
                    return false;

                if (!skipVis)
                {
                    FVisCommandMove comm = new FVisCommandMove(this, points, isKnockback);
                    mSimWorld.AddVisCommand(comm, false);
                    mSimWorld.VisTimeBucket += FSimWorld.cBucketTimeMovement;
                }

                // The test uses mMovedThisTurn before it is set below, so MovedThisTurnSpell fires
                // only on the first move of each turn.
                if (!mMovedThisTurn && mProtoUnit.MovedThisTurnSpell != null)
                {
                    mSimWorld.SubStepManager.PushLowerAndDelay();
                    try
                    {
                        DoSpell(mSimID, FSimID.Invalid, mSimID, mProtoUnit.MovedThisTurnSpell, false, false, true, null);
                    }
                    finally
                    {
                        mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
                    }
                }
                mMovedThisTurn = true;
            }
            finally
            {
                mSimWorld.SubStepManager.Pop();
            }
            return true;
        }
        /// <summary>
        /// Kills every other KO'd unit on the tile, first casting this unit's StompSpell at each
        /// victim when one exists. Units that are not KO'd are left alone.
        /// </summary>
        public void StompUnits(FPoint2 tile, bool sendChangeEvents)
        {
            List<FSimUnit> unitsOnTile = mSimWorld.GetUnitsOnTile(tile);
            for (int i = 0; i < unitsOnTile.Count; i++)
            {
                if (this == unitsOnTile[i])
                    continue;
                if (unitsOnTile[i].IsKO)
                {
                    if (mProtoUnit.StompSpell != null)
                    {
                        mSimWorld.SubStepManager.PushLowerAndDelay();
                        try
                        {
                            DoSpell(mSimID, FSimID.Invalid, unitsOnTile[i].SimID, mProtoUnit.StompSpell, false, false, sendChangeEvents, null);
                        }
                        finally
                        {
                            mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
                        }
                    }
                    unitsOnTile[i].DieFromKO(mSimID, FSimID.Invalid, FSimID.Invalid, "");
                }
            }
        }
        public void SetAttackedThisTurn(bool v)
        {
            mAttackedThisTurn = v;
        }

        /// <summary>
        /// Checks whether the unit may move. A movable template, no root, and being alive and not
        /// KO'd are always required. Range, action points and stun are checked only when their
        /// flags ask, so rooting blocks movement even where stun is ignored.
        /// </summary>
        public bool GetCanMove(bool checkMoveRange, bool checkActionPoints, bool checkStun)
        {
            if (!mProtoUnit.Moveable)
                return false;
            if (checkMoveRange && GetMoveRange() <= 0)
                return false;
            if (checkActionPoints && !CanPayActionPoints(MoveActionPointCost))
                return false;
            if (checkStun && mStunTurns > 0)
                return false;
            if (mRootTurns > 0)
                return false;
            if (!Alive || IsKO)
                return false;
            return true;
        }
        /// <summary>
        /// A cast needs a spell, a living unit that is not KO'd, enough action points when
        /// checkActionPoints is set, and no stun. Rooted units may still cast.
        /// </summary>
        public bool GetCanDoSpell(FSimSpell spell, bool checkActionPoints)
        {
            if (spell == null)
                return false;
            if (!Alive || IsKO)
                return false;
            if (checkActionPoints)
            {
                if (ActionPoints < spell.ActionPoints)
                    return false;
            }
            if (IsStunned)
                return false;
            return true;
        }
        /// <summary>
        /// Answers whether the unit has any possible action. Cheap checks come first; a movable,
        /// unrooted unit with range is enough. simple mode treats holding any gear as enough, and
        /// full mode searches every other searchable unit for a gear spell that could reach it.
        /// </summary>
        public bool GetCanDoAnything(bool checkActionPoints, bool simple)
        {
            if (!Alive || IsKO)
                return false;
            if (checkActionPoints)
            {
                if (ActionPoints <= 0)
                    return false;
            }
            if (IsStunned)
                return false;
            if (mProtoUnit.Moveable)
            {
                if (GetMoveRange() > 0 && !IsRooted)
                    return true;
            }
            // The simple path avoids the full per-unit spell search below, which calls FindSpell
            // once for each unit in the world.
            if (simple)
            {
                if (mGearList.Count > 0)
                    return true;
                return false;
            }
            for (int i = 0; i < mSimWorld.SearchableUnits.Count; i++)
            {
                FSimUnit unit = mSimWorld.SearchableUnits[i];
                if (unit == this)
                    continue;
                string gearSpellName = "";
                FSimSpell retSpell = FindSpell(Position, unit, unit.Position, checkActionPoints, out gearSpellName);
                if (retSpell != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Strikes back at an attacker with the first gear spell that can target it, passing
        /// revenge=true so no action points are checked or paid. It does nothing when the unit has
        /// lost its revenge ability.
        /// </summary>
        public bool DoRevenge(FSimUnit targetSimUnit)
        {
            if (targetSimUnit == null)
                return false;
            if (!mCanRevenge)
                return false;
            string gearSpellName = "";
            FSimSpell findRes = FindSpell(Position, targetSimUnit, targetSimUnit.Position, false, out gearSpellName);
            if (findRes == null)
                return false;
            // FindSpell reports the choice as "gearName,spellName", and exactly two parts are
            // required to look the spell up again.
            string[] split = gearSpellName.Split(new char[] { ',' });
            if (split.Length != 2)
                return false;
            return DoSpellWithPay(split[0], split[1], targetSimUnit.ID, targetSimUnit.Position, true, false);
        }

        /// <summary>
        /// Casts a named gear spell at a unit, or at a tile when targetUnitID is negative, and
        /// returns whether Apply succeeded. Revenge casts skip the can-do check and AP payment.
        /// Targeting, CanApply and payment happen in that order, so a rejected cast costs nothing.
        /// </summary>
        public bool DoSpellWithPay(string gearName, string spellName, int targetUnitID, FPoint2 targetPosition, bool revenge, bool checkActionPoints)
        {
            FSimSpell spell = GetSpell(gearName, spellName);
            if (spell == null)
            {
                return false;
            }
            if(!revenge)
            { 
                if (!GetCanDoSpell(spell, checkActionPoints))
                {
                    return false;
                }
            }
            FSimTargetData parms = new FSimTargetData();
            parms.SourceID = mSimID;
            // The tile target is the world's numeric tile ID for targetPosition, built with the
            // tile ID type.
            if (targetUnitID >= 0)
                parms.AddTarget(new FSimID(FSimID.IDTypes.Unit, targetUnitID), SimWorld);
            else
                parms.AddTarget(new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(targetPosition)), SimWorld);
            parms.Revenge = revenge;
            parms.SpellKey = spell.Name;
            if (!spell.FindTargets(mSimWorld, mSimWorld.Random, parms))
            {
                return false;
            }
            if (spell.CanApply(mSimWorld, mSimWorld.Random, parms, -1) != FSimSpell.CanApplyStatus.Success)
            {
                return false;
            }
            // Points are paid only after the spell has found targets and passed CanApply.
            // Templates marked UsesAllActionPointsOnAttack drain everything: 3 AP with a 1-cost
            // spell leaves 0 instead of 2.
            if (!revenge)
            {
                if (spell.ActionPoints > 0)
                {
                    bool payToZero = true;
                    if (!mProtoUnit.UsesAllActionPointsOnAttack)
                        payToZero = false;
                    if (!PayActionPoints(spell.ActionPoints, payToZero))
                    {
                        return false;
                    }
                }
            }
            return spell.Apply(mSimWorld, parms, false);
        }

        /// <summary>
        /// Casts a spell with explicit source and secondary source, optionally limited by
        /// GetCanDoSpell. No action points are paid. The target is optional: with FSimID.Invalid
        /// the spell's own FindTargets decides. Reaction, KO and turn spells all come through here.
        /// </summary>
        public void DoSpell(FSimID sourceID, FSimID secondarySourceID, FSimID targetID, FSimSpell spell, bool checkCanDo, bool checkActionPoints, bool sendChangeEvents = true, FSimUnit onSummonUnitRestrictions = null)
        {
            if (spell == null)
                return;
            if(checkCanDo)
            {
                if (!GetCanDoSpell(spell, checkActionPoints))
                    return;
            }
            FSimTargetData parms = new FSimTargetData();
            parms.SourceID = sourceID;
            parms.SecondarySourceID = secondarySourceID;
            parms.SpellKey = spell.Name;
            parms.SendChangeEvents = sendChangeEvents;
            if (onSummonUnitRestrictions != null)
                parms.OnSummonUnitRestrictions = onSummonUnitRestrictions.SimID;
            // No target is added for an invalid ID, leaving target selection entirely to the
            // spell.
            if (targetID != FSimID.Invalid)
                parms.AddTarget(targetID, mSimWorld);
            
            if (!spell.FindTargets(mSimWorld, mSimWorld.Random, parms))
                return;
            spell.Apply(mSimWorld, parms, true);
        }

        /// <summary>
        /// Casts with prepared target data, as AddAuraToUnit does, so the caller's SourceID and
        /// target stay untouched.
        /// </summary>
        protected void DoSpell(FSimTargetData parms, FSimSpell spell)
        {
            if (!spell.FindTargets(mSimWorld, mSimWorld.Random, parms))
                return;
            spell.Apply(mSimWorld, parms, true);
        }

        public void SendCreateUnitCommand()
        {
            FVisCommandCreateUnit visC = new FVisCommandCreateUnit(this);
            mSimWorld.AddVisCommand(visC, false);
        }

        /// <summary>
        /// Queues two summon visuals. The first carries a full snapshot of the unit's stats with
        /// PreSummonEvent set and is added with AddVisCommand's second argument true; the second is
        /// a plain summon command that may wait on the given event.
        /// </summary>
        public void SendSummonUnitCommand(FSimID waitSimID, string waitEvent, string summonAnimation)
        {
            FVisCommandSummonUnit visC = new FVisCommandSummonUnit(this, Position, summonAnimation);
            visC.PreSummonEvent = true;
            visC.MaximumHitpoints = MaximumHitpoints.Value;
            visC.HitPoints = Hitpoints;
            visC.IsKO = IsKO;
            visC.BaseDamage = BaseDamage.Value;
            visC.BaseDefend = BaseDefend.Value;
            visC.BaseHeal = BaseHeal.Value;
            visC.MoveRange = MoveRange.Value;
            visC.MinimumRange = MinimumRange.Value;
            visC.MaximumRange = mMaximumRange.Value;
            visC.MaximumActionPoints = MaximumActionPoints.Value;
            visC.ActionPoints = ActionPoints;
            visC.MaximumArmor = MaximumArmor.Value;
            visC.Armor = Armor;
            visC.Dodge = Dodge.Value;
            visC.Knockback = Knockback.Value;
            visC.Smash = Smash.Value;
            visC.Pierce = Pierce.Value;
            visC.Chain = Chain.Value;
            visC.CanRevenge = CanRevenge;
            visC.mVeiled = Veil;
            mSimWorld.AddVisCommand(visC, true);
            FVisCommandSummonUnit visC2 = new FVisCommandSummonUnit(this, Position, summonAnimation);
            if (FCoreUtil.Valid(waitEvent))
                visC2.SetWaitData(waitSimID, waitEvent);
            mSimWorld.AddVisCommand(visC2, false);
        }

        public bool IsTilePassable(FPoint2 tile)
        {
            return mSimWorld.Map.GetPassable(tile, this);
        }

        public int DistanceToTile(FPoint2 tile)
        {
            return Position.ManhattanDistanceTo(tile);
        }
        public int DistanceToTile(int x, int z)
        {
            return Position.ManhattanDistanceTo(x, z);
        }

        /// <summary>
        /// Melee distance counts all eight neighbours, diagonals included, as 1, and falls back to
        /// Manhattan distance beyond that. For example, an offset of (1, 1) gives 1 instead of 2,
        /// while (2, 1) gives 3.
        /// </summary>
        public int DistanceToTileMelee(FPoint2 tile)
        {
            if (tile == Position)
                return 0;
            if (((tile.x - Position.x) >= -1 && (tile.x - Position.x) <= 1) && ((tile.z - Position.z) >= -1 && (tile.z - Position.z) <= 1))
                return 1;
            return Position.ManhattanDistanceTo(tile);
        }

        //events
        public override void OnSummon(FSimID sourceID, FSimID secondarySourceID, bool startOfGame)
        {
            // On summon, the template's SummonSpell is cast with this unit as source and no
            // explicit target. parentUnit is always null here, so no summon restrictions are
            // passed.
            if (mProtoUnit == null)
                return;
            FSimUnit parentUnit = null;
            if (mProtoUnit.SummonSpell != null)
                DoSpell(mSimID, FSimID.Invalid, FSimID.Invalid, mProtoUnit.SummonSpell, false, false, true, parentUnit);
        }
        /// <summary>
        /// Knocks the unit out. It sets IsKO first, then clears stun, root and poison (zeroing
        /// stays allowed while KO'd), awards the bounty for KO-capable templates, and runs or
        /// queues the KO spells of the template and damage gear. Finally it defers or runs the
        /// world's KO reaction check.
        /// </summary>
        public override void OnKO(FSimID sourceID, FSimID secondarySourceID)
        {
            IsKO = true;
            if (IsStunned)
                SetStunTurns(0, false, true, FSimID.Invalid, "");
            if (IsRooted)
                SetRootTurns(0, false, true, FSimID.Invalid, "");
            if (IsPoisoned)
                SetPoison(0, true, FSimID.Invalid, "");
            
            try
            {
                mSimWorld.SubStepManager.PushLowerAndDelay();
                // KO-capable units pay their bounty here, and units that cannot be KO'd pay in
                // OnDeath, so each unit pays at most once.
                if (mProtoUnit.CanKO)
                    AwardBounty(sourceID, secondarySourceID);
                if (mProtoUnit.KOSpell != null)
                {
                    FDelayedSpellInvoke invoke;
                    // Queuing needs both the flag and a world-provided delayed list. Without a
                    // current list the spell runs at once even if delaying was requested.
                    if (DelayKoSpell && SimWorld.CurrentDelayedSpellList != null)
                    {
                        invoke = new FDelayedSpellInvoke(this);
                        invoke.SetSpellCall(mSimID, sourceID, FSimID.Invalid, mProtoUnit.KOSpell, false, false, true, null);
                        SimWorld.CurrentDelayedSpellList.Add(invoke);
                    }
                    else
                        DoSpell(mSimID, sourceID, FSimID.Invalid, mProtoUnit.KOSpell, false, false, true, null);
                }

                FSimGear gear = GetDamageGear();
                if (gear != null && gear.ProtoGear != null && gear.ProtoGear.KOSpell != null)
                {
                    if(DelayKoSpell && SimWorld.CurrentDelayedSpellList != null)
                    {
                        FDelayedSpellInvoke invoke = new FDelayedSpellInvoke(this);
                        invoke.SetSpellCall(mSimID, sourceID, FSimID.Invalid, gear.ProtoGear.KOSpell, false, false, true, null);
                        SimWorld.CurrentDelayedSpellList.Add(invoke);
                    }
                    else
                        DoSpell(mSimID, sourceID, FSimID.Invalid, gear.ProtoGear.KOSpell, false, false, true, null);
                }

                // DelayKOPassive defaults to true, so KO reactions are normally batched into the
                // world's list when one exists.
                if(DelayKOPassive && SimWorld.CurrentDelayedKOPassiveUnitlList != null)
                {
                    SimWorld.CurrentDelayedKOPassiveUnitlList.Add(this);
                }
                else
                mSimWorld.CheckKODSpells(this);
            }
            finally
            {
                mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
            }
        }

        /// <summary>
        /// Finishes a KO'd unit: OnDeath without frail KO spells, then DestroyUnit inside pushed
        /// sub-steps, and DiedFromKO is set. The Alive check makes repeat calls, for example from
        /// stomping and end of turn, harmless.
        /// </summary>
        public void DieFromKO(FSimID sourceID, FSimID secondarySourceID, FSimID waitID, string waitEvent)
        {
            if (!Alive)
                return;
            OnDeath(sourceID, secondarySourceID, false);
            // Two 0.1 sub-steps and one lower-and-delay level are pushed, and the finally block
            // pops them in reverse order.
            mSimWorld.SubStepManager.Push(.1f, false);
            mSimWorld.SubStepManager.Push(.1f, false);
            mSimWorld.SubStepManager.PushLowerAndDelay();
            try
            {
                mSimWorld.DestroyUnit(this, true, false, true, "", waitID, waitEvent, true);
                DiedFromKO = true;
            }
            finally
            {
                mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
                mSimWorld.SubStepManager.Pop();
                mSimWorld.SubStepManager.Pop();
            }
        }
        
        /// <summary>
        /// Reaction hook: when another unit is KO'd and matches this template's UnitKODSpellTags as
        /// seen by this unit's owner, UnitKODSpell is cast with the KO'd unit as secondary source.
        /// </summary>
        public void CheckKODSpell(FSimUnit kodSimUnit)
        {
            if (mProtoUnit.UnitKODSpell == null)
                return;
            if (kodSimUnit == null || kodSimUnit == this)
                return;
            if (!kodSimUnit.IsTags(Player, mProtoUnit.UnitKODSpellTags, 0))
                return;
            DoSpell(mSimID, kodSimUnit.SimID, FSimID.Invalid, mProtoUnit.UnitKODSpell, false, false, true, null);
        }
        
        /// <summary>
        /// Same pattern for heals, using UnitHealedSpell and its tags; the healed unit becomes the
        /// secondary source.
        /// </summary>
        public void CheckUnitHealedSpell(FSimUnit healedSimUnit)
        {
            if (mProtoUnit.UnitHealedSpell == null)
                return;
            if (healedSimUnit == null || healedSimUnit == this)
                return;
            if (!healedSimUnit.IsTags(Player, mProtoUnit.UnitHealedSpellTags, 0))
                return;
            DoSpell(mSimID, healedSimUnit.SimID, FSimID.Invalid, mProtoUnit.UnitHealedSpell, false, false, true, null);
        }
        
        /// <summary>
        /// Same pattern for equipping, triggered from EquipGear only for non-starting gear.
        /// </summary>
        public void CheckUnitEquippedSpell(FSimUnit equippedSimUnit)
        {
            if (mProtoUnit.UnitEquippedSpell == null)
                return;
            if (equippedSimUnit == null || equippedSimUnit == this)
                return;
            if (!equippedSimUnit.IsTags(Player, mProtoUnit.UnitEquippedSpellTags, 0))
                return;
            DoSpell(mSimID, equippedSimUnit.SimID, FSimID.Invalid, mProtoUnit.UnitEquippedSpell, false, false, true, null);
        }
        /// <summary>
        /// Same pattern for summons, using UnitSummonedSpell and its tags.
        /// </summary>
        public void CheckUnitSummonedSpell(FSimUnit summonedSimUnit)
        {
            if (mProtoUnit.UnitSummonedSpell == null)
                return;
            if (summonedSimUnit == null || summonedSimUnit == this)
                return;
            if (!summonedSimUnit.IsTags(Player, mProtoUnit.UnitSummonedSpellTags, 0))
                return;
            DoSpell(mSimID, summonedSimUnit.SimID, FSimID.Invalid, mProtoUnit.UnitSummonedSpell, false, false, true, null);
        }

        /// <summary>
        /// Pays this unit's bounty to the player with ID 1, and only when bounty points are on, the
        /// bounty is positive, and the unit is neither owned by nor allied with that player. It
        /// also pays out only when no credited player can be resolved or the resolved one is allied
        /// with player 1. A visual shows the points.
        /// </summary>
        protected void AwardBounty(FSimID sourceID, FSimID secondarySourceID)
        {
            if (mSimWorld.VictoryPointsForBounty && Bounty > 0)
            {
                FSimPlayer neutralPlayer = mSimWorld.GetPlayer(1);
                if (neutralPlayer != null && neutralPlayer != Player && !Player.IsAlly(neutralPlayer))
                {
                    FSimPlayer victoryPointPlayer = null;
                    if (sourceID.IDType == FSimID.IDTypes.Player)
                    {
                        victoryPointPlayer = mSimWorld.GetPlayer(sourceID.ID);
                    }
                    else if (sourceID.IDType == FSimID.IDTypes.Unit)
                    {
                        FSimUnit pl = mSimWorld.GetUnitByID(sourceID.ID);
                        if (pl != null)
                            victoryPointPlayer = pl.Player;
                    }
                    if (victoryPointPlayer == null)
                    {
                        if (secondarySourceID.IDType == FSimID.IDTypes.Player)
                        {
                            victoryPointPlayer = mSimWorld.GetPlayer(secondarySourceID.ID);
                        }
                        else if (secondarySourceID.IDType == FSimID.IDTypes.Unit)
                        {
                            FSimUnit pl = mSimWorld.GetUnitByID(secondarySourceID.ID);
                            if (pl != null)
                                victoryPointPlayer = pl.Player;
                        }
                    }
                    if (victoryPointPlayer == null || victoryPointPlayer.IsAlly(neutralPlayer))
                    {
                        neutralPlayer.VictoryPoints += Bounty;
                        FVisCommandFlyoff visC = new FVisCommandFlyoff(this, FVisCommandFlyoff.FlyoffTypes.Points, Bounty);
                        mSimWorld.AddVisCommand(visC, false);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the unit dead without running death spells or awarding bounty, and releases its
        /// linked limbo unit.
        /// </summary>
        public void DieFromDestroy()
        {
            if (!Alive)
                return;
            Alive = false;
            if (DeathLimboUnitID >= 0)
            {
                mSimWorld.RemoveUnitFromLimbo(DeathLimboUnitID);
                DeathLimboUnitID = -1;
            }
        }

        /// <summary>
        /// Death handling. Alive is cleared first, so reentrant calls from death spells return
        /// immediately. Bounty is awarded for templates that cannot KO, the death spell is run or
        /// queued, frail units optionally fire their KO spells, and any linked limbo unit is
        /// released.
        /// </summary>
        public override void OnDeath(FSimID sourceID, FSimID secondarySourceID, bool allowFrailKOSpell)
        {
            if (mProtoUnit == null)
                return;
            if (!Alive)
                return;
            Alive = false;
            try
            {
                mSimWorld.SubStepManager.PushLowerAndDelay();
                // Bounty here only for units that skip KO; KO-capable units were already paid in
                // OnKO.
                if (!mProtoUnit.CanKO)
                    AwardBounty(sourceID, secondarySourceID);

                if (mProtoUnit.DeathSpell != null)
                {
                    FDelayedSpellInvoke invoke;
                    if (DelayDeathSpell && SimWorld.CurrentDelayedSpellList != null)
                    {
                        invoke = new FDelayedSpellInvoke(this);
                        invoke.SetSpellCall(mSimID, sourceID, FSimID.Invalid, mProtoUnit.DeathSpell, false, false, true, null);
                        SimWorld.CurrentDelayedSpellList.Add(invoke);
                    }
                    else
                        DoSpell(mSimID, sourceID, FSimID.Invalid, mProtoUnit.DeathSpell, false, false, true, null);
                }

                // Units that cannot be KO'd never go through OnKO, so when allowFrailKOSpell is
                // set their KO spells fire here at death. These spells are delayed by
                // DelayDeathSpell rather than DelayKoSpell.
                if (!mProtoUnit.CanKO)
                {
                    if (allowFrailKOSpell)
                    {
                        if (mProtoUnit.KOSpell != null)
                        {
                            FDelayedSpellInvoke invoke;
                            if (DelayDeathSpell && SimWorld.CurrentDelayedSpellList != null)
                            {
                                invoke = new FDelayedSpellInvoke(this);
                                invoke.SetSpellCall(mSimID, sourceID, FSimID.Invalid, mProtoUnit.KOSpell, false, false, true, null);
                                SimWorld.CurrentDelayedSpellList.Add(invoke);
                            }
                            else
                                DoSpell(mSimID, sourceID, FSimID.Invalid, mProtoUnit.KOSpell, false, false, true, null);
                        }
                        FSimGear gear = GetDamageGear();
                        if (gear != null && gear.ProtoGear != null && gear.ProtoGear.KOSpell != null)
                        {
                            FDelayedSpellInvoke invoke;
                            if (DelayDeathSpell && SimWorld.CurrentDelayedSpellList != null)
                            {
                                invoke = new FDelayedSpellInvoke(this);
                                invoke.SetSpellCall(mSimID, sourceID, FSimID.Invalid, gear.ProtoGear.KOSpell, false, false, true, null);
                                SimWorld.CurrentDelayedSpellList.Add(invoke);
                            }
                            else
                                DoSpell(mSimID, sourceID, FSimID.Invalid, gear.ProtoGear.KOSpell, false, false, true, null);
                        }
                    }
                }
                if (DeathLimboUnitID >= 0)
                {
                    mSimWorld.RemoveUnitFromLimbo(DeathLimboUnitID);
                    DeathLimboUnitID = -1;
                }
            }
            finally
            {
                mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
            }
        }
        /// <summary>
        /// At the start of the owner's turn, armor is refilled to its maximum.
        /// </summary>
        public void OnStartTurnPass1_ResetArmor(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                SetArmor(mMaximumArmor.Value, mSimID, FSimID.Invalid, true);
            }
        }
        /// <summary>
        /// Clears the attacked flag for the turn player's units.
        /// </summary>
        public void OnStartTurnPass2_UnsetAttacked(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                SetAttackedThisTurn(false);
            }
        }
        /// <summary>
        /// Runs the base class's turn-start handling for every unit, whoever's turn it is.
        /// </summary>
        public void OnStartTurnPass3_BaseStartTurn(int turnPlayerID)
        {
            base.OnStartTurn(turnPlayerID);
        }
        /// <summary>
        /// Records stun and root as the owner's turn begins, and refills action points unless the
        /// unit is stunned. A stunned unit keeps the 0 set by OnEndTurn and so loses the turn.
        /// </summary>
        public void OnStartTurnPass4_SetActionPoints(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                mStartTurnStunned = IsStunned;
                mStartTurnRooted = IsRooted;

                if (!IsStunned)
                    SetActionPoints(MaximumActionPoints.Value, true, FSimID.Invalid);
            }
        }
        /// <summary>
        /// Regeneration heals by the Regen value at the owner's turn start, capped at the maximum,
        /// with the regen flag set for the visual. Like any heal it also clears poison.
        /// </summary>
        public void OnStartTurnPass5_Regen(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                if (mRegen.Value > 0)
                    TakeHeal(mRegen.Value, FSimID.Invalid, FSimID.Invalid, false, true, "", true);
            }
        }

        /// <summary>
        /// Poison ticks for its full value as damage with no source: it cannot be dodged, has no
        /// pierce or critical, and uses multiplier 1. Armor and shield still absorb it, and it can
        /// KO or kill the unit.
        /// </summary>
        public void OnStartTurnPass6_Poison(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                if (mPoison > 0)
                {
                    bool dodge;
                    bool critted;
                    TakeDamage(mPoison, FSimID.Invalid, FSimID.Invalid, true, true, "", false, out dodge, 0, 1, 0, out critted, true, "");
                }
            }
        }
        /// <summary>
        /// Turn-start spells of the template and damage gear go through DoSpell's can-do check, so
        /// stunned units skip them; KO'd units skip them outright.
        /// </summary>
        public void OnStartTurnPass7_TurnStartSpells(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                if (!IsKO)
                {
                    if (mProtoUnit.TurnStartSpell != null)
                        DoSpell(mSimID, FSimID.Invalid, mSimID, mProtoUnit.TurnStartSpell, true, false, true, null);
                    FSimGear gear = GetDamageGear();
                    if (gear != null && gear.ProtoGear != null && gear.ProtoGear.TurnStartSpell != null)
                        DoSpell(mSimID, FSimID.Invalid, mSimID, gear.ProtoGear.TurnStartSpell, true, false, true, null);
                }
            }
        }

        /// <summary>
        /// Bounty drops by one per owner turn but never below 1. For example, 3 becomes 2, then 1,
        /// and then stays 1.
        /// </summary>
        public void OnStartTurnPass8_LowerBounty(int turnPlayerID)
        {
            if(turnPlayerID == PlayerID)
            {
                if(Bounty > 1)
                {
                    Bounty--;
                }
            }
        }

        /// <summary>
        /// Clears both per-turn flags so the next turn's first move again triggers
        /// MovedThisTurnSpell.
        /// </summary>
        public void OnStartTurnPass9_UnsetMovedAndAttacked(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                mMovedThisTurn = false;
                SetAttackedThisTurn(false);
            }
        }
        /// <summary>
        /// During any enemy's turn, a unit with BaseDefend above 0 gets a temporary buff named
        /// "DefendBuff" adding BaseDefend to its BaseDamage, removed at any turn end. For example,
        /// BaseDamage 3 with BaseDefend 2 hits back for 5 while defending.
        /// </summary>
        public void OnStartTurnPass10_DefendBuff(int turnPlayerID)
        {
            if(Player.IsEnemy(turnPlayerID))
            {
                if(mBaseDefend.Value > 0)
                {
                    AddSimpleIntBuff(mSimID, "DefendBuff", "Target.0", "BaseDamage", BaseDefend.Value.ToString(), "Add", "Persist", "AnyTurnEnd");
                }
            }
        }

        /// <summary>
        /// At the end of the owner's turn, non-KO units fire their end spells. A unit still KO'd
        /// dies, and otherwise action points are zeroed and stun or root counted down if they were
        /// present at turn start. Start-of-turn snapshots and the attacked flag are then cleared,
        /// and the base handler runs for every unit.
        /// </summary>
        public override void OnEndTurn(int turnPlayerID)
        {
            if (turnPlayerID == PlayerID)
            {
                if (!IsKO)
                {
                    if (mProtoUnit.TurnEndSpell != null)
                        DoSpell(mSimID, FSimID.Invalid, mSimID, mProtoUnit.TurnEndSpell, true, false, true, null);
                    FSimGear gear = GetDamageGear();
                    if (gear != null && gear.ProtoGear != null && gear.ProtoGear.TurnEndSpell != null)
                        DoSpell(mSimID, FSimID.Invalid, mSimID, gear.ProtoGear.TurnEndSpell, true, false, true, null);
                }
                // A KO lasting through the owner's whole turn without a heal becomes death.
                if (IsKO && Alive)
                {
                    DieFromKO(FSimID.Invalid, FSimID.Invalid, FSimID.Invalid, "");
                }
                else
                {
                    SetActionPoints(0, true, FSimID.Invalid);
                    // A stun of 1 applied during the enemy turn is snapshotted at the owner's turn
                    // start and reaches 0 here. One applied during the owner's own turn is not
                    // counted now and lasts through the next turn.
                    if (IsStunned)
                    {
                        if (mStartTurnStunned)
                            SetStunTurns(mStunTurns - 1, false, true, FSimID.Invalid, "");
                    }
                    if (IsRooted)
                    {
                        if (mStartTurnRooted)
                            SetRootTurns(mRootTurns - 1, false, true, FSimID.Invalid, "");
                    }
                }
                mStartTurnStunned = false;
                mStartTurnRooted = false;
                SetAttackedThisTurn(false);
            }
            base.OnEndTurn(turnPlayerID);
        }
        /// <summary>
        /// End-of-step check. It clamps hitpoints to the maximum, then toggles enrage: the
        /// template's and damage gear's enrage spells are applied when health is below the maximum
        /// and lower than at the last step, and removed once health is back at the maximum. Finally
        /// it stores the new baseline.
        /// </summary>
        public override void OnEndStep()
        {
            ValidateHitpoints(true);
            FSimGear gear = GetDamageGear();
            //enrage
            if (mProtoUnit.EnrageSpell != null || (gear != null && gear.ProtoGear != null && gear.ProtoGear.EnrageSpell != null))
            {
                string enrageSpellName = "";
                bool hasEffect = false;
                if(mProtoUnit.EnrageSpell != null) {
                    enrageSpellName = mProtoUnit.EnrageSpell.Name;
                    hasEffect = HasEffectInstances(mSimID, enrageSpellName);
			    }
                bool secHasEffect = false;
                string secEnrageSpellName = "";
                if(gear != null && gear.ProtoGear != null && gear.ProtoGear.EnrageSpell != null)
                {
                    secEnrageSpellName = gear.ProtoGear.EnrageSpell.Name;
                    secHasEffect = HasEffectInstancesSecondarySource(gear.SimID, secEnrageSpellName);
                }
				// Enrage starts only on fresh damage. For example, at 6/10 with 8 recorded last
				// step, it applies if not already active; a unit holding at 6/10 keeps its current
				// enrage state.
				if(mHitpoints < mMaximumHitpoints.Value && mHitpoints < mEndStepHitpoints)
				{
					if(mProtoUnit.EnrageSpell != null && !hasEffect)
						DoSpell(mSimID, FSimID.Invalid, FSimID.Invalid, mProtoUnit.EnrageSpell, false, false, true, null);
                    if(gear != null && gear.ProtoGear.EnrageSpell != null && !secHasEffect)
                        DoSpell(mSimID, gear.SimID, FSimID.Invalid, gear.ProtoGear.EnrageSpell, false, false, true, null);
                }
				else if(mHitpoints >= mMaximumHitpoints.Value)
				{
					if(hasEffect)
						UnapplyEffectInstances(mSimID, enrageSpellName);
                    if(secHasEffect && gear != null)
                        UnapplyEffectInstancesFromSecondarySource(gear.SimID, secEnrageSpellName);
				}
			}
            // The baseline is updated every step, so the next comparison only sees damage taken
            // during that step.
            mEndStepHitpoints = mHitpoints;
        }
        /// <summary>
        /// Adds an integer effect to this unit from loose strings (property, value, operator, apply
        /// and unapply types), targeting the unit itself. It returns whether AddToUnit accepted it.
        /// </summary>
        protected bool AddSimpleIntBuff(FSimID sourceID, string name, string recipientString, string propertyNameString, string valueString, string opNameString, string applyTypeString, string unapplyTypeString)
        {
            FSimTargetData parms = new FSimTargetData();
            parms.SourceID = sourceID;
            parms.AddTarget(mSimID, SimWorld);
            FSimEffectSimIntUnit effect = new FSimEffectSimIntUnit();
            effect.SetData(name, recipientString, propertyNameString, valueString, opNameString, applyTypeString, unapplyTypeString);
            int retVal = -1;
            if (!effect.AddToUnit(this, parms, out retVal))
                return false;
            return true;
        }

        /// <summary>
        /// Finds equipped gear by template name; the first match in equip order wins.
        /// </summary>
        public FSimGear GetGearByProtoGearName(string protoGearName)
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                if (mGearList[i].ProtoGear.Name == protoGearName)
                    return mGearList[i];
            }
            return null;
        }
        /// <summary>
        /// Finds equipped gear by instance name, the name FindSpell and GetDamageSpell put into
        /// their "gear,spell" strings.
        /// </summary>
        public FSimGear GetGear(string gearName)
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                if (mGearList[i].Name == gearName)
                    return mGearList[i];
            }
            return null;
        }
        /// <summary>
        /// The first gear in equip order with a damage-dealing spell. Its template supplies
        /// DamageTakenSpell, KOSpell, turn spells and EnrageSpell for the unit.
        /// </summary>
        public FSimGear GetDamageGear()
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                if (gear.ProtoGear != null)
                {
                    for (int j = 0; j < gear.ProtoGear.Spells.Count; j++)
                    {
                        FSimSpell spell = gear.ProtoGear.Spells[j];
                        if (spell.GetDoesDamage())
                            return gear;
                    }
                }
            }
            return null;
        }
        public FSimGear GetGear(int index)
        {
            if (index < 0 || index >= mGearList.Count)
                return null;
            return mGearList[index];
        }

        /// <summary>
        /// Summarises which status effects any equipped gear can inflict, scanning each gear's
        /// spells and its DamageDealtSpell and combining the results with OR.
        /// </summary>
        public void GetGearEffects(out bool stuns, out bool roots, out bool poisons, out bool rends)
        {
            stuns = false;
            roots = false;
            poisons = false;
            rends = false;
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                for (int j = 0; j < gear.ProtoGear.Spells.Count; j++)
                {
                    FSimSpell spell = gear.ProtoGear.Spells[j];
                    if (spell.GetDoesStun())
                        stuns = true;
                    if (spell.GetDoesRoot())
                        roots = true;
                    if (spell.GetDoesPoison())
                        poisons = true;
                    if (spell.GetDoesRend())
                        rends = true;
                }
                if (gear.ProtoGear.DamageDealtSpell != null)
                {
                    if (gear.ProtoGear.DamageDealtSpell.GetDoesStun())
                        stuns = true;
                    if (gear.ProtoGear.DamageDealtSpell.GetDoesRoot())
                        roots = true;
                    if (gear.ProtoGear.DamageDealtSpell.GetDoesPoison())
                        poisons = true;
                    if (gear.ProtoGear.DamageDealtSpell.GetDoesRend())
                        rends = true;
                }
            }
        }
        /// <summary>
        /// True when any gear carries a damage-dealing spell; GetDamage returns 0 otherwise.
        /// </summary>
        public bool GetHasDamageSpell()
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                for (int j = 0; j < gear.ProtoGear.Spells.Count; j++)
                {
                    FSimSpell spell = gear.ProtoGear.Spells[j];
                    if (spell.GetDoesDamage())
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first damage spell as "gearName,spellName", or "" when there is none.
        /// </summary>
        public string GetDamageSpell()
        {
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                for (int j = 0; j < gear.ProtoGear.Spells.Count; j++)
                {
                    FSimSpell spell = gear.ProtoGear.Spells[j];
                    if (spell.GetDoesDamage())
                        return gear.Name + "," + spell.Name;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the first gear spell, in gear then spell order, whose first target requirement
        /// accepts the target. The caster and target positions are passed separately from Position,
        /// so reach can be tested from a tile the unit is not on. The choice is also reported as
        /// "gearName,spellName".
        /// </summary>
        public FSimSpell FindSpell(FPoint2 position, FSimUnit targetUnit, FPoint2 targetUnitPosition, bool checkActionPoints, out string gearSpellName)
        {
            gearSpellName = "";
            if (targetUnit == null)
                return null;
            for (int i = 0; i < mGearList.Count; i++)
            {
                FSimGear gear = mGearList[i];
                for (int j = 0; j < gear.ProtoGear.Spells.Count; j++)
                {
                    FSimSpell spell = gear.ProtoGear.Spells[j];
                    // Only target requirement 0 is consulted; checkActionPoints lets the spell
                    // refuse when the unit cannot pay.
                    if (spell.CanApplyTargetReq(this, position, Player, targetUnit, targetUnitPosition, targetUnit.Player, (spell.GetTargetReq(0)), checkActionPoints))
                    {
                        gearSpellName = gear.Name + "," + spell.Name;
                        return spell;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a spell by gear instance name and spell name, returning null when the gear is
        /// not equipped.
        /// </summary>
        public FSimSpell GetSpell(string gearName, string spellName)
        {
            FSimGear gear = GetGear(gearName);
            if (gear == null)
                return null;
            return gear.GetSpell(spellName);
        }
        /// <summary>
        /// String view of a property for scripts and text. MoveRange, Damage and Cost return
        /// derived values with bonuses applied. Entries such as MinimumRange, MaximumActionPoints
        /// and Dodge return the FSimInt's own ToString rather than its Value. Unknown names give
        /// "".
        /// </summary>
        public string GetPropertyAsString(string propertyName)
        {
            switch (propertyName)
            {
                case "PopCount":
                    {
                        int retVal = mPopCount.Value;
                        return retVal.ToString();
                    }
                case "MoveRange":
                    {
                        int retVal = GetMoveRange();
                        return retVal.ToString();
                    }
                case "MinimumRange":
                    return mMinimumRange.ToString();
                case "MaximumRange":
                    return mMaximumRange.ToString();
                case "Hitpoints":
                    return mHitpoints.ToString();
                case "MaximumHitpoints":
                    {
                        int retVal = MaximumHitpoints.Value;
                        return retVal.ToString();
                    }
                case "ActionPoints":
                    return mActionPoints.ToString();
                case "MaximumActionPoints":
                    return mMaximumActionPoints.ToString();
                case "Armor":
                    return mArmor.ToString();
                case "MaximumArmor":
                    {
                        int retVal = mMaximumArmor.Value;
                        return retVal.ToString();
                    }
                case "BaseDamage":
                    {
                        int retVal = mBaseDamage.Value;
                        return retVal.ToString();
                    }
                case "BaseDamageArea":
                    {
                        int retVal = mBaseDamageArea.Value;
                        return retVal.ToString();
                    }
                case "BaseDefend":
                    {
                        int retVal = mBaseDefend.Value;
                        return retVal.ToString();
                    }
                case "BaseHeal":
                    {
                        int retVal = mBaseHeal.Value;
                        return retVal.ToString();
                    }
                case "StunTurns":
                    return mStunTurns.ToString();
                case "RootTurns":
                    return mRootTurns.ToString();
                case "Poison":
                    return mPoison.ToString();
                case "Shield":
                    return mShield.ToString();
                case "Dodge":
                    return mDodge.ToString();
                case "Knockback":
                    return mKnockback.ToString();
                case "Smash":
                    return mSmash.ToString();
                case "Pierce":
                    return mPierce.ToString();
                case "Chain":
                    return mChain.ToString();
                case "ChargeTurns":
                    return mChargeTurns.ToString();
                case "Critical":
                    return mCritical.ToString();
                case "Revenge":
                    return mCanRevenge.ToString();
                case "Damage":
                    {
                        int retVal = Damage;
                        return retVal.ToString();
                    }
                case "Position":
                    return Position.ToStringSimple();
                case "Bounty":
                    {
                        int retVal = Bounty;
                        return retVal.ToString();
                    }
                case "Veil":
                    return Veil.ToString();
                case "ProtoUnitType":
                    return mProtoUnit.Name;
                case "Cost":
                    {
                        int retVal = GetCost();
                        return retVal.ToString();
                    }
                case "Regen":
                    return mRegen.Value.ToString();
            }
            return "";
        }

        /// <summary>
        /// Writes the unit after the base class's data. The field order here must match
        /// LoadInternal exactly, and any new field belongs at a position LoadInternal reads under a
        /// higher SaveVersion.
        /// </summary>
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            // The template is stored by ID and looked up again on load, not saved as a reference.
            writer.Write(mProtoUnit.ID);
            FSaveRef.WriteRef(writer, Player);
            writer.Write(TriggerName);
            FSaveRef.WriteRef(writer, mPopCount);
            writer.Write(Position);
            FSaveRef.WriteRef(writer, mMoveRange);
            FSaveRef.WriteRef(writer, mMinimumRange);
            FSaveRef.WriteRef(writer, mMaximumRange);
            FSaveRef.WriteRef(writer, mMaximumHitpoints);
            writer.Write(mHitpoints);
            writer.Write(mEndStepHitpoints);
            writer.Write(IsKO);
            writer.Write(Alive);
            writer.Write(IsInLimbo);
            FSaveRef.WriteRef(writer, mMaximumActionPoints);
            writer.Write(mActionPoints);
            writer.Write(mArmor);
            FSaveRef.WriteRef(writer, mMaximumArmor);
            FSaveRef.WriteRef(writer, mBaseDamage);
            FSaveRef.WriteRef(writer, mBaseDamageArea);
            FSaveRef.WriteRef(writer, mBaseDefend);
            FSaveRef.WriteRef(writer, mBaseHeal);
            writer.Write(mStunTurns);
            writer.Write(mStartTurnStunned);
            writer.Write(mRootTurns);
            writer.Write(mStartTurnRooted);
            writer.Write(mPoison);
            writer.Write(mShield);
            FSaveRef.WriteRef(writer, mDodge);
            FSaveRef.WriteRef(writer, mKnockback);
            FSaveRef.WriteRef(writer, mSmash);
            FSaveRef.WriteRef(writer, mPierce);
            FSaveRef.WriteRef(writer, mChain);
            FSaveRef.WriteRef(writer, mChargeTurns);
            FSaveRef.WriteRef(writer, mCritical);
            writer.Write(Bounty);
            writer.Write(mVeil);
            writer.Write(mCanRevenge);
            FSaveRef.WriteRefList(writer, mGearList);
            FSaveNonRef.WriteList(writer, mAuraRecipients);
            FSaveNonRef.WriteList(writer, mAuraProviders);
            writer.Write(mMovedThisTurn);
            writer.Write(mAttackedThisTurn);
            writer.Write(DeathLimboUnitID);
            FSaveRef.WriteRef(writer, mRegen);
        }
        /// <summary>
        /// Reads fields in SaveInternal's order, branching on this type's saved version. Fields
        /// absent from older saves get defaults, and values that older versions wrote but are no
        /// longer kept are read and discarded so the stream stays aligned. FSimInt fields are
        /// replaced by the loaded references rather than filled in.
        /// </summary>
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            // Version of this class's data as recorded in the save, compared against the
            // thresholds below.
            int ver = reader.GetVersion(typeof(FSimUnit));
            int protoUnitID = reader.ReadInt();
            mProtoUnit = FSimProtoUnitManager.GetProtoUnit(protoUnitID);
            Player = FSaveRef.ReadRef<FSimPlayer>(reader);
            TriggerName = reader.ReadString();
            mPopCount = FSaveRef.ReadRef<FSimInt>(reader);
            Position = reader.ReadFPoint2();
            mMoveRange = FSaveRef.ReadRef<FSimInt>(reader);
            mMinimumRange = FSaveRef.ReadRef<FSimInt>(reader);
            mMaximumRange = FSaveRef.ReadRef<FSimInt>(reader);
            mMaximumHitpoints = FSaveRef.ReadRef<FSimInt>(reader);
            mHitpoints = reader.ReadInt();

            // Saves before version 3 lack the end-step baseline, so current hitpoints stand in,
            // which means no enrage triggers on the first step after loading.
            if(ver >= 3)
            {
                mEndStepHitpoints = reader.ReadInt();
            }
            else
            {
                mEndStepHitpoints = mHitpoints;
            }

            IsKO = reader.ReadBool();
            Alive = reader.ReadBool();

            if (ver >= 15)
            {
                IsInLimbo = reader.ReadBool();
            }

            mMaximumActionPoints = FSaveRef.ReadRef<FSimInt>(reader);
            mActionPoints = reader.ReadInt();
            mArmor = reader.ReadInt();
            mMaximumArmor = FSaveRef.ReadRef<FSimInt>(reader);
            mBaseDamage = FSaveRef.ReadRef<FSimInt>(reader);
            mBaseDamageArea = FSaveRef.ReadRef<FSimInt>(reader);
            // Before version 19 there was no BaseDefend, so the existing instance is reset to its
            // initial state.
            if(ver >= 19)
                mBaseDefend = FSaveRef.ReadRef<FSimInt>(reader);
            else
                mBaseDefend.Init();
            mBaseHeal = FSaveRef.ReadRef<FSimInt>(reader);
            mStunTurns = reader.ReadInt();
            mStartTurnStunned = reader.ReadBool();
            mRootTurns = reader.ReadInt();
            mStartTurnRooted = reader.ReadBool();
            mPoison = reader.ReadInt();

            if (ver >= 4)
            {
                mShield = reader.ReadInt();
            }
            // Versions below 13, below 2, and from 1 up to 9 each wrote an extra FSimInt at this
            // point. The reads below only skip it.
            if (ver < 13)
            {
                FSaveRef.ReadRef<FSimInt>(reader);
            }

            if (ver < 2)
            {
                FSaveRef.ReadRef<FSimInt>(reader);
            }
            if (ver >= 1 && ver < 10)
            {
                FSaveRef.ReadRef<FSimInt>(reader);
            }
            if (ver >= 5)
            {
                mDodge = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mDodge.Init();
            }
            if(ver >= 20)
            {
                mKnockback = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mKnockback.Init();
            }
            if(ver >= 21)
            {
                mSmash = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mSmash.Init();
            }
            if(ver >= 7)
            {
                mPierce = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mPierce.Init();
            }
            if (ver >= 10)
            {
                 mChain = FSaveRef.ReadRef<FSimInt>(reader);
            } else
            {
                mChain.Init();
            }
            if(ver >= 13)
            {
                mChargeTurns = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mChargeTurns.Init();
            }
            if(ver >= 17)
            {
                mCritical = FSaveRef.ReadRef<FSimInt>(reader);
            }
            else
            {
                mCritical.Init();
            }
            if (ver >= 8)
            {
                Bounty = reader.ReadInt();
            }
            else
            {
                Bounty = 0;
            }
            if (ver >= 9)
            {
                mVeil = reader.ReadBool();
            }
            else
            {
                mVeil = false;
            }

            if (ver >= 6)
            {
                mCanRevenge = reader.ReadBool();
            }
            else
            {
                mCanRevenge = true;
            }
            // Gear is restored as references, and the aura lists as plain ID lists, mirroring how
            // they were written.
            mGearList = FSaveRef.ReadRefList<FSimGear>(reader);
            mAuraRecipients = FSaveNonRef.ReadList<FSimID>(reader);
            mAuraProviders = FSaveNonRef.ReadList<FSimID>(reader);

            if (ver >= 11)
                mMovedThisTurn = reader.ReadBool();
            else
                mMovedThisTurn = false;
            if (ver >= 12)
                mAttackedThisTurn = reader.ReadBool();
            else
                mAttackedThisTurn = false;

            if (ver >= 16)
            {
                DeathLimboUnitID = reader.ReadInt();
            }
            else
            {
                DeathLimboUnitID = -1;
            }

            if (ver >= 18)
                mRegen = FSaveRef.ReadRef<FSimInt>(reader);
            else
                mRegen.Init();
        }

        /// <summary>
        /// Changes the revenge flag and queues a visual only when the value actually changes.
        /// </summary>
        public void SetCanRevenge(bool v)
        {
            if (mCanRevenge == v)
                return;
            mCanRevenge = v;
            FVisCommandRevenge visC = new FVisCommandRevenge(this, mCanRevenge);
            mSimWorld.AddVisCommand(visC, false);
        }

        /// <summary>
        /// Same change-only rule for veil, with its own visual command.
        /// </summary>
        public void SetVeil(bool v)
        {
            if (mVeil == v)
                return;
            mVeil = v;
            FVisCommandVeil visC = new FVisCommandVeil(this, mVeil);
            mSimWorld.AddVisCommand(visC, false);
        }

        /// <summary>
        /// Takes the unit out of play without killing it. It drops all aura links, leaves the
        /// owner's roster and the map, and shows the limbo state at its last position. Position is
        /// kept so RemoveFromLimbo can put it back there. A repeat call does nothing.
        /// </summary>
        public void PutInLimbo()
        {
            if (IsInLimbo)
                return;
            RemoveAuras();
            Player.RemoveUnit(this);
            if (mSimWorld.Map != null)
                mSimWorld.Map.RemoveUnit(this);
            IsInLimbo = true;
            FVisCommandLimboUnit visC = new FVisCommandLimboUnit(this, true, Position);
            mSimWorld.AddVisCommand(visC, false);
        }

        /// <summary>
        /// Returns a limbo unit to play at its stored position. The owner re-adds it, it re-enters
        /// the map with tile spells, its gear visuals are re-sent, and it receives the template's
        /// summon action points.
        /// </summary>
        public void RemoveFromLimbo()
        {
            if (!IsInLimbo)
                return;
            Player.AddUnit(this);
            // force is needed because the stored position equals the current one, and SetPosition
            // would otherwise refuse the call.
            SetPosition(Position, true, true);
            IsInLimbo = false;
            FVisCommandLimboUnit visC = new FVisCommandLimboUnit(this, false, Position);
            mSimWorld.AddVisCommand(visC, false);
            // Gear was kept through limbo, so only the visuals are rebuilt, with equip animations
            // suppressed.
            foreach (FSimGear gear in mGearList)
            {
                FVisCommandEquipGear visG = new FVisCommandEquipGear(this, gear);
                visG.SuppressEquipAnim = true;
                SimWorld.AddVisCommand(visG, false);
            }
            SetActionPoints(mProtoUnit.SummonActionPoints, true, FSimID.Invalid);
        }

        /// <summary>
        /// Lets another system grant a fresh move this turn, so MovedThisTurnSpell can fire again.
        /// </summary>
        public void ResetMovedThisTurn()
        {
            mMovedThisTurn = false;
        }

        /// <summary>
        /// Automatic straight-line turn: attack, move, attack, move, each step only while action
        /// points remain. A unit that ends on the far column in its facing direction scores a blitz
        /// point and is removed with the "Win" reason. Dead, KO'd or stunned units do nothing.
        /// </summary>
        public void DoBlitz()
        {
            if (!Alive || IsKO || IsStunned)
                return;

            DoBlitzAction();
            if (mActionPoints > 0)
                DoBlitzMove();
            if (mActionPoints > 0)
                DoBlitzAction();
            if (mActionPoints > 0)
                DoBlitzMove();

            mSimWorld.SubStepManager.PushLowerAndDelay();
            mSimWorld.SubStepManager.PushLowerAndDelay();
            try
            {
                int dirX = mSimWorld.GetVectorToFaceEnemy(PlayerID).x;

                // The score test is direction-dependent: facing +x the unit must be at column 7 or
                // beyond, facing -x at column 0 or below.
                if ((dirX > 0 && Position.x >= 7) || (dirX < 0 && Position.x <= 0))
                {
                    Player.AddBlitzPoint(this);
                    SimWorld.DestroyUnit(this, true, false, true, "Win", FSimID.Invalid, "", true);
                }
            }
            finally
            {
                mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
                mSimWorld.SubStepManager.Pop_PushLowerAndDelay();
            }
        }

        /// <summary>
        /// Attacks every searchable unit in the same row that lies ahead in the facing direction,
        /// using the first reachable gear spell and paying action points. It returns true if at
        /// least one attack was issued, even if the cast itself failed.
        /// </summary>
        protected bool DoBlitzAction()
        {
            if (!Alive || IsKO || IsStunned)
                return false;
            if (mActionPoints <= 0)
                return false;
            int dirX = mSimWorld.GetVectorToFaceEnemy(PlayerID).x;
            mSimWorld.SubStepManager.Push(0f, false);
            bool aResult = false;
            try
            {
                for (int i = 0; i < mSimWorld.SearchableUnits.Count; i++)
                {
                    FSimUnit unit = mSimWorld.SearchableUnits[i];
                    if (unit == this)
                        continue;
                    if (unit.Position.z != Position.z)
                        continue;
                    // dist is the signed x offset. For example, facing +x at x=2, a unit at x=5
                    // (dist 3) is a candidate and one at x=1 (dist -1) is skipped.
                    int dist = unit.Position.x - Position.x;
                    if (dirX > 0 && dist <= 0)
                        continue;
                    if (dirX < 0 && dist >= 0)
                        continue;
                    string gearSpellName = "";
                    FSimSpell retSpell = FindSpell(Position, unit, unit.Position, true, out gearSpellName);
                    if (retSpell != null)
                    {
                        string[] split = gearSpellName.Split(new char[] { ',' });
                        if (split.Length != 2)
                            continue;
                        DoSpellWithPay(split[0], split[1], unit.ID, unit.Position, false, true);
                        aResult = true;
                    }
                }
            }
            finally
            {
                mSimWorld.SubStepManager.Pop();
            }

            return aResult;
        }

        /// <summary>
        /// Walks straight ahead up to MoveRange tiles, stopping before impassable terrain or a
        /// living unit, then makes one paid DoMoveTo to the furthest free tile. It returns false if
        /// the unit cannot move or not even one step is possible.
        /// </summary>
        protected bool DoBlitzMove()
        {
            if (!GetCanMove(true, true, true))
                return false;
            int dirX = mSimWorld.GetVectorToFaceEnemy(PlayerID).x;
            FPoint2 destination = Position;
            FPoint2 moveMax = destination;
            int moveSteps = 0;
            // For example, with MoveRange 3 and, ahead, an empty tile, a KO'd unit and a living
            // unit: the KO'd unit is killed, the walk stops before the living unit, and the unit
            // moves 2 tiles.
            for (int i = 0; i < mMoveRange.Value; i++)
            {
                destination.x += dirX;
                if (!SimWorld.Map.GetTerrainPassable(destination.x, destination.z, ProtoUnit.TerrainLayer))
                    break;
                FSimUnit block = SimWorld.GetUnitOnTile(destination, false);
                if (block != null)
                {
                    if (!block.IsKO)
                        break;
                    // KO'd units in the lane are killed during the scan itself, before the move,
                    // so the later pathing sees the tile as free.
                    block.DieFromKO(FSimID.Invalid, FSimID.Invalid, FSimID.Invalid, "");
                }
                moveSteps++;
                moveMax = destination;
            }
            if (moveSteps <= 0)
                return false;
            mSimWorld.SubStepManager.Push(0f, false);
            try
            {
                // The move reuses the full DoMoveTo pipeline with payment, limited to the unit's
                // move range, so MovedThisTurnSpell and stomping still apply.
                DoMoveTo(moveMax, true, null, false, mMoveRange.Value, false);
            }
            finally
            {
                mSimWorld.SubStepManager.Pop();
            }

            return true;
        }
    }
}
