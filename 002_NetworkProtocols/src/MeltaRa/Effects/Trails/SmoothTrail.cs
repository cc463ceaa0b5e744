using System;
using UnityEngine;

namespace MeltaRa.Effects.Trails
{
    /// <summary>
    /// A trail left behind a moving object; each point lives for the trail data's lifetime.
    /// </summary>
    public class SmoothTrail : MonoBehaviour
    {
        [Serializable]
        public class SmoothTrailData
        {
            public float Lifetime = 1f;
        }

        public SmoothTrailData TrailData = new SmoothTrailData();
    }
}
