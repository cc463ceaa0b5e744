// Stand-in for the Unity engine's art assets (textures, meshes, clips, curves): none is shipped; they keep their data and compute what is asked of them.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public class Texture : Object
	{
		protected int mWidth;
		protected int mHeight;

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color32[] mPixels;
		byte[] mRawData;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			// Format and mip chain are ignored in this stub; Unity keeps the format and builds mip
			// levels.
			Resize(width, height);
		}

		void Resize(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color32[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			// Coordinates outside the texture are dropped in this stub, while Unity clamps or
			// repeats them by the texture's wrap mode.
			if (x >= 0 && y >= 0 && x < mWidth && y < mHeight)
			{
				mPixels[y * mWidth + x] = color;
			}
		}

		// uploads to the graphics card: there is none
		public void Apply()
		{
		}

		public void LoadRawTextureData(byte[] data)
		{
			// The bytes are only kept and the pixels stay as they were, while Unity fills the
			// texture from them.
			mRawData = data;
		}

		// nothing is drawn, so the screen reads back as clear
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
		}

		/// <summary>Takes the size of a PNG image (its pixels are not decoded); false for anything else.</summary>
		public bool LoadImage(byte[] data)
		{
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			Resize(ReadInt(data, 16), ReadInt(data, 20));
			return true;
		}

		static int ReadInt(byte[] data, int at)
		{
			return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
		}

		/// <summary>The pixels as a PNG file (8-bit RGBA, rows top first).</summary>
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = mHeight - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < mWidth; x++)
				{
					Color32 c = mPixels[y * mWidth + x];
					raw.Write(new byte[] { c.r, c.g, c.b, c.a }, 0, 4);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(zlib);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, mWidth);
			WriteInt(header, 4, mHeight);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] data, int at, int value)
		{
			data[at] = (byte)(value >> 24);
			data[at + 1] = (byte)(value >> 16);
			data[at + 2] = (byte)(value >> 8);
			data[at + 3] = (byte)value;
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteInt(chunk, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xffffffff;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteInt(chunk, data.Length + 8, (int)~crc);
			stream.Write(chunk, 0, chunk.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			// Depth and format are ignored in this stub; Unity's RenderTexture keeps both.
			mWidth = width;
			mHeight = height;
		}
	}

	public class Cubemap : Texture
	{
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		int[] mTriangles = new int[0];

		public void SetTriangles(int[] triangles, int submesh)
		{
			mTriangles = triangles;
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			mTriangles = new int[0];
		}

		public void MarkDynamic()
		{
		}
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Always 0 in this stub; Unity gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
		public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
		public AudioDataLoadState loadState { get; private set; }

		public bool LoadAudioData()
		{
			loadState = AudioDataLoadState.Loaded;
			return true;
		}

		public bool UnloadAudioData()
		{
			loadState = AudioDataLoadState.Unloaded;
			return true;
		}
	}

	// a clip's curves are not shipped: its name, length (seconds) and wrap mode
	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public class Font : Object
	{
	}

	public class Avatar : Object
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// Only the type's constructor runs, nonpublic ones included; Unity's CreateInstance
			// also calls Awake and OnEnable on the new instance.
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	/// <summary>A curve through keys, cubic Hermite between them; outside the keys it clamps, loops or ping-pongs.</summary>
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		public int length { get { return keys.Length; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0f;
			}
			Keyframe first = keys[0], last = keys[keys.Length - 1];
			float span = last.time - first.time;
			if (span > 0f && (time < first.time || time > last.time))
			{
				WrapMode mode = time < first.time ? preWrapMode : postWrapMode;
				if (mode == WrapMode.Loop)
				{
					time = first.time + Mathf.Repeat(time - first.time, span);
				}
				else if (mode == WrapMode.PingPong)
				{
					time = first.time + Mathf.PingPong(time - first.time, span);
				}
			}
			if (time <= first.time)
			{
				return first.value;
			}
			if (time >= last.time)
			{
				return last.value;
			}
			int i = 1;
			while (keys[i].time < time)
			{
				i++;
			}
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	/// <summary>Colour and alpha keys blended linearly.</summary>
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color color = Color.white;
			for (int i = 0; i < colorKeys.Length; i++)
			{
				if (i == colorKeys.Length - 1 || time <= colorKeys[i].time)
				{
					color = colorKeys[i].color;
					if (i > 0 && time < colorKeys[i].time)
					{
						GradientColorKey prev = colorKeys[i - 1];
						color = Color.Lerp(prev.color, colorKeys[i].color, Mathf.InverseLerp(prev.time, colorKeys[i].time, time));
					}
					break;
				}
			}
			float alpha = 1f;
			for (int i = 0; i < alphaKeys.Length; i++)
			{
				if (i == alphaKeys.Length - 1 || time <= alphaKeys[i].time)
				{
					alpha = alphaKeys[i].alpha;
					if (i > 0 && time < alphaKeys[i].time)
					{
						GradientAlphaKey prev = alphaKeys[i - 1];
						alpha = Mathf.Lerp(prev.alpha, alphaKeys[i].alpha, Mathf.InverseLerp(prev.time, alphaKeys[i].time, time));
					}
					break;
				}
			}
			color.a = alpha;
			return color;
		}
	}
}
