/*
 * Records one ban on an account, with its type, reason, start date, optional end date and a list
 * of timestamped text notes, and writes and reads it in binary. The notes are FTangoBanLogEntry
 * objects, and they are written and read through the object-list helpers.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FTangoPlayerBan : IBinReadWrite
    {
        private const uint cCurrentVersion = 1;

        public UInt64 AccountId { get; set; }
        public UInt64 BanId { get; set; }
        public eTangoBanType Type { get; set; }
        public eTangoBanReason BanReason { get; set; }
        public DateTime BanStartDate { get; set; }
        public DateTime? BanEndDate { get; set; }
        public List<FTangoBanLogEntry> ExternalNotes { get; set; }

        public FTangoPlayerBan()
        {
            // Starts as an empty list, so a ban with no notes still has a list to write.
            ExternalNotes = new List<FTangoBanLogEntry>();
        }

        public bool BinRead(FBinReader reader)
        {
            // Read first so that the fields after it line up with what BinWrite wrote.
            UInt32 version = reader.ReadUInt();
            AccountId = reader.ReadUlong();
            BanId = reader.ReadUlong();
            Type = (eTangoBanType)reader.ReadInt();
            BanReason = (eTangoBanReason)reader.ReadInt();
            BanStartDate = reader.ReadDateTime();
            // The end date is stored as a flag followed by a date only when the flag is true,
            // which is how a null BanEndDate is kept.
            bool hasEndTime = reader.ReadBool();
            if (hasEndTime)
            {
                BanEndDate = reader.ReadDateTime();
            }
            ExternalNotes = reader.ReadBinaryObjectList<FTangoBanLogEntry>(false);
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(AccountId);
            writer.Write(BanId);
            writer.Write((int)Type);
            writer.Write((int)BanReason);
            writer.Write(BanStartDate);

            // A null BanEndDate writes only false; BinRead then reads no date.
            bool hasEndTime = BanEndDate != null;
            writer.Write(hasEndTime);
            if (hasEndTime)
            {
                writer.Write(BanEndDate.Value);
            }
            writer.WriteBinaryObjectList(ExternalNotes, false);
        }
    }

    /// <summary>
    /// A single note: only the date and the text, in that order, with no version word.
    /// </summary>
    public class FTangoBanLogEntry: IBinReadWrite
    {
        public DateTime CreatedOn { get; set; }
        public string EnteredText { get; set; }

        public bool BinRead(FBinReader reader)
        {
            CreatedOn = reader.ReadDateTime();
            EnteredText = reader.ReadString();
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(CreatedOn);
            writer.Write(EnteredText);
        }
    }
}
