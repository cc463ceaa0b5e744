/*
 * Extends the base raycaster so each game object it records as a hit is also looked up as an
 * FVisUnit; units that are found go into a list that is cleared together with the base results.
 */
using UnityEngine;
using System.Collections.Generic;

public class FRaycasterVisUnit : FRaycaster
{
	protected List<FVisUnit> mVisUnitResults = new List<FVisUnit>();
	
	public FRaycasterVisUnit(int layerMask) : base(layerMask)
	{}
	
	public List<FVisUnit> VisUnitResults
	{
		get { return mVisUnitResults; }
	}
	
	protected override void ClearLists()
	{
		base.ClearLists();
		mVisUnitResults.Clear();
	}
	
	protected override void AddGameObjectResult(GameObject go)
	{
		base.AddGameObjectResult(go);
		
		FVisUnit visUnit = FVisUnitInfoHelper.GetVisUnit(go);
		if(visUnit != null)
		{
			mVisUnitResults.Add(visUnit);
		}
	}
}
