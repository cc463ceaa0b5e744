using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// CRC-32 (IEEE 802.3 polynomial) over the bytes given to Update.
/// </summary>
public class FCRC32
{
	static readonly uint[] sTable = BuildTable();
	uint mCrc = 0xFFFFFFFFu;

	static uint[] BuildTable()
	{
		var table = new uint[256];
		for (uint i = 0; i < 256; ++i)
		{
			uint c = i;
			for (int k = 0; k < 8; ++k)
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			table[i] = c;
		}
		return table;
	}

	public void Update(byte[] bytes, int offset, long count)
	{
		for (long i = 0; i < count; ++i)
			mCrc = sTable[(mCrc ^ bytes[offset + i]) & 0xFF] ^ (mCrc >> 8);
	}

	public uint GetDigest()
	{
		return mCrc ^ 0xFFFFFFFFu;
	}
}

/// <summary>
/// A read-only stream that reads its streams one after another. lengths[i], when given, limits
/// how much of stream i is read; streams without one are read to their end.
/// </summary>
public class CombinationStream : Stream
{
	readonly Stream[] mStreams;
	readonly int[] mLengths;
	int mIndex;
	long mReadFromCurrent;
	long mPosition;

	public CombinationStream(Stream[] streams, int[] lengths)
	{
		mStreams = streams;
		mLengths = lengths ?? new int[0];
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		while (mIndex < mStreams.Length)
		{
			long want = count;
			if (mIndex < mLengths.Length)
				want = Math.Min(want, mLengths[mIndex] - mReadFromCurrent);
			int n = want > 0 ? mStreams[mIndex].Read(buffer, offset, (int)want) : 0;
			if (n > 0)
			{
				mReadFromCurrent += n;
				mPosition += n;
				return n;
			}
			mIndex++;
			mReadFromCurrent = 0;
		}
		return 0;
	}

	public override bool CanRead { get { return true; } }
	public override bool CanSeek { get { return false; } }
	public override bool CanWrite { get { return false; } }
	public override long Length { get { throw new NotSupportedException(); } }
	public override long Position { get { return mPosition; } set { throw new NotSupportedException(); } }
	public override void Flush() { }
	public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
	public override void SetLength(long value) { throw new NotSupportedException(); }
	public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
}
