/*
 * Calls gameObject.PlayAnim with AnimName at the end of the frame Start runs in.
 */
using UnityEngine;

public class FPlayAnim : MonoBehaviour
{
    public string AnimName;

    public void Start()
    {
        FGameUtil.ExecuteAtEndOfFrame(() =>
        {
            gameObject.PlayAnim(AnimName);
        });
    }
}
