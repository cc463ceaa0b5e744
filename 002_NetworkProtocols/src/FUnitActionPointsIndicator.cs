using BXPCoreUtil;
using System.Collections;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;

/// <summary>
/// Drives a ring of pips, one per entry in ActionPointBones, plus one selection highlight per
/// player relation. Pips are built once in Awake and toggled afterwards, never re-created.
/// </summary>
public class FUnitActionPointsIndicator : MonoBehaviour
{
    public GameObject ActionPointRing;
    public GameObject ActionPointRingDeath;
    public GameObject SelectionSelf;
    public GameObject SelectionAlly;
    public GameObject SelectionEnemy;
    public GameObject[] ActionPointBones;
    public GameObject ActionPointNodePrefab;
    public GameObject ActionPointNodeDeathPrefab;

    public float SelectionFadeInTime = 0.2f;
    public float SelectionFadeOutTime = 0.2f;
    public float NodeSpawnDelay = 0.5f;
    public float NodeFadeOutTime = 0.2f;
    public float RingFadeOutTime = 0.2f;

    protected int mNumberActionPoints;
    protected FSimPlayer.Alliances mSelectionState;
    private Animator mAnimator;
    private float mDectivatedTime;
    private bool mAnimatorNeedsDeactivating = false;

    protected FAPEntry[] mAPEntries;



    protected class FAPEntry
    {
        public GameObject ActionPointNode;
        public GameObject ActionPointNodeDeath;
    }

    protected HashSet<AbstractGoTween> mPendingTweens = new HashSet<AbstractGoTween>();

    public void Awake()
    {
        SelectionSelf.SetActive(false);
        SelectionAlly.SetActive(false);
        SelectionEnemy.SetActive(false);
        ActionPointRing.SetActive(false);
        ActionPointRingDeath.SetActive(false);

        mAnimator = gameObject.GetComponentInChildren<Animator>();
        if (mAnimator != null)
        {
            mAnimator.enabled = false;
        }

        // Entries map one-to-one to bones, so pip index i is always attached to
        // ActionPointBones[i].
        mAPEntries = new FAPEntry[ActionPointBones.Length];
        for (int i=0; i< ActionPointBones.Length; ++i)
        {
            mAPEntries[i] = new FAPEntry();
            GameObject activeNode = FGameObjectExtensions.Clone(ActionPointNodePrefab, Vector3.zero);
            GameObject deathNode = FGameObjectExtensions.Clone(ActionPointNodeDeathPrefab, Vector3.zero);
            mAPEntries[i].ActionPointNode = activeNode;
            mAPEntries[i].ActionPointNodeDeath = deathNode;

            // The death node is attached before the active node, so the active node lands later in
            // the bone's children.
            FGameObjectExtensions.AddAttachment(ActionPointBones[i], deathNode);
            FGameObjectExtensions.AddAttachment(ActionPointBones[i], activeNode);

            //normal is 3000
            FGameObjectExtensions.SetMaterialRenderQueueRecursive(activeNode, 3001);
            FGameObjectExtensions.SetMaterialRenderQueueRecursive(deathNode, 3001);
            
            // Both nodes start hidden. SetActionPoints only reveals pips whose index is at or
            // above the previous count, and that count starts at 0.
            activeNode.SetActive(false);
            deathNode.SetActive(false);
        }
    }
    
