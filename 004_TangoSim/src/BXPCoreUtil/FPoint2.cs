/*
 * A mutable tile coordinate with equality, offset arithmetic, Manhattan distance and text parsing
 * and formatting.
 */
using System;

/// <summary>
/// Integer grid point (a map tile, x across and z along the map). invalid is (-1, -1).
/// </summary>
[Serializable]
public struct FPoint2 : IEquatable<FPoint2>
{
	public int x;
	public int z;

	public FPoint2(int x, int z)
	{
		this.x = x;
		this.z = z;
	}

	public FPoint2(FPoint2 other)
	{
		x = other.x;
		z = other.z;
	}

	public static readonly FPoint2 zero = new FPoint2(0, 0);
	/// <summary>
	/// (-1, -1) doubles as the invalid marker, so that coordinate can never be held as a real
	/// point.
	/// </summary>
	public static readonly FPoint2 invalid = new FPoint2(-1, -1);

	public bool IsValid { get { return this != invalid; } }
	public bool IsInvalid { get { return this == invalid; } }

	public void Invalidate()
	{
		// Assigning this replaces both fields at once; being a struct, only this copy changes.
		this = invalid;
	}

	public void Set(int x, int z)
	{
		this.x = x;
		this.z = z;
	}

	public int ManhattanDistanceTo(FPoint2 other)
	{
		// Example: (1,2) to (4,0) is 3 + 2 = 5.
		return Math.Abs(x - other.x) + Math.Abs(z - other.z);
	}

	public int ManhattanDistanceTo(int otherX, int otherZ)
	{
		return Math.Abs(x - otherX) + Math.Abs(z - otherZ);
	}

	/// <summary>"x,z" without decoration, for display.</summary>
	public string ToStringSimple()
	{
		return x + "," + z;
	}

	public static FPoint2 operator +(FPoint2 a, FPoint2 b) { return new FPoint2(a.x + b.x, a.z + b.z); }
	public static FPoint2 operator -(FPoint2 a, FPoint2 b) { return new FPoint2(a.x - b.x, a.z - b.z); }
	public static bool operator ==(FPoint2 a, FPoint2 b) { return a.x == b.x && a.z == b.z; }
	public static bool operator !=(FPoint2 a, FPoint2 b) { return a.x != b.x || a.z != b.z; }

	public bool Equals(FPoint2 other) { return x == other.x && z == other.z; }
	public override bool Equals(object obj) { return obj is FPoint2 && Equals((FPoint2)obj); }
	/// <summary>
	/// Equal points give equal hashes; (1,0) hashes to 397 and (0,1) to 1, so swapped coordinates
	/// differ.
	/// </summary>
	public override int GetHashCode() { return (x * 397) ^ z; }

	public override string ToString() { return "(" + x + "," + z + ")"; }

	/// <summary>Reads "x,z", with or without brackets.</summary>
	public static bool TryParse(string text, out FPoint2 result)
	{
		result = invalid;
		if (text == null)
			return false;
		// Brackets are trimmed only at the ends, so "(3, 4)" reads as (3,4); "3,4,5" fails on the
		// part count and leaves result invalid.
		string[] parts = text.Trim().Trim('(', ')').Split(',');
		int px, pz;
		if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out px) || !int.TryParse(parts[1].Trim(), out pz))
			return false;
		result = new FPoint2(px, pz);
		return true;
	}
}
