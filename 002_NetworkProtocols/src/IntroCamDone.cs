/*
 * On leaving its animator state, stops that Animator and reports IntroCamDone(true) to
 * FApp.VisWorld, if set.
 */
using UnityEngine;

public class IntroCamDone : StateMachineBehaviour
{
	


	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{		
		
	    animator.enabled = false;

        // The null check skips the report when no VisWorld exists.
        if(FApp.VisWorld != null)
            FApp.VisWorld.IntroCamDone(true);
    }

	
}
