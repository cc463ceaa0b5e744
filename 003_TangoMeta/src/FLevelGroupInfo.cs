/*
 * Keeps per-player level progress as a two-level map: level set name to FLevelSetInfo, then
 * difficulty to FLevelInfo. It moves that map to and from XML and a binary stream. Callers work
 * through FLevelGroupInfo, which creates the outer map when needed and forwards to FLevelSetInfo,
 * which does the same for the inner map and forwards to FLevelInfo. The XML nests as
 * Levels/Level[Name]/Difficulties/Difficulty[Name], with the FLevelInfo values as attributes on
 * each Difficulty element. In binary, each class writes a version number before its data, and
 * BinRead must consume fields in exactly the order BinWrite emits them.
 */
using System.Xml;
using System.Collections.Generic;

public class FLevelGroupInfo : IBinReadWrite
{
	public static readonly string ParentElementName = "Levels";
	public static readonly string ElementName = "Level";

	#region Binary Versioning
	private const uint cCurrentBinaryVersion = 0;
	public uint BinaryVersion { get; protected set; }
	#endregion

	/// <summary>
	/// Null until UnlockLevel, RegisterLevel, Deserialize or BinRead assigns it, so the query
	/// methods and Serialize check for null first.
	/// </summary>
	public Dictionary<string, FLevelSetInfo> Levels { get; set; } //KEY, Level Set Name

	#region Functions
	/// <summary>
	/// True when both the set and the difficulty entry exist, whether or not that entry is
	/// unlocked; a difficulty registered with unlocked false still counts.
	/// </summary>
	public bool HasLevel(string levelSetName, string difficulty)
	{
		if(Levels == null)
		{
			return false;
		}

		if(!Levels.ContainsKey(levelSetName))
		{
			return false;
		}

		return Levels[levelSetName].GetLevelInfo(difficulty) != null;
	}

	public FLevelInfo GetLevelInfo(string levelSetName, string difficulty)
	{
		if(Levels == null)
		{
			return null;
		}

		if(Levels.ContainsKey(levelSetName))
		{
			return Levels[levelSetName].GetLevelInfo(difficulty);
		}

		return null;
	}

	/// <summary>
	/// Creates the set and difficulty entries on demand, so unlocking a level that was never
	/// registered yields an entry with Unlocked true and zero counts.
	/// </summary>
	public void UnlockLevel(string levelSetName, string difficulty)
	{
		if(Levels == null)
		{
			Levels = new Dictionary<string, FLevelSetInfo>();
		}

		if(Levels.ContainsKey(levelSetName))
		{
			Levels[levelSetName].UnlockLevel(difficulty);
		}
		else
		{
			var levelSetInfo = new FLevelSetInfo();
			levelSetInfo.UnlockLevel(difficulty);
			Levels.Add(levelSetName, levelSetInfo);
		}
	}

	/// <summary>
	/// Writes nothing, not even the Levels element, when the map is null or empty; Deserialize
	/// reads that absence back as an empty map.
	/// </summary>
	public void Serialize(XmlElement parent)
	{
		if(Levels != null && Levels.Count > 0)
		{
			var parentElement = parent.AddChild(ParentElementName);
			foreach(var pair in Levels)
			{
				var levelElement = parentElement.AddChild(ElementName, null, "Name", pair.Key);
				pair.Value.Serialize(levelElement);
			}
		}
	}

	public void Deserialize(XmlElement root)
	{
		// Reset before looking for the element, so a missing Levels element leaves an empty map
		// rather than null or the previous contents; two Level elements with the same Name
		// attribute make Dictionary.Add throw.
		Levels = new Dictionary<string, FLevelSetInfo>();
		
		var parent = root.GetChild(ParentElementName);
		if (parent == null)
			return;
		
		foreach (var node in parent.ChildNodes)
		{
			var levelElement = node as XmlElement;
			if (levelElement != null && levelElement.Name == ElementName)
			{
				var levelSetInfo = new FLevelSetInfo();
				var levelName = levelElement.GetAttrib("Name");
				levelSetInfo.Deserialize(levelElement);
				Levels.Add(levelName, levelSetInfo);
			}
		}
	}

	/// <summary>
	/// Unlike UnlockLevel, this reuses an existing set but always adds a new difficulty, so
	/// registering the same level and difficulty twice throws from Dictionary.Add inside
	/// RegisterDifficulty.
	/// </summary>
	public void RegisterLevel(string levelName, string difficulty, bool unlocked, int attempts, int wins)
	{
		if(Levels == null)
		{
			Levels = new Dictionary<string, FLevelSetInfo>();
		}

		FLevelSetInfo levelSetInfo;
		if(!Levels.TryGetValue(levelName, out levelSetInfo))
		{
			levelSetInfo = new FLevelSetInfo();
			Levels.Add(levelName, levelSetInfo);
		}

		levelSetInfo.RegisterDifficulty(difficulty, unlocked, attempts, wins);
	}
	#endregion

	#region IBinReadWrite
	public bool BinRead(FBinReader reader)
	{
		// The stored version is read but not used to choose a layout; the data after it is always
		// read in the current field order.
		BinaryVersion = reader.ReadUInt();

		Levels = reader.ReadStringBinaryObjectDictionary<FLevelSetInfo>();

		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);

