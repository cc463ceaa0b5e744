/*
 * Creates a new deck for a faction, optionally making it the current deck, after validating the
 * name, the faction, the deck count and the faction unlock. The deck gets a GUID from the server
 * platform manager. The player meta is saved only when AddDeck accepts the deck. DeckName,
 * FactionID and MakeCurrent are serialized in that order after a version number.
 */
using TangoMeta;
using TangoSim;

public class FMetaCommandCreateDeck : FMetaCommand {
	private const uint cCurrentBinaryVersion = 0;

	public string DeckName {
		get; set;
	}
	public int FactionID {
		get; set;
	}
	public bool MakeCurrent {
		get; set;
	}

	public override ExecutionStrategy GetExecutionStrategy() {
		return ExecutionStrategy.Predicted;
	}

	protected override TangoMeta.AwardProvider GetAwardProvider() {
		return TangoMeta.AwardProvider.NoAwards;
	}

	protected override FMetaCommandResult ExecuteInternal() {
		if (string.IsNullOrEmpty(DeckName)) {
			return Result(FMetaCommandValidity.EmptyDeckName, "Given deck name is null or empty");
		}

		// A name of exactly cMaximumNameLength characters is allowed; one more character is
		// rejected.
		if (DeckName.Length > FSimDeck.cMaximumNameLength) {
			return Result(FMetaCommandValidity.TooLong, "Given deck name is too long");
		}

		var faction = FSimFactionManager.GetFactionByDBID(FactionID);
		if (faction == null) {
			return Result(FMetaCommandValidity.InvalidFaction, "Given factionID is invalid: " + FactionID);
		}

		var metaManager = GetMetaManager();
		var svrPlatformManager = metaManager.GetServerPlatformManager();
		var meta = metaManager.GetPlayerMeta();
		var session = metaManager.GetSession();


		// A missing deck collection counts as zero decks. As in the copy command, a player at or
		// above MaxPlayerDecks is refused unless IgnoreDeckLimit is set.
		var currentDeckCount = 0;
		if (meta.SimDecks != null && meta.SimDecks.Decks != null) {
			currentDeckCount = meta.SimDecks.Decks.Count;
		}

		var ignoreDeckLimit = meta.IgnoreDeckLimit;
		if (!ignoreDeckLimit && currentDeckCount >= FMeta.GameVariables.MaxPlayerDecks) {
			return Result(FMetaCommandValidity.InvalidDeck, "Player can not create any more decks");
		}

		// A faction whose lock name parses to a PlayerFeatures value other than None can only be
		// used once that feature is available. If the result stays None, no feature check is made.
		PlayerFeatures playerFeaturesForFaction = PlayerFeatures.None;
		FEnum.TryParse(faction.PlayerFeatureLockName, ref playerFeaturesForFaction);
		if (playerFeaturesForFaction != PlayerFeatures.None && !FMeta.PlayerFeatureManager.GetFeatureAvailable(playerFeaturesForFaction)) {
			return Result(FMetaCommandValidity.InvalidFaction, "Can't create a deck for invalid faction: " + faction.Name);
		}

		ulong deckGuid = svrPlatformManager.GetRightAlignedUInt64();
		if (meta.AddDeck(deckGuid, DeckName, FactionID, MakeCurrent)) {
			meta.Save(true);
			return Success();
		}

		// Any refusal from AddDeck is reported as a duplicate deck name.
		return Result(FMetaCommandValidity.DuplicateValue, "Deck already exists: " + DeckName);
	}

	protected override bool ChildBinRead(FBinReader reader) {
		var version = reader.ReadUInt();

		DeckName = reader.ReadNullableString();
		// FactionID is a faction DBID, resolved through GetFactionByDBID during execution.
		FactionID = reader.ReadInt();
		MakeCurrent = reader.ReadBool();

		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer) {
		writer.Write(cCurrentBinaryVersion);

		writer.WriteNullableString(DeckName);
		writer.Write(FactionID);
		writer.Write(MakeCurrent);
	}
}
