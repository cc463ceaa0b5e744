/*
 * At Start, activates every GameObject under the LOD0 roots and deactivates those under the LOD1
 * roots; the local flag is set to true, so the LOD0 branch is the one taken.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLODSwitcher : MonoBehaviour 
{
   public List< GameObject > LOD0_Roots = new List< GameObject >();
   public List< GameObject > LOD1_Roots = new List< GameObject >();

   public void Start()
   {
      bool useLOD0 = true;

      if( useLOD0 )
      {
         SetLOD0();
      }
      else
      {
         SetLOD1();
      }
   }

   private void SetLOD0()
   {
      SetActiveList( LOD0_Roots, true );
      SetActiveList( LOD1_Roots, false );
   }
   private void SetLOD1()
   {
      SetActiveList( LOD0_Roots, false );
      SetActiveList( LOD1_Roots, true );
   }

   /// <summary>
   /// Null slots in the list are skipped, so removed objects do not stop the rest from switching.
   /// </summary>
   private void SetActiveList( List<GameObject> list, bool active )
   {
      for( int i = 0; i < list.Count; ++i )
      {
         GameObject go = list[i];
         if( null != go )
         {
            go.SetActive( active );
         }
      }
   }
}
