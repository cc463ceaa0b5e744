using UnityEngine;

/// <summary>
/// A node that shows an engine GameObject made from a prefab, such as a button effect; the object
/// is made when the node goes on stage and destroyed when it leaves.
/// </summary>
public class FGameObjectNode : FNode
{
	protected string mPrefabPath;
	protected GameObject mGameObject;

	public FGameObjectNode(string prefabPath) : base(prefabPath)
	{
		mPrefabPath = prefabPath;
	}

	public GameObject GameObject
	{
		get { return mGameObject; }
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		if (mGameObject == null)
		{
			GameObject prefab = Resources.Load<GameObject>(mPrefabPath);
			if (prefab != null)
			{
				mGameObject = Object.Instantiate(prefab);
			}
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (mGameObject != null)
		{
			Object.Destroy(mGameObject);
			mGameObject = null;
		}
	}
}
