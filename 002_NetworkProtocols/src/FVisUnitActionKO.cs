/*
 * Plays a unit's knockout. The constructor chooses the death animation and faces the default
 * direction, and the first OnUpdate shows optional flyoff damage and KO text, zeroes hitpoints,
 * marks the unit KO, starts the animation and allows an early exit. The action stays in KO until a
 * loop or end tag sets Done; the next update then sends Event.KOFinished once and ends the action.
 */
using System;
using UnityEngine;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

public class FVisUnitActionKO : FVisUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        KO,
        Done,
    }

    protected States mState = States.None;

    protected string mAnimationName = "Death";
    protected float mTimer = 0.0f;
    protected FVisUnit mKillingToolUnit = null;

    public FVisUnitActionKO(FVisUnit visUnit, string animationName) : base(visUnit)
    {
        // A null or empty name keeps the default "Death".
        if (!string.IsNullOrEmpty(animationName))
        {
            mAnimationName = animationName;
        }

        // Starts at 0; a caller sets it after construction and before the first update to get a
        // damage flyoff.
        FlyoffDamage = 0;

        visUnit.FaceDefaultDirection(0.2f);
    }

    public int FlyoffDamage { get; set; }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "KO: ID=" + ID + ", State=" + mState);
    }

    /// <summary>
    /// If the animation is missing or PlayAnim fails, mState stays None, and OnUpdate then returns
    /// false without sending KOFinished.
    /// </summary>
    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.KO:
                {
                    var animName = VisUnit.GetLeftAnimationIfPossible(mAnimationName, true);
                    if (!VisUnit.HasAnimation(animName))
                    {
                        return;
                    }

                    if (!VisUnit.PlayAnim(animName, FApp.VisWorld.GameSpeed * FVisWorld.cSpeedUpFactor, ID))
                    {
                        return;
                    }
                }
                break;
        }

        mState = newState;
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
            if (FlyoffDamage > 0)
            {
                VisUnit.FlyoffDamage(FlyoffDamage, false, Fix64.One);
            }
            VisUnit.FlyoffText(FLoc.GetString("UnitState.KO.Notify"), Color.white);

            VisUnit.Hitpoints = 0;
            VisUnit.IsKO = true;
            SetState(States.KO);

            IsFirstUpdate = false;

            // Set flag telling its ok to not wait for this action to complete.
            EarlyExitSubStep();
        }

        switch (mState)
        {
            case States.KO:
                {
                    return true;
                }

            case States.Done:
                {
                    // Sent only once, because returning false here ends the action.
                    VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, "Event.KOFinished", false, false);
                    return false;
                }
        }
        return false;
    }

    public override bool HandleLoopTag()
    {
        // 'Loop' and 'End' should basically be handled the same way.
        return HandleEndTag();
    }

    public override bool HandleEndTag()
    {
        SetState(States.Done);
        return true;
    }

    public override void ActionFinished()
    {
        base.ActionFinished();
    }

}
