using System;
using TangoSim;
using TangoMeta;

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
/// Marks a command refused by CommandController while RestrictCommands is on (cheats, debug grants).
/// </summary>
public interface IMetaCommandRestricted
{
}

/// <summary>
/// Marks a command that only the platform's own services send; refused while
/// RejectSpitfireInternalCommands is on.
/// </summary>
public interface IMetaCommandSpitfireInternal
{
}
