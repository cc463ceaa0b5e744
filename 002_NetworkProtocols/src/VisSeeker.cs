/*
 * Moves a game object from a start point to a target point over TravelTime, after an optional
 * DelayTime. It moves either in a straight line between waypoints or given positions, or along a
 * named spline path. SetProperty stores configuration parsed from strings. Start reads it, settles
 * the endpoints and decides whether motion is valid. Update then drives the timed phases: hold,
 * travel, optional coasting and finish. While travelling, it can spawn an impact effect on each
 * newly entered tile that holds a unit, and at the end it destroys this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisSeeker : VisBehaviour
{
    public float TravelTime = 1f;
    public string StartWP;
    public string TargetWP;
    public float DelayTime;
    public bool InitialPosOnly;
    public bool OrientWithVelocity;
    public float KeepGoingTime;
    public string HitUnitFX = string.Empty;                 //Impact prefab to play when hitting a unit with a projectile
    public string Path = string.Empty;                     //Set if the seeker will follow a logical path instead of a linear seek
    public Vector3 ConstantOffset = Vector3.zero;           //Offset added to every position the seeker is moved to
    public Vector3 Rotation = Vector3.zero;                 //This is the rotation of the object, represented in euler angles
    private bool UsingPath;                                 //True if using a path file, false if using a linear seek
    private FVisPathDB.FPath PathToFollow;                  //If using a path file, this is how the path is stored.

    /// <summary>
    /// Set when the Rotation property is given, so Start applies the constant rotation once.
    /// </summary>
    private bool mRotationSet;
    private Quaternion mConstantRotation;
    /// <summary>
    /// Waypoints resolved by SetProperty. If InitialPosOnly is false and no input position
    /// overrides them, their live positions are followed each frame.
    /// </summary>
    protected FVisPositionDB.FPos mTarget;
    protected FVisPositionDB.FPos mStart;
    protected float mStartTime;
    protected Transform mTransform;
    protected Vector3 mTargetInitialPos = Vector3.zero;
    protected Vector3 mStartInitialPos = Vector3.zero;
    protected Vector3 mInputTargetPos = Vector3.zero;
    protected Vector3 mInputStartPos = Vector3.zero;
    /// <summary>
    /// Set only when StartPos or TargetPos parsed successfully; these positions take precedence
    /// over waypoints.
    /// </summary>
    protected bool mUsingInputTargetPos;
    protected bool mUsingInputStartPos;
    private Vector3 mLastVelocity = Vector3.zero;
    private Vector3 mLastPosition = Vector3.zero;
    /// <summary>
    /// Tiles already passed during travel, so that each tile triggers the unit check at most once.
    /// </summary>
    private List<FPoint2> mHitTiles = new List<FPoint2>();
    private bool mInitTilesOnce = true;
    private bool mCalculateImpactFX;

    private Vector3 mInitialScale = Vector3.one;

    /// <summary>
    /// True only when Start found both a start and a target. Otherwise Update does nothing.
    /// </summary>
    protected bool ValidPositions;

    public virtual void Start()
    {
        mStartTime = Time.time;
        mTransform = transform;

        bool hasStart = false;
        bool hasTarget = false;

        if(mStart != null)
        {
            mStartInitialPos = mStart.Position;
            hasStart = true;
        }

        if(mTarget != null)
        {
            mTargetInitialPos = mTarget.Position;
            hasTarget = true;
        }

        // Input positions are checked after the waypoints, so they override them.
        if(mUsingInputStartPos)
        {
            mStartInitialPos = mInputStartPos;
            hasStart = true;
        }

        if(mUsingInputTargetPos)
        {
            mTargetInitialPos = mInputTargetPos;
            hasTarget = true;
        }

        // A valid Path replaces both endpoints with the path's ends and forces InitialPosOnly.
        if (FCoreUtil.Valid(Path))
        {
            InitialPosOnly = true;
            PathToFollow = FApp.VisWorld.VisPathDB.TryGetPath(Path);

            // A path with a single point gets its start point added again, so it passes the
            // two-point check below.
            if (PathToFollow != null && PathToFollow.Positions.Count == 1)
            {
                PathToFollow.Positions.Add(PathToFollow.GetStartPoint());
            }

            if (PathToFollow != null && PathToFollow.Positions.Count >= 2)
            {
                mStartInitialPos = PathToFollow.GetStartPoint();
                mTargetInitialPos = PathToFollow.GetEndPoint();
                mLastPosition = mStartInitialPos;
                PathToFollow.InitSpline();
                UsingPath = true;
                hasStart = hasTarget = true;

                // Snaps the object to the path start and resets its particle systems and trails.
                if (mTransform != null)
                {
                    mTransform.position = ConstantOffset + GetStartPos();
                    mTransform.gameObject.ResetParticleSystemsAndTrailsRecursive();
                }
            }

            mInitialScale = mTransform.localScale;
        }

        if (hasStart && hasTarget)
        {
            ValidPositions = true;
        }

        // The initial facing points from the start toward the target.
        if (OrientWithVelocity)
            mTransform.rotation = Quaternion.LookRotation(mTargetInitialPos - mStartInitialPos);

        mCalculateImpactFX = FCoreUtil.Valid(HitUnitFX);

        mConstantRotation = Quaternion.Euler(Rotation);
        // The constant rotation is applied once here. Straight-line or path travel frames that
        // reorient multiply it in again on a freshly computed rotation, so it does not accumulate.
        if (mRotationSet)
        {
            mTransform.rotation = mTransform.rotation * mConstantRotation;
        }

    }

    public virtual void Update()
    {
        if (ValidPositions)
        {
            float timeSinceStart = Time.time - mStartTime;

            // With DelayTime 0.5 and TravelTime 2, the object holds at the start until 0.5s and
            // travels until 2.5s. It then coasts until 2.5s plus KeepGoingTime, and finishes after
            // that.
            if (timeSinceStart < DelayTime)
            {
                mTransform.position = ConstantOffset + GetStartPos();
                mLastPosition = mTransform.position - ConstantOffset;
            }
            else if (timeSinceStart < DelayTime + TravelTime)
            {
                // Fraction of travel from 0 to 1. For example, at 1.5s with DelayTime 0.5 and
                // TravelTime 2, lerp is 0.5.
                float lerp = (timeSinceStart - DelayTime) / TravelTime;

                if (!UsingPath)
                {
                    Vector3 startPos = GetStartPos();
                    Vector3 endPos = GetTargetPos();

                    mTransform.position = ConstantOffset + Vector3.Lerp(startPos, endPos, lerp);
                    // Velocity is kept for the coasting phase. Only straight-line travel sets it,
                    // so a path seeker stays still while coasting.
                    mLastVelocity = (endPos - startPos) / TravelTime;

                    if (OrientWithVelocity && !InitialPosOnly)
                    {
                        mTransform.rotation = Quaternion.LookRotation(endPos - startPos) * mConstantRotation;
                    }

                    mLastPosition = mTransform.position - ConstantOffset;
                }
                else
                {
                    Vector3 p = PathToFollow.GetPoint(lerp);

                    //Actually set position
                    mTransform.position = ConstantOffset + p;

                    if (OrientWithVelocity)
                    {
                        // Faces the direction moved since the last frame. A zero step keeps the
                        // previous rotation, because LookRotation needs a nonzero direction.
                        Vector3 newDir = p - mLastPosition;

                        if (newDir.sqrMagnitude > 0f)
                        {
                            mTransform.rotation = Quaternion.LookRotation(newDir, Vector3.up) * mConstantRotation;
                        }
                    }

                    mLastPosition = mTransform.position - ConstantOffset;
                    // The path scale multiplies the scale the object had at Start.
                    mTransform.localScale = Vector3.Scale(mInitialScale, PathToFollow.GetScale(lerp));
                }

                if (mCalculateImpactFX)
                {
                    // The tile under the seeker on its first travel frame is recorded without a
                    // unit check, so that tile never triggers an impact.
                    if (mInitTilesOnce)
                    {
                        mInitTilesOnce = false;

                        FPoint2 tile = FApp.VisWorld.GetTileFromWorldPosition(mTransform.position);

                        mHitTiles.Add(tile);
                    }

                    FPoint2 currTile = FApp.VisWorld.GetTileFromWorldPosition(mTransform.position);

                    if (!mHitTiles.Contains(currTile))
                    {
                        mHitTiles.Add(currTile);

                        //Check if there's a unit on the current tile

                        FVisUnit unit = FApp.VisWorld.GetUnitByTile(currTile);
                        
                        if(unit != null)
                        {
                            FImpactEffect effect = FImpactEffectManager.GetImpactEffect(HitUnitFX);

                            if (effect == null)
                            {
                                // If no effect is found for that name, the rest of this frame's
                                // Update is skipped.
                                return;
                            }

                            FVisUnit targetUnit = unit;

                            // TargetID identifies the thrown unit; the effect is spawned from it
                            // onto the unit on the entered tile.
                            FVisUnit thrownUnit = FApp.VisWorld.GetVisUnit(this.TargetID.ID);

                            if(targetUnit != null && thrownUnit != null)
                            {
                                effect.SpawnOnTarget(thrownUnit, targetUnit);
                            }
                        }
                    }
                }
            }
            else if (timeSinceStart < KeepGoingTime + DelayTime + TravelTime)
            {
                // Coasting continues along the last straight-line velocity.
                transform.position = transform.position + (mLastVelocity * Time.deltaTime);
            }
            else
            {
                // Only when there is no coasting does it snap to the exact target and apply the
                // final path scale.
                if (KeepGoingTime <= 0f)
                {
                    mTransform.position = ConstantOffset + GetTargetPos();

                    if(PathToFollow != null)
                    {
                        mTransform.localScale = Vector3.Scale(mInitialScale, PathToFollow.GetScale(1f));
                    }
                }

                // Destroys this component only; the game object itself remains.
                GameObject.Destroy(this);
                return;
            }
        }
    }

    /// <summary>
    /// Returns the fixed snapshot when InitialPosOnly is set or an input position is in use.
    /// Otherwise it returns the waypoint's current position; GetTargetPos follows the same rule.
    /// </summary>
    protected Vector3 GetStartPos()
    {
        if (InitialPosOnly || mUsingInputStartPos)
        {
            return mStartInitialPos;
        }
        else
        {
            return mStart.Position;
        }
    }

    protected Vector3 GetTargetPos()
    {
        if (InitialPosOnly || mUsingInputTargetPos)
        {
            return mTargetInitialPos;
        }
        else
        {
            return mTarget.Position;
        }
    }

    public override bool SetProperty(string propName, string value)
    {
        bool handled = false;

        if (propName == "StartWP")
        {
            StartWP = value;
            // Looks up the waypoint and moves the object there at once, before Start runs.
            mStart = FApp.VisWorld.VisPositionDB.TryGetPosition(StartWP);

            if (mStart != null)
            {
                //Move this object to the start position
                transform.position = mStart.Position;
            }

            handled = true;
        }
        else if (propName == "TargetWP")
        {
            TargetWP = value;
            mTarget = FApp.VisWorld.VisPositionDB.TryGetPosition(TargetWP);

            handled = true;
        }
        else if (propName == "StartPos")
        {
            Vector3 pos;
            // A parse failure leaves the input position unused but still reports the property as
            // handled.
            if (TagExecuteHelper.ParseTileOrWorldPosition(value, out pos))
            {
                mInputStartPos = pos;
                mUsingInputStartPos = true;
            }

            handled = true;
        }
        else if (propName == "TargetPos")
        {
            Vector3 pos;
            if (TagExecuteHelper.ParseTileOrWorldPosition(value, out pos))
            {
                mInputTargetPos = pos;
                mUsingInputTargetPos = true;
            }

            handled = true;
        }
        else if (propName == "TravelTime")
        {
            FParse.TryParseFloat(value, out TravelTime, 1f);
            handled = true;
        }
        else if (propName == "DelayTime")
        {
            FParse.TryParseFloat(value, out DelayTime, 0f);
            handled = true;
        }
        else if (propName == "InitialPosOnly")
        {
            // bool.TryParse sets the field to false when the text doesn't parse.
            bool.TryParse(value, out InitialPosOnly);
            handled = true;
        }
        else if (propName == "OrientWithVelocity")
        {
            bool.TryParse(value, out OrientWithVelocity);
            handled = true;
        }
        else if (propName == "KeepGoingTime")
        {
            FParse.TryParseFloat(value, out KeepGoingTime, 0f);
            handled = true;
        }
        else if (propName == "HitUnitFX")
        {
            HitUnitFX = value;
            handled = true;
        }
        else if (propName == "ConstantOffset")
        {
            FParseUnityTypes.TryParseVector3(value, out ConstantOffset, Vector3.zero);
            handled = true;
        }
        else if (propName == "Rotation")
        {
            FParseUnityTypes.TryParseVector3(value, out Rotation, Vector3.zero);
            // Marks Rotation as given, so Start applies it once.
            mRotationSet = true;
            handled = true;
        }
        else if (propName == "Path")
        {
            Path = value;
            handled = true;
        }
        else
        {
            // Unknown names go to the base class, whose result says whether the property was
            // handled.
            handled = base.SetProperty(propName, value);
        }

        return handled;
    }
}