    public void SetActionPoints(int newActiveCount)
    {
        //if the timer has expired, make sure to disable the animator.
        if (mAnimatorNeedsDeactivating && mNumberActionPoints == 0 && Time.time > mDectivatedTime && mAnimator != null)
        {
            mAnimatorNeedsDeactivating = false;
            mAnimator.enabled = false;
        }

        if (mNumberActionPoints == newActiveCount)
        {
            return;
        }
        // Despite the name, this is true when the previous count was above zero, and every branch
        // below reads it that way.
        bool wasZero = mNumberActionPoints > 0;

        if (newActiveCount > 0)
        {
            //reactivate
            if (!wasZero)
            {
                ActionPointRing.SetActive(true);
                ActionPointRing.SetAlphaRecursive(1.0f, true);
                ActionPointRing.ResetParticleSystemsAndTrailsRecursive(true);
                if(mAnimator != null)
                {
                    mAnimator.enabled = true;
                }
                // This cancels any pending lazy shutdown, so the animator is not disabled while
                // the ring is showing.
                mAnimatorNeedsDeactivating = false;
            }
        }
        else
        {
            //If we went from an active state to 0, fade out the active ring and display the death ring.
            if (wasZero)
            {
                ActionPointRing.StopParticleSystemsAndTrailsRecursive(RingFadeOutTime);
                ActionPointRing.FadeAlphaRecursive(RingFadeOutTime, 0.0f);
                ActionPointRingDeath.SetActive(true);
                ActionPointRingDeath.ResetParticleSystemsAndTrailsRecursive(true);
                // This opens the 2 second window after which a later call may disable the
                // animator.
                mDectivatedTime = Time.time + 2.0f;
                mAnimatorNeedsDeactivating = true;
                
            }
            // else nothing to do
        }

        // When coming back from zero, the first new pip waits NodeSpawnDelay while the ring
        // appears. Otherwise the first new pip appears at once. Example with NodeSpawnDelay 0.5
        // and a change from 0 to 3: pips appear at 0.5, 1.0 and 1.5 seconds.
        float delay;
        if(!wasZero)
        {
            delay = NodeSpawnDelay;
        }
        else
        {
            delay = 0.0f;
        }
        for (int i=0; i<ActionPointBones.Length; ++i)
        {
            bool wasDisabled = i >= mNumberActionPoints;
            FAPEntry ap = mAPEntries[i];
            
            //we are enabling a previously disabled pip
            if (i < newActiveCount)
            {
                if (wasDisabled)
                {
                    // The index is copied to a local so each lambda captures its own value rather
                    // than the shared loop variable.
                    int pipIndex = i;
                    // The tween targets the pip's node, so a later drop can cancel a pending spawn
                    // through killAllAbstractTweensWithTarget.
                    DelayExecute(ap.ActionPointNode, delay, () => 
                    {
                        ActivatePip(pipIndex);
                    });
                    delay += NodeSpawnDelay;
                }
            }
            else
            {
                //If we just went disabled, stop the spawn and fade it out
                if (!wasDisabled)
                {
                    // A spawn may still be pending for this pip, so it is killed first. Otherwise
                    // it could re-show the pip after the fade-out.
                    Go.killAllAbstractTweensWithTarget(ap.ActionPointNode);
                    ap.ActionPointNode.FadeAlphaRecursiveAndDisable(NodeFadeOutTime, 0.0f);
                    //activate the dead node
                    ap.ActionPointNodeDeath.SetActive(true);
                    ap.ActionPointNodeDeath.SetAlphaRecursive(1.0f, true);
                    ap.ActionPointNodeDeath.ResetParticleSystemsAndTrailsRecursive(true);
                    mDectivatedTime = Time.time + 2.0f;
                    mAnimatorNeedsDeactivating = true;
                    
                }
            }
        }

        // The count is stored last because the loop above compares against the old value.
        mNumberActionPoints = newActiveCount;
    }

    //pipIndex is the index in the array GameObjects ActionPointBones to display
    protected void ActivatePip(int pipIndex)
    {
        
        // Indices outside the entry array are ignored. A delayed callback can run for any index it
        // captured.
        if(pipIndex < 0 || pipIndex >= mAPEntries.Length)
        {
            return;
        }

        mAPEntries[pipIndex].ActionPointNode.SetActive(true);
        //yup.. should always become visible
        mAPEntries[pipIndex].ActionPointNode.SetAlphaRecursive(1.0f, true);
    }


    /// <summary>
    /// Any running material tween is stopped first so it cannot fight the new fade-in. The fade
    /// always starts at alpha 0.
    /// </summary>
    public void EnableSelection(GameObject selectionObject)
    {
        selectionObject.SetActive(true);
        selectionObject.StopAllMaterialHelperTweens();
        selectionObject.FadeAlphaRecursive(SelectionFadeInTime, 0.0f, 1.0f);
    }

