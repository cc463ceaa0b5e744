/*
 * Plays a unit's appearance when it is created, by one of two paths chosen in the constructor:
 * units with a Summon animation play it, and all others are dropped in by code. Both paths keep
 * the unit hidden for mDelaySummonTime seconds, then show it on a front camera layer until an end
 * time computed at that moment, and then restore the layer. The first OnUpdate also spawns a
 * render blocker at the unit, which the code path or ActionFinished destroys. ActionFinished sends
 * the UnitSummoned events at most once.
 */
using TangoMeta;
using UnityEngine;

/// <summary>
/// Summon: This action causes the unit to do a “summoning” effect.  This is usually what you see before you create a unit.
/// </summary>
public class FVisUnitActionSummon : FVisUnitAction
{
    /// <summary>
    /// Static and shared by every summon; each instance keeps its own end time in mActionSummonTime.
    /// </summary>
    protected static float mDelaySummonTime = 0.3f;
    /// <summary>
    /// Default end time copied into mActionSummonTime; both update paths overwrite it when the
    /// summon starts.
    /// </summary>
    protected static float mSummonTime = 0.5f;
    private float mActionSummonTime = mSummonTime;
    /// <summary>
    /// Static and shared: it divides the animation length and multiplies its play speed, so a value
    /// of 2 halves the animated summon.
    /// </summary>
    public static float mSummonAnimSpeedMult = 1.0f;
    private float mElapsedTime = 0f;
    private int mOldLayer;
    /// <summary>
    /// Set once in the constructor; it picks ArtAnimUpdate or ProgrammerUpdate for the life of the
    /// action.
    /// </summary>
    private bool mHasAnimatedSummon = false;
    private bool mUnitSummonStarted = false;
    private bool mIsBuilding = false;
    private bool mEndTagRecieved = false;
    private bool mEndEventSent = false;
    /// <summary>
    /// Render blocker instantiated on the first update and destroyed at the end of ProgrammerUpdate
    /// or in ActionFinished, whichever comes first.
    /// </summary>
    private GameObject mFromGroundBlocker = null;
    protected string mSummonAnimation = string.Empty;
    private float mElapsedFallingTime = 0f;
    /// <summary>
    /// Drop-in path: mInitialPos and mFinalPos are the start and end local positions of the fall.
    /// </summary>
    private Vector3 mFinalPos = Vector3.zero;
    private float mFallingTime = 0;
    private Vector3 mFinalScale = Vector3.one;
    private Vector3 mTopScale = Vector3.one;
    private Vector3 mInitialPos = Vector3.one;
    private bool mOnce = true;

    //Player Info
    private TangoSim.FSimID mSimPlayerID = TangoSim.FSimID.Invalid;
    public FVisUnitActionSummon(FVisUnit visUnit, string summonAnimation)
        : base(visUnit)
    {
        mHasAnimatedSummon = VisUnit.HasAnimation("Summon");

        mSummonAnimation = summonAnimation;
        
        //Keep track of the unit's player creator
        if (VisUnit != null && VisUnit.SimPlayer != null)
        {
            // Captured at construction so that ActionFinished can notify the creating player.
            mSimPlayerID = VisUnit.SimPlayer.SimID;
        }
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Summon: ID=" + ID);
    }

    public override bool OnUpdate(float deltaTime)
    {
        // Runs once, before either path: it reads the Building tag, which changes the drop-in
        // start offset, and spawns the blocker at the unit's position.
        if (mOnce)
        {
            mOnce = false;

            if (VisUnit.SimUnit != null && VisUnit.SimUnit.ProtoUnit != null)
            {
                mIsBuilding = VisUnit.SimUnit.ProtoUnit.IsTag("Building");
                GameObject renderBlocker = FAssetBundleManager.Get<GameObject>("Prefabs/System/RenderBlocker");
                mFromGroundBlocker = (GameObject)GameObject.Instantiate(renderBlocker, VisUnit.GO.transform.position, Quaternion.identity);
            }
            else
            {
				FLog.ErrorChannel("FVisUnitActionSummon", "Object has no SimUnit, or ProtoUnit");
            }
        }

        bool retVal = false;

        //Summons that have a Summon animation play it; all others use the programmatic drop-in.

        if (mHasAnimatedSummon)
        {
            retVal = ArtAnimUpdate(deltaTime);
        }
        else
        {
            retVal = ProgrammerUpdate(deltaTime);
        }
        
        return retVal;
    }

    //End Tag is intended to be the equivalent of DieDeathEnd tag, as counter-part of Begin Tag here.

