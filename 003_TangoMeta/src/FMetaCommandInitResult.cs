/*
 * Carries the init command's reply: the new-player flag, player state, server UTC time, queued
 * messages, store prices and player stats. They are serialized after the base result fields under
 * a ushort version.
 */
using BXPCoreUtil;
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoMeta.Messages;

public class FMetaCommandInitResult :
	FMetaCommandResult,
	IMetaCommandResultStateProvider
{
	public bool IsNew { get; set; }

	public FPlayerMeta PlayerMeta { get; set; }

	public TangoPlayerStatsDocument PlayerStats { get; set; }

	public DateTime UtcNow { get; set; }

	public List<AckedMessageCarrier> QueuedMessages { get; set; }

	public Dictionary<string, XsollaLocalPrice> StorePrices { get; set; }

	//-----
	ushort cCurrentBinaryVersion = 2;
	ushort cVersionStorePrices = 1;
	ushort cVersionAddPlayerStats = 2;

	//-----
	public FMetaCommandInitResult()
	{
		// These start empty, but an object initializer that assigns them, as the init command
		// does, can still set them to null.
		QueuedMessages = new List<AckedMessageCarrier>();
		StorePrices = new Dictionary<string, XsollaLocalPrice>();
	}

	//-----
	protected override bool ChildBinRead( FBinReader reader )
	{
		base.ChildBinRead( reader );

		ushort version = reader.ReadUshort();

		IsNew = reader.ReadBool();
		PlayerMeta = reader.ReadBinaryObject<FPlayerMeta>();
		UtcNow = reader.ReadDateTime();
		QueuedMessages = BaseMessage.BinReadList<AckedMessageCarrier>( reader );

		// Streams older than version 1 carry no prices, so StorePrices becomes an empty
		// dictionary.
		if( version >= cVersionStorePrices )
		{
			StorePrices = reader.ReadStringBinaryObjectDictionary<XsollaLocalPrice>();
		}
		else
		{
			StorePrices = new Dictionary<string, TangoMeta.XsollaLocalPrice>();
		}

		// Streams older than version 2 carry no stats, and PlayerStats is left unset.
		if( version >= cVersionAddPlayerStats )
		{
			PlayerStats = reader.ReadBinaryObject<TangoPlayerStatsDocument>();
		}
		return true;
	}


	protected override void ChildBinWrite( FBinWriter writer )
	{
		base.ChildBinWrite( writer );

		// Write local version
		writer.Write( cCurrentBinaryVersion );

		writer.Write( IsNew );
		writer.Write( PlayerMeta );
		writer.Write( UtcNow );
		BaseMessage.BinWriteList<AckedMessageCarrier>( writer, QueuedMessages );
		writer.WriteStringBinaryObjectDictionary<XsollaLocalPrice>( StorePrices );

		// The writer always emits version 2, so every versioned field is written, and this order
		// must match ChildBinRead.
		writer.Write( PlayerStats );
	}
}
