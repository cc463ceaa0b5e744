/// <summary>
/// One asset reference found by a content walk, with its kind and where it was found.
/// </summary>
public class FContentWalkObject
{
	public enum eType
	{
		GoTree,
		AssetRef,
		SoundRef,
		Scene,
		Prefab,
	}

	public string mReference;
	public eType mType;
	public string mSource;

	public FContentWalkObject(string reference, eType type, string source)
	{
		mReference = reference;
		mType = type;
		mSource = source;
	}
}
