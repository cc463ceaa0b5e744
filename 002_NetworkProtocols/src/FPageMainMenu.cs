/// <summary>
/// A modal main-menu shell page with a localized title key that re-marks everything dirty after
/// layout and skips the base transition-in completion handling.
/// </summary>
public class FPageMainMenu : FPageShell
{
	public FPageMainMenu(string name) : base(name, null, false)
	{
		Modal = true;
		mTitleText = "MainMenu.Title";
		mTitleDetailsText = "";
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		MarkDirtyRecursive();
	}

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
	}
}
