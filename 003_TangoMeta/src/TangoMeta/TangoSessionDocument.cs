namespace TangoMeta
{
    /// <summary>
    /// Class that is a container of all information we keep per every connected user
    /// </summary>
    public class TangoSessionDocument : FTangoSession
    {
        public int LastSuccessfulBatchId { get; set; }

        public bool IsEnding { get; set; }

        /// <summary>
        /// Copies by serializing and deserializing, so only fields written by BinWrite carry over;
        /// LastSuccessfulBatchId and IsEnding start at defaults.
        /// </summary>
        public static TangoSessionDocument FromTangoSession(FTangoSession session)
        {
            byte[] bytes = FBinWriter.SerializeToBytes(session);
            return FBinReader.Deserialize<TangoSessionDocument>(bytes);
        }

        /// <summary>
        /// The document-only properties are dropped in this round trip because BinWrite does not
        /// write them.
        /// </summary>
        public FTangoSession ToTangoSession()
        {
            byte[] bytes = FBinWriter.SerializeToBytes(this);
            return FBinReader.Deserialize<FTangoSession>(bytes);
        }
    }
}
