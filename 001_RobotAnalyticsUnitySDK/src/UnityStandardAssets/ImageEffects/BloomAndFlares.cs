/*
 * Bloom and lens flare option enums. Explicit numbers keep each member's value fixed even if
 * members are reordered.
 */
namespace UnityStandardAssets.ImageEffects
{
	public enum TweakMode34
	{
		Basic = 0,
		Complex = 1,
	}

	public enum HDRBloomMode
	{
		Auto = 0,
		On = 1,
		Off = 2,
	}

	public enum BloomScreenBlendMode
	{
		Screen = 0,
		Add = 1,
	}

	public enum LensflareStyle34
	{
		Ghosting = 0,
		Anamorphic = 1,
		Combined = 2,
	}
}
