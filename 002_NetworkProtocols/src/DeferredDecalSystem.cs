/*
 * Lazily created singleton that keeps one set of decals per Decal.Kind. The first read of instance
 * fills a set for every enum value, so AddDecal can index by kind without checking for a missing
 * key.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeferredDecalSystem
{
  private static DeferredDecalSystem m_Instance;
  internal Dictionary<Decal.Kind, HashSet<Decal> > mDecalLists = new Dictionary<Decal.Kind, HashSet<Decal> >();
    
  public static DeferredDecalSystem instance
  {
    get
    {
      if (m_Instance == null)
      {
        m_Instance = new DeferredDecalSystem();
        foreach (Decal.Kind kind in System.Enum.GetValues(typeof(Decal.Kind)))
          m_Instance.mDecalLists[kind] = new HashSet<Decal>();
      }
      return m_Instance;
    }
  }

  public void AddDecal(Decal d)
  {
    // Removing from every set first means a decal whose m_Kind has changed ends up only in the set
    // for its current kind.
    RemoveDecal(d);
    mDecalLists[d.m_Kind].Add(d);
  }

  public void RemoveDecal(Decal d)
  {
    foreach (HashSet<Decal> hs in mDecalLists.Values) {
      hs.Remove(d);
    }
  }
}
