/*
 * Builds an in-game debug console panel with a button row on top, a scrolling history of console
 * output in the middle and a command-line text entry at the bottom, all sized from the screen when
 * it is constructed. Output, warning, error and command-executed events from FConsoleCore only
 * mark the history dirty. The per-frame update, hooked up only while the panel is on stage, then
 * rebuilds the list from FConsoleCore.History. Entered commands go to FConsoleCore.Execute and are
 * saved in the player's recent-command list. The next and previous buttons step through that list
 * with wrap-around, tracked by mHistoryIndex.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class FPanelConsole : FNode
{
    /// <summary>
    /// Pixel gap kept between the panel edge and the button row, history box and command line.
    /// </summary>
    public static readonly Vector2 cDefaultMargin = new Vector2(8.0f, 8.0f);

    /// <summary>
    /// Fraction of the screen height the console takes; the constructor also uses it as the grey
    /// level of the background colour.
    /// </summary>
    public const float cDefaultHeight = 0.3f;

    public const float cDefaultAlpha = 1.0f;

    /// <summary>
    /// Fixed pixel height of the command-line strip at the bottom of the panel.
    /// </summary>
    public const float cCommandLineHeight = 36.0f;

    protected Vector2 mSize = Vector2.zero;

    protected FSlicedSprite mBackground;

    protected FSlicedSprite mHistoryBackground;

    protected FUIScrollListGrid mHistoryList;

    protected Vector2 mHistorySize = Vector2.zero;

    /// <summary>
    /// Position in the player's saved command list currently shown on the command line; -1 means
    /// nothing is selected, so the next step starts from an end of the list.
    /// </summary>
    protected int mHistoryIndex = -1;

    protected FTextEntry mCommandLineEntry;

    protected Vector2 mCommandLineSize = Vector2.zero;

    protected FSlicedSprite mCommandLineBackground;

    protected float mConsoleHeight = cDefaultHeight;

    protected float mConsoleAlpha = cDefaultAlpha;

    // Buttons.
    protected FNodeStack mButtonStack;
    protected Vector2 mButtonStackSize = Vector2.zero;

    protected FUIButton mCloseButton;
    protected FUIButton mNextCommandButton;
    protected FUIButton mPreviousCommandButton;
    protected FUIButton mExecuteCommandButton;
    /// <summary>
    /// Buttons whose enabled state follows whether the meta connection allows game-server cheats;
    /// see UpdateCheatButtons.
    /// </summary>
    protected List<FUIButton> mCheatButtons = new List<FUIButton>();

    /// <summary>
    /// Set while HandleOutput runs, so an output event raised from inside it returns at once
    /// instead of re-entering.
    /// </summary>
    protected bool IsOutputting;

    public Vector2 Size { get { return mSize; } set { mSize = value; } }

    public float ConsoleHeight { get { return mConsoleHeight; } set { mConsoleHeight = value; } }

    public float ConsoleAlpha { get { return mConsoleAlpha; } set { mConsoleAlpha = value; } }

    public FPanelConsole()
        : base("PanelConsole")
    {
        // Example: on a 1920x1080 screen the panel is 1920 wide and 1080 * 0.3 = 324 high.
        mSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height * mConsoleHeight);
        // On an iPhone X the notch width is taken off both sides.
        if (FApp.OnIPhoneX())
            mSize.x -= FApp.cIPhoneXNotchSize.x * 2;
        mButtonStackSize = new Vector2(mSize.x - cDefaultMargin.x * 2, 64.0f);
        // The history gets what is left after the button row, the command line and four vertical
        // margins: for a 324-high panel, 324 - 64 - 36 - 32 = 192.
        mHistorySize = new Vector2(mSize.x - cDefaultMargin.x * 2, mSize.y - mButtonStackSize.y - cCommandLineHeight - (cDefaultMargin.y * 4.0f));
        mCommandLineSize = new Vector2(mSize.x - cDefaultMargin.x * 2, cCommandLineHeight);
        // Makes the first update fill the history list.
        HistoryDirty = true;

        // Background.
        mBackground = new FSlicedSprite("WhiteSquare.png");
        mBackground.SetParent(this);
        mBackground.Color = new Color(cDefaultHeight, cDefaultHeight, cDefaultHeight);

        // Buttons.
        mButtonStack = new FNodeStack("ConsoleButtonStack", FNodeStack.Modes.Horizontal, 32.0f);
        mButtonStack.SetParent(this);

        mCloseButton = new FUIButton(Name + ".CloseButton");
        mCloseButton.SetBackground("SpindleButtonClose.png");
        mCloseButton.AddHandleRelease(HandleCloseButton);
        mButtonStack.StackChild(mCloseButton, new Vector2(64.0f, 64.0f), new Vector2());

        mNextCommandButton = new FUIButton(Name + ".NextCommandButton");
        mNextCommandButton.SetBackground("SpindleButtonRound2.png");
        mNextCommandButton.SetText(FLoc.GetString("NextButton"), "DefaultStyleLight", 48.0f, 0.0f);
        mNextCommandButton.AddHandleRelease(HandleNextCommandButton);
        mButtonStack.StackChild(mNextCommandButton, new Vector2(200.0f, 64.0f), new Vector2());

        mPreviousCommandButton = new FUIButton(Name + ".PrevCommandButton");
        mPreviousCommandButton.SetBackground("SpindleButtonRound2.png");
        mPreviousCommandButton.SetText(FLoc.GetString("PrevButton"), "DefaultStyleLight", 48.0f, 0.0f);
        mPreviousCommandButton.AddHandleRelease(HandlePreviousCommandButton);
        mButtonStack.StackChild(mPreviousCommandButton, new Vector2(200.0f, 64.0f), new Vector2());

        mExecuteCommandButton = new FUIButton(Name + ".ExecuteCommandButton");
        mExecuteCommandButton.SetBackground("SpindleButtonRound2.png");
        mExecuteCommandButton.SetText(FLoc.GetString("ExecuteButton"), "DefaultStyleLight", 48.0f, 0.0f);
        mExecuteCommandButton.AddHandleRelease(HandleExecuteCommandButton);
        mButtonStack.StackChild(mExecuteCommandButton, new Vector2(200.0f, 64.0f), new Vector2());

        // History.
        mHistoryBackground = new FSlicedSprite("BlackSquare.png");
        mHistoryBackground.SetParent(this);

        mHistoryList = new FUIScrollListGrid("ServerListList", FUIScrollListGrid.Orientations.Vertical, true);
        mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
        // History rows are 32 px high and 32 px narrower than the list.
        mHistoryList.UpdateSizes(mHistorySize, new Vector2(mHistorySize.x - 32.0f, 32.0f), new Vector2(32.0f, mHistorySize.y));
        mHistoryList.SetParent(mHistoryBackground);

        // Command line.
        mCommandLineBackground = new FSlicedSprite("BlackSquare.png");
        mCommandLineBackground.SetParent(this);

        mCommandLineEntry = new FTextEntry("PanelConsoleCommandLineEntry", "FixedWidthStroke", 20.0f, HorizSide.Left, VertSide.CenterY, 256, false, false);
        mCommandLineEntry.SetParent(mCommandLineBackground);
        mCommandLineEntry.SetKeyboardAutocorrect(false);

        // Dock.
        mBackground.DockInside(this, InnerDock.TopLeft, mSize);
        mButtonStack.DockInside(this, InnerDock.Top, mButtonStackSize, cDefaultMargin.x, -cDefaultMargin.y);
        mHistoryBackground.DockInside(this, InnerDock.Top, mHistorySize, 0.0f, -mButtonStackSize.y - (cDefaultMargin.y * 2.0f));
        mHistoryList.ExpandToFill(mHistoryBackground, 0.0f, 0.0f);
        mCommandLineBackground.DockInside(this, InnerDock.Bottom, mCommandLineSize, 0.0f, cDefaultMargin.y);
        mCommandLineEntry.ExpandToFill(mCommandLineBackground, 0.0f, 0.0f);
        // Closing the on-screen keyboard runs the same path as the execute button.
        mCommandLineEntry.AddHandleAppKeyboardFinished(HandleAppKeyboardFinished);

        // Layout all list buttons.
        mHistoryList.LayoutListContents(true, false);
        mHistoryList.MarkDirtyRecursive();
        mHistoryList.ClipToExtents = true; // Important.
        // Each socket event from the meta connection re-checks whether the cheat buttons should be
        // enabled.
        FApp.MetaConnection.HaveSocketEvent += UpdateCheatButtons;

        SetNestedClippingRecursive(false);
    }

    // ----------------
    // History

    public bool HistoryDirty { get; set; }

    public void PopulateHistory()
    {
        // Cleared before rebuilding, so output raised during the rebuild marks it dirty again and
        // is picked up on the next frame.
        HistoryDirty = false;

        // Clear history.
        mHistoryList.RemoveItems(true);

        // With console spew disabled, the list stays empty after the clear above.
        if (FConfigCore.DisableConsoleSpew)
            return;

        // Add history.
        foreach (FConsoleHistoryEntry entry in FConsoleCore.History)
        {
            // Each history entry becomes one row, sized from the panel and carrying the entry's
            // text type.
            FConsoleHistoryItem item = new FConsoleHistoryItem(mSize, entry.Text, entry.TextType);
            mHistoryList.AddItem(item);
        }

        // Layout history.
        mHistoryList.LayoutListContents(true, false);
        mHistoryList.MarkDirtyRecursive(); // Important.
        // Shows the last entry after every rebuild.
        mHistoryList.ScrollToBottom();
        mHistoryList.SetRootMotionRecursiveThisAsRoot();
    }

    // ----------------
    // Core

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Each time the panel is shown, the command line starts empty and the history is rebuilt
        // on the next update.
        ClearCommandLine();
        HistoryDirty = true;
        mHistoryList.ScrollToBottom();

        // Removing before adding keeps a single subscription even if the panel is added to the
        // stage twice without being removed; the same holds for each console event below.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        FConsoleCore.OutputEvent -= HandleOutput;
        FConsoleCore.OutputEvent += HandleOutput;
        FConsoleCore.WarningEvent -= HandleOutput;
        FConsoleCore.WarningEvent += HandleOutput;
        FConsoleCore.ErrorEvent -= HandleOutput;
        FConsoleCore.ErrorEvent += HandleOutput;
        FConsoleCore.CommandExecutedEvent -= HandleCommandExecuted;
        FConsoleCore.CommandExecutedEvent += HandleCommandExecuted;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Undoes every hook from HandleAddedToStage, so a console that is off stage does no
        // per-frame work and no rebuilds.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        FConsoleCore.OutputEvent -= HandleOutput;
        FConsoleCore.WarningEvent -= HandleOutput;
        FConsoleCore.ErrorEvent -= HandleOutput;
        FConsoleCore.CommandExecutedEvent -= HandleCommandExecuted;
    }

    /// <summary>
    /// Runs once per frame while on stage, so many output events within one frame cause a single
    /// rebuild.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Update history.
        if (HistoryDirty)
            PopulateHistory();
    }

    /// <summary>
    /// Escape empties the command line and reports the input as handled; any other input returns
    /// false so it is passed on.
    /// </summary>
    public override bool HandleInput()
    {
        // Escape => Clear esc from command line.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ClearCommandLine();
            return true;
        }

        return false;
    }

    // ----------------
    // Input

    public void HandleAppKeyboardFinished(FNode node, string text)
    {
        // The text argument is ignored; the command is read from the entry itself.
        HandleCommandLineEnter();
    }

    /// <summary>
    /// Runs the typed text as a console command, adds it to the player's recent commands, and saves
    /// player data at once. It then clears the line, which also resets history stepping. Text that
    /// FCoreUtil.Valid rejects does nothing.
    /// </summary>
    public void HandleCommandLineEnter()
    {
        // No command line, no execute.
        if (!FCoreUtil.Valid(mCommandLineEntry.Text))
            return;

        // Execute from command line.
        FConsoleCore.Execute(mCommandLineEntry.Text);

        // Add to recent commands.
        FApp.PlayerData.AddConsoleCommand(mCommandLineEntry.Text);

        // Save PlayerData.
        FApp.PlayerData.Save();

        // Clear command line.
        ClearCommandLine();
    }

    // ----------------
    // Events

    public void HandleOutput(string text)
    {
        if (IsOutputting)
            return;

        IsOutputting = true;
        // Only marks the history dirty; the list is rebuilt in the next HandleUpdate.
        HistoryDirty = true;
        IsOutputting = false;
    }

    public void HandleCommandExecuted(string text)
    {
        HistoryDirty = true;
    }

    // ----------------
    // Command Line

    public void ClearCommandLine()
    {
        mCommandLineEntry.SetText(string.Empty);
        // Resetting the index makes the next or previous step start again from an end of the saved
        // list.
        mHistoryIndex = -1;
    }

    /// <summary>
    /// Steps backwards through saved commands with wrap-around: with three commands, the index goes
    /// -1, 2, 1, 0, 2.
    /// </summary>
    public void SelectPreviousCommand()
    {
        List<string> history = FApp.PlayerData.ConsoleCommands;
        // With no saved commands, the line is just cleared.
        if (history.Count <= 0)
        {
            ClearCommandLine();
            return;
        }

        if (mHistoryIndex < 0)
            mHistoryIndex = history.Count - 1;
        else
        {
            --mHistoryIndex;
            if (mHistoryIndex < 0)
                mHistoryIndex = history.Count - 1;
        }

        mCommandLineEntry.SetText(history[mHistoryIndex]);
    }

    /// <summary>
    /// Steps forwards with wrap-around: with three commands, the index goes -1, 0, 1, 2, 0.
    /// </summary>
    public void SelectNextCommand()
    {
        List<string> history = FApp.PlayerData.ConsoleCommands;
        if (history.Count <= 0)
        {
            ClearCommandLine();
            return;
        }

        if (mHistoryIndex < 0)
            mHistoryIndex = 0;
        else
        {
            ++mHistoryIndex;
            if (mHistoryIndex >= history.Count)
                mHistoryIndex = 0;
        }

        mCommandLineEntry.SetText(history[mHistoryIndex]);
    }

    // ----------------
    // Events

    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // Closing goes through the debug page's console toggle rather than removing this panel
        // directly.
        FApp.HUD.PageDebug.ToggleConsole();
    }

    protected void HandleNextCommandButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        SelectNextCommand();
    }

    protected void HandlePreviousCommandButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        SelectPreviousCommand();
    }

    protected void HandleExecuteCommandButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        HandleCommandLineEnter();
    }

    protected void UpdateCheatButtons()
    {
        bool allowCheats = FApp.MetaConnection.AllowGameServerCheats;
        if (mCheatButtons == null)
            return;

        for (int index = 0; index < mCheatButtons.Count; ++index)
        {
            FUIButton button = mCheatButtons[index];
            // Only buttons whose state differs from the allowed state are changed.
            if (button.Enabled != allowCheats)
                button.Enable(allowCheats);
        }
    }
}
