using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On a unit model: the child transforms hits land on, each facing one side. An attack picks a
/// point facing where it comes from.
/// </summary>
public class FImpactPoints : MonoBehaviour
{
	public List<Transform> Points = new List<Transform>();
	public List<Cardinal> Directions = new List<Cardinal>();

	public FImpactPoint GetPointForDirection(Cardinal direction, FRandom random)
	{
		List<int> matches = new List<int>();
		for (int i = 0; i < Points.Count && i < Directions.Count; i++)
		{
			if (Points[i] != null && Directions[i] == direction)
			{
				matches.Add(i);
			}
		}
		if (matches.Count == 0)
		{
			return null;
		}
		int index = matches[random.RangeIntExclusive(0, matches.Count)];
		return new FImpactPoint(Points[index], Directions[index]);
	}

	public FImpactPoint GetRandomPoint(FRandom random)
	{
		if (Points.Count == 0)
		{
			return null;
		}
		int index = random.RangeIntExclusive(0, Points.Count);
		return new FImpactPoint(Points[index], (index < Directions.Count) ? Directions[index] : default(Cardinal));
	}
}
