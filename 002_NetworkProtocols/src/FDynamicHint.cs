using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using TangoSim;
using UnityEngine;

/// <summary>
/// Base tutorial hint: Evaluate decides whether to queue it, Validate rechecks it when queued or
/// shown, and a per-player pop counter stored by name can suppress it.
/// </summary>
[AddComponentMenu("")]
public class FDynamicHint
{
    protected const int cDefaultRoundsNeeded = 3;

    protected FDynamicHintManager.HintLevel mHintLevel;
    protected bool mOnStage;
    protected bool mOnlyShowOnce;   
    protected bool mIgnoreHintBandwidthCheck;

    protected string mDebugLog = string.Empty;

    protected int mLastUpdateRound = -1;
    protected int mLastUpdateSimStep = -1;
    protected int mLastUpdateTurn = -1;
    protected int mLastViewSimStep = -1;
    protected int mQueuedSimStep = -1;
    protected FVisWorld mVisWorld;

    protected bool mDecrementPopCounterAlready = false;
    protected bool mFailedPopCounterCheckAlready = false;
    protected bool mPassedPopCounterCheckAlready = false;
    protected bool mPopedThisGame = false;

    /// <summary>
    /// Returns -1 when no player data is loaded; callers treat -1 as "no counter".
    /// </summary>
    protected int mPopCounter
    {
        get
        {
            if(FApp.PlayerData == null)
                return -1;   
            return FApp.PlayerData.GetDynamicHintPopCounter(Name);
        }
        set
        {
            if (FApp.PlayerData != null)
                FApp.PlayerData.SetDynamicHintPopCounter(Name, value, true);
        }
    }

    protected struct UnitInfo
    {
        public int ID;
        public int Hitpoints;
        public bool IsShielded;
        public UnitInfo(TangoSim.FSimUnit u)
        {
            ID = u.ID;
            Hitpoints = u.Hitpoints;
            IsShielded = u.IsShielded;
        }
    }

    public string Name
    {
        get;
        protected set;
    }

    // Should the actual hint itself be displayed now
    public bool OnStage
    {
        get { return mOnStage; }
        // Setting stage state also stamps the step, which Evaluate uses to block re-showing
        // once-only hints.
        set { mOnStage = value; mLastViewSimStep = mVisWorld.SimWorld.StepNumber; }
    }

    // Should this hint pop-up again if it met show conditions again within the same game 
    public bool OnlyShowOnce
    {
        get { return mOnlyShowOnce; }
    }    

    // How to localize the ClientAction that will be bound to the dynamic hint.
    public string ClientActionName
    {
        get;
        set;
    }

    public int QueuedSimStep
    {
        get { return mQueuedSimStep; }
    }

    public bool IgnoreHintBandwidthCheck
    {
        get { return mIgnoreHintBandwidthCheck; }
    }

    public bool PoppedThisGame
    {
        get { return mPopedThisGame; }
    }

    public FDynamicHintManager.HintLevel HintLevel
    {
        get { return mHintLevel; }
    }

    public bool IsInQueue
    {
        get
        {
            if(mVisWorld.PageVisWorld == null || mVisWorld.PageVisWorld.QueuedHints == null)
            {
                return false;
            }
            if(mVisWorld.PageVisWorld.QueuedHints.Find(h => h.Name == Name) == null)
            {
                return false;
            }
            return true;
        }        
    }

