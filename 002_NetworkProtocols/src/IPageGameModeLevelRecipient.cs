/// <summary>
/// A game mode page that is told when one of its level items is picked.
/// </summary>
public interface IPageGameModeLevelRecipient
{
	void HandleLevelSelectCampaign(FUIScrollMapItem item);
}
