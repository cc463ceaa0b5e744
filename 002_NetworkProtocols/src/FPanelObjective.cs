/*
 * Shows the current objective text over a background and frame that take their sprites from the
 * player's faction, with an optional hint button that shows the hint as notify text. The
 * constructor sizes every part once, scaling by 0.8 when not on mobile. SetObjectiveText swaps the
 * sprites, hides the panel when the text is empty and attaches the hint button only when there is
 * a hint; HandleAddedToStage repeats that hint check.
 */
using UnityEngine;

public class FPanelObjective : FNode
{
	protected FSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FUIButton mHintButton;
	protected FLabel mObjectiveText;

	protected string mHintText = string.Empty;

        /// <summary>
        /// Outer frame size set by the constructor: 740x128 on mobile, 592x102.4 elsewhere after
        /// the 0.8 scale.
        /// </summary>
        public Vector2 BackgroundSize = cBackgroundSize;
        public static readonly Vector2 cSize = new Vector2(740.0f, 128.0f);
        public static readonly Vector2 cBackgroundSize = new Vector2(740.0f, 128.0f);
        public static readonly Vector2 cBackgroundSize2 = new Vector2(716.0f, 104.0f);
        private static float cStandaloneScaleMultiplier = 0.8f;

	public FPanelObjective () : base("PanelObjective")
	{
				BackgroundSize = cBackgroundSize;
				Vector2 backgroundSize2 = cBackgroundSize2;
				Vector2 objectiveTextBackSize = new Vector2 (600f, 76f);
				int objectiveFontSize = 36;
				if (!FApp.OnMobile()) {
						BackgroundSize = cBackgroundSize * cStandaloneScaleMultiplier;
						backgroundSize2 = cBackgroundSize2 * cStandaloneScaleMultiplier;
						// Off mobile the text area takes the scaled inner size, 572.8x83.2,
						// instead of 600x76; the font size stays 36 both ways.
						objectiveTextBackSize = cBackgroundSize2 * cStandaloneScaleMultiplier;
						objectiveFontSize = 36;
				}

		mBackground = new FSprite("BlackSquare.png");
		mBackground.SetParent(this);
		mBackground.DockInside(this, InnerDock.Center, backgroundSize2);

		mBackgroundBorder = new FSlicedSprite("BlackSquare.png");
		mBackgroundBorder.SetParent(this);
		mBackgroundBorder.DockInside(this, InnerDock.Center, BackgroundSize);

		mObjectiveText = new FLabel("DefaultStyleLight", string.Empty, objectiveFontSize, true, true, false);
		mObjectiveText.SetParent(this);
		mObjectiveText.Color = FColorNames.Get("UIBody");
		mObjectiveText.ClipAndWrap(true);
        mObjectiveText.DockInside(this, InnerDock.Center, objectiveTextBackSize, 0.0f, -2.0f);

		mHintButton = new FUIButton("Hint");
		// The hint button is a child of the inner background and sits just below it.
		mHintButton.SetParent(mBackground);
		mHintButton.SetBackground("SpindleButtonHint.png");
		mHintButton.AddHandleRelease(HandleHintButton);
		mHintButton.DockOutside(mBackground, OuterDock.Bottom, 64.0f, 64.0f);
	}
    public string Text
    {
        get
        {
            if (mObjectiveText != null)
            {
                return mObjectiveText.Text;
            }

            return string.Empty;
        }
    }

	/// <summary>
	/// Does nothing without a hint; otherwise shows the hint as notify text for the controlled
	/// player.
	/// </summary>
	protected void HandleHintButton(FUIButton button, FTouch touch)
	{
		if (!string.IsNullOrEmpty(mHintText))
		{
			FApp.SoundManager.PlaySoundSet ("UIButton");

			FApp.PageVisWorld.TurnOnNotifyText(FApp.VisWorld.ControlPlayerID, mHintText, false);
		}
    }

    public void StartGame()
    {

    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);

		if (string.IsNullOrEmpty (mHintText))
		{
			mHintButton.Unparent();
		}
	}

	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();

		Futile.Instance.RemoveSignalUpdate (HandleUpdate);
	}

    public void SetObjectiveText(FVisPlayer visPlayer, string text, string hintText)
    {
        int factionID = 0;

        if (visPlayer != null)
        {
            factionID = visPlayer.UIFactionID;
        }

        // The faction index is padded to three digits, so faction 7 selects "Faction007" sprites
        // and a null player falls back to "Faction000".
        mBackground.SetSprite("MenuNodeBackground.Faction" + factionID.ToString("D3") + ".png");
        mBackgroundBorder.SetSprite("MenuNodeFrame.Faction" + factionID.ToString("D3") + ".png");

        mObjectiveText.Text = text;
		mHintText = hintText;

		Visible = !string.IsNullOrEmpty(text);

		if (string.IsNullOrEmpty (mHintText))
		{
			mHintButton.Unparent();
		}
		else
		{
			mHintButton.SetParent(mBackground);
		}
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

	/// <summary>
	/// Enables or disables the hint button along with visibility so it cannot be pressed while
	/// hidden.
	/// </summary>
	public void Show(bool show)
	{
		Visible = show;

		if (mHintButton != null)
		{
			mHintButton.Enable(show);
		}
	}
}
