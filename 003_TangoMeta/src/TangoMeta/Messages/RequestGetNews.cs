/*
 * Asks for news under the name REQUEST_GET_NEWS. After a version word it sends a client version, a
 * minimum document ID, post type, language, platform and two time bounds. The reader rejects
 * versions above 0 and otherwise takes the fields in the order the writer puts them.
 */
using System;

using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class RequestGetNews : BaseMessage {
		public const string MessageName = "REQUEST_GET_NEWS";
		private const uint cCurrentVersion = 0;

		/// <summary>
		/// Set from the wire on read; the writer always sends cCurrentVersion.
		/// </summary>
		public uint Version { get; set; }
		
		public int			ClientVersion					{ get; set; }
		public int			MinDocumentID					{ get; set; }
		public string		PostType						{ get; set; }
		public string		LanguageID						{ get; set; }
        public string       Platform                        { get; set; }
        public DateTime     CreatedAfter                    { get; set; }
        public DateTime     PublishedAfter                  { get; set; }

        /// <summary>
        /// Gives every field a defined value: -1 for the two numbers, empty strings for the text
        /// and DateTime.MinValue for both times. A request where the caller sets only some fields
        /// therefore still writes no null strings.
        /// </summary>
        public RequestGetNews() {
            ClientVersion   = -1;
            MinDocumentID   = -1;
            PostType        = "";
            LanguageID      = "";
            Platform        = "";
            CreatedAfter    = DateTime.MinValue;
            PublishedAfter  = DateTime.MinValue;
        }

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			Version = reader.ReadUInt();
			if (Version > cCurrentVersion) {
				FCore.Warning("RequestGetNews packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
				return false;
			}

            ClientVersion                       = reader.ReadInt();
            MinDocumentID                       = reader.ReadInt();
			PostType							= reader.ReadString();
			LanguageID							= reader.ReadString();
            Platform                            = reader.ReadString();
            CreatedAfter                        = reader.ReadDateTime();
            PublishedAfter                      = reader.ReadDateTime();

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);

			writer.Write(ClientVersion);
			writer.Write(MinDocumentID);
			writer.Write(PostType);
			writer.Write(LanguageID);
            writer.Write(Platform);
            writer.Write(CreatedAfter);
            writer.Write(PublishedAfter);
		}
	}
}
