/*
 * Pairs a tag name with an integer ID as a plain value struct.
 */
using BXPCoreUtil;

public struct FSimTag
{
    public string Name;
    public int ID;
}
