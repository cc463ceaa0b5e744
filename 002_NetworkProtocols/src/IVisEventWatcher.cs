/// <summary>
/// Something that waits on vis events raised by sequences (FSeqTagRaiseEvent).
/// </summary>
public interface IVisEventWatcher
{
	void OnEvent(FVisEvent visEvent);
}
