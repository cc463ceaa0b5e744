/*
 * Gives each position tag an integer ID and keeps one FPos per ID. The tag table is static and
 * shared by every instance, while each instance has its own position table. UpdatePosition creates
 * a missing entry, so a position can be set before anything asked for it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FVisPositionDB {
	/// <summary>
	/// Static, so a tag maps to the same ID in every instance of this class.
	/// </summary>
	private static Dictionary<string, int> mPosTags = new Dictionary<string, int>();
	public const Int32 cInvalidTag = -1;
	
	public class FPos {
        public int ID;
        public Vector3 Position;
	}
	
	protected Dictionary<int, FPos> mPosList = new Dictionary<int, FPos>();
	
	/// <summary>
	/// For an unknown tag, this returns null.
	/// </summary>
	public FPos TryGetPosition(string tag) {
		int id = GetVisPositionID(tag);
        return TryGetPosition(id);
    }

    public FPos GetOrCreatePosition(string tag) {
        int id = GetVisPositionID(tag);
        return GetOrCreatePosition(id);
    }
	
    public FPos TryGetPosition(int id) {
        FPos posObj = null;
        if (mPosList.TryGetValue(id, out posObj))
            return posObj;

        return null;
    }
	
	FPos GetOrCreatePosition(int id) {
		FPos posObj = null;
		if(mPosList.TryGetValue(id, out posObj))
			return posObj;
		
		posObj = new FPos();
		posObj.ID = id;
		posObj.Position = Vector3.zero;
		
		mPosList[id] = posObj;
		return posObj;
	}
	
	public FPos UpdatePosition(int id, Vector3 pos) {
		FPos posObj;
		// A missing ID gets a new entry here instead of failing.
		if(!mPosList.TryGetValue(id, out posObj)) {
			posObj = new FPos();
			posObj.ID = id;
			mPosList[id] = posObj;
		}
		
		posObj.Position = pos;
		
		return posObj;
		
	}

	static public int GetVisPositionID(string tag) {
		int id;
		if(!mPosTags.TryGetValue(tag, out id)) {
			// IDs follow first-seen order, starting at 0.
			id = mPosTags.Count;
			mPosTags[tag] = id;
		}
		return id;
	}

	public void ClearAllPositions() {
		// Because the tag table is static, this restarts tag numbering for all instances, not just
		// this one.
		mPosTags.Clear();
		mPosList.Clear();
	}
}
