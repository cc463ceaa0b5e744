using System.Diagnostics;

namespace TangoMeta
{
    /// <summary>
    /// Times one span: Start begins a new measurement, Stop ends it, and the durations read the
    /// last measured span (or the running one).
    /// </summary>
    public class FHighPerfTimer
    {
        protected Stopwatch mStopwatch = new Stopwatch();

        public void Start()
        {
            mStopwatch.Restart();
        }

        public void Stop()
        {
            mStopwatch.Stop();
        }

        public double DurationMicro
        {
            get { return mStopwatch.ElapsedTicks * 1000000.0 / Stopwatch.Frequency; }
        }

        public double DurationMilli
        {
            get { return mStopwatch.ElapsedTicks * 1000.0 / Stopwatch.Frequency; }
        }
    }
}
