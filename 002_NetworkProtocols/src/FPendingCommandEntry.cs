/*
 * Tracks a local command ID, its stop callbacks that take an FSimCommand, and whether they have
 * run.
 */
using System;
using System.Collections.Generic;
using TangoSim;

public class FPendingCommandEntry
{
	public int LocalCommandID;
	public bool StopActionsRun = false;

	public List<Action<FSimCommand>> StopActions = new List<Action<FSimCommand>>();
}
