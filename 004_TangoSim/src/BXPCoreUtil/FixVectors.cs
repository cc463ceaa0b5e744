/*
 * Fixed-point value types: two- and three-component vectors and a four-component quaternion, each
 * holding public Fix64 fields that are set directly or through a constructor. Equality, hashing
 * and text all work component by component. Only FixVector3 adds arithmetic and a length. Being
 * structs, they are copied on assignment, so changing x on a copy leaves the original untouched.
 */
using System;

/// <summary>
/// Two-component fixed-point vector.
/// </summary>
[Serializable]
public struct FixVector2 : IEquatable<FixVector2>
{
	public Fix64 x;
	public Fix64 y;

	public FixVector2(Fix64 x, Fix64 y)
	{
		this.x = x;
		this.y = y;
	}

	public static readonly FixVector2 zero = new FixVector2(Fix64.Zero, Fix64.Zero);

	/// <summary>
	/// Compares each Fix64 exactly, with no tolerance, so vectors that differ by the smallest Fix64
	/// step are unequal.
	/// </summary>
	public static bool operator ==(FixVector2 a, FixVector2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(FixVector2 a, FixVector2 b) { return !(a == b); }

	public bool Equals(FixVector2 other) { return this == other; }
	/// <summary>
	/// Gives false for null and for any boxed value that is not a FixVector2, so it never throws on
	/// a foreign object.
	/// </summary>
	public override bool Equals(object obj) { return obj is FixVector2 && this == (FixVector2)obj; }
	public override int GetHashCode() { return HashCode.Combine(x, y); }
	public override string ToString() { return "(" + x + ", " + y + ")"; }
}

/// <summary>
/// Three-component fixed-point vector.
/// </summary>
[Serializable]
public struct FixVector3 : IEquatable<FixVector3>
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;

	public FixVector3(Fix64 x, Fix64 y, Fix64 z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static readonly FixVector3 zero = new FixVector3(Fix64.Zero, Fix64.Zero, Fix64.Zero);

	public static FixVector3 operator +(FixVector3 a, FixVector3 b) { return new FixVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static FixVector3 operator -(FixVector3 a, FixVector3 b) { return new FixVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static FixVector3 operator -(FixVector3 a) { return new FixVector3(-a.x, -a.y, -a.z); }
	/// <summary>
	/// Only vector times scalar is defined, so s * a does not compile. The division below scales
	/// each component the same way.
	/// </summary>
	public static FixVector3 operator *(FixVector3 a, Fix64 s) { return new FixVector3(a.x * s, a.y * s, a.z * s); }
	public static FixVector3 operator /(FixVector3 a, Fix64 s) { return new FixVector3(a.x / s, a.y / s, a.z / s); }
	public static bool operator ==(FixVector3 a, FixVector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=(FixVector3 a, FixVector3 b) { return !(a == b); }

	/// <summary>
	/// Sum of the squared components, with no square root: (3, 4, 0) gives 25, and magnitude then
	/// takes Fix64.Sqrt of that.
	/// </summary>
	public Fix64 sqrMagnitude { get { return x * x + y * y + z * z; } }
	public Fix64 magnitude { get { return Fix64.Sqrt(sqrMagnitude); } }

	public bool Equals(FixVector3 other) { return this == other; }
	public override bool Equals(object obj) { return obj is FixVector3 && this == (FixVector3)obj; }
	public override int GetHashCode() { return HashCode.Combine(x, y, z); }
	public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	/// <summary>
	/// The format string goes to each component's own Fix64.ToString, so all three are written with
	/// the same format.
	/// </summary>
	public string ToString(string format) { return "(" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + ")"; }
}

/// <summary>
/// Fixed-point rotation quaternion.
/// </summary>
[Serializable]
public struct FixQuaternion : IEquatable<FixQuaternion>
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;
	public Fix64 w;

	public FixQuaternion(Fix64 x, Fix64 y, Fix64 z, Fix64 w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	/// <summary>
	/// Compares raw components, so q and -q, which describe the same rotation, compare unequal;
	/// nothing here keeps the quaternion at unit length.
	/// </summary>
	public static bool operator ==(FixQuaternion a, FixQuaternion b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
	public static bool operator !=(FixQuaternion a, FixQuaternion b) { return !(a == b); }

	public bool Equals(FixQuaternion other) { return this == other; }
	public override bool Equals(object obj) { return obj is FixQuaternion && this == (FixQuaternion)obj; }
	public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
	public override string ToString() { return "(" + x + ", " + y + ", " + z + ", " + w + ")"; }
	public string ToString(string format) { return "(" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + ", " + w.ToString(format) + ")"; }
}
