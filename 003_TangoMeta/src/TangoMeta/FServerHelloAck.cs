using System;

namespace TangoMeta
{
    /// <summary>
    /// Sent when the server acknowledges a client's request to connect.
    /// </summary>
    public class FServerHelloAck : Messages.BaseMessage
    {
        public const string MessageName = "HA";
        private const uint cCurrentBinaryVersion = 1;

        /// <summary>
        /// ID that was assigned to this server connection.
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// Server capabilities
        /// </summary>
        public ServerCapabilities Capabilities { get; set; }

        /// <summary>
        /// Auth systems the server supports.
        /// </summary>
        public AuthSystem AuthSupported { get; set; }

        /// <summary>
        /// The version string of the server that sent this message.
        /// </summary>
        public string ServerString { get; set; }

        public override string GetMessageName() { return FServerHelloAck.MessageName; }
        public override bool ChildBinRead(FBinReader reader)
        {
            uint version = reader.ReadUInt();
            // A newer message may carry fields this reader cannot place, so it is refused rather
            // than misread.
            if( version > cCurrentBinaryVersion )
            {
                FCoreUtil.Warning("FServerHelloAck packet version ({0}) is a higher than we understand ({1})",
                    version, cCurrentBinaryVersion );
                return false;
            }

            // Field order must match ChildBinWrite exactly; flags travel as 64-bit values.
            this.Capabilities = (ServerCapabilities)reader.ReadUlong();
            this.ConnectionId = reader.ReadNullableString();
            this.AuthSupported = (AuthSystem)reader.ReadUlong();

            // ServerString only exists from version 1 on; a version 0 message leaves it unset.
            if( version >= 1 )
            {
                this.ServerString = reader.ReadNullableString();
            }

            return true;
        }

        public override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);

            writer.Write((UInt64)this.Capabilities);
            writer.WriteNullableString(this.ConnectionId);
            writer.Write((UInt64)this.AuthSupported);
            // Always written because this writer emits the current version, which includes
            // ServerString.
            writer.WriteNullableString(this.ServerString);
        }
    }
}
