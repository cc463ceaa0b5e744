/// <summary>
/// Result of the start-game command, carrying the game start data.
/// </summary>
public class FMetaCommandStartGameResult : FMetaCommandResult
{
	public FGameStartData GameStartData { get; set; }
}
