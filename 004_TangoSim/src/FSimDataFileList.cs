/*
 * Tracks the XML data files behind some data set, keyed by hash, and feeds their parsed roots to a
 * loading callback. Canonical files are loaded once and recorded; the current list starts out as
 * the same entry objects. A savegame writes a header of names and hashes, then each file's text.
 * Loading reads the header, swaps in the saved entries if their hashes differ, then reads,
 * verifies and parses each text. IsCanonical tells whether the current data still matches the
 * recorded files.
 */
using System;
using System.Collections.Generic;

using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
	public class FSimDataFileList
	{
		/// <summary>
		/// Caller's parser for one XML root; returning false marks that file as failed to load.
		/// </summary>
		protected Func<XmlElement, bool> mLoadXmlFunc;
		protected string mLoggingName = "FSimDataFileList";

		/// <summary>
		/// Files added through AddCanonicalFile, in the order they were added.
		/// </summary>
		protected List<FSimDataFileEntry> mCanonicalFileEntries = new List<FSimDataFileEntry>();
		/// <summary>
		/// Entries the loaded data currently matches. LoadHeader replaces this list with savegame
		/// entries when their hashes differ.
		/// </summary>
		protected List<FSimDataFileEntry> mCurrentFileEntries = new List<FSimDataFileEntry>();
		
		

		public FSimDataFileList(string loggingName, Func<XmlElement, bool> loadXmlFunc)
		{
			mLoggingName = loggingName;
			mLoadXmlFunc = loadXmlFunc;
		}

		#region Canonical Files

		/// <summary>
		/// Loads a file and records it's name and hash, for purposes of detecting changed files.
		/// </summary>
		public bool AddCanonicalFile(string filename)
		{
			byte[] hash;
			if (!LoadCanonicalFile(filename, out hash))
				return false;

			// Contents stay null, which tells SaveContents to reread the file text from its asset.
			var entry = new FSimDataFileEntry(filename, hash, null);
			mCanonicalFileEntries.Add(entry);
			mCurrentFileEntries.Add(entry);
			
			return true;
		}

		protected bool LoadCanonicalFile(string filename, out byte[] hash)
		{
			var root = FSim.LoadXmlAsset(filename, out hash);
			if (root == null)
			{
				FSim.Error(mLoggingName + ": Error, could not load '" + filename + "' as XML asset.");
				return false;
			}
			if (!mLoadXmlFunc(root))
			{
				FSim.Error(mLoggingName + ": Error, LoadXML failed.");
				return false;
			}

			FSim.LogFile(mLoggingName + ": added canonical file '" + filename + "' with a hash of " + FCoreUtil.SHA1HashToString(hash) + ".");
			return true;
		}
		public bool IsCanonical()
		{
			// Hashes are compared by position, so the same files in a different order count as not
			// canonical.
			return CompareEntryListHashes(mCurrentFileEntries, mCanonicalFileEntries);
		}
		/// <summary>
		/// Reloads all the canonical files.
		/// </summary>
		public bool RevertToCanonical()
		{
			// If any reload fails, false is returned and the current list holds only the entries
			// reloaded before it.
			mCurrentFileEntries.Clear();
			foreach (var original in mCanonicalFileEntries)
			{
				byte[] hash;
				if (!LoadCanonicalFile(original.Filename, out hash))
					return false;
				if (!FCoreUtil.CompareByteArrays(hash, original.Hash))
				{
					FSim.Warning(mLoggingName + ": Reloaded canonical file '" + original.Filename + "' has changed!");
					// The new hash replaces the one on the shared canonical entry, so the changed
					// file becomes the new canonical version.
					original.Hash = hash;
				}
				mCurrentFileEntries.Add(original);
			}
			return true;
		}

		#endregion

		#region Headers

		/// <summary>
		/// Only counts and hashes by position are compared, not filenames: lists [a, b] and [b, a]
		/// with different hashes give false.
		/// </summary>
		public static bool CompareEntryListHashes(List<FSimDataFileEntry> list1, List<FSimDataFileEntry> list2)
		{
			if (list1.Count != list2.Count)
				return false;
			for (int i = 0; i < list1.Count; i++)
			{
				if (!FCoreUtil.CompareByteArrays(list1[i].Hash, list2[i].Hash))
					return false;
			}
			return true;
		}

		public void SaveHeader(FSavegameWriter writer)
		{
			// The count comes first so LoadHeader knows how many entries to read.
			writer.Write(mCurrentFileEntries.Count);
			foreach (var entry in mCurrentFileEntries)
				entry.SaveHeader(writer);
		}
		public bool LoadHeader(FSavegameReader reader)
		{
			var newEntries = new List<FSimDataFileEntry>();

			var fileCount = reader.ReadInt();
			for (var i = 0; i < fileCount; ++i)
			{
				var entry = new FSimDataFileEntry();
				entry.LoadHeader(reader);
				newEntries.Add(entry);
			}

			// On a match the existing entries are kept. Otherwise the saved entries, with null
			// contents, become current, and LoadContents fills them in.
			var hashesMatch = CompareEntryListHashes(newEntries, mCurrentFileEntries);
			if (!hashesMatch)
				mCurrentFileEntries = newEntries;
			return hashesMatch;
		}
				
		public void SaveContents(FSavegameWriter writer)
		{
			foreach (var entry in mCurrentFileEntries)
			{
				var contents = entry.DataContents;
				// A null entry came from a canonical file, so its text is reread. If its hash
				// differs from the recorded one, saving stops with an exception.
				if (contents == null)
				{
					byte[] hash;
					contents = FSim.LoadTextAsset(entry.Filename, out hash);
					if (!FCoreUtil.CompareByteArrays(hash, entry.Hash))
					{
						FSim.Error(mLoggingName + ": Error, canonical file '" + entry.Filename + "' has changed since it was loaded.");
						throw new InvalidOperationException(mLoggingName + ": canonical file '" + entry.Filename + "' has changed since it was loaded.");
					}
				}
				writer.Write(contents);
				
			}
		}
		public void LoadContents(FSavegameReader reader)
		{
			// Reads one string per current entry, so it must follow LoadHeader on the same stream
			// that SaveHeader then SaveContents wrote.
			foreach (var entry in mCurrentFileEntries)
			{
				entry.DataContents = reader.ReadString();

				// The text is hash-checked before parsing, so mismatched data throws before the
				// callback sees it.
				byte[] xmlHash = FCoreUtil.SHA1Hash(entry.DataContents);
				if (!FCoreUtil.CompareByteArrays(xmlHash, entry.Hash))
				{
					FSim.Error(mLoggingName + ": Error, hash mismatch for savegame version of " + entry.Filename);
					throw new FSavegameLoadException();
				}

				var xmlRoot = FCoreUtil.LoadXmlString(entry.DataContents);
				if (xmlRoot == null)
				{
					FSim.Error(mLoggingName + ": Error, xml did not parse for savegame version of " + entry.Filename);
					throw new FSavegameLoadException();
				}
				// The callback is applied per file in list order; the first failure throws
				// FSavegameLoadException.
				if (!mLoadXmlFunc(xmlRoot))
				{
					FSim.Error(mLoggingName + ": Error, LoadXML failed for savegame version of " + entry.Filename);
					throw new FSavegameLoadException();
				}
			}
		}

		#endregion
	}
}
