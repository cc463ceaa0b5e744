/*
 * Holds a resource or consumable ID, an amount, and start and end screen positions.
 */
using TangoMeta;
using UnityEngine;


public class FResourceFlyoffEntry
{
    public int ResourceID;
    public int ConsumableID;
    public int Amount;
    public Vector2 StartScreenPosition;
    public Vector2 EndScreenPosition;
}
