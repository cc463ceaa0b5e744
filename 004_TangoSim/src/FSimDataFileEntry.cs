/*
 * One data file's name, hash and optional text contents. Only the name and hash form its savegame
 * header.
 */
using BXPCoreUtil;

namespace TangoSim
{
	public class FSimDataFileEntry
	{
		public string Filename { get; set; }
		public string DataContents { get; set; }
		public byte[] Hash { get; set; }

		public FSimDataFileEntry() { }
		public FSimDataFileEntry(string filename, byte[] hash, string dataContents)
		{
			Filename = filename;
			Hash = hash;
			DataContents = dataContents;
		}

		public void SaveHeader(FSavegameWriter writer)
		{
			writer.Write(Filename);
			writer.Write(Hash, true);
		}
		/// <summary>
		/// Reads back the two fields in the order SaveHeader writes them.
		/// </summary>
		public void LoadHeader(FSavegameReader reader)
		{
			Filename = reader.ReadString();
			Hash = reader.ReadByteArray();
		}
	}
}
