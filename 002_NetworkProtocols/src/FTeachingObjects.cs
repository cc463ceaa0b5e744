/*
 * Defines plain data objects for tutorial steps: delays, modal and non-modal dialogues, dialogues
 * with custom buttons, dialogue closing, drags, clicks and arbitrary callbacks. Each step inherits
 * from FTeachingBase the objective text, optional touch-helper nodes, dim settings and highlight
 * flags. A node-valued property can be given either directly or as a Func that is resolved later.
 * When its getter delegate is set, every read calls the delegate and overwrites the stored field,
 * so a directly assigned value is used only while the delegate is null.
 */
using System;

public class TeachingDimValues
{
	public bool ShouldDim;
	/// <summary>
	/// The 0.5 default holds unless the two-argument constructor replaces it.
	/// </summary>
	public float FinalAlphaValue = 0.5f;

	public TeachingDimValues(bool shouldDim)
	{
		ShouldDim = shouldDim;
	}

	/// <summary>
	/// Chains to the one-argument constructor first, so ShouldDim is set before FinalAlphaValue is
	/// replaced.
	/// </summary>
	public TeachingDimValues(bool shouldDim, float finalAlpha) : this(shouldDim)
	{
		FinalAlphaValue = finalAlpha;
	}
}

public class FTeachingBase
{
	protected FNode mTouchHelperStart;
	protected FNode mTouchHelperEnd;

	public FTeachingBase() { }

	public string ObjectiveText { get; set; }

	public FNode TouchHelperStart
	{
		get
		{
			// The delegate runs on every read, not once, and its result replaces any value given
			// through the setter.
			if (GetTouchHelperStart != null)
			{
				mTouchHelperStart = GetTouchHelperStart();
			}
			return mTouchHelperStart;
		}
		set
		{
			mTouchHelperStart = value;
		}
	}
	public FNode TouchHelperEnd
	{
		get
		{
			if (GetTouchHelperEnd != null)
			{
				mTouchHelperEnd = GetTouchHelperEnd();
			}
			return mTouchHelperEnd;
		}
		set
		{
			mTouchHelperEnd = value;
		}
	}

	/// <summary>
	/// If these are set back to null, reads return the field as it stands, which is either the last
	/// delegate result or the last value given through the setter.
	/// </summary>
	public Func<FNode> GetTouchHelperStart { get; set; }
	public Func<FNode> GetTouchHelperEnd { get; set; }

	public TeachingDimValues DimValues { get; set; }

	public bool HighlightParentNode;
	public bool UseHighlightFXs = true;
	public bool BounceHighlightedNode = true;

}

public class FTeachingDelay : FTeachingBase
{
	public FTeachingDelay() { }

	public float Time { get; set; }

	public bool BlockInput { get; set; }
}

public class FTeachingDialogue : FTeachingBase
{
	public FTeachingDialogue() { }
	
	public string ActorName { get; set; }

	public string Title { get; set; }

	public string Dialogue { get; set; }

	public string ButtonText { get; set; }
	
	public InnerDock Placement { get; set; }

	public float OffsetX { get; set; }
	public float OffsetY { get; set; }
}

public class FTeachingDialogueNonModal : FTeachingBase
{
	public FTeachingDialogueNonModal() { }

	public string ActorName { get; set; }

	public string Title { get; set; }

	public string Dialogue { get; set; }

	public InnerDock Placement { get; set; }

	public float OffsetX { get; set; }
	public float OffsetY { get; set; }
}


public class FTeachingDialogueCustomButtons : FTeachingBase
{
	public FTeachingDialogueCustomButtons() { }

	public string ActorName { get; set; }

	public string Title { get; set; }

	public string Dialogue { get; set; }

	public InnerDock Placement { get; set; }

	public float OffsetX { get; set; }
	public float OffsetY { get; set; }

	public FUIButton Button0 { get; set; }
	public FUIButton Button1 { get; set; }
}

public class FTeachingDialogueClose : FTeachingBase
{
	public FTeachingDialogueClose() { }
}

public class FTeachingDrag : FTeachingBase
{
	protected FNode mDragNode;
	protected FNode mDestinationNode;

	public FTeachingDrag() { }

	public FNode DragNode
	{
		get
		{
			// The delegate rule from TouchHelperStart applies here: a set GetDragNode wins over an
			// assigned DragNode on each read.
			if (GetDragNode != null)
				mDragNode = GetDragNode();
			return mDragNode;
		}
		set
		{
			mDragNode = value;
		}
	}

	public FNode DestinationNode
	{
		get
		{
			if (GetDestinationNode != null)
				mDestinationNode = GetDestinationNode();
			return mDestinationNode;
		}
		set
		{
			mDestinationNode = value;
		}
	}

	public Func<FNode> GetDragNode { get; set; }
	public Func<FNode> GetDestinationNode { get; set; }

	public bool Inverse { get; set; }
	public bool CompleteOnDrag { get; set; }
	public bool SuppressHighlight { get; set; }
	/// <summary>
	/// This has no initializer, so it starts at 0, unlike FTeachingClick, whose HighlightScale
	/// starts at 1.
	/// </summary>
	public float HighlightScale { get; set; }
}

public class FTeachingClick : FTeachingBase
{
	protected FNode mClickNode;
	protected FUICollider mClickNodeCollider;

	public bool AdvancedOnPress;
	public float HighlightScale = 1;

	public FTeachingClick() { }

	public FNode ClickNode
	{
		get
		{
			if (GetClickNode != null)
				mClickNode = GetClickNode();
			return mClickNode;
		}
		set
		{
			mClickNode = value;
		}
	}

	public FUICollider ClickNodeCollider
	{
		get
		{
			// The collider follows the same rule as ClickNode: a non-null delegate replaces the
			// stored collider on each read.
			if (GetClickNodeCollider != null)
			{
				mClickNodeCollider = GetClickNodeCollider();
			}
			return mClickNodeCollider;
		}
		set
		{
			mClickNodeCollider = value;
		}
	}

	public Func<FNode> GetClickNode { get; set; }
	public Func<FUICollider> GetClickNodeCollider { get; set; }

}

public class FTeachingMethod : FTeachingBase
{
	public FTeachingMethod() { }

	public Action Method { get; set; }
	public bool ManualAdvance { get; set; }
}
