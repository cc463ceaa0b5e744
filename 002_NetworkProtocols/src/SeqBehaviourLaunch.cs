/// <summary>
/// Maps a name to a sequence component on the GameObject; only "Test1" resolves, and any other name
/// returns null.
/// </summary>
public static class SeqBehaviourLaunch 
{
    public static SeqBehaviour Create(UnityEngine.GameObject go, string name)
    {
        SeqBehaviour newSeq = null;

        if (name == "Test1")
        {
            newSeq = go.GetComponent<Test1Seq>();
        }
        
        return newSeq;
    }

}
