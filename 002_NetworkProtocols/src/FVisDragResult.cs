/*
 * Records a unit's hitpoints and armor when it is constructed, then applies damage and healing to
 * its own copies rather than to the sim unit. This lets callers read the resulting values and
 * their differences from the starting ones. Damage is taken from armor first unless it pierces,
 * and the remainder is taken from hitpoints. Hitpoints stay between zero and the sim unit's
 * maximum.
 */
using UnityEngine;
using TangoSim;

public class FVisDragResult
{
   protected FVisUnit mVisUnit;
   protected FSimUnit mSimUnit;

   /// <summary>
   /// The original values are captured once, in the constructor, and never change afterwards; if
   /// the unit has no sim unit, all four values stay at zero.
   /// </summary>
   protected int mOriginalHitpoints;
   protected int mHitpoints;
   protected int mOriginalArmor;
   protected int mArmor;

   protected bool mConvertKO = false;

   public FVisDragResult(FVisUnit visUnit)
   {
      mVisUnit = visUnit;
      mSimUnit = visUnit.SimUnit;
      if (mSimUnit != null)
      {
         mOriginalHitpoints = mSimUnit.Hitpoints;
         mOriginalArmor = mSimUnit.Armor;
         mHitpoints = mSimUnit.Hitpoints;
         mArmor = mSimUnit.Armor;
      }
   }

   public FVisUnit VisUnit
   {
      get { return mVisUnit; }
      set { mVisUnit = value; }
   }

   public FSimUnit SimUnit
   {
      get { return mSimUnit; }
      set { mSimUnit = value; }
   }	

	public int Hitpoints
	{
		get { return mHitpoints; }
	}

	public int OriginalHitpoints
	{
		get { return mOriginalHitpoints; }
	}

	public int Armor
	{
		get { return mArmor; }
	}

	public int OriginalArmor
	{
		get { return mOriginalArmor; }
	}

   public int OverallChange
   {
      // Counts armor and hitpoints together, so 2 armor lost plus 3 hitpoints healed gives +1.
      get { return mHitpoints + mArmor - (mOriginalHitpoints + mOriginalArmor); }
   }

   public int HitpointChange
   {
      get { return mHitpoints - mOriginalHitpoints; }
   }

   public int ArmorChange
   {
      get { return mArmor - mOriginalArmor; }
   }

   public bool ConvertKO
   {
      get { return mConvertKO; }
      set { mConvertKO = value; }
   }

   protected void AdjustHitpoints(int delta)
   {
      mHitpoints += delta;
      // The upper clamp is skipped when there is no sim unit, so healing is then limited only by
      // int range.
      if (mHitpoints < 0) mHitpoints = 0;
      if (mSimUnit != null && mHitpoints > mSimUnit.MaximumHitpoints.Value)
         mHitpoints = mSimUnit.MaximumHitpoints.Value;
   }

	public void AddDamage(int damage, bool pierce)
	{
		// handle armor first
		if (mArmor > 0 && !pierce)
		{
			// With 3 armor and 5 non-piercing damage, armor drops to 0 and the remaining 2 damage
			// is taken from hitpoints; with 5 armor, only armor drops, to 2.
			if (mArmor >= damage)
			{
				mArmor -= damage;
				return;
			}
			else
			{
				damage -= mArmor;
				mArmor = 0;
			}
		}
		AdjustHitpoints(-damage);
	}

   public void AddHeal(int heal)
   {
      AdjustHitpoints(heal);
   }
}
