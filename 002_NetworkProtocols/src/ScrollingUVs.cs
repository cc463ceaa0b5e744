/*
 * Scrolls a texture on one of the renderer's materials by adding uvAnimationRate times the frame
 * time to an offset every LateUpdate.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour {
	public int materialIndex = 0;
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";
 
    Vector2 uvOffset	= Vector2.zero;
 
    void LateUpdate() 
    {
		// The offset keeps growing while the renderer is disabled, so the texture resumes from a
		// later position.
		uvOffset += (uvAnimationRate * Time.deltaTime);
		if (GetComponent<Renderer>().enabled)
	        {
	            GetComponent<Renderer>().materials[materialIndex].SetTextureOffset(textureName, uvOffset);
	        }
    	}
}