    public void DisableSelection(GameObject selectionObject)
    {
        // Already-hidden objects are skipped, which avoids starting a fade that would do nothing.
        if(!selectionObject.activeInHierarchy)
        {
            return;
        }

        selectionObject.StopAllMaterialHelperTweens();
        selectionObject.FadeAlphaRecursiveAndDisable(SelectionFadeOutTime, 0.0f);
    }

    public void SetSelected(FSimPlayer.Alliances controlPlayerRelation)
    {
        // Repeated calls with the same relation do nothing, so fades are not restarted.
        if(mSelectionState == controlPlayerRelation)
        {
            return;
        }

        switch(controlPlayerRelation)
        {
            case FSimPlayer.Alliances.None:
                {
                    DisableSelection(SelectionSelf);
                    DisableSelection(SelectionAlly);
                    DisableSelection(SelectionEnemy);
                    break;
                }
            case FSimPlayer.Alliances.Self:
                {
                    EnableSelection(SelectionSelf);
                    DisableSelection(SelectionAlly);
                    DisableSelection(SelectionEnemy);
                    break;
                }
            case FSimPlayer.Alliances.Ally:
                {
                    DisableSelection(SelectionSelf);
                    EnableSelection(SelectionAlly);
                    DisableSelection(SelectionEnemy);
                    break;
                }
            case FSimPlayer.Alliances.Enemy:
            // Observers see the enemy highlight.
            case FSimPlayer.Alliances.Neutral:
                {
                    DisableSelection(SelectionSelf);
                    DisableSelection(SelectionAlly);
                    EnableSelection(SelectionEnemy);
                    break;
                }
            // Any other value leaves the highlights as they are but is still recorded as the
            // current state.
            default:
                break;
        }

        mSelectionState = controlPlayerRelation;
    }

    //Changes the color of all materials on this gameobject and its children that use the _Xform2 property
    public void SetXformColor(Color color)
    {
        gameObject.SetMaterialColorRecursive("_Xform2", color);
    }

    // Executes the specified function after an amount of delay.
    // Creates and returns a GoTweenChain that can be used to cancel the action
    // Call call GoTweenChain.completeAndDestroy() to prematurely execute the action.
    // Call GoTweenChain.destroy() to cancel.  The target object passed in should always be the same
    // as your delay target object so that you can easily use killAllAbstractTweensWithTarget() to cancel.
    //
    // Example:
    // GoTweenChain chain = DelayExecute (this, 10.0f, () => { print ("1"); });
    // chain.completeAndDestroy (); // immediately prints out 1
    // ...OR...
    // chain.destroy ();  // does not print out
    public AbstractGoTween DelayExecute(object target, float delaySeconds, System.Action function)
    {
        //Just do it.
        if (delaySeconds < FMath.Epsilon)
        {
            function();
            return null;
        }

        var chain = new GoTweenChain();
        mPendingTweens.Add (chain);
        // The action runs on completion of a 0.01 second tween placed after the delay, so the real
        // delay is slightly longer. The chain removes itself from the pending set when it
        // finishes.
        chain.appendDelay(delaySeconds).append(new GoTween(target, 0.01f, new GoTweenConfig().onComplete((x) => { function(); RemovePendingTween(chain); }) ));
        chain.autoRemoveOnComplete = true;
        chain.play();

        return chain;
	}

	// Alternative method that does the same thing as DelayExecute.  To cancel, you can call StopCoroutine()
	// on the returned IEnumerator. This method and DelayExecute are currently equivalent but serve as a good
	// reference for both methods of implemention.
    //
    // Example:
    // IEnumerator coroutine = DoDelayExecute (10.0f, () => { print ("1"); });
    // StopCoroutine (coroutine);  // This will stop the execution.  No "1" will print.
	public static IEnumerator DoDelayExecute(float delaySeconds, System.Action function)
	{
		yield return new WaitForSeconds (delaySeconds);
		function ();
	}

    /// <summary>
    /// Destroys tweens that have not fired yet, so no callback runs against a destroyed object.
    /// </summary>
    public void OnDestroy() 
    {
        foreach (var tween in mPendingTweens)
        {
            tween.destroy();
        }
    }

    public void RemovePendingTween (AbstractGoTween tween)
    {
        mPendingTweens.Remove(tween);
    }

}
