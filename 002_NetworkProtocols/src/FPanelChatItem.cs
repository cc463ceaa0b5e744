using System;
using UnityEngine;
using NetworkProtocols;

/// <summary>
/// One row of the chat history: a chat line (sender name over the text, tappable to show the
/// sender's player info) or a notice with a title (guild message of the day, donation requests,
/// friendly games).
/// </summary>
public class FPanelChatItem : FUIScrollListItem
{
	public enum Types
	{
		Chat,
		Notice,
		DonationRequest,
		FriendlyGameRequest
	}

	protected FLabel mTitleLabel;
	protected FLabel mTextLabel;
	protected FUICollider mCollider;
	protected event Action<FPanelChatItem> mOnChatItemReleased;

	public Types EntryType { get; protected set; }
	public ulong SenderID { get; protected set; }
	public string SenderName { get; protected set; }
	public string Text { get; protected set; }
	public DateTime TimeStamp { get; protected set; }
	public UInt64 AvatarDBID { get; protected set; }
	public string GuildName { get; protected set; }
	public ePlayerPresence Presence { get; protected set; }

	public bool IsMyMessage
	{
		get { return SenderID == FApp.MetaConnection.GetAccountId(); }
	}

	public FPanelChatItem(FChatChannelEntry entry) : this(entry.EntryType, entry.Text, entry.TimeStamp)
	{
		SenderID = entry.SenderID;
		SenderName = entry.SenderName;
		AvatarDBID = entry.AvatarDBID;
		GuildName = entry.GuildName;
		SetTitle(FCoreUtil.UnEscapeXML(SenderName), FUI.Colors.UITitle);
	}

	public FPanelChatItem(Types type, string text, DateTime timeStamp)
	{
		Name = "ChatItem";
		EntryType = type;
		TimeStamp = timeStamp;
		SenderName = string.Empty;
		GuildName = string.Empty;
		Presence = ePlayerPresence.PlayerPresence_Online;

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(new Action<FUICollider, FTouch>(HandleSignalReleased));

		mTitleLabel = new FLabel(Name + ".Title", "DefaultStyleStroke", string.Empty, 30f, false, false, true);
		mTitleLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mTitleLabel.SetParent(this);

		mTextLabel = new FLabel(Name + ".Text", "DefaultStyleLight", string.Empty, 30f, false, true, false);
		mTextLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
		mTextLabel.Color = FUI.Colors.UIBody;
		mTextLabel.SetParent(this);

		SetText(text);
	}

	public void SetTitle(string title, Color color)
	{
		mTitleLabel.Text = title;
		mTitleLabel.Color = color;
	}

	public void SetText(string text)
	{
		Text = text ?? string.Empty;
		mTextLabel.Text = FCoreUtil.UnEscapeXML(Text);
	}

	/// <summary>
	/// The sender's name takes the colour of the sender's presence.
	/// </summary>
	public void SetPresence(ePlayerPresence presence)
	{
		Presence = presence;
		string presenceText;
		Color presenceColor;
		FPresenceParser.GetLastLogoutString(presence, DateTime.MinValue, out presenceText, out presenceColor);
		mTitleLabel.Color = presenceColor;
	}

	public void AddOnChatItemReleased(Action<FPanelChatItem> action)
	{
		mOnChatItemReleased -= action;
		mOnChatItemReleased += action;
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		mCollider.SetParentContainerCollider(parentCollider);
	}

	/// <summary>
	/// The title takes the top line of the row, the text the rest.
	/// </summary>
	public override void Layout()
	{
		Vector2 size = ItemSize;
		float titleHeight = Mathf.Min(size.y, 36f);
		mCollider.DockInside(this, InnerDock.Center, size);
		mTitleLabel.DockInside(this, InnerDock.TopLeft, new Vector2(size.x, titleHeight), 8f, 0f);
		mTextLabel.DockOutside(mTitleLabel, OuterDock.BottomLeft, new Vector2(size.x - 16f, Mathf.Max(size.y - titleHeight, titleHeight)), 0f, 0f);
	}

	/// <summary>
	/// Only chat lines have a sender to show.
	/// </summary>
	protected virtual void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		if (EntryType != Types.Chat || mOnChatItemReleased == null)
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");
		mOnChatItemReleased(this);
	}
}
