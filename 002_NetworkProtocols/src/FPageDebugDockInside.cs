/*
 * Shows a modal full-screen debug page for trying out DockInside placements. A 500x500 reference
 * node is docked at the centre of the dialog, and nine 100x100 child nodes are docked inside it,
 * one for each InnerDock position from TopLeft to BottomRight. The constructor builds the node
 * tree once. LayoutPage re-runs every dock call from the per-node width, height and offset fields,
 * rewrites each node's caption and re-applies the red highlight. HandleInput is the only code that
 * changes those fields: numpad keys pick a node, arrow keys move it, shift plus arrow keys resize
 * it, and every change is followed by a full LayoutPage.
 */
using System;

using UnityEngine;

public class FPageDebugDockInside : FUIPage
{
    
    /// <summary>
    /// Screen-sized collider. LayoutPage resizes it to Futile.Screen.Size and re-docks it on every
    /// layout, so it follows the screen size each time the page is laid out again.
    /// </summary>
    protected FUICollider mBackground;

    /// <summary>
    /// Parent of the title, the instructions, the close button, the reference node and all ten
    /// captions. Docking it at the screen centre therefore places everything on this page except
    /// the background.
    /// </summary>
    protected FSprite     mDialog;
    protected FLabel      mTitle;
    protected FLabel      mInstructions;
    protected FUIButton   mBackButton;

    /// <summary>
    /// Index 0-9 of the node that the arrow keys edit and that is tinted red. It starts at 0, so
    /// the reference node is selected when the page first lays out. SetCurrentDebugNode only stores
    /// values from 0 to 9.
    /// </summary>
    protected int mCurrentDebugNode;

    /// <summary>
    /// Reference node: docked at the centre of mDialog and parent of nodes 1-9, which all dock
    /// inside it. Changing its size or offset changes the box the other nine dock against. Its
    /// 500x500 default leaves room for nine 100x100 children to be told apart.
    /// </summary>
    protected FNode mNode0;
    protected FLabel mNode0Label;
    /// <summary>
    /// Offsets start at 0 and change in steps of 5 under the plain arrow keys. They are passed as
    /// the last two DockInside arguments.
    /// </summary>
    protected float mNode0OffsetX;
    protected float mNode0OffsetY;
    /// <summary>
    /// Width and height are the box size handed to DockInside. They change in steps of 5 under
    /// shift plus arrow keys.
    /// </summary>
    protected float mNode0Width = 500;
    protected float mNode0Height = 500;

    /// <summary>
    /// Nodes 1-9 follow the same pattern. Node N takes the Nth InnerDock position in reading order:
    /// 1 TopLeft, 2 Top, 3 TopRight, 4 Left, 5 Center, 6 Right, 7 BottomLeft, 8 Bottom, 9
    /// BottomRight.
    /// </summary>
    protected FNode mNode1;
    protected FLabel mNode1Label;
    protected float mNode1OffsetX;
    protected float mNode1OffsetY;
    /// <summary>
    /// Nothing clamps the child sizes. A 100-unit dimension reaches 0 after twenty shrinking
    /// presses and goes negative after that.
    /// </summary>
    protected float mNode1Width = 100;
    protected float mNode1Height = 100;

    protected FNode mNode2;
    protected FLabel mNode2Label;
    protected float mNode2OffsetX;
    protected float mNode2OffsetY;
    protected float mNode2Width = 100;
    protected float mNode2Height = 100;

    protected FNode mNode3;
    protected FLabel mNode3Label;
    protected float mNode3OffsetX;
    protected float mNode3OffsetY;
    protected float mNode3Width = 100;
    protected float mNode3Height = 100;

    protected FNode mNode4;
    protected FLabel mNode4Label;
    protected float mNode4OffsetX;
    protected float mNode4OffsetY;
    protected float mNode4Width = 100;
    protected float mNode4Height = 100;

    protected FNode mNode5;
    protected FLabel mNode5Label;
    protected float mNode5OffsetX;
    protected float mNode5OffsetY;
    protected float mNode5Width = 100;
    protected float mNode5Height = 100;

    protected FNode mNode6;
    protected FLabel mNode6Label;
    protected float mNode6OffsetX;
    protected float mNode6OffsetY;
    protected float mNode6Width = 100;
    protected float mNode6Height = 100;

    protected FNode mNode7;
    protected FLabel mNode7Label;
    protected float mNode7OffsetX;
    protected float mNode7OffsetY;
    protected float mNode7Width = 100;
    protected float mNode7Height = 100;

