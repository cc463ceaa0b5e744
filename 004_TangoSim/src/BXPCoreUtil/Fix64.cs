/*
 * A fixed-point number held in a long whose low 32 bits are the fraction, so a RawValue of 2^32 is
 * 1. Conversions from int and long shift the integer up, while float, double and decimal
 * conversions multiply by 2^32 and round to the nearest raw value. Products and quotients widen to
 * 128 bits before shifting back, so intermediate results keep all 32 fraction bits. The helpers
 * for rounding, clamping, square root, formatting and exact decimal parsing build on the same
 * raw-value arithmetic.
 */
using System;
using System.Globalization;

/// <summary>
/// Signed 32.32 fixed-point number. All arithmetic is integer arithmetic on RawValue, so results
/// are the same on every machine; floats only enter through the explicit conversions (the client reads
/// a Fix64 as a float without a cast).
/// </summary>
[Serializable]
public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>
{
	public const int FractionalBits = 32;
	const long OneRaw = 1L << FractionalBits;
	/// <summary>
	/// Low 32 bits set; RawValue &amp; FractionMask is the fraction part.
	/// </summary>
	const long FractionMask = OneRaw - 1;

	public readonly long RawValue;

	Fix64(long rawValue)
	{
		RawValue = rawValue;
	}

	public Fix64(int value)
	{
		RawValue = (long)value << FractionalBits;
	}

	public static Fix64 FromRaw(long rawValue)
	{
		return new Fix64(rawValue);
	}

	public static readonly Fix64 Zero = new Fix64(0L);
	public static readonly Fix64 One = new Fix64(OneRaw);
	public static readonly Fix64 Two = new Fix64(2 * OneRaw);
	public static readonly Fix64 Three = new Fix64(3 * OneRaw);
	public static readonly Fix64 Four = new Fix64(4 * OneRaw);
	public static readonly Fix64 Five = new Fix64(5 * OneRaw);
	public static readonly Fix64 MinusOne = new Fix64(-OneRaw);
	/// <summary>The smallest positive value.</summary>
	public static readonly Fix64 Epsilon = new Fix64(1L);
	public static readonly Fix64 MinValue = new Fix64(long.MinValue);

	// -------- conversions --------
	public static implicit operator Fix64(int value) { return new Fix64((long)value << FractionalBits); }
	public static explicit operator Fix64(long value) { return new Fix64(value << FractionalBits); }
	/// <summary>
	/// Rounds to the nearest raw step, ties to even; for example, 0.5 becomes raw 2^31.
	/// </summary>
	public static explicit operator Fix64(float value) { return new Fix64((long)Math.Round((double)value * OneRaw)); }
	public static explicit operator Fix64(double value) { return new Fix64((long)Math.Round(value * OneRaw)); }
	public static explicit operator Fix64(decimal value) { return new Fix64((long)Math.Round(value * OneRaw)); }

	/// <summary>Whole part, rounded down (as FloorToInt).</summary>
	public static explicit operator int(Fix64 value) { return (int)(value.RawValue >> FractionalBits); }
	/// <summary>
	/// The arithmetic shift rounds toward negative infinity: -1.5 gives -2.
	/// </summary>
	public static explicit operator long(Fix64 value) { return value.RawValue >> FractionalBits; }
	public static implicit operator float(Fix64 value) { return (float)((double)value.RawValue / OneRaw); }
	public static explicit operator double(Fix64 value) { return (double)value.RawValue / OneRaw; }
	public static explicit operator decimal(Fix64 value) { return (decimal)value.RawValue / OneRaw; }

	// -------- arithmetic (wraps on overflow, like the integer types) --------
	public static Fix64 operator +(Fix64 x, Fix64 y) { return new Fix64(x.RawValue + y.RawValue); }
	public static Fix64 operator -(Fix64 x, Fix64 y) { return new Fix64(x.RawValue - y.RawValue); }
	public static Fix64 operator -(Fix64 x) { return new Fix64(-x.RawValue); }

	public static Fix64 operator *(Fix64 x, Fix64 y)
	{
		// Example: 1.5 * 2 has raw product 1.5·2^32 · 2·2^32 = 3·2^64, and shifting right by 32
		// gives 3·2^32, i.e. 3. The shift floors, so inexact negative products round down.
		Int128 product = (Int128)x.RawValue * y.RawValue;
		return new Fix64((long)(product >> FractionalBits));
	}

	/// <summary>
	/// Rounds toward zero. Division by zero throws DivideByZeroException.
	/// </summary>
	public static Fix64 operator /(Fix64 x, Fix64 y)
	{
		if (y.RawValue == 0)
			throw new DivideByZeroException();
		// Shifting the dividend up first keeps 32 fraction bits in the quotient: 1 / 3 gives raw
		// 2^64 / (3·2^32) = 1431655765, about 0.3333333333.
		Int128 dividend = (Int128)x.RawValue << FractionalBits;
		return new Fix64((long)(dividend / y.RawValue));
	}

	public static Fix64 operator %(Fix64 x, Fix64 y)
	{
		if (y.RawValue == 0)
			throw new DivideByZeroException();
		// The remainder takes the sign of x, as C#'s % does: -5 % 3 is -2.
		return new Fix64(x.RawValue % y.RawValue);
	}

	/// <summary>
	/// Multiplying or dividing by an int works on the raw value directly, without widening; the
	/// division truncates toward zero.
	/// </summary>
	public static Fix64 operator *(Fix64 x, int y) { return new Fix64(x.RawValue * y); }
	public static Fix64 operator *(int x, Fix64 y) { return new Fix64(x * y.RawValue); }
	public static Fix64 operator /(Fix64 x, int y) { return new Fix64(x.RawValue / y); }

	public static bool operator ==(Fix64 x, Fix64 y) { return x.RawValue == y.RawValue; }
	public static bool operator !=(Fix64 x, Fix64 y) { return x.RawValue != y.RawValue; }
	public static bool operator <(Fix64 x, Fix64 y) { return x.RawValue < y.RawValue; }
	public static bool operator >(Fix64 x, Fix64 y) { return x.RawValue > y.RawValue; }
	public static bool operator <=(Fix64 x, Fix64 y) { return x.RawValue <= y.RawValue; }
	public static bool operator >=(Fix64 x, Fix64 y) { return x.RawValue >= y.RawValue; }

	// -------- functions --------
	public static Fix64 Abs(Fix64 x) { return x.RawValue < 0 ? new Fix64(-x.RawValue) : x; }
	/// <summary>
	/// Clears the fraction and adds one when any fraction bit is set. Because clearing floors, -1.5
	/// becomes -2 + 1 = -1, and 2.25 becomes 3.
	/// </summary>
	public static Fix64 Ceiling(Fix64 x) { return (x.RawValue & FractionMask) != 0 ? new Fix64((x.RawValue & ~FractionMask) + OneRaw) : x; }

	public static int FloorToInt(Fix64 x) { return (int)(x.RawValue >> FractionalBits); }
	public static int CeilToInt(Fix64 x) { return (int)(Ceiling(x).RawValue >> FractionalBits); }

	/// <summary>
	/// On a tie, x is returned.
	/// </summary>
	public static Fix64 Max(Fix64 x, Fix64 y) { return x.RawValue >= y.RawValue ? x : y; }

	public static Fix64 Clamp(Fix64 value, Fix64 min, Fix64 max)
	{
		if (value < min)
			return min;
		if (value > max)
			return max;
		return value;
	}

	/// <summary>
	/// Square root by integer bisection on the raw value; negative input throws.
	/// </summary>
	public static Fix64 Sqrt(Fix64 x)
	{
		if (x.RawValue < 0)
			throw new ArgumentOutOfRangeException("x", "Square root of a negative number.");
		// sqrt(raw / 2^32) * 2^32 = sqrt(raw * 2^32)
		UInt128 target = (UInt128)(ulong)x.RawValue << FractionalBits;
		// hi is the largest long, since the result must fit in RawValue; the true root of the
		// largest input lies far below it.
		ulong lo = 0, hi = ulong.MaxValue >> 1;
		while (lo < hi)
		{
			// Rounding mid up guarantees progress when lo = mid, so the loop ends with lo as the
			// largest value whose square is at most target, the floor of the root. Example: 4 has
			// target 2^66 and ends at lo = 2^33, raw 2.
			ulong mid = lo + (hi - lo + 1) / 2;
			if ((UInt128)mid * mid <= target)
				lo = mid;
			else
				hi = mid - 1;
		}
		return new Fix64((long)lo);
	}

	/// <summary>
	/// The value as a float rounded to two decimals, for display only.
	/// </summary>
	public static float RoundToFloatDisplay(Fix64 x)
	{
		return (float)Math.Round((double)x, 2);
	}

	public int CompareTo(Fix64 other) { return RawValue.CompareTo(other.RawValue); }
	public bool Equals(Fix64 other) { return RawValue == other.RawValue; }
	public override bool Equals(object obj) { return obj is Fix64 && ((Fix64)obj).RawValue == RawValue; }
	public override int GetHashCode() { return RawValue.GetHashCode(); }

	public override string ToString()
	{
		// Formatting goes through decimal with the invariant culture, so the output does not vary
		// by machine settings. It shows up to ten decimals and drops trailing zeros, so 2.5 prints
		// "2.5".
		return ((decimal)this).ToString("0.##########", CultureInfo.InvariantCulture);
	}

	public string ToString(string format)
	{
		return ((decimal)this).ToString(format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Parses a decimal number ("1.25", "-3") exactly, without going through a float.
	/// </summary>
	public static bool TryParse(string text, out Fix64 result)
	{
		result = Zero;
		decimal value;
		if (text == null || !decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return false;
		// The int range check keeps value * 2^32 within a long; int.MinValue maps exactly to raw
		// long.MinValue.
		if (value > (decimal)int.MaxValue || value < (decimal)int.MinValue)
			return false;
		// Rounds to the nearest raw step, ties to even, so 0.1 becomes the nearest multiple of
		// 2^-32.
		result = (Fix64)value;
		return true;
	}
}
