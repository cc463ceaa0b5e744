using System;
using System.Collections.Generic;

/// <summary>
/// Deterministic seeded random numbers (SplitMix64). The same seed gives the same sequence on
/// every machine; Save and Load carry the state. Generic is a shared, time-seeded instance for
/// anything that need not be repeatable.
/// </summary>
public class FRandom
{
	public static FRandom Generic = new FRandom();

	protected ulong mState;

	public FRandom() : this(Environment.TickCount ^ Guid.NewGuid().GetHashCode())
	{
	}

	public FRandom(int seed)
	{
		InitState(seed);
	}

	public void InitState(int seed)
	{
		mState = (ulong)(uint)seed * 0x9E3779B97F4A7C15UL + 0x632BE59BD9B4E019UL;
	}

	protected ulong NextRaw()
	{
		mState += 0x9E3779B97F4A7C15UL;
		ulong z = mState;
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	/// <summary>
	/// Called with every value drawn and the caller's reason; FLoggedRandom records them.
	/// </summary>
	protected virtual void OnDraw(string reason, long value)
	{
	}

	/// <summary>
	/// Uniform in [0, range) for 0 < range <= 2^32.
	/// </summary>
	protected long NextBelow(ulong range)
	{
		return (long)(((NextRaw() >> 32) * range) >> 32);
	}

	/// <summary>A value in [0, int.MaxValue].</summary>
	public int NextInt(string reason = null)
	{
		int value = (int)(NextRaw() >> 33);
		OnDraw(reason, value);
		return value;
	}

	public uint NextUInt32(string reason = null)
	{
		uint value = (uint)(NextRaw() >> 32);
		OnDraw(reason, value);
		return value;
	}

	/// <summary>All 64 bits random.</summary>
	public ulong NextRightAlignedUInt64(string reason = null)
	{
		ulong value = NextRaw();
		OnDraw(reason, (long)value);
		return value;
	}

	/// <summary>A value in [min, max], both ends included; max below min gives min.</summary>
	public int RangeInt(int min, int max, string reason = null)
	{
		int value = max <= min ? min : (int)(min + NextBelow((ulong)((long)max - min + 1)));
		OnDraw(reason, value);
		return value;
	}

	/// <summary>A value in [min, max); an empty range gives min.</summary>
	public int RangeIntExclusive(int min, int max, string reason = null)
	{
		int value = max <= min ? min : (int)(min + NextBelow((ulong)((long)max - min)));
		OnDraw(reason, value);
		return value;
	}

	/// <summary>A value in [min, max], both ends included.</summary>
	public uint RangeUInt(uint min, uint max, string reason = null)
	{
		uint value = max <= min ? min : (uint)(min + NextBelow((ulong)max - min + 1));
		OnDraw(reason, value);
		return value;
	}

	/// <summary>A fixed-point value in [min, max], in steps of Fix64.Epsilon.</summary>
	public Fix64 RangeFix64(Fix64 min, Fix64 max, string reason = null)
	{
		if (max <= min)
			return min;
		ulong range = (ulong)(max.RawValue - min.RawValue);
		long offset = range >= uint.MaxValue ? (long)(NextRaw() % (range + 1)) : NextBelow(range + 1);
		Fix64 value = Fix64.FromRaw(min.RawValue + offset);
		OnDraw(reason, value.RawValue);
		return value;
	}

	/// <summary>A float in [min, max) (not for the simulation, which stays in integers and Fix64).</summary>
	public float RangeFloat(float min, float max, string reason = null)
	{
		float unit = (NextRaw() >> 40) / (float)(1 << 24);
		float value = min + (max - min) * unit;
		OnDraw(reason, (long)(value * 1000));
		return value;
	}

	public bool RandBool(string reason = null)
	{
		return RangeIntExclusive(0, 2, reason) == 1;
	}

	/// <summary>A random direction of length one (drawn inside the unit ball, then normalized).</summary>
	public FixVector3 RandomDirectionFixVector3()
	{
		while (true)
		{
			var v = new FixVector3(RangeFix64(Fix64.MinusOne, Fix64.One), RangeFix64(Fix64.MinusOne, Fix64.One), RangeFix64(Fix64.MinusOne, Fix64.One));
			Fix64 lengthSquared = v.sqrMagnitude;
			if (lengthSquared > Fix64.One || lengthSquared < (Fix64)0.0001)
				continue;
			return v / Fix64.Sqrt(lengthSquared);
		}
	}

	public Guid NextGuid()
	{
		var bytes = new byte[16];
		BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 8), NextRaw());
		BitConverter.TryWriteBytes(new Span<byte>(bytes, 8, 8), NextRaw());
		return new Guid(bytes);
	}

	public T GetRandomElement<T>(IList<T> list)
	{
		if (list == null || list.Count == 0)
			return default(T);
		return list[RangeIntExclusive(0, list.Count)];
	}

	public void Save(FBinWriter writer)
	{
		writer.Write(mState);
	}

	public void Load(FBinReader reader)
	{
		mState = reader.ReadUlong();
	}
}

public static class FRandomExtensions
{
	/// <summary>Fisher-Yates shuffle driven by random.</summary>
	public static void Shuffle<T>(this IList<T> list, FRandom random)
	{
		Shuffle(list, 0, -1, random);
	}

	/// <summary>Shuffles count items from start (count -1: to the end) with FRandom.Generic.</summary>
	public static void Shuffle<T>(this IList<T> list, int start, int count)
	{
		Shuffle(list, start, count, FRandom.Generic);
	}

	static void Shuffle<T>(IList<T> list, int start, int count, FRandom random)
	{
		int end = count < 0 ? list.Count : Math.Min(list.Count, start + count);
		for (int i = end - 1; i > start; --i)
		{
			int j = random.RangeInt(start, i);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
	}
}

/// <summary>
/// An FRandom with a name that reports each draw, with its reason, to the file log.
/// </summary>
public class FLoggedRandom : FRandom
{
	public string Name { get; protected set; }

	public FLoggedRandom(int seed, string name) : base(seed)
	{
		Name = name;
	}

	protected override void OnDraw(string reason, long value)
	{
		if (FCoreUtil.LogFileHandler != null)
			FCoreUtil.LogFile("FLoggedRandom " + Name + ": " + (reason ?? "") + " = " + value);
	}
}
