/// <summary>
/// How an FPageTabbed lays out its tab buttons: Separated tabs stand apart on a bar and stick out past
/// the top of the page's frame, with a frame around the selected one; Combined tabs touch each other
/// on top of the contents and the unselected ones are greyed.
/// </summary>
public enum TabMode
{
	Separated,
	Combined
}
