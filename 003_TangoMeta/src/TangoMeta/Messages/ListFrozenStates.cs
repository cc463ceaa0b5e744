/*
 * Defines the request and reply for listing frozen states. ListFrozenStates (LFS) carries only a
 * version word, and ListFrozenStatesResult (LFSR) answers with a list of FrozenStateEntry records.
 * Each entry serializes itself through IBinReadWrite with its own version word, so the reply's
 * list is written and read with the generic binary-object list calls. None of the three checks the
 * version it reads; each stores it and reads the current layout.
 */
using System;
using System.Collections.Generic;

using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class ListFrozenStates : BaseMessage {
		private const uint	cCurrentBinaryVersion = 0;
		public  const string MessageName = "LFS";

		/// <summary>
		/// The request body is only this version; nothing else is read or written.
		/// </summary>
		public uint BinaryVersion;

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			BinaryVersion = reader.ReadUInt();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
		}
	}

	/// <summary>
	/// One summary row: ID, creation time, nullable comment, two lengths and two build numbers, in
	/// that fixed wire order.
	/// </summary>
	public class FrozenStateEntry : IBinReadWrite
	{
		const uint cCurrentBinaryVersion = 0;

		public string ID { get; set; }
		/// <summary>
		/// Kept from the read; BinWrite writes cCurrentBinaryVersion instead.
		/// </summary>
		public uint BinaryVersion;
		public DateTime CreatedOn;
		public string Comment;
		public int MetaBinaryLength;
		public int StatsJsonLength;
		public int AccountBuildNumber;
		public int ServerBuildNumber;
		
		public bool BinRead(FBinReader reader)
		{
			BinaryVersion = reader.ReadUInt();

			ID = reader.ReadString();
			CreatedOn = reader.ReadDateTime();
			Comment = reader.ReadNullableString();
			MetaBinaryLength = reader.ReadInt();
			StatsJsonLength = reader.ReadInt();
			AccountBuildNumber = reader.ReadInt();
			ServerBuildNumber = reader.ReadInt();

			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);

			writer.Write(ID);
			writer.Write(CreatedOn);
			writer.WriteNullableString(Comment);
			writer.Write(MetaBinaryLength);
			writer.Write(StatsJsonLength);
			writer.Write(AccountBuildNumber);
			writer.Write(ServerBuildNumber);
		}
	}

    public class ListFrozenStatesResult : BaseMessage
    {
        const uint cCurrentBinaryVersion = 0;
        public const string MessageName = "LFSR";

        public uint BinaryVersion;
        public List<FrozenStateEntry> FrozenStates;

        public override string GetMessageName()
        {
            return MessageName;
        }

        /// <summary>
        /// Starts with an empty list so a reply built without entries still writes an empty list;
        /// ChildBinRead replaces it.
        /// </summary>
        public ListFrozenStatesResult() : base()
        {
            FrozenStates = new List<FrozenStateEntry>();
        }

        public override bool ChildBinRead(FBinReader reader)
        {
            BinaryVersion = reader.ReadUInt();

            FrozenStates = reader.ReadBinaryObjectList<FrozenStateEntry>();

            return true;
        }

        public override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);

            writer.WriteBinaryObjectList(FrozenStates);
        }
    }
}
