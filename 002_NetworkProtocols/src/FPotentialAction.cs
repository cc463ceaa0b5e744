using UnityEngine;

/// <summary>
/// One action offered on the board for the selected unit or card: the tile it targets and the
/// pooled indicator object that marks it. Taken types are the looks of an action already chosen.
/// </summary>
public class FPotentialAction
{
	public enum Types
	{
		Empty,
		EmptyTaken,
		Move,
		MoveTaken,
		Power,
		PowerTaken,
		PowerAlly,
		PowerAllyTaken,
		Summon,
		SummonTaken,
		SummonColumn,
	}

	public Types Type;
	public FPoint2 Tile;
	public int TargetID = -1;
	public string PowerName;
	public bool IsSummon;
	public GameObject Indicator;
	public string FadeOutPrefab;

	protected Color mIndicatorColor = Color.white;
	protected float mIndicatorAlpha = 1.0f;

	public bool IsMove
	{
		get { return Type == Types.Move || Type == Types.MoveTaken; }
	}

	public bool IsPower
	{
		get { return Type == Types.Power || Type == Types.PowerTaken || Type == Types.PowerAlly || Type == Types.PowerAllyTaken; }
	}

	public bool IsTaken
	{
		get
		{
			return Type == Types.EmptyTaken || Type == Types.MoveTaken || Type == Types.PowerTaken
				|| Type == Types.PowerAllyTaken || Type == Types.SummonTaken;
		}
	}

	/// <summary>
	/// Tweened by GoKit when the marker fades in; tints the indicator.
	/// </summary>
	public float IndicatorAlpha
	{
		get { return mIndicatorAlpha; }
		set
		{
			mIndicatorAlpha = value;
			if (Indicator != null)
			{
				Color c = mIndicatorColor;
				c.a *= value;
				Indicator.SetMaterialTintColorRecursive(c);
			}
		}
	}

	/// <summary>
	/// Replaces the marker object (the old one goes back to the pool) and tints the new one.
	/// </summary>
	public void SetIndicator(GameObject indicator, Color color)
	{
		RemoveIndicator(0.0f);
		Indicator = indicator;
		mIndicatorColor = color;
		IndicatorAlpha = mIndicatorAlpha;
	}

	/// <summary>
	/// Returns the marker to the pool; with a fade time the FadeOutPrefab plays where it stood.
	/// </summary>
	public void RemoveIndicator(float fadeTime)
	{
		if (Indicator == null)
		{
			return;
		}
		if (fadeTime > 0.0f && !string.IsNullOrEmpty(FadeOutPrefab))
		{
			GameObject outro = FApp.PrefabPool.GetObject(FadeOutPrefab);
			if (outro != null)
			{
				outro.transform.position = Indicator.transform.position;
			}
		}
		FApp.PrefabPool.ReleaseObject(Indicator);
		Indicator = null;
	}
}
