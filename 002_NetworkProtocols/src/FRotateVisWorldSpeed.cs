using UnityEngine;

//=====================================================================================================================
// FRotateVisWorldSpeed
// Rotates the object every Update with a specified speed
//=====================================================================================================================
public class FRotateVisWorldSpeed : MonoBehaviour {
  public Vector3 RotationSpeed;
  public bool RandomizeStartRotation;

  //---------------------------------------------------------------------------------------------------------------------
  void Start() 
  {
    // Only axes that actually spin get a random start angle, so a fixed axis keeps its authored
    // orientation.
    if (RandomizeStartRotation)
    {
      Vector3 randomRot = new Vector3( RotationSpeed.x == 0 ? 0 : Random.Range(-360, 360), 
                                       RotationSpeed.y == 0 ? 0 : Random.Range(-360, 360), 
                                       RotationSpeed.z == 0 ? 0 : Random.Range(-360, 360));
      transform.Rotate(randomRot);
    }
  }

  //---------------------------------------------------------------------------------------------------------------------
  void Update() 
  {
    float deltaTime = Time.deltaTime; // get the start delta time
    // Without a VisWorld the object rotates in real time. While it is paused the object freezes.
    if (FApp.VisWorld != null)
    {
      if (FApp.VisWorld.Paused) // if game is paused, no rotation
      {
        return;
      }
      // At a game speed of 2, a speed of 90 degrees per second turns 180 degrees each real second.
      deltaTime *= FApp.VisWorld.GameSpeed; // scale time delta by current game speed
    }
   
    // rotate the object by the rotation speed over the scaled time delta
    transform.Rotate(RotationSpeed * deltaTime);
  }
}
