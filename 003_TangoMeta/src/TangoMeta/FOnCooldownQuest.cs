/*
 * Stores a quest that is waiting out its cooldown, as its name and a DBID number. It round-trips
 * through a binary format made of a version tag, a nullable name and an int.
 */
using System;

namespace TangoMeta
{
    public class FOnCooldownQuest : IBinReadWrite
    {
        // When adding properties to this class, make sure update
        // Meta's FOnCooldownQuest class to handle the new properties.

        private const uint cCurrentVersion = 0;

        public string Name { get; set; }
        public int DBID { get; set; }

        public FOnCooldownQuest()
        {
        }

        public FOnCooldownQuest(string name, int dbid)
        {
            Name = name;
            DBID = dbid;
        }

        public bool BinRead(FBinReader reader)
        {
            try
            {
                // Only version 0 exists, so the version number is read to advance the stream but
                // does not change the layout.
                uint version = reader.ReadUInt();

                Name = reader.ReadNullableString();
                DBID = reader.ReadInt();
                return true;
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown. Name may already be set when a later read
                // fails.
                FCoreUtil.Error(String.Format("FOnCooldownQuest.BinRead threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }

        public void BinWrite(FBinWriter writer)
        {
            // This must stay in the same order as BinRead: version, name, DBID.
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(Name);
            writer.Write(DBID);
        }
    }
}
