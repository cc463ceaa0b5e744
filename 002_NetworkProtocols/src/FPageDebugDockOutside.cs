/*
 * Builds an interactive test page for the DockOutside layout call. A reference node is centred in
 * a dialog, and sixteen other nodes are docked around its outside edges and corners, each with a
 * caption that shows its size and offset. The constructor builds the node tree once. LayoutPage
 * re-docks every element from the width, height and offset fields and rewrites the captions.
 * HandleInput maps numpad digits to a selected node index and arrow keys, with or without shift,
 * to 5-unit changes in that node's offset or size, then calls LayoutPage so the change shows at
 * once.
 */
using UnityEngine;

public class FPageDebugDockOutside : FUIPage
{
	protected FUICollider mBackground;
	protected FSprite mDialog;
	protected FLabel mTitle;
	protected FLabel mInstructions;
	protected FUIButton mBackButton;

	/// <summary>
	/// Index of the node that the arrow keys act on, matching the digit in the node's field name.
	/// The value 0 selects the reference node, and 5 has no node.
	/// </summary>
	protected int mCurrentDebugNode = 0;

	/// <summary>
	/// Reference node. It is centred in the dialog, and every other numbered node is docked outside
	/// it, so changing its size or offset moves all the others too.
	/// </summary>
	protected FNode mNode0 = null;
	protected FLabel mNode0Label = null;
	protected float mNode0Width = 500.0f;
	protected float mNode0Height = 500.0f;
	protected float mNode0OffsetX = 0.0f;
	protected float mNode0OffsetY = 0.0f;

	/// <summary>
	/// Side and corner nodes start at 100x100 and the aligned variants at 50x50. All offsets start
	/// at zero and change only through HandleInput.
	/// </summary>
	protected FNode mNode1 = null;
	protected FLabel mNode1Label = null;
	protected float mNode1Width = 100.0f;
	protected float mNode1Height = 100.0f;
	protected float mNode1OffsetX = 0.0f;
	protected float mNode1OffsetY = 0.0f;

	protected FNode mNode2 = null;
	protected FLabel mNode2Label = null;
	protected float mNode2Width = 100.0f;
	protected float mNode2Height = 100.0f;
	protected float mNode2OffsetX = 0.0f;
	protected float mNode2OffsetY = 0.0f;

	/// <summary>
	/// The aligned variants (2Left, 2Right, 4Top, 4Bottom, 6Top, 6Bottom, 8Left, 8Right) are never
	/// chosen by SetCurrentDebugNode or changed by HandleInput. Their size and offset keep these
	/// initial values, and they move only when mNode0 does.
	/// </summary>
	protected FNode mNode2Left = null;
	protected FLabel mNode2LeftLabel = null;
	protected float mNode2LeftWidth = 50.0f;
	protected float mNode2LeftHeight = 50.0f;
	protected float mNode2LeftOffsetX = 0.0f;
	protected float mNode2LeftOffsetY = 0.0f;

	protected FNode mNode2Right = null;
	protected FLabel mNode2RightLabel = null;
	protected float mNode2RightWidth = 50.0f;
	protected float mNode2RightHeight = 50.0f;
	protected float mNode2RightOffsetX = 0.0f;
	protected float mNode2RightOffsetY = 0.0f;

	protected FNode mNode3 = null;
	protected FLabel mNode3Label = null;
	protected float mNode3Width = 100.0f;
	protected float mNode3Height = 100.0f;
	protected float mNode3OffsetX = 0.0f;
	protected float mNode3OffsetY = 0.0f;

	protected FNode mNode4 = null;
	protected FLabel mNode4Label = null;
	protected float mNode4Width = 100.0f;
	protected float mNode4Height = 100.0f;
	protected float mNode4OffsetX = 0.0f;
	protected float mNode4OffsetY = 0.0f;

	protected FNode mNode4Top = null;
	protected FLabel mNode4TopLabel = null;
	protected float mNode4TopWidth = 50.0f;
	protected float mNode4TopHeight = 50.0f;
	protected float mNode4TopOffsetX = 0.0f;
	protected float mNode4TopOffsetY = 0.0f;

