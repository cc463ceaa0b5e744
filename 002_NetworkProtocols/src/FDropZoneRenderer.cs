/*
 * Projects a colored zone grid straight down onto the ground, with each cell's color taken from a
 * small mask texture. Init sizes the projector to the grid, allocates a power-of-two mask texture,
 * its raw byte buffer and a render texture, and binds them to the projector material. Every frame,
 * Update resets each grid cell to None, lets the callback from SetZoneFunc mark cells through
 * SetZone, then uploads the bytes and blits them into the render texture the material samples.
 * Init must run before Update or SetZone, because both use the buffers it creates.
 */
using System;
using System.Linq;
using UnityEngine;

[AddComponentMenu("")]
public class FDropZoneRenderer : MonoBehaviour
{
    protected Projector mProjector;
    protected Material mMaterial;

    protected Texture2D mMaskTexture;
    protected RenderTexture mFinalMaskRT;
    protected static Shader sBlitBlendShader;
    protected Material mBlitBlendMaterial;
    /// <summary>
    /// Two bytes per texel, matching ARGB4444; rows use the padded texture width as their stride,
    /// not the grid width.
    /// </summary>
    protected byte[] mTextureData;

    protected int mGridWidth;
    protected int mGridHeight;

    protected Action<FDropZoneRenderer> mZoneFunc;

    public enum Zone
    {
        None,
        Color1,
        Color2
    }

    public void Init(Vector3 gridOrigin, int gridWidth, int gridHeight, float gridSize)
    {
        if (sBlitBlendShader == null)
        {
            sBlitBlendShader = Shader.Find("Hidden/BlitBlend");
        }
        mBlitBlendMaterial = new Material(sBlitBlendShader);

        mGridWidth = gridWidth;
        mGridHeight = gridHeight;

        float width = gridWidth * gridSize;
        float height = gridHeight * gridSize;

        // Places the projector 50 units above the grid's center; the 90 degree X rotation makes it
        // look straight down, and the 100 unit far plane reaches 50 units below the origin's
        // height.
        transform.position = gridOrigin + new Vector3(0.5f * width, 50.0f, 0.5f * height);
        transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);

        mProjector = FUtil.GetOrCreateComponent<Projector>(gameObject);
        mProjector.orthographic = true;
        mProjector.nearClipPlane = 0.1f;
        mProjector.farClipPlane = 100.0f;

        // A 20x12 grid gives a 32x16 mask, so texels beyond the grid are never written by
        // UpdateMask and stay zero.
        int maskTextureWidth = Mathf.NextPowerOfTwo(gridWidth);
        int maskTextureHeight = Mathf.NextPowerOfTwo(gridHeight);

        mMaskTexture = new Texture2D(maskTextureWidth, maskTextureHeight, TextureFormat.ARGB4444, false);
        mMaskTexture.wrapMode = TextureWrapMode.Clamp;

        mFinalMaskRT = new RenderTexture(maskTextureWidth, maskTextureHeight, 0, RenderTextureFormat.ARGB32);
        ClearRT();

        mTextureData = new byte[maskTextureWidth * maskTextureHeight * 2];
        ApplyData();

        mMaterial = new Material(Shader.Find("DordeLin/IXTENORDropZoneGridProjector"));
        mMaterial.SetTexture("_Tex1", FAssetBundleManager.Get<Texture2D>("Textures/TestGrid"));
        mMaterial.SetTexture("_Tex2", FAssetBundleManager.Get<Texture2D>("Textures/TestGrid2"));
        mMaterial.SetTexture("_MaskTex", mFinalMaskRT);
        mMaterial.SetColor("_Color1", new Color(0.0f, 0.0f, 1.0f, 1.0f));
        mMaterial.SetColor("_Color2", new Color(1.0f, 0.0f, 0.0f, 1.0f));
        mMaterial.SetVector("_Params", new Vector4(gridOrigin.x, gridOrigin.z, 1.0f / gridSize, 0.0f));
        // Converts world distance to UV on the padded texture: with a cell size of 2 and a 32
        // texel width, the X factor is 1/64.
        mMaterial.SetVector("_Params2", new Vector4(1.0f / (gridSize * maskTextureWidth), 1.0f / (gridSize * maskTextureHeight), 0.0f, 0.0f));

        mProjector.material = mMaterial;
        mProjector.orthographicSize = 0.5f * height;
        mProjector.aspectRatio = width / height;

        // Every layer except Ground is ignored, so the grid lands only on ground surfaces.
        mProjector.ignoreLayers = ~0 & ~FPhysicsLayers.GetLayerMask(Layers.Ground);
    }

    public void UpdateMask()
    {
        // Start by defaulting to None
        for (int iy = 0; iy < mGridHeight; ++iy)
        {
            for (int ix = 0; ix < mGridWidth; ++ix)
            {
                SetZone(ix, iy, Zone.None);
            }
        }

        if (mZoneFunc != null)
        {
            mZoneFunc(this);
        }

        ApplyData();
    }

    public void SetZone(int x, int z, Zone zone)
    {
        int width = mMaskTexture.width;
        // Cell (3,1) in a 32 wide mask starts at byte 2*(1*32+3) = 70; x and z are not
        // range-checked here.
        int w = 2 * (z * width + x);
        switch (zone)
        {
            case Zone.None:
                mTextureData[w] = 0;
                mTextureData[w + 1] = 0;
                break;
            case Zone.Color1:
                mTextureData[w] = 15;
                mTextureData[w + 1] = 0;
                break;
            case Zone.Color2:
                mTextureData[w] = 255;
                mTextureData[w + 1] = 15;
                break;
        }
    }

    public void Update()
    {
        UpdateMask();
    }

    protected void ApplyData()
    {
        mMaskTexture.LoadRawTextureData(mTextureData);
        mMaskTexture.Apply();

        // Fade!
        float fadeSpeed = 6.0f;
        float amountIn = Time.deltaTime * fadeSpeed;
        // At 60 fps the amount is about 6/60 = 0.1 per frame; after a long frame it is capped at
        // 1.
        amountIn = Mathf.Min(amountIn, 1.0f);
        mBlitBlendMaterial.SetFloat("_Alpha", amountIn);

        Graphics.Blit(mMaskTexture, mFinalMaskRT, mBlitBlendMaterial);
    }

    protected void ClearRT()
    {
        // Restores the previous render target so other rendering is not redirected.
        RenderTexture previousRT = RenderTexture.active;
        RenderTexture.active = mFinalMaskRT;
        GL.Clear(false, true, Color.clear);
        RenderTexture.active = previousRT;
    }

    public void SetZoneFunc(Action<FDropZoneRenderer> zoneFunc)
    {
        mZoneFunc = zoneFunc;
        if (zoneFunc == null)
        {
            // A null callback deactivates the object, which stops Update from running.
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            // Clears the old mask so a reactivated grid does not show stale zones.
            ClearRT();
        }
    }
}
