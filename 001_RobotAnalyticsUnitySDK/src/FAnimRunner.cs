/*
 * MonoBehaviour that plays an entry from its AnimDef on a legacy Animation component found on this
 * object or its children, falling back to reading Animator state. Each frame it reports the
 * entry's tags to TagResponder as playback time passes them. PlayAnim resets the per-play state,
 * picks an entry, starts it and returns a shared FAnimStateAnimRunner. Update keeps the last seen
 * time within one cycle and evaluates the tags between that time and the current one. When time
 * wraps it fires a loop tag or an end tag. RunFinalTags flushes the remaining tags and the end
 * tag.
 */
using UnityEngine;

public class FAnimRunner : MonoBehaviour
{
	public FAnimDef AnimDef;
    protected float mLastUpdateAnimTime;
    protected AnimationState mAnimationState;
    protected AnimatorStateInfo mAnimatorStateInfo;
    protected bool mPlayed;
    protected bool mFiredEndTag;
    public FAnimEntry AnimEntry;
    public IAnimTagResponder TagResponder;
    protected FAnimStateAnimRunner mNodeAnimState = new FAnimStateAnimRunner();
    protected int mCurrentAnimTypeID = -1;
    protected int mCurrentAnimActionID = -1;

	public int GetCurrentAnimTypeID()
    {
        // Reports a type while the clip plays and until its end tag has fired after it stopped. It
        // gives -1 when nothing was started or no entry is set.
        if ((this.mAnimationState == null) || ((!this.mAnimationState.enabled) && this.mFiredEndTag))
        {
            return -1;
        }
        if (this.AnimEntry == null)
        {
            return -1;
        }
        return this.mCurrentAnimTypeID;
    }
	
	public float GetAnimationTimeNormalized()
	{
		if (mAnimationState == null)
		{
			return 0;
		}
		return mAnimationState.normalizedTime;
	}
	
	public int GetCurrentAnimActionID()
	{
		return this.mCurrentAnimActionID;
	}

	public int CurrentAnimTypeID
	{
		get
		{
			return this.mCurrentAnimTypeID;
		}
	}

	public void SetCurrentAnimActionID(int actionID)
	{
		this.mCurrentAnimActionID = actionID;
	}
    
    public FAnimState PlayAnim(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool crossFade = true, float startAnimTimeNormalized = -1)
    {
        // These resets come before any early return, so a failed call leaves the runner reporting
        // type and action -1.
        this.mNodeAnimState.AnimState = null;
        this.mCurrentAnimTypeID = -1;
        this.mCurrentAnimActionID = -1;
        this.mPlayed = false;
        this.mFiredEndTag = false;
        if (this.AnimDef == null)
        {
            return null;
        }
        this.AnimEntry = null;
        // An explicit index wins only when it is in range for that type's set. Otherwise the entry
        // falls back to a weighted random choice.
        if (optionalAnimEntryIndex != -1)
        {
            FAnimSet animSet = this.AnimDef.GetAnimSet(animType);
            if (animSet != null)
            {
                this.AnimEntry = animSet.GetAnimEntryByIndex(optionalAnimEntryIndex);
            }
		}
        if (this.AnimEntry == null)
        {
            this.AnimEntry = this.AnimDef.SelectForType(animType, FRandom.Generic);
		}
        if (this.AnimEntry == null)
        {
            return null;
        }
		Animator animator = base.gameObject.GetComponentInChildren<Animator>();
		UnityEngine.Animation animation = base.gameObject.GetComponentInChildren<Animation>();
		// When both components exist, the legacy Animation component is used and the Animator is
		// ignored.
		if ((animation == null) && (animator == null))
		{
			return null;
		}
        if (animation != null)
		{
			animation.gameObject.PlayAnim(this.AnimEntry.Name, 1f, crossFade,startAnimTimeNormalized);
			animation.gameObject.SetAnimSpeed(animSpeed);
			// The indexer looks the clip up by name and gives null when the component has no clip
			// with that name.
			this.mAnimationState = animation[this.AnimEntry.Name];
            if (this.mAnimationState == null)
            {
                return null;
            }
		}
        else if (animator != null)
		{
            this.mAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		}
		// A zero last time makes the next Update start from the clip's beginning, which lets tags
		// at 0% fire.
		this.mLastUpdateAnimTime = 0;
		this.mCurrentAnimTypeID = animType;
		this.mCurrentAnimActionID = actionID;
		this.mNodeAnimState.AnimState = this.mAnimationState;
		// The same wrapper instance is returned on every call, so a reference kept from an earlier
		// play sees the new state.
		return this.mNodeAnimState;
	}

