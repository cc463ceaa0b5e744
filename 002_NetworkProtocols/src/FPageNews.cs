using System.Text;
using UnityEngine;

/// <summary>
/// The news (build notes) page: every news document the meta server sent, newest first, in the
/// article page's scrolling text. Showing it marks the news as seen.
/// </summary>
public class FPageNews : FPageKnowledgeBaseArticle
{
	public FPageNews() : base("PageNews")
	{
	}

	override public void HandleAddedToStage()
	{
		StringBuilder body = new StringBuilder();
		for (int i = 0; i < FNewsManager.GetNumNewsDocuments(); ++i)
		{
			TangoMeta.Messages.FNewsDocument document = FNewsManager.GetNewsDocument(i);
			body.AppendFormat("<b>{0}</b>\n{1}\n\n", document.Title, document.Body);
		}
		mLabelItem.SetItemText(string.Format("<html>{0}</html>", body.ToString()));
		mTitleBar.SetTitle(FLoc.GetString("PageNews.Title"));
		mTitleBar.ShowTitle(true, true);

		base.HandleAddedToStage();

		FNewsManager.mHasNews = false;
		FApp.PlayerData.LastSeenNewsDocumentID = FNewsManager.GetMaxNewsDocumentID();
		FApp.PlayerData.Save();
	}
}
