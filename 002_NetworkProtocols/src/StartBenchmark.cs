/*
 * A component whose Start is empty, so attaching it does nothing.
 */
using UnityEngine;

public class StartBenchmark : MonoBehaviour {

	void Start () {
	}
}
