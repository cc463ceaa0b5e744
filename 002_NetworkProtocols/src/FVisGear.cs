/*
 * Gives tree items a player ID and player colors taken from an optional sim unit. Relationship,
 * facing and crystal vanity ID are fixed values. The vanity suffix is the only field that can be
 * changed.
 */
using UnityEngine;
using TangoSim;

public class FVisGear : FGOTreeItemInterface
{
   public FSimUnit SimUnit { get; set; }

   protected string mVanitySuffix = string.Empty;

   public int PlayerID
   {
      get
      {
         FSimUnit unit = SimUnit;
         // A missing sim unit yields -1, and that value is passed as-is to the color lookups.
         return (unit != null) ? unit.PlayerID : -1;
      }
   }

   public Color PlayerColor
   {
      get
      {
         return FApp.VisWorld.GetPlayerColor(PlayerID);
      }
   }

   public Color PlayerColorB
   {
      get
      {
         return FApp.VisWorld.GetPlayerColorB(PlayerID);
      }
   }

   public Relationship Relationship
   {
      get
      {
         return Relationship.None;
      }
   }

   public bool IsLeftFacing
   {
      get
      {
         return false;
      }
   }

   public int CrystalVanityID
   {
      get
      {
         return 0;
      }
   }

   public string VanitySuffix { get { return mVanitySuffix; } }

   public void SetVanitySuffix(string suffix)
   {
      // A null suffix is ignored, so the suffix keeps its last value and is never null.
      if (suffix == null)
         return;
      mVanitySuffix = suffix;
   }
}
