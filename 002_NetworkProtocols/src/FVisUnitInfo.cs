/*
 * Tags a GameObject with a vis unit ID. GetVisUnit finds that unit by searching the object's
 * children for this component and looking the ID up in the vis world. DebugMe forwards to the unit
 * set through SetVisUnitForDebug.
 */
using System.Diagnostics;
using UnityEngine;

public class FVisUnitInfo : MonoBehaviour
{
	[ReadOnlyInspector]
	public int ID = -1;

	private FVisUnit mVisUnit;

	public void SetVisUnitForDebug( FVisUnit unit )
	{
		mVisUnit = unit;
	}

	public bool DebugMe
	{
		get
		{
			if ( mVisUnit != null )
			{
				return mVisUnit.DebugMe;
			}
			return false;
		}
		set
		{
			if ( mVisUnit != null )
			{
				mVisUnit.DebugMe = value;
			}
		}
	}

	/// <summary>
	/// Conditional on FALSE, so calls to this method are dropped unless that symbol is defined.
	/// </summary>
	[Conditional("FALSE")]
	private void SetDebugGizmoText(string text)
	{
	}
}


public static class FVisUnitInfoHelper
{
    public static FVisUnit GetVisUnit(this UnityEngine.GameObject go)
    {
        FVisUnitInfo goUnit = go.GetComponentInChildren<FVisUnitInfo>();

        if (goUnit == null)
        {
            return null;
        }

        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(goUnit.ID);
        return visUnit;
    }
}
