/// <summary>
/// Something that takes input in the HUD's order: the first HandleInput that returns true uses
/// the frame's input, and no later handler sees it.
/// </summary>
public interface FInputHandlerInterface
{
	bool HandleInput();
}
