/*
 * A message that carries an opaque byte payload, which starts as an empty array. ChildBinWrite
 * emits version 0 and then the payload. ChildBinRead rejects any stream version above 0, logging a
 * warning and returning false.
 */
using System;

using TangoMeta;
using TangoMeta.Messages;

namespace TangoMeta.Messages
{
    public class BotNetMessageCarrier : BaseMessage
    {
        public const string MessageName = "BNM";
        private const uint cCurrentVersion = 0;

        public byte[] Payload { get; set; }
                
        #region Interface definition overrides
        public BotNetMessageCarrier()
        {
            this.Payload = new byte[0];
        }

        public BotNetMessageCarrier(byte[] payload) : this()
        {
            this.Payload = payload;
        }

        public override string GetMessageName() { return MessageName; }

        public override bool ChildBinRead(FBinReader reader)
        {
            UInt32 version = reader.ReadUInt();
            if( version > cCurrentVersion )
            {
                FCoreUtil.Warning("BotNetMessageCarrier packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
                return false;
            }
            this.Payload = reader.ReadByteArray();
            // After a successful read, Payload is never null, even when the reader returns null,
            // so callers can take its Length without a check.
            if( this.Payload == null )
                this.Payload = new byte[0];
            return true;
        }

        public override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write(this.Payload, true);
        }

        #endregion
    }
}
