/*
 * Serializes values into flat byte arrays and reads them back, for network protocol messages. The
 * caller holds both the array and an offset and passes them by ref. Each Write method first grows
 * the buffer through EnsureArrayIsLargeEnough, which may replace the caller's array with a larger
 * copy. It then copies the value's bytes at offset and advances offset past them; each Read method
 * decodes at offset and advances it by the same amount. Strings, byte arrays and every list carry
 * a 4-byte Int32 length or count prefix, which the list, string and byte-array readers check with
 * EnsureDataIsAvailable before they allocate or loop. No type tags are stored, so values must be
 * read back in exactly the order and types they were written, and BitConverter makes both sides
 * use the host's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    { 
		/// <summary>
		/// Growth step for buffers: GetNewArray starts at this size, and EnsureArrayIsLargeEnough
		/// enlarges arrays by this many bytes at a time.
		/// </summary>
		const Int32 cArrayChunkSize = 128;

		/// <summary>
		/// Returns a fresh zero-filled buffer to pass as data to the Write methods. The number of
		/// bytes actually written is the final offset, not the array length, which is a multiple of
		/// the chunk size.
		/// </summary>
		public static byte[] GetNewArray()
		{
			return new byte[cArrayChunkSize];
		}

		/// <summary>
		/// Writes one raw byte with no prefix. As with every writer, data may come back as a new,
		/// larger array, so the caller must keep using the updated reference.
		/// </summary>
		public static void WriteByte(ref byte[] data, ref Int32 offset, byte value)
        {
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(byte));
            data[offset] = value;
			offset += sizeof(byte);
        }
		public static byte ReadByte(byte[] data, ref Int32 offset)
        {
			// Offset is advanced first and the byte one position back is returned, which is the
			// byte at the original offset. If that index is out of range, the exception is raised
			// after offset has already moved.
			offset += sizeof(byte);
            return data[offset - sizeof(byte)];
        }
		public static void WriteListByte(ref byte[] data, ref Int32 offset, List<byte> values)
        {
			// Layout is a 4-byte count followed by one byte per element, so a list of 3 bytes
			// takes 7 bytes. Room for both parts is reserved in a single call before anything is
			// written.
			Int32 neededLength = values.Count;
			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(neededLength), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (byte value in values)
			{
				data[offset] = value;
				offset++;
			}
		}
		public static List<byte> ReadListByte(byte[] data, ref Int32 offset)
		{
			// Reads the count, then checks that count bytes remain after the prefix. A negative
			// count, or one that runs past the end, throws before the list is created.
			Int32 count = BitConverter.ToInt32(data, offset);
			offset += 4;
			EnsureDataIsAvailable(data, offset, count);
			List<byte> values = new List<byte>();

			// The bounds use offset as it was before the loop; offset is only advanced once all
			// bytes are copied.
			for (Int32 i = offset; i < offset + count; i++)
			{
				values.Add(data[i]);
			}

			offset += count;
			return values;
		}
		public static void WriteByteArray(ref byte[] data, ref Int32 offset, byte[] bytes)
        {
			// Uses the same layout as WriteListByte. For example, a 10-byte array occupies 14
			// bytes, and an empty array writes just a zero length.
			Int32 neededLength = bytes.GetLength(0);

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + sizeof(Int32)); //ensure we have added the length of the array bytes in the header
            Array.Copy(BitConverter.GetBytes(neededLength), 0, data, offset, 4);  //byte array size, defined BEFORE the content

            offset += 4;
            Array.Copy(bytes, 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static byte[] ReadByteArray(byte[] data, ref Int32 offset)
        {
            Int32 byteCountInArray = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Rejects negative lengths and lengths that run past the end of data before
            // allocating, so a corrupt prefix cannot request a huge byte[].
            EnsureDataIsAvailable(data, offset, byteCountInArray);
            byte[] byteArray = new byte[byteCountInArray];
            Array.Copy(data, offset, byteArray, 0, byteCountInArray);
            offset += byteCountInArray;

            return byteArray;
        }
		public static void WriteListByteArray(ref byte[] data, ref Int32 offset,List<byte[]> values)
		{
			// The total is summed first so the buffer grows only once. For arrays of 3 and 5
			// bytes, neededLength is 7 + 9 = 16, plus 4 for the count, giving 20 bytes.
			Int32 neededLength = 0;
			foreach (byte[] value in values)
			{
				neededLength += (value.GetLength(0) + 4);
			}

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);         //Total length + global list count
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (byte[] value in values)
			{
				// neededLength is reused as the current array's length. The buffer was already
				// sized for every element, so the loop does no further growth check.
				neededLength = value.GetLength(0);
				Array.Copy(BitConverter.GetBytes(neededLength), 0, data, offset, 4);  //Length of each Byte arrayu
				offset += 4;

				Array.Copy(value, 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		public static List<byte[]> ReadListByteArray(byte[] data, ref Int32 offset)
		{
			List<byte[]> values = new List<byte[]>();
			Int32 count = BitConverter.ToInt32(data, offset);
			offset += 4;
			// Every element carries at least its own 4-byte length prefix, so count * 4 is a lower
			// bound on what must remain. The Int64 product keeps a huge count from wrapping, and
			// each element's real length is checked again inside the loop.
			EnsureDataIsAvailable(data, offset, (Int64)count * 4);

			for (Int32 i = 0; i < count; i++)
			{
				Int32 byteCountInArray = BitConverter.ToInt32(data, offset);
				offset += 4;
				EnsureDataIsAvailable(data, offset, byteCountInArray);
				byte[] byteArray = new byte[byteCountInArray];
				Array.Copy(data, offset, byteArray, 0, byteCountInArray);
				offset += byteCountInArray;

				values.Add(byteArray);
			}
			return values;
		}
		public static void WriteGuid(ref byte[] data, ref Int32 offset, Guid value)
        {
			// A Guid is stored as its fixed 16-byte ToByteArray form, with no prefix.
			Int32 neededLength = 16;
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(value.ToByteArray(), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Guid ReadGuid(byte[] data, ref Int32 offset)
        {
			Int32 neededLength = 16;
            // The 16 bytes are copied into a separate array because the Guid constructor takes a
            // whole 16-byte array rather than an offset.
            byte[] guidAsByteArray = new byte[neededLength];
			Array.Copy(data, offset, guidAsByteArray, 0, neededLength);
            Guid value = new Guid(guidAsByteArray);
			offset += neededLength;

            return value;
        }
		public static void WriteListGuid(ref byte[] data, ref Int32 offset, List<Guid> values)
		{
			// The layout is a count followed by 16 bytes per Guid. For example, 2 Guids need 4 +
			// 32 = 36 bytes, reserved in one call.
			Int32 neededLength = 16 * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			// neededLength is reset from the list total to the per-Guid size used by the copy
			// loop.
			neededLength = 16;
			foreach (Guid value in values)
			{
				Array.Copy(value.ToByteArray(), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		public static List<Guid> ReadListGuid(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Guid> values = new List<Guid>();
			offset += 4;
			// Checking count * 16 bytes up front keeps every 16-byte copy in the loop inside data.
			EnsureDataIsAvailable(data, offset, (Int64)count * 16);
			Int32 neededLength = 16;

			for (Int32 i = 0; i < count; i++)
			{
				byte[] guidAsByteArray = new byte[neededLength];
				Array.Copy(data, offset, guidAsByteArray, 0, neededLength);
				Guid value = new Guid(guidAsByteArray);
				offset += neededLength;
				values.Add(value);
			}
			return values;
		}
		public static void WriteInt32(ref byte[] data, ref Int32 offset, Int32 value)
        {
			// The fixed-size scalar writers share this pattern: reserve sizeof(T) bytes, copy
			// BitConverter.GetBytes(value), then advance offset. No prefix is written, so the
			// reader must already know the type.
			Int32 neededLength = sizeof(Int32); 
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Int32 ReadInt32(byte[] data, ref Int32 offset)
        {
            // BitConverter throws if fewer than 4 bytes remain, and it does so before offset is
            // changed.
            Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);

            return value;
        }
		public static void WriteListInt32(ref byte[] data, ref Int32 offset, List<Int32> values)
		{
			// The fixed-size list writers share this layout: an Int32 count, then count elements
			// of sizeof(T) each. For example, 5 Int32 values take 4 + 20 = 24 bytes, and an empty
			// list writes only the zero count.
			Int32 neededLength = sizeof(Int32) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			// neededLength switches from the list total to the size of a single element for the
			// copy loop.
			neededLength=sizeof(Int32);
			foreach (Int32 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		public static List<Int32> ReadListInt32(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Int32> values = new List<Int32>();
			offset += 4;
			// The fixed-size list readers validate count * sizeof(T) against the remaining bytes
			// before looping. The product is computed in Int64, so a count near Int32.MaxValue
			// cannot wrap into a small or negative number.
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int32));

			for (Int32 i = 0; i < count; i++)
			{
				Int32 value = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				values.Add(value);
			}
			return values;
		}
		public static void WriteUInt32(ref byte[] data, ref Int32 offset, UInt32 value)
        {
			// This is the unsigned counterpart of WriteInt32, with the same 4-byte layout.
			// ReadUInt32 reinterprets those bytes as unsigned.
			Int32 neededLength = sizeof(UInt32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static UInt32 ReadUInt32(byte[] data, ref Int32 offset)
        {
            UInt32 value = BitConverter.ToUInt32(data, offset);
			offset += sizeof(UInt32);

            return value;
        }
		public static void WriteListUInt32(ref byte[] data, ref Int32 offset, List<UInt32> values)
		{
			Int32 neededLength = sizeof(UInt32) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(UInt32);
			foreach (UInt32 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// Follows the same pattern as ReadListInt32, with a 4-byte element size.
		/// </summary>
		public static List<UInt32> ReadListUInt32(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<UInt32> values = new List<UInt32>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(UInt32));

			for (Int32 i = 0; i < count; i++)
			{
				UInt32 value = BitConverter.ToUInt32(data, offset);
				offset += sizeof(UInt32);
				values.Add(value);
			}
			return values;
		}
		public static void WriteInt16(ref byte[] data, ref Int32 offset, Int16 value)
        {
			// Writes two bytes with no prefix.
			Int32 neededLength = sizeof(Int16);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Int16 ReadInt16(byte[] data, ref Int32 offset)
        {
            Int16 value = BitConverter.ToInt16(data, offset);
			offset += sizeof(Int16);

            return value;
        }
		public static void WriteListInt16(ref byte[] data, ref Int32 offset, List<Int16> values)
		{
			Int32 neededLength = sizeof(Int16) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(Int16);
			foreach (Int16 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// Follows the same check-then-loop pattern as the other list readers, with a 2-byte
		/// element size.
		/// </summary>
		public static List<Int16> ReadListInt16(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Int16> values = new List<Int16>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int16));

			for (Int32 i = 0; i < count; i++)
			{
				Int16 value = BitConverter.ToInt16(data, offset);
				offset += sizeof(Int16);
				values.Add(value);
			}
			return values;
		}
		public static void WriteUInt16(ref byte[] data, ref Int32 offset, UInt16 value)
        {
			// Writes two bytes as unsigned; the bytes match those of an Int16 with the same bit
			// pattern.
			Int32 neededLength = sizeof(UInt16);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static UInt16 ReadUInt16(byte[] data, ref Int32 offset)
        {
            UInt16 value = BitConverter.ToUInt16(data, offset);
			offset += sizeof(UInt16);

            return value;
        }
		public static void WriteListUInt16(ref byte[] data, ref Int32 offset, List<UInt16> values)
		{
			Int32 neededLength = sizeof(UInt16) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(UInt16);
			foreach (UInt16 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// A count of n requires n * 2 bytes after the prefix.
		/// </summary>
		public static List<UInt16> ReadListUInt16(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<UInt16> values = new List<UInt16>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(UInt16));

			for (Int32 i = 0; i < count; i++)
			{
				UInt16 value = BitConverter.ToUInt16(data, offset);
				offset += sizeof(UInt16);
				values.Add(value);
			}
			return values;
		}
		public static void WriteInt64(ref byte[] data, ref Int32 offset, Int64 value)
        {
			// Writes eight bytes with no prefix.
			Int32 neededLength = sizeof(Int64);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Int64 ReadInt64(byte[] data, ref Int32 offset)
        {
            Int64 value = BitConverter.ToInt64(data, offset);
			offset += sizeof(Int64);

            return value;
        }
		public static void WriteListInt64(ref byte[] data, ref Int32 offset, List<Int64> values)
		{
			Int32 neededLength = sizeof(Int64) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(Int64);
			foreach (Int64 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// A count of n requires n * 8 bytes after the prefix; for example, 3 values need 24.
		/// </summary>
		public static List<Int64> ReadListInt64(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Int64> values = new List<Int64>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int64));

			for (Int32 i = 0; i < count; i++)
			{
				Int64 value = BitConverter.ToInt64(data, offset);
				offset += sizeof(Int64);
				values.Add(value);
			}
			return values;
		}
		public static void WriteUInt64(ref byte[] data, ref Int32 offset, UInt64 value)
        {
			// Writes eight bytes with the unsigned 64-bit range.
			Int32 neededLength = sizeof(UInt64);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static UInt64 ReadUInt64(byte[] data, ref Int32 offset)
        {
            UInt64 value = BitConverter.ToUInt64(data, offset);
			offset += sizeof(UInt64);

            return value;
        }
		public static void WriteListUInt64(ref byte[] data, ref Int32 offset, List<UInt64> values)
		{
			Int32 neededLength = sizeof(UInt64) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(UInt64);
			foreach (UInt64 value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// Follows the same check as ReadListInt64, with 8-byte elements.
		/// </summary>
		public static List<UInt64> ReadListUInt64(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<UInt64> values = new List<UInt64>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(UInt64));

			for (Int32 i = 0; i < count; i++)
			{
				UInt64 value = BitConverter.ToUInt64(data, offset);
				offset += sizeof(UInt64);
				values.Add(value);
			}
			return values;
		}
		public static void WriteBoolean(ref byte[] data, ref Int32 offset, Boolean value)
        {
			// sizeof(Boolean) is 1 in C#, and BitConverter.GetBytes(bool) yields a single byte: 1
			// for true, 0 for false.
			Int32 neededLength = sizeof(Boolean);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Boolean ReadBoolean(byte[] data, ref Int32 offset)
        {
            // BitConverter.ToBoolean treats any nonzero byte as true, so only a zero byte reads
            // back as false.
            Boolean value = BitConverter.ToBoolean(data, offset);
			offset += sizeof(Boolean);

            return value;
        }
		public static void WriteListBoolean(ref byte[] data, ref Int32 offset, List<Boolean> values)
		{
			// neededLength starts as values.Count because each Boolean takes one byte. For
			// example, 3 flags need 4 + 3 = 7 bytes.
			Int32 neededLength = values.Count;
			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(Boolean);
			foreach(Boolean value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		public static List<Boolean> ReadListBoolean(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Boolean> values = new List<Boolean>();
			offset += 4;
			// One byte per element, so count * 1 bytes must remain after the prefix.
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Boolean));

			for (Int32 i = 0; i < count; i++)
			{
				Boolean value = BitConverter.ToBoolean(data, offset);
				offset += sizeof(Boolean);
				values.Add(value);
			}
			return values;
		}
		public static void WriteFloat(ref byte[] data, ref Int32 offset, Single value)
        {
			// Stores the Single's 4-byte bit pattern, so the exact value, including NaN and
			// infinities, round-trips.
			Int32 neededLength = sizeof(Single);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Single ReadFloat(byte[] data, ref Int32 offset)
        {
            Single value = BitConverter.ToSingle(data, offset);
			offset += sizeof(Single);

            return value;
        }
		public static void WriteListFloat(ref byte[] data, ref Int32 offset, List<Single> values)
		{
			Int32 neededLength = sizeof(Single) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(Single);
			foreach (Single value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// A count of n requires n * 4 bytes after the prefix.
		/// </summary>
		public static List<Single> ReadListFloat(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Single> values = new List<Single>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Single));

			for (Int32 i = 0; i < count; i++)
			{
				Single value = BitConverter.ToSingle(data, offset);
				offset += sizeof(Single);
				values.Add(value);
			}
			return values;
		}
		public static void WriteDouble(ref byte[] data, ref Int32 offset, Double value)
        {
			// Stores the Double's 8-byte bit pattern.
			Int32 neededLength = sizeof(Double);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Double ReadDouble(byte[] data, ref Int32 offset)
        {
            Double value = BitConverter.ToDouble(data, offset);
			offset += sizeof(Double);

            return value;
        }
		public static void WriteListDouble(ref byte[] data, ref Int32 offset, List<Double> values)
		{
			Int32 neededLength = sizeof(Double) * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = sizeof(Double);
			foreach (Double value in values)
			{
				Array.Copy(BitConverter.GetBytes(value), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		/// <summary>
		/// A count of n requires n * 8 bytes after the prefix.
		/// </summary>
		public static List<Double> ReadListDouble(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Double> values = new List<Double>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Double));

			for (Int32 i = 0; i < count; i++)
			{
				Double value = BitConverter.ToDouble(data, offset);
				offset += sizeof(Double);
				values.Add(value);
			}
			return values;
		}
		public static void WriteDecimal(ref byte[] data, ref Int32 offset, Decimal value)
        {
			Int32 neededLength = 16;
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			// Decimal.GetBits returns four Int32 parts: the low, middle and high 32 bits of the
			// 96-bit integer, then the sign-and-scale flags. Each part becomes 4 bytes, giving the
			// fixed 16.
			var integers = Decimal.GetBits(value);
			List<byte> bytes = new List<byte>();
			foreach (var integer in integers)
			{
				bytes.AddRange(BitConverter.GetBytes(integer));
			}
			// The bytes are gathered in a temporary list and copied in one Array.Copy into space
			// already reserved above.
			Array.Copy(bytes.ToArray(), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static Decimal ReadDecimal(byte[] data, ref Int32 offset)
        {
            Int32[] value = new Int32[4];
			// Rebuilds the four Int32 parts in the order WriteDecimal stored them. i steps through
			// 0, 4, 8 and 12, and i / 4 maps those to indexes 0 to 3.
			for(Int32 i = 0; i <= 15; i+=4)
			{
				value[i / 4] = BitConverter.ToInt32(data, offset + i);
			}
            offset += 16;

            // The decimal(int[]) constructor throws ArgumentException when the flags part is not a
            // valid sign and scale, so malformed bytes fail here.
            return new decimal(value);
        }
		public static void WriteListDecimal(ref byte[] data, ref Int32 offset, List<Decimal> values)
		{
			// The layout is a count followed by 16 bytes per element, each encoded the same way as
			// WriteDecimal.
			Int32 neededLength = 16 * values.Count;

			EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			neededLength = 16;
			foreach (Decimal value in values)
			{
				var integers = Decimal.GetBits(value);
				List<byte> bytes = new List<byte>();
				foreach (var integer in integers)
				{
					bytes.AddRange(BitConverter.GetBytes(integer));
				}
				Array.Copy(bytes.ToArray(), 0, data, offset, neededLength);
				offset += neededLength;
			}
		}
		public static List<Decimal> ReadListDecimal(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<Decimal> values = new List<Decimal>();
			offset += 4;
			// Checking count * 16 up front keeps all four 4-byte reads per element in range.
			EnsureDataIsAvailable(data, offset, (Int64)count * 16);

			for (Int32 i = 0; i < count; i++)
			{
				Int32[] integers = new Int32[4];
				for(Int32 j = 0; j <= 15; j+=4)
				{
					integers[j / 4] = BitConverter.ToInt32(data, offset + j);
				}
				offset += 16;
				Decimal value = new decimal(integers);
				values.Add(value);
			}
			return values;
		}
		public static void WriteString(ref byte[] data, ref Int32 offset, String value)
        {
			// Null is encoded as length 0, the same as an empty string, so it reads back as
			// String.Empty rather than null.
			if (value == null)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(0), 0, data, offset, sizeof(Int32)); //zero lenght for null string
				offset += sizeof(Int32);
			}
			else
			{
				// The prefix is a UTF-8 byte count, not a character count. For example, "hé"
				// encodes to 3 bytes, so 7 bytes are written in total.
				byte[] utfArray = Encoding.UTF8.GetBytes(value);
				Int32 neededLength = utfArray.GetLength(0);

				EnsureArrayIsLargeEnough(ref data, offset, neededLength + 4);         //We need neededLength + content of Length + content of the string to be able to write all
				Array.Copy(BitConverter.GetBytes(neededLength), 0, data, offset, 4);  //String neededLength, defined BEFORE the content, so we knw how many bytes we need to decode

				offset += 4;
				Array.Copy(utfArray, 0, data, offset, neededLength);
				offset += neededLength;
			}
        }
        public static String ReadString(byte[] data, ref Int32 offset)
        {
            String value = String.Empty;
            Int32 stringlength = BitConverter.ToInt32(data, offset); //get string lenght first
			offset += 4;
			// Validates the byte length against the bytes remaining before any decoding takes
			// place.
			EnsureDataIsAvailable(data, offset, stringlength);
			// A zero length has no content bytes, so offset already sits past the prefix and needs
			// no further move.
			if (stringlength == 0) //a empty string, just return it
			{
				return String.Empty;
			}
			value = Encoding.UTF8.GetString(data, offset, stringlength); //get the string
			offset += stringlength; //move the offset

            return value;
        }
		public static void WriteListString(ref byte[] data, ref Int32 offset, List<String> values)
		{
			// Only the count is reserved here; each WriteString call grows the buffer for its own
			// string.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (String value in values)
			{
				WriteString(ref data, ref offset, value);
			}
		}
		public static List<String> ReadListString(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<String> values = new List<String>();
			offset += 4;
			// Every string carries at least its 4-byte length prefix, so count * 4 is checked
			// first. The per-element layout is the same as ReadString, decoded inline.
			EnsureDataIsAvailable(data, offset, (Int64)count * 4);

			for (Int32 i = 0; i < count; i++)
			{
				Int32 stringlength = BitConverter.ToInt32(data, offset); //get string lenght first
				offset += 4;
				EnsureDataIsAvailable(data, offset, stringlength);

				String value = String.Empty;
				// For a zero length, offset stays just past the prefix, which matches what
				// WriteString produced.
				if (stringlength > 0) //empty string
				{
					value = Encoding.UTF8.GetString(data, offset, stringlength); //get the string
					offset += stringlength; //move the offset
				}
				
				values.Add(value);
			}
			return values;
		}
		public static void WriteDateTime(ref byte[] data, ref Int32 offset, DateTime value)
        {
			Int32 neededLength = sizeof(Int64);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			
			// ToBinary packs the ticks together with the Kind, so FromBinary restores both. For
			// Local values, the conversion goes through the current local time zone.
			Array.Copy(BitConverter.GetBytes(value.ToBinary()), 0, data, offset, neededLength);
			offset += neededLength;
        }
        public static DateTime ReadDateTime(byte[] data, ref Int32 offset)
        {
            DateTime value = DateTime.MinValue;
			
			// The MinValue default is overwritten at once; the value comes entirely from the
			// stored Int64.
			value = DateTime.FromBinary(BitConverter.ToInt64(data, offset));
			offset += sizeof(Int64);

            return value;
        }
		public static void WriteListDateTime(ref byte[] data, ref Int32 offset, List<DateTime> values)
		{
			// Only the count is reserved; each WriteDateTime call grows the buffer for its own 8
			// bytes.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (DateTime value in values)
			{
				WriteDateTime(ref data, ref offset, value);
			}
		}
		public static List<DateTime> ReadListDateTime(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<DateTime> values = new List<DateTime>();
			offset += 4;
			// Elements are decoded inline rather than through ReadDateTime, and this count * 8
			// check covers every one of them.
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int64));
			for (Int32 i = 0; i < count; i++)
			{
				DateTime value = DateTime.MinValue;
				value = DateTime.FromBinary(BitConverter.ToInt64(data, offset));
				offset += sizeof(Int64);
				values.Add(value);
			}
			return values;
		}
		
		///Grows the array in chunks of cArrayChunkSize _if necesscary_
		private static void EnsureArrayIsLargeEnough(ref byte[] data, Int32 index, Int32 expectedSize)
		{
			// Grows by whole chunks until index + expectedSize fits. For a 128-byte array, index
			// 120 and expectedSize 20 need 140, so one step makes the array 256. Array.Resize
			// allocates a new array and copies the old contents, which is why data is passed by
			// ref.
			while (data.GetLength(0) < index + expectedSize)
			{
				Array.Resize(ref data, data.GetLength(0) + cArrayChunkSize);
			}
		}

		///Checks that a length read from the data fits in the bytes remaining after offset
		private static void EnsureDataIsAvailable(byte[] data, Int32 offset, Int64 length)
		{
			// Compares length with data.Length - offset, which cannot overflow once offset is
			// known to lie in 0..data.Length. For 20 bytes at offset 8, a length of 16 fails
			// because 16 > 12.
			if (offset < 0 || length < 0 || offset > data.Length || length > data.Length - offset)
			{
				// The prefix-checking readers turn bad input into this exception, with "length" as
				// the parameter name.
				throw new ArgumentOutOfRangeException("length");
			}
		}
		
		//Constants:
        public static void WriteeChatRoomType(ref byte[] data, ref Int32 offset, eChatRoomType value)
        {
			// Enum values are stored as their Int32 value in 4 bytes, the same layout as
			// WriteInt32.
			Int32 neededLength = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, neededLength);
			offset += neededLength;
        }
		public static void WriteListeChatRoomType(ref byte[] data, ref Int32 offset, List<eChatRoomType> values)
		{
			// Only the count is reserved; each element writer reserves its own 4 bytes.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (eChatRoomType value in values)
			{
				WriteeChatRoomType(ref data, ref offset, value);
			}
		}
		public static eChatRoomType ReadeChatRoomType(byte[] data, ref Int32 offset)
        {
            // Whatever Int32 is stored is cast to the enum, so a number with no named member still
            // comes back as this enum type without an error.
            return (eChatRoomType)ArrayManager.ReadInt32(data, ref offset);
        }
		public static List<eChatRoomType> ReadListeChatRoomType(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<eChatRoomType> values = new List<eChatRoomType>();
			offset += 4;
			// Each element is one Int32, so count * 4 bytes must remain after the prefix.
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int32));

			for (Int32 i = 0; i < count; i++)
			{
				eChatRoomType value = ReadeChatRoomType(data, ref offset);
				values.Add(value);
			}
			return values;
		}
        public static void WriteeCreateChatRoomStatus(ref byte[] data, ref Int32 offset, eCreateChatRoomStatus value)
        {
			// Uses the same 4-byte Int32 encoding as the other enum writers;
			// ReadeCreateChatRoomStatus reverses it through ReadInt32.
			Int32 neededLength = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, neededLength);
			offset += neededLength;
        }
		public static void WriteListeCreateChatRoomStatus(ref byte[] data, ref Int32 offset, List<eCreateChatRoomStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (eCreateChatRoomStatus value in values)
			{
				WriteeCreateChatRoomStatus(ref data, ref offset, value);
			}
		}
		public static eCreateChatRoomStatus ReadeCreateChatRoomStatus(byte[] data, ref Int32 offset)
        {
            return (eCreateChatRoomStatus)ArrayManager.ReadInt32(data, ref offset);
        }
		/// <summary>
		/// Follows the same check-then-loop pattern as the other enum list readers, with 4 bytes
		/// per element.
		/// </summary>
		public static List<eCreateChatRoomStatus> ReadListeCreateChatRoomStatus(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<eCreateChatRoomStatus> values = new List<eCreateChatRoomStatus>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int32));

			for (Int32 i = 0; i < count; i++)
			{
				eCreateChatRoomStatus value = ReadeCreateChatRoomStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
        public static void WriteeLeaveChatRoomStatus(ref byte[] data, ref Int32 offset, eLeaveChatRoomStatus value)
        {
			// Writes the enum's Int32 value in 4 bytes, with no prefix.
			Int32 neededLength = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, neededLength);
			offset += neededLength;
        }
		public static void WriteListeLeaveChatRoomStatus(ref byte[] data, ref Int32 offset, List<eLeaveChatRoomStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (eLeaveChatRoomStatus value in values)
			{
				WriteeLeaveChatRoomStatus(ref data, ref offset, value);
			}
		}
		public static eLeaveChatRoomStatus ReadeLeaveChatRoomStatus(byte[] data, ref Int32 offset)
        {
            return (eLeaveChatRoomStatus)ArrayManager.ReadInt32(data, ref offset);
        }
		/// <summary>
		/// A count of n requires n * 4 bytes after the prefix before any element is cast.
		/// </summary>
		public static List<eLeaveChatRoomStatus> ReadListeLeaveChatRoomStatus(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<eLeaveChatRoomStatus> values = new List<eLeaveChatRoomStatus>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int32));

			for (Int32 i = 0; i < count; i++)
			{
				eLeaveChatRoomStatus value = ReadeLeaveChatRoomStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
        public static void WriteeGetGlobalChatRoomStatus(ref byte[] data, ref Int32 offset, eGetGlobalChatRoomStatus value)
        {
			// Writes the enum's Int32 value in 4 bytes, the same layout as WriteInt32.
			Int32 neededLength = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, neededLength);
			offset += neededLength;
        }
		public static void WriteListeGetGlobalChatRoomStatus(ref byte[] data, ref Int32 offset, List<eGetGlobalChatRoomStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);  //Count of list, so we knw how many we need to decode
			offset += 4;

			foreach (eGetGlobalChatRoomStatus value in values)
			{
				WriteeGetGlobalChatRoomStatus(ref data, ref offset, value);
			}
		}
		public static eGetGlobalChatRoomStatus ReadeGetGlobalChatRoomStatus(byte[] data, ref Int32 offset)
        {
            return (eGetGlobalChatRoomStatus)ArrayManager.ReadInt32(data, ref offset);
        }
		/// <summary>
		/// Same up-front count * 4 check, then each element is read through
		/// ReadeGetGlobalChatRoomStatus.
		/// </summary>
		public static List<eGetGlobalChatRoomStatus> ReadListeGetGlobalChatRoomStatus(byte[] data, ref Int32 offset)
		{
			Int32 count = BitConverter.ToInt32(data, offset);
			List<eGetGlobalChatRoomStatus> values = new List<eGetGlobalChatRoomStatus>();
			offset += 4;
			EnsureDataIsAvailable(data, offset, (Int64)count * sizeof(Int32));

			for (Int32 i = 0; i < count; i++)
			{
				eGetGlobalChatRoomStatus value = ReadeGetGlobalChatRoomStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
        public static void WriteeChatEntryType(ref byte[] data, ref Int32 offset, eChatEntryType value)
        {
			// Writes the enum's Int32 value in 4 bytes, which ReadInt32 plus a cast to
			// eChatEntryType would reverse.
			Int32 neededLength = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, neededLength);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, neededLength);
			offset += neededLength;
        }
    }
}
