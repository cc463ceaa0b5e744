/*
 * At Start, sets each listed MeshRenderer's lightmap index and scale/offset from the stored
 * values, skipping null entries and entries without a renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FLODRuntimeLightmapData : MonoBehaviour 
{
   [System.Serializable] 
   public class Entry 
   {
      public MeshRenderer Renderer;
      public int Index;
      public Vector4 ScaleOffset;
   }
   public List< Entry > UpdateList = new List< Entry >();

   public void Start()
   {
      for( int i = 0; i < UpdateList.Count; ++i )
      {
         Entry entry = UpdateList[i];
         if( null != entry && null != entry.Renderer )
         {
            entry.Renderer.lightmapIndex = entry.Index;
            entry.Renderer.lightmapScaleOffset = entry.ScaleOffset;
         }
      }
   }
}
