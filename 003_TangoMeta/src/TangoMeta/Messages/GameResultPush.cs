/*
 * Pushes an FPlayerGameEndResult under the name GRP, as a version word followed by the result
 * object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
    public class GameResultPush : BaseMessage
    {
        public const string MessageName = "GRP";
        private const uint cCurrentBinaryVersion = 0;
        
        public FPlayerGameEndResult    		GameEndResult 					{ get; set; }

        public GameResultPush()
        {
        }
        
        public override bool ChildBinRead(FBinReader reader)
        {
            // The version is read but not bounded, so newer versions are parsed with the current
            // layout. The write below uses the same default form of the binary-object call, which
            // keeps the two sides in step.
            uint binaryVersion = reader.ReadUInt();
            if (binaryVersion >= 0)
            {
				GameEndResult = reader.ReadBinaryObject<FPlayerGameEndResult>();
            }
            else
            {
				GameEndResult = reader.ReadBinaryObject<FPlayerGameEndResult>(false);
			}

            return true;
        }
		
		public override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(GameEndResult);
		}

        public override string GetMessageName()
        {
            return MessageName;
        }
    }
}
