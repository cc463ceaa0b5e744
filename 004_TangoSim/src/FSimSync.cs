/*
 * Records every named value the simulation logs during a step into a per-step binary buffer. It
 * then hashes that buffer plus the entry names into a CRC32 so steps can be compared. FSimSync
 * owns a dictionary of FSimSyncStep objects keyed by step number, plus a current step that its Log
 * overloads append to; EndStep seals the current step and makes the next number current. Sealing
 * swaps the step's writer for a reader, so each FSimSyncEntry can seek to its recorded offset to
 * print its value, and the step can be written to or read back from a recorded game. StepComplete
 * trims old steps so only a short window is kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using TangoSim;

namespace TangoSim
{
	public class FSimSyncHash : ISaveRef
	{
		public uint Crc32;

		public FSimSyncHash(uint crc32)
		{
			Crc32 = crc32;
		}

		/// <summary>
		/// Two null references compare equal and a single null compares unequal; otherwise only the
		/// CRC values matter.
		/// </summary>
		public static bool operator ==(FSimSyncHash x, FSimSyncHash y)
		{
			if (object.ReferenceEquals(x, y))
			{
				return true;
			}

			if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
			{
				return false;
			}

			return x.Crc32 == y.Crc32;
		}

		public static bool operator !=(FSimSyncHash x, FSimSyncHash y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			// Equals delegates to the operator, so Equals and GetHashCode both depend on Crc32
			// alone.
			return obj is FSimSyncHash && (FSimSyncHash)obj == this;
		}

		public override int GetHashCode()
		{
			return Crc32.GetHashCode();
		}

		public override string ToString()
		{
			// X8 gives eight uppercase hex digits with leading zeros, so 255 prints as 000000FF.
			return Crc32.ToString("X8");
		}

		public void NetWrite(FBinWriter writer)
		{
			writer.Write(Crc32);
		}

		public void NetRead(FBinReader reader)
		{
			Crc32 = reader.ReadUInt();
		}

		public static FSimSyncHash CreateFromNet(FBinReader reader)
		{
			// The zero is only a placeholder until NetRead overwrites it on the next line.
			FSimSyncHash hash = new FSimSyncHash(0);
			hash.NetRead(reader);
			return hash;
		}

		public byte[] ToBytes()
		{
			FBinWriter writer = new FBinWriter();
			writer.Write(Crc32);
			// The cast relies on FBinWriter's default stream being a MemoryStream, which EndStep
			// relies on as well.
			return ((MemoryStream)writer.Stream).ToArray();
		}

		public static FSimSyncHash FromBytes(byte[] bytes)
		{
			FBinReader reader = new FBinReader(bytes);
			uint c32 = reader.ReadUInt();
			return new FSimSyncHash(c32);
		}

		public void SaveInternal(FSavegameWriter writer)
		{
			// Savegames store the hash in the same raw uint form used for the network.
			NetWrite(writer.BinWriter);
		}

		public void LoadInternal(FSavegameReader reader)
		{
			NetRead(reader);
		}
	}

	public class FSimSyncEntry
	{
		public string Name;
		/// <summary>
		/// Byte position of this entry's value inside the step's value stream, or -1 for name-only
		/// entries.
		/// </summary>
		public long DataOffset;

		public enum DataTypes
		{
			None,
			Int,
			Long,
			Fix64,
			FixVector3,
			FixQuaternion,
			FPoint2,
			String,
			Bool,
		}
		
		public DataTypes DataType;
		public static int foo = 0;

		public FSimSyncEntry()
		{
		}

		public FSimSyncEntry(string name, DataTypes dataType, long dataOffset, int stackSkip)
		{
			Name = name;
			DataOffset = dataOffset;
			DataType = dataType;
		}

		/// <summary>
		/// Usable only once the step has a reader, that is after EndStep or after loading from a
		/// recorded game. The method seeks to DataOffset first, so entries can be read in any
		/// order.
		/// </summary>
		public string GetDataString(FSimSyncStep step)
		{
			step.Reader.Position = DataOffset;

			switch(DataType)
			{
				case DataTypes.Int:
				{
					int v = step.Reader.ReadInt();
					
					return(v.ToString());
				}

				case DataTypes.Long:
				{
					long v = step.Reader.ReadLong();

					return(v.ToString());
				}

				case DataTypes.Fix64:
				{
					Fix64 v = step.Reader.ReadFix64();
					
					return(v.ToString("G"));
				}

				case DataTypes.FixVector3:
				{
					FixVector3 v = step.Reader.ReadFixVector3();
					
					return(v.ToString("G"));
				}

				case DataTypes.FixQuaternion:
				{
					FixQuaternion v = step.Reader.ReadFixQuaternion();

					return(v.ToString("G"));
				}

				case DataTypes.FPoint2:
				{
					FPoint2 v = step.Reader.ReadFPoint2();
					
					return(v.ToString());
				}
				
				case DataTypes.String:
				{
					string v = step.Reader.ReadString();
					
					return(v);
				}
				
				case DataTypes.Bool:
				{
					bool v = step.Reader.ReadBool();
					
					return(v.ToString());
				}
				
				default:
				{
					return("UNKNOWN TYPE");
				}
			}
		}

		public void Output(FSimSyncStep step, StreamWriter log)
		{
			string line = Name;

			// Name-only entries carry no bytes, so no read happens and their -1 offset is never
			// used.
			if(DataType != DataTypes.None)
			{
				line += ": " + GetDataString(step);
			}

			log.WriteLine(line);
		}

		/// <summary>
		/// FSimSyncEntry.RecordGameWrite: Writes any information to be recorded to the savegame.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void RecordGameWrite(FBinWriter writer)
		{
			writer.Write(Name);
			writer.Write((int)DataOffset);	// Just gonna assume no checksum takes over 2GB of data...
			writer.Write((int)DataType);
		}

		/// <summary>
		/// FSimSyncEntry.RecordGameRead: Reads any information to be recorded from the savegame.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void RecordGameRead(FBinReader reader)
		{
			// Fields are read back in the order RecordGameWrite writes them: name, offset, type.
			Name = reader.ReadString();
			DataOffset = reader.ReadInt();
			DataType = (DataTypes)reader.ReadInt();
		}
	}
	
	public class FSimSyncStep
	{
		protected int mStepNumber;
		protected FBinReader mReader;
		/// <summary>
		/// A new step starts as PendingUnsent; StepComplete moves it to Pending.
		/// </summary>
		protected Statuses mStatus = Statuses.PendingUnsent;

		public enum Statuses
		{
			PendingUnsent,	// Have not sent this one to the desync.
			Pending,	// Have not compared this one yet.
			InSync,		// We have compared it, and it is in sync!
			OutOfSync,		// We have compared it, and it is OUT of sync! GULP!
		}

		public int StepNumber
		{
			get
			{
				return(mStepNumber);
			}
		}

		public FSimSyncHash LocalHash
		{
			get; protected set;
		}

		public FBinWriter Writer
		{
			get
			{
				return(mWriter);
			}
		}

		public FBinReader Reader
		{
			get
			{
				return(mReader);
			}
		}

		public Statuses Status
		{
			get
			{
				return(mStatus);
			}

			set
			{
				mStatus = value;
			}
		}

		protected List<FSimSyncEntry> mSyncEntries = new List<FSimSyncEntry>();
		protected FBinWriter mWriter = new FBinWriter();

		public FSimSyncStep()
		{
		}

		public FSimSyncStep(int stepNumber)
		{
			mStepNumber = stepNumber;
		}

		/// <summary>
		/// Seals the step by dropping the writer, so no further values can be logged into it. The
		/// reader wraps the same stream, so the offsets recorded while logging stay valid.
		/// </summary>
		public FSimSyncHash EndStep(FSimSyncHash compareToHash)
		{
			// Change the writer to the reader:
			mReader = new FBinReader(mWriter.Stream);
			mWriter = null;
			mReader.Stream.Position = 0;

			// Calculate the hash:
			MemoryStream memoryStream = (MemoryStream)mReader.Stream;
			FCRC32 crc32 = new FCRC32();
			// GetBuffer returns the whole internal array, which can be longer than the data
			// written, so only Length bytes are hashed.
			crc32.Update(memoryStream.GetBuffer(), 0, memoryStream.Length);

			// Names are hashed after the values. The same values logged under different names, or
			// extra name-only entries, therefore change the hash.
			for (int entry = 0; entry < mSyncEntries.Count; entry++)
			{
				byte[] nameAsBytes = System.Text.Encoding.UTF8.GetBytes(mSyncEntries[entry].Name);
				crc32.Update(nameAsBytes, 0, nameAsBytes.Length);
			}

			LocalHash = new FSimSyncHash(crc32.GetDigest());

			// A null compareToHash skips the check. A mismatch is only reported, and the local
			// hash is returned either way.
			if (compareToHash != null)
			{
				if(LocalHash != compareToHash)
				{
					FCoreUtil.Error("LocalHash of " + LocalHash + " does not match: " + compareToHash);
				}
			}

			return(LocalHash);
		}

		public void Log(string name, int x, int stackSkip)
		{
			// The offset is taken before the write, so it points at the first byte of this value:
			// if earlier values filled 12 bytes, this entry records 12.
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.Int, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, long x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.Long, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, Fix64 x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.Fix64, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, FixVector3 x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.FixVector3, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, FixQuaternion x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.FixQuaternion, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, FPoint2 x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.FPoint2, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, string x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.String, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		public void Log(string name, bool x, int stackSkip)
		{
			long dataOffset = mWriter.Position;
			mWriter.Write(x);
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.Bool, dataOffset, stackSkip);

			mSyncEntries.Add(entry);
		}

		/// <summary>
		/// A name-only marker writes nothing to the value stream, so only its name reaches the
		/// hash.
		/// </summary>
		public void Log(string name, int stackSkip)
		{
			stackSkip++;

			FSimSyncEntry entry = new FSimSyncEntry(name, FSimSyncEntry.DataTypes.None, -1, stackSkip);

			mSyncEntries.Add(entry);
		}

		/// <summary>
		/// FSimSyncStep.Output: Writes the contents of this sync step to the specified log stream.
		/// </summary>
		/// <param name="log">The log.</param>
		public void Output(StreamWriter log)
		{
			// Entry values are read back through Reader, so this is meant for a step that has been
			// ended or loaded.
			log.WriteLine("**** SYNC FOR STEP: " + StepNumber + "  hash: " + LocalHash + " ****");

			for (int entry = 0; entry < mSyncEntries.Count; entry++)
			{
				FSimSyncEntry s = mSyncEntries[entry];

				s.Output(this, log);
			}
		}

		/// <summary>
		/// FSimSyncStep.RecordGameWrite: Writes any information to be recorded to the savegame.
		/// </summary>
		/// <param name="outputWriter">The writer to use.</param>
		public void RecordGameWrite(FBinWriter outputWriter, FSavegameCompressionMode compressionMode)
		{
			if(mReader == null)
			{
				// Step has not been ended yet, so just bail.
				return;
			}

			FBinWriter writer = new FBinWriter();
			MemoryStream writerStream = (MemoryStream)writer.Stream;

			// Header order is step number, hash, entry count, the entries, then the value length
			// as a long. The newer branch of RecordGameRead reads in exactly this order.
			writer.Write(StepNumber);
			LocalHash.NetWrite(writer);

			writer.Write(mSyncEntries.Count);
			for(int entry = 0; entry < mSyncEntries.Count; entry++)
			{
				mSyncEntries[entry].RecordGameWrite(writer);
			}

			MemoryStream readerStream = (MemoryStream)mReader.Stream;

			writer.Write(readerStream.Length);

			readerStream.Position = 0;
			writerStream.Position = 0;

			// The header stream and the value stream are joined so both are compressed as one
			// block. Both positions are reset to 0 first, so each is read from its start.
			CombinationStream finalStream = new CombinationStream(new Stream[]{ writerStream, readerStream }, new int[0]);
			outputWriter.CompressAndWrite(finalStream, compressionMode);
		}

		/// <summary>
		/// FSimSyncStep.RecordGameRead: Reads any information to be recorded from the savegame.
		/// </summary>
		/// <param name="inputReader">The reader to use.</param>
		public void RecordGameRead(FBinReader inputReader, FSimWorld simWorld, FSavegameCompressionMode compressionMode)
		{
			// Playback versions below 2 use an uncompressed layout, with an int length and the
			// value bytes placed before the entries. Newer versions decompress one block laid out
			// as RecordGameWrite produces.
			if(simWorld.RecordGamePlaybackVersion < 2)
			{
				mStepNumber = inputReader.ReadInt();
				LocalHash = FSimSyncHash.CreateFromNet(inputReader);
				int readerStreamLength = inputReader.ReadInt();

				byte[] readerStreamRaw = new byte[readerStreamLength];

				for(int readIndex = 0; readIndex < readerStreamLength; readIndex++)
				{
					readerStreamRaw[readIndex] = inputReader.ReadByte();
				}

				mReader = new FBinReader(readerStreamRaw);

				int syncDataCount = inputReader.ReadInt();

				for(int syncData = 0; syncData < syncDataCount; syncData++)
				{
					FSimSyncEntry syncEntry = new FSimSyncEntry();
					syncEntry.RecordGameRead(inputReader);

					mSyncEntries.Add(syncEntry);
				}
			}
			else
			{
				MemoryStream buffer = new MemoryStream();
				inputReader.UncompressAndRead(buffer, compressionMode);
				FBinReader reader = new FBinReader(buffer);

				mStepNumber = reader.ReadInt();
				LocalHash = FSimSyncHash.CreateFromNet(reader);

				int syncDataCount = reader.ReadInt();

				for(int syncData = 0; syncData < syncDataCount; syncData++)
				{
					FSimSyncEntry syncEntry = new FSimSyncEntry();
					syncEntry.RecordGameRead(reader);

					mSyncEntries.Add(syncEntry);
				}

				long readerStreamLength = reader.ReadLong();

				byte[] readerStreamRaw = new byte[readerStreamLength];

				for(int readIndex = 0; readIndex < readerStreamLength; readIndex++)
				{
					readerStreamRaw[readIndex] = reader.ReadByte();
				}

				// A loaded step gets a reader just as an ended step does, so Output and
				// GetDataString work on it.
				mReader = new FBinReader(readerStreamRaw);
			}
		}
	}

	/// <summary>
	/// FSimSync: Provides desync logging and checking.
	/// </summary>
	public class FSimSync
	{
		/// <summary>
		/// Receives every Log call. The constructor, StartStep and EndStep each assign it from
		/// GetOrCreateSyncStep.
		/// </summary>
		protected FSimSyncStep mCurrentStep;
		protected bool mOutOfSync = false;

		public bool OutOfSync
		{
			get
			{
				return(mOutOfSync);
			}
		}

		public FSimWorld SimWorld
		{
			get; protected set;
		}

		/// <summary>
		/// With the Conditional attribute, calls to DebugLog are dropped entirely unless
		/// DEBUGLOG_SYNC is defined where they are compiled.
		/// </summary>
		[Conditional("DEBUGLOG_SYNC")]
		public static void DebugLog(string text)
		{
			FCoreUtil.Log(text);
		}
		
		protected Dictionary<int, FSimSyncStep> mSteps = new Dictionary<int, FSimSyncStep>();

		public FSimSync(FSimWorld simWorld)
		{
			SimWorld = simWorld;

			// Step 0 exists from the start, so values logged before the first StartStep still have
			// a step to go into.
			mCurrentStep = GetOrCreateSyncStep(0);
		}

		protected FSimSyncStep GetOrCreateSyncStep(int stepNumber)
		{
			FSimSyncStep step = mSteps.Get(stepNumber);

			// A missing step is created and stored, so repeated calls for one number return the
			// same object along with its logged entries.
			if(step == null)
			{
				step = new FSimSyncStep(stepNumber);
				mSteps[stepNumber] = step;
			}

			return(step);
		}

		public void StartStep(int stepNumber)
		{
			mCurrentStep = GetOrCreateSyncStep(stepNumber);
			
			// The step number is logged as an entry, so it becomes part of the step's hash.
			Log("Sync StartStep", stepNumber);
		}

		public FSimSyncStep EndStep(int stepNumber, FSimSyncHash compareToHash)
		{
			// Ends whichever step is current, not the one named by stepNumber; stepNumber only
			// picks the next step. For example, EndStep(7, h) seals the current step and makes
			// step 8 current.
			FSimSyncStep syncStep = mCurrentStep;
			
			syncStep.EndStep(compareToHash);

			mCurrentStep = GetOrCreateSyncStep(stepNumber + 1);
			
			return(syncStep);
		}

		public void StepComplete(int stepNumber)
		{
			FSimSyncStep syncStep = mSteps.Get(stepNumber);

			if(syncStep == null)
			{
				FCoreUtil.Error("could not find sync step " + stepNumber + "!");
				return;
			}

			// Only PendingUnsent advances; InSync and OutOfSync are left unchanged.
			if(syncStep.Status == FSimSyncStep.Statuses.PendingUnsent)
			{
				syncStep.Status = FSimSyncStep.Statuses.Pending;
			}

			// Keeps a short window of recent steps: completing step 10 removes step 7. Step 0 is
			// never removed here, because the smallest number removed is 1.
			if (stepNumber > 3)
			{
				RemoveStep(stepNumber - 3);
			}
		}

		protected void RemoveStep(int stepNumber)
		{
			// An error is logged if that step is absent, for example when a step number is
			// completed twice.
			bool removed = mSteps.Remove(stepNumber);
			if(!removed)
			{
				FCoreUtil.Error("Failed to remove sync step for #: " + stepNumber);
				return;
			}
		}


		public bool CurrentStepValid
		{
			get
			{
				// The getter logs an error as a side effect every time it finds no current step.
				if(mCurrentStep == null)
				{
					FCoreUtil.Error("Tried to add sync data with no current step (outside of FWorld.SimStep)");
					return(false);
				}

				return(true);
			}
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, int x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, long x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, Fix64 x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, FixVector3 x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, FixQuaternion x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, FPoint2 x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, string x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name, bool x)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, x, 1);
		}

		/// <summary>
		/// FSimSync.Log: Records a log of a specific value.
		/// </summary>
		public void Log(string name)
		{
			if(!CurrentStepValid)
			{
				return;
			}

			mCurrentStep.Log(name, 1);
		}

		/// <summary>
		/// Returns null both for unknown steps and for steps that have not been ended yet.
		/// </summary>
		public FSimSyncHash GetLocalHashForStep(int stepNumber)
		{
			FSimSyncStep syncStep = mSteps.Get(stepNumber);
			if(syncStep == null)
			{
				return(null);
			}

			return(syncStep.LocalHash);
		}

		public void WriteSyncLog(StreamWriter log, int stepNumber, int previousCount)
		{
			// The range is inclusive: stepNumber 10 with previousCount 2 prints steps 8, 9 and 10.
			// Steps already trimmed by StepComplete are skipped silently.
			for (int step = stepNumber - previousCount; step <= stepNumber; step++)
			{
				FSimSyncStep syncStep = mSteps.Get(step);

				if (syncStep != null)
				{
					syncStep.Output(log);
				}
			}
		}

		public void StepInSync(int stepNumber)
		{
		}
	}

	public class FSimSyncedRandom: FLoggedRandom
	{
		protected FSimSync mSync;

		public FSimSyncedRandom(FSimSync sync, int seed, string name) : base(seed, name)
		{
			mSync = sync;
		}

		protected void WarnLogFloat(string str, float x)
		{
			// The value is converted to Fix64 before logging, so it is recorded and hashed into
			// the current sync step in that fixed-point form.
			mSync.Log(str, (Fix64)x);
		}

		protected void WarnLogDouble(string str, double x)
		{
			mSync.Log(str, (Fix64)x);
		}
	}
}
