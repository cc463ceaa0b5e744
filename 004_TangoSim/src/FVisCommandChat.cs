namespace TangoSim
{
    /// <summary>
    /// Command to alert the Vis that there is a chat message coming into the game
    /// </summary>
    public class FVisCommandChat : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Chat; }
        }

        /// <summary>
        /// The player who sent the chat
        /// </summary>
        public int PlayerID = -1;
        
        public string Message = string.Empty;

        /// <summary>
        /// If this is false it will be handled as quick chat
        /// </summary>
        public bool Notify = false;

        /// <summary>
        /// If this was triggered on concede (not playerID specific)
        /// </summary>
        public bool OnConcede = false;

        /// <summary>
        /// Used by networking; fields keep their defaults until NetRead fills them in.
        /// </summary>
        public FVisCommandChat() { }

        /// <summary>
        /// playerID is stored as given, including when onConcede is true, since the concede case is
        /// not tied to a player.
        /// </summary>
        public FVisCommandChat(int playerID, string message, bool notify, bool onConcede)
        {
            PlayerID = playerID;
            Message = message;
            Notify = notify;
            OnConcede = onConcede;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            // Write order is ID, message, notify, concede, and NetRead has to match it exactly.
            writer.Write(PlayerID);
            writer.Write(Message);
            writer.Write(Notify);
            writer.Write(OnConcede);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);
            PlayerID = reader.ReadInt();
            Message = reader.ReadString();
            Notify = reader.ReadBool();
            OnConcede = reader.ReadBool();
        }
    }
}