	protected FNode mNode4Bottom = null;
	protected FLabel mNode4BottomLabel = null;
	protected float mNode4BottomWidth = 50.0f;
	protected float mNode4BottomHeight = 50.0f;
	protected float mNode4BottomOffsetX = 0.0f;
	protected float mNode4BottomOffsetY = 0.0f;

	protected FNode mNode6 = null;
	protected FLabel mNode6Label = null;
	protected float mNode6Width = 100.0f;
	protected float mNode6Height = 100.0f;
	protected float mNode6OffsetX = 0.0f;
	protected float mNode6OffsetY = 0.0f;

	protected FNode mNode6Top = null;
	protected FLabel mNode6TopLabel = null;
	protected float mNode6TopWidth = 50.0f;
	protected float mNode6TopHeight = 50.0f;
	protected float mNode6TopOffsetX = 0.0f;
	protected float mNode6TopOffsetY = 0.0f;

	protected FNode mNode6Bottom = null;
	protected FLabel mNode6BottomLabel = null;
	protected float mNode6BottomWidth = 50.0f;
	protected float mNode6BottomHeight = 50.0f;
	protected float mNode6BottomOffsetX = 0.0f;
	protected float mNode6BottomOffsetY = 0.0f;

	protected FNode mNode7 = null;
	protected FLabel mNode7Label = null;
	protected float mNode7Width = 100.0f;
	protected float mNode7Height = 100.0f;
	protected float mNode7OffsetX = 0.0f;
	protected float mNode7OffsetY = 0.0f;

	protected FNode mNode8 = null;
	protected FLabel mNode8Label = null;
	protected float mNode8Width = 100.0f;
	protected float mNode8Height = 100.0f;
	protected float mNode8OffsetX = 0.0f;
	protected float mNode8OffsetY = 0.0f;

	protected FNode mNode8Left = null;
	protected FLabel mNode8LeftLabel = null;
	protected float mNode8LeftWidth = 50.0f;
	protected float mNode8LeftHeight = 50.0f;
	protected float mNode8LeftOffsetX = 0.0f;
	protected float mNode8LeftOffsetY = 0.0f;

	protected FNode mNode8Right = null;
	protected FLabel mNode8RightLabel = null;
	protected float mNode8RightWidth = 50.0f;
	protected float mNode8RightHeight = 50.0f;
	protected float mNode8RightOffsetX = 0.0f;
	protected float mNode8RightOffsetY = 0.0f;

