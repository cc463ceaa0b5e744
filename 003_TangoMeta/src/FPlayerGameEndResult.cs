/*
 * Holds one player's end-of-game outcome: a game state ID, loot changes and a state delta. It
 * serializes them as a uint version followed by those fields in a fixed order that BinRead reads
 * back the same way.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

public class FPlayerGameEndResult :
	IBinReadWrite
{
	const uint cCurrentVersion = 0;

	public uint Version { get; set; }

	public Guid GameStateID { get; set; }
	public List<FMetaChange> LootResults { get; set; }
	public FMetaCommandDelta PlayerDelta { get; set; }

	public bool BinRead( FBinReader reader )
	{
		Version = reader.ReadUInt();

		GameStateID = reader.ReadGuid();
		LootResults = FMetaChange.ReadList( reader, false );
		PlayerDelta = reader.ReadBinaryObject<FMetaCommandDelta>();

		return true;
	}

	public void BinWrite( FBinWriter writer )
	{
		writer.Write( cCurrentVersion );

		writer.Write( GameStateID );
		FMetaChange.WriteList( writer, LootResults );
		writer.Write( PlayerDelta );
	}
}
