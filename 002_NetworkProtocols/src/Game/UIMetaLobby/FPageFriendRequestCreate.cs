/*
 * Shows a modal dialog where the player types a name, sends a friend request for that name through
 * FApp.SocialManager, and closes itself once the request succeeds. The constructor builds the node
 * tree and registers button and focus handlers. LayoutPage docks everything each time the page is
 * added to the stage. Keyboard input moves focus between the search entry and the search button,
 * submits the search, or clears or closes the dialog. DoSearch subscribes
 * OnResponseCreateFriendRequest to the social manager, and CloseDialog unsubscribes it, so the
 * response handler stays live from the first search until the dialog closes.
 */
namespace Game.UIMetaLobby
{
    using BXPCoreUtil;
    using NetworkProtocols;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class FPageFriendRequestCreate : FUIPage
    {
        /// <summary>
        /// Starting value of mSize, which sets the dialog, background and collider extents and the
        /// horizontal layout maths in LayoutPage.
        /// </summary>
        public static readonly Vector2 cDefaultSize = new Vector2(1100f, 450f);
        public static readonly Vector2 cMargin = new Vector2(64f, 96f);
        public static readonly int cMaxTagLength = 3;
        protected FUICollider mBackgroundCollider;
        protected FUICollider mCollider;
        protected FNode mDialog;
        protected FSlicedSprite mBackground;
        protected FUITitleBar mTitleBar;
        protected FLabel mInstructionsLabel;
        protected FNode mSearchNode;
        protected FLabel mSearchLabel;
        protected FSlicedSprite mSearchTextBackground;
        protected FTextEntry mSearchEntry;
        protected FUIScrollListGrid mGuildsList;
        protected FUIButton mSearchButton;
        protected FNode mFocusNode;
        /// <summary>
        /// Dialog size used for every layout calculation; nothing in this class changes it after
        /// construction.
        /// </summary>
        protected Vector2 mSize = cDefaultSize;
        /// <summary>
        /// Focus order for the Tab key. It is filled in the constructor as search entry first, then
        /// search button, and GetTabIndex returns a position in this list.
        /// </summary>
        protected List<FNode> mTabNodes = new List<FNode>();

        public FPageFriendRequestCreate() : base("GuildCreate")
        {
            // A press on this collider anywhere on screen closes the dialog. LayoutPage sizes it
            // to the full screen, centred on the dialog.
            this.mBackgroundCollider = new FUICollider(base.Name + ".BackgroundCollider", false);
            this.mBackgroundCollider.SetParent(this);
            this.mBackgroundCollider.AddSignalPress(new System.Action<FUICollider, FTouch>(this.HandleBackgroundCollider));
            // Covers the dialog's own area. No press handler is attached to it in this class.
            this.mCollider = new FUICollider(base.Name + ".DialogCollider", false);
            this.mCollider.SetParent(this);
            this.mDialog = new FNode("GuildDetailsDialog");
            this.mDialog.SetParent(this);
            this.mDialog.SepiaUnder = true;
            this.mBackground = new FSlicedSprite(base.Name + ".Background", "DialogBackground004.png", -1f);
            this.mBackground.SetParent(this.mDialog);
            this.mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
            this.mTitleBar.SetTitle(FLoc.GetString("Friends.FriendRequestCreate.Title", false));
            this.mTitleBar.SetCloseButton(new System.Action(this.CloseDialog), true);
            this.mTitleBar.SetParent(this.mDialog);
            // The instructions are filled with a sample name here. LayoutPage replaces the text
            // with the player's own UserFullName every time it runs.
            this.mInstructionsLabel = new FLabel("DefaultStyleLight", FLoc.Format("Friends.FriendRequestCreate.Instructions", "Wanderer #1234"), 48f, true, true, false);
            this.mInstructionsLabel.JustificationX = FNode.Sides.CenterX;
            this.mInstructionsLabel.SetParent(this.mDialog);
            this.mSearchNode = new FNode();
            this.mSearchNode.SetParent(this.mDialog);
            this.mSearchTextBackground = new FSlicedSprite("GuildNameTextBackground", "TextBackTitle.png", -1f);
            this.mSearchTextBackground.Color = FColorNames.Get("DarkGray");
            this.mSearchTextBackground.SetParent(this.mSearchNode);
            this.mSearchLabel = new FLabel("DefaultStyleLight", string.Empty, 36f, true, true, false);
            this.mSearchLabel.JustificationX = FNode.Sides.Left;
            this.mSearchLabel.JustificationY = FNode.Sides.Bottom;
            this.mSearchLabel.SetParent(this.mSearchNode);
            this.mSearchEntry = new FTextEntry("SearchEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Bottom, 0x80, false, true);
            this.mSearchEntry.SetParent(this.mSearchNode);
            this.mSearchEntry.AddHandleWantFocus(new System.Action<FNode>(this.HandleChildWantFocus));
            this.mSearchButton = FUI.Buttons.AllocateStandardButton2("Friends.FriendRequestCreate.ButtonSearch", new System.Action<FUIButton, FTouch>(this.HandleButtonSearch));
            this.mSearchButton.SetBackground("SpindleButtonGreen.png");
            this.mSearchButton.SetParent(this.mSearchNode);
            // Insertion order is the Tab cycle order; adding a node here makes it reachable by
            // Tab.
            this.mTabNodes.Add(this.mSearchEntry);
            this.mTabNodes.Add(this.mSearchButton);
        }

        public override void LayoutPage()
        {
            base.LayoutPage();
            Vector2 titleBarSize = new Vector2(this.mSize.x, FUITitleBar.cDefaultHeight);
            Vector2 elemSize = new Vector2(this.mSize.x - 32f, 300f);
            // The entry box is the dialog width divided by 1.75. With the default 1100 width that
            // is about 628.6, and it uses the title bar's standard height.
            Vector2 entryBoxSize = new Vector2(this.mSize.x / 1.75f, FUITitleBar.cDefaultHeight);
            this.mDialog.DockInside(this, InnerDock.Center, this.mSize, 0f, 0f);
            this.mBackground.DockInside(this.mDialog, InnerDock.Top, this.mSize, 0f, 0f);
            this.mBackgroundCollider.DockInside(this.mDialog, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
            this.mCollider.DockInside(this.mDialog, InnerDock.Top, this.mSize, 0f, 0f);
            this.mTitleBar.Layout(titleBarSize);
            this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titleBarSize, 0f, -this.mTitleBar.ExteriorMargin);
            // The instructions text is rebuilt on each layout, so a change to the player's name
            // shows the next time the page is laid out.
            this.mInstructionsLabel.Text = FLoc.Format("Friends.FriendRequestCreate.Instructions", FApp.PlayerMeta.UserFullName);
            this.mInstructionsLabel.DockOutside(this.mTitleBar, OuterDock.Bottom, elemSize, 0f, 48f);
            this.mSearchNode.DockInside(this.mDialog, InnerDock.Bottom, this.mSize.x, FUITitleBar.cDefaultHeight, 0f, 40f);
            Vector2 buttonSize = new Vector2(256f, 96f);
            // Centres the entry box and button as one group. For example, (1100 - (628.6 + 256)) /
            // 2 ≈ 107.7 of space on each side, ignoring the 24 gap before the button.
            float horzGap = (this.mSize.x - (entryBoxSize.x + buttonSize.x)) / 2f;
            this.mSearchTextBackground.DockInside(this.mSearchNode, InnerDock.Left, entryBoxSize, horzGap, 0f);
            this.mSearchLabel.DockInside(this.mSearchTextBackground, InnerDock.Center, entryBoxSize, 0f, 0f);
            // On PC the entry is narrowed by its own height plus 8, leaving that strip of the text
            // background uncovered. On other platforms it fills the full box width.
            if (FApp.IsOnPC())
            {
                this.mSearchEntry.DockInside(this.mSearchTextBackground, InnerDock.Left, ((entryBoxSize.x - entryBoxSize.y) - 8f), entryBoxSize.y, 0f, 0f);
            }
            else
            {
                this.mSearchEntry.DockInside(this.mSearchTextBackground, InnerDock.Left, entryBoxSize.x, entryBoxSize.y, 0f, 0f);
            }
            this.mSearchButton.DockOutside(this.mSearchTextBackground, OuterDock.Right, buttonSize, 24f, 0f);
        }

        public override bool HandleInput()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // A result below zero means the focused node is not a Tab node, or nothing is
                // focused. In that case focus goes to the search entry instead of cycling.
                int tabIndex = this.GetTabIndex(this.mFocusNode);
                if (tabIndex < 0)
                {
                    this.SetInitialFocus();
                    return true;
                }
                // Walks forward from the node after the focused one, wrapping past the end to
                // index 0. For example, with button (1) focused, i becomes 2, wraps to 0, and the
                // entry gets focus. The first node that can gain focus wins.
                for (int i = 1 + tabIndex; i != tabIndex; i += 1)
                {
                    if (i >= this.mTabNodes.Count)
                    {
                        i = 0;
                    }
                    else if (i < 0)
                    {
                        i = this.mTabNodes.Count - 1;
                    }
                    // After wrapping, arriving back at the focused node means no other node could
                    // take focus, so the loop stops and focus stays where it was.
                    if (i == tabIndex)
                    {
                        break;
                    }
                    if (this.mTabNodes[i].CanGainFocus())
                    {
                        this.SetFocus(this.mTabNodes[i]);
                        return true;
                    }
                }
            }
            // Return always searches and puts focus back on the entry, whichever node was focused.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.DoSearch();
                this.SetFocus(this.mSearchEntry);
                return true;
            }
            // The first Escape clears any typed text. Only an Escape on an empty entry closes the
            // dialog.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if ((this.mSearchEntry != null) && !string.IsNullOrEmpty(this.mSearchEntry.Text))
                {
                    FApp.SoundManager.PlaySoundSet("UIButton");
                    this.mSearchEntry.SetText(string.Empty, false);
                    return true;
                }
                this.CloseDialog();
            }
            // Every path returns true, so this page consumes input even when no key it handles was
            // pressed.
            return true;
        }

        protected void SetInitialFocus()
        {
            if (this.mSearchEntry != null)
            {
                this.SetFocus(this.mSearchEntry);
            }
        }

        /// <summary>
        /// Removes the old node from Futile's focus set before adding the new one, so this method
        /// keeps at most one of the page's nodes registered. Passing null clears focus.
        /// </summary>
        protected void SetFocus(FNode node)
        {
            if (this.mFocusNode != null)
            {
                Futile.Instance.RemoveFocusNode(this.mFocusNode);
            }
            this.mFocusNode = node;
            if (this.mFocusNode != null)
            {
                Futile.Instance.AddFocusNode(this.mFocusNode);
            }
        }

        /// <summary>
        /// Matches by reference against mTabNodes and returns -1 when the node is absent or null.
        /// </summary>
        protected int GetTabIndex(FNode node)
        {
            for (int i = 0; i < this.mTabNodes.Count; i++)
            {
                if (this.mTabNodes[i] == node)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Plays the button sound and empties the search entry, like the first Escape press in
        /// HandleInput.
        /// </summary>
        protected void HandleButtonResetTextEntry(FUIButton button, FTouch touch)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            if (this.mSearchEntry != null)
            {
                this.mSearchEntry.SetText(string.Empty, false);
            }
        }

        /// <summary>
        /// Layout has to run before TransitionIn so the dialog animates from its final docked
        /// position. Focus is then placed on the search entry so typing goes there straight away.
        /// </summary>
        public override void HandleAddedToStage()
        {
            base.HandleAddedToStage();
            this.LayoutPage();
            this.TransitionIn(this.mDialog);
            if (this.mSearchEntry != null)
            {
                this.SetFocus(this.mSearchEntry);
            }
            // Re-enables the search button in case the page was left with it disabled while a
            // search was pending.
            this.mSearchButton.Enable(true, false);
        }

        protected void HandleButtonSearch(FUIButton button, FTouch touch)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            this.DoSearch();
        }

        protected void CloseDialog()
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            // Passes a new delegate to the same instance method, which C# delegate equality
            // matches against the one added in DoSearch.
            FApp.SocialManager.RemoveOnResponseCreateFriendRequest(new System.Action<eCreateFriendRequestStatus, string>(this.OnResponseCreateFriendRequest));
            this.TransitionOut(this.mDialog);
        }

        public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
        {
            this.CloseDialog();
        }

        public void HandleChildWantFocus(FNode childNode)
        {
            if ((childNode != null) && (this.mSearchEntry == childNode))
            {
                this.SetFocus(childNode);
            }
        }

        /// <summary>
        /// An empty entry only shows a localized error and sends nothing. Otherwise the request
        /// goes out and the response handler is attached.
        /// </summary>
        protected void DoSearch()
        {
            if (this.mSearchEntry.Text.Length < 1)
            {
                string errorText = FLoc.GetString("Friends.FriendRequestCreate.InvalidName", false);
                FApp.HUD.PageGenericError.TurnOnError(errorText, true, 2f);
            }
            else
            {
                // Disabled until OnResponseCreateFriendRequest runs, which re-enables it for every
                // status.
                this.mSearchButton.Enable(false, false);
                FApp.SocialManager.SendRequestCreateFriendRequestByName(this.mSearchEntry.Text);
                // The handler is added on every non-empty search and removed only in CloseDialog.
                FApp.SocialManager.AddOnResponseCreateFriendRequest(new System.Action<eCreateFriendRequestStatus, string>(this.OnResponseCreateFriendRequest));
            }
        }

        /// <summary>
        /// On success the entry is cleared and the dialog closes, which also unsubscribes this
        /// handler. On any other status the dialog stays open and the payload is not used.
        /// </summary>
        private void OnResponseCreateFriendRequest(NetworkProtocols.eCreateFriendRequestStatus status, string payload)
        {
            if (status == eCreateFriendRequestStatus.CreateFriendRequestStatus_Success)
            {
                this.mSearchEntry.SetText(string.Empty, false);
                this.CloseDialog();
            }
            // Runs for every status, so a failed request leaves the button usable for another try.
            this.mSearchButton.Enable(true, false);
        }
    }
}