    public override bool HandleEndTag()
    {
        // Only the animated path reacts to the end tag, which lets ArtAnimUpdate finish before its
        // computed end time.
        if (mHasAnimatedSummon)
        {
            mEndTagRecieved = true;
        }

        return base.HandleEndTag();
    }

    private bool ArtAnimUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        // The unit stays inactive through the initial delay of mDelaySummonTime seconds.
        if (IsFirstUpdate)
        {   
            mElapsedTime = 0f;
            mUnitSummonStarted = false;
            IsFirstUpdate = false;

            if (VisUnit.GO != null)
            {
                VisUnit.GO.SetActive(false);
            }
        }

        mElapsedTime += deltaTime;

        if (mElapsedTime < mDelaySummonTime)
        {
            return true;
        }
        else
        {
            if (!mUnitSummonStarted)
            {
                mUnitSummonStarted = true;

                if (VisUnit.GO != null)
                {
                    VisUnit.GO.SetActive(true);
                }

                float summonLength;

                // Duration comes from the first of Drop01, Summon01 and Birth01 with a non-zero
                // length, or else 3 s. For example, with no Drop01 and a 1.5 s Summon01 at
                // multiplier 1, the end time is 0.3 + 1.5 = 1.8 s.
                summonLength = VisUnit.GetAnimLength("Drop01");

                if (summonLength == 0.0f)
                {
                    summonLength = VisUnit.GetAnimLength("Summon01");
                }
                if (summonLength == 0.0f)
                {
                    summonLength = VisUnit.GetAnimLength("Birth01");
                }
                if (summonLength == 0.0f)
                {
                    summonLength = 3f;
                }

                mActionSummonTime = mDelaySummonTime + (summonLength * (1.0f / mSummonAnimSpeedMult));

                if (VisUnit.GO != null)
                {
                    mOldLayer = VisUnit.GO.layer;
                }
                // The unit is drawn on the in-front layer during the summon; mOldLayer is restored
                // when it ends.
                VisUnit.GO.SetLayerRecursive(FApp.VisWorld.InfrontAndWorldCameraLayerID);
                VisUnit.FaceDefaultDirection(0f);

                mInitialPos = new Vector3(VisUnit.GO.transform.localPosition.x, VisUnit.GO.transform.localPosition.y, VisUnit.GO.transform.localPosition.z);

                if (VisUnit.GO != null)
                {
                    VisUnit.GO.transform.localPosition = mInitialPos;
                }

                int animTypeId = -1;

                // An empty mSummonAnimation falls back to the Summon animation type.
                if (string.IsNullOrEmpty(mSummonAnimation))
                {
                    animTypeId = FAnimDefManager.GetAnimTypeID("Summon");
                }
                else
                {
                    animTypeId = FAnimDefManager.GetAnimTypeID(mSummonAnimation);
                }

                VisUnit.PlayAnim(animTypeId, FApp.VisWorld.GameSpeed * mSummonAnimSpeedMult, ID, false, -1.0f);

                VisUnit.HideUIElements = true;
            }

            if (mUnitSummonStarted)
            {
                // Ends on whichever comes first, the computed end time or a received end tag, and
                // restores the UI, the layer and Idle.
                if (mElapsedTime > mActionSummonTime || mEndTagRecieved == true)
                {
                    VisUnit.HideUIElements = false;

                    if (VisUnit.GO != null)
                    {
                        VisUnit.GO.SetLayerRecursive(mOldLayer);
                    }
                    VisUnit.PlayAnim("Idle", FApp.VisWorld.GameSpeed, ID, true, -1.0f);

                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Drop-in path: after the delay, the unit scales up from 0.1 and falls from above into its
    /// original local position over a fixed 0.6 s.
    /// </summary>
    private bool ProgrammerUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        // Without a GameObject the drop-in cannot run, so the action ends.
        if (VisUnit == null || VisUnit.GO == null)
        {
            return false;
        }

        if (IsFirstUpdate)
        {
            mElapsedTime = 0f;
            mUnitSummonStarted = false;
            IsFirstUpdate = false;

            VisUnit.GO.SetActive(false);
        }

        mElapsedTime += deltaTime;

        if (mElapsedTime < mDelaySummonTime)
        {
            return true;
        }
        else
        {
            if (!mUnitSummonStarted)
            {
                mUnitSummonStarted = true;

                VisUnit.GO.SetActive(true);

                // Fixed timing: with the default delay the end time is 0.3 + 0.6 = 0.9 s, and the
                // fall lasts 0.6*0.6 = 0.36 s.
                float newSummonTime = 0.6f;
                float newFallingTime = newSummonTime * 0.6f;

                mActionSummonTime = mDelaySummonTime + newSummonTime;
                mFallingTime = newFallingTime;

                
                mOldLayer = VisUnit.GO.layer;
                VisUnit.GO.SetLayerRecursive(FApp.VisWorld.InfrontOfUICameraLayerID);


                VisUnit.FaceDefaultDirection(0f);
                VisUnit.PlayAnim("Idle", FApp.VisWorld.GameSpeed, ID, true, -1.0f);


                mFinalScale = new Vector3(VisUnit.GO.transform.localScale.x, VisUnit.GO.transform.localScale.y, VisUnit.GO.transform.localScale.z);

                VisUnit.GO.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

                float topScale = 1.2f;

                mTopScale = new Vector3(mFinalScale.x * topScale, mFinalScale.y * topScale, mFinalScale.z * topScale);

                // Scale goes from 0.1 to the saved final scale over a quarter of the end time,
                // which is 0.225 s with the defaults.
                VisUnit.GO.transform.scaleTo(mActionSummonTime*0.25f, mFinalScale, false);
                
                Vector3 bottomPos = new Vector3(VisUnit.GO.transform.localPosition.x, VisUnit.GO.transform.localPosition.y, VisUnit.GO.transform.localPosition.z);
                
                // Units start 1 up and 1 along local z from their resting spot; buildings start
                // only 1 along z.
                Vector3 topPos = bottomPos + new Vector3(0f, 1f, 1f);

                if (mIsBuilding)
                {
                    topPos = bottomPos + new Vector3(0f, 0f, 1f);
                }

                mFinalPos = bottomPos;
                mInitialPos = topPos;

                VisUnit.GO.transform.localPosition = topPos;

                mElapsedFallingTime = 0f;
            }

            if (mUnitSummonStarted)
            {
                // y follows t squared, so the drop speeds up toward the ground, while z moves
                // linearly. For example, at 0.18 s t is 0.5, so y has covered a quarter of its
                // drop and z half of its move.
                if (mElapsedFallingTime <= mFallingTime)
                {
                    mElapsedFallingTime += deltaTime;
                    float t = mElapsedFallingTime / mFallingTime;

                    t = Mathf.Min(1.0f, t);

                    Vector3 newPos = mInitialPos;

                    //ease out
                    newPos.y = mInitialPos.y + (t * t) * (mFinalPos.y - mInitialPos.y);
                    newPos.z = mInitialPos.z + (t) * (mFinalPos.z - mInitialPos.z);

                    VisUnit.GO.transform.localPosition = newPos;
                }
                else
                {
                    // Once the fall is over, scale and position are pinned to their final values
                    // every frame.
                    VisUnit.GO.transform.localScale = mFinalScale;
                    VisUnit.GO.transform.localPosition = mFinalPos;
                }

                // End time reached: restore the UI, scale, layer and position, and remove the
                // blocker.
                if (mElapsedTime > mActionSummonTime)
                {
                    VisUnit.HideUIElements = false;

                    VisUnit.GO.transform.localScale = mFinalScale;

                    VisUnit.GO.SetLayerRecursive(mOldLayer);

                    VisUnit.GO.transform.localPosition = mFinalPos;


                    //Destoy the renderBlocker barrier for units coming up from ground
                    if (mFromGroundBlocker != null)
                    {
                        GameObject.Destroy(mFromGroundBlocker);
                        mFromGroundBlocker = null;
                    }

                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// mEndEventSent limits the events to one sending; they go to the unit, to its creating player
    /// when known, and to the invalid ID with the extra flag set. The blocker is removed here too,
    /// and this is the only place it is destroyed on the animated path.
    /// </summary>
    public override void ActionFinished()
    {
        if (VisUnit != null && !mEndEventSent)
        {
            mEndEventSent = true;
            FApp.VisWorld.NotifyEvent(VisUnit.SimID, "UnitSummoned");

			//Notify the player when a player summons a unit:
            if (mSimPlayerID != TangoSim.FSimID.Invalid)
            {
                FApp.VisWorld.NotifyEvent(mSimPlayerID, "UnitSummoned");
            }

			//Notify the world any time a unit is summoned (The UI-Movie listens for this)
			FApp.VisWorld.NotifyEvent(TangoSim.FSimID.Invalid, "UnitSummoned", true);
        }

        //Destoy the renderBlocker barrier for units coming up from ground
        if (mFromGroundBlocker != null)
        {
            GameObject.Destroy(mFromGroundBlocker);
            mFromGroundBlocker = null;
        }

        base.ActionFinished();
    }
}
