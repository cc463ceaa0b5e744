/*
 * Holds a fixed-point range read from an XML attribute pair (a name, and that name with "2" added)
 * or from a binary stream, and interpolates within it by a quality factor.
 */
using System.Xml;

public class Fix64MinMax
{
	public Fix64MinMax()
	{
	}

	public bool HasValue { get { return HasMin; } }
	/// <summary>
	/// Both bounds default to -1, and only non-negative values count as set.
	/// </summary>
	public bool HasMin { get { return mMin >= Fix64.Zero; } }
	public Fix64 Min { get { return mMin; } set { mMin = value; } }

	public bool HasMax { get { return mMax >= Fix64.Zero; } }
	public Fix64 Max { get { return mMax; } set { mMax = value; } }

	public void ParseXml(XmlElement root, string attributeName)
	{
		mMin = root.GetAttrib(attributeName, mMin);
		mMax = root.GetAttrib(attributeName + "2", mMax);
	}

	public Fix64MinMax DeepCopy()
	{
		Fix64MinMax a = new Fix64MinMax();
		a.mMin = this.mMin;
		a.mMax = this.mMax;
		return a;
	}

	public Fix64 GetValue(Fix64 qualityFactor)
	{
		Fix64 n;
		if(HasMax)
		{
			// Interpolates linearly: min 2, max 6 and factor 0.5 give 2 + 4 × 0.5 = 4; without a
			// max, the min is returned.
			n = (mMax - mMin) * qualityFactor;
			n += mMin;
		}
		else
		{
			n = mMin;
		}
		return n;
	}

	protected Fix64 mMin = (Fix64)(-1L);
	protected Fix64 mMax = (Fix64)(-1L);

	public void Save(FBinWriter writer)
	{
		writer.Write(mMin);
		writer.Write(mMax);
	}
	
	public void Load(FBinReader reader)
	{
		mMin = reader.ReadFix64();
		mMax = reader.ReadFix64();
	}
}
