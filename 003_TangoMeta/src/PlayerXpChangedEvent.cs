/*
 * Carries a player's level and next-level XP from before and after an update, with flags showing
 * whether either value changed, or anything changed.
 */
using System;

public class PlayerXpChangedEvent : EventArgs
{
    public int PriorLevel { get; set; }
    public int NewLevel { get; set; }
    public int PriorNextLevelXp { get; set; }
    public int NewNextLevelXp { get; set; }

    public bool LevelChanged
    {
        get { return NewLevel != PriorLevel; }
    }

    public bool XpChanged
    {
        get { return NewNextLevelXp != PriorNextLevelXp; }
    }

    public bool Changed
    {
        get { return LevelChanged || XpChanged; }
    }
}
