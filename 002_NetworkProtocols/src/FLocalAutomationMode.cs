/*
 * Collects performance statistics for automated runs: frame times, frame-time buckets, memory use,
 * per-type histograms, and counts of game outcomes. The constructor subscribes to FVisWorld's
 * global start and destroy events, which set VisWorldStarted and update the outcome tallies. Stop
 * unsubscribes and prints a report. Update must be called once per frame by its owner, and it
 * records only while a vis world is running or when mCanLogInPregame is set.
 */
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public class FLocalAutomationMode
{
    protected int Player1Wins;
    protected int Player2Wins;
    protected int NoWinner;
    protected int GamesStarted;

    public bool mShowCancelButton = true;

    /// <summary>
    /// Milliseconds from mStopwatch at the previous sample; a frame's time is the difference from
    /// it.
    /// </summary>
    protected double LastFrameTimestamp;
    protected int NumFrames;
    protected double WorstFrameMS = double.MinValue;
    protected double BestFrameMS = double.MaxValue;
    protected double CumulativeFrameMS;

    protected bool VisWorldStarted = false;

    /// <summary>
    /// Bucket edges in ascending order. Each frame is counted under the highest edge it exceeds,
    /// and frames of 17 ms or less fall in no bucket.
    /// </summary>
    protected double[] mFrameThresholdsMS = new double[] { 17.0d, 34.0d, 67.0d, 100.0d, 200.0d, 1000.0d, 2000.0d };
    protected int[] mFrameThresholdCounts;

    /// <summary>
    /// Update overwrites this with each new sample, so after the first frame it holds the latest
    /// reading.
    /// </summary>
    protected float mStartingMemory;
    protected float mEndingMemory;
    protected float mMaxMemory;
    /// <summary>
    /// When false, frames are measured only between a vis world's start and destroy events.
    /// </summary>
    protected bool mCanLogInPregame = false;

    protected List<FHistogramLogger> mHistogramLoggers = new List<FHistogramLogger>();

    protected bool mCSVLog = false;
    protected double mAssetLoadThisFrame = 0d;

    protected System.Diagnostics.Stopwatch mStopwatch = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// The handlers are added to static events, so this instance stays referenced until Stop
    /// removes them.
    /// </summary>
    public FLocalAutomationMode()
    {
        FVisWorld.GlobalOnVisWorldStart += OnVisWorldStart;
        FVisWorld.GlobalOnVisWorldDestroy += OnVisWorldDestroy;

        mFrameThresholdCounts = new int[mFrameThresholdsMS.Length];

        mEndingMemory = 0f;
        mStartingMemory = mMaxMemory = FMemDebug.GetMemUsageMB();

        //assetLoads. 
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.AssetLoad, new double[] { 0d, 1d, 5d, 10d, 100d, 200d, 1000d, 5000d }, 10));
        //assetAsyncLoads
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.AssetLoadAsync, new double[] { 0d, 1d, 5d, 10d, 100d, 200d, 1000d, 5000d }, 5));
        //bundleLoads
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.BundleLoad, new double[] { 0d, 1d, 5d, 10d, 100d, 200d, 1000d, 5000d }, 15));
        //bundleAsyncLoads
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.BundleLoadAsync, new double[] { 0d, 1d, 5d, 10d, 100d, 200d, 1000d, 5000d }, 5));
        //heaviest frame total asset load cost
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.AssetLoad_OnThisFrame, new double[] { 0d, 17.0d, 34.0d, 67.0d, 100.0d, 200.0d, 1000.0d, 2000.0d }, 5));
        //failed asyncLoads
        mHistogramLoggers.Add(new FHistogramLogger(FHistogramLogger.HistogramType.AysncErrorTime, new double[] { 0d, 1d, 5d, 10d, 100d, 200d, 1000d, 5000d }, 10));
    }

    /// <summary>
    /// Samples one frame. It updates best and worst times and the bucket counts, the running total,
    /// and memory, then turns this frame's summed asset-load time into one histogram value.
    /// </summary>
    public virtual void Update()
    {
        if (VisWorldStarted || mCanLogInPregame)
        {
            double timestamp = GetTimestamp();
            // Right after construction, or after ClearFrameStats, the previous timestamp marks the
            // start of measuring. Before any clear, the first frame covers all time since the
            // stopwatch started.
            double frameMS = timestamp - LastFrameTimestamp;
            LastFrameTimestamp = timestamp;

            if (frameMS > WorstFrameMS)
            {
                WorstFrameMS = frameMS;
            }
            if (frameMS < BestFrameMS)
            {
                BestFrameMS = frameMS;
            }

            // Scanning from the top, the first edge exceeded wins. For example, 50 ms fails 2000
            // down to 67 and passes 34, so it counts in the 34 ms bucket (index 1).
            for (int i = mFrameThresholdsMS.Length - 1; i >= 0; i--)
            {
                if (frameMS > mFrameThresholdsMS[i])
                {
                    mFrameThresholdCounts[i]++;
                    break;
                }
            }

            CumulativeFrameMS += frameMS;

            NumFrames++;

            mStartingMemory = FMemDebug.GetMemUsageMB();
            if (mStartingMemory > mMaxMemory)
            {
                mMaxMemory = mStartingMemory;
            }

            if (mAssetLoadThisFrame > 0d)
            {
                RecordHistogramData(FHistogramLogger.HistogramType.AssetLoad_OnThisFrame, "none", mAssetLoadThisFrame);
            }
            // Reset every sampled frame so the value covers a single frame.
            mAssetLoadThisFrame = 0d;
        }
    }

    public virtual void Stop()
    {
        FVisWorld.GlobalOnVisWorldStart -= OnVisWorldStart;
        FVisWorld.GlobalOnVisWorldDestroy -= OnVisWorldDestroy;
        PrintFrameStats();
    }

    /// <summary>
    /// Logs a summary line. When mCSVLog is set, it also logs a label row and a matching data row
    /// of comma-separated values.
    /// </summary>
    public virtual void PrintFrameStats(string message = "")
    {
        mEndingMemory = FMemDebug.GetMemUsageMB();
        if (mEndingMemory > mMaxMemory)
        {
            mMaxMemory = mEndingMemory;
        }

        // Double division means zero frames give NaN or infinity here rather than an exception.
        double avgFps = NumFrames / (0.001d * CumulativeFrameMS);
        double avgFrameTime = CumulativeFrameMS / NumFrames;
        double CumSeconds = CumulativeFrameMS * 0.001d;

        List<int> frameCounts = new List<int>();
        List<double> framePercents = new List<double>();

        int cumModerateFrames = 0;
        // Walking downward reverses the order, so frameCounts[0] is the 2000 ms bucket and
        // frameCounts[6] the 17 ms bucket. The CSV columns below index them in that reversed
        // order.
        for (int i = mFrameThresholdsMS.Length - 1; i >= 0; i--)
        {
            int count = mFrameThresholdCounts[i];
            cumModerateFrames += count;

            double percent = 100.0d * count / NumFrames;
            frameCounts.Add(count);
            framePercents.Add(percent);
        }

        // Frames in no bucket, meaning 17 ms or less, count as fast.
        int fastFrames = NumFrames - cumModerateFrames;
        double fastPercent = 100.0d * fastFrames / NumFrames;

        Debug.Log(message + string.Format("games {0}, P1 wins {1}, P2 wins {2}, no winner {3}; frames {4}, avg FPS {5:F1}, avg frame {6:F2} ms, best {7:F1} ms, worst {8:F1} ms; memory {9:F2} MB, max {10:F2} MB",
            GamesStarted, Player1Wins, Player2Wins, NoWinner, NumFrames, avgFps, avgFrameTime, BestFrameMS, WorstFrameMS, mEndingMemory, mMaxMemory));

        for (int i = 0; i < mHistogramLoggers.Count; i++)
        {
            string dummy = string.Empty;
            string nextValue = string.Empty;
            FHistogramLogger histo = mHistogramLoggers[i];
            histo.AppendLogs(ref dummy, ref nextValue);
        }

        if (mCSVLog)
        {
            // The CSV formats below index exactly seven buckets.
            if (mFrameThresholdsMS.Length != 7)
            {
                return;
            }

            string csvLabel = "CSVType, ";
            string csvData = "CSVPerf, ";

            csvLabel += "avgFPS, avgFrameTime, BestFrameMS, WorstFrameMS, totalInGameTime, ";
            csvData += string.Format("{0:F1}, {1:F2}, {2:F1}, {3:F1}, {4:F1}, ",
                avgFps, avgFrameTime, BestFrameMS, WorstFrameMS, CumSeconds);

            csvLabel += "cFast, c17.0, c34.0, c67.0, c100.0, c200.0, c1000.0, c2000.0, ";
            csvData += string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7},",
                fastFrames, frameCounts[6], frameCounts[5], frameCounts[4], frameCounts[3], frameCounts[2], frameCounts[1], frameCounts[0]);

            csvLabel += "pFast, p17.0, p34.0, p67.0, p100.0, p200.0, p1000.0, p2000.0, ";
            csvData += string.Format("{0:F1}, {1:F1}, {2:F1}, {3:F1}, {4:F1}, {5:F1}, {6:F1}, {7:F1},",
                fastPercent, framePercents[6], framePercents[5], framePercents[4], framePercents[3], framePercents[2], framePercents[1], framePercents[0]);

            csvLabel += "mStartingMemory, mEndingMemory, mMaxMemory, ";
            csvData += string.Format("{0:F2}, {1:F2}, {2:F2}, ", mStartingMemory, mEndingMemory, mMaxMemory);

            for (int i = 0; i < mHistogramLoggers.Count; i++)
            {
                FHistogramLogger histo = mHistogramLoggers[i];
                histo.AppendLogs(ref csvLabel, ref csvData);
            }
            Debug.Log(csvLabel);
            Debug.Log(csvData);
        }
    }

    protected virtual void OnVisWorldStart(FVisWorld visWorld)
    {
        VisWorldStarted = true;
        GamesStarted++;
    }

    /// <summary>
    /// Only player indices 1 and 2 add to the two win tallies. A winner at any other non-world
    /// index still keeps NoWinner from rising.
    /// </summary>
    protected virtual void OnVisWorldDestroy(FVisWorld visWorld)
    {
        int winnerIndex = -1;
        for (int i=0; i<visWorld.SimWorld.NumberPlayers; i++)
        {
            FSimPlayer player = visWorld.SimWorld.GetPlayer(i);
            if (!player.IsWorld && player.GameResult == FSimPlayer.GameResults.Won)
            {
                winnerIndex = i;
                if (i == 1)
                {
                    Player1Wins++;
                }
                else if (i == 2)
                {
                    Player2Wins++;
                }
            }
        }
        if (winnerIndex == -1)
        {
            NoWinner++;
        }
        VisWorldStarted = false;
    }

    /// <summary>
    /// ElapsedMilliseconds is a whole number, so frame times have 1 ms resolution.
    /// </summary>
    protected double GetTimestamp()
    {
        return mStopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Restarts frame and memory measurement from the current moment. Game and outcome tallies are
    /// not reset.
    /// </summary>
    public void ClearFrameStats()
    {
        LastFrameTimestamp = 0d;
        NumFrames = 0;
        WorstFrameMS = double.MinValue;
        BestFrameMS = double.MaxValue;
        CumulativeFrameMS = 0d;
        LastFrameTimestamp = GetTimestamp();

        for (int i = 0; i < mFrameThresholdCounts.Length; i++)
        {
            mFrameThresholdCounts[i] = 0;
        }

        mStartingMemory = 0f;
        mEndingMemory = 0f;
        // Zeroing the maximum lets the next sample set it.
        mMaxMemory = 0f;

        for (int i = 0; i < mHistogramLoggers.Count; i++)
        {
            mHistogramLoggers[i].ClearValues();
        }
        mAssetLoadThisFrame = 0d;
    }

    /// <summary>
    /// Only the first logger of the matching type receives the value. AssetLoad values also add to
    /// the per-frame asset-load total.
    /// </summary>
    public void RecordHistogramData(FHistogramLogger.HistogramType type, string key, double value)
    {
        for (int i = 0; i < mHistogramLoggers.Count; i++)
        {
            FHistogramLogger logger = mHistogramLoggers[i];
            if (logger.mType == type)
            {
                if (logger.mType == FHistogramLogger.HistogramType.AssetLoad)
                {
                    mAssetLoadThisFrame += value;
                }
                logger.RecordValue(key, value);
                break;
            }
        }
    }
}
