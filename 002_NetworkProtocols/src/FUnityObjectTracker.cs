/*
 * Captures snapshots of every loaded Unity object of eight types and compares two snapshots to
 * find objects that appeared in between. FUnityObjectSample holds one snapshot as arrays filled by
 * Resources.FindObjectsOfTypeAll and formats a per-type count report. FUnityObjectTracker keeps a
 * current and a previous sample: each CreateSample swaps them and refills the current one, so
 * DiffSamples then yields objects present now but absent from the prior sample.
 * UpdateAutoObjectDiff repeats that sample-and-diff cycle on a simulation timer. Both classes
 * share one static StringBuilder, so its text is only valid until the next call that clears it.
 */
using System.Linq;
using System.Text;
using BXPCoreUtil;
using UnityEngine;

public class FUnityObjectSample
{
    /// <summary>
    /// Every array starts empty, so TotalObjects, ToString and CreateDiff work on a sample that was
    /// never filled.
    /// </summary>
    private string                          mSampleDescription = string.Empty;
    private	AnimationClip[]					mAnimationClips    = new AnimationClip[0];
    private	GameObject[]					mGameObjects       = new GameObject[0];
    private	Material[]						mMaterials         = new Material[0];
    private	Mesh[]							mMeshes            = new Mesh  [0];
    private	ParticleSystem[]				mParticleSystems   = new ParticleSystem[0];
    private	Shader[]						mShaders           = new Shader    [0];
    private	Texture2D[]						mTexture2Ds        = new Texture2D [0];
    private	Transform[]						mTransforms        = new Transform [0];

    /// <summary>
    /// Shared by all samples and by FUnityObjectTracker; each user sets Length to 0 before writing
    /// and copies the result out with ToString.
    /// </summary>
    private	static StringBuilder mStringBuilder = new StringBuilder(1024);
    public	static StringBuilder StringBuilder { get { return mStringBuilder; } }

    public int TotalObjects 
    { 
        get 
        { 
            return  mAnimationClips.Length + 
                mGameObjects.Length + 
                mMaterials.Length + 
                mMeshes.Length + 
                mParticleSystems.Length +
                mShaders.Length + 
                mTexture2Ds.Length + 
                mTransforms.Length;
        } 
    }

    /// <summary>
    /// Each flag chooses between a full capture and an empty array for that type;
    /// FindObjectsOfTypeAll also returns loaded assets and inactive or hidden objects, not only
    /// those in the active scene.
    /// </summary>
    public void Sample(
                       string description, 
                        bool sampleAnimClip      = true, 
                        bool sampleGameObject    = true, 
                        bool sampleMaterial      = true,
                        bool sampleMesh          = true,
                        bool sampleParticleSystem= true,
                        bool sampleShader        = true,
                        bool sampleTexture2D     = true,
                        bool sampleTransform     = true
                      )
    {
        // A null description is stored as an empty string.
        mSampleDescription = string.IsNullOrEmpty(description) ? string.Empty : description;
        mAnimationClips    = sampleAnimClip        ? Resources.FindObjectsOfTypeAll <AnimationClip>()     : new AnimationClip[0];
        mGameObjects       = sampleGameObject      ? Resources.FindObjectsOfTypeAll <GameObject>()        : new GameObject[0];
        mMaterials         = sampleMaterial        ? Resources.FindObjectsOfTypeAll <Material>()          : new Material[0];
        mMeshes            = sampleMesh            ? Resources.FindObjectsOfTypeAll <Mesh>()              : new Mesh  [0];
        mParticleSystems   = sampleParticleSystem  ? Resources.FindObjectsOfTypeAll <ParticleSystem>()    : new ParticleSystem[0];
        mShaders           = sampleShader          ? Resources.FindObjectsOfTypeAll <Shader>()            : new Shader[0];
        mTexture2Ds        = sampleTexture2D       ? Resources.FindObjectsOfTypeAll <Texture2D>()         : new Texture2D[0];
        mTransforms        = sampleTransform       ? Resources.FindObjectsOfTypeAll <Transform>()         : new Transform[0];
    }

    /// <summary>
    /// LINQ Except keeps only distinct items of current that are not in previous, so objects
    /// destroyed since previous are not reported and repeats collapse: previous {A,B} and current
    /// {B,C,C} give {C}.
    /// </summary>
    public static FUnityObjectSample CreateDiff(FUnityObjectSample current, FUnityObjectSample previous)
    {
        FUnityObjectSample result = new FUnityObjectSample ();

        // Cleared first because the builder may still hold text from another caller.
        StringBuilder.Length = 0;
        // With descriptions from CreateSample this reads like "Delta between Sample #1 -
        // AutoSample and Sample #2 - AutoSample".
        StringBuilder.AppendFormat ("Delta between {0} and {1}", previous.mSampleDescription, current.mSampleDescription);
        result.mSampleDescription = StringBuilder.ToString ();

        result.mAnimationClips  = current.mAnimationClips         .Except (previous.mAnimationClips)         .ToArray ();
        result.mGameObjects     = current.mGameObjects            .Except (previous.mGameObjects)            .ToArray ();
        result.mMaterials	    = current.mMaterials              .Except (previous.mMaterials)              .ToArray ();
        result.mMeshes          = current.mMeshes                 .Except (previous.mMeshes)                 .ToArray ();
        result.mParticleSystems = current.mParticleSystems        .Except (previous.mParticleSystems)        .ToArray ();
        result.mShaders 	    = current.mShaders                .Except (previous.mShaders)                .ToArray ();
        result.mTexture2Ds 	    = current.mTexture2Ds             .Except (previous.mTexture2Ds)             .ToArray ();
        result.mTransforms 	    = current.mTransforms             .Except (previous.mTransforms)             .ToArray ();

        return result;
    }

