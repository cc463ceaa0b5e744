// Stand-in for the Unity engine's drawing, light and sound components: they keep their values and do nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}
}

namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public void Clear()
		{
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class TextMesh : Component
	{
	}

	// nothing is emitted: the system only knows whether it plays
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Clear()
		{
		}
	}

	public class Cloth : Component
	{
		public Vector3 externalAcceleration;
		public Vector3 randomAcceleration;
	}

	public enum LightShadows
	{
		None,
		Hard,
		Soft
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class Projector : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 2f;
		public float nearClipPlane = 0.1f;
		public float farClipPlane = 100f;
		public float aspectRatio = 1f;
		public int ignoreLayers;
		public Material material;
	}

	public enum AudioDataLoadState
	{
		Unloaded,
		Loading,
		Loaded,
		Failed
	}

	public enum AudioClipLoadType
	{
		DecompressOnLoad,
		CompressedInMemory,
		Streaming
	}

	public class AudioSource : Behaviour
	{
		bool mPlaying;
		float mStartTime;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float panStereo;
		public bool loop;

		// sound is not played: a clip "plays" for its length (none is shipped, so 0)
		public bool isPlaying { get { return mPlaying && clip != null && (loop || time < clip.length); } }
		public float time { get { return mPlaying ? Time.time - mStartTime : 0f; } }

		public void Play()
		{
			mPlaying = true;
			mStartTime = Time.time;
		}

		public void Stop()
		{
			mPlaying = false;
		}
	}

	public class Canvas : Behaviour
	{
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	/// <summary>Layer names: the engine's own, then each other name gets the next free user layer (8..31) when first asked for.</summary>
	public struct LayerMask
	{
		static readonly List<string> sNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		/// <summary>
		/// Unity returns -1 for any name not set up in the project. Here a new non-empty name
		/// always gets a layer until all 32 slots are taken, and only after that does it return -1.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			int index = sNames.IndexOf(layerName);
			if (index < 0 && !string.IsNullOrEmpty(layerName) && sNames.Count < 32)
			{
				sNames.Add(layerName);
				index = sNames.Count - 1;
			}
			return index;
		}
	}

	public static class QualitySettings
	{
		static int sLevel = 3;

		public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		public static int masterTextureLimit;
		public static int vSyncCount = 1;
		public static int antiAliasing;

		public static int GetQualityLevel()
		{
			return sLevel;
		}

		public static void SetQualityLevel(int index)
		{
			sLevel = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return System.Environment.MachineName; } }
		/// <summary>
		/// This is a fixed name on every machine, where Unity reports the graphics device in use.
		/// </summary>
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	// drawing helpers: nothing is drawn
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// The body is empty, so dest is left as it was, where Unity renders source through mat
		/// into it.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