	protected FNode mNode9 = null;
	protected FLabel mNode9Label = null;
	protected float mNode9Width = 100.0f;
	protected float mNode9Height = 100.0f;
	protected float mNode9OffsetX = 0.0f;
	protected float mNode9OffsetY = 0.0f;

//
// Methods
//
	public FPageDebugDockOutside (string name) : base(name)
	{
		// Both directions take 0.1 s. The dialog eases in with an overshooting BackOut curve and
		// out with QuadIn.
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.1f;
		TransitionDialogOutTime = 0.1f;

		// Fade times match the dialog tween times, so the fade and the dialog motion finish
		// together.
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;

		Modal = true;
		TransitionStyle = TransitionStyles.Fade;

		// Background
		mBackground = new FUICollider( "DebugDockOutside", false );
		mBackground.SetParent(this);

		// Dialog
		mDialog = new FSprite( "DialogDebugDockInside", "BlackSquare.png" );
		// The dialog sprite is the parent of the title, instructions, back button, node tree and
		// every caption.
		mDialog.SetParent(this);

		// Title
		mTitle = new FLabel( "DefaultStyleStroke", string.Empty, 96, true, true, false );
		mTitle.SetParent(mDialog);

		// Instructions
		mInstructions = new FLabel( "Plain", string.Empty, 48, true, true, false );
		mInstructions.SetParent(mDialog);

		// Back Button
		mBackButton = new FUIButton( "ButtonClose" );
		mBackButton.SetParent(mDialog);
		mBackButton.SetBackground( "SpindleButtonClose.png" );
		// The page closes on button release rather than on press. HandleBackButton has the
		// signature this registration expects.
		mBackButton.AddHandleRelease( this.HandleBackButton );

		// Only mNode0 hangs directly from the dialog, and the sixteen docked nodes are its
		// children. Their captions, created below, are children of the dialog rather than of the
		// nodes they describe.
		mNode0 = new FNode();
		mNode0.SetParent(mDialog);
		mNode1 = new FNode();
		mNode1.SetParent(mNode0);
		mNode2 = new FNode();
		mNode2.SetParent(mNode0);
		mNode2Left = new FNode();
		mNode2Left.SetParent(mNode0);
		mNode2Right = new FNode();
		mNode2Right.SetParent(mNode0);
		mNode3 = new FNode();
		mNode3.SetParent(mNode0);
		mNode4 = new FNode();
		mNode4.SetParent(mNode0);
		mNode4Top = new FNode();
		mNode4Top.SetParent(mNode0);
		mNode4Bottom = new FNode();
		mNode4Bottom.SetParent(mNode0);
		mNode6 = new FNode();
		mNode6.SetParent(mNode0);
		mNode6Top = new FNode();
		mNode6Top.SetParent(mNode0);
		mNode6Bottom = new FNode();
		mNode6Bottom.SetParent(mNode0);
		mNode7 = new FNode();
		mNode7.SetParent(mNode0);
		mNode8 = new FNode();
		mNode8.SetParent(mNode0);
		mNode8Left = new FNode();
		mNode8Left.SetParent(mNode0);
		mNode8Right = new FNode();
		mNode8Right.SetParent(mNode0);
		mNode9 = new FNode();
		mNode9.SetParent(mNode0);

		// All captions share the Plain style at size 24 and start empty. LayoutPage writes their
		// text on every pass, so their content here never shows.
		mNode0Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode0Label.SetParent(mDialog);
		mNode1Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode1Label.SetParent(mDialog);
		mNode2Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode2Label.SetParent(mDialog);
		mNode2LeftLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode2LeftLabel.SetParent(mDialog);
		mNode2RightLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode2RightLabel.SetParent(mDialog);
		mNode3Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode3Label.SetParent(mDialog);
		mNode4Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode4Label.SetParent(mDialog);
		mNode4TopLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode4TopLabel.SetParent(mDialog);
		mNode4BottomLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode4BottomLabel.SetParent(mDialog);
		mNode6Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode6Label.SetParent(mDialog);
		mNode6TopLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode6TopLabel.SetParent(mDialog);
		mNode6BottomLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode6BottomLabel.SetParent(mDialog);
		mNode7Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode7Label.SetParent(mDialog);
		mNode8Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode8Label.SetParent(mDialog);
		mNode8LeftLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode8LeftLabel.SetParent(mDialog);
		mNode8RightLabel = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode8RightLabel.SetParent(mDialog);
		mNode9Label = new FLabel( "Plain", string.Empty, 24, true, true, false );
		mNode9Label.SetParent(mDialog);
	}

