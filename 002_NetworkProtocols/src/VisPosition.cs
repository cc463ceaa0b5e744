using UnityEngine;
using System;

public class VisPosition : VisBehaviour {
	//This "tag" referes to certain types of positions that export data can reference
	public string PositionName = string.Empty;
	public bool InitialPosOnly;
	public int PosTag = -1;
	
	private FVisPositionDB.FPos mFPos;
	private Transform mTransform;
	
	private Vector3 mOffset;
	
	// Use this for initialization
	public void Start ()
	{
		// A tag set through properties is kept. Otherwise the position is registered here once,
		// with the offset applied.
		if((PosTag == -1) && (!string.IsNullOrEmpty(PositionName)))
		{
			PosTag = FVisPositionDB.GetVisPositionID(PositionName);
			mFPos =	FApp.VisWorld.VisPositionDB.UpdatePosition(PosTag, transform.position + mOffset);
		}
		mTransform = transform;
	}
	
	// Update is called once per frame
	public void Update ()
	{
		// With InitialPosOnly, the stored position stays where it was first registered. Otherwise
		// it follows the transform every frame.
		if((mFPos != null) && (!InitialPosOnly))
		{
			mFPos.Position = mTransform.position + mOffset;
		}
	}

    //Returns true if the property was successfully set
    public override Boolean SetProperty(string propName, string value)
    {
		Boolean found = false;

        // This property carries the position name, not a number.
        if (propName == "PosTag") {
			PositionName = value;
			PosTag = FVisPositionDB.GetVisPositionID(PositionName);
			mFPos = FApp.VisWorld.VisPositionDB.UpdatePosition(PosTag, transform.position + mOffset);
			found = true;
        } else if (propName == "InitialPosOnly") {
            bool.TryParse(value, out InitialPosOnly);
			found = true;
        } else if (propName == "Offset") {
            if(FParseUnityTypes.TryParseVector3(value, out mOffset, mOffset))
			{
				if(mFPos != null)
				{
					mFPos.Position = transform.position + mOffset;
				}
			}
			else
			{
			}
			found = true;
        }
		else {
            found = base.SetProperty(propName, value);
        }
        return found;
    }
}
