/*
 * Chooses graphics quality defaults and reacts to low device memory through static state shared by
 * every caller. The memory check runs once, on the first read of LowMemoryMode or
 * MemoryPerformanceLevel, and caches both the flag and the level. GetMaxMipQuality, the
 * texture-limit methods and GetDefaultQualityLevels all read that cached result.
 * GetDefaultQualityLevels derives a level from system memory and screen resolution, then lets a
 * per-device table override it. Resolution reduction and restoration rely on
 * InitialResolutionWidth and InitialResolutionHeight being set beforehand, and both re-apply the
 * frame rate target after changing resolution.
 */
using System.Collections.Generic;
using UnityEngine;


public class FPerformanceManager
{
    // PERFORMANCE
    public static int InitialResolutionWidth = -1;
    /// <summary>
    /// -1 means the initial size was never recorded; TryReduceResolutionForPerformance does nothing
    /// while the width is still -1.
    /// </summary>
    public static int InitialResolutionHeight = -1;

    /// <summary>
    /// Set by MemoryIsAProblem: BelowHardLimit is the more severe case (under 900 MB),
    /// BelowSoftLimit covers under 1024 MB.
    /// </summary>
    public enum eMemoryPerformanceLevel
    {
        NA,
        OK,
        BelowHardLimit,
        BelowSoftLimit
    }

    public const int MinumumQualityLevel = 0;
    public const int MaximumQualityLevel = 4;
    /// <summary>
    /// The texture limit applied in low memory mode; Unity's masterTextureLimit of 1 drops the top
    /// mip level.
    /// </summary>
    public const int MipLimit = 1;

    /// <summary>
    /// Quality levels inside the MinumumQualityLevel..MaximumQualityLevel range, named by their
    /// shadow setting.
    /// </summary>
    const int QL_Lowest = 0;
    const int QL_ShadowsOff = 1;
    const int QL_ShadowsLow = 2;
    const int QL_ShadowsMed = 3;
    const int QL_ShadowsHigh = 4;

    /// <summary>
    /// Also passed to Screen.SetResolution when the resolution changes.
    /// </summary>
    static int mTargetFramerate = 30;
    protected static eMemoryPerformanceLevel mMemoryPerformanceLevel = eMemoryPerformanceLevel.OK;

    /// <summary>
    /// Built lazily by InitQLDefaults; maps SystemInfo.deviceModel strings to a quality level.
    /// </summary>
    static Dictionary<string, int> DefaultQualityLevelByDevice = null;
    
    public static int TargetFrameRate {
        get{
            return mTargetFramerate;
        }
        // The setter also pushes the value to Application.targetFrameRate, so reassigning the same
        // value re-applies it.
        set{
            mTargetFramerate = value;
            Application.targetFrameRate = mTargetFramerate;
        }
    }

    /// <summary>
    /// mipCount is capped at MipLimit, so the result is qualityLevel or qualityLevel + 5; e.g.
    /// qualityLevel 3 with maxMipSetting 2 gives 3 + 1*5 = 8, and with maxMipSetting 0 gives 3.
    /// </summary>
    public static int GetUnityRawQualityLevel(int qualityLevel, int maxMipSetting)
    {
        int mipCount = Mathf.Min(MipLimit, maxMipSetting);
        int unityQualityLevel = qualityLevel + (mipCount * 5);

        return unityQualityLevel;
    }

    /// <summary>
    /// Only ever raises masterTextureLimit to the low-memory level; a higher limit set elsewhere is
    /// kept. Calling GetMaxMipQuality triggers the one-time memory check.
    /// </summary>
    public static void SafetyUpadeMipLevel()
    {
        int mipRequested = GetMaxMipQuality();
        if (QualitySettings.masterTextureLimit < mipRequested)
        {
            QualitySettings.masterTextureLimit = mipRequested;
        }
    }

