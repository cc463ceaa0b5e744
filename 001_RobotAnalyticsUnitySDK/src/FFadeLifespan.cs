using UnityEngine;

/// <summary>
/// Ends its object's life: after FadeDelay seconds it fades the object's materials out over
/// FadeTime (shrinking it too with ScaleOut), keeps the faded object for Linger seconds, then
/// destroys it.
/// </summary>
public class FFadeLifespan : MonoBehaviour
{
	public float FadeDelay = 0f;
	public float FadeTime = 1f;
	public float Linger = 0f;
	public bool ScaleOut = false;
	public System.Action OnFadeStart;
	public System.Action OnDestroyed;

	protected float mElapsed;
	protected Vector3 mStartScale;

	void Start()
	{
		mElapsed = 0f;
		mStartScale = transform.localScale;
	}

	void Update()
	{
		mElapsed += Time.deltaTime;
		float t = (mElapsed - FadeDelay) / Mathf.Max(FadeTime, 0.0001f);
		if (t <= 0f)
		{
			return;
		}
		if (OnFadeStart != null)
		{
			OnFadeStart();
			OnFadeStart = null;
		}
		float alpha = 1f - Mathf.Clamp01(t);
		gameObject.SetMaterialAlphaRecursive(alpha);
		if (ScaleOut)
		{
			transform.localScale = mStartScale * alpha;
		}
		if (mElapsed >= FadeDelay + FadeTime + Linger)
		{
			if (OnDestroyed != null)
			{
				OnDestroyed();
			}
			Destroy(gameObject);
		}
	}
}
