/*
 * Message that tells the client about its session: whether it can resume, lobby and matchmaking
 * IDs, the game server address, port and keys, and any acknowledged messages queued for delivery.
 * ChildBinWrite always writes the version 3 layout, while ChildBinRead also accepts versions 0 to
 * 2, converting an old numeric address to text and filling in fields that older versions lack.
 * IsCarryingMessage lets a caller ask whether a queued message of a given type is present.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TangoSim;

namespace TangoMeta.Messages
{
	public class SessionStateResult : BaseMessage
	{
		public const string MessageName = "SSR";
        private const uint cCurrentBinaryVersion = 3;
        private const uint cBinaryVersionAddGameStateId = 3;

		public bool CanResume { get; set; }
		public ulong LobbyID { get; set; }

		public bool IsMatchmaking { get; set; }
		public ulong MatchmakingGameID { get; set; }

		public string GameAddress { get; set; }
		public uint GamePort { get; set; }
		public Guid? GameJoinKey { get; set; }
        public Guid? GameStateId { get; set; }

        public List<AckedMessageCarrier> QueuedMessages { get; set; }

		public SessionStateResult()
		{
			// Starts with an empty address and an empty queue; a version 0 stream leaves the queue
			// as this empty list.
			GameAddress = "";
			QueuedMessages = new List<AckedMessageCarrier>();
		}

		public override string GetMessageName()
		{
			return MessageName;
		}

		public bool IsCarryingMessage(Type searchType)
		{
			if (QueuedMessages != null)
			{
				for (Int32 i = 0; i < QueuedMessages.Count; ++i)
				{
					// Compares exact runtime types, so a message whose type derives from
					// searchType does not match.
					if (QueuedMessages[i].CarriedMessage.GetType() == searchType)
					{
						return true;
					}
				}
			}

			return false;
		}

        public override bool ChildBinRead(FBinReader reader)
        {
            uint version = reader.ReadUInt();
            if (version > cCurrentBinaryVersion)
            {
                FCoreUtil.Warning("SessionStateResult packet version ({0}) is a higher than we understand ({1})", version, cCurrentBinaryVersion);
                return false;
            }

            CanResume = reader.ReadBool();
            IsMatchmaking = reader.ReadBool();
            LobbyID = reader.ReadUlong();
            MatchmakingGameID = reader.ReadUlong();

            // Versions 0 and 1 store the IPv4 address as a number. It is narrowed to 32 bits,
            // split into bytes in machine byte order and formatted, so on a little-endian machine
            // 0x0100007F gives 127.0.0.1.
            if (version <= 1)
            {
                ulong intIP = reader.ReadUlong();
                GameAddress = new IPAddress(BitConverter.GetBytes(Convert.ToUInt32(intIP))).ToString();
            }
            else
            {
                GameAddress = reader.ReadString();
            }

            GamePort = reader.ReadUInt();

            // From version 3 both keys are nullable; version 2 and below carry a plain join key
            // and no state ID.
            if (version >= cBinaryVersionAddGameStateId)
            {
                GameJoinKey = reader.ReadNullableGuid();
                GameStateId = reader.ReadNullableGuid();
            }
            else
            {
                GameJoinKey = reader.ReadGuid();
                GameStateId = null;
            }

            // Version 0 streams end before the queue, so the empty list from the constructor
            // remains.
            if (version >= 1)
            {
                QueuedMessages = BinReadList<AckedMessageCarrier>(reader);
            }

            return true;
        }

        public override void ChildBinWrite(FBinWriter writer)
        {
            // Always the version 3 layout, so reading it back takes the string-address and
            // nullable-key branches.
            writer.Write(cCurrentBinaryVersion);
            writer.Write(CanResume);
            writer.Write(IsMatchmaking);
            writer.Write(LobbyID);
            writer.Write(MatchmakingGameID);
            writer.Write(GameAddress);
            writer.Write(GamePort);
            writer.Write(GameJoinKey);
            writer.Write(GameStateId);

            BinWriteList<AckedMessageCarrier>(writer, QueuedMessages);
        }

    }
}