	public override void LayoutPage()
	{
		// The base layout runs first, so this page's docking applies on top of whatever it sets.
		base.LayoutPage();

		// The background is sized to the whole screen and centred on the page.
		mBackground.SetSize( Futile.Screen.Size );
		mBackground.DockInside( this, InnerDock.Center, Futile.Screen.Size );

		mDialog.DockInside( this, InnerDock.Center, Futile.Screen.Size );
		{
			mTitle.Text = "Debugging DockOutside()";
			mTitle.Color = FUI.Colors.UITitle;
			// The title spans the screen width in a 50-unit band at the dialog's top. It is docked
			// before the instructions, which are placed relative to it.
			mTitle.DockInside( mDialog, InnerDock.Top, Futile.Screen.Width, 50.0f );

			mInstructions.Text = "Use numpad 0-9 (excluding 5) to select node to modify.  Arrow keys to adjust offsets.  shift+arrow keys to adjust size.";
			mInstructions.Color = Color.blue;
			// The instructions sit directly under the title. The reference caption then docks
			// under the instructions, so this order matters.
			mInstructions.DockOutside( mTitle, OuterDock.Bottom, Futile.Screen.Width, 50.0f );

			mBackButton.DockInside( mDialog, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset );

			// The reference node is centred and then shifted by its offset. For example, after two
			// Right presses with node 0 selected, mNode0OffsetX is 10 and the caption reads "REF:
			// 500x500 + (10,0)".
			mNode0.DockInside( mDialog, InnerDock.Center, mNode0Width, mNode0Height, mNode0OffsetX, mNode0OffsetY );
			{
				// This caption is anchored under the instructions, not next to mNode0, so it stays
				// in place while the reference node moves.
				mNode0Label.DockOutside( mInstructions, OuterDock.Bottom, 300.0f, 50.0f );
				mNode0Label.Text = string.Format("REF: {0}x{1} + ({2},{3})", mNode0Width, mNode0Height, mNode0OffsetX, mNode0OffsetY);

				// Each surrounding node is docked against mNode0 after mNode0 has been placed in
				// this pass. Its caption is then docked against the node, so the caption must come
				// second.
				mNode1.DockOutside( mNode0, OuterDock.TopLeft, mNode1Width, mNode1Height, mNode1OffsetX, mNode1OffsetY );
				{
					mNode1Label.DockOutside( mNode1, OuterDock.Top, 300.0f, 50.0f );
					mNode1Label.Text = string.Format("TopLeft: {0}x{1} + ({2},{3})", mNode1Width, mNode1Height, mNode1OffsetX, mNode1OffsetY);
				}

				mNode2.DockOutside( mNode0, OuterDock.Top, mNode2Width, mNode2Height, mNode2OffsetX, mNode2OffsetY );
				{
					mNode2Label.DockOutside( mNode2, OuterDock.Top, 300.0f, 50.0f );
					mNode2Label.Text = string.Format("Top: {0}x{1} + ({2},{3})", mNode2Width, mNode2Height, mNode2OffsetX, mNode2OffsetY);
				}

				// TopAlignLeft and TopAlignRight dock on the same side of mNode0 as mNode2. Their
				// captions also go above them.
				mNode2Left.DockOutside( mNode0, OuterDock.TopAlignLeft, mNode2LeftWidth, mNode2LeftHeight, mNode2LeftOffsetX, mNode2LeftOffsetY );
				{
					mNode2LeftLabel.DockOutside( mNode2Left, OuterDock.Top, 300.0f, 50.0f );
					mNode2LeftLabel.Text = string.Format("TopAlignLeft: {0}x{1} + ({2},{3})", mNode2LeftWidth, mNode2LeftHeight, mNode2LeftOffsetX, mNode2LeftOffsetY);
				}

				mNode2Right.DockOutside( mNode0, OuterDock.TopAlignRight, mNode2RightWidth, mNode2RightHeight, mNode2RightOffsetX, mNode2RightOffsetY );
				{
					mNode2RightLabel.DockOutside( mNode2Right, OuterDock.Top, 300.0f, 50.0f );
					mNode2RightLabel.Text = string.Format("TopAlignRight: {0}x{1} + ({2},{3})", mNode2RightWidth, mNode2RightHeight, mNode2RightOffsetX, mNode2RightOffsetY);
				}

				mNode3.DockOutside( mNode0, OuterDock.TopRight, mNode3Width, mNode3Height, mNode3OffsetX, mNode3OffsetY );
				{
					mNode3Label.DockOutside( mNode3, OuterDock.Top, 300.0f, 50.0f );
					mNode3Label.Text = string.Format("TopRight: {0}x{1} + ({2},{3})", mNode3Width, mNode3Height, mNode3OffsetX, mNode3OffsetY);
				}

				mNode4.DockOutside( mNode0, OuterDock.Left, mNode4Width, mNode4Height, mNode4OffsetX, mNode4OffsetY );
				{
					mNode4Label.DockOutside( mNode4, OuterDock.Top, 300.0f, 50.0f );
					mNode4Label.Text = string.Format("Left: {0}x{1} + ({2},{3})", mNode4Width, mNode4Height, mNode4OffsetX, mNode4OffsetY);
				}

				// On the left and right sides, the plain Left and Right captions sit above their
				// nodes. The AlignTop and AlignBottom captions sit below theirs.
				mNode4Top.DockOutside( mNode0, OuterDock.LeftAlignTop, mNode4TopWidth, mNode4TopHeight, mNode4TopOffsetX, mNode4TopOffsetY );
				{
					mNode4TopLabel.DockOutside( mNode4Top, OuterDock.Bottom, 300.0f, 50.0f );
					mNode4TopLabel.Text = string.Format("LeftAlignTop: {0}x{1} + ({2},{3})", mNode4TopWidth, mNode4TopHeight, mNode4TopOffsetX, mNode4TopOffsetY);
				}

				mNode4Bottom.DockOutside( mNode0, OuterDock.LeftAlignBottom, mNode4BottomWidth, mNode4BottomHeight, mNode4BottomOffsetX, mNode4BottomOffsetY );
				{
					mNode4BottomLabel.DockOutside( mNode4Bottom, OuterDock.Bottom, 300.0f, 50.0f );
					mNode4BottomLabel.Text = string.Format("LeftAlignBottom: {0}x{1} + ({2},{3})", mNode4BottomWidth, mNode4BottomHeight, mNode4BottomOffsetX, mNode4BottomOffsetY);
				}

				mNode6.DockOutside( mNode0, OuterDock.Right, mNode6Width, mNode6Height, mNode6OffsetX, mNode6OffsetY );
				{
					mNode6Label.DockOutside( mNode6, OuterDock.Top, 300.0f, 50.0f );
					mNode6Label.Text = string.Format("Right: {0}x{1} + ({2},{3})", mNode6Width, mNode6Height, mNode6OffsetX, mNode6OffsetY);
				}

				mNode6Top.DockOutside( mNode0, OuterDock.RightAlignTop, mNode6TopWidth, mNode6TopHeight, mNode6TopOffsetX, mNode6TopOffsetY );
				{
					mNode6TopLabel.DockOutside( mNode6Top, OuterDock.Bottom, 300.0f, 50.0f );
					mNode6TopLabel.Text = string.Format("RightAlignTop: {0}x{1} + ({2},{3})", mNode6TopWidth, mNode6TopHeight, mNode6TopOffsetX, mNode6TopOffsetY);
				}

				mNode6Bottom.DockOutside( mNode0, OuterDock.RightAlignBottom, mNode6BottomWidth, mNode6BottomHeight, mNode6BottomOffsetX, mNode6BottomOffsetY );
				{
					mNode6BottomLabel.DockOutside( mNode6Bottom, OuterDock.Bottom, 300.0f, 50.0f );
					mNode6BottomLabel.Text = string.Format("RightAlignBottom: {0}x{1} + ({2},{3})", mNode6BottomWidth, mNode6BottomHeight, mNode6BottomOffsetX, mNode6BottomOffsetY);
				}

				// Every node on the bottom side or a bottom corner puts its caption below itself,
				// keeping it clear of mNode0.
				mNode7.DockOutside( mNode0, OuterDock.BottomLeft, mNode7Width, mNode7Height, mNode7OffsetX, mNode7OffsetY );
				{
					mNode7Label.DockOutside( mNode7, OuterDock.Bottom, 300.0f, 50.0f );
					mNode7Label.Text = string.Format("BottomLeft: {0}x{1} + ({2},{3})", mNode7Width, mNode7Height, mNode7OffsetX, mNode7OffsetY);
				}

				mNode8.DockOutside( mNode0, OuterDock.Bottom, mNode8Width, mNode8Height, mNode8OffsetX, mNode8OffsetY );
				{
					mNode8Label.DockOutside( mNode8, OuterDock.Bottom, 300.0f, 50.0f );
					mNode8Label.Text = string.Format("Bottom: {0}x{1} + ({2},{3})", mNode8Width, mNode8Height, mNode8OffsetX, mNode8OffsetY);
				}

				mNode8Left.DockOutside( mNode0, OuterDock.BottomAlignLeft, mNode8LeftWidth, mNode8LeftHeight, mNode8LeftOffsetX, mNode8LeftOffsetY );
				{
					mNode8LeftLabel.DockOutside( mNode8Left, OuterDock.Bottom, 300.0f, 50.0f );
					mNode8LeftLabel.Text = string.Format("BottomAlignLeft: {0}x{1} + ({2},{3})", mNode8LeftWidth, mNode8LeftHeight, mNode8LeftOffsetX, mNode8LeftOffsetY);
				}

				mNode8Right.DockOutside( mNode0, OuterDock.BottomAlignRight, mNode8RightWidth, mNode8RightHeight, mNode8RightOffsetX, mNode8RightOffsetY );
				{
					mNode8RightLabel.DockOutside( mNode8Right, OuterDock.Bottom, 300.0f, 50.0f );
					mNode8RightLabel.Text = string.Format("BottomAlignRight: {0}x{1} + ({2},{3})", mNode8RightWidth, mNode8RightHeight, mNode8RightOffsetX, mNode8RightOffsetY);
				}

				mNode9.DockOutside( mNode0, OuterDock.BottomRight, mNode9Width, mNode9Height, mNode9OffsetX, mNode9OffsetY );
				{
					mNode9Label.DockOutside( mNode9, OuterDock.Bottom, 300.0f, 50.0f );
					mNode9Label.Text = string.Format("BottomRight: {0}x{1} + ({2},{3})", mNode9Width, mNode9Height, mNode9OffsetX, mNode9OffsetY);
				}
			}

		}

		// Re-applies the selection tint after each layout pass, so the red node matches the stored
		// mCurrentDebugNode. This holds even if SetCurrentDebugNode was last called with an
		// out-of-range value.
		SetCurrentDebugNode(mCurrentDebugNode);

		// Called last, so it covers every docking, text and colour change made above in this pass.
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Stores n only when it lies in 0–9, but recolours using n itself rather than the stored
	/// value. With n = 5, the 5 is stored and every node turns white. With n = 12, the old
	/// selection is kept, yet every node still turns white until the next LayoutPage re-tints the
	/// stored index. The aligned variant nodes are never tinted.
	/// </summary>
	public void SetCurrentDebugNode(int n)
	{
		if(n >= 0 && n < 10)
			mCurrentDebugNode = n;

		if(n == 0)
			mNode0.Color = Color.red;
		else
			mNode0.Color = Color.white;

		if(n == 1)
			mNode1.Color = Color.red;
		else
			mNode1.Color = Color.white;

		if(n == 2)
			mNode2.Color = Color.red;
		else
			mNode2.Color = Color.white;

		if(n == 3)
			mNode3.Color = Color.red;
		else
			mNode3.Color = Color.white;

		if(n == 4)
			mNode4.Color = Color.red;
		else
			mNode4.Color = Color.white;

		if(n == 6)
			mNode6.Color = Color.red;
		else
			mNode6.Color = Color.white;

		if(n == 7)
			mNode7.Color = Color.red;
		else
			mNode7.Color = Color.white;

		if(n == 8)
			mNode8.Color = Color.red;
		else
			mNode8.Color = Color.white;

		if(n == 9)
			mNode9.Color = Color.red;
		else
			mNode9.Color = Color.white;
	}

	/// <summary>
	/// Adds nothing beyond the base behaviour. Layout is left to LayoutPage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	/// <summary>
	/// Tests keys in a fixed order and handles only the first match per call, returning true there.
	/// False means none of this page's keys went down this frame. Every handled key except Escape
	/// ends by calling LayoutPage, so positions and captions refresh at once.
	/// </summary>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");

			return true;
		}

