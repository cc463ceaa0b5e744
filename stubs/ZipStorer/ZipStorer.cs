// Stand-in for the ZipStorer single-file zip library, written over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public class ZipStorer : IDisposable
{
	public enum Compression : ushort
	{
		Store = 0,
		Deflate = 8
	}

	ZipArchive mArchive;

	public static ZipStorer Create(string filename, string comment)
	{
		ZipStorer zip = new ZipStorer();
		zip.mArchive = new ZipArchive(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create);
		if (!string.IsNullOrEmpty(comment)) {
			zip.mArchive.Comment = comment;
		}
		return zip;
	}

	public void AddStream(Compression method, string filenameInZip, Stream source, DateTime modTime, string fileComment)
	{
		ZipArchiveEntry entry = mArchive.CreateEntry(filenameInZip, method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
		entry.LastWriteTime = modTime;
		if (!string.IsNullOrEmpty(fileComment)) {
			entry.Comment = fileComment;
		}
		using (Stream target = entry.Open()) {
			source.CopyTo(target);
		}
	}

	public void Dispose()
	{
		if (mArchive != null) {
			mArchive.Dispose();
			mArchive = null;
		}
	}
}
