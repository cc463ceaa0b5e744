using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Client-wide helpers over the engine: loading data assets, paths, colours and input.
/// </summary>
public static class FUtil
{
	public const char ASCIIBackspace = (char)8;
	public const char ASCIIHorizontalTab = (char)9;
	public const char ASCIILineFeed = (char)10;
	public const char ASCIIVerticalTab = (char)11;
	public const char ASCIICarriageReturn = (char)13;
	public const char ASCIIEscape = (char)27;
	public const char ASCIIDelete = (char)127;

	public static string PersistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static Vector3 mousePosition
	{
		get { return Input.mousePosition; }
	}

	public static void GCCollect()
	{
		GC.Collect();
	}

	/// <summary>
	/// The root element of an XML text asset, or null when the asset is missing or not XML.
	/// </summary>
	public static XmlElement LoadXmlAsset(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			return null;
		}
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(asset.text);
			return doc.DocumentElement;
		}
		catch (XmlException e)
		{
			Debug.LogError("Bad XML in " + path + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// The colour written as hex "rrggbb" or "rrggbbaa" ('#' allowed); without alpha digits the
	/// alpha of the given colour stays. An unreadable string gives the given colour back.
	/// </summary>
	public static Color FromHex(Color color, string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return color;
		}
		hex = hex.TrimStart('#');
		uint value;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return color;
		}
		if (hex.Length == 6)
		{
			return new Color(((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f, color.a);
		}
		return new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
	}

	public static readonly Vector3 Vec3Min = new Vector3(float.MinValue, float.MinValue, float.MinValue);

	/// <summary>
	/// Set by the performance manager in low memory mode; read by nothing else.
	/// </summary>
	public static bool LowMemFlag_DontUse = false;

	/// <summary>
	/// The aspect the game view is held to and how (set once at start; this build draws nothing).
	/// </summary>
	public static float ForcedAspect { get; private set; }
	public static int ForcedAspectMode { get; private set; }

	public static void SetupForceAspect(float aspect, int mode)
	{
		ForcedAspect = aspect;
		ForcedAspectMode = mode;
	}

	public static void DebugLog(string text)
	{
		Debug.Log(text);
	}

	public static void WarningLog(string text)
	{
		Debug.LogWarning(text);
	}

	public static void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// The prefab itself (not a copy), or null when there is none.
	/// </summary>
	public static GameObject LoadPrefab(string path)
	{
		return Resources.Load<GameObject>(path);
	}

	/// <summary>
	/// A copy of the prefab at the position, or null when there is no such prefab.
	/// </summary>
	public static GameObject ClonePrefab(string path, Vector3 position = default(Vector3))
	{
		GameObject prefab = LoadPrefab(path);
		if (prefab == null)
		{
			return null;
		}
		GameObject clone = GameObject.Instantiate(prefab);
		clone.transform.position = position;
		return clone;
	}

	public static T GetOrCreateComponent<T>(GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	/// <summary>
	/// "rrggbb" (or "rrggbbaa") as a colour; alpha 1 when not given, white when unreadable.
	/// </summary>
	public static Color ColorFromHex(string hex)
	{
		return FromHex(Color.white, hex);
	}

	/// <summary>
	/// The colour as "rrggbb".
	/// </summary>
	public static string HexFromColor(Color color)
	{
		return string.Format("{0:x2}{1:x2}{2:x2}", (int)Mathf.Round(Mathf.Clamp01(color.r) * 255f), (int)Mathf.Round(Mathf.Clamp01(color.g) * 255f), (int)Mathf.Round(Mathf.Clamp01(color.b) * 255f));
	}

	public static bool EpsilonEqual(Vector3 a, Vector3 b, float epsilon = 0.0001f)
	{
		return (a - b).sqrMagnitude <= epsilon * epsilon;
	}

	/// <summary>
	/// The distance from point to the segment a-b; closest receives the nearest point of the segment.
	/// </summary>
	public static float DistanceToLineSegment(Vector3 point, Vector3 a, Vector3 b, ref Vector3 closest)
	{
		Vector3 segment = b - a;
		float lengthSquared = segment.sqrMagnitude;
		float t = lengthSquared > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, segment) / lengthSquared) : 0f;
		closest = a + segment * t;
		return (point - closest).magnitude;
	}

	/// <summary>
	/// Which side, seen from something facing forward, a hit travelling along direction comes from
	/// (on the ground plane): North is the front, then East (right), South (back) and West (left).
	/// </summary>
	public static Cardinal IncomingDirection2D(Vector3 direction, Vector3 forward)
	{
		Vector2 from = new Vector2(forward.x, forward.z);
		Vector2 toSource = new Vector2(-direction.x, -direction.z);
		float angle = Mathf.Atan2(from.x * toSource.y - from.y * toSource.x, Vector2.Dot(from, toSource)) * Mathf.Rad2Deg;
		if (angle >= -45f && angle <= 45f)
		{
			return Cardinal.North;
		}
		if (angle > 45f && angle < 135f)
		{
			return Cardinal.West;
		}
		if (angle < -45f && angle > -135f)
		{
			return Cardinal.East;
		}
		return Cardinal.South;
	}

	/// <summary>
	/// The point in the camera's viewport with the centre of the view at 0,0 (edges at -0.5 and 0.5).
	/// </summary>
	public static Vector3 WorldToCenteredViewportPoint(Camera camera, Vector3 position)
	{
		Vector3 viewport = camera.WorldToViewportPoint(position);
		return new Vector3(viewport.x - 0.5f, viewport.y - 0.5f, viewport.z);
	}
}