    /// <summary>
    /// fill in per device stats here
    /// </summary>
    static void InitQLDefaults()
    {
        // The early return keeps the table built once; later calls reuse it.
        if (DefaultQualityLevelByDevice != null)
            return;

        DefaultQualityLevelByDevice = new Dictionary<string, int>();
        DefaultQualityLevelByDevice["Huawei Nexus 6P"] = QL_Lowest;
        DefaultQualityLevelByDevice["SGH-M919"] = QL_Lowest;
        DefaultQualityLevelByDevice["samsung SAMSUNG-SGH-I337"] = QL_Lowest;
        DefaultQualityLevelByDevice["LGE Nexus 5X"] = QL_Lowest;
        DefaultQualityLevelByDevice["TCL ALCATEL ONETOUCH 6045I"] = QL_Lowest;
        DefaultQualityLevelByDevice["HTC HTC_M8x"] = QL_Lowest;
        DefaultQualityLevelByDevice["google Pixel C"] = QL_Lowest;
        DefaultQualityLevelByDevice["samsung SM-T210R"] = QL_Lowest;
        DefaultQualityLevelByDevice["asus P023"] = QL_Lowest;
        DefaultQualityLevelByDevice["samsung SM-T560NU"] = QL_Lowest;
        DefaultQualityLevelByDevice["samsung SM-N910W8"] = QL_Lowest;
        DefaultQualityLevelByDevice["HUAWEI HUAWEI ALE-L04"] = QL_Lowest;
        DefaultQualityLevelByDevice["samsung SM-G7102"] = QL_Lowest;
        DefaultQualityLevelByDevice["motorola XT1254"] = QL_Lowest;
    }

    static bool TryGetQLByGPUAndScreenSize(string gpuName, int screenWidth, int screenHeight, out int qualityLevel)
    {
        InitQLDefaults();

        qualityLevel = QL_Lowest;

        return false;
    }

    /// <summary>
    /// On a miss TryGetValue writes 0 into qualityLevel, the same value as QL_Lowest, and the
    /// method returns false.
    /// </summary>
    static bool TryGetQLByDeviceName(string deviceName, out int qualityLevel)
    {
        InitQLDefaults();
        
        qualityLevel = QL_Lowest;

        if (DefaultQualityLevelByDevice == null)
            return false;

        if (DefaultQualityLevelByDevice.TryGetValue(deviceName, out qualityLevel))
            return true;

        return false;
    }

    /// <summary>
    /// Starts at the maximum level with AA and HD textures on, then lowers them by memory, texture
    /// limit and device model, in that order.
    /// </summary>
    public static void GetDefaultQualityLevels(out int qualityLevel, out bool enableAA, out bool enableHDTex)
    {
        // default is highest maximum
        qualityLevel = MaximumQualityLevel;
        enableAA = true;
        enableHDTex = true;

        // if on low memory devices, enable low quality defaults
        int systemMemoryMB = SystemInfo.systemMemorySize;
        int resWidth = Screen.currentResolution.width;
        int resHeight = Screen.currentResolution.height;
        string deviceModel = SystemInfo.deviceModel;
        string gfxDeviceName = SystemInfo.graphicsDeviceName;

        // Up to 1550 MB gives QL_Lowest without AA; up to 2048 MB gives QL_Lowest if either side
        // exceeds 1900 pixels, else QL_ShadowsLow, both without AA. E.g. 2048 MB at 1080x2160
        // gives QL_Lowest, 1800 MB at 1280x720 gives QL_ShadowsLow, and above 2048 MB level 4 with
        // AA stays.
        if (systemMemoryMB <= 1550)
        {
            qualityLevel = QL_Lowest;
            enableAA = false;
        }
        else if (systemMemoryMB <= 2048)
        {
            if (resWidth > 1900 || resHeight > 1900)
            {
                qualityLevel = QL_Lowest;
                enableAA = false;
            }
            else
            {
                qualityLevel = QL_ShadowsLow;
                enableAA = false;
            }
        }

        // lower texture quality if device defined is in fact low mem
        int imgQuality = GetMaxMipQuality();
        // GetMaxMipQuality is above zero only in low memory mode, so HD textures are off exactly
        // when the memory check flagged low memory.
        if (imgQuality > 0)
        {
            enableHDTex = false; // never enable HD textures when lowmem is true
        }

        // device specific stats
        int resultQualityLevel = 0;
        // A listed device model replaces the memory-based level but leaves enableAA and
        // enableHDTex as computed above.
        if (TryGetQLByDeviceName(deviceModel, out resultQualityLevel))
            qualityLevel = resultQualityLevel;

        // GPU name and screen resolution based stats
        if (TryGetQLByGPUAndScreenSize(gfxDeviceName, Screen.width, Screen.height, out resultQualityLevel))
            qualityLevel = resultQualityLevel;

        resWidth.ToString();
        resHeight.ToString();
        deviceModel.ToString();
        gfxDeviceName.ToString();
    }
    
