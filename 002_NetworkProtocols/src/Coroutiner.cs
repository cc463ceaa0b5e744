/*
 * Runs a coroutine from code that has no MonoBehaviour. Each call makes its own GameObject that
 * survives scene loads, runs the iterator on it, and destroys that GameObject once the iterator
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class Coroutiner
{
  public static Coroutine StartCoroutine(IEnumerator iterationResult)
  {
    var gameObject = new GameObject("Coroutiner");

    var coroutinerInstance = gameObject.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
    return coroutinerInstance.ProcessWork(iterationResult);
  }
}

public class CoroutinerInstance : MonoBehaviour
{
  private void Awake()
  {
    DontDestroyOnLoad(this);
  }

  public Coroutine ProcessWork(IEnumerator iterationResult)
  {
    return StartCoroutine(DestroyWhenComplete(iterationResult));
  }

  public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
  {
    // Yielding on the nested coroutine holds the Destroy back until the caller's iterator has
    // fully completed.
    yield return StartCoroutine(iterationResult);
    Destroy(gameObject);
  }
}
