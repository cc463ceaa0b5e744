// Stand-in for the Unity engine's Camera and Screen: real projection math for point conversions; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask = -1;
		public bool allowHDR;
		public bool allowMSAA;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public DepthTextureMode depthTextureMode;

		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		// draws nothing
		public void Render()
		{
		}

		float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeightAt(local.z);
			if (halfH == 0f)
			{
				return new Vector3(0.5f, 0.5f, local.z);
			}
			return new Vector3((local.x / (halfH * aspect) + 1f) * 0.5f, (local.y / halfH + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfH * aspect, (position.y * 2f - 1f) * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(orthographic ? near : transform.position, far - (orthographic ? near : transform.position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public static class Screen
	{
		static int sWidth = 1920;
		static int sHeight = 1080;

		public static int width { get { return sWidth; } }
		public static int height { get { return sHeight; } }
		/// <summary>
		/// Fixed at 96 in this stub; Unity reports the display's DPI, or 0 when it cannot be read.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static bool fullScreen = false;
		public static int sleepTimeout = -2;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = sWidth, height = sHeight, refreshRate = 60 }; }
		}

		public static Resolution[] resolutions
		{
			// Only the current mode is listed here; Unity lists every full-screen mode the display
			// supports.
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			SetResolution(width, height, fullscreen);
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// Size changes at once in this stub; Unity switches when the current frame finishes.
			sWidth = width;
			sHeight = height;
			fullScreen = fullscreen;
		}
	}

	public class Shader : Object
	{
		public static int globalMaximumLOD = int.MaxValue;

		public static Shader Find(string name)
		{
			// Every name gives a new shader here, while Unity returns null for a shader it cannot
			// find.
			Shader s = new Shader();
			s.name = name;
			return s;
		}

		// global shader values only affect drawing
		public static void SetGlobalFloat(string name, float value)
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