		writer.WriteStringBinaryObjectDictionary<FLevelSetInfo>(Levels);
	}
	#endregion
}

public class FLevelSetInfo : IBinReadWrite
{
	public static readonly string ParentElementName = "Difficulties";
	public static readonly string ElementName = "Difficulty";

	#region Binary Versioning
	private const uint cCurrentBinaryVersion = 0;
	public uint BinaryVersion { get; protected set; }
	#endregion

	public Dictionary<string,FLevelInfo> Difficulties { get; set; } //KEY, Level Name

	#region Functions
	public FLevelInfo GetLevelInfo(string difficulty)
	{
		if(Difficulties == null)
		{
			return null;
		}

		if(Difficulties.ContainsKey(difficulty))
		{
			return Difficulties[difficulty];
		}

		return null;
	}

	public void UnlockLevel(string difficulty)
	{
		if(Difficulties == null)
		{
			Difficulties = new Dictionary<string, FLevelInfo>();
		}

		if(Difficulties.ContainsKey(difficulty))
		{
			Difficulties[difficulty].UnlockLevel();
		}
		else
		{
			var levelInfo = new FLevelInfo();
			levelInfo.UnlockLevel();
			Difficulties.Add(difficulty, levelInfo);
		}
	}

	public void Serialize(XmlElement parent)
	{
		if(Difficulties != null && Difficulties.Count > 0)
		{
			var parentElement = parent.AddChild(ParentElementName);
			foreach(var pair in Difficulties)
			{
				var levelElement = parentElement.AddChild(ElementName, null, "Name", pair.Key);
				pair.Value.Serialize(levelElement);
			}
		}
	}

	public void Deserialize(XmlElement root)
	{
		Difficulties = new Dictionary<string, FLevelInfo>();
		
		var parent = root.GetChild(ParentElementName);
		if (parent == null)
			return;
		
		foreach (var node in parent.ChildNodes)
		{
			var difficultyElement = node as XmlElement;
			if (difficultyElement != null && difficultyElement.Name == ElementName)
			{
				var levelInfo = new FLevelInfo();
				var difficulty = difficultyElement.GetAttrib("Name");
				levelInfo.Deserialize(difficultyElement);
				Difficulties.Add(difficulty, levelInfo);
			}
		}
	}

	public void RegisterDifficulty(string difficultyName, bool unlocked, int attempts, int wins)
	{
		if(Difficulties == null)
		{
			Difficulties = new Dictionary<string, FLevelInfo>();
		}

		// Score and Stars are not set here and stay 0.
		var levelInfo = new FLevelInfo()
		{
			Unlocked = unlocked,
			Attempts = attempts,
			Wins = wins
		};

		Difficulties.Add(difficultyName, levelInfo);
	}
	#endregion

	#region IBinReadWrite
	public bool BinRead(FBinReader reader)
	{
		BinaryVersion = reader.ReadUInt();

		Difficulties = reader.ReadStringBinaryObjectDictionary<FLevelInfo>();

		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);

		writer.WriteStringBinaryObjectDictionary<FLevelInfo>(Difficulties);
	}
	#endregion
}

public class FLevelInfo : IBinReadWrite
{
	#region Binary Versioning
	private const uint cCurrentBinaryVersion = 0;
	public uint BinaryVersion { get; protected set; }
	#endregion

	public bool Unlocked { get; set; }
	public int Score { get; set; }
	public int Stars { get; set; }
	public int Attempts { get; set; }
	public int Wins { get; set; }

	#region Functions
	public void UnlockLevel()
	{
		Unlocked = true;
	}

	public void Serialize(XmlElement root)
	{
		root.AddAttribute("Unlocked", Unlocked);
		root.AddAttribute("Score", Score);
		root.AddAttribute("Stars", Stars);
		root.AddAttribute("Attempts", Attempts);
		root.AddAttribute("Wins", Wins);
	}

	public void Deserialize(XmlElement root)
	{
		// Each current value doubles as the default, so an attribute missing from the element
		// leaves that field unchanged.
		Unlocked = root.GetAttrib("Unlocked", Unlocked);
		Score = root.GetAttrib("Score", Score);
		Stars = root.GetAttrib("Stars", Stars);
		Attempts = root.GetAttrib("Attempts", Attempts);
		Wins = root.GetAttrib("Wins", Wins);
	}
	#endregion

	#region IBinReadWrite
	public bool BinRead(FBinReader reader)
	{
		BinaryVersion = reader.ReadUInt();

		// Must stay in step with BinWrite: version, Unlocked, Score, Stars, Attempts, Wins;
		// reordering either side shifts every later field.
		Unlocked = reader.ReadBool();
		Score = reader.ReadInt();
		Stars = reader.ReadInt();
		Attempts = reader.ReadInt();
		Wins = reader.ReadInt();

		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);

		writer.Write(Unlocked);
		writer.Write(Score);
		writer.Write(Stars);
		writer.Write(Attempts);
		writer.Write(Wins);
	}
	#endregion
}
