/*
 * Sequence step that keeps updating until five seconds of deltaTime have passed, and also starts a
 * coroutine that only waits ten seconds.
 */
using UnityEngine;
using System.Collections;

public class Test1Seq : SeqBehaviour
{
    float RunTime = 5.0f;

    public override void InitFromData(FVisSequence seq)
    {
        base.InitFromData(seq);
        StartCoroutine(Process());
    }

    public override bool UpdateSequence(float deltaTime)
    {
        RunTime -= deltaTime;

        // With deltaTime 1 per call, the calls return true four times and false on the fifth,
        // because 0 is not greater than 0.
        if ( RunTime > 0 )
        {
            return true;
        }

        return false;
    }


    protected IEnumerator Process()
    {
        yield return new WaitForSeconds( 10 );
    }

}
