// Stand-in for the GoKit tween library: tweens move a target's named float, Color, Vector2 or Vector3 property over time, stepped each frame by the engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	QuartIn,
	QuartOut,
	QuartInOut,
	ExpoIn,
	ExpoOut,
	ExpoInOut,
	CircIn,
	CircOut,
	CircInOut,
	ElasticIn,
	ElasticOut,
	ElasticInOut,
	BackIn,
	BackOut,
	BackInOut,
	BounceIn,
	BounceOut,
	BounceInOut,
	Punch
}

public abstract class AbstractGoTween
{
	public GoTweenState state { get; protected set; }
	public float duration { get; protected set; }
	public float delay { get; protected set; }
	public float elapsed { get; protected set; }
	public int iterations { get; protected set; }
	public bool isReversed { get; protected set; }
	public GoLoopType loopType { get; protected set; }
	public object target { get; protected set; }

	protected Action<AbstractGoTween> mOnComplete;

	public bool isValid()
	{
		return state != GoTweenState.Destroyed;
	}

	// a tween that no collection runs is run by Go once played
	public void play()
	{
		state = GoTweenState.Running;
		if (!mInCollection)
		{
			Go.addTween(this);
		}
	}

	internal bool mInCollection;

	public void pause()
	{
		state = GoTweenState.Paused;
	}

	public void destroy()
	{
		state = GoTweenState.Destroyed;
		Go.removeTween(this);
	}

	// jumps to the end values and ends the tween
	public void complete()
	{
		elapsed = delay + duration * Math.Max(iterations, 1);
		Apply(1f);
		Finish();
	}

	protected void Finish()
	{
		state = GoTweenState.Complete;
		Go.removeTween(this);
		if (mOnComplete != null)
		{
			mOnComplete(this);
		}
	}

	// advances by dt seconds; true once the tween has ended
	internal bool Step(float dt)
	{
		if (state != GoTweenState.Running)
		{
			return state != GoTweenState.Paused;
		}
		elapsed += dt;
		float active = elapsed - delay;
		if (active < 0f)
		{
			return false;
		}
		int count = iterations;
		float t = duration > 0f ? active / duration : 1f;
		if (count > 0 && t >= count)
		{
			Apply(count % 2 == 0 && loopType == GoLoopType.PingPong ? 0f : 1f);
			Finish();
			return true;
		}
		int iteration = (int)Mathf.Floor(t);
		float fraction = t - iteration;
		if (loopType == GoLoopType.PingPong && iteration % 2 == 1)
		{
			fraction = 1f - fraction;
		}
		Apply(fraction);
		return false;
	}

	protected abstract void Apply(float t);
}

public class GoTween : AbstractGoTween
{
	readonly GoTweenConfig mConfig;
	readonly GoEaseType mEaseType;

	public GoTween(object target, float duration, GoTweenConfig config) : this(target, duration, config, null)
	{
	}

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete)
	{
		this.target = target;
		this.duration = duration;
		mConfig = config;
		delay = config.mDelay;
		iterations = config.mIterations;
		loopType = config.mLoopType;
		mEaseType = config.mHasEaseType ? config.mEaseType : Go.defaultEaseType;
		mOnComplete = onComplete ?? config.mOnComplete;
		foreach (GoTweenProperty p in config.mProperties)
		{
			p.Prepare(target);
		}
		state = GoTweenState.Running;
	}

	internal IEnumerable<string> PropertyNames
	{
		get
		{
			foreach (GoTweenProperty p in mConfig.mProperties)
			{
				yield return p.Name;
			}
		}
	}

	protected override void Apply(float t)
	{
		float eased = Go.Ease(mEaseType, Mathf.Clamp01(t));
		foreach (GoTweenProperty p in mConfig.mProperties)
		{
			p.Set(target, eased);
		}
	}
}

// One named property of the target, tweened between its start and end values.
internal class GoTweenProperty
{
	public string Name;
	public object End;
	public bool Relative;
	object mStart;
	object mTo;
	PropertyInfo mProperty;
	FieldInfo mField;

	public void Prepare(object target)
	{
		Type t = target.GetType();
		mProperty = t.GetProperty(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (mProperty == null)
		{
			mField = t.GetField(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (mField == null)
			{
				throw new ArgumentException("The target " + t.Name + " has no property " + Name);
			}
		}
		mStart = mProperty != null ? mProperty.GetValue(target) : mField.GetValue(target);
		mTo = Relative ? Add(mStart, End) : End;
	}

	public void Set(object target, float t)
	{
		object value = Lerp(mStart, mTo, t);
		if (mProperty != null)
		{
			mProperty.SetValue(target, value);
		}
		else
		{
			mField.SetValue(target, value);
		}
	}

	static object Add(object a, object b)
	{
		if (a is float) return (float)a + (float)b;
		if (a is Vector2) return (Vector2)a + (Vector2)b;
		if (a is Vector3) return (Vector3)a + (Vector3)b;
		if (a is Color) return (Color)a + (Color)b;
		return b;
	}

	static object Lerp(object a, object b, float t)
	{
		if (a is float) return Mathf.LerpUnclamped((float)a, (float)b, t);
		if (a is Vector2) return Vector2.LerpUnclamped((Vector2)a, (Vector2)b, t);
		if (a is Vector3) return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, t);
		if (a is Color) return Color.LerpUnclamped((Color)a, (Color)b, t);
		return t >= 1f ? b : a;
	}
}

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> mProperties = new List<GoTweenProperty>();
	internal float mDelay;
	internal int mIterations = 1;
	internal GoLoopType mLoopType;
	internal GoEaseType mEaseType;
	internal bool mHasEaseType;
	internal Action<AbstractGoTween> mOnComplete;

