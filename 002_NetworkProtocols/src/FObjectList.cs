/*
 * Holds a prefab and the game objects made from it, plus flags for keeping objects active, making
 * them kinematic and reparenting them.
 */
using UnityEngine;
using System.Collections.Generic;


public class FObjectList
{
    public GameObject Prefab;
    public bool KeepActive;
    public bool IsKinematic;
    public List<GameObject> Objects = new List<GameObject>();
    public bool Reparent = true;

    public FObjectList( GameObject templateObject, bool keepActive, bool kinematic, bool reparent )
    {
        Prefab = templateObject;
        KeepActive = keepActive;
        IsKinematic = kinematic;
        Reparent = reparent;
    }
}
