using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running actions of an object that is not a node (a 3D card): added actions start on the
/// owner, UpdateActions advances them by the frame's time and drops the finished ones.
/// </summary>
public class FEntityActionList
{
	protected object mOwner;
	protected List<FEntityAction> mActions = new List<FEntityAction>();

	public FEntityActionList(object owner)
	{
		mOwner = owner;
	}

	public int Count { get { return mActions.Count; } }

	public void AddAction(FEntityAction action)
	{
		mActions.Add(action);
		action.Start(mOwner);
	}

	public void RemoveAction(FEntityAction action)
	{
		mActions.Remove(action);
	}

	public bool HasAction(FEntityAction action)
	{
		return mActions.Contains(action);
	}

	public void UpdateActions()
	{
		FEntityAction[] actions = mActions.ToArray();
		foreach (FEntityAction action in actions)
		{
			if (mActions.Contains(action) && action.Update(Time.deltaTime))
			{
				mActions.Remove(action);
			}
		}
	}
}
