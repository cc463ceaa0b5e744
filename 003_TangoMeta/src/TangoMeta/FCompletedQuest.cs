/*
 * Holds the record of a finished quest: its name, a private copy of its reward as an FMetaChange,
 * and a starting progress value. BinWrite always writes format version 1, which is the version tag
 * followed by the name, the reward and the progress. BinRead also accepts version 0, where the
 * reward was stored as a plain gold amount, and converts that amount into a loot change.
 */
using System;

namespace TangoMeta
{
    public class FCompletedQuest : IBinReadWrite
    {
        // When adding properties to this class, make sure update
        // Meta's FCompletedQuest class to handle the new properties.

        private const uint cCurrentVersion = 1;

        public string Name { get; set; }
        public FMetaChange Reward { get; set; }

        public int InitialProgress { get; set; }

        public FCompletedQuest()
        {
        }

        public FCompletedQuest(string name, FMetaChange reward, int initialProgress)
        {
            Name = name;
            // The reward is deep-copied, so later edits to the caller's FMetaChange do not reach
            // this record.
            Reward = reward.DeepCopy();
            InitialProgress = initialProgress;
        }

        public bool BinRead(FBinReader reader)
        {
            try
            {
                uint version = reader.ReadUInt();

                Name = reader.ReadNullableString();

                // In version 1 and later the full reward change is stored. In version 0 it was
                // only a gold amount.
                if (version >= 1)
                {
                    Reward = FMetaChange.Read(reader);
                }
                else
                {
                    int goldReward = reader.ReadInt();
                    // For example, an old record holding 50 becomes a "Resource.Earn.Gold" loot
                    // change for 50, so callers only ever see an FMetaChange.
                    Reward = FMetaChange.CreateFromLootString("Resource.Earn.Gold", goldReward);
                }

                InitialProgress = reader.ReadInt();
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and then rethrown, so the caller still sees the exception
                // after the fields read so far were set.
                FCoreUtil.Error(String.Format("FCompletedQuest.BinRead threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }

        public void BinWrite(FBinWriter writer)
        {
            // The field order must match BinRead: version, nullable name, reward, progress.
            writer.Write(cCurrentVersion);

            writer.WriteNullableString(Name);
            Reward.Write(writer);
            writer.Write(InitialProgress);
        }
    }
}
