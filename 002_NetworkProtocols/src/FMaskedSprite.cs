/// <summary>
/// A sprite drawn through a mask element (card portraits cut to the card's frame shape).
/// </summary>
public class FMaskedSprite : FSprite
{
	protected string mMaskElementName;

	public FMaskedSprite(string name, string elementName) : base(name, elementName)
	{
	}

	public string MaskElementName { get { return mMaskElementName; } }

	public void SetMask(string maskElementName)
	{
		mMaskElementName = maskElementName;
	}
}
