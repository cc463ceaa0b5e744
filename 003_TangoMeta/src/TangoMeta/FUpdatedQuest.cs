/*
 * Records a quest whose progress changed, as its name and an initial progress value. It is written
 * in format version 0 as a version tag, a nullable name and an int, and read back in the same
 * order.
 */
using System;

namespace TangoMeta
{
    public class FUpdatedQuest : IBinReadWrite
    {
        // When adding properties to this class, make sure update
        // Meta's FUpdatedQuest class to handle the new properties.

        private const uint cCurrentVersion = 0;

        public string Name { get; set; }
        public int InitialProgress { get; set; }

        public FUpdatedQuest()
        {
        }

        public FUpdatedQuest(string name, int initialProgress)
        {
            Name = name;
            InitialProgress = initialProgress;
        }

        public bool BinRead(FBinReader reader)
        {
            try
            {
                // Version 0 is the only layout, so the value is read to advance the stream but
                // does not choose a branch.
                uint version = reader.ReadUInt();

                Name = reader.ReadNullableString();
                InitialProgress = reader.ReadInt();
                return true;
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so callers still see the failure.
                FCoreUtil.Error(String.Format("FUpdatedQuest.BinRead threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }

        public void BinWrite(FBinWriter writer)
        {
            // Must stay in BinRead's order: version, name, progress.
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(Name);
            writer.Write(InitialProgress);
        }
    }
}
