// Stand-in for the Unity engine's Application, Debug, Resources and TextAsset: the data folder, a persistent folder and the console.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string sDataPath;

		public static int targetFrameRate = -1;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static string identifier { get { return "com.tango.client"; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>
		/// The data folder: the TANGO_DATA setting (environment) when given, else the first folder named Data
		/// found walking up from the program's folder, then from the working folder.
		/// </summary>
		public static string dataPath
		{
			get
			{
				if (sDataPath == null)
				{
					string setting = Environment.GetEnvironmentVariable("TANGO_DATA");
					sDataPath = !string.IsNullOrEmpty(setting) ? Path.GetFullPath(setting) : (FindDataFolder(AppContext.BaseDirectory) ?? FindDataFolder(Environment.CurrentDirectory) ?? Path.Combine(AppContext.BaseDirectory, "Data"));
				}
				return sDataPath;
			}
		}

		static string FindDataFolder(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "Data");
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
			return null;
		}

		/// <summary>The TANGO_STREAMING_ASSETS setting (environment) when given, else the data folder.</summary>
		public static string streamingAssetsPath { get { string path = Environment.GetEnvironmentVariable("TANGO_STREAMING_ASSETS"); return string.IsNullOrEmpty(path) ? dataPath : Path.GetFullPath(path); } }

		/// <summary>A writable folder: the TANGO_PERSISTENT_DATA setting (environment) when given, else Tango under the user's local data folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("TANGO_PERSISTENT_DATA");
				if (string.IsNullOrEmpty(path))
				{
					string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "Tango");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit()
		{
			Engine.sQuitRequested = true;
		}

		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		/// <summary>A desktop player has no advertising identifier: false, and the callback is never called.</summary>
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			return false;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void Log(object message, Object context)
		{
			Write(message, LogType.Log);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Write(message, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception, LogType.Exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Write("Assertion failed", LogType.Assert);
			}
		}

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			// one log, as the player's: warnings and errors carry their type in front
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, Environment.StackTrace, type);
		}
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] mBytes;

		public TextAsset(string text)
		{
			mBytes = System.Text.Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			mBytes = bytes;
		}

		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(mBytes), true))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public byte[] bytes { get { return mBytes; } }

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		/// <summary>Loads a text asset from the data folder: the path with any extension (Foo/Bar finds Data/Foo/Bar.xml).</summary>
		public static Object Load(string path)
		{
			return Load(path, typeof(TextAsset));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == typeof(GameObject))
			{
				return LoadPrefab(path);
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				// textures and sounds are not shipped with the stand-in
				return null;
			}
			string file = FindFile(path);
			if (file == null)
			{
				return null;
			}
			TextAsset asset = new TextAsset(File.ReadAllBytes(file));
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}

		static readonly Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();

		/// <summary>
		/// A prefab is the data file path + ".prefab": one component type name a line (types are looked up
		/// in all loaded assemblies). An Animation line may go on with its clips as name=seconds[:WrapMode]
		/// (Once when no mode is given). The loaded object stays out of the scene until it is instantiated.
		/// </summary>
		static GameObject LoadPrefab(string path)
		{
			GameObject prefab;
			if (sPrefabs.TryGetValue(path, out prefab))
			{
				return prefab;
			}
			string file = Path.Combine(Application.dataPath, path.Replace('\\', '/') + ".prefab");
			if (!File.Exists(file))
			{
				return null;
			}
			prefab = new GameObject(Path.GetFileName(path));
			prefab.MakePrefabAsset();
			foreach (string line in File.ReadAllLines(file))
			{
				string[] tokens = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 0)
				{
					continue;
				}
				Type type = FindComponentType(tokens[0]);
				if (type == null)
				{
					Debug.LogError("Prefab " + path + ": no component type " + tokens[0]);
					continue;
				}
				Component component = prefab.AddComponent(type);
				for (int i = 1; i < tokens.Length && component is Animation; i++)
				{
					string[] clipSpec = tokens[i].Split('=', ':');
					AnimationClip clip = new AnimationClip { name = clipSpec[0], length = float.Parse(clipSpec[1], System.Globalization.CultureInfo.InvariantCulture), wrapMode = clipSpec.Length > 2 ? (WrapMode)Enum.Parse(typeof(WrapMode), clipSpec[2]) : WrapMode.Once };
					((Animation)component).AddClip(clip, clip.name);
				}
			}
			sPrefabs[path] = prefab;
			return prefab;
		}

		static Type FindComponentType(string name)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name, false);
				if (type != null && typeof(Component).IsAssignableFrom(type))
				{
					return type;
				}
			}
			return null;
		}

		internal static string FindFile(string path)
		{
			string full = Path.Combine(Application.dataPath, path.Replace('\\', '/'));
			if (File.Exists(full))
			{
				return full;
			}
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string[] matches = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			Array.Sort(matches, StringComparer.Ordinal);
			return matches.Length > 0 ? matches[0] : null;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Object.FindObjectsOfType<T>();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.FindObjectsOfType(type);
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
