/*
 * Command that starts a game: it runs only on the master and returns its start data in a success
 * result. Binary reading skips a leading version number, then loads the start data, matching the
 * order in which ChildBinWrite writes them.
 */
using TangoMeta;

public class FMetaCommandStartGame : FMetaCommand
{
	private const uint cCurrentBinaryVersion = 0;

	public FGameStartData GameStartData { get; set; }

	public FMetaCommandStartGame(FMetaManager metaManager)
	{
		SetMetaManager(metaManager);
	}

	public override ExecutionStrategy GetExecutionStrategy()
	{
		var executionStrategy = ExecutionStrategy.MasterOnly;
		var gameMode = GameStartData?.GameMode;
		return executionStrategy;
	}

	protected override TangoMeta.AwardProvider GetAwardProvider()
	{
		return TangoMeta.AwardProvider.Unknown;
	}

	protected override FMetaCommandResult ExecuteInternal()
	{
		// Fails with MissingParameters before any result is built.
		if (GameStartData == null)
			return Result(FMetaCommandValidity.MissingParameters, "GameStartData is null");

		var manager = GetMetaManager();

		FMetaCommandResult result = new FMetaCommandStartGameResult()
		{
			GameStartData = GameStartData,
			Validity = FMetaCommandValidity.Success,
		};

		return result;
	}

	protected override bool ChildBinRead(FBinReader reader)
	{
		// Skips the version number written first by ChildBinWrite; its value is not checked.
		reader.ReadUInt();
		GameStartData = new FGameStartData();
		GameStartData.Load(reader);
		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);
		GameStartData.Save(writer);
	}
}

public class FStartGamePlayer
{
}
