/*
 * Base behaviour for sequence steps. Its virtual hooks do nothing, report no further update and
 * never report finished, except StartSequence, which stores the runner.
 */
using UnityEngine;

public class SeqBehaviour : MonoBehaviour {

    public FSequenceRunner SeqRunner = null;

	// Use this for initialization
    public virtual void InitFromData(FVisSequence seq)
    {
	
	}
	
	public virtual bool UpdateSequence (float deltaTime) 
    {
 		return false;
	}

    public virtual void StartSequence(FSequenceRunner runner)
    {
        SeqRunner = runner;
    }

    public virtual bool IsFinished()
    {
        return false;
    }
}