		// Selecting a node changes no size or offset. LayoutPage still runs, reapplying the tint
		// and re-docking everything.
		if(Input.GetKeyDown(KeyCode.Keypad0))
		{
			SetCurrentDebugNode(0);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad1))
		{
			SetCurrentDebugNode(1);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad2))
		{
			SetCurrentDebugNode(2);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad3))
		{
			SetCurrentDebugNode(3);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad4))
		{
			SetCurrentDebugNode(4);

			LayoutPage();
			return true;
		}

		// There is no Keypad5 branch, so index 5 cannot be picked from the keyboard.
		if(Input.GetKeyDown(KeyCode.Keypad6))
		{
			SetCurrentDebugNode(6);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad7))
		{
			SetCurrentDebugNode(7);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad8))
		{
			SetCurrentDebugNode(8);

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.Keypad9))
		{
			SetCurrentDebugNode(9);

			LayoutPage();
			return true;
		}

		// Plain arrows move the selected node's offset by 5 units: Up and Down change Y, Left and
		// Right change X. The shift test separates these branches from the resize branches further
		// down. The range check mirrors SetCurrentDebugNode, and index 5 matches no case, so it
		// changes nothing but still triggers a layout.
		if(Input.GetKeyDown(KeyCode.UpArrow) && !FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				// For example, with node 2 selected, three Up presses take mNode2OffsetY from 0 to
				// 15. The caption then reads "Top: 100x100 + (0,15)".
				mNode0OffsetY += 5.0f;
				break;
			case 1:
				mNode1OffsetY += 5.0f;
				break;
			case 2:
				mNode2OffsetY += 5.0f;
				break;
			case 3:
				mNode3OffsetY += 5.0f;
				break;
			case 4:
				mNode4OffsetY += 5.0f;
				break;
			case 6:
				mNode6OffsetY += 5.0f;
				break;
			case 7:
				mNode7OffsetY += 5.0f;
				break;
			case 8:
				mNode8OffsetY += 5.0f;
				break;
			case 9:
				mNode9OffsetY += 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Down lowers the selected node's Y offset by 5 per press, the exact reverse of the Up
		// branch above.
		if(Input.GetKeyDown(KeyCode.DownArrow) && !FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0OffsetY -= 5.0f;
				break;
			case 1:
				mNode1OffsetY -= 5.0f;
				break;
			case 2:
				mNode2OffsetY -= 5.0f;
				break;
			case 3:
				mNode3OffsetY -= 5.0f;
				break;
			case 4:
				mNode4OffsetY -= 5.0f;
				break;
			case 6:
				mNode6OffsetY -= 5.0f;
				break;
			case 7:
				mNode7OffsetY -= 5.0f;
				break;
			case 8:
				mNode8OffsetY -= 5.0f;
				break;
			case 9:
				mNode9OffsetY -= 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Left lowers the X offset by 5 per press. Right, below, raises it by the same step.
		if(Input.GetKeyDown(KeyCode.LeftArrow) && !FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0OffsetX -= 5.0f;
				break;
			case 1:
				mNode1OffsetX -= 5.0f;
				break;
			case 2:
				mNode2OffsetX -= 5.0f;
				break;
			case 3:
				mNode3OffsetX -= 5.0f;
				break;
			case 4:
				mNode4OffsetX -= 5.0f;
				break;
			case 6:
				mNode6OffsetX -= 5.0f;
				break;
			case 7:
				mNode7OffsetX -= 5.0f;
				break;
			case 8:
				mNode8OffsetX -= 5.0f;
				break;
			case 9:
				mNode9OffsetX -= 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		if(Input.GetKeyDown(KeyCode.RightArrow) && !FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0OffsetX += 5.0f;
				break;
			case 1:
				mNode1OffsetX += 5.0f;
				break;
			case 2:
				mNode2OffsetX += 5.0f;
				break;
			case 3:
				mNode3OffsetX += 5.0f;
				break;
			case 4:
				mNode4OffsetX += 5.0f;
				break;
			case 6:
				mNode6OffsetX += 5.0f;
				break;
			case 7:
				mNode7OffsetX += 5.0f;
				break;
			case 8:
				mNode8OffsetX += 5.0f;
				break;
			case 9:
				mNode9OffsetX += 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Shift with an arrow resizes the selected node instead of moving it: Up and Down change
		// the height, Left and Right change the width, 5 units per press. Nothing clamps the
		// result. A 100-unit node reaches 0 after twenty Shift+Down presses and goes negative
		// after that.
		if(Input.GetKeyDown(KeyCode.UpArrow) && FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0Height += 5.0f;
				break;
			case 1:
				mNode1Height += 5.0f;
				break;
			case 2:
				mNode2Height += 5.0f;
				break;
			case 3:
				mNode3Height += 5.0f;
				break;
			case 4:
				mNode4Height += 5.0f;
				break;
			case 6:
				mNode6Height += 5.0f;
				break;
			case 7:
				mNode7Height += 5.0f;
				break;
			case 8:
				mNode8Height += 5.0f;
				break;
			case 9:
				mNode9Height += 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Shift+Down shrinks the height by 5. The caption shows the new value after LayoutPage,
		// for example "Bottom: 100x95 + (0,0)" for node 8.
		if(Input.GetKeyDown(KeyCode.DownArrow) && FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0Height -= 5.0f;
				break;
			case 1:
				mNode1Height -= 5.0f;
				break;
			case 2:
				mNode2Height -= 5.0f;
				break;
			case 3:
				mNode3Height -= 5.0f;
				break;
			case 4:
				mNode4Height -= 5.0f;
				break;
			case 6:
				mNode6Height -= 5.0f;
				break;
			case 7:
				mNode7Height -= 5.0f;
				break;
			case 8:
				mNode8Height -= 5.0f;
				break;
			case 9:
				mNode9Height -= 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Shift+Left narrows the selected node. For example, node 0 goes from 500 to 490 wide
		// after two presses, and every node docked around it is re-docked against the new width.
		if(Input.GetKeyDown(KeyCode.LeftArrow) && FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0Width -= 5.0f;
				break;
			case 1:
				mNode1Width -= 5.0f;
				break;
			case 2:
				mNode2Width -= 5.0f;
				break;
			case 3:
				mNode3Width -= 5.0f;
				break;
			case 4:
				mNode4Width -= 5.0f;
				break;
			case 6:
				mNode6Width -= 5.0f;
				break;
			case 7:
				mNode7Width -= 5.0f;
				break;
			case 8:
				mNode8Width -= 5.0f;
				break;
			case 9:
				mNode9Width -= 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// Shift+Right widens the selected node by 5 per press, the exact reverse of Shift+Left.
		if(Input.GetKeyDown(KeyCode.RightArrow) && FApp.HUD.IsShiftDown && mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
		{
			switch(mCurrentDebugNode)
			{
			case 0:
				mNode0Width += 5.0f;
				break;
			case 1:
				mNode1Width += 5.0f;
				break;
			case 2:
				mNode2Width += 5.0f;
				break;
			case 3:
				mNode3Width += 5.0f;
				break;
			case 4:
				mNode4Width += 5.0f;
				break;
			case 6:
				mNode6Width += 5.0f;
				break;
			case 7:
				mNode7Width += 5.0f;
				break;
			case 8:
				mNode8Width += 5.0f;
				break;
			case 9:
				mNode9Width += 5.0f;
				break;
			}

			LayoutPage();
			return true;
		}

		// No key of interest went down this frame.
		return false;
	}
	/// <summary>
	/// Plays the close sound and removes this page from the HUD.
	/// </summary>
	protected void HandleBackButton( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
		FApp.HUD.RemovePage( this );
	}
}