	public void Update()
	{
		if (TagResponder == null)
		{
			return;
		}
		if (this.mAnimationState == null)
		{
			return;
		}
		if (this.AnimEntry == null)
		{
			return;
		}
		if (this.mFiredEndTag)
		{
			return;
		}
		// The clip stopped after it had advanced at least once, so the end tag fires here, once.
		if ((!this.mAnimationState.enabled) &&
		    (this.mPlayed))
		{
			if ((this.mPlayed) && (this.mFiredEndTag == false))
			{
				this.mFiredEndTag = true;
				TagResponder.FireEndTag(this.mCurrentAnimActionID);
			}
			return;
		}
		// The modulo keeps time within one cycle. With a length of 2 and a time of 5.5, this gives
		// 1.5.
		float animationTime = this.mAnimationState.time % this.mAnimationState.length;
		// Unchanged time means there is nothing new to fire, but a last time of 0 is let through
		// so that the first frame still evaluates.
		if ((animationTime == this.mLastUpdateAnimTime) && (this.mLastUpdateAnimTime != 0))
		{
			return;
		}
		this.mPlayed = true;
		AnimationState animationState = this.mAnimationState;
		// Time went backwards, so the clip wrapped. With a length of 2, a last time of 1.8 and a
		// current time of 0.3, tags in (1.8, 2] fire here. A looping clip then fires a loop tag,
		// resets to 0 and falls through to evaluate (0, 0.3].
		if (animationTime < this.mLastUpdateAnimTime)
		{
			this.AnimEntry.EvaluateTags((Fix64)this.mLastUpdateAnimTime, (Fix64)this.mAnimationState.length, (Fix64)this.mAnimationState.length, this.mCurrentAnimActionID, TagResponder);
			if ((this.mAnimationState.wrapMode == WrapMode.Loop) || (this.mAnimationState.wrapMode == WrapMode.Default))
			{
				TagResponder.FireLoopTag(this.mCurrentAnimActionID);
				this.mLastUpdateAnimTime = 0;
			}
			else
			{
				if (this.mFiredEndTag == false)
				{
					this.mFiredEndTag = true;
					TagResponder.FireEndTag(this.mCurrentAnimActionID);
				}
				return;
			}
			// The responder callbacks above may have replaced the playing state or cleared the
			// entry, and in that case the old window is not evaluated.
			if ((animationState != this.mAnimationState) || (AnimEntry == null))
			{
				return;
			}
		}
		this.AnimEntry.EvaluateTags((Fix64)this.mLastUpdateAnimTime, (Fix64)animationTime, (Fix64)this.mAnimationState.length, this.mCurrentAnimActionID, TagResponder);
		this.mLastUpdateAnimTime = animationTime;
	}

	public void RunFinalTags()
	{
		// Runs when the end tag has not fired yet or no time was recorded. It evaluates from the
		// last time to the full length, then sends the end tag if it is still pending.
		if (!mFiredEndTag || mLastUpdateAnimTime == 0)
		{
			if (this.AnimEntry != null)
			{
				AnimEntry.EvaluateTags((Fix64)this.mLastUpdateAnimTime, (Fix64)this.mAnimationState.length, (Fix64)this.mAnimationState.length, this.mCurrentAnimActionID, TagResponder);
				this.mLastUpdateAnimTime = mAnimationState.length;
				if (!mFiredEndTag)
				{
					this.mFiredEndTag = true;
					TagResponder.FireEndTag(this.mCurrentAnimActionID);
				}
			}
		}
	}

}
