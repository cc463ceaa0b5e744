using UnityEngine;

/// <summary>
/// A node that shows an engine GameObject, such as a button effect made from a prefab: the object
/// is there from the start (an empty one when the prefab is missing), active while the node is on
/// stage, and destroyed with the node when the node owns it.
/// </summary>
public class FGameObjectNode : FNode
{
	protected GameObject mGameObject;
	protected GameObject mPrefab;
	protected bool mOwnsObject;

	public FGameObjectNode(string prefabPath) : base(prefabPath)
	{
		mPrefab = Resources.Load<GameObject>(prefabPath);
		mGameObject = mPrefab != null ? Object.Instantiate(mPrefab) : new GameObject(prefabPath);
		mOwnsObject = true;
		mGameObject.SetActive(false);
	}

	public FGameObjectNode(GameObject gameObject, bool ownsObject, GameObject prefab = null) : base(gameObject != null ? gameObject.name : string.Empty)
	{
		mGameObject = gameObject;
		mOwnsObject = ownsObject;
		mPrefab = prefab;
	}

	public GameObject GameObj
	{
		get { return mGameObject; }
	}

	public Vector2 Anchor { get; set; }
	public int HackDepthOffset { get; set; }

	public bool UseConcatenatedColor
	{
		get { return mUseConcatenatedColor; }
		set { mUseConcatenatedColor = value; }
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		if (mGameObject != null)
		{
			mGameObject.SetActive(true);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (mGameObject != null)
		{
			mGameObject.SetActive(false);
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		if (mGameObject != null && mOwnsObject)
		{
			Object.Destroy(mGameObject);
		}
		mGameObject = null;
	}
}