    public override string ToString()
    {
        StringBuilder.Length = 0;
        // The report opens with a newline and ends with a blank line, so consecutive reports in a
        // log stay separated.
        StringBuilder.AppendFormat("\n{0}\n", mSampleDescription);
        StringBuilder.AppendFormat("{0} Total\n", TotalObjects);
        StringBuilder.AppendFormat("\t{0} AnimationClip\n", mAnimationClips.Length);
        StringBuilder.AppendFormat("\t{0} GameObject\n", mGameObjects.Length);
        StringBuilder.AppendFormat("\t{0} Material\n", mMaterials.Length);
        StringBuilder.AppendFormat("\t{0} Mesh\n", mMeshes.Length);
        StringBuilder.AppendFormat("\t{0} ParticleSystem\n", mParticleSystems.Length);
        StringBuilder.AppendFormat("\t{0} Shader\n", mShaders.Length);
        StringBuilder.AppendFormat("\t{0} Texture2D\n", mTexture2Ds.Length);
        StringBuilder.AppendFormat("\t{0} Transform\n\n", mTransforms.Length);

        return StringBuilder.ToString();
    }
}

public class FUnityObjectTracker
{

    // -------------------------------------------------------------------------------------------------------------------------------------
    protected int                       mSampleCount       = 0;
    /// <summary>
    /// Starts at zero, so the first update with auto diffing enabled samples at once.
    /// </summary>
    protected Fix64                     mTimeUntilNextAutoDiff = Fix64.Zero;
    protected FUnityObjectSample        mCurrentSample     = new FUnityObjectSample();
    protected FUnityObjectSample        mPreviousSample    = new FUnityObjectSample ();
    protected FUnityObjectSample        mDiff              = new FUnityObjectSample ();

    // -------------------------------------------------------------------------------------------------------------------------------------
    public string CurrentSampleString { get { return mCurrentSample.ToString(); } }
    public string PreviouSampleString { get { return mPreviousSample.ToString(); } }
    public string DiffSampleString    { get { return mDiff.ToString(); } }

    // -------------------------------------------------------------------------------------------------------------------------------------
    public void CreateSample(string comment = null, 
        bool sampleAnimClip = true, 
        bool sampleGameObject = true, 
        bool sampleMaterial = true, 
        bool sampleMesh = true, 
        bool sampleParticleSystem = true, 
        bool sampleShader = true, 
        bool sampleTexture2D = true, 
        bool sampleTransform = true)
    {
        // Swapping before sampling turns the last sample into mPreviousSample and reuses the older
        // object as the new current one, so after two calls DiffSamples compares the latest two.
        FCoreUtil.Swap (ref mCurrentSample, ref mPreviousSample);

        // Not reset by ClearSamples, so numbering continues across clears.
        mSampleCount++;

        // Builds the description, for example "Sample #3 - AutoSample", or just "Sample #3" when
        // no comment is given.
        FUnityObjectSample.StringBuilder.Length = 0;
        FUnityObjectSample.StringBuilder.AppendFormat ("Sample #{0}", mSampleCount);
        if (!string.IsNullOrEmpty (comment))
        {
            FUnityObjectSample.StringBuilder.AppendFormat (" - {0}", comment);
        }

        mCurrentSample.Sample (FUnityObjectSample.StringBuilder.ToString (), 
            sampleAnimClip, 
            sampleGameObject, 
            sampleMaterial, 
            sampleMesh, 
            sampleParticleSystem, 
            sampleShader, 
            sampleTexture2D, 
            sampleTransform);
    }

    // -------------------------------------------------------------------------------------------------------------------------------------
    public void DiffSamples()
    {
        // Before a second CreateSample the previous sample is empty, so the diff lists everything
        // in the current one.
        mDiff = FUnityObjectSample.CreateDiff (mCurrentSample, mPreviousSample);
    }
        
    // -------------------------------------------------------------------------------------------------------------------------------------
    public void ClearSamples()
    {
        // After a clear and a single CreateSample, a diff reports every sampled object as new.
        mCurrentSample  = new FUnityObjectSample ();
        mPreviousSample = new FUnityObjectSample ();
        mDiff           = new FUnityObjectSample ();
    }

    // Automatically creates and diffs samples of all Unity Objects in scene.
    // Used to detected objects created without being cleaned up.
    public void UpdateAutoObjectDiff(Fix64 simDeltaTime)
    {
        // Intervals below one simulation second turn automatic diffing off: 0.5 never samples,
        // while 5 samples about every 5 seconds of simulation time.
        if(FConfig.AutoObjectDiffInterval >= Fix64.One)
        {
            // The countdown only runs while auto diffing is on.
            mTimeUntilNextAutoDiff -= simDeltaTime;
            if(mTimeUntilNextAutoDiff <= Fix64.Zero)
            {
                // Works through FApp.UnityObjectTracker; when that is this instance, the result is
                // readable through DiffSampleString.
                FApp.UnityObjectTracker.CreateSample("AutoSample", true, true, true, true, true, true, true, true);
                FApp.UnityObjectTracker.DiffSamples();
                // Reset to the full interval instead of adding it to the negative remainder, so
                // overshoot time is dropped.
                mTimeUntilNextAutoDiff = FConfig.AutoObjectDiffInterval;
            }
        }
    }
}
