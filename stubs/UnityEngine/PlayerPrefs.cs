// Stand-in for the Unity engine's PlayerPrefs and Random: settings kept in a file in the persistent folder; random numbers from System.Random.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : null;
					sValues = sValues ?? new Dictionary<string, string>();
				}
				return sValues;
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}

	public static class Random
	{
		static System.Random sRandom = new System.Random();

		public static void InitState(int seed)
		{
			sRandom = new System.Random(seed);
		}

		// both ends included
		public static float Range(float min, float max)
		{
			return min + (float)sRandom.NextDouble() * (max - min);
		}

		// max excluded (min when the range is empty)
		public static int Range(int min, int max)
		{
			return max > min ? sRandom.Next(min, max) : min;
		}
	}
}
