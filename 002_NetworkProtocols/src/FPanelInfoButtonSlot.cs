/// <summary>
/// Layout node holding at most one button; a slot with a null Button stays empty but still takes a
/// grid position.
/// </summary>
public class FPanelInfoButtonSlot : FNode
{
    public FUIButton Button;

    public FPanelInfoButtonSlot() : base() { }

    public FPanelInfoButtonSlot(FUIButton button) : base()
    {
        Button = button;
    }
}
