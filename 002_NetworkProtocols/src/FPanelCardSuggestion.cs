/*
 * Builds a panel that shows a prompt, a close button and a row of cards, each covered by its own
 * collider. SetCards replaces cards and colliders together and stores each card's index in its
 * collider's Data. It relays out only if Layout has already given the panel a size. Layout divides
 * the width into equal slots. Releasing a collider looks up its card by index and passes that
 * card's proto card to the selected action.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

/// <summary>
/// The deck builder's card suggestions: a prompt over a row of suggested cards. Tapping a card hands
/// it to the selected action (the deck builder adds it to the deck); the close button runs the hide
/// action.
/// </summary>
public class FPanelCardSuggestion : FNode
{
	public const float cMargin = 24f;
	public const float cPromptHeight = 96f;

	protected Action<FSimProtoCard> mCardSelectedAction;
	protected Action mHideAction;
	protected FSlicedSprite mBackground;
	protected FLabel mPrompt;
	protected FUIButton mCloseButton;
	protected List<FVisCard> mCards = new List<FVisCard>();
	protected List<FUICollider> mCardColliders = new List<FUICollider>();
	protected Vector2 mSize = Vector2.zero;

	public FPanelCardSuggestion(string name, Action<FSimProtoCard> cardSelectedAction, Action hideAction) : base(name)
	{
		mCardSelectedAction = cardSelectedAction;
		mHideAction = hideAction;

		mBackground = new FSlicedSprite(Name + ".Background", "FrameLight3.png");
		mBackground.SetParent(this);

		mPrompt = new FLabel(Name + ".Prompt", "DefaultStyle", string.Empty, 36f);
		mPrompt.Wrap = true;
		mPrompt.Color = FColorNames.Get("UIBody");
		mPrompt.SetParent(this);

		mCloseButton = new FUIButton(Name + ".CloseButton");
		mCloseButton.SetBackground("SpindleButtonClose.png");
		mCloseButton.AddHandleRelease(HandleCloseButton);
		mCloseButton.SetParent(this);
	}

	public List<FVisCard> Cards { get { return mCards; } }

	public void SetPrompt(string prompt)
	{
		mPrompt.Text = prompt;
	}

	public void SetCards(FSimProtoCard[] cards, bool animate)
	{
		// mCards and mCardColliders are always filled in pairs, so one index walks both lists.
		for (int i = 0; i < mCards.Count; ++i)
		{
			FNode.Cleanup(mCards[i]);
			FNode.Cleanup(mCardColliders[i]);
		}
		mCards.Clear();
		mCardColliders.Clear();

		for (int i = 0; i < cards.Length; ++i)
		{
			FVisCard card = new FVisCard(Name + ".Card" + i, null, FVisCard.Modes.Self, FVisCard.DetailModes.None, false);
			card.SetSimProtoCard(null, cards[i]);
			// The card's own collider is disabled; the separate collider created below takes the
			// taps.
			card.EnableCollider(false);
			card.SetParent(this);
			if (animate)
			{
				card.Alpha = 0f;
				card.AddAction(new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 1f, GoEaseType.Linear));
			}
			mCards.Add(card);

			FUICollider collider = new FUICollider(Name + ".Card" + i + ".Collider", false);
			// Data carries the slot index that HandleCardRelease reads back.
			collider.Data = i;
			collider.AddSignalRelease(HandleCardRelease);
			collider.SetParent(this);
			mCardColliders.Add(collider);
		}

		// A zero size means Layout has not run yet; in that case the first Layout call places the
		// cards.
		if (mSize != Vector2.zero)
		{
			Layout(mSize);
		}
	}

	public void Layout(Vector2 size)
	{
		mSize = size;
		mBackground.DockInside(this, InnerDock.Center, size);
		mPrompt.DockInside(this, InnerDock.Top, size.x - cMargin * 4f - cPromptHeight, cPromptHeight, 0f, -cMargin);
		// The close button is 72 square and inset 24 from the top right; the prompt width leaves
		// room for it.
		mCloseButton.DockInside(this, InnerDock.TopRight, cPromptHeight - cMargin, cPromptHeight - cMargin, -cMargin, -cMargin);

		if (mCards.Count > 0)
		{
			// For example, a panel 1000 wide with 4 cards gives slots of (1000 - 48) / 4 = 238 and
			// cards 214 wide, and card 1 sits 24 + 238 + 12 = 274 from the left. Card height is
			// the panel height minus 168.
			float slotWidth = (size.x - cMargin * 2f) / mCards.Count;
			Vector2 cardSize = new Vector2(slotWidth - cMargin, size.y - cPromptHeight - cMargin * 3f);
			for (int i = 0; i < mCards.Count; ++i)
			{
				Vector2 offset = new Vector2(cMargin + slotWidth * i + cMargin / 2f, cMargin);
				mCards[i].DockInside(this, InnerDock.BottomLeft, cardSize, offset);
				mCardColliders[i].DockInside(this, InnerDock.BottomLeft, cardSize, offset);
			}
		}
		MarkDirtyRecursive();
	}

	protected void HandleCardRelease(FUICollider collider, FTouch touch)
	{
		int index = collider.Data;
		// An index outside the current list, or a missing action, makes the tap do nothing.
		if (index < 0 || index >= mCards.Count || mCardSelectedAction == null)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		mCardSelectedAction(mCards[index].SimProtoCard);
	}

	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mHideAction != null)
		{
			mHideAction();
		}
	}
}