    public FDynamicHint(string name,string clientActionName, FVisWorld visWorld,bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
    {
        Name = name;
        mVisWorld = visWorld;
        ClientActionName = clientActionName;
        mOnlyShowOnce = onlyShowOnce;
        mIgnoreHintBandwidthCheck = ignoreHintBandwidthCheck;
        mHintLevel = hintLevel;
    }

    /// <summary>
    /// Cheap gatekeeping shared by all hints; subclasses call this first and add their own
    /// conditions.
    /// </summary>
    public virtual bool Evaluate()
    {
        // Make sure game is running and not paused (e.g., at either the endturn or round start popup)
        if (mVisWorld == null || mVisWorld.SimWorld == null)
        {
            return false;
        }

        //Make sure it is a real match 
        if ( mVisWorld.PageVisWorld != null && !mVisWorld.PageVisWorld.GameStarted)
        {
            return false;
        }

        // Don't bother evaluating it's already on-stage.
        if (mOnStage)
        {
            return false;
        }

        // Don't bother evaluating again if it should only show once and it already has.
        if (mOnlyShowOnce && mLastViewSimStep != -1)
        {
           return false;
        }

        // Don't bother evaluating if it's already in the queue.
        if (IsInQueue)
        {
            return false;
        }

        // Once the pop counter blocks this hint in a game, it is never evaluated again for that
        // game.
        if (mFailedPopCounterCheckAlready)
            return false;

        // If it has not been evaluated already this round, then return true to evaluate this game tick
        return true;
    }

    /// <summary>
    /// The pop counter is decremented at most once per instance; while it stays above zero the hint
    /// is blocked, so a counter of 3 shows the hint on the third game that reaches this point.
    /// </summary>
    public virtual bool Validate()
    {
        // If it's not on stage and hasn't been queued then we can't validate...obviously
        if (mQueuedSimStep == -1 && !mOnStage)
        {
            return false;
        }

        if (HintLevel != FDynamicHintManager.HintLevel.ShowImmediately && !mDecrementPopCounterAlready)
        {
            if (mPopCounter > -1)
                --mPopCounter;

            mDecrementPopCounterAlready = true;
        }

        // Once it passes, later calls skip the counter check, so a hint already allowed stays
        // allowed.
        if (HintLevel != FDynamicHintManager.HintLevel.ShowImmediately && mPopCounter > 0 && !mPassedPopCounterCheckAlready)
        {
            mFailedPopCounterCheckAlready = true;
            return false;
        }

        mPassedPopCounterCheckAlready = true;

        // Hint was valid!
        return true;
    }

    public bool ShouldDismiss()
    {
        // Dismiss if the game is over        
        if(FApp.VisWorld.GameOver)
        {
            return true;
        }
        
        // Ask others where we shall dismiss
        bool dismissIt = FApp.PageVisWorld.DismissDynamicDialog;
        if(!dismissIt)
        {
            return false;
        }
        return true;
    }

    public virtual void Clear()
    {        
        // Clear the debug string
        mDebugLog = string.Empty;
    }

    public virtual string GetLocHintTitle()
    {
        // Use hint title provided by hint if there's one defined
        string title = FLoc.GetString("DynamicHint." + Name + ".Title", false);
        if (!string.IsNullOrEmpty(title))
        {
            return title;
        }

        // Use Headmaster as default character name
        return FLoc.GetString("FTUE.Headmaster", false);
    }

    public virtual string GetLocHintMessage()
    {
        string desc = FLoc.GetString("DynamicHint." + Name + ".Desc", false);
        return desc;
    }

    public virtual string GetRecipientAvatar()
    {
        return FPageBlade.cTeachAvatar + ".png";
    }

    /// <summary>
    /// Stamps round, step and turn so subclasses can skip repeated work and treat validation in the
    /// same step as still true.
    /// </summary>
    public void IncrementUpdateCounts()
    {
        mLastUpdateRound = mVisWorld.RoundCount;
        mLastUpdateSimStep = mVisWorld.SimWorld.StepNumber;
        mLastUpdateTurn = mVisWorld.SimWorld.TurnCount;
    }

    public void DumpDebugLog()
    {
    }

    public void NotifyHintGetsQueued()
    {
        mQueuedSimStep = mVisWorld.SimWorld.StepNumber;
    }

    public void NotifyHintGetsDequeued()
    {
        mQueuedSimStep = -1;
    }

    public virtual void NotifyFailedToQueue()
    {
        // Clear all debug info
        mDebugLog = string.Empty;
    }

    public void ClearDebugLog()
    {
        mDebugLog = string.Empty;
    }
}

public class FDynamicHint_ManaCappedHasUnit : FDynamicHint
{
    protected int mCappedRoundCount;

    public FDynamicHint_ManaCappedHasUnit(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name,clientActionName, visWorld,onlyShowOnce,ignoreHintBandwidthCheck,hintLevel)
    {
    }

