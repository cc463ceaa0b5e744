/*
 * Copies an existing player deck under a new name with a fresh server-issued GUID, then saves.
 * ExecuteInternal checks the deck count limit first, then the new name, then that the original
 * exists. It saves only when the player meta's CopyDeck returns a deck. The three properties
 * travel through ChildBinWrite and ChildBinRead in the same order.
 */
using TangoMeta;
using TangoSim;

public class FMetaCommandCopyDeck : FMetaCommand
{
	private const uint cCurrentBinaryVersion = 0;

	public string OriginalDeckName
	{
		get; set;
	}
	public string NewDeckName
	{
		get; set;
	}
	public bool MakeCurrent
	{
		get; set;
	}

	public override ExecutionStrategy GetExecutionStrategy()
	{
		return ExecutionStrategy.Predicted;
	}

	protected override TangoMeta.AwardProvider GetAwardProvider() {
		return TangoMeta.AwardProvider.NoAwards;
	}

	protected override FMetaCommandResult ExecuteInternal()
	{
		var metaManager = GetMetaManager();
		var svrPlatformManager = metaManager.GetServerPlatformManager();
		var meta = metaManager.GetPlayerMeta();

		// A missing deck collection counts as zero decks instead of being dereferenced.
		var currentDeckCount = 0;
		if (meta.SimDecks != null && meta.SimDecks.Decks != null) {
			currentDeckCount = meta.SimDecks.Decks.Count;
		}

		var ignoreDeckLimit = meta.IgnoreDeckLimit;
		// The limit is inclusive: with a limit of 10, a player holding 10 decks is refused unless
		// IgnoreDeckLimit is set.
		if (!ignoreDeckLimit && currentDeckCount >= FMeta.GameVariables.MaxPlayerDecks) {
			return Result(FMetaCommandValidity.InvalidDeck, "Player can not create any more decks");
		}

		var originalDeck = meta.GetSimDeck(OriginalDeckName);

		if (string.IsNullOrEmpty(NewDeckName)) {
			return Result(FMetaCommandValidity.EmptyDeckName, "New deck cannot have an empty name");
		}

		if (NewDeckName.Length > FSimDeck.cMaximumNameLength) {
			return Result(FMetaCommandValidity.TooLong, "Given deck name is too long");
		}

		// The original is looked up before the name checks but only tested here, so an empty or
		// overlong new name is reported even when the original is also missing.
		if (originalDeck == null) {
			return Result(FMetaCommandValidity.InvalidDeck, "Original deck " + OriginalDeckName + " does not exist");
		}

		ulong deckGuid = svrPlatformManager.GetRightAlignedUInt64();
		var copiedDeck = meta.CopyDeck(OriginalDeckName, deckGuid, NewDeckName, true);
		if (copiedDeck == null) {
			return Result(FMetaCommandValidity.InvalidDeck, "Copying deck " + OriginalDeckName + " to " + NewDeckName + " failed");
		}

		meta.Save(true);
		return Success();
	}

	protected override bool ChildBinRead(FBinReader reader)
	{
		var version = reader.ReadUInt();

		OriginalDeckName = reader.ReadNullableString();
		NewDeckName = reader.ReadNullableString();
		MakeCurrent = reader.ReadBool();

		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);

		writer.WriteNullableString(OriginalDeckName);
		writer.WriteNullableString(NewDeckName);
		writer.Write(MakeCurrent);
	}
}
