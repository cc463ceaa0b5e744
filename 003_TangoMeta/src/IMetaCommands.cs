using System;
using TangoSim;

public interface IMetaCommandSeedProvider
{
	int GetSeed();
}

public interface IMetaCommandLimitQueued
{
	int GetLimit();
}

public interface IMetaCommandResultStateProvider
{
	FPlayerMeta PlayerMeta { get; set; }
	TangoMeta.TangoPlayerStatsDocument PlayerStats { get; set; }
	DateTime UtcNow { get; set; }
}

/// <summary>
/// Invoked with the command and the result it produced.
/// </summary>
public delegate void MetaCommandCallback(FMetaCommand command, FMetaCommandResult result);