    /// <summary>
    /// Fires when the player has sat at the mana cap with a playable unit card at the start of
    /// three consecutive own turns.
    /// </summary>
    public override bool Evaluate()
    {    
        // Baseclass validity            
        if (!base.Evaluate())
        {
            return false;
        }

        // Are we in a new turn?
        if (mVisWorld.SimWorld.TurnCount == mLastUpdateTurn)
        {
            return false;
        }

        // Make sure it's control player's turn
        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }
               
        // Is control player Mana capped?
        if (mVisWorld.ControlPlayer.Mana < mVisWorld.ControlPlayer.ManaCap.Value)
        {
            return false;
        }

        // See if can play a unit
        FSimCard firstPlayableUnit = null;
        IEnumerable<FSimCard> unitCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("SummonCard") && !c.ProtoCard.IsTag("BuildingCard"));  

        firstPlayableUnit = unitCards.FirstOrDefault(h => mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, h, mVisWorld.SimWorld, false,true,true));

        // Keep count how long player is stuck
        if (firstPlayableUnit != null)
        {
            mCappedRoundCount++;
            mDebugLog += "Round count " + mCappedRoundCount + "-> Can Play Card '" + firstPlayableUnit.ProtoCardName + "' at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        }
        else
        {
            // Player has other choices, clear out to reset for next time
            mCappedRoundCount = 0;
            mDebugLog = string.Empty;

            return false;
        }
            
        // Make sure player is stuck for a couple of rounds in a row
        if(mCappedRoundCount < cDefaultRoundsNeeded)        
        {
            return false;
        }

        return true;
    }

    public override bool Validate()
    {
        if(!base.Validate())
        {
            return false;
       }

        // It' valid still when we are at the same simstep, okay we can come back to it now
        if(mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
            return true;
        }
       
        // Make sure player's 'card-play' status is still not capped
        if (mVisWorld.ControlPlayer.Mana < mVisWorld.ControlPlayer.ManaCap.Value)
        {
            mDebugLog += "Not valid due to Player.Mana < ManaCap at step:" + mVisWorld.SimWorld.StepNumber;
            return false;            
        }
        
        return true;
    }

    public override void Clear()
    {
        base.Clear();     
        mCappedRoundCount = 0;   
    }

    /// <summary>
    /// Intentionally keeps the capped streak when queueing fails, unlike the base which clears the
    /// log.
    /// </summary>
    public override void NotifyFailedToQueue()
    {
    }
}

// Check to see if player is pop capped, then tries to summon a creature
public class FDynamicHint_PopCappedTriesSummon : FDynamicHint
{
    protected bool mPopCapped;

