/*
 * Holds volume and pitch ranges plus attenuation distances and an in-world flag, all read from XML
 * attributes. It draws a random volume or pitch from its range and scales it by the caller's
 * parent value. A single Volume or Pitch attribute sets both ends of its range, and
 * MinVolume/MaxVolume or MinPitch/MaxPitch then override either end.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class FSoundPlaybackInfo
{
	public float MinVolume = 1;
	public float MaxVolume = 1;
	public float MinPitch = 1;
	public float MaxPitch = 1;
	public float MinAttenuateDistance = 1;
	public float MaxAttenuateDistance = 1.5f;
	public bool InWorld = true;

	public void LoadXml(XmlElement xmlRoot)
	{
		// initial value
		float attrVolume;
		if(FParse.TryParseFloat(xmlRoot.GetAttribute("Volume"), out attrVolume, 0))
		{
			MinVolume = attrVolume;
			MaxVolume = attrVolume;
		}

		MinVolume = xmlRoot.GetAttrib("MinVolume", MinVolume);
		MaxVolume = xmlRoot.GetAttrib("MaxVolume", MaxVolume);

		// Swapping keeps RangeFloat's bounds ordered when the XML gives them reversed, e.g.
		// MinVolume 1.2 and MaxVolume 0.8.
		if(MinVolume > MaxVolume) FCoreUtil.Swap(ref MinVolume, ref MaxVolume);

		// initial value
		float attrPitch;
		if(FParse.TryParseFloat(xmlRoot.GetAttribute("Pitch"), out attrPitch, 0))
		{
			MinPitch = attrPitch;
			MaxPitch = attrPitch;
		}

		MinPitch = xmlRoot.GetAttrib("MinPitch", MinPitch);
		MaxPitch = xmlRoot.GetAttrib("MaxPitch", MaxPitch);

		if(MinPitch > MaxPitch) FCoreUtil.Swap(ref MinPitch, ref MaxPitch);

		InWorld = xmlRoot.GetAttrib("InWorld", InWorld);

		// Unlike volume and pitch, the distances fall back to fixed defaults of 1.5 and 1 rather
		// than to the current field values.
		MaxAttenuateDistance = xmlRoot.GetAttrib("MaxAttenuateDistance", 1.5f);
		MinAttenuateDistance = xmlRoot.GetAttrib("MinAttenuateDistance", 1);
	}

	public float GetVolume(float parentVolume)
	{
		// Example: range 0.8 to 1.2 and parentVolume 0.5 give a result between 0.4 and 0.6.
		float volume = FRandom.Generic.RangeFloat(MinVolume, MaxVolume);

		volume *= parentVolume;

		return volume;
	}

	public float GetPitch(float parentPitch)
	{
		float pitch = FRandom.Generic.RangeFloat(MinPitch, MaxPitch);

		pitch *= parentPitch;

		return pitch;
	}
}