	GoTweenConfig AddProperty(string name, object end, bool isRelative)
	{
		mProperties.Add(new GoTweenProperty { Name = name, End = end, Relative = isRelative });
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		return AddProperty(propertyName, endValue, isRelative);
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		return AddProperty(propertyName, endValue, isRelative);
	}

	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
	{
		return AddProperty(propertyName, endValue, isRelative);
	}

	public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
	{
		return AddProperty(propertyName, endValue, isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		mEaseType = easeType;
		mHasEaseType = true;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		mDelay = seconds;
		return this;
	}

	// -1 repeats for ever
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		mIterations = iterations;
		mLoopType = loopType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		mOnComplete = onComplete;
		return this;
	}
}

public class Go : MonoBehaviour
{
	static Go sInstance;
	static readonly List<AbstractGoTween> sTweens = new List<AbstractGoTween>();

	public static GoEaseType defaultEaseType = GoEaseType.Linear;
	public static GoDuplicatePropertyRuleType duplicatePropertyRule = GoDuplicatePropertyRuleType.None;

	static void EnsureRunner()
	{
		if (sInstance == null)
		{
			GameObject go = new GameObject("GoKit");
			sInstance = go.AddComponent<Go>();
			DontDestroyOnLoad(go);
		}
	}

	void Update()
	{
		// Every tween moves by the frame's scaled Time.deltaTime in Update and nothing else, while
		// GoKit can also step tweens in LateUpdate, FixedUpdate or unscaled time and applies a
		// per-tween timeScale.
		float dt = Time.deltaTime;
		foreach (AbstractGoTween tween in sTweens.ToArray())
		{
			if (tween.Step(dt))
			{
				sTweens.Remove(tween);
			}
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		EnsureRunner();
		if (sTweens.Contains(tween))
		{
			return;
		}
		GoTween added = tween as GoTween;
		if (added != null && duplicatePropertyRule != GoDuplicatePropertyRuleType.None)
		{
			List<string> names = new List<string>(added.PropertyNames);
			foreach (AbstractGoTween running in sTweens.ToArray())
			{
				GoTween other = running as GoTween;
				if (other == null || other.target != tween.target)
				{
					continue;
				}
				foreach (string name in other.PropertyNames)
				{
					if (names.Contains(name))
					{
						if (duplicatePropertyRule == GoDuplicatePropertyRuleType.DontAddCurrentProperty)
						{
							// A clash drops the whole new tween here, while GoKit drops only the
							// clashing property from the new tween and still adds it.
							return;
						}
						// A clash destroys the whole running tween, its other properties too,
						// while GoKit removes only the clashing property from the running tween.
						other.destroy();
						break;
					}
				}
			}
		}
		sTweens.Add(tween);
	}

	internal static void removeTween(AbstractGoTween tween)
	{
		sTweens.Remove(tween);
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
		{
			if (tween.target == target)
			{
				tween.destroy();
			}
		}
	}

	// also the tweens whose target is in a flow or chain
	public static void killAllAbstractTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
		{
			if (tween.target == target || (tween is AbstractGoTweenCollection && ((AbstractGoTweenCollection)tween).HasTarget(target)))
			{
				tween.destroy();
			}
		}
	}

