/*
 * Spawns a prefab instance and places it in one of three ways: attached to a card in the local
 * player's hand, centred on a board tile, or at a world position. Init sets the defaults and
 * LoadXml overrides them from attributes. The savegame format is versioned, so older records skip
 * the fields added later. Invoke names the clone after ObjectName, which lets
 * FVisEffectDestroyGameObject find it again by name. When Lifespan is positive, Invoke adds a fade
 * component so the clone removes itself over time.
 */
using System;
using System.Xml;
using UnityEngine;
using BXPCoreUtil;


[SaveVersion(2)]
public class FVisEffectCreateGameObject : FVisEffect
{
	private const int cObjectNameVersion = 1;
	private const int cCardNameVersion = 2;
	/// <summary>
	/// Sentinel meaning "no tile". Invoke compares Tile against it to decide between tile placement
	/// and plain Position placement.
	/// </summary>
	private static readonly Vector2 cInvalidTile = new Vector2(float.MinValue, float.MinValue);

	public string Prefab { get; protected set; } = null;
	public Vector3 Position { get; protected set; } = default;
	public float Lifespan { get; protected set; } = 0;
	public Vector2 Tile { get; protected set; } = default;
	public string ObjectName { get; protected set; } = null;
	public string CardName { get; protected set; } = null;

	public FVisEffectCreateGameObject()
	{
	}

	public override string ToString()
	{
		return string.Format("FVisEffectCreateGameObject: Prefab={0}, Position={1}, Lifespan={2}, Tile={3}, ObjectName={4}, CardName={5}", Prefab, Position, Lifespan, Tile, ObjectName, CardName);
	}

	public override void Init()
	{
		base.Init();

		Prefab = string.Empty;
		Position = Vector3.zero;
		Lifespan = 0;
		// Init must run before LoadXml. Without it, Tile keeps the property default (0,0), which
		// is a valid tile, so Invoke would snap the object to tile 0,0.
		Tile = cInvalidTile;
		ObjectName = string.Empty;
		CardName = string.Empty;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		Prefab = root.GetAttrib("Prefab", Prefab);
		Position = root.GetAttrib("Position", Position);
		Lifespan = root.GetAttrib("Lifespan", Lifespan);
		Tile = root.GetAttrib("Tile", Tile);
		ObjectName = root.GetAttrib("ObjectName", ObjectName);
		CardName = root.GetAttrib("CardName", CardName);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectCreateGameObject e = (FVisEffectCreateGameObject)effect;
		e.Prefab = Prefab;
		e.Position = Position;
		e.Lifespan = Lifespan;
		e.Tile = Tile;
		e.ObjectName = ObjectName;
		e.CardName = CardName;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(Prefab);
		writer.Write(Position);
		writer.Write(Lifespan);
		writer.Write(Tile);
		writer.Write(ObjectName);
		writer.Write(CardName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		// Version 0 records stop after Tile, and version 1 records add ObjectName only. Fields
		// missing from a record keep their current values. For example, a version-1 record reads
		// five fields and leaves CardName unchanged.
		int version = reader.GetVersion(typeof(FVisEffectCreateGameObject));

		Prefab = reader.ReadString();
		Position = reader.ReadVector3();
		Lifespan = reader.ReadFloat();
		Tile = reader.ReadVector2();

		if (version >= cObjectNameVersion)
		{
			ObjectName = reader.ReadString();
		}

		if (version >= cCardNameVersion)
		{
			CardName = reader.ReadString();
		}
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return false;
		}

		if (!string.IsNullOrEmpty(Prefab))
		{
			GameObject clone = FUtil.ClonePrefab(Prefab, Position);
			if (clone != null)
			{
				clone.name = ObjectName;

				// Placement precedence is a named card first, then a valid Tile, then Position.
				// Only one of the three is applied.
				if (!string.IsNullOrEmpty(CardName))
				{
					// if the level ended, this card might not exist in the local player's hand (e.g. the card was played by an AI player)
					if (visWorld.GameOver)
					{
						// kill it, just in case the normal destroy wasn't done
						UnityEngine.Object.Destroy(clone);
						return false;
					}

					// If the hand holds more than one card of this type, the rightmost one
					// receives the effect.
					FVisCard3D card = FApp.PageVisWorld.SelfPlayerHand.GetRightMost3dCardOfType(CardName);
					// make sure, in the event that the level is ending _right_now_, that we haven't got a null reference exception
					if (card == null)
					{
						UnityEngine.Object.Destroy(clone);
						return false;
					}
					card.AttachedFX = clone;
					card.transform.AddAttachment(clone);
				}
				else if (Tile != cInvalidTile)
				{
					// The tile's y component maps to the world z axis, with 0 passed for height.
					// For example, Tile (3,5) is queried as (3,0,5).
					clone.transform.position = visWorld.GetTileCenterPoint(new Vector3(Tile.x, 0, Tile.y));
				}
				else
				{
					clone.transform.position = Position;
				}

				// A Lifespan of 0 or less leaves the clone in place indefinitely. A positive
				// Lifespan waits that many seconds and then removes it, because fade time and
				// linger are both 0.
				if (Lifespan > 0)
				{
					FFadeLifespan fadeLifespan = clone.AddComponent<FFadeLifespan>();

					fadeLifespan.FadeDelay = Lifespan;
					fadeLifespan.FadeTime = 0.0f;
					fadeLifespan.Linger = 0.0f;
				}

				return true;
			}
		}

		return false;
	}
}
