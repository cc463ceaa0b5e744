using System.Collections.Generic;
using System.Xml;

/// <summary>
/// All impact effects by name, read from data files of ImpactEffect elements; a later file's
/// effect replaces an earlier one of the same name.
/// </summary>
public static class FImpactEffectManager
{
	static Dictionary<string, FImpactEffect> sEffects = new Dictionary<string, FImpactEffect>();

	public static bool AddImpactEffects(string path)
	{
		XmlElement root = FUtil.LoadXmlAsset(path);
		if (root == null)
		{
			return false;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			FImpactEffect effect = new FImpactEffect();
			if (effect.LoadXml(element))
			{
				sEffects[effect.Name] = effect;
			}
		}
		return true;
	}

	public static FImpactEffect GetImpactEffect(string name)
	{
		FImpactEffect effect;
		if (name != null && sEffects.TryGetValue(name, out effect))
		{
			return effect;
		}
		return null;
	}
}