    protected FNode mNode8;
    protected FLabel mNode8Label;
    protected float mNode8OffsetX;
    protected float mNode8OffsetY;
    protected float mNode8Width = 100;
    protected float mNode8Height = 100;

    protected FNode mNode9;
    protected FLabel mNode9Label;
    protected float mNode9OffsetX;
    protected float mNode9OffsetY;
    protected float mNode9Width = 100;
    protected float mNode9Height = 100;

    /// <summary>
    /// Builds the node tree and hooks up the close button. It sets no sizes, positions or caption
    /// text; LayoutPage fills all of those in.
    /// </summary>
    public FPageDebugDockInside(string name) : base( name )
    {
        // Dialog transitions ease in with ExpoOut and out with SineIn. Both the dialog and the
        // fade transitions use a time of 0.1 each way.
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;

        TransitionDialogInTime  = 0.1f;
        TransitionDialogOutTime = 0.1f;

        TransitionFadeInTime  = 0.1f;
        TransitionFadeOutTime = 0.1f;

        // Modal and TransitionStyle are only stored here; this page does not read them again.
        Modal = true;
        TransitionStyle = TransitionStyles.Fade;

        mBackground = new FUICollider("DebugDockInside", false);
        mBackground.SetParent( this );

        mDialog = new FSprite( "DialogDebugDockInside", "BlackSquare.png" );
        mDialog.SetParent( this );

        // Title and instructions start with empty text, and LayoutPage assigns their strings and
        // colours.
        mTitle = new FLabel( "DefaultStyleStroke", string.Empty, 96f, true, true, false );
        mTitle.SetParent( mDialog );

        mInstructions = new FLabel( "Plain", string.Empty, 48f, true, true, false );
        mInstructions.SetParent( mDialog );

        mBackButton = new FUIButton( "ButtonClose" );
        mBackButton.SetParent( mDialog );
        mBackButton.SetBackground( "SpindleButtonClose.png" );
        // Releasing the close button runs HandleBackButton.
        mBackButton.AddHandleRelease( HandleBackButton );

        // mNode0 hangs from mDialog, while nodes 1-9 hang from mNode0. The captions below are
        // parented to mDialog instead, so they are not children of the nodes they describe.
        mNode0 = new FNode();
        mNode0.SetParent( mDialog );

        mNode1 = new FNode();
        mNode1.SetParent( mNode0 );

        mNode2 = new FNode();
        mNode2.SetParent( mNode0 );

        mNode3 = new FNode();
        mNode3.SetParent( mNode0 );

        mNode4 = new FNode();
        mNode4.SetParent( mNode0 );

        mNode5 = new FNode();
        mNode5.SetParent( mNode0 );

        mNode6 = new FNode();
        mNode6.SetParent( mNode0 );

        mNode7 = new FNode();
        mNode7.SetParent( mNode0 );

        mNode8 = new FNode();
        mNode8.SetParent( mNode0 );

        mNode9 = new FNode();
        mNode9.SetParent( mNode0 );

        // All ten captions use the same 24-point Plain style and start empty. LayoutPage rewrites
        // their text on every layout.
        mNode0Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode0Label.SetParent( mDialog );

        mNode1Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode1Label.SetParent( mDialog );

        mNode2Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode2Label.SetParent( mDialog );

        mNode3Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode3Label.SetParent( mDialog );

        mNode4Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode4Label.SetParent( mDialog );

        mNode5Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode5Label.SetParent( mDialog );

        mNode6Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode6Label.SetParent( mDialog );

        mNode7Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode7Label.SetParent( mDialog );

        mNode8Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode8Label.SetParent( mDialog );

        mNode9Label = new FLabel( "Plain", string.Empty, 24f, true, true, false );
        mNode9Label.SetParent( mDialog );

    }

