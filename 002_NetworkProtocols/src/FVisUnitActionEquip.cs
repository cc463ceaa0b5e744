using UnityEngine;

/// <summary>
/// The purpose of this action is to enable the following gameplay coolness:
/// Play the default 'idle' until gear is equipped, then when gear is equipped,
/// pull the equip action off the top of the queue, go to the the equip animation,
/// then do the specified action or run to a target, etc.
/// </summary>
public class FVisUnitActionEquip : FVisUnitAction
{
    public enum States
    {
        None,
        Equip,
        Done,
    }

    protected States mState = States.None;

    string mEquipAnimName = "Equip";
    public int GearID = -1;
    private bool SuppressEquipAnim;

    /// <summary>
    /// SuppressEquipAnim skips the equip animation, and the gear is then swapped in on the first
    /// update.
    /// </summary>
    public FVisUnitActionEquip(FVisUnit visUnit, int gearID, bool suppressEquipAnim) : base(visUnit)
    {
        GearID = gearID;
        SuppressEquipAnim = suppressEquipAnim;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
    }

    /// <summary>
    /// Returning true keeps the action running. It returns false at once when no equip animation
    /// plays, and otherwise after the End tag has set Done.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            mState = States.Equip;

            bool played = VisUnit.HasAnimation(mEquipAnimName);
            // Suppression is handled by pretending the play failed, so the unit goes straight to
            // the immediate-equip path.
            if(SuppressEquipAnim) played = false; // no anim
            if (played)
            {
                played = VisUnit.PlayAnim(mEquipAnimName, FApp.VisWorld.GameSpeed, ID, true, -1.0f);
            }
            if(!played)
            {
                FixVector3 zero = FixVector3.zero;
                // attempt to equip
                VisUnit.DropGear(zero, zero, zero);
                VisUnit.EquipGear();
                return false;
            }
        }

        if (mState == States.Done)
        {
            return false;
        }

        return true;
    }

    public override bool HandleEndTag()
    {
        mState = States.Done;
        return true;
    }

}
