/*
 * Base class and factory for messages sent from the game server to a client connection. On the
 * wire a message is its type as an int, then its ID, then whatever fields a subclass appends in
 * its NetWrite override. CreateFromNet reads the type and builds the matching subclass through the
 * Creates attribute on that enum value. The subclass then reads the rest in NetRead, and Execute
 * hands the message to a handler on FSimGameConnection.
 */
using System;

namespace TangoSim
{
    public class FGameServerMessage
    {
        public enum MessageTypes
        {
            Invalid = -1,
            [Creates(typeof(FGameServerMessageConnectResponse))]
            ConnectResponse = 0,
            [Creates(typeof(FGameServerMessageAdvanceSim))]
            AdvanceSim,
            [Creates(typeof(FGameServerMessageNewPlayerTurn))]
            NewPlayerTurn,
            [Creates(typeof(FGameServerMessageSetPlayerData))]
            SetPlayerData,
            [Creates(typeof(FGameServerMessageClientLog))]
            ClientLog,
            [Creates(typeof(FGameServerMessageTaunt))]
            Taunt,
            [Creates(typeof(FGameServerMessageChat))]
            Chat,
            [Creates(typeof(FGameServerMessageOutOfSync))]
            OutOfSync,
            [Creates(typeof(FGameServerMessagePong))]
            Pong,
            [Creates(typeof(FGameServerMessageTurnTimerUpdate))]
            TurnTimerUpdate,
            [Creates(typeof(FGameServerMessageBeginPregame))]
            BeginPregame,
            [Creates(typeof(FGameServerMessageBeginGameplay))]
            BeginGameplay,
            [Creates(typeof(FGameServerMessageDisconnect))]
            Disconnect,
            [Creates(typeof(FGameServerMessageSimCommandFailed))]
            SimCommandFailed,
            [Creates(typeof(FGameServerMessageAck))]
            Ack,
        }

        #region Member Variables

        protected int mID = -1;

        #endregion

        #region Properties

        /// <summary>
        /// Subclasses override this. It is the first int NetWrite emits, and CreateFromType turns
        /// it back into a class.
        /// </summary>
        public virtual MessageTypes MessageType
        {
            get { return MessageTypes.Invalid; }
        }
        public int ID
        {
            get { return mID; }
            set { mID = value; }
        }
        public virtual bool ShouldAck
        {
            get { return true; }
        }

        #endregion

        #region Methods

        public virtual void NetWrite(FBinWriter writer)
        {
            writer.Write((int)MessageType);
            writer.Write(mID);
        }
        /// <summary>
        /// Does not read the type int, because CreateFromNet has already consumed it before this
        /// object existed. Subclasses call this first so the read order mirrors NetWrite.
        /// </summary>
        public virtual void NetRead(FBinReader reader)
        {
            mID = reader.ReadInt();
        }

        public static FGameServerMessage CreateFromNet(FBinReader reader)
        {
            MessageTypes messageType = (MessageTypes)reader.ReadInt();
            FGameServerMessage message = CreateFromType(messageType);
            if (message == null)
            {
                return null;
            }
            
            message.NetRead(reader);
            return message;
        }
        /// <summary>
        /// Returns null when the value has no Creates attribute, as with Invalid, or when the
        /// attribute names a type not derived from this class. The created type needs a
        /// parameterless constructor for Activator.
        /// </summary>
        public static FGameServerMessage CreateFromType(MessageTypes messageType)
        {
            CreatesAttribute attrib = FEnum.GetEnumAttrib<CreatesAttribute>(messageType);
            if (attrib == null || !typeof(FGameServerMessage).IsAssignableFrom(attrib.CreatesType))
            {
                return null;
            }

            return Activator.CreateInstance(attrib.CreatesType) as FGameServerMessage;
        }

        public bool Execute(FSimGameConnection connection)
        {
            return InternalExecute(connection);
        }
        /// <summary>
        /// The base version reports the message as not handled. Each subclass shown returns true
        /// after calling its handler.
        /// </summary>
        public virtual bool InternalExecute(FSimGameConnection connection)
        {
            return false;
        }

        public override string ToString()
        {
            return GetType() + " ID: " + mID;
        }

        #endregion
    }
}