	public static float Ease(GoEaseType ease, float t)
	{
		const float s = 1.70158f;
		switch (ease)
		{
			case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI / 2f);
			case GoEaseType.SineInOut: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return -t * (t - 2f);
			case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case GoEaseType.CubicIn: return t * t * t;
			case GoEaseType.CubicOut: t -= 1f; return t * t * t + 1f;
			case GoEaseType.CubicInOut: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
			case GoEaseType.QuartIn: return t * t * t * t;
			case GoEaseType.QuartOut: t -= 1f; return 1f - t * t * t * t;
			case GoEaseType.QuartInOut: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
			case GoEaseType.ExpoIn: return t == 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case GoEaseType.ExpoOut: return t == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case GoEaseType.ExpoInOut: return t == 0f || t == 1f ? t : (t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f));
			case GoEaseType.CircIn: return 1f - Mathf.Sqrt(1f - t * t);
			case GoEaseType.CircOut: t -= 1f; return Mathf.Sqrt(1f - t * t);
			case GoEaseType.CircInOut: return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
			case GoEaseType.ElasticIn: return t == 0f || t == 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
			case GoEaseType.ElasticOut: return t == 0f || t == 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
			case GoEaseType.ElasticInOut: return t < 0.5f ? 0.5f * Ease(GoEaseType.ElasticIn, 2f * t) : 0.5f + 0.5f * Ease(GoEaseType.ElasticOut, 2f * t - 1f);
			case GoEaseType.BackIn: return t * t * ((s + 1f) * t - s);
			case GoEaseType.BackOut: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case GoEaseType.BackInOut: return t < 0.5f ? 0.5f * Ease(GoEaseType.BackIn, 2f * t) : 0.5f + 0.5f * Ease(GoEaseType.BackOut, 2f * t - 1f);
			case GoEaseType.BounceIn: return 1f - Ease(GoEaseType.BounceOut, 1f - t);
			case GoEaseType.BounceOut:
				if (t < 1f / 2.75f) return 7.5625f * t * t;
				if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			case GoEaseType.BounceInOut: return t < 0.5f ? 0.5f * Ease(GoEaseType.BounceIn, 2f * t) : 0.5f + 0.5f * Ease(GoEaseType.BounceOut, 2f * t - 1f);
			// out to the end value and back, dying away: the property ends where it started
			case GoEaseType.Punch: return (1f - t) * Mathf.Sin(t * Mathf.PI * 3f);
			default: return t;
		}
	}
}

// Tweens run together by one tween: each starts at its own time (a flow), or after the one before (a chain).
public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	protected class Item
	{
		public float StartTime;
		public AbstractGoTween Tween;
		public float Local;
		public bool Done;
	}

	protected readonly List<Item> mItems = new List<Item>();

	/// <summary>
	/// Never read, because Finish always takes a finished collection out of Go, whereas GoKit keeps
	/// a tween whose autoRemoveOnComplete is false so it can be played again.
	/// </summary>
	public bool autoRemoveOnComplete = true;

	protected AbstractGoTweenCollection()
	{
		iterations = 1;
		state = GoTweenState.Paused;
	}

	protected void Add(float startTime, AbstractGoTween tween)
	{
		tween.mInCollection = true;
		Go.removeTween(tween);
		mItems.Add(new Item { StartTime = startTime, Tween = tween });
		duration = Math.Max(duration, startTime + tween.duration * Math.Max(tween.iterations, 1));
	}

	internal bool HasTarget(object target)
	{
		return mItems.Exists(i => i.Tween.target == target);
	}

	// each tween runs on its own clock from its start time; at the end those still running are completed
	protected override void Apply(float t)
	{
		float now = t * duration;
		foreach (Item item in mItems)
		{
			float local = now - item.StartTime;
			if (item.Done || local < 0f)
			{
				continue;
			}
			float step = local - item.Local;
			item.Local = local;
			item.Done = item.Tween.Step(step);
			if (!item.Done && t >= 1f)
			{
				item.Done = true;
				item.Tween.complete();
			}
		}
	}

	public void completeAndDestroy()
	{
		foreach (Item item in mItems)
		{
			if (!item.Done && item.Tween.state != GoTweenState.Destroyed)
			{
				item.Done = true;
				item.Tween.complete();
			}
		}
		destroy();
	}
}

public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		Add(startTime, tween);
		return this;
	}
}

public class GoTweenChain : AbstractGoTweenCollection
{
	public GoTweenChain append(AbstractGoTween tween)
	{
		Add(duration, tween);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		duration += delay;
		return this;
	}
}

// GoKit's ease functions in the (time, start, change, duration) form
public static class GoTweenUtils
{
	public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
	{
		// Here t / d is clamped to 0..1 and a d of zero or less gives b + c, unlike GoKit's Penner
		// functions, which extrapolate past d; for example EaseNone(2, 0, 10, 1) gives 10 here and
		// 20 in GoKit.
		return (t, b, c, d) => b + c * Go.Ease(easeType, d > 0f ? Mathf.Clamp01(t / d) : 1f);
	}
}

public static class GoEaseLinear
{
	public static float EaseNone(float t, float b, float c, float d)
	{
		return GoTweenUtils.easeFunctionForType(GoEaseType.Linear)(t, b, c, d);
	}
}

public static class GoEaseQuartic
{
	public static float EaseOut(float t, float b, float c, float d)
	{
		return GoTweenUtils.easeFunctionForType(GoEaseType.QuartOut)(t, b, c, d);
	}
}

public static class GoKitTweenExtensions
{
	public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative)
	{
		return Go.to(self, duration, new GoTweenConfig().vector3Prop("localScale", endValue, isRelative));
	}

	public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative)
	{
		return self.scaleTo(duration, new Vector3(endValue, endValue, endValue), isRelative);
	}
}
