/*
 * Starts the attached AudioSource after a random 0 to 1.5 second delay, seeding Unity's random
 * from the clock and the instance ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioOffset : MonoBehaviour {

    IEnumerator Start()
    {
        Random.InitState(System.DateTime.Now.Millisecond ^ GetInstanceID());
        yield return new WaitForSeconds(Random.Range(0f, 1.5f));
        GetComponent<AudioSource>().Play();
    }
}
