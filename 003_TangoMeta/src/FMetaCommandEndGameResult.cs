/*
 * Serializes the end-game command result. After the base fields it writes a ushort version, which
 * is zero here, then the player's game-end result, and it reads them back in that order.
 */
using TangoMeta;
using BXPCoreUtil;

public class FMetaCommandEndGameResult :
	FMetaCommandResult
{
	ushort cCurrentBinaryVersion = 0;

	//-----
	public FPlayerGameEndResult PlayerGameEndResult { get; set; }

	//-----
	public FMetaCommandEndGameResult()
	{
	}


	//-----
	protected override bool ChildBinRead( FBinReader reader )
	{
		base.ChildBinRead( reader );

		// The version is read only to move past it in the stream; no branch depends on its value.
		ushort version = reader.ReadUshort();

		PlayerGameEndResult = reader.ReadBinaryObject<FPlayerGameEndResult>();

		return true;
	}


	protected override void ChildBinWrite( FBinWriter writer )
	{
		base.ChildBinWrite( writer );

		writer.Write( cCurrentBinaryVersion );

		writer.Write( PlayerGameEndResult );
	}
}
