/*
 * Converts chat-related messages to and from a shared byte array, with each method taking the
 * position as a ref offset and moving it past what it wrote or read. A single message is written
 * as the bytes returned by its SerializeMessage and read back as a 4-byte length followed by that
 * many bytes, which are handed to DeserializeMessage. A list is a 4-byte element count followed by
 * the elements one after another, so list readers lean on the single readers to find where each
 * element ends. The chat entry writer and reader add a 4-byte type tag ahead of the body so the
 * reader can pick a concrete class. Reads have to follow the same order of types that the writes
 * used, because the stream holds only counts, lengths and tags and no field names.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Writes the element count as a 4-byte int, then each element through the single writer,
        /// threading the same array and offset so the elements land back to back. A null list
        /// throws at values.Count before anything is written; an empty list writes only the count
        /// 0, which ReadListJoinChatRoomPush turns back into an empty list.
        /// </summary>
        static public void WriteListJoinChatRoomPush(ref byte[] data, ref int offset, List<JoinChatRoomPush> values)
        {
            // Because data is passed by ref, this call may hand back a different array. The copy
            // on the next line goes through the same ref parameter and so writes into whatever
            // array is current.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter.GetBytes on an int yields exactly 4 bytes in the machine's byte order,
            // and the readers use BitConverter.ToInt32 with the same order. For example, a list of
            // 3 elements starting at offset 0 puts the count in bytes 0 to 3, and the first
            // element starts at 4.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                // No null check is made here, so a null element reaches the single writer as it
                // is.
                WriteJoinChatRoomPush(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the 4-byte length checked by ReadPayloadLength, copies that many bytes after it
        /// into a new array and lets the new object fill itself from them. On success the offset
        /// ends up 4 + len bytes further on, for example from 10 to 26 when len is 12.
        /// </summary>
        static public JoinChatRoomPush ReadJoinChatRoomPush(byte[] data, ref int offset)
        {
            // ReadPayloadLength only checks the length and does not move the offset, which is why
            // the next line skips the 4 length bytes by hand.
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            JoinChatRoomPush result = new JoinChatRoomPush();
            // A length of 0 is accepted and gives an empty array, so DeserializeMessage gets
            // called with no bytes.
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            // The offset is moved before DeserializeMessage runs, so if that call throws, the
            // caller's offset already points past this message.
            offset += len;
            // The object parses a private copy of just its own bytes and never sees the rest of
            // data, so it cannot read past its length.
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Reads the 4-byte count and then that many messages in order, each read moving the offset
        /// on to the next.
        /// </summary>
        static public List<JoinChatRoomPush> ReadListJoinChatRoomPush(byte[] data, ref int offset)
        {
            List<JoinChatRoomPush> result = new List<JoinChatRoomPush>();
            // The count is not validated. A negative value makes the loop run zero times and
            // yields an empty list, although the 4 count bytes are still consumed.
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A count larger than the data can hold stops with an exception from ReadPayloadLength
            // or BitConverter, and the partial list is discarded.
            for (int i = 0; i < count; i++)
            {
                JoinChatRoomPush v = ReadJoinChatRoomPush(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Serializes the message and hands its bytes to WriteByteArray, which also takes the array
        /// and offset by ref. A null value throws at the SerializeMessage call, before anything is
        /// written.
        /// </summary>
        static public void WriteLeftChatRoomPush(ref byte[] data, ref int offset, LeftChatRoomPush value)
        {
            // The message bytes are built in full first, so the space needed is known before
            // anything is written into data.
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes the same count-then-elements layout as the other list writers, with each element
        /// going through WriteLeftChatRoomPush.
        /// </summary>
        static public void WriteListLeftChatRoomPush(ref byte[] data, ref int offset, List<LeftChatRoomPush> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteLeftChatRoomPush(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the layout written by WriteLeftChatRoomPush: a 4-byte length checked against the
        /// bytes that remain, then the body.
        /// </summary>
        static public LeftChatRoomPush ReadLeftChatRoomPush(byte[] data, ref int offset)
        {
            // For data of 30 bytes and offset 6, any length above 20 is rejected here, because 30
            // - 6 - 4 = 20.
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            LeftChatRoomPush result = new LeftChatRoomPush();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// The list is read in the order it was written, and the elements are not checked for
        /// duplicates or for a bound on their number.
        /// </summary>
        static public List<LeftChatRoomPush> ReadListLeftChatRoomPush(byte[] data, ref int offset)
        {
            List<LeftChatRoomPush> result = new List<LeftChatRoomPush>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                LeftChatRoomPush v = ReadLeftChatRoomPush(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes the serialized bytes of a ChatRoomClosed through WriteByteArray, with no type tag
        /// in front.
        /// </summary>
        static public void WriteChatRoomClosed(ref byte[] data, ref int offset, ChatRoomClosed value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// The count written is values.Count at the time of the call, and the loop then writes
        /// exactly the elements it finds.
        /// </summary>
        static public void WriteListChatRoomClosed(ref byte[] data, ref int offset, List<ChatRoomClosed> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatRoomClosed(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// The new object is created before its bytes are copied, and it is only filled by
        /// DeserializeMessage at the end.
        /// </summary>
        static public ChatRoomClosed ReadChatRoomClosed(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatRoomClosed result = new ChatRoomClosed();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Each read depends on the previous one leaving the offset right after its message, so a
        /// single wrong length throws off every element that follows.
        /// </summary>
        static public List<ChatRoomClosed> ReadListChatRoomClosed(byte[] data, ref int offset)
        {
            List<ChatRoomClosed> result = new List<ChatRoomClosed>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatRoomClosed v = ReadChatRoomClosed(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes the bytes of one SendWhisper message. The field layout inside those bytes is
        /// decided by SerializeMessage on the message class.
        /// </summary>
        static public void WriteSendWhisper(ref byte[] data, ref int offset, SendWhisper value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes a 4-byte count of whispers followed by each one's serialized form.
        /// </summary>
        static public void WriteListSendWhisper(ref byte[] data, ref int offset, List<SendWhisper> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteSendWhisper(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a SendWhisper body of the validated length and moves the offset past it.
        /// </summary>
        static public SendWhisper ReadSendWhisper(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            SendWhisper result = new SendWhisper();
            byte[] temp = new byte[len];
            // Array.Copy copies exactly len bytes starting at offset, a range that
            // ReadPayloadLength has already shown to lie inside data.
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// For a stream with count 2 and bodies of 5 and 7 bytes, the offset moves 4 + (4 + 5) + (4
        /// + 7) = 24 bytes in total.
        /// </summary>
        static public List<SendWhisper> ReadListSendWhisper(byte[] data, ref int offset)
        {
            List<SendWhisper> result = new List<SendWhisper>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                SendWhisper v = ReadSendWhisper(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes one filter-option-change request as its serialized bytes.
        /// </summary>
        static public void WriteRequestChatFilterOptionChange(ref byte[] data, ref int offset, RequestChatFilterOptionChange value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes the count and then each request, so a reader must call the matching list reader
        /// at the same position.
        /// </summary>
        static public void WriteListRequestChatFilterOptionChange(ref byte[] data, ref int offset, List<RequestChatFilterOptionChange> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteRequestChatFilterOptionChange(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a single request with the usual length check and parses it from a private copy of
        /// its bytes.
        /// </summary>
        static public RequestChatFilterOptionChange ReadRequestChatFilterOptionChange(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            RequestChatFilterOptionChange result = new RequestChatFilterOptionChange();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Returns a new list on each call, holding one new object per element that was read.
        /// </summary>
        static public List<RequestChatFilterOptionChange> ReadListRequestChatFilterOptionChange(byte[] data, ref int offset)
        {
            List<RequestChatFilterOptionChange> result = new List<RequestChatFilterOptionChange>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestChatFilterOptionChange v = ReadRequestChatFilterOptionChange(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes one filter-option-change response the same way as the other single writers.
        /// </summary>
        static public void WriteResponseChatFilterOptionChange(ref byte[] data, ref int offset, ResponseChatFilterOptionChange value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes the count and then each response, in list order.
        /// </summary>
        static public void WriteListResponseChatFilterOptionChange(ref byte[] data, ref int offset, List<ResponseChatFilterOptionChange> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteResponseChatFilterOptionChange(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one response; a length that runs past the end of data throws before any bytes are
        /// copied.
        /// </summary>
        static public ResponseChatFilterOptionChange ReadResponseChatFilterOptionChange(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ResponseChatFilterOptionChange result = new ResponseChatFilterOptionChange();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Returns the responses in the order they appear in the stream.
        /// </summary>
        static public List<ResponseChatFilterOptionChange> ReadListResponseChatFilterOptionChange(byte[] data, ref int offset)
        {
            List<ResponseChatFilterOptionChange> result = new List<ResponseChatFilterOptionChange>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseChatFilterOptionChange v = ReadResponseChatFilterOptionChange(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes an entry of the abstract-looking base type by putting a 4-byte tag in front of
        /// its body, so ReadChatEntryForNetwork can create the right concrete class. The tag and
        /// body are combined into one array and written as a single block.
        /// </summary>
        static public void WriteChatEntryForNetwork(ref byte[] data, ref int offset, ChatEntryForNetwork value)
        {
            // Tag 0 stands for null here, and it is also what a value keeps when its exact type is
            // not one of the six listed below.
            uint messageId = 0;
            if(value == null) {
                messageId = 0;
            } else if(value.GetType() == typeof(ChatEntryTextForNetwork)) {
                // Each tag value has to stay identical to the one tested in
                // ReadChatEntryForNetwork. Changing either side alone makes the reader throw or
                // create the wrong class.
                messageId = 3093951556;
            } else if(value.GetType() == typeof(ChatEntryTextWithAvatarDBIDForNetwork)) {
                messageId = 3726986939;
            } else if(value.GetType() == typeof(ChatEntryGuildOperationForNetwork)) {
                messageId = 1652231303;
            } else if(value.GetType() == typeof(ChatEntryDonationNoticeForNetwork)) {
                messageId = 2962914796;
            } else if(value.GetType() == typeof(ChatEntryFriendlyGameNoticeForNetwork)) {
                messageId = 1299696457;
            } else if(value.GetType() == typeof(ChatEntrySystemMessageForNetwork)) {
                messageId = 3541857671;
            }
            // A null entry gets an empty body, so the only thing written for it is a 4-byte tag of
            // 0.
            byte[] msg_data = value == null ? new byte[0] : value.SerializeMessage();
            // The combined array is 4 bytes longer than the body. For example, a 10-byte body
            // gives a 14-byte block with the tag in bytes 0 to 3 and the body in bytes 4 to 13.
            byte[] taggedMessage = new byte[msg_data.Length + 4];
            // The uint tag is also converted with BitConverter, so the reader's ToUInt32 sees the
            // same 4 bytes in the same order.
            Array.Copy(BitConverter.GetBytes(messageId), 0, taggedMessage, 0, 4);
            Array.Copy(msg_data, 0, taggedMessage, 4, msg_data.Length);
            // The whole tagged block goes through WriteByteArray, so the length the reader sees
            // counts the tag as well as the body.
            WriteByteArray(ref data, ref offset, taggedMessage);
        }

        /// <summary>
        /// Unlike the other list writers, null elements are handled: each one is written as a tag
        /// of 0 and comes back as a null element in the list.
        /// </summary>
        static public void WriteListChatEntryForNetwork(ref byte[] data, ref int offset, List<ChatEntryForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the outer length, then the 4-byte tag, then builds the matching concrete class and
        /// fills it from the len - 4 bytes that remain. For a 14-byte block, the tag is read first
        /// and the last 10 bytes become the body.
        /// </summary>
        static public ChatEntryForNetwork ReadChatEntryForNetwork(byte[] data, ref int offset)
        {
            // The validated length covers the tag plus the body, because the writer counted both.
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            // The tag sits right after the length, so the offset is now 4 past the length field.
            uint messageId = BitConverter.ToUInt32(data, offset);
            offset += 4;
            // Stays null only for tag 0. Every other known tag assigns a new instance below.
            ChatEntryForNetwork result = null;
            // A null entry written by WriteChatEntryForNetwork reads back as length 4 and tag 0,
            // so the skip below adds 0 and the method returns null.
            if (messageId == 0) {
                // Any body after a tag of 0 is skipped so the next read starts at the right place.
                offset += Math.Max(len - 4, 0);
                return result;
            } else if (messageId == 3093951556) {
                result = new ChatEntryTextForNetwork();
            } else if (messageId == 3726986939) {
                result = new ChatEntryTextWithAvatarDBIDForNetwork();
            } else if (messageId == 1652231303) {
                result = new ChatEntryGuildOperationForNetwork();
            } else if (messageId == 2962914796) {
                result = new ChatEntryDonationNoticeForNetwork();
            } else if (messageId == 1299696457) {
                result = new ChatEntryFriendlyGameNoticeForNetwork();
            } else if (messageId == 3541857671) {
                result = new ChatEntrySystemMessageForNetwork();
            } else {
                // At this point the offset has already moved past the length and the tag, so after
                // catching this, the caller's offset no longer points at the start of the entry.
                throw new ArgumentException("Unknown chat entry message id: " + messageId, "data");
            }
            // Removes the tag's 4 bytes from the length so that only the body is copied.
            len -= 4;
            // A length under 4 cannot hold a tag, and it is rejected here once the tag has been
            // identified.
            if (len < 0)
            {
                throw new ArgumentOutOfRangeException("data", "Message length is smaller than its header.");
            }
            // For a 14-byte block this is 10 bytes. A body of 0 bytes is allowed and gives an
            // empty array.
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            // The concrete object parses only its own body. The tag it was chosen by is not passed
            // in.
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Entries may come back as null when their tag is 0, so callers walking the result have to
        /// allow for null elements.
        /// </summary>
        static public List<ChatEntryForNetwork> ReadListChatEntryForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryForNetwork> result = new List<ChatEntryForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryForNetwork v = ReadChatEntryForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a text entry without a type tag. Bytes written here can only be read with
        /// ReadChatEntryTextForNetwork and not with ReadChatEntryForNetwork, which expects a tag
        /// first.
        /// </summary>
        static public void WriteChatEntryTextForNetwork(ref byte[] data, ref int offset, ChatEntryTextForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes a count and then untagged text entries, which pairs with
        /// ReadListChatEntryTextForNetwork.
        /// </summary>
        static public void WriteListChatEntryTextForNetwork(ref byte[] data, ref int offset, List<ChatEntryTextForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryTextForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads an untagged text entry. The 4 bytes after the length are treated as the start of
        /// the body, not as a tag.
        /// </summary>
        static public ChatEntryTextForNetwork ReadChatEntryTextForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntryTextForNetwork result = new ChatEntryTextForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Reads a count and then that many untagged text entries.
        /// </summary>
        static public List<ChatEntryTextForNetwork> ReadListChatEntryTextForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryTextForNetwork> result = new List<ChatEntryTextForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryTextForNetwork v = ReadChatEntryTextForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes this entry type without a tag. The same type goes through the tagged path when it
        /// is written as a ChatEntryForNetwork.
        /// </summary>
        static public void WriteChatEntryTextWithAvatarDBIDForNetwork(ref byte[] data, ref int offset, ChatEntryTextWithAvatarDBIDForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListChatEntryTextWithAvatarDBIDForNetwork(ref byte[] data, ref int offset, List<ChatEntryTextWithAvatarDBIDForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryTextWithAvatarDBIDForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads an untagged entry of this type, using the same length check as the other single
        /// readers.
        /// </summary>
        static public ChatEntryTextWithAvatarDBIDForNetwork ReadChatEntryTextWithAvatarDBIDForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntryTextWithAvatarDBIDForNetwork result = new ChatEntryTextWithAvatarDBIDForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ChatEntryTextWithAvatarDBIDForNetwork> ReadListChatEntryTextWithAvatarDBIDForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryTextWithAvatarDBIDForNetwork> result = new List<ChatEntryTextWithAvatarDBIDForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryTextWithAvatarDBIDForNetwork v = ReadChatEntryTextWithAvatarDBIDForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a guild-operation entry without a tag, as its serialized bytes alone.
        /// </summary>
        static public void WriteChatEntryGuildOperationForNetwork(ref byte[] data, ref int offset, ChatEntryGuildOperationForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListChatEntryGuildOperationForNetwork(ref byte[] data, ref int offset, List<ChatEntryGuildOperationForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryGuildOperationForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the untagged form of this entry, which is not the same layout the tagged reader
        /// expects.
        /// </summary>
        static public ChatEntryGuildOperationForNetwork ReadChatEntryGuildOperationForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntryGuildOperationForNetwork result = new ChatEntryGuildOperationForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ChatEntryGuildOperationForNetwork> ReadListChatEntryGuildOperationForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryGuildOperationForNetwork> result = new List<ChatEntryGuildOperationForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryGuildOperationForNetwork v = ReadChatEntryGuildOperationForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a donation-notice entry untagged; choosing the typed or the tagged writer decides
        /// which reader can parse the result.
        /// </summary>
        static public void WriteChatEntryDonationNoticeForNetwork(ref byte[] data, ref int offset, ChatEntryDonationNoticeForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListChatEntryDonationNoticeForNetwork(ref byte[] data, ref int offset, List<ChatEntryDonationNoticeForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryDonationNoticeForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one untagged donation-notice entry and moves the offset past its length prefix and
        /// body.
        /// </summary>
        static public ChatEntryDonationNoticeForNetwork ReadChatEntryDonationNoticeForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntryDonationNoticeForNetwork result = new ChatEntryDonationNoticeForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ChatEntryDonationNoticeForNetwork> ReadListChatEntryDonationNoticeForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryDonationNoticeForNetwork> result = new List<ChatEntryDonationNoticeForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryDonationNoticeForNetwork v = ReadChatEntryDonationNoticeForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes the untagged form of this entry type.
        /// </summary>
        static public void WriteChatEntryFriendlyGameNoticeForNetwork(ref byte[] data, ref int offset, ChatEntryFriendlyGameNoticeForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListChatEntryFriendlyGameNoticeForNetwork(ref byte[] data, ref int offset, List<ChatEntryFriendlyGameNoticeForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntryFriendlyGameNoticeForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the untagged form of this entry type from a checked length and a private copy of
        /// its bytes.
        /// </summary>
        static public ChatEntryFriendlyGameNoticeForNetwork ReadChatEntryFriendlyGameNoticeForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntryFriendlyGameNoticeForNetwork result = new ChatEntryFriendlyGameNoticeForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ChatEntryFriendlyGameNoticeForNetwork> ReadListChatEntryFriendlyGameNoticeForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntryFriendlyGameNoticeForNetwork> result = new List<ChatEntryFriendlyGameNoticeForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntryFriendlyGameNoticeForNetwork v = ReadChatEntryFriendlyGameNoticeForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a system-message entry without a type tag.
        /// </summary>
        static public void WriteChatEntrySystemMessageForNetwork(ref byte[] data, ref int offset, ChatEntrySystemMessageForNetwork value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListChatEntrySystemMessageForNetwork(ref byte[] data, ref int offset, List<ChatEntrySystemMessageForNetwork> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteChatEntrySystemMessageForNetwork(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a system-message entry written by the untagged writer.
        /// </summary>
        static public ChatEntrySystemMessageForNetwork ReadChatEntrySystemMessageForNetwork(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ChatEntrySystemMessageForNetwork result = new ChatEntrySystemMessageForNetwork();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ChatEntrySystemMessageForNetwork> ReadListChatEntrySystemMessageForNetwork(byte[] data, ref int offset)
        {
            List<ChatEntrySystemMessageForNetwork> result = new List<ChatEntrySystemMessageForNetwork>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ChatEntrySystemMessageForNetwork v = ReadChatEntrySystemMessageForNetwork(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes one report request as its serialized bytes.
        /// </summary>
        static public void WriteRequestReportChatUser(ref byte[] data, ref int offset, RequestReportChatUser value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListRequestReportChatUser(ref byte[] data, ref int offset, List<RequestReportChatUser> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteRequestReportChatUser(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one report request, throwing before any copy if the length prefix is negative or
        /// runs past the data.
        /// </summary>
        static public RequestReportChatUser ReadRequestReportChatUser(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            RequestReportChatUser result = new RequestReportChatUser();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<RequestReportChatUser> ReadListRequestReportChatUser(byte[] data, ref int offset)
        {
            List<RequestReportChatUser> result = new List<RequestReportChatUser>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestReportChatUser v = ReadRequestReportChatUser(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes one report response as its serialized bytes.
        /// </summary>
        static public void WriteResponseReportChatUser(ref byte[] data, ref int offset, ResponseReportChatUser value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListResponseReportChatUser(ref byte[] data, ref int offset, List<ResponseReportChatUser> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteResponseReportChatUser(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one report response and advances the offset by 4 plus its body length.
        /// </summary>
        static public ResponseReportChatUser ReadResponseReportChatUser(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ResponseReportChatUser result = new ResponseReportChatUser();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        static public List<ResponseReportChatUser> ReadListResponseReportChatUser(byte[] data, ref int offset)
        {
            List<ResponseReportChatUser> result = new List<ResponseReportChatUser>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseReportChatUser v = ReadResponseReportChatUser(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a GameLobbyMember the same way as the chat messages, as its serialized bytes.
        /// </summary>
        static public void WriteGameLobbyMember(ref byte[] data, ref int offset, GameLobbyMember value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Writes a count and then each member, for example a count of 0 alone for an empty list.
        /// </summary>
        static public void WriteListGameLobbyMember(ref byte[] data, ref int offset, List<GameLobbyMember> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteGameLobbyMember(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one lobby member from a checked length and a private copy of its bytes.
        /// </summary>
        static public GameLobbyMember ReadGameLobbyMember(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            GameLobbyMember result = new GameLobbyMember();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Reads the member count and then each member in order.
        /// </summary>
        static public List<GameLobbyMember> ReadListGameLobbyMember(byte[] data, ref int offset)
        {
            List<GameLobbyMember> result = new List<GameLobbyMember>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                GameLobbyMember v = ReadGameLobbyMember(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a ping request as its serialized bytes, with no tag.
        /// </summary>
        static public void WriteClientPingRequest(ref byte[] data, ref int offset, ClientPingRequest value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        static public void WriteListClientPingRequest(ref byte[] data, ref int offset, List<ClientPingRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var value in values)
            {
                WriteClientPingRequest(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a ping request, which gets the same length check as every other single reader
        /// here.
        /// </summary>
        static public ClientPingRequest ReadClientPingRequest(byte[] data, ref int offset)
        {
            int len = ReadPayloadLength(data, offset);
            offset += 4;
            ClientPingRequest result = new ClientPingRequest();
            byte[] temp = new byte[len];
            Array.Copy(data, offset, temp, 0, len);
            offset += len;
            result.DeserializeMessage(temp);
            return result;
        }

        /// <summary>
        /// Reads a count of ping requests and then each request in turn.
        /// </summary>
        static public List<ClientPingRequest> ReadListClientPingRequest(byte[] data, ref int offset)
        {
            List<ClientPingRequest> result = new List<ClientPingRequest>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ClientPingRequest v = ReadClientPingRequest(data, ref offset);
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Writes a ping response as its serialized bytes through WriteByteArray.
        /// </summary>
        static public void WriteClientPingResponse(ref byte[] data, ref int offset, ClientPingResponse value)
        {
            byte[] msg_data = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, msg_data);
        }

        /// <summary>
        /// Shared by every single reader and by the tagged reader. It reads a 4-byte length at
        /// offset and makes sure that many bytes follow the length field, leaving the offset
        /// unchanged.
        /// </summary>
        private static int ReadPayloadLength(byte[] data, int offset)
        {
            // If fewer than 4 bytes remain at offset, BitConverter throws here, before the range
            // check below.
            int len = BitConverter.ToInt32(data, offset);
            // The bound counts the 4 length bytes themselves. With data.Length 20 and offset 4, a
            // len of 12 passes because 20 - 4 - 4 = 12, while 13 throws. A negative len is
            // rejected so that neither new byte[len] nor Array.Copy sees it.
            if (len < 0 || len > data.Length - offset - 4)
            {
                // Uses the same parameter name, "data", as the exceptions thrown in
                // ReadChatEntryForNetwork, so callers see one parameter name for every bad-length
                // case.
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the available data.");
            }
            return len;
        }
    }
}
