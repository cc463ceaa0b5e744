/*
 * Keeps one FPath per integer ID and maps string tags to those IDs. Looking up a path by tag
 * creates an empty path the first time that tag is seen. Each FPath holds control positions and
 * optional scales. InitSpline must run after they are filled; until then GetPoint and GetScale
 * return fixed defaults. IDs come from the tag count, so numbering restarts at zero after
 * ClearAllPaths.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FVisPathDB {
	public const Int32 cInvalidTag = -1;
	
	protected Dictionary<int, FPath> mPathsByID = new Dictionary<int, FPath>();
	private Dictionary<string, int> mPathTags = new Dictionary<string, int>();

	public class FPath {
		public int ID;
        public int PathType;
        public List<Vector3> Positions = new List<Vector3>();
        public List<Vector3> Scales = new List<Vector3>();
		
		private FHermiteSpline<Vector3> mSpline;
		private FHermiteSpline<Vector3> mScaleSpline;

        public Vector3 GetStartPoint()
        {
            if (Positions.Count == 0)
                return Vector3.zero;
            return Positions[0];
        }

        public Vector3 GetEndPoint()
        {
            if (Positions.Count == 0)
                return Vector3.zero;
            return Positions[Positions.Count - 1];
        }

        public void InitSpline()
        {
            List<float> parametrisation = new List<float>();

            for (int i = 0; i < Positions.Count; ++i)
                parametrisation.Add((float)i / (float)(Positions.Count - 1));
            mSpline = FVector3SplineHelper.CreateCatmullRom(Positions.ToArray(), parametrisation.ToArray());

            parametrisation.Clear();
            // The scale spline is only built when scales exist; otherwise GetScale keeps returning
            // Vector3.one.
            if (Scales.Count > 0)
            {
                for (int i = 0; i < Scales.Count; ++i)
                    parametrisation.Add((float)i / (float)(Scales.Count - 1));
                mScaleSpline = FVector3SplineHelper.CreateCatmullRom(Scales.ToArray(), parametrisation.ToArray());
            }
        }

        public Vector3 GetPoint(float t)
        {
            if (mSpline != null)
                return mSpline.Evaluate(t);
            return Vector3.zero;
        }

        public Vector3 GetScale(float t)
        {
            if (mScaleSpline != null)
                return mScaleSpline.Evaluate(t);
            return Vector3.one;
        }
    }
	
	/// <summary>
	/// For a tag not seen before this returns a new, empty path rather than null, because the ID
	/// lookup registers it.
	/// </summary>
	public FPath TryGetPath(string tag) {
		int id = GetOrCreateVisPathID(tag);
        return TryGetPath(id);
    }

    public FPath TryGetPath(int id) {
        FPath pathObj = null;
        if (mPathsByID.TryGetValue(id, out pathObj))
            return pathObj;

        return null;
    }
	
	public int GetOrCreateVisPathID(string tag) {
		int id;
		if(!mPathTags.TryGetValue(tag, out id)) {
			// The new ID is the number of tags already registered, so IDs run 0, 1, 2 in
			// first-seen order; for example, the third new tag gets 2.
			id = mPathTags.Count;
			mPathTags[tag] = id;
			FPath pathObj = new FPath();
			pathObj.ID = id;
			mPathsByID[id] = pathObj;
		}
		return id;
	}
	
	public void ClearAllPaths() {
		mPathTags.Clear();
		mPathsByID.Clear();
	}
}
