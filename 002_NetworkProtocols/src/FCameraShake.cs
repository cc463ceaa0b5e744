/*
 * Adds decaying Perlin-noise shakes to a camera. Each frame, FCameraShake sums the offsets of all
 * active entries into mOffset and drops finished entries. The offset is added to the camera in
 * OnPreCull and removed again in OnPostRender, so the shaken position exists only during
 * rendering. StartShake scales a shake by how near its source is to the screen centre and ignores
 * sources too far off screen.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class FCameraShakeEntry
{
    public abstract bool Update(Camera camera, float deltaTime, ref Vector3 position);
};


public class FCameraShakeEntryPerlin : FCameraShakeEntry
{
    protected float mDuration;
    protected float mFrequency = 1.0f;
    protected float mMagnitude;

    /// <summary>
    /// Each entry gets its own random seed, so overlapping shakes follow different noise paths.
    /// </summary>
    protected float mSeed = FRandom.Generic.RangeFloat(0.0f, 1.0f);
    protected float mElapsedTime = 0.0f;


    public FCameraShakeEntryPerlin(float duration, float frequency, float magnitude)
    {
        mDuration = duration;
        mFrequency = frequency;
        mMagnitude = magnitude;
    }

    public override bool Update(Camera camera, float deltaTime, ref Vector3 position)
    {
        mElapsedTime += deltaTime;

        // Once the elapsed time passes the duration, the entry returns false and the owner removes
        // it.
        if (mElapsedTime > mDuration)
        {
            return false;
        }

        // Strength decays linearly over the duration. With a duration of 1 s and 0.25 s elapsed,
        // 0.75 of the magnitude is applied.
        float curMag = Mathf.Clamp((mDuration - mElapsedTime) / mDuration, 0.0f, 1.0f);
        float mag = mMagnitude * curMag;

        // PerlinNoise is remapped from 0..1 to -1..1. The vertical sample swaps the argument order
        // so it does not mirror the horizontal one.
        float value = Mathf.PerlinNoise(mElapsedTime * mFrequency, mSeed) * 2.0f - 1.0f;
        value *= mag;
        position += camera.transform.right * value;

        value = Mathf.PerlinNoise(mSeed, mElapsedTime * mFrequency) * 2.0f - 1.0f;
        value *= mag;
        position += camera.transform.up * value;

        return true;
    }
};


public class FCameraShake : MonoBehaviour
{
    protected Camera mCamera;
    protected Vector3 mOffset = Vector3.zero;

    protected HashSet<FCameraShakeEntry> mEntries = new HashSet<FCameraShakeEntry>();
    /// <summary>
    /// Finished entries are collected here and removed after the loop, because a HashSet cannot be
    /// changed while it is being enumerated.
    /// </summary>
    protected List<FCameraShakeEntry> mEntriesToRemove = new List<FCameraShakeEntry>();


    // === Mono Ovverrides ====================================================

    public void Start()
    {
        mCamera = GetComponent<Camera>();
    }


    public void Update()
    {
        // The offset is rebuilt from zero each frame, so finished shakes leave no leftover
        // displacement.
        mOffset = Vector3.zero;

        float deltaTime = Time.deltaTime;

        foreach (FCameraShakeEntry entry in mEntries)
        {
            bool result = entry.Update(mCamera, deltaTime, ref mOffset);
            if (!result)
            {
                mEntriesToRemove.Add(entry);
            }
        }

        foreach (FCameraShakeEntry entry in mEntriesToRemove)
        {
            mEntries.Remove(entry);
        }
        mEntriesToRemove.Clear();
    }


    public void StartShake(Vector3 position,
        float duration, float frequency, float magnitude)
    {
        float fade;
        float pan;
        ComputeScreenSpaceFadePan(position, out fade, out pan);
        // A source at or beyond 1.25 on either centered-viewport axis fades to zero and adds no
        // entry.
        if (fade < FMath.Epsilon)
        {
            return;
        }

        FCameraShakeEntry entry = new FCameraShakeEntryPerlin(duration, frequency,
            fade * magnitude);
        mEntries.Add(entry);
    }


    public void OnPreCull()
    {
        if (GetComponent<Camera>() == null)
        {
            return;
        }

        // Pairs with OnPostRender: the offset added before culling is removed after rendering, so
        // scripts that read the position between frames see the unshaken value.
        GetComponent<Camera>().transform.position += mOffset;
    }


    public void OnPostRender()
    {
        if (GetComponent<Camera>() == null)
        {
            return;
        }

        GetComponent<Camera>().transform.position -= mOffset;
    }


    // === Helper Methods =====================================================

    protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan)
    {
        fade = 1.0f;
        pan = 0.0f;

        Vector3 viewPos = Vector3.zero;
        if (FApp.VisWorld != null)
        {
            // Without a VisWorld, the view position stays at the origin, which gives full
            // strength.
            viewPos = FUtil.WorldToCenteredViewportPoint(FApp.VisWorld.Camera, pos);
        }

        float posX = viewPos.x;
        float posY = viewPos.y;
        float maxXY = Mathf.Max(Mathf.Abs(posX), Mathf.Abs(posY));

        // Fade is 1 up to 0.5 from the centre and falls linearly to 0 at 1.25. For example, maxXY
        // 0.9 gives 0.35 / 0.75 ≈ 0.47.
        fade = Mathf.Clamp((1.25f - maxXY) / 0.75f, 0.0f, 1.0f);
        pan = posX * 0.75f;
    }
};
