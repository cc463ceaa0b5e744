/*
 * Extension methods that store Vector2 and Vector3 as consecutive floats in a savegame and read
 * them back in the same component order.
 */
using UnityEngine;

/// <summary>
/// Writes and reads the engine's vectors in savegames, one float a component.
/// </summary>
public static class FSavegameVectorHelpers
{
	public static void Write(this FSavegameWriter writer, Vector3 value)
	{
		writer.Write(value.x);
		writer.Write(value.y);
		writer.Write(value.z);
	}

	public static void Write(this FSavegameWriter writer, Vector2 value)
	{
		writer.Write(value.x);
		writer.Write(value.y);
	}

	public static Vector3 ReadVector3(this FSavegameReader reader)
	{
		// Each read must follow the order Write used, x then y then z, or the axes come back
		// swapped.
		float x = reader.ReadFloat();
		float y = reader.ReadFloat();
		return new Vector3(x, y, reader.ReadFloat());
	}

	public static Vector2 ReadVector2(this FSavegameReader reader)
	{
		float x = reader.ReadFloat();
		return new Vector2(x, reader.ReadFloat());
	}
}
