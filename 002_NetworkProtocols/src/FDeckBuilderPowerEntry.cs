/*
 * Wraps a FHousePowerButton that shows either a house power card or an empty power slot. With a
 * null recipient the button's collider is disabled and every touch handler returns early. When a
 * press action is set, press and cancel do nothing and release runs the action. Otherwise touches
 * open, cancel and finish the recipient's card popup.
 */
using TangoSim;
using UnityEngine;

public class FDeckBuilderPowerEntry : FNode
{
	protected int mUniqueKey = -1;
	protected int mIndex = -1;
	protected UnityEngine.Vector2 mSize = UnityEngine.Vector2.zero;
    protected IDeckBuilderCardEntryRecipient mEntryRecipient;
    protected FSimProtoCard mSimProtoCard = null;
	protected System.Action mPressAction = null;

	protected FHousePowerButton mPower;

    public FDeckBuilderPowerEntry(FNode parentNode, IDeckBuilderCardEntryRecipient entryRecipient, int uniqueKey, int index, 
		FSimProtoCard simProtoCard, int factionID, bool showPowerCost)
	{
        mEntryRecipient = entryRecipient;
		mUniqueKey = uniqueKey;
		mIndex = index;
		mPower = new FHousePowerButton(("DeckBuilderPowerEntry." + mIndex + ".Background"), showPowerCost);
		mPower.AddHandleTap(HandlePress);
		mPower.AddHandleCancel(HandleCancel);
		mPower.AddHandleRelease(HandleRelease);
        if (mEntryRecipient == null)
        {
            mPower.Collider.Enabled = false;
        }
		mPower.SetParent(this);

		// markDirty is false, so nothing is laid out until Layout(size) supplies a real size.
		SetPower(simProtoCard, false, factionID, null);
	}

	public void Layout(Vector2 size)
	{
		mSize = size;
		mPower.Layout(mSize);
		mPower.DockInside(this, InnerDock.Center, mSize, 0, 0);
		MarkDirtyRecursive();
	}

	/// <summary>
	/// The press action is replaced on every call, so passing null clears any action added through
	/// AddPressAction.
	/// </summary>
	public void SetPower(FSimProtoCard simProtoCard, bool markDirty, int factionID, System.Action powerButtonAction)
	{
		mSimProtoCard = simProtoCard;
		mPressAction = powerButtonAction;

		if(mSimProtoCard == null)
		{
			mPower.SetDataNoPower(factionID);
		}
		else
		{
		    // Without a power icon, the button shows the card's visible name in place of an icon.
		    if (string.IsNullOrEmpty(mSimProtoCard.PowerIcon))
		    {
		        mPower.SetData(simProtoCard.FactionID, true, string.Empty, FLocUtil.VisibleName(mSimProtoCard), mSimProtoCard.IsTag("Passive"), mSimProtoCard.Cost);
            }
		    else
            {
                mPower.SetData(simProtoCard.FactionID, true, mSimProtoCard.PowerIcon, string.Empty, mSimProtoCard.IsTag("Passive"), mSimProtoCard.Cost);
            }
        }

		if(markDirty)
		{
			Layout(mSize);
			MarkDirtyRecursive();
		}
	}

	protected void HandlePress(FUIButton button, FTouch touch)
	{
        if (mEntryRecipient == null)
        {
            return;
        }

		if(mPressAction != null)
		{
			return;
		}

		if(mSimProtoCard != null)
		{
            mEntryRecipient.HandleCardPopupStart(this, mSimProtoCard, touch.Position);
        }
		else
		{
			// Pressing an empty slot switches the deck builder's filters to powers.
			FApp.HUD.PageDeckBuilder.SetFiltersForPowers();
		}
	}

	protected void HandleCancel(FUIButton button, FTouch touch)
	{
        if (mEntryRecipient == null)
        {
            return;
        }

        if (mPressAction != null)
		{
			return;
		}

        mEntryRecipient.HandleCardPopupCancel(this, touch.Position);
    }

	protected void HandleRelease(FUIButton button, FTouch touch)
	{
        if (mEntryRecipient == null)
        {
            return;
        }

        if (mPressAction != null)
		{
			mPressAction();
			return;
		}

        mEntryRecipient.HandleCardPopupEnd(this, mUniqueKey, mSimProtoCard);
    }

	public void AddPressAction(System.Action pressAction)
	{
		// Removing before adding keeps one delegate from being registered twice.
		mPressAction -= pressAction;
		mPressAction += pressAction;
	}
	public void RemovePressAction(System.Action pressAction)
	{
		mPressAction -= pressAction;
	}
}
