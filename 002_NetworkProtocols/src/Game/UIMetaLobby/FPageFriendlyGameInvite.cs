/*
 * Turns the hosting page it extends into an invitation, adding an accept button beside the text
 * that names the host. Accepting passes the friendly game's DocID to
 * FApp.SocialManager.OnAcceptFriendlyGame. If the blade page is not yet on stage and settled, the
 * call is queued on it instead. The page then removes itself from the HUD.
 */
namespace Game.UIMetaLobby
{
    using UnityEngine;

    public class FPageFriendlyGameInvite : FPageFriendlyGameHosting
    {
        protected FUIButton mAcceptButton;

        public FPageFriendlyGameInvite(string name) : base(name)
        {
            this.mAcceptButton = new FUIButton(base.Name + "AcceptButton");
            // The button is a child of the inherited mPlayerCount node, so LayoutPage docks it
            // relative to that text.
            this.mAcceptButton.SetParent(this.mPlayerCount);
            this.mAcceptButton.SetBackground("SpindleButtonAccept.png");
            this.mAcceptButton.AddHandleRelease(new System.Action<FUIButton, FTouch>(this.HandleAcceptButton));
        }

        private void HandleAcceptButton(FUIButton button, FTouch touch)
        {
            // With no game info the press only removes the page.
            if (base.mFriendlyGameInfo != null)
            {
                // If the connection cannot send, the method returns before the page is removed, so
                // the invite stays on screen.
                if (!FApp.MetaConnection.CanSendMessage(true))
                {
                    return;
                }
                FApp.SoundManager.PlaySoundSet("UIButton");
                // The accept call must wait for the blade page, so it is queued as an action
                // sequence. That sequence waits until the blade is on stage and not transitioning,
                // then accepts.
                if (!FApp.HUD.PageBlade.OnStage || FApp.HUD.PageBlade.IsTransitioning)
                {
                    FEntityActionSequence seq = new FEntityActionSequence();
                    seq.AddAction(new FEntityActionDelayUntil(() => FApp.HUD.PageBlade.OnStage && !FApp.HUD.PageBlade.IsTransitioning));
                    seq.AddAction(new FEntityActionCallMethod(delegate {
                        FApp.SocialManager.OnAcceptFriendlyGame(base.mFriendlyGameInfo.DocID);
                    }, false));
                    FApp.HUD.PageBlade.AddAction(seq);
                    if (FApp.HUD.PageRewards.OnStage && FApp.HUD.PageRewards.OnStage)
                    {
                        FApp.HUD.PageRewards.TransitionOut();
                    }
                    // If a game world exists, the running game is quit while the accept call waits
                    // on the blade.
                    if (FApp.VisWorld != null)
                    {
                        FApp.QuitGame();
                    }
                }
                else
                {
                    FApp.SocialManager.OnAcceptFriendlyGame(base.mFriendlyGameInfo.DocID);
                }
            }
            FApp.HUD.RemovePage(this);
        }

        public override void LayoutPage()
        {
            base.LayoutPage();
            if (base.mFriendlyGameInfo != null)
            {
                // The 72 given to LayoutText matches the 72×72 accept button docked at the label's
                // left edge below.
                this.mPlayerCount.LayoutText(new Vector2(72f, 0f));
                this.mPlayerCount.SetText(FLoc.Format("Social.FriendlyGameRequest.GuestDirect", base.mFriendlyGameInfo.HostSocialName));
                this.mAcceptButton.DockInside(this.mPlayerCount, InnerDock.Left, 72f, 72f, 0f, 0f);
            }
        }
    }
}
