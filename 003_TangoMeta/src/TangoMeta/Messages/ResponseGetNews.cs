/*
 * Answers a news request under the name RESPONSE_GET_NEWS with a counted run of FNewsDocument
 * bodies and, from version 1, a password reset URL string. Reading appends each document that
 * parses. A single document whose version is too new aborts the whole read with false. Any
 * exception is logged with the version and the number of documents gathered so far, then rethrown.
 */
using System;
using System.Collections.Generic;
using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class ResponseGetNews: BaseMessage {
		public  const string MessageName = "RESPONSE_GET_NEWS";
		private const uint cCurrentVersion = 1;

		public List<FNewsDocument>	NewsDocuments	{ get; set; }
		public string PasswordResetURL				{ get; set; }

		public ResponseGetNews() {
			NewsDocuments		= new List<FNewsDocument>();
			PasswordResetURL	= string.Empty;
		}

		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// Declared outside the try so the catch can log it; it stays 0 if the first read
			// throws.
			uint version = 0;
            try
            {
                version = reader.ReadUInt();
                if (version > cCurrentVersion)
                {
                    FCore.Warning("ResponseGetNews packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
                    return false;
                }

                int count = reader.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    FNewsDocument news = new FNewsDocument();
                    // Example: with a count of 3 and the second document at a newer version, the
                    // read returns false after one document was added.
                    if (!news.BinRead(reader))
                        return false;
                    NewsDocuments.Add(news);
                }

                // Version 0 replies end after the documents, so PasswordResetURL keeps its
                // empty-string default.
                if (version >= 1)
                {
                    PasswordResetURL = reader.ReadString();
                }
				return true;
            }
            catch(Exception e)
            {
                bool isNDocsNull = (NewsDocuments == null);
                int countNDocs = 0;
                if (NewsDocuments != null)
                {
                    countNDocs = NewsDocuments.Count;
                }
                FCore.Error(String.Format("FResponseGetNews.ChildBinRead threw exception: {0}. Version={1}. NewsDocumentsIsNull={2}. NumNewsDocuments={3}. Rethrowing.",
                    e.Message, version, isNDocsNull, countNDocs));
                throw;
            }
        }

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
			// A null list is written as zero documents.
			int count = 0;
			if (NewsDocuments != null)
			{
				count = NewsDocuments.Count;
			}
			writer.Write(count);
			for (int i = 0; i < count; i++)
				NewsDocuments[i].BinWrite(writer);

			writer.Write(PasswordResetURL);
		}
	}
}