    /// <summary>
    /// Recomputes the whole page from the fields, which is why HandleInput can change one number
    /// and call this to show the effect. Docks are issued top-down: background and dialog, then
    /// title, instructions and close button, then mNode0 before nodes 1-9 and each node before its
    /// caption.
    /// </summary>
    public override void LayoutPage()
    {
        // Always call the base.
        base.LayoutPage();

        // Background and dialog are both docked at the centre with the full screen width and
        // height.
        mBackground.SetSize( Futile.Screen.Size );
        mBackground.DockInside( this, InnerDock.Center, Futile.Screen.Width, Futile.Screen.Height );
        mDialog.DockInside( this, InnerDock.Center, Futile.Screen.Width, Futile.Screen.Height );

        // Position the labels.
        mTitle.Text = "Debugging DockInside()";
        mTitle.Color = FUI.Colors.White;
        mTitle.DockInside( mDialog, InnerDock.Top, Futile.Screen.Width, 50 );

        mInstructions.Text = "Use numpad 0-9 to select node to modify.  Arrow keys to adjust offsets.  shift+arrow keys to adjust size.";
        mInstructions.Color = Color.blue;
        // Instructions dock outside the title at BottomLeft, and the reference caption then docks
        // below the instructions. The three lines stack downward from the top of the dialog.
        mInstructions.DockOutside( mTitle, OuterDock.BottomLeft, Futile.Screen.Width, 50 );

        // Close button goes in the dialog's top-left corner, with size and offset taken from
        // FUI.Buttons.
        mBackButton.DockInside( mDialog, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset );

        // Reference node is docked at the dialog centre with its own editable size and offset.
        mNode0.DockInside( mDialog, InnerDock.Center, mNode0Width, mNode0Height, mNode0OffsetX, mNode0OffsetY );
        // Unlike nodes 1-9, the reference caption sits under the instructions rather than next to
        // its node.
        mNode0Label.DockOutside( mInstructions, OuterDock.BottomLeft, 300f, 50f );
        // With the defaults this reads "(0) refNode: 500x500 + (0,0)". After one Right press with
        // node 0 selected, it reads "(0) refNode: 500x500 + (5,0)".
        mNode0Label.Text = String.Format( "(0) refNode: {0}x{1} + ({2},{3})", this.mNode0Width, this.mNode0Height, this.mNode0OffsetX, this.mNode0OffsetY );

        // Each child caption docks outside its own node's TopLeft in a 300x50 box. It is re-docked
        // on every layout, so it follows its node when that node is moved or resized.
        mNode1.DockInside( mNode0, InnerDock.TopLeft, mNode1Width, mNode1Height, mNode1OffsetX, mNode1OffsetY );
        mNode1Label.DockOutside( mNode1, OuterDock.TopLeft, 300f, 50f );
        mNode1Label.Text = String.Format( "(1) TopLeft: {0}x{1} + ({2},{3})", this.mNode1Width, this.mNode1Height, this.mNode1OffsetX, this.mNode1OffsetY );

        mNode2.DockInside( mNode0, InnerDock.Top, mNode2Width, mNode2Height, mNode2OffsetX, mNode2OffsetY );
        mNode2Label.DockOutside( mNode2, OuterDock.TopLeft, 300f, 50f );
        mNode2Label.Text = String.Format( "(2) Top: {0}x{1} + ({2},{3})", this.mNode2Width, this.mNode2Height, this.mNode2OffsetX, this.mNode2OffsetY );

        mNode3.DockInside( mNode0, InnerDock.TopRight, mNode3Width, mNode3Height, mNode3OffsetX, mNode3OffsetY );
        mNode3Label.DockOutside( mNode3, OuterDock.TopLeft, 300f, 50f );
        mNode3Label.Text = String.Format( "(3) TopRight: {0}x{1} + ({2},{3})", this.mNode3Width, this.mNode3Height, this.mNode3OffsetX, this.mNode3OffsetY );

        mNode4.DockInside( mNode0, InnerDock.Left, mNode4Width, mNode4Height, mNode4OffsetX, mNode4OffsetY );
        mNode4Label.DockOutside( mNode4, OuterDock.TopLeft, 300f, 50f );
        mNode4Label.Text = String.Format( "(4) Left: {0}x{1} + ({2},{3})", this.mNode4Width, this.mNode4Height, this.mNode4OffsetX, this.mNode4OffsetY );

        // Node 5 uses InnerDock.Center inside mNode0, the same dock mNode0 itself uses inside the
        // dialog.
        mNode5.DockInside( mNode0, InnerDock.Center, mNode5Width, mNode5Height, mNode5OffsetX, mNode5OffsetY );
        mNode5Label.DockOutside( mNode5, OuterDock.TopLeft, 300f, 50f );
        mNode5Label.Text = String.Format( "(5) Center: {0}x{1} + ({2},{3})", this.mNode5Width, this.mNode5Height, this.mNode5OffsetX, this.mNode5OffsetY );

        mNode6.DockInside( mNode0, InnerDock.Right, mNode6Width, mNode6Height, mNode6OffsetX, mNode6OffsetY );
        mNode6Label.DockOutside( mNode6, OuterDock.TopLeft, 300f, 50f );
        mNode6Label.Text = String.Format( "(6) Right: {0}x{1} + ({2},{3})", this.mNode6Width, this.mNode6Height, this.mNode6OffsetX, this.mNode6OffsetY );

        mNode7.DockInside( mNode0, InnerDock.BottomLeft, mNode7Width, mNode7Height, mNode7OffsetX, mNode7OffsetY );
        mNode7Label.DockOutside( mNode7, OuterDock.TopLeft, 300f, 50f );
        mNode7Label.Text = String.Format( "(7) BottomLeft: {0}x{1} + ({2},{3})", this.mNode7Width, this.mNode7Height, this.mNode7OffsetX, this.mNode7OffsetY );

        mNode8.DockInside( mNode0, InnerDock.Bottom, mNode8Width, mNode8Height, mNode8OffsetX, mNode8OffsetY );
        mNode8Label.DockOutside( mNode8, OuterDock.TopLeft, 300f, 50f );
        mNode8Label.Text = String.Format( "(8) Bottom: {0}x{1} + ({2},{3})", this.mNode8Width, this.mNode8Height, this.mNode8OffsetX, this.mNode8OffsetY );

        mNode9.DockInside( mNode0, InnerDock.BottomRight, mNode9Width, mNode9Height, mNode9OffsetX, mNode9OffsetY );
        mNode9Label.DockOutside( mNode9, OuterDock.TopLeft, 300f, 50f );
        mNode9Label.Text = String.Format( "(9) BottomRight: {0}x{1} + ({2},{3})", this.mNode9Width, this.mNode9Height, this.mNode9OffsetX, this.mNode9OffsetY );

        // Re-applies the highlight from the stored index, so a fresh layout shows the selected
        // node in red.
        SetCurrentDebugNode( this.mCurrentDebugNode );

        // Called last, after every dock, caption and colour change of this layout.
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Stores n only when it is 0-9, then paints node n red and every other node white. The
    /// colouring compares against the argument, not the stored field. For n = 12 the field keeps
    /// its old value, but no node matches, so all ten turn white until the next LayoutPage
    /// re-applies the stored index.
    /// </summary>
    public void SetCurrentDebugNode( int n )
    {
        // Out-of-range values leave the current selection unchanged.
        if (n >= 0 && n < 10)
        {
            this.mCurrentDebugNode = n;
        }

        if (n == 0)
        {
            this.mNode0.Color = Color.red;
        }
        else
        {
            this.mNode0.Color = Color.white;
        }

        if (n == 1)
        {
            this.mNode1.Color = Color.red;
        }
        else
        {
            this.mNode1.Color = Color.white;
        }

        if (n == 2)
        {
            this.mNode2.Color = Color.red;
        }
        else
        {
            this.mNode2.Color = Color.white;
        }

        if (n == 3)
        {
            this.mNode3.Color = Color.red;
        }
        else
        {
            this.mNode3.Color = Color.white;
        }

        if (n == 4)
        {
            this.mNode4.Color = Color.red;
        }
        else
        {
            this.mNode4.Color = Color.white;
        }

        if (n == 5)
        {
            this.mNode5.Color = Color.red;
        }
        else
        {
            this.mNode5.Color = Color.white;
        }

        if (n == 6)
        {
            this.mNode6.Color = Color.red;
        }
        else
        {
            this.mNode6.Color = Color.white;
        }

        if (n == 7)
        {
            this.mNode7.Color = Color.red;
        }
        else
        {
            this.mNode7.Color = Color.white;
        }

        if (n == 8)
        {
            this.mNode8.Color = Color.red;
        }
        else
        {
            this.mNode8.Color = Color.white;
        }

        if (n == 9)
        {
            this.mNode9.Color = Color.red;
        }
        else
        {
            this.mNode9.Color = Color.white;
        }
    }

    /// <summary>
    /// Only forwards to the base class.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

    /// <summary>
    /// Checks keys in a fixed order and acts on the first match, returning true; if no key matches
    /// it returns false. Every branch returns, so at most one action happens per call even if
    /// several keys went down together: numpad selection wins over movement, and plain arrows are
    /// checked before shift arrows. Input.GetKeyDown is true only in the frame a key goes down, so
    /// holding a key gives one 5-unit step.
    /// </summary>
    public override bool HandleInput()
    {
        // Escape plays the close sound and reports the key as handled. Removing the page is done
        // by HandleBackButton.
        if ( Input.GetKeyDown( KeyCode.Escape ) )
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            return true;
        }

        // Numpad keys select a node and then relayout, which refreshes the captions and re-applies
        // the highlight.
        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            SetCurrentDebugNode(0);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            SetCurrentDebugNode(1);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            SetCurrentDebugNode(2);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            SetCurrentDebugNode(3);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            SetCurrentDebugNode(4);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            SetCurrentDebugNode(5);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            SetCurrentDebugNode(6);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad7))
        {
            SetCurrentDebugNode(7);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            SetCurrentDebugNode(8);
            LayoutPage();
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            SetCurrentDebugNode(9);
            LayoutPage();
            return true;
        }

        // Plain arrows move the selected node by 5: Up adds to OffsetY, Down subtracts from it,
        // Left subtracts from OffsetX and Right adds to it. For example, with node 5 selected,
        // three Up presses take mNode5OffsetY from 0 to 15 and its caption to "(5) Center: 100x100
        // + (0,15)".
        if (Input.GetKeyDown(KeyCode.UpArrow) && !FApp.HUD.IsShiftDown)
        {
            // The range check matches the switch cases 0-9. If the index is outside that range,
            // this branch is skipped and the key falls through to the later checks, ending at
            // return false if nothing else matches.
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0OffsetY += 5f;
                        break;
                    case 1:
                        this.mNode1OffsetY += 5f;
                        break;
                    case 2:
                        this.mNode2OffsetY += 5f;
                        break;
                    case 3:
                        this.mNode3OffsetY += 5f;
                        break;
                    case 4:
                        this.mNode4OffsetY += 5f;
                        break;
                    case 5:
                        this.mNode5OffsetY += 5f;
                        break;
                    case 6:
                        this.mNode6OffsetY += 5f;
                        break;
                    case 7:
                        this.mNode7OffsetY += 5f;
                        break;
                    case 8:
                        this.mNode8OffsetY += 5f;
                        break;
                    case 9:
                        this.mNode9OffsetY += 5f;
                        break;

                }

                // Relayout so the dock calls and the caption pick up the changed value.
                LayoutPage();
                return true;
            }
        }

        // Down without shift mirrors Up and lowers OffsetY of the selected node by 5.
        if (Input.GetKeyDown(KeyCode.DownArrow) && !FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0OffsetY -= 5f;
                        break;
                    case 1:
                        this.mNode1OffsetY -= 5f;
                        break;
                    case 2:
                        this.mNode2OffsetY -= 5f;
                        break;
                    case 3:
                        this.mNode3OffsetY -= 5f;
                        break;
                    case 4:
                        this.mNode4OffsetY -= 5f;
                        break;
                    case 5:
                        this.mNode5OffsetY -= 5f;
                        break;
                    case 6:
                        this.mNode6OffsetY -= 5f;
                        break;
                    case 7:
                        this.mNode7OffsetY -= 5f;
                        break;
                    case 8:
                        this.mNode8OffsetY -= 5f;
                        break;
                    case 9:
                        this.mNode9OffsetY -= 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Left without shift lowers OffsetX of the selected node by 5.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && !FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0OffsetX -= 5f;
                        break;
                    case 1:
                        this.mNode1OffsetX -= 5f;
                        break;
                    case 2:
                        this.mNode2OffsetX -= 5f;
                        break;
                    case 3:
                        this.mNode3OffsetX -= 5f;
                        break;
                    case 4:
                        this.mNode4OffsetX -= 5f;
                        break;
                    case 5:
                        this.mNode5OffsetX -= 5f;
                        break;
                    case 6:
                        this.mNode6OffsetX -= 5f;
                        break;
                    case 7:
                        this.mNode7OffsetX -= 5f;
                        break;
                    case 8:
                        this.mNode8OffsetX -= 5f;
                        break;
                    case 9:
                        this.mNode9OffsetX -= 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Right without shift raises OffsetX of the selected node by 5.
        if (Input.GetKeyDown(KeyCode.RightArrow) && !FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0OffsetX += 5f;
                        break;
                    case 1:
                        this.mNode1OffsetX += 5f;
                        break;
                    case 2:
                        this.mNode2OffsetX += 5f;
                        break;
                    case 3:
                        this.mNode3OffsetX += 5f;
                        break;
                    case 4:
                        this.mNode4OffsetX += 5f;
                        break;
                    case 5:
                        this.mNode5OffsetX += 5f;
                        break;
                    case 6:
                        this.mNode6OffsetX += 5f;
                        break;
                    case 7:
                        this.mNode7OffsetX += 5f;
                        break;
                    case 8:
                        this.mNode8OffsetX += 5f;
                        break;
                    case 9:
                        this.mNode9OffsetX += 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // With shift held, the same arrows resize instead: Up and Down change Height, and Left and
        // Right change Width, each in steps of 5. IsShiftDown is tested in both groups of
        // branches, so one arrow press either moves or resizes, never both.
        if (Input.GetKeyDown(KeyCode.UpArrow) && FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0Height += 5f;
                        break;
                    case 1:
                        this.mNode1Height += 5f;
                        break;
                    case 2:
                        this.mNode2Height += 5f;
                        break;
                    case 3:
                        this.mNode3Height += 5f;
                        break;
                    case 4:
                        this.mNode4Height += 5f;
                        break;
                    case 5:
                        this.mNode5Height += 5f;
                        break;
                    case 6:
                        this.mNode6Height += 5f;
                        break;
                    case 7:
                        this.mNode7Height += 5f;
                        break;
                    case 8:
                        this.mNode8Height += 5f;
                        break;
                    case 9:
                        this.mNode9Height += 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Shift+Down shrinks height by 5. A 100-high child reaches 0 after twenty presses and goes
        // negative after that.
        if (Input.GetKeyDown(KeyCode.DownArrow) && FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0Height -= 5f;
                        break;
                    case 1:
                        this.mNode1Height -= 5f;
                        break;
                    case 2:
                        this.mNode2Height -= 5f;
                        break;
                    case 3:
                        this.mNode3Height -= 5f;
                        break;
                    case 4:
                        this.mNode4Height -= 5f;
                        break;
                    case 5:
                        this.mNode5Height -= 5f;
                        break;
                    case 6:
                        this.mNode6Height -= 5f;
                        break;
                    case 7:
                        this.mNode7Height -= 5f;
                        break;
                    case 8:
                        this.mNode8Height -= 5f;
                        break;
                    case 9:
                        this.mNode9Height -= 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Shift+Left shrinks width by 5, with no lower bound. The 500-wide reference node reaches
        // 0 after one hundred presses.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0Width -= 5f;
                        break;
                    case 1:
                        this.mNode1Width -= 5f;
                        break;
                    case 2:
                        this.mNode2Width -= 5f;
                        break;
                    case 3:
                        this.mNode3Width -= 5f;
                        break;
                    case 4:
                        this.mNode4Width -= 5f;
                        break;
                    case 5:
                        this.mNode5Width -= 5f;
                        break;
                    case 6:
                        this.mNode6Width -= 5f;
                        break;
                    case 7:
                        this.mNode7Width -= 5f;
                        break;
                    case 8:
                        this.mNode8Width -= 5f;
                        break;
                    case 9:
                        this.mNode9Width -= 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Shift+Right widens the selected node by 5 per press.
        if (Input.GetKeyDown(KeyCode.RightArrow) && FApp.HUD.IsShiftDown)
        {
            if (mCurrentDebugNode >= 0 && mCurrentDebugNode < 10)
            {
                switch( this.mCurrentDebugNode )
                {
                    case 0:
                        this.mNode0Width += 5f;
                        break;
                    case 1:
                        this.mNode1Width += 5f;
                        break;
                    case 2:
                        this.mNode2Width += 5f;
                        break;
                    case 3:
                        this.mNode3Width += 5f;
                        break;
                    case 4:
                        this.mNode4Width += 5f;
                        break;
                    case 5:
                        this.mNode5Width += 5f;
                        break;
                    case 6:
                        this.mNode6Width += 5f;
                        break;
                    case 7:
                        this.mNode7Width += 5f;
                        break;
                    case 8:
                        this.mNode8Width += 5f;
                        break;
                    case 9:
                        this.mNode9Width += 5f;
                        break;

                }

                LayoutPage();
                return true;
            }
        }

        // Reached only when none of the checked keys went down this call.
        return false;
    }

    /// <summary>
    /// Close button release handler: plays the close sound, then asks the HUD to remove this page.
    /// </summary>
    protected void HandleBackButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        FApp.HUD.RemovePage( this );
    }
}
