/*
 * A UI node for one spindle button tied to an FPageBlade mode. It builds a collider, background,
 * tap effect, icon, label and a new-count badge as children, and docks them using the sizes given
 * to SetSizes. Selecting swaps the icon sprite by mode and shows or hides the background, effect
 * and label by parenting or unparenting them. A press goes to the instance handler with the mode,
 * then to a static handler shared by every entry. Presses count only after Enable(true), because
 * mEnabled starts false.
 */
using UnityEngine;
using System;

public class FSpindleEntry : FNode
{
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FSprite mIcon;
	protected FLabel mIconText;
	protected FSprite mNewBackground;
	protected FLabel mNewText;

	protected bool mSelected;
	protected bool mEnabled;

	protected FGameObjectNode mSelectFX;

	protected Vector2 mSize = Vector2.zero;
	protected Vector2 mIconSize = Vector2.zero;

	/// <summary>
	/// Starting at -1 makes the first SetNewCount call apply even when the count is 0.
	/// </summary>
	protected int mNewRaw = -1;
	
	protected event Action<FPageBlade.Modes> mPressHandler;

	protected FPageBlade.Modes mMode = FPageBlade.Modes.None;

	protected string mLocName = string.Empty;

	public FSpindleEntry(string stringID, string rolloverTitle, string rolloverDetails, FPageBlade.Modes mode, Action<FPageBlade.Modes> pressHandler)
	: base(stringID)
	{
		mLocName = stringID;

		mMode = mode;

		mCollider = new FUICollider(Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);
		mCollider.AddSignalPress(HandlePress);

		mBackground = new FSlicedSprite(Name + ".Background", "FrameLightBlue.png");
		mBackground.SetParent(this);

		mSelectFX = new FGameObjectNode("Prefabs/UI/FXStripbarTap");
		mSelectFX.SetParent(this);

		mIcon = new FSprite(Name + ".Icon", "WhiteSquare.png");
		mIcon.SetParent(this);

		mIconText = new FLabel("DefaultStyleStroke", FLoc.GetString(stringID), 36);
		mIconText.Justify(Sides.CenterX, Sides.CenterY);
		mIconText.SetParent(this);

		FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
		mNewBackground.SetParent(this);

		// Until SetSizes runs, the background and icon are docked with zero sizes.
		Layout();

		// Removing before adding leaves a single subscription of the handler.
		mPressHandler -= pressHandler;
		mPressHandler += pressHandler;
	}

	public FPageBlade.Modes Mode
	{
		get { return mMode; }
	}

	public FUICollider Collider
	{
		get { return mCollider; }
	}

	protected void Layout()
	{
		mBackground.DockInside(this, InnerDock.Center, mSize);
		mSelectFX.DockInside(this, InnerDock.Center, new Vector2(1, 1));
		mIcon.DockInside(this, InnerDock.Center, mIconSize);
		mIconText.DockInside(this, InnerDock.Bottom, mSize.x, 48, 0, -8);
		
		mNewBackground.DockInside(this, InnerDock.TopRight, new Vector2(48, 48), 0, -4);
	}

	public void SetSizes(Vector2 size, Vector2 iconSize)
	{
		mSize = size;
		mIconSize = iconSize;
		Layout();
	}

	public void Select(bool v)
	{
		mSelected = v;

		if(object.ReferenceEquals(mIcon, null) == false)
		{
			// The sprite name is SpindleButton, then the mode's enum name, then .png.
			mIcon.SetSprite("SpindleButton" + mMode + ".png");
		}

		if(mSelected)
		{
			mSelectFX.SetParent(this);
			mSelectFX.MoveToBottom();
			mBackground.SetParent(this);
			mBackground.MoveToBottom();
			if(object.ReferenceEquals(mIcon, null) == false)
			{
				// A selected icon draws at full scale and an unselected one at 0.85.
				mIcon.Scale = 1.0f;
			}
			if(object.ReferenceEquals(mIconText, null) == false)
			{
				mIconText.SetParent(this);
			}
		}
		else
		{
			if(object.ReferenceEquals(mIcon, null) == false)
			{
				mIcon.Scale = 0.85f;
			}
			mBackground.Unparent();
			mSelectFX.Unparent();
			if(object.ReferenceEquals(mIconText, null) == false)
			{
				mIconText.Unparent();
			}
		}

		Layout();

		MarkDirtyRecursive();
	}
	
	public void Enable(bool enabled)
	{
		mEnabled = enabled;

		if(mEnabled == false)
		{
			// Disabling a selected entry also deselects it, which hides its background, effect and
			// label.
			if(mSelected == true) Select(false);
		}
	}

	public void SetNewCount(int count)
	{
		// Only a changed count touches the badge; a count of 0 or less detaches it.
		if(mNewRaw != count)
		{
			mNewRaw = count;

			if(count > 0)
			{
				mNewBackground.SetParent(this);
				mNewText.Text = count.ToString();
			}
			else
			{
				mNewBackground.Unparent();
			}
		}
	}

	public int GetNewCount()
	{
		return mNewRaw;
	}

	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		// Disabled entries ignore presses, so neither handler runs.
		if(mEnabled == false) return;

		if(mPressHandler != null)
		{
			mPressHandler(mMode);
		}

		if(sHandleGenericRelease != null)
		{
			sHandleGenericRelease(this);
		}
	}

	public string GetFlowName()
	{
		// The localisation key is the constructor's stringID followed by .FlowName.
		return FLoc.GetString(mLocName + ".FlowName");
	}
	
	// generics
	protected static event Action<FSpindleEntry> sHandleGenericRelease;
	
	public static void AddHandleGenericRelease(Action<FSpindleEntry> d)
	{
		// The static event is shared by every entry. Removing first stops one delegate from being
		// added twice, and it stays attached until RemoveHandleGenericRelease is called.
		sHandleGenericRelease -= d; sHandleGenericRelease += d;
	}
	
	public static void RemoveHandleGenericRelease(Action<FSpindleEntry> d)
	{
		sHandleGenericRelease -= d;
	}
}
