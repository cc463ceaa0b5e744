/*
 * Resolves a path name to its ID in the world's path DB, registering the name if it is new. This
 * happens either when the "Name" property is set or at Start if no ID is set yet. Other properties
 * store an initial-position flag and an offset.
 */
using UnityEngine;
using System;

public class VisPath : VisBehaviour
{
	public string PathName = string.Empty;
	/// <summary>
	/// -1 means not yet resolved.
	/// </summary>
	public int PathTag = -1;
	public bool InitialPosOnly;
	
	private FVisPathDB.FPath mFPath;
	
	private Vector3 mOffset;
	
	// Use this for initialization
	public void Start ()
	{
		// A name already resolved through SetProperty is not looked up again here.
		if((PathTag == -1) && (!string.IsNullOrEmpty(PathName)))
		{
			PathTag = FApp.VisWorld.VisPathDB.GetOrCreateVisPathID(PathName);
		}
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if((mFPath != null) && (!InitialPosOnly))
		{
		}
	}

    //Returns true if the property was successfully set
    public override Boolean SetProperty(string propName, string value)
    {
		Boolean found = false;

        if (propName == "Name") {
			PathName = value;
			PathTag = FApp.VisWorld.VisPathDB.GetOrCreateVisPathID(PathName);
			found = true;
        } else if (propName == "InitialPosOnly") {
            // Text that is not a valid boolean sets the flag to false.
            bool.TryParse(value, out InitialPosOnly);
			found = true;
        } else if (propName == "Offset") {
            if(FParseUnityTypes.TryParseVector3(value, out mOffset, mOffset))
			{
				if(mFPath != null)
				{
				}
			}
			else
			{
			}
			// Counted as found even when the offset text does not parse.
			found = true;
        }
		else {
            found = base.SetProperty(propName, value);
        }
        return found;
    }
	
}
