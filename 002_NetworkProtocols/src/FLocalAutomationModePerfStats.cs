/*
 * Prints the stats collected so far and clears them when a vis world starts and when it is
 * destroyed, so pregame time and each game get separate reports.
 */
using UnityEngine;
using TangoSim;

public class FLocalAutomationModePerfStats : FLocalAutomationMode
{
    public FLocalAutomationModePerfStats()
    {
        mCanLogInPregame = true;
        mCSVLog = true;
        mShowCancelButton = false;
    }

    protected override void OnVisWorldStart(FVisWorld visWorld)
    {
        // The base handler runs first, so the game tallies in the printed report already include
        // this event.
        base.OnVisWorldStart(visWorld);
        PrintFrameStats("Pregame results: ");
        ClearFrameStats();
    }

    protected override void OnVisWorldDestroy(FVisWorld visWorld)
    {
        base.OnVisWorldDestroy(visWorld);
        PrintFrameStats("Postgame results: ");
        ClearFrameStats();
    }
}