    /// <summary>
    /// mLowMemModeInit guards the one-time detection; the cached flags are never recomputed after
    /// the first read, even if memory changes.
    /// </summary>
    static bool mLowMemModeInit = false;
    static bool mLowMemoryMode = false;
    public static bool LowMemoryMode
    {
        get
        {
            DetectMemorySituation();
            return mLowMemoryMode;
        }
    }

    public static eMemoryPerformanceLevel MemoryPerformanceLevel
    {
        get
        {
            DetectMemorySituation();
            return mMemoryPerformanceLevel;
        }
    }
    public static void DetectMemorySituation()
    {
        // only do it once
        if (mLowMemModeInit)
            return;
        // Set before the check runs, so every later call returns at once.
        mLowMemModeInit = true;

        eMemoryPerformanceLevel perfLevel;
        mLowMemoryMode = MemoryIsAProblem(out perfLevel);

        mMemoryPerformanceLevel = perfLevel;

        // FUtil keeps its own copy of the flag
        FUtil.LowMemFlag_DontUse = mLowMemoryMode;
    }

    /// <summary>
    /// Returns true for both the soft and the hard level. FConfigCore.LowMemTest forces the soft
    /// level whatever the memory; a reported size of 0 or less falls through to OK. E.g. 950 MB
    /// gives BelowSoftLimit, 800 MB gives BelowHardLimit, 2048 MB gives OK and false.
    /// </summary>
    public static bool MemoryIsAProblem(out eMemoryPerformanceLevel perfQuality)
    {
        var thresholdMem = 1024;
        var thresholdCrashMem = 900;

        int systemMemory = UnityEngine.SystemInfo.systemMemorySize;

        if (FConfigCore.LowMemTest)
        {
            perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;
            return true;
        }
        else if (systemMemory > 0)
        {
            if (systemMemory < thresholdMem)
            {
                perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;

                if (systemMemory < thresholdCrashMem)
                {
                    perfQuality = eMemoryPerformanceLevel.BelowHardLimit;

                }

                return true;
            }
        }
        
        perfQuality = eMemoryPerformanceLevel.OK;
        return false;

    }

    /// <summary>
    /// Acts only in low memory mode, and then only before FApp.InitComplete or below the hard
    /// limit; after init on a soft-limit device the current texture limit is kept.
    /// </summary>
    public static void UpdateTextureQualityFromAvailMem()
    {
        if (LowMemoryMode)
        {
            if (!FApp.InitComplete || MemoryPerformanceLevel == eMemoryPerformanceLevel.BelowHardLimit)
            {
                // half max res when we're low on mem
                QualitySettings.masterTextureLimit = MipLimit;
            }
            
        }
    }

    /// <summary>
    /// 0 means full-resolution textures. Reading LowMemoryMode triggers the one-time memory
    /// detection.
    /// </summary>
    public static int GetMaxMipQuality()
    {
        return LowMemoryMode ? MipLimit : 0;
    }


    /// <summary>
    /// Reduces the resolution by 25% when the screen is still at its initial width of at least 1200.
    /// </summary>
    public static void TryReduceResolutionForPerformance()
    {
        if (InitialResolutionWidth == -1)
        {
            return;
        }
        // A width differing from the initial one means the reduction was already applied or the
        // resolution was changed elsewhere, so repeated calls do not compound.
        if (InitialResolutionWidth != Screen.width)
        {
            return;
        }
        if (Screen.width >= 1200)
        {
            // E.g. 1920x1080 becomes 1440x810; the int casts drop any fraction.
            int forcedScreenWidth = (int)(InitialResolutionWidth * 0.75f);
            int forcedScreenHeight = (int)(InitialResolutionHeight * 0.75f);
            Screen.SetResolution(forcedScreenWidth, forcedScreenHeight, Screen.fullScreen, mTargetFramerate);
            TargetFrameRate = TargetFrameRate; // reassignment re-applies the target framerate
        }

    }

    /// <summary>
    /// Only the width is compared; if it already matches the initial width nothing is reset.
    /// </summary>
    public static void RestoreResolution()
    {
        if (InitialResolutionWidth == Screen.width)
            return;
        Screen.SetResolution(InitialResolutionWidth, InitialResolutionHeight, Screen.fullScreen, mTargetFramerate);
        TargetFrameRate = TargetFrameRate; // reassignment re-applies the target framerate

    }
}
