/*
 * Shows a scrolling log of output and chat lines, with a row of taunt buttons, an optional chat
 * entry line and a mute toggle. The constructor builds the node tree and calls Layout, which sizes
 * the history area by whether chat is allowed and attaches or detaches the chat line. TurnOn
 * parents the panel under the node given to the constructor and starts a countdown; HandleUpdate,
 * registered while on stage, runs it down and calls TurnOff, which detaches the panel unless
 * WaitForChat or ForceStayOpen is set. Every added line is kept in mHistoryItems, and
 * PopulateHistory rebuilds the list from it. Whether the chat line's background has a parent
 * serves as the "chat open" state throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelHistoryLog : FNode
{
    public Vector2 Size { get { return mSize; } }
    public bool MutedOn { get { return mMutedOn; } }
    /// <summary>
    /// Seconds used by the two-argument TurnOn; HandleUpdate subtracts Time.deltaTime from it each
    /// frame.
    /// </summary>
    public const float cDefaultTimeout = 5f;
    public const int cMaxCharacters = 256;

    /// <summary>
    /// Node that TurnOn attaches this panel to when it is off stage; TurnOff detaches the panel
    /// from it again.
    /// </summary>
    protected FNode mPanelHistoryLogParent;

    protected FUICollider mCollider;
    protected FSlicedSprite mBackground;
    protected FNodeStack mTauntStack;
    protected FSlicedSprite mHistoryListBackground;
    protected FUIScrollListGrid mHistoryList;
    protected FTextEntry mCommandLineEntry;
    protected FSlicedSprite mCommandLineBackground;

    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// Seconds left before HandleUpdate calls TurnOff; at zero or below no countdown runs, so
    /// TurnOn with a timeout of 0 keeps the panel up until something closes it.
    /// </summary>
    protected float mTimeout;
    /// <summary>
    /// Set by Escape, or by Return on an empty open chat line, in HandleInput, and cleared on stage
    /// add or remove; nothing in this class closes the panel on it, it is only reported through
    /// IsTurningOff.
    /// </summary>
    protected bool mTurningOff;
    protected List<FUIButton> mTauntButtons = new List<FUIButton>();
    protected Vector2 mHistorySize = Vector2.zero;
    protected Vector2 mHistoryItemSize = Vector2.zero;
    protected List<FPanelHistoryItemData> mHistoryItems = new List<FPanelHistoryItemData>();
    protected int mHistoryIndex = -1;

	protected FPanelHistoryItemData mLastEntry;

	protected FEntityActionSequence mCurWaitSeq;

	/// <summary>
	/// While true, HandleUpdate stops the countdown and TurnOff does nothing.
	/// </summary>
	protected bool WaitForChat
	{ 
		get; 
		set; 
	}

    /// <summary>
    /// Chat counts as open exactly when the command-line background is attached; the constructor,
    /// Layout and TurnOn attach or detach it.
    /// </summary>
    public bool IsChatOn
    { 
		get { return mCommandLineBackground.HasParent; }
    }

	public bool IsTurningOff
	{
		get{ return mTurningOff; }
	}

	/// <summary>
	/// Blocks TurnOff like WaitForChat but does not pause the countdown. Example: with 0.01 s left
	/// and a 0.02 s frame, mTimeout drops to -0.01, TurnOff is refused, and from then on the
	/// countdown no longer runs because mTimeout is not positive.
	/// </summary>
	public bool ForceStayOpen
	{
		get;
		set;
	}

    protected bool mChatAllowed = true;
    /// <summary>
    /// Runs Layout only on a real change, which resizes the history area and attaches or detaches
    /// the chat line.
    /// </summary>
    public bool ChatAllowed
	{
        get { return mChatAllowed; }
        set
        {
            if (mChatAllowed != value)
            {
                mChatAllowed = value;
                Layout();
            }
        }
	}

    protected List<FPanelHistoryItemData> mDialogEntries = new List<FPanelHistoryItemData>();

	protected DateTime mLastChatContinueTime = DateTime.Now;

	protected bool mLastChatContinueIsTimer = false;

	protected FUIButton mMuteButton;
	protected bool mMutedOn = false;

	public FPanelHistoryLog (FNode parentNode) : base("PanelHistoryLog")
	{
		WaitForChat = false;

		mPanelHistoryLogParent = parentNode;

		mCollider = new FUICollider (Name + ".Collider", false);
		mCollider.SetParent (this);

		mBackground = new FSlicedSprite (Name + ".Background", "DialogBackground004.png", -1f);
		mBackground.SetParent (this);

		mTauntStack = new FNodeStack (Name + ".TauntStack", FNodeStack.Modes.Right, 4);
		mTauntStack.SetParent (mBackground);

		// Buttons are made only when both player meta and taunt manager exist, one per category
		// that has a current taunt. Data keeps the category index so the release handler can look
		// the taunt up again. The buttons get no parent here; Layout stacks them.
		if (FApp.PlayerMeta != null && TangoMeta.FMeta.TauntManager != null)
		{
			for (int i = 0; i < TangoMeta.FMeta.TauntManager.TauntCategories.Count; ++i)
			{
				TangoMeta.FMetaProtoTaunt Taunt = FApp.PlayerMeta.GetCurrentTaunt(i);
				if (Taunt == null) continue;

				FUIButton Button = new FUIButton(Name + ".TauntButton." + i);
				Button.SetBackground(Taunt.Icon);
				Button.Data = i;
				Button.AddHandleRelease(HandleTauntButton);

				mTauntButtons.Add(Button);
			}
		}

		mHistoryListBackground = new FSlicedSprite (Name + ".HistoryBackground", "BlackSquare.png", -1f);
		mHistoryListBackground.SetParent (mBackground);

		mHistoryList = new FUIScrollListGrid (Name + ".HistoryList", FUIScrollListGrid.Orientations.Vertical, true);
		// mHistorySize is still zero here, so these sizes give an item width of -32; the Layout
		// call below replaces them.
		mHistoryList.UpdateSizes (mHistorySize, new Vector2 (mHistorySize.x - 32.0f, 32.0f), new Vector2 (32.0f, mHistorySize.y));
		mHistoryList.SetParent (mBackground);
		mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;

		// Create command line background.
		mCommandLineBackground = new FSlicedSprite (Name + ".CommandLineBackground", "TextBackTitle.png", -1f);
		mCommandLineBackground.SetParent (mBackground);

		// Create command line text entry.
		mCommandLineEntry = new FTextEntry (Name + ".CommandLineEntry", "DefaultStyleLightStroke", (FApp.OnMobileSmallScreen() ? 48 : 36), HorizSide.Left, VertSide.CenterY, cMaxCharacters, false, true);
		mCommandLineEntry.SetParent (mCommandLineBackground);
		mCommandLineEntry.ExpandToFill (mCommandLineBackground, 0f, 0f);
		mCommandLineEntry.SetKeyboardAutocorrect (false);
		// The keyboard-finished path sends through HandleSendChat; the Return key path in
		// HandleInput sends separately.
		mCommandLineEntry.AddHandleAppKeyboardFinished (HandleSendChat);

		mMuteButton = new FUIButton (Name + ".MuteButton");
		mMuteButton.SetBackground ("ChatOn.png");
		mMuteButton.SetParent (this);
		mMuteButton.AddHandleRelease (HandleMuteButton);

		// Initialize all of the layout elements.
		Layout ();

		// Initialize the history list.
		mHistoryList.LayoutListContents (true, false);
		mHistoryList.MarkDirtyRecursive ();

		ForceStayOpen = false;
	}

    /// <summary>
    /// Sends whatever text the keyboard reports when a world exists, then always clears the line.
    /// </summary>
    private void HandleSendChat(FNode node, string text)
    {
        if (FApp.VisWorld != null)
        {
            FApp.VisWorld.SendChat(text);
        }
        ClearCommandLine();
    }

	/// <summary>
	/// Only stores the flag and swaps the icon; no line is filtered here, the state is read through
	/// MutedOn.
	/// </summary>
	public void SetMute(bool mute)
	{
		mMutedOn = mute;
		string newImage =  mMutedOn ? "ChatOff.png" : "ChatOn.png";
		mMuteButton.SetBackground (newImage);
	}
		
	private void HandleMuteButton(FUIButton button, FTouch touch)
	{
		SetMute (!mMutedOn);
	}

    /// <summary>
    /// Plays the click sound, then clears the entry only if it holds text.
    /// </summary>
    protected void HandleButtonResetTextEntry(FUIButton button, FTouch touch)
    {
		FApp.SoundManager.PlaySoundSet ("UIButton");

        if (mCommandLineEntry != null
            && !string.IsNullOrEmpty(mCommandLineEntry.Text))
        {
            mCommandLineEntry.SetText(string.Empty, false);
        }
    }
	
	/// <summary>
	/// The panel is a fixed 900x512. With chat allowed and a 36-high chat line, the history area is
	/// 852 wide and 512-96-36-72 = 308 high; a 48-high chat line on PC or small mobile gives 296;
	/// without chat it is 512-96-72 = 344.
	/// </summary>
	public void Layout ()
	{
		mSize = new Vector2 (900.0f, 512.0f);

		Vector2 itemSpace = new Vector2 (24.0f, 24.0f);
		Vector2 tauntSize = new Vector2(mSize.x - itemSpace.x * 2.0f, 96.0f);
		Vector2 tauntButtonSize = new Vector2(96.0f, 96.0f);
		// The chat line is 48 high on small mobile screens or PC, otherwise 36. On PC the entry
		// spans the full background; elsewhere it is 48 narrower.
		Vector2 commandLineBackSize = new Vector2(mSize.x - itemSpace.x * 2.0f, FApp.OnMobileSmallScreen() || FApp.IsOnPC() ? 48 : 36);
		Vector2 commandLineEntrySize = FApp.IsOnPC() ? new Vector2(commandLineBackSize.x, commandLineBackSize.y) : new Vector2(commandLineBackSize.x - itemSpace.x * 2.0f, commandLineBackSize.y);

		if (mChatAllowed)
		{
			mHistorySize = new Vector2(mSize.x - itemSpace.x * 2.0f, mSize.y - tauntSize.y - commandLineBackSize.y - (itemSpace.y * 3.0f));
		}
		else
		{
			mHistorySize = new Vector2(mSize.x - itemSpace.x * 2.0f, mSize.y - tauntSize.y - (itemSpace.y * 3.0f));
		}
		
		mHistoryItemSize = new Vector2(mHistorySize.x, 72.0f);

        mCollider.DockInside(this, InnerDock.Center, mSize, 0.0f, 0.0f);
        mBackground.DockInside(this, InnerDock.Center, mSize, 0.0f, 0.0f);
		mTauntStack.DockInside (mBackground, InnerDock.Top, tauntSize, 0.0f, -itemSpace.y);
		// The stack is emptied before the buttons are stacked again, since Layout runs from the
		// constructor and again on every ChatAllowed change.
		mTauntStack.ClearStack (false);

		for (int i = 0; i < mTauntButtons.Count; ++i)
		{
			mTauntStack.StackChild(mTauntButtons[i], tauntButtonSize, default(Vector2));
		}

		// An offset of -128 puts the history 8 below the 24 top gap plus the 96-high taunt row.
		mHistoryListBackground.DockInside (mBackground, InnerDock.Top, mHistorySize, 0.0f, -128.0f);
		mHistoryList.DockInside (mBackground, InnerDock.Top, mHistorySize, 0.0f, -128.0f);
		mHistoryList.UpdateSizes (mHistorySize, mHistoryItemSize, new Vector2(32.0f, mHistorySize.y));

		mCommandLineBackground.DockInside (mBackground, InnerDock.Bottom, commandLineBackSize.x, commandLineBackSize.y + 8, 0.0f, itemSpace.y);

		// On PC the entry is docked right and narrowed by its height plus 16, e.g. 852-48-16 =
		// 788; elsewhere it is centred at 852-48 = 804.
		if ( FApp.IsOnPC() )
		{
			mCommandLineEntry.DockInside (mCommandLineBackground, InnerDock.Right, commandLineEntrySize.x - commandLineEntrySize.y - 16, commandLineEntrySize.y, 0.0f, 0.0f);
		}
		else
		{
			mCommandLineEntry.DockInside (mCommandLineBackground, InnerDock.Center, commandLineEntrySize, 0.0f, 0.0f);
		}
		mMuteButton.DockInside (mHistoryListBackground, InnerDock.TopRight, new Vector2(64.0f, 64.0f), -32, 8);

		// This final attach also leaves the chat line open after construction whenever chat is
		// allowed.
		if ( !mChatAllowed )
		{
			mCommandLineBackground.Unparent();
		}
		else
		{
			mCommandLineBackground.SetParent(mBackground);
		}
	}

	/// <summary>
	/// Removes every item node and rebuilds one per stored entry, then scrolls to the bottom so the
	/// newest line shows; AddHistoryItem calls this for each new line.
	/// </summary>
	public void PopulateHistory ()
	{
		mHistoryList.RemoveItems (true);
		foreach (FPanelHistoryItemData data in mHistoryItems)
		{
			FPanelHistoryItem item = new FPanelHistoryItem(mHistoryItemSize, data);
			mHistoryList.AddItem(item);
		}

		mHistoryList.LayoutListContents (true, false);
		mHistoryList.MarkDirtyRecursive ();
		mHistoryList.ScrollToBottom ();
	}

	/// <summary>
	/// Removing before adding keeps the update handler from being registered twice when the panel
	/// re-enters the stage.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);

		PopulateHistory ();

		mTurningOff = false;
		ForceStayOpen = false;
	}

    /// <summary>
    /// Unregistering stops the countdown while the panel is off stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate (HandleUpdate);

		mTurningOff = false;
	}

	/// <summary>
	/// Counts down only while time is left, the panel is on stage, the open chat line has no text
	/// and WaitForChat is off. The epsilon test also fires when mTimeout lands exactly on zero; at
	/// 60 fps a 5 s timeout lasts about 300 frames.
	/// </summary>
	protected override void HandleUpdate ()
	{
		base.HandleUpdate ();

        if (mTimeout > 0.0f)
        {
            bool chatting = false;
            if (mCommandLineBackground.HasParent
                && !string.IsNullOrEmpty(mCommandLineEntry.Text))
            {
                chatting = true;
            }

			if (base.OnStage && !chatting && !WaitForChat)
			{
                mTimeout -= Time.deltaTime;
                if (mTimeout < Mathf.Epsilon)
                {
                    TurnOff();
                }
            }
        }
	}

	/// <summary>
	/// Escape is always consumed: the first press clears typed text, a press on an empty line flags
	/// turning off. Return with invalid text closes an open chat line or opens chat with the
	/// default timeout; with valid text and chat open it sends and clears. Valid text with chat
	/// closed falls through and returns false.
	/// </summary>
	public override bool HandleInput ()
	{
		if(Input.GetKeyDown( KeyCode.Escape) )
		{
            if (mCommandLineEntry != null && !string.IsNullOrEmpty(mCommandLineEntry.Text))
            {
                ClearCommandLine();
            }
            else
            {
                mTurningOff = true;
            }

			return true;
		}

        if (Input.GetKeyDown(KeyCode.Return))
        {
			if ( !FCoreUtil.Valid(mCommandLineEntry.Text) )
			{
				if (mCommandLineBackground.HasParent)
				{
					mTurningOff = true;
				}
				else {
					TurnOn(true, true);
				}
				
				return true;
			} 
			else if (mCommandLineBackground.HasParent)
            {
                if (FApp.VisWorld != null)
                {
                    FApp.VisWorld.SendChat(mCommandLineEntry.Text);
                }

                ClearCommandLine();

                return true;
            }
        }

		return false;
	}

	/// <summary>
	/// Looks the taunt up by the category index stored in the button. With no player meta or taunt
	/// it returns without closing; otherwise it sends the taunt name and calls TurnOff, which the
	/// stay-open flags can still block.
	/// </summary>
	protected void HandleTauntButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet ("UIButton");
		
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		TangoMeta.FMetaProtoTaunt Taunt = FApp.PlayerMeta.GetCurrentTaunt(button.Data);
		if (Taunt == null)
		{
			return;
		}
		
		if (FApp.VisWorld != null)
		{
			FApp.VisWorld.SendTaunt(Taunt.Name);
		}

		TurnOff ();
	}

    public void AddOutput(string text)
    {
        AddHistoryItem(text, FPanelHistoryItem.Types.Normal, FPanelHistoryItem.cColorNormal, false, false);
    }

    public void AddOutput(string text, Color color, bool bold)
    {
        AddHistoryItem(text, FPanelHistoryItem.Types.Normal, color, false, bold);
    }

    public void AddChat(string text, Color color)
    {
        AddHistoryItem(text, FPanelHistoryItem.Types.Chat, color, true, false);
    }

    /// <summary>
    /// Only back-to-back identical Error lines are dropped: error A, error A keeps one; error A,
    /// error B, error A keeps all three. Other types are never dropped.
    /// </summary>
    public void AddHistoryItem(string text, FPanelHistoryItem.Types textType, Color color, bool indent, bool bold)
    {
		// Prevents log spam of the same error message
		if (textType == FPanelHistoryItem.Types.Error && mHistoryItems.Count > 0)
		{
			FPanelHistoryItemData mLastData = mHistoryItems.GetLastObject();
			if (mLastData != null && mLastData.Type == FPanelHistoryItem.Types.Error && mLastData.Text == text)
			{
				return;
			}
		}

        FPanelHistoryItemData data = new FPanelHistoryItemData(text, textType, color, indent, bold);
        if (data != null)
        {
            mHistoryItems.Add(data);

            PopulateHistory();
        }
    }

    /// <summary>
    /// Appends one node without storing its data in mHistoryItems, so the next PopulateHistory
    /// rebuild removes it.
    /// </summary>
    protected void AddToList(FPanelHistoryItemData data)
    {
        FPanelHistoryItem newItem = new FPanelHistoryItem(mHistoryItemSize, data);
        mHistoryList.AddItem(newItem);

        mHistoryList.LayoutListContents(true, false);
        mHistoryList.MarkDirtyRecursive();
        mHistoryList.ScrollToBottom();
    }

    public void ClearHistory()
    {
        mHistoryItems.Clear();
        mHistoryList.RemoveItems(true);
        mHistoryList.MarkDirtyRecursive();
    }

    public void ClearCommandLine()
    {
        mCommandLineEntry.SetText(string.Empty, false);
    }

	/// <summary>
	/// Keeps chat and background only if the chat line is open and holds text; otherwise it turns
	/// on with chat detached and the background hidden.
	/// </summary>
	public void TurnOnLeaveChatOpen()
	{
		bool chat = false;
		if ( mCommandLineBackground.HasParent  && !string.IsNullOrEmpty(mCommandLineEntry.Text)  ){
			chat = true;
		}
		TurnOn (chat, chat);
	}

    public void TurnOn(bool chat, bool showBackground)
    {
        TurnOn(chat, showBackground, cDefaultTimeout);
    }

    /// <summary>
    /// The timeout is reset on every call, so calling again while shown restarts the countdown.
    /// Only when coming on stage does it enable the history screen collider, scroll to the bottom
    /// and clear the entry. An already open chat line keeps its text; the line is cleared only when
    /// newly attached, and it attaches only if chat is both requested and allowed.
    /// </summary>
    public void TurnOn(bool chat, bool showBackground, float timeout)
    {
        mTimeout = timeout;

        if (!base.OnStage)
        {
            if (FApp.PageVisWorld != null)
            {
                FApp.PageVisWorld.TurnOnHistoryScreenCollider();
            }

            SetParent(mPanelHistoryLogParent);
			if ( mHistoryList != null )
			{
				mHistoryList.ScrollToBottom();
			}

            ClearCommandLine();
        }

        if (chat && mChatAllowed)
        {
            if (!mCommandLineBackground.OnStage)
            {
                ClearCommandLine();
                mCommandLineBackground.SetParent(mBackground);
            }
        }
        else
        {		
			mCommandLineBackground.Unparent ();
        }

		if ( chat || showBackground )
		{
			mBackground.Visible = true;
		}
		else
		{
			mBackground.Visible = false;
		}
    }

    /// <summary>
    /// When neither flag blocks it, zeroes the countdown and detaches the panel, and
    /// HandleRemovedFromStage then unregisters the update handler.
    /// </summary>
    public void TurnOff()
    {
		if ( !WaitForChat && !ForceStayOpen )
		{
			mTimeout = 0.0f;

			if (FApp.PageVisWorld != null)
			{
				FApp.PageVisWorld.TurnOffHistoryScreenCollider();
			}

			Unparent();
		}
    }

	/// <summary>
	/// Scrolls by the panel height less one item height, and shows the background even if TurnOn
	/// had hidden it.
	/// </summary>
	public void PageUp()
	{
		if ( !mHistoryList.IsAtTop () )
		{
			mHistoryList.ScrollUp( mSize.y - FPanelHistoryItem.cHeight, true );
		}

		mBackground.Visible = true;
	}

	public void PageDown()
	{
		if ( !mHistoryList.IsAtBottom () )
		{
			mHistoryList.ScrollDown( mSize.y - FPanelHistoryItem.cHeight, true );
		}

		mBackground.Visible = true;
	}

    /// <summary>
    /// Stops running actions, empties the log and dialog entries, and unpauses FEntityActionDelay
    /// for the new game.
    /// </summary>
    public void StartGame()
    {
        StopAllActions(false);
		
        ClearHistory();

        mDialogEntries.Clear();
        mHistoryItems.Clear();

		mLastEntry = null;

		FEntityActionDelay.SetPaused(false);
    }

	/// <summary>
	/// SetPaused is called on the FEntityActionDelay class itself, not on this panel.
	/// </summary>
	public void DoPauseGameUI()
	{
		FEntityActionDelay.SetPaused(true);
	}

	public void DoResumeGameUI ()
	{
		FEntityActionDelay.SetPaused(false);
	}
}
