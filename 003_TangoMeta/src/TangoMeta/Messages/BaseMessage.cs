/*
 * Defines the wire header and dispatch shared by every message: a base version, the send time and
 * a type hash, then the body each subclass writes in ChildBinWrite. Reading reverses this. BinRead
 * takes the header, asks TypeHashManager to create the subclass matching the hash, restores
 * SendTimeUtc and passes the reader to that subclass's ChildBinRead, which returns false to reject
 * the body. The list helpers write a count and then repeat the full per-message format for each
 * item.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta.Messages {
	public  abstract class BaseMessage {
		abstract public string GetMessageName		();
 		abstract public bool   ChildBinRead			(FBinReader reader);
 		abstract public void   ChildBinWrite		(FBinWriter writer);

		private const uint cCurrentBaseVersion = 0;

		public DateTime SendTimeUtc { get; set; }

		/// <summary>
		/// Defaults the send time to construction time; BinRead overwrites it with the value that
		/// was sent.
		/// </summary>
		public BaseMessage() {
			SendTimeUtc = DateTime.UtcNow;
		}

		public static BaseMessage BinRead(byte[] bytes) {
			return BinRead(new FBinReader(bytes));
		}

		/// <summary>
		/// Reads only the header to learn the concrete type, without creating the message or
		/// reading its body.
		/// </summary>
		public static Type BinReadMessageType(byte[] bytes) {
			FBinReader reader = new FBinReader(bytes);
			reader.ReadUInt();
			reader.ReadDateTime();
			ulong hash = reader.ReadUlong();
			return TypeHashManager.GetTypeForHash(typeof(BaseMessage), hash);
		}

		public static BaseMessage BinRead(FBinReader reader) {
			// The base version is not checked, so any value is accepted.
			reader.ReadUInt();	//	binaryVersion
			DateTime sendTimeUtc = reader.ReadDateTime();
			ulong hash = reader.ReadUlong();
			BaseMessage msg = TypeHashManager.Create<BaseMessage>(hash);
			msg.SendTimeUtc = sendTimeUtc;
			// A rejected body yields null rather than a partly filled message.
			if (!msg.ChildBinRead(reader))
				return null;
			return msg;
		}

		public byte[] ToByteArray() {
			FBinWriter writer = new FBinWriter();
			BinWrite(writer);
			return writer.GetBytes();
		}

		public void BinWrite(FBinWriter writer) {
			writer.Write(cCurrentBaseVersion);

			writer.Write(SendTimeUtc);

			ulong hash = TypeHashManager.GetHashForType(typeof(BaseMessage), this.GetType());
			writer.Write(hash);
			ChildBinWrite(writer);
		}


		/// <summary>
		/// Entries not of type T are dropped, including nulls from rejected bodies, so the result
		/// can be shorter than the count that was written.
		/// </summary>
		public static List<T> BinReadList<T>(FBinReader reader, bool nullForEmpty = false) where T: BaseMessage {
			List<T> tlist = new List<T>();
			List<BaseMessage> baseMsgList = BinReadList(reader);
			for (int i = 0; i < baseMsgList.Count; i++)
				if (baseMsgList[i] is T)
					tlist.Add((T)baseMsgList[i]);
			return tlist;
		}

		public static void BinWriteList<T>(FBinWriter writer, List<T> list) where T: BaseMessage {
			int count = (list == null) ? 0 : list.Count;
			List<BaseMessage> baseMsgList = new List<BaseMessage>(count);
			for (int i = 0; i < count; i++)
				baseMsgList.Add(list[i]);
			BinWriteList(writer, baseMsgList);
		}


		public static List<BaseMessage> BinReadList(FBinReader reader, bool nullForEmpty = false) {
			if (reader == null)
				return null;
			List<BaseMessage> list;
			int count = reader.ReadInt();
			// With nullForEmpty, a zero or negative count gives null; otherwise the result is an
			// empty list. Entries whose bodies were rejected are kept as null items.
			if (count <= 0 && nullForEmpty == true)
				list = null;
			else {
				list = new List<BaseMessage>();
				for (int i = 0; i < count; i++) {
					BaseMessage msg = BinRead(reader);
					list.Add(msg);
				}
			}
			return list;
		}

		public static void BinWriteList(FBinWriter writer, List<BaseMessage> list) {
			if (writer == null)
				return;
			// A null list is written as count 0, which reads back as an empty list or, with
			// nullForEmpty, as null.
			int count = (list == null) ? 0 : list.Count;
			writer.Write(count);
			for (int i = 0; i < count; i++)
				list[i].BinWrite(writer);
		}

		public sealed override string ToString() {
			return GetType().Name + ":" + JsonHelper.SerializeVerbose(this);
		}
	}
}