    public FDynamicHint_PopCappedTriesSummon(string name,string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        :base(name, clientActionName, visWorld,onlyShowOnce,ignoreHintBandwidthCheck,hintLevel)
    {
    }

    /// <summary>
    /// Armed externally through TriggerHint when a summon is tried at the pop cap; Clear and failed
    /// queueing disarm it.
    /// </summary>
    public override bool Evaluate()
    {
        // Baseclass validity
        if (!base.Evaluate())
        {
            return false;
        }
        if(!mPopCapped)
        {
            return false;
        }

        mDebugLog += "Attempt to summon when pop capped at step:" + mVisWorld.SimWorld.StepNumber;

        return true;
    }

    public override bool Validate()
    {       
        // Baseclass validity
        if (!base.Validate())
        {
            return false;
        }

        // Make sure PopCap is still hit...we don't care about strict and stuff            
        IEnumerable<FSimUnit> heroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero"));
        int totalNumHeroes = heroes.Count();
        
        if (totalNumHeroes < mVisWorld.ControlPlayer.PopCap.Value)
        {
            mDebugLog += "Not valid due to NumHeroesInPlay < PopCap at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public override string GetLocHintMessage()
    {
        // Format string to display information for this hint.
        string message = FLoc.Format("DynamicHint." + Name + ".Desc" , mVisWorld.ControlPlayer.PopCap.Value);
        return message;
    }

    public override void Clear()
    {
        base.Clear();

        // The state that it would evaluate is true in queue, but NotifyGetQueued is not always be called for
        // the hint could be not queued even though it evaluted to true previously. If we do not clear mPopCapped immediately
        //,the hint might pop up again next round, as the state can not be reset to not pop cap, and it can be popped up 
        // immediately once no other hints pop up
        mPopCapped = false;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mPopCapped = false;
    }

    public bool TriggerHint()
    {
        mPopCapped = true;
        return true;
    }
}
public class FDynamicHint_AttackCrystals : FDynamicHint
{
    protected List<UnitInfo> mEnemyCrystalsPlayerCouldAttack = new List<UnitInfo>();

    public FDynamicHint_AttackCrystals(string name,string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name,clientActionName, visWorld,onlyShowOnce,ignoreHintBandwidthCheck,hintLevel)
    {
    }

    /// <summary>
    /// Records crystals a hero could hit during the player's turn; on the enemy's turn, if none of
    /// those lost HP or shielding, the player missed the chance.
    /// </summary>
    public override bool Evaluate()
    {
        // Baseclass validity
        if (!base.Evaluate())
        {
            return false;
        }

        if(mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
            return false;
        }

        // Should bail if it's not a solo game (which is either playervsplayer OR a player in practice)
        if(!mVisWorld.SimWorld.IsPlayerVsPlayerGame() && FApp.HUD.PageSolo != null && !FApp.HUD.PageSolo.IsInPracticeGame)
        {
            return false;
        }
        
        // Only validate at player's round
        if (mVisWorld.IsControlPlayersTurn())
        {           
            UpdateCouldAttackList();
        }
        else // It's enemy player's turn
        {
            if (mEnemyCrystalsPlayerCouldAttack.Count > 0)
            {
                // Check if enemy crystal was damaged..if so then we're good
                bool hasCrystalLostHP = HasEnemyCrystalLostHP();
                if (!hasCrystalLostHP)
                {
                    // Player make a mistake -> evaluate true
                    mDebugLog += "Player could but didn't attack PlayerCrystal at their round at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                    return true;
                }
                else
                {
                    // Not valid..player did attack
                    Clear();
                }
            }
        }

        return false;
    }

    public override bool Validate()
    {
        // Baseclass validity
        if (!base.Validate())
        {
            return false;
        }

        // Okay, we evaluted to true..the hint should still stay valid at the same simstep
        if(mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
            return true;
        }

        if (mVisWorld.IsControlPlayersTurn())
        {
            bool hasCrystalLostHP = HasEnemyCrystalLostHP();
            if (hasCrystalLostHP)
            {
                // There exist enemy crystal lost hp...we can not attack again so we do not have any
                mDebugLog += "Not valid due to PlayerCrytstal got damaged at step:" + mVisWorld.SimWorld.StepNumber;
                return false;
            }
            // Keeps updating the list, if it got KO'd before player's turn, then cleared too
            UpdateCouldAttackList();
        }
        else        
        {
            UpdateListStatus();
        }

        return true;
    }

    /// <summary>
    /// True if any recorded crystal lost HP, lost its shield or vanished; records are refreshed to
    /// the current state as a side effect.
    /// </summary>
    protected bool HasEnemyCrystalLostHP()
    {
        // see if there's still enemy crystal exists , and see if it lost hitpoints
        // Find missing crystals

        // Assume the missing list is not empty if we are good here
        List<FSimUnit> crystals = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Crystal")).ToList();

        // Consider the case on plane enemy we could under AOE into a wide  case and no enemy at first
        // crystals.Count could not be 1 to 1 to mEnemyCrystalsPlayerCouldAttack

        bool hasCrystalIDInList = false;
        bool hasCrystalChange = false;
        for(int i = 0; i < mEnemyCrystalsPlayerCouldAttack.Count; ++i)
        {
            // Make sure the crystal still sits on the board
            bool sameIDButNotSameCrystal = false;
            foreach(FSimUnit c in crystals)
            {
                // The first one is the old record list, the second one is from simworld
                if (mEnemyCrystalsPlayerCouldAttack[i].ID == c.ID)
                {
                    sameIDButNotSameCrystal = true;
                    // A Crystal Dropped HP or got shielded
                    if (mEnemyCrystalsPlayerCouldAttack[i].Hitpoints > c.Hitpoints ||
                        (mEnemyCrystalsPlayerCouldAttack[i].IsShielded && !c.IsShielded))                        
                    {
                        hasCrystalChange = true;
                    }
                    
                    // Update the Attack Map to reflectthe newest status anyway
                    mEnemyCrystalsPlayerCouldAttack[i] = new UnitInfo(c);

                    break;
                }
            }

            if(!sameIDButNotSameCrystal)
            {
                // Could not find a same id, we do not know the legect
                // 1 crystal Down? or 2 crystal down...
                hasCrystalChange = true;
            }
        }

        if(!hasCrystalChange)
        {
            return false;
        }

        return true;
    }

    protected void UpdateCouldAttackList()
    {
        List<FSimUnit> heroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO).ToList();
        List<FSimUnit> crystals = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Crystal")).ToList();

        // Determine if there's any hero can attack any crystal, if so then hint evaluates true, do not evaluate attack yet                
        foreach (FSimUnit h in heroes)
        {
            foreach (FSimUnit c in crystals)
            {
                // See if hero can attack enemy crystal                        
                string debug = string.Empty;
                FSimSpell fs = h.FindSpell(h.Position, c, c.Position, true, out debug);
                if (fs != null)
                {
                    // Make sure does not already exit in the record
                    bool exist = !mEnemyCrystalsPlayerCouldAttack.Where(ec => ec.ID == c.ID).FirstOrDefault().Equals(default(UnitInfo));

                    if (!exist)
                    {
                        mEnemyCrystalsPlayerCouldAttack.Add(new UnitInfo(c));
                        // Debugging purposes, can show the record
                        mDebugLog += "Hero '" + h.ProtoUnit.Name + "' can attack '" + c.ProtoUnit.Name + "' with '" + debug + "' at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                    }
                }
            }
        }    
    }

    protected void UpdateListStatus()
    {
        List<FSimUnit> crystals = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Crystal")).ToList();

        for (int i = 0; i < mEnemyCrystalsPlayerCouldAttack.Count; ++i)
        {
            // Make sure the crystal still sits on the board
            foreach (FSimUnit c in crystals)
            {
                // The first one is the old record list, the second one is from simworld
                if (mEnemyCrystalsPlayerCouldAttack[i].ID == c.ID)
                {
                    // Update the Attack Map to reflectthe newest status anyway
                    mEnemyCrystalsPlayerCouldAttack[i] = new UnitInfo(c);
                }
            }
        }
    }

    public override void Clear()
    {
        base.Clear();
        mEnemyCrystalsPlayerCouldAttack.Clear();
        mEnemyCrystalsPlayerCouldAttack = new List<UnitInfo>();
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mEnemyCrystalsPlayerCouldAttack.Clear();
        mEnemyCrystalsPlayerCouldAttack = new List<UnitInfo>();
     }
}
public class FDynamicHint_ReviveHero : FDynamicHint
{
    public FDynamicHint_ReviveHero(string name,string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name,clientActionName,visWorld,onlyShowOnce,ignoreHintBandwidthCheck,hintLevel)
    {
    }

    protected FSimCard mReviveCard
    {
        get 
        {
            // 20 is Scroll of Ages; 21 is Memory Crystal
            return mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard != null && (c.ProtoCard.DBID == 20 || c.ProtoCard.DBID == 21)).FirstOrDefault(); 
        }
    }


    public override bool Evaluate()
    {
        // Baseclass validity
        if (!base.Evaluate())
        {
            return false;
        }

        if(!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        //Find the playable Revive card
        if (mReviveCard != null && mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, mReviveCard, mVisWorld.SimWorld, false, true, true))
        {
            mDebugLog += "Player can play '" + mReviveCard.ProtoCardName + "' at step:" + mVisWorld.SimWorld.StepNumber;
            return true;
        }

        return false;
    }

    public override bool Validate()
    {
        // Baseclass validity
        if (!base.Validate())
        {
            return false;
        }

        // It's not yet in the new round, so keep it before they selected!
        if(mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
             return true;
        }

        // We are at a different simstop so revive avail should still exist so we do not need repeat the check
        if (mReviveCard == null)
        {
            mDebugLog += "Not valid due to no ReviveCard in hand at step:" + mVisWorld.SimWorld.StepNumber;
            return false; 
        }

        // Find KO'd hero
        List<FSimUnit> kodHeroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsKO).ToList();
        if(kodHeroes.Count == 0)
        {
            mDebugLog += "Not valid due to no KO'd hero exists on the board at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public override string GetLocHintMessage()
    {
        // May not be the first one with KO, we have many heroes
        // We should just check if any hero is KO
        FSimUnit firstKOHero = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsKO).FirstOrDefault();
        string desc = string.Empty;

        //May not be the first one with  a revive spell. We should just find a card has a revive spell...if there be one,
        // Calidus we have multiple played in a row...Dammit        
        string firstKOHeroName = firstKOHero == null ? string.Empty : FLoc.GetString("ProtoCard.VisibleName.Summon" + firstKOHero.ProtoUnit.Name, false);        
        string cardName = mReviveCard == null ? string.Empty : FLocUtil.VisibleName(mReviveCard.ProtoCard);

        // Only when we find the first KOHero name and If we got, then we format the multiple name reviving tutorial
        if(!string.IsNullOrEmpty(firstKOHeroName) && !string.IsNullOrEmpty(cardName))
        {
            desc = FLoc.Format("DynamicHint.ReviveHero.DescAlt" , cardName , firstKOHeroName);
        }
        else
        {
            desc = base.GetLocHintMessage();
        }
    
        return desc;
    }
}
public class FDynamicHint_Discard : FDynamicHint
{
    public FDynamicHint_Discard(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        :base(name, clientActionName, visWorld,onlyShowOnce,ignoreHintBandwidthCheck,hintLevel)
    {
    }

    public override bool Evaluate()
    {
        // Baseclass validity
        if (!base.Evaluate())
        {
            return false;
        }

        // Make sure it's control player's turn
        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        // Have enough Mana, at least 5         
        bool hasEnoughMana = mVisWorld.ControlPlayer.Mana >= 5;
        if (!hasEnoughMana)
        {
            return false;
        }

        // Before looping to figure out if any card meet requirements to discard...save time if it's false 
        foreach (FSimCard c in mVisWorld.ControlPlayer.Piles.Hand)
        {
            // We are still capped, no good
            if (mVisWorld.ControlPlayer.CanPlayCardAnywhere(FRandom.Generic, c, mVisWorld.SimWorld, false, true, true))
            {
                return false;
            }
        }

        // An empty hand would pass the playability loop above vacuously, so it is rejected here.
        if(mVisWorld.ControlPlayer.Piles.Hand.Count == 0)
        {
            return false;
        }
        
        // Player is allowed to discard this turn
        if(!mVisWorld.ControlPlayer.Piles.CanDiscard())
        {
            return false;
        }
       
        // Only if we have available card to draw, we do the hint
        if(mVisWorld.ControlPlayer.Piles.DrawPile.Count == 0)
        {
            return false;
        }

        mDebugLog += "Player has Mana and can discard, but no cards to play at step:" + mVisWorld.SimWorld.StepNumber;
        return true;
    }

    public override bool Validate()
    {
        // Baseclass validity
        if (!base.Validate())
        {
            return false;
        }

        // Outside the player's turn the hint stays valid without rechecking the discard state.
        if(!mVisWorld.IsControlPlayersTurn())
        {
            return true;
        }

        // Make sure at this simstep we can still discard
        if (!mVisWorld.ControlPlayer.Piles.CanDiscard())
        {
            mDebugLog += "Not valid due to can not discard at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }
        
        // Double check no card is out of power issue
        if(mVisWorld.ControlPlayer.Piles.DrawPile.Count == 0)
        {
            mDebugLog += "Not valid due to player are out of cards in current pile at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }
}
