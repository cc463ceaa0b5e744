using System.Collections.Generic;
using UnityEngine;
using NetworkProtocols;
using System;
using System.Text;
namespace NetworkProtocols {
		public static partial class ArrayManager
		{

 		#region ArrayManager 데이터 처리

		/* ReadList */
			
public static List<ResponseValidateAccountForSteam> ReadListResponseValidateAccountForSteam(byte[] data, ref int offset){


				// Each element is read with its own length prefix, so elements of different sizes
				// can follow one another. Offset ends just past the last element.
				List<ResponseValidateAccountForSteam> vals = new List<ResponseValidateAccountForSteam>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				// The 4-byte element count sits directly before the first element's own 4-byte
				// length prefix. The order must match what the list writers produce.
				offset += 4;
				// A count of zero returns an empty list. A negative count also returns an empty
				// list, because the loop body never runs and only the 4 count bytes are consumed.
				for (int i = 0; i < length; i++)
				{
					// A malformed element throws out of this loop. The partly filled list is
					// discarded, and offset is left somewhere inside the list data.
					ResponseValidateAccountForSteam val = ReadResponseValidateAccountForSteam(data, ref offset);
					vals.Add(val);
				}
				return vals;


}


/* WriteSingle for statement */
public static void WriteRequestSubmitConfirmationCode(ref byte[] data, ref int offset, RequestSubmitConfirmationCode value)
{
				// The writer and reader must stay symmetric. ReadRequestSubmitConfirmationCode
				// expects a 4-byte length followed by the payload, so the bytes WriteByteArray
				// emits must be in that shape.
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The format written here is a 4-byte element count followed by each element as a length-prefixed
/// block. For example, two messages of 3 and 5 bytes take 4 + (4 + 3) + (4 + 5) = 20 bytes.
/// </summary>
public static void WriteListRequestSubmitConfirmationCode(ref byte[] data, ref int offset, List<RequestSubmitConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				// The count is taken from values.Count before any element is written. A null list
				// therefore throws here, and a null element throws later, when SerializeMessage is
				// called on it.
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				// The element count must come before the elements, because
				// ReadListRequestSubmitConfirmationCode reads it first to know how many
				// length-prefixed blocks follow.
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestSubmitConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Reads one message framed as a 4-byte int length followed by exactly that many payload bytes.
/// BitConverter uses the machine's byte order, so both ends must agree on endianness. If fewer than
/// 4 bytes remain at offset, ToInt32 throws before anything else happens.
/// </summary>
public static RequestSubmitConfirmationCode ReadRequestSubmitConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
// Offset is advanced past the prefix before the bounds check, so CheckSerializedArrayLength sees
// the payload start and not the prefix start.
offset += 4;
RequestSubmitConfirmationCode val = new RequestSubmitConfirmationCode();
// The check must come before the allocation and copy. Without it, a corrupt prefix would fail
// later inside new byte[] or Array.Copy with a less specific exception.
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
// A length of zero is accepted and gives an empty array, which is then handed to
// DeserializeMessage as it is.
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
// Offset moves past the payload only after the copy succeeds, leaving it at the next message's
// prefix for the list readers.
offset += serializedArrayLegnth;
// DeserializeMessage gets its own copy of just this message's bytes, so it never sees the
// surrounding buffer or neighbouring messages.
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Reads the count written by WriteListRequestSubmitConfirmationCode, then that many
/// length-prefixed messages in the same order.
/// </summary>
public static List<RequestSubmitConfirmationCode> ReadListRequestSubmitConfirmationCode(byte[] data, ref int offset)
{

				List<RequestSubmitConfirmationCode> vals = new List<RequestSubmitConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestSubmitConfirmationCode val = ReadRequestSubmitConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseSubmitConfirmationCode(ref byte[] data, ref int offset, ResponseSubmitConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Same layout as the other list writers: a 4-byte count, then each response as a length-prefixed
/// block.
/// </summary>
public static void WriteListResponseSubmitConfirmationCode(ref byte[] data, ref int offset, List<ResponseSubmitConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				// Data is passed by ref, so the buffer the caller holds may be a different array
				// after this call. Callers should keep using the ref variable and not an earlier
				// copy of it.
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseSubmitConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Mirrors WriteResponseSubmitConfirmationCode: a 4-byte length, then that many payload bytes.
/// </summary>
public static ResponseSubmitConfirmationCode ReadResponseSubmitConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseSubmitConfirmationCode val = new ResponseSubmitConfirmationCode();
// A length of zero passes and gives an empty payload. A negative length, or one longer than the
// bytes that remain, throws ArgumentOutOfRangeException.
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Consumes 4 count bytes, then each element's prefix and payload, leaving offset just after the
/// last element.
/// </summary>
public static List<ResponseSubmitConfirmationCode> ReadListResponseSubmitConfirmationCode(byte[] data, ref int offset)
{

				List<ResponseSubmitConfirmationCode> vals = new List<ResponseSubmitConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseSubmitConfirmationCode val = ReadResponseSubmitConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestSubmitSteamConfirmationCode(ref byte[] data, ref int offset, RequestSubmitSteamConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The element count is written first so that the reader can size its loop without scanning ahead.
/// </summary>
public static void WriteListRequestSubmitSteamConfirmationCode(ref byte[] data, ref int offset, List<RequestSubmitSteamConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestSubmitSteamConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Offset only ever moves forward here, by 4 plus the payload length. For example, a 12-byte
/// payload read at offset 0 leaves offset at 16.
/// </summary>
public static RequestSubmitSteamConfirmationCode ReadRequestSubmitSteamConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestSubmitSteamConfirmationCode val = new RequestSubmitSteamConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// The list layout must match WriteListRequestSubmitSteamConfirmationCode, with the count first and
/// then the framed elements.
/// </summary>
public static List<RequestSubmitSteamConfirmationCode> ReadListRequestSubmitSteamConfirmationCode(byte[] data, ref int offset)
{

				List<RequestSubmitSteamConfirmationCode> vals = new List<RequestSubmitSteamConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestSubmitSteamConfirmationCode val = ReadRequestSubmitSteamConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseSubmitSteamConfirmationCode(ref byte[] data, ref int offset, ResponseSubmitSteamConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// An empty list writes only the 4-byte count of zero, which the reader turns back into an empty
/// list.
/// </summary>
public static void WriteListResponseSubmitSteamConfirmationCode(ref byte[] data, ref int offset, List<ResponseSubmitSteamConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseSubmitSteamConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The message's own DeserializeMessage only ever sees the bytes inside this frame, so its format
/// can change without affecting the framing.
/// </summary>
public static ResponseSubmitSteamConfirmationCode ReadResponseSubmitSteamConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseSubmitSteamConfirmationCode val = new ResponseSubmitSteamConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// An element that fails partway leaves offset inside the list. No rollback to the list start is
/// done.
/// </summary>
public static List<ResponseSubmitSteamConfirmationCode> ReadListResponseSubmitSteamConfirmationCode(byte[] data, ref int offset)
{

				List<ResponseSubmitSteamConfirmationCode> vals = new List<ResponseSubmitSteamConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseSubmitSteamConfirmationCode val = ReadResponseSubmitSteamConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestResendConfirmationCode(ref byte[] data, ref int offset, RequestResendConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Each element is framed on its own, so changing one message's size does not shift how the others
/// are read.
/// </summary>
public static void WriteListRequestResendConfirmationCode(ref byte[] data, ref int offset, List<RequestResendConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestResendConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The prefix is read with BitConverter at offset and needs at least 4 bytes remaining there.
/// </summary>
public static RequestResendConfirmationCode ReadRequestResendConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestResendConfirmationCode val = new RequestResendConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// The element count is read as a signed int. Only positive values cause any elements to be read.
/// </summary>
public static List<RequestResendConfirmationCode> ReadListRequestResendConfirmationCode(byte[] data, ref int offset)
{

				List<RequestResendConfirmationCode> vals = new List<RequestResendConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestResendConfirmationCode val = ReadRequestResendConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseResendConfirmationCode(ref byte[] data, ref int offset, ResponseResendConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Writing the count before the elements is required, because the reader has no end marker and
/// relies on the count alone.
/// </summary>
public static void WriteListResponseResendConfirmationCode(ref byte[] data, ref int offset, List<ResponseResendConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseResendConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Offset is advanced in two steps, the prefix first and the payload after the copy, so a bounds
/// failure leaves it just past the prefix.
/// </summary>
public static ResponseResendConfirmationCode ReadResponseResendConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseResendConfirmationCode val = new ResponseResendConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// The list readers depend on each single reader leaving offset exactly at the next element's
/// prefix.
/// </summary>
public static List<ResponseResendConfirmationCode> ReadListResponseResendConfirmationCode(byte[] data, ref int offset)
{

				List<ResponseResendConfirmationCode> vals = new List<ResponseResendConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseResendConfirmationCode val = ReadResponseResendConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestResendSteamConfirmationCode(ref byte[] data, ref int offset, RequestResendSteamConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The 4 count bytes are reserved before the elements, and each element then reserves its own space
/// through WriteByteArray.
/// </summary>
public static void WriteListRequestResendSteamConfirmationCode(ref byte[] data, ref int offset, List<RequestResendSteamConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestResendSteamConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The payload is copied out before DeserializeMessage runs, so the message never sees bytes beyond
/// its own frame.
/// </summary>
public static RequestResendSteamConfirmationCode ReadRequestResendSteamConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestResendSteamConfirmationCode val = new RequestResendSteamConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Elements are returned in the same order they were written.
/// </summary>
public static List<RequestResendSteamConfirmationCode> ReadListRequestResendSteamConfirmationCode(byte[] data, ref int offset)
{

				List<RequestResendSteamConfirmationCode> vals = new List<RequestResendSteamConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestResendSteamConfirmationCode val = ReadRequestResendSteamConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseResendSteamConfirmationCode(ref byte[] data, ref int offset, ResponseResendSteamConfirmationCode value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// A null element throws NullReferenceException when SerializeMessage is called, after the count
/// and any earlier elements have already been written.
/// </summary>
public static void WriteListResponseResendSteamConfirmationCode(ref byte[] data, ref int offset, List<ResponseResendSteamConfirmationCode> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseResendSteamConfirmationCode(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Length-prefixed framing. The prefix counts only payload bytes, not its own 4 bytes.
/// </summary>
public static ResponseResendSteamConfirmationCode ReadResponseResendSteamConfirmationCode(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseResendSteamConfirmationCode val = new ResponseResendSteamConfirmationCode();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// The count and elements must be laid out exactly as WriteListResponseResendSteamConfirmationCode
/// writes them.
/// </summary>
public static List<ResponseResendSteamConfirmationCode> ReadListResponseResendSteamConfirmationCode(byte[] data, ref int offset)
{

				List<ResponseResendSteamConfirmationCode> vals = new List<ResponseResendSteamConfirmationCode>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseResendSteamConfirmationCode val = ReadResponseResendSteamConfirmationCode(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestReconcileSteamDLC(ref byte[] data, ref int offset, RequestReconcileSteamDLC value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Same count-then-framed-elements layout as every list writer in this class.
/// </summary>
public static void WriteListRequestReconcileSteamDLC(ref byte[] data, ref int offset, List<RequestReconcileSteamDLC> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestReconcileSteamDLC(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The bounds check runs before the allocation, so a corrupt prefix cannot force a large allocation
/// beyond the buffer's remaining size.
/// </summary>
public static RequestReconcileSteamDLC ReadRequestReconcileSteamDLC(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestReconcileSteamDLC val = new RequestReconcileSteamDLC();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Each element advances offset by 4 plus its payload length.
/// </summary>
public static List<RequestReconcileSteamDLC> ReadListRequestReconcileSteamDLC(byte[] data, ref int offset)
{

				List<RequestReconcileSteamDLC> vals = new List<RequestReconcileSteamDLC>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestReconcileSteamDLC val = ReadRequestReconcileSteamDLC(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestInitiateSteamTransaction(ref byte[] data, ref int offset, RequestInitiateSteamTransaction value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The count is taken once, up front. The list must not change while it is being written, or the
/// count will not match the elements that follow.
/// </summary>
public static void WriteListRequestInitiateSteamTransaction(ref byte[] data, ref int offset, List<RequestInitiateSteamTransaction> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestInitiateSteamTransaction(ref data, ref offset, value);
				}
                

}
/// <summary>
/// A length of zero is accepted and gives an empty payload for DeserializeMessage.
/// </summary>
public static RequestInitiateSteamTransaction ReadRequestInitiateSteamTransaction(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestInitiateSteamTransaction val = new RequestInitiateSteamTransaction();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Returns an empty list when the count is zero or negative.
/// </summary>
public static List<RequestInitiateSteamTransaction> ReadListRequestInitiateSteamTransaction(byte[] data, ref int offset)
{

				List<RequestInitiateSteamTransaction> vals = new List<RequestInitiateSteamTransaction>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestInitiateSteamTransaction val = ReadRequestInitiateSteamTransaction(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseInitiateSteamTransaction(ref byte[] data, ref int offset, ResponseInitiateSteamTransaction value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Values are written in list order, and the reader restores them in that same order.
/// </summary>
public static void WriteListResponseInitiateSteamTransaction(ref byte[] data, ref int offset, List<ResponseInitiateSteamTransaction> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseInitiateSteamTransaction(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Offset is left just past this message's payload on success.
/// </summary>
public static ResponseInitiateSteamTransaction ReadResponseInitiateSteamTransaction(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseInitiateSteamTransaction val = new ResponseInitiateSteamTransaction();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// This relies on ReadResponseInitiateSteamTransaction to consume exactly one framed element per
/// loop.
/// </summary>
public static List<ResponseInitiateSteamTransaction> ReadListResponseInitiateSteamTransaction(byte[] data, ref int offset)
{

				List<ResponseInitiateSteamTransaction> vals = new List<ResponseInitiateSteamTransaction>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseInitiateSteamTransaction val = ReadResponseInitiateSteamTransaction(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestFinalizeSteamTransaction(ref byte[] data, ref int offset, RequestFinalizeSteamTransaction value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Data may be replaced through ref while space is being ensured, so no earlier reference to the
/// buffer stays valid.
/// </summary>
public static void WriteListRequestFinalizeSteamTransaction(ref byte[] data, ref int offset, List<RequestFinalizeSteamTransaction> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestFinalizeSteamTransaction(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Layout is a 4-byte length followed by the payload. BitConverter byte order is the machine's.
/// </summary>
public static RequestFinalizeSteamTransaction ReadRequestFinalizeSteamTransaction(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestFinalizeSteamTransaction val = new RequestFinalizeSteamTransaction();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Matches WriteListRequestFinalizeSteamTransaction element for element.
/// </summary>
public static List<RequestFinalizeSteamTransaction> ReadListRequestFinalizeSteamTransaction(byte[] data, ref int offset)
{

				List<RequestFinalizeSteamTransaction> vals = new List<RequestFinalizeSteamTransaction>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestFinalizeSteamTransaction val = ReadRequestFinalizeSteamTransaction(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteResponseFinalizeSteamTransaction(ref byte[] data, ref int offset, ResponseFinalizeSteamTransaction value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The count must be written before the elements for the reader to work.
/// </summary>
public static void WriteListResponseFinalizeSteamTransaction(ref byte[] data, ref int offset, List<ResponseFinalizeSteamTransaction> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteResponseFinalizeSteamTransaction(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The length is checked against the bytes that remain after the prefix, not against the whole
/// buffer.
/// </summary>
public static ResponseFinalizeSteamTransaction ReadResponseFinalizeSteamTransaction(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
ResponseFinalizeSteamTransaction val = new ResponseFinalizeSteamTransaction();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// A malformed element stops the whole list read with an exception.
/// </summary>
public static List<ResponseFinalizeSteamTransaction> ReadListResponseFinalizeSteamTransaction(byte[] data, ref int offset)
{

				List<ResponseFinalizeSteamTransaction> vals = new List<ResponseFinalizeSteamTransaction>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					ResponseFinalizeSteamTransaction val = ReadResponseFinalizeSteamTransaction(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteRequestReportTutorialProgressAnalytics(ref byte[] data, ref int offset, RequestReportTutorialProgressAnalytics value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Each element carries its own size, so the elements can differ in length.
/// </summary>
public static void WriteListRequestReportTutorialProgressAnalytics(ref byte[] data, ref int offset, List<RequestReportTutorialProgressAnalytics> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteRequestReportTutorialProgressAnalytics(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Throws ArgumentOutOfRangeException when the prefix is negative or longer than the data that
/// remains.
/// </summary>
public static RequestReportTutorialProgressAnalytics ReadRequestReportTutorialProgressAnalytics(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
RequestReportTutorialProgressAnalytics val = new RequestReportTutorialProgressAnalytics();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// The count prefix comes first, then the framed messages in order.
/// </summary>
public static List<RequestReportTutorialProgressAnalytics> ReadListRequestReportTutorialProgressAnalytics(byte[] data, ref int offset)
{

				List<RequestReportTutorialProgressAnalytics> vals = new List<RequestReportTutorialProgressAnalytics>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					RequestReportTutorialProgressAnalytics val = ReadRequestReportTutorialProgressAnalytics(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WritePushSeasonRollOver(ref byte[] data, ref int offset, PushSeasonRollOver value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// An empty list costs exactly 4 bytes.
/// </summary>
public static void WriteListPushSeasonRollOver(ref byte[] data, ref int offset, List<PushSeasonRollOver> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WritePushSeasonRollOver(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Offset is advanced past the prefix before the check, and past the payload after the copy.
/// </summary>
public static PushSeasonRollOver ReadPushSeasonRollOver(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
PushSeasonRollOver val = new PushSeasonRollOver();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Reads the count, then that many framed messages.
/// </summary>
public static List<PushSeasonRollOver> ReadListPushSeasonRollOver(byte[] data, ref int offset)
{

				List<PushSeasonRollOver> vals = new List<PushSeasonRollOver>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					PushSeasonRollOver val = ReadPushSeasonRollOver(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WritePushSeasonDaysLeftMessage(ref byte[] data, ref int offset, PushSeasonDaysLeftMessage value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// Same framing as every other list writer here.
/// </summary>
public static void WriteListPushSeasonDaysLeftMessage(ref byte[] data, ref int offset, List<PushSeasonDaysLeftMessage> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WritePushSeasonDaysLeftMessage(ref data, ref offset, value);
				}
                

}
/// <summary>
/// The payload copy isolates this message from the surrounding buffer.
/// </summary>
public static PushSeasonDaysLeftMessage ReadPushSeasonDaysLeftMessage(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
PushSeasonDaysLeftMessage val = new PushSeasonDaysLeftMessage();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// A negative count gives an empty list.
/// </summary>
public static List<PushSeasonDaysLeftMessage> ReadListPushSeasonDaysLeftMessage(byte[] data, ref int offset)
{

				List<PushSeasonDaysLeftMessage> vals = new List<PushSeasonDaysLeftMessage>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					PushSeasonDaysLeftMessage val = ReadPushSeasonDaysLeftMessage(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteGuildLeaderboardEntryForNetwork(ref byte[] data, ref int offset, GuildLeaderboardEntryForNetwork value)
{
				byte [] serializedArray = value.SerializeMessage();
				//for variable type of field, we need to store the legnth of serialized reserved  byte[] data.
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The count comes first, then each entry as a length-prefixed block.
/// </summary>
public static void WriteListGuildLeaderboardEntryForNetwork(ref byte[] data, ref int offset, List<GuildLeaderboardEntryForNetwork> values)
{
				/* write the array length data  into the static byte array at the corret index*/
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				/* write the array into static byte array*/
				foreach (var value in values)
				{

					/* write the byte into the byte array */
					WriteGuildLeaderboardEntryForNetwork(ref data, ref offset, value);
				}
                

}
/// <summary>
/// Zero-length payloads pass the check and are deserialized from an empty array.
/// </summary>
public static GuildLeaderboardEntryForNetwork ReadGuildLeaderboardEntryForNetwork(byte[] data, ref int offset)
{
//for variable type of header, we need to store the legnth of serialized reserved  byte[] data (case: byte[])
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
GuildLeaderboardEntryForNetwork val = new GuildLeaderboardEntryForNetwork();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Entries come back in written order, and offset ends after the last entry.
/// </summary>
public static List<GuildLeaderboardEntryForNetwork> ReadListGuildLeaderboardEntryForNetwork(byte[] data, ref int offset)
{

				List<GuildLeaderboardEntryForNetwork> vals = new List<GuildLeaderboardEntryForNetwork>();
				/* read the array length data*/
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					GuildLeaderboardEntryForNetwork val = ReadGuildLeaderboardEntryForNetwork(data, ref offset);
					vals.Add(val);
				}
				return vals;

}

/* WriteSingle for statement */
public static void WriteLeaderboardEntryForNetwork(ref byte[] data, ref int offset, LeaderboardEntryForNetwork value)
{
				byte [] serializedArray = value.SerializeMessage();
				ArrayManager.WriteByteArray(ref data, ref offset, serializedArray);

}
/// <summary>
/// The count comes first, then each entry as a length-prefixed block.
/// </summary>
public static void WriteListLeaderboardEntryForNetwork(ref byte[] data, ref int offset, List<LeaderboardEntryForNetwork> values)
{
				EnsureArrayIsLargeEnough(ref data, offset, 4);
				Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
				offset += 4;
				foreach (var value in values)
				{
					WriteLeaderboardEntryForNetwork(ref data, ref offset, value);
				}

}
public static LeaderboardEntryForNetwork ReadLeaderboardEntryForNetwork(byte[] data, ref int offset)
{
int serializedArrayLegnth = System.BitConverter.ToInt32(data, offset);
offset += 4;
LeaderboardEntryForNetwork val = new LeaderboardEntryForNetwork();
CheckSerializedArrayLength(data, offset, serializedArrayLegnth);
byte[] serializedArray = new byte[serializedArrayLegnth];
Array.Copy(data, offset, serializedArray, 0, serializedArrayLegnth);
offset += serializedArrayLegnth;
val.DeserializeMessage(serializedArray);
				return val;

}
/// <summary>
/// Entries come back in written order, and offset ends after the last entry.
/// </summary>
public static List<LeaderboardEntryForNetwork> ReadListLeaderboardEntryForNetwork(byte[] data, ref int offset)
{

				List<LeaderboardEntryForNetwork> vals = new List<LeaderboardEntryForNetwork>();
				int length = System.BitConverter.ToInt32(data, offset);
				offset += 4;
				for (int i = 0; i < length; i++)
				{
					LeaderboardEntryForNetwork val = ReadLeaderboardEntryForNetwork(data, ref offset);
					vals.Add(val);
				}
				return vals;

}


/// <summary>
/// Shared bounds check for every single-message reader in this class. It runs after the 4-byte
/// prefix has been consumed, so offset already points at the first payload byte and the check
/// measures only what is left after it.
/// </summary>
private static void CheckSerializedArrayLength(byte[] data, int offset, int length)
{
				// The test uses data.Length - offset instead of offset + length so that a large
				// prefix cannot overflow int and wrap to a small value. For example, with a
				// 10-byte buffer and offset 6, a length of 4 passes and a length of 5 throws. A
				// negative length is also rejected here, before it can reach new byte[].
				if (length < 0 || length > data.Length - offset)
				{
					// The caller's offset has already moved 4 bytes past the prefix when this
					// throws, because it is passed by ref and advanced first. A caller that
					// retries or skips ahead must not reuse that offset as if nothing was
					// consumed.
					throw new ArgumentOutOfRangeException("length");
				}
}


/* END ReadList */

		#endregion
	}
}
