/*
 * Shows a short non-modal text toast that slides in near the top of the screen and closes itself
 * once it outlives the toast manager's time-to-live, or earlier when tapped. Construction builds
 * the nodes and stamps the presentation time. Adding to the stage sizes and docks them. Each
 * update compares the toast's age against the manager's limit.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class FPageToast : FUIPage
    {
        public FPageToast(FToastPayload payload, bool useHalfInterval = false) : base("FPageToast")
        {
            if (payload == null)
                return;

            // The toast's age is measured from this stamp, set at construction rather than when
            // the toast is added to the stage.
            PresentedOn = DateTime.Now;

            mDialog = new FNode();
            mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

            mToastSize = new Vector2(400f, 80f);

            Modal = false;
            mContentsBackground = new FSlicedSprite("FrameMedium03.png");
            mCollider = new FUICollider(Name + ".Collider");
            // A tap closes the toast early, but leaves HasExpired false and does not notify the
            // toast manager.
            mCollider.AddSignalRelease(HandleScreenColliderTouchRelease);
            mText = new FLabel(Name + ".Title", "DefaultStyle", payload.Text, 24f);
        }

        public DateTime PresentedOn
        {
            get; set;
        }

        public bool HasExpired
        {
            get; protected set;
        }

        public override void HandleAddedToStage()
        {
            base.HandleAddedToStage();

            // The width follows the rendered text plus 60 of margin: text 200 wide gives a 260 ×
            // 80 frame.
            mToastSize.x = mText.TextWidth + 60f;

            mContentsBackground.DockInside(mDialog, InnerDock.Top, mToastSize, new Vector2(0, -70));
            mContentsBackground.SetParent(this);
            mCollider.ExpandToFill(mContentsBackground);
            mCollider.SetParent(this);

            mText.DockInside(mContentsBackground, InnerDock.Center, mToastSize);
            mText.SetParent(this);

            SetDefaultTransitionInTop();
            TransitionIn(this);
        }

        protected override void HandleUpdate()
        {
            // After expiry nothing runs, so the close and the manager notification happen only
            // once.
            if (HasExpired)
                return;

            base.HandleUpdate();
            // The time-to-live is read in milliseconds on every update.
            if ((DateTime.Now - PresentedOn).TotalMilliseconds > FApp.ToastManager.GetTimeToLive())
            {
                HasExpired = true;
                CloseDialog();
                FApp.ToastManager.UpdateActiveToast();
            }
        }

        void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
        {
            CloseDialog();
        }

        protected void CloseDialog()
        {
            TransitionOut(this);
        }

        protected FUICollider mCollider;
        protected FSlicedSprite mContentsBackground;
        protected FLabel mText;
        protected FNode mDialog;

        protected Vector2 mToastSize = Vector2.zero;
        const int cPadding = 30;
    }
}
