/*
 * Holds a float interval; WithinRange counts both Min and Max as inside.
 */
using System;

namespace MeltaRa.Utillities
{
    [Serializable]
    public class Range
    {
        public float Min;
        public float Max;
        public bool WithinRange(float value)
        {
            return Min <= value && Max >= value;
        }
    }
}
