/*
 * Static hub for the simulation's shared services: host-supplied handlers for logging and for
 * opening asset streams by file name, version and build info read from text assets, and the game
 * data load. LoadData fills each data manager from XML and registers it as a pair of Clear and
 * GetDataFiles delegates. SaveDataFiles, LoadDataFiles, IsDataCanonical and RevertToCanonicalData
 * then walk those entries in registration order. Hosts must set AssetLoadHandler before LoadData
 * or LoadVersion, because every asset read goes through it. They must also set the log handlers
 * they want, since an unset handler drops its messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TangoSim
{
	public class FSim
	{
		/// <summary>
		/// LoadVersion replaces this with the trimmed contents of VersionNumber.txt when that file
		/// is non-blank, and also parses it there into the major and minor numbers.
		/// </summary>
		public static string VersionNumberString = "0.0.0";
		protected static int mBuildNumber = -1;
		public static int BuildNumber
		{
			get { return mBuildNumber; }
			set { mBuildNumber = value; }
		}

		protected static int mCoreBuildNumber = -1;
		public static int CoreBuildNumber
		{
			get { return mCoreBuildNumber; }
			set { mCoreBuildNumber = value; }
		}

		/// <summary>
		/// LoadVersion sets this to -1, which makes EffectiveBuildNumber fall back to
		/// CoreBuildNumber. Until LoadVersion runs it holds 0, and any value of 0 or more takes
		/// priority over the core build.
		/// </summary>
		public static int RouterBuildNumber { get; set; }

		public static int EffectiveBuildNumber
		{
			get
			{
				if (RouterBuildNumber >= 0)
					return RouterBuildNumber;

				return CoreBuildNumber;
			}
		}

		protected static int mMajorVersionNumber = -1;
		public static int MajorVersionNumber
		{
			get { return mMajorVersionNumber; }
			set { mMajorVersionNumber = value; }
		}

		protected static int mMinorVersionNumber = -1;
		public static int MinorVersionNumber
		{
			get { return mMinorVersionNumber; }
			set { mMinorVersionNumber = value; }
		}

		public static string Branch = "unset";

		public static FSimDeckCollection DefaultSimDecks { get; set; }
		public static FSimLootTableManager LootTableManager { get; protected set; }
		public static bool WriteCardNames { get; set; }

		/// <summary>
		/// Pairs the Clear and GetDataFiles members of one data manager as delegates, bound through
		/// FCoreUtil either statically from a Type or on an object instance, so static and instance
		/// managers are driven the same way.
		/// </summary>
		protected class FDataFileManagerEntry
		{
			public Action ClearFunc;
			public Func<FSimDataFileList> GetDataFilesFunc;

			public FDataFileManagerEntry(Type managerType)
			{
				ClearFunc = FCoreUtil.GetStaticDelegate<Action>(managerType, "Clear");
				GetDataFilesFunc = FCoreUtil.GetStaticDelegate<Func<FSimDataFileList>>(managerType, "GetDataFiles");
			}

			public FDataFileManagerEntry(object obj)
			{
				ClearFunc = FCoreUtil.GetDelegate<Action>(obj, "Clear");
				GetDataFilesFunc = FCoreUtil.GetDelegate<Func<FSimDataFileList>>(obj, "GetDataFiles");
			}
		}

		/// <summary>
		/// Registration order here is the order in which headers and contents are written and read,
		/// so save and load must register the same managers in the same order.
		/// </summary>
		protected static List<FDataFileManagerEntry> mDataFileManagers = new List<FDataFileManagerEntry>();

		public static void Init()
		{
			FConfigSystem.AddClass(typeof(FSimConfig));
		}

		public static void LoadData()
		{
			LogFile("FSim::LoadData: START.");

			// Each manager is filled from its base file, then from its Phase02 file when
			// FSimConfig.LoadPhase02 is set, and only then registered. The sequence tags,
			// factions, proto gears, proto units, proto cards, loot fixes the data-file order in
			// savegames.
			FSimTagManager.Init();
			FSimTagManager.AddTags("Tags.xml");
			AddDataFileManager(typeof(FSimTagManager));

			FSimFactionManager.AddFactions("Factions.xml");
			if (FSimConfig.LoadPhase02)
				FSimFactionManager.AddFactions("FactionsPhase02.xml");
			AddDataFileManager(typeof(FSimFactionManager));

			FSimProtoGearManager.AddProtoGears("ProtoGears.xml");
			if (FSimConfig.LoadPhase02)
				FSimProtoGearManager.AddProtoGears("ProtoGearsPhase02.xml");
			AddDataFileManager(typeof(FSimProtoGearManager));

			FSimProtoUnitManager.AddProtoUnits("ProtoUnits.xml");
			if (FSimConfig.LoadPhase02)
				FSimProtoUnitManager.AddProtoUnits("ProtoUnitsPhase02.xml");
			AddDataFileManager(typeof(FSimProtoUnitManager));

			FSimProtoCardManager.AddProtoCards("ProtoCards.xml");
			if (FSimConfig.LoadPhase02)
				FSimProtoCardManager.AddProtoCards("ProtoCardsPhase02.xml");
			AddDataFileManager(typeof(FSimProtoCardManager));

			// Loot tables live in an instance rather than in static members, so this manager is
			// registered through the object overload.
			LootTableManager = new FSimLootTableManager();
			LootTableManager.AddLootTables("Loot.xml");
			if (FSimConfig.LoadPhase02)
				LootTableManager.AddLootTables("LootPhase02.xml");
			AddDataFileManager(LootTableManager);

			// Default decks are loaded but never registered, so they take no part in data-file
			// save, load or revert.
			DefaultSimDecks = FSimDeckCollection.CreateFromXml(LoadXmlAsset("DefaultDecks.xml"), null);

			LogFile("FSim::LoadData: END.");
		}

		public static void AddDataFileManager(Type managerType)
		{
			var manager = new FDataFileManagerEntry(managerType);
			mDataFileManagers.Add(manager);
		}
		public static void AddDataFileManager(object obj)
		{
			var manager = new FDataFileManagerEntry(obj);
			mDataFileManagers.Add(manager);
		}

		/// <summary>
		/// For VersionNumberString "1.2" and CoreBuildNumber 345678 this returns "1.2 (345678) --
		/// release BUILD_FINAL"; the suffix is fixed text.
		/// </summary>
		public static string GetVersionString()
		{
			string rbtype = "release";
			rbtype += " BUILD_FINAL";

			return VersionNumberString + " (" + CoreBuildNumber + ") -- " + rbtype;

		}

		public static Fix64 GetFix64()
		{
			return (Fix64)666f;
		}

		/// <summary>
		/// Each log channel below has the same shape: a host-supplied handler, and when it is null
		/// the message is silently dropped. The format overloads run string.Format before that null
		/// check, so a bad format string throws even with no handler set.
		/// </summary>
		public static Action<string> LogHandler;
		public static void Log(string msg)
		{
			if (LogHandler != null)
				LogHandler(msg);
		}
		public static void Log(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			Log(msg);
		}

		public static Action<string> LogWarningHandler;
		public static void Warning(string msg)
		{
			if (LogWarningHandler != null)
				LogWarningHandler(msg);
		}
		public static void Warning(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			Warning(msg);
		}

		public static Action<string> LogErrorHandler;
		public static void Error(string msg)
		{
			if (LogErrorHandler != null)
				LogErrorHandler(msg);
		}
		public static void Error(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			Error(msg);
		}

		public static Action<string> LogFileHandler;
		public static void LogFile(string msg)
		{
			if (LogFileHandler != null)
				LogFileHandler(msg);
		}
		public static void LogFile(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			LogFile(msg);
		}

		public static Action<string> LogFileWarningHandler;
		public static void WarningFile(string msg)
		{
			if (LogFileWarningHandler != null)
				LogFileWarningHandler(msg);
		}
		public static void WarningFile(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			WarningFile(msg);
		}

		public static Action<string> LogFileErrorHandler;
		public static void ErrorFile(string msg)
		{
			if (LogFileErrorHandler != null)
				LogFileErrorHandler(msg);
		}
		public static void ErrorFile(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			ErrorFile(msg);
		}

		public static Action<string> LogAIHandler;
		public static void LogAI(string msg)
		{
			if (LogAIHandler != null)
				LogAIHandler(msg);
		}
		public static void LogAI(string format, params object[] args)
		{
			string msg = string.Format(format, args);
			LogAI(msg);
		}

		public static Func<XmlElement, IClientInfo, IClientInfo> ProtoUnitClientInfoLoader;
		public static Func<XmlElement, IClientInfo, IClientInfo> SpellClientInfoLoader;

		public static Func<string, Stream> AssetLoadHandler;
		/// <summary>
		/// Returns null both when no handler is registered and when the handler yields null,
		/// logging an error in either case unless quiet is set. The caller owns the returned stream
		/// and must dispose it.
		/// </summary>
		public static Stream GetAssetLoadStream(string filename, bool quiet = false)
		{
			if (AssetLoadHandler == null)
			{
				if (!quiet)
					Error("Can't get asset stream for: " + filename + " -- No AssetLoadHandler registered!");
				return null;
			}
			Stream result = AssetLoadHandler(filename);
			if (result == null)
			{
				if (!quiet)
					Error("Failed to load asset stream for: " + filename);
				return null;
			}

			return result;
		}
		/// <summary>
		/// Computes a SHA-1 hash of the whole asset, then hands back a stream positioned at its
		/// start: a seekable stream is rewound, and any other stream is closed and reopened through
		/// the handler. If the reopen fails, null is returned even though hash is already set.
		/// </summary>
		public static Stream GetAssetLoadStream(string filename, out byte[] hash)
		{
			hash = null;

			if (AssetLoadHandler == null)
			{
				Error("Can't get asset stream for: " + filename + " -- No AssetLoadHandler registered!");
				return null;
			}
			Stream result = AssetLoadHandler(filename);
			if (result == null)
			{
				Error("Failed to load asset stream for: " + filename);
				return null;
			}

			hash = FCoreUtil.SHA1Hash(result);
			if (result.CanSeek)
				result.Position = 0;
			else
			{
				result.Close();
				result = AssetLoadHandler(filename);
				if (result == null)
				{
					Error("Failed to load asset stream for: " + filename);
					return null;
				}
			}
			return result;
		}

		public static string LoadTextAsset(string filename)
		{
			byte[] dummy;
			return LoadTextAsset(filename, out dummy);
		}
		public static string LoadTextAsset(string filename, out byte[] hash)
		{
			// Returns null when the asset can't be opened; the using block disposes the stream
			// once the whole text has been read.
			using (Stream assetStream = GetAssetLoadStream(filename, out hash))
			{
				if (assetStream == null)
					return null;

				var streamReader = new StreamReader(assetStream);
				return streamReader.ReadToEnd();
			}
		}

		public static XmlDocument LoadXmlAssetDoc(string filename, bool preserveWhitespace = false)
		{
			byte[] dummy;
			return LoadXmlAssetDoc(filename, out dummy, preserveWhitespace);
		}
		public static XmlDocument LoadXmlAssetDoc(string filename, out byte[] hash, bool preserveWhitespace = false)
		{
			// The hash covers the raw bytes before parsing, so it is set even when parsing fails
			// and null is returned.
			using (Stream assetStream = GetAssetLoadStream(filename, out hash))
			{
				if (assetStream == null)
					return null;

				var doc = new XmlDocument();

				try
				{
					// Any parse exception is caught and logged with the file name, and the method
					// returns null instead of throwing.
					doc.Load(assetStream);
				}
				catch (Exception e)
				{
					Error("Failed to load/parse: " + filename + " -- " + e.ToString());
					return null;
				}
				return doc;
			}
		}

		public static XmlElement LoadXmlAsset(string filename, bool preserveWhitespace = false)
		{
			byte[] dummy;
			return LoadXmlAsset(filename, out dummy, preserveWhitespace);
		}
		public static XmlElement LoadXmlAsset(string filename, out byte[] hash, bool preserveWhitespace = false)
		{
			// Returns the root element, or null, with a logged error, when the file can't be
			// loaded or parsed or has no root.
			XmlDocument doc = LoadXmlAssetDoc(filename, out hash);
			if (doc == null)
				return null;
			var element = doc.DocumentElement;
			if (element == null)
			{
				Error("Failed to load/parse: " + filename);
				return null;
			}
			return element;
		}

		public static void LoadVersion()
		{
			// Reset first, so EffectiveBuildNumber reports the core build unless something sets a
			// router build later.
			RouterBuildNumber = -1;

			var buildText = LoadTextAsset("BuildNumber.txt") ?? "";
			buildText = buildText.Trim();

			// The core build is the last six decimal digits of the full build, so 12345678 gives
			// 345678. A missing or non-numeric file sets both numbers to -1.
			if (int.TryParse(buildText, out mBuildNumber))
				mCoreBuildNumber = mBuildNumber % 1000000;
			else
			{
				mBuildNumber = -1;
				mCoreBuildNumber = -1;
			}

			string versionText = LoadTextAsset("VersionNumber.txt");
			if (versionText != null)
			{
				versionText = versionText.Trim();
				if (versionText.Length > 0)
					VersionNumberString = versionText;
			}

			mMajorVersionNumber = -1;
			mMinorVersionNumber = -1;
			if (!string.IsNullOrEmpty(VersionNumberString))
			{
				// For "1.4.2" the first two parts give major 1 and minor 4, and with fewer than
				// two parts both stay -1. int.TryParse writes 0 on failure, so "x.4" gives major 0
				// and minor -1, and "1.x" gives major 1 and minor 0.
				string[] split = VersionNumberString.Split('.');
				if (split.Length >= 2 && int.TryParse(split[0], out mMajorVersionNumber))
					int.TryParse(split[1], out mMinorVersionNumber);
			}

			string branchText = LoadTextAsset("Branch.txt");
			if (branchText != null)
			{
				branchText = branchText.Trim();
				if (branchText.Length > 0)
					Branch = branchText;
			}
		}

		public static bool DoesSimAssetExist(string name)
		{
			// With quiet false, a missing asset also logs an error; the opened stream is only
			// disposed, never read.
			using (Stream assetStream = GetAssetLoadStream(name, false))
			{
				if (assetStream == null)
					return false;
			}
			return true;
		}

		public static bool DoesSimMapExist(string mapName)
		{
			return DoesSimAssetExist(GetMapFileName(mapName));
		}
		public static string GetMapFileName(string mapName)
		{
			// For mapName "Forest" this gives "Maps/Forest.xml".
			return "Maps/" + mapName + ".xml";
		}

		public static void SaveDataFiles(FSavegameWriter writer)
		{
			// Every header is written before any contents, which lets LoadDataFiles read all
			// headers first and then skip the contents block as a whole.
			writer.BeginChunk("DataFiles");
			foreach (var dfm in mDataFileManagers)
			{
				var dataFileList = dfm.GetDataFilesFunc();
				dataFileList.SaveHeader(writer);
			}
			foreach (var dfm in mDataFileManagers)
			{
				var dataFileList = dfm.GetDataFilesFunc();
				dataFileList.SaveContents(writer);
			}
			writer.EndChunk("DataFiles");
		}
		public static void LoadDataFiles(FSavegameReader reader)
		{
			reader.BeginChunk("DataFiles");
			bool allCanonical = true;
			foreach (var dfm in mDataFileManagers)
			{
				var dataFileList = dfm.GetDataFilesFunc();
				// If any header read returns false, the method switches to a full reload. When all
				// return true, the saved contents are skipped and the data now in memory is kept.
				if (!dataFileList.LoadHeader(reader))
					allCanonical = false;
			}
			if (allCanonical)
			{
				// This path ends the chunk by skipping the rest of it instead of calling EndChunk.
				reader.SkipRestOfChunk("DataFiles");
				return;
			}

			foreach (var dfm in mDataFileManagers)
			{
				// Each manager is cleared right before its contents are read, in the same
				// registration order SaveDataFiles wrote them.
				dfm.ClearFunc();
				var dataFileList = dfm.GetDataFilesFunc();
				dataFileList.LoadContents(reader);
			}
			reader.EndChunk("DataFiles");
		}
		public static bool IsDataCanonical()
		{
			foreach (var dfm in mDataFileManagers)
			{
				var dataFileList = dfm.GetDataFilesFunc();
				if (!dataFileList.IsCanonical())
					return false;
			}
			return true;
		}
		/// <summary>
		/// Does nothing while every list reports canonical, unless force is set; otherwise each
		/// manager is cleared and its list is told to revert.
		/// </summary>
		public static void RevertToCanonicalData(bool force = false)
		{
			if (IsDataCanonical() && !force)
				return;

			foreach (var dfm in mDataFileManagers)
			{
				var dataFileList = dfm.GetDataFilesFunc();
				dfm.ClearFunc();
				dataFileList.RevertToCanonical();
			}
		}
	}
}
