using UnityEngine;
using UnityEngine.UI;

public class FAnimateUVOffset : MonoBehaviour
{
	/// <summary>
	/// Affected material index, "-1" means all materials.
	/// </summary>
	public int MaterialIndex = 0;
	/// <summary>
	/// The UV animation rate of the material.
	/// </summary>
	public Vector2 UVAnimationRate = new Vector2(0.0f, 1.0f);
	/// <summary>
	/// External textures
	/// </summary>
	public string[] Textures = new string[2]{"_MainTex","_BumpMap"};
    /// <summary>
    /// Should animate?
    /// </summary>
    public bool Animate = true;
	/// <summary>
	/// Animate speed.
	/// </summary>
	public float AnimSpeed = 1;

	/// <summary>
	/// The offset accumulates across frames and keeps advancing while the renderer is disabled, so
	/// scrolling resumes from the advanced position.
	/// </summary>
	protected Vector2 mUVOffset = Vector2.zero;

	/// <summary>
	/// LateUpdate this component.
	/// </summary>
	void LateUpdate()
    {
        if (!Animate)
        {
            return;
        }
		
        // Animate UV offset.
        mUVOffset += AnimSpeed * UVAnimationRate * Time.deltaTime;
        // Shifting by a whole 10 keeps the offset small for float precision without a visible jump
        // on repeating textures. For example, rate (0,1) at speed 1 reaches 10 after 10 seconds
        // and drops back to about 0.
        if(mUVOffset.x > 10.0f)
		{
            mUVOffset.x -= 10.0f;
        }
        if(mUVOffset.y > 10.0f) 
		{
            mUVOffset.y -= 10.0f;
        }
        if(mUVOffset.x < -10.0f)
		{
            mUVOffset.x += 10.0f;
        }
        if(mUVOffset.y < -10.0f)
		{
            mUVOffset.y += 10.0f;
        }
	
        // If any particular renderer, not set;
        if(!GetComponent<Renderer>().enabled)
		{
            return;
        }
        // Any index outside the material array, negative ones included, leaves every material
        // untouched.
        if(MaterialIndex < 0 ||
		   MaterialIndex >= GetComponent<Renderer>().materials.Length)
		{
            return;
        }
        if (Textures == null)
		{
            return;
        }
            
        // Set UV offset to material.
        for (var i=0; i < Textures.Length; i++)
		{
            // The same offset goes to each named texture property, so all of them scroll together.
            GetComponent<Renderer>().materials[MaterialIndex].SetTextureOffset(Textures[i], mUVOffset);
        }
    }
}
