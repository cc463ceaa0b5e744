/*
 * Named statistics that track a running value per level, per session and over the lifetime, and
 * signal changes. FStatItem declares the lifecycle calls, XML save and load, and logging.
 * FStatItemCounter<T> holds totals, maxima and counts, and bumps the counts before handing the
 * resets to its subclass. FStatItemCounterInt implements integer adding, resetting and XML
 * persistence. SessionStart and LevelStart must be called at the matching boundaries for Current
 * and the session values to reset.
 */
using UnityEngine;
using System.Xml;

public abstract class FStatItem
{
	public string Name
	{
		get;
		set;
	}

	public event System.Action ChangeEvent;

	protected void FireChangeEvent()
	{
		if (ChangeEvent != null)
			ChangeEvent();
	}

	public abstract void LevelStart();
	public abstract void SessionStart();
	public abstract void SaveXml(XmlElement root);
	public abstract void LoadXml(XmlElement root);
	public abstract void Log();
}

public abstract class FStatItemCounter<T> : FStatItem
{
	/// <summary>
	/// JsonProperty lets Newtonsoft.Json read and write these properties despite their protected
	/// setters.
	/// </summary>
	[Newtonsoft.Json.JsonProperty]
	public T LifetimeTotal
	{
		get { return mLifetimeTotal; }
		protected set { mLifetimeTotal = value; }
	}

	[Newtonsoft.Json.JsonProperty]
	public T LifetimeLevelMax
	{
		get { return mLifetimeLevelMax; }
		protected set { mLifetimeLevelMax = value; }
	}

	[Newtonsoft.Json.JsonProperty]
	public T LifetimeSessionMax
	{
		get { return mLifetimeSessionMax; }
		protected set { mLifetimeSessionMax = value; }
	}

	[Newtonsoft.Json.JsonProperty]
    public T SessionTotal
	{
		get { return mSessionTotal; }
		protected set { mSessionTotal = value; }
	}

	[Newtonsoft.Json.JsonProperty]
	public T SessionLevelMax
	{
		get { return mSessionLevelMax; }
		protected set { mSessionLevelMax = value; }
	}

	[Newtonsoft.Json.JsonProperty]
	public T Current
	{
		get { return mCurrent; }
		protected set { mCurrent = value; }
	}
	
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeLevelCount
	{
		get { return mLifetimeLevelCount; }
		protected set { mLifetimeLevelCount = value; }
	}
	
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeSessionCount
	{
		get { return mLifetimeSessionCount; }
		protected set { mLifetimeSessionCount = value; }
	}

	[Newtonsoft.Json.JsonProperty]
	public int SessionLevelCount
	{
		get { return mSessionLevelCount; }
		protected set { mSessionLevelCount = value; }
	}

	protected T mLifetimeTotal;
	protected T mLifetimeLevelMax;
	/// <summary>
	/// Highest SessionTotal seen across all sessions.
	/// </summary>
	protected T mLifetimeSessionMax;

	protected T mSessionTotal;
	/// <summary>
	/// Highest Current seen in this session.
	/// </summary>
	protected T mSessionLevelMax;

	protected T mCurrent;
	
	protected int mLifetimeLevelCount;
	
	protected int mLifetimeSessionCount;
	
	protected int mSessionLevelCount;
	
	public abstract void Add(T amount);
	public abstract void Clear();
	
	public abstract void InternalLevelStart();
	public abstract void InternalSessionStart();

	public override void LevelStart()
	{
		mLifetimeLevelCount++;
		mSessionLevelCount++;
		// Counts are bumped before the subclass reset, so an int counter's SessionStart followed
		// by LevelStart leaves SessionLevelCount at 1.
		InternalLevelStart();
	}

	public override void SessionStart()
	{
		mLifetimeSessionCount++;
		InternalSessionStart();
	}
}

public class FStatItemCounterInt : FStatItemCounter<int>
{
	public override void Add(int amount)
	{
		// Example: Current 5 with LifetimeLevelMax 6, then Add(3), gives Current 8 and
		// LifetimeLevelMax 8. SessionTotal and LifetimeTotal also grow by 3.
		mCurrent += amount;
		// A negative amount lowers the totals but never lowers any maximum.
		if (mCurrent > mLifetimeLevelMax)
			mLifetimeLevelMax = mCurrent;
		if (mCurrent > mSessionLevelMax)
			mSessionLevelMax = mCurrent;

		mSessionTotal += amount;
		if (mSessionTotal > mLifetimeSessionMax)
			mLifetimeSessionMax = mSessionTotal;

		mLifetimeTotal += amount;

		// Fired after every value is updated, so listeners see consistent totals.
		FireChangeEvent();
	}
	
	public override void InternalLevelStart()
	{
		// Only Current resets, and level maxima carry over to later levels.
		mCurrent = 0;
	}

	public override void InternalSessionStart()
	{
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		// Lifetime values survive a new session.
		mSessionLevelCount = 0;
	}

	/// <summary>
	/// Clearing does not fire ChangeEvent.
	/// </summary>
	public override void Clear()
	{
		mCurrent = 0;
		mSessionTotal = 0;
		mSessionLevelMax = 0;
		mSessionLevelCount = 0;
		mLifetimeTotal = 0;
		mLifetimeLevelMax = 0;
		mLifetimeSessionMax = 0;
		mLifetimeLevelCount = 0;
		mLifetimeSessionCount = 0;
	}

	public override void SaveXml(XmlElement root)
	{
		root.AddAttribute("Current", Current);
		root.AddAttribute("SessionTotal", SessionTotal);
		root.AddAttribute("SessionLevelMax", SessionLevelMax);
		root.AddAttribute("SessionLevelCount", SessionLevelCount);
		
		root.AddAttribute("LifetimeTotal", LifetimeTotal);
		root.AddAttribute("LifetimeLevelMax", LifetimeLevelMax);
		root.AddAttribute("LifetimeSessionMax", LifetimeSessionMax);
		root.AddAttribute("LifetimeLevelCount", LifetimeLevelCount);
		root.AddAttribute("LifetimeSessionCount", LifetimeSessionCount);
	}

	public override void LoadXml(XmlElement root)
	{
		// A missing attribute keeps the value already held.
		mCurrent = root.GetAttrib("Current", Current);
		mSessionTotal = root.GetAttrib("SessionTotal", SessionTotal);
		mSessionLevelMax = root.GetAttrib("SessionLevelMax", SessionLevelMax);
		mSessionLevelCount = root.GetAttrib("SessionLevelCount", SessionLevelCount);
		
		mLifetimeTotal = root.GetAttrib("LifetimeTotal", LifetimeTotal);
		mLifetimeLevelMax = root.GetAttrib("LifetimeLevelMax", LifetimeLevelMax);
		mLifetimeSessionMax = root.GetAttrib("LifetimeSessionMax", LifetimeSessionMax);
		mLifetimeLevelCount = root.GetAttrib("LifetimeLevelCount", LifetimeLevelCount);
		mLifetimeSessionCount = root.GetAttrib("LifetimeSessionCount", LifetimeSessionCount);
	}

	public override void Log()
	{
	}	
}
