/*
 * Defines the messages exchanged with the game server and their binary wire form. Each message is
 * a subclass, and its CommandType tag is written first as an int. CreateFromNet reads that tag,
 * finds the subclass through the CreatesAttribute on the matching CommandTypes member, creates it
 * with its public parameterless constructor and lets it read the rest. Each subclass calls the
 * base write or read first, so SenderLocalID follows the tag, and then handles its own fields in
 * the same order on both sides. ShouldAck marks which messages expect an acknowledgement; Connect,
 * Ping and Ack return false.
 */
using BXPCoreUtil;
using System;
using System.Reflection;

namespace TangoSim
{
public class FServerCommand
{
    /// <summary>
    /// Restricted to fields so it can tag enum members; CreateFromType reads it back from an enum
    /// value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CreatesAttribute : System.Attribute
    {
        public CreatesAttribute(Type type)
        {
            CreatesType = type;
        }

        public readonly Type CreatesType;
    }

    public enum CommandTypes
    {
        /// <summary>
        /// Has no CreatesAttribute, so CreateFromType returns null for it. The other members take
        /// consecutive values from 0 in declaration order, and those ints go on the wire, so
        /// inserting or reordering members changes the wire format.
        /// </summary>
        Invalid = -1,

        [CreatesAttribute(typeof(FServerCommandConnect))]
        Connect,

        [CreatesAttribute(typeof(FServerCommandSim))]
        Sim,

        [CreatesAttribute(typeof(FServerCommandSync))]
        Sync,

        [CreatesAttribute(typeof(FServerCommandClientReady))]
        ClientReady,

        [CreatesAttribute(typeof(FServerCommandTaunt))]
        Taunt,

        [CreatesAttribute(typeof(FServerCommandChat))]
        Chat,

        [CreatesAttribute(typeof(FServerCommandPing))]
        Ping,
        
        [CreatesAttribute(typeof(FServerCommandBeginGameplay))]
        BeginGameplay,
        
        [CreatesAttribute(typeof(FServerCommandAck))]
        Ack,
 
        [CreatesAttribute(typeof(FServerCommandDisconnect))]
        Disconnect,
    }

    //  Must be overridden
    public virtual CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Invalid;
        }
    }

    public int SenderLocalID
    {
        get
        {
            return mSenderLocalID;
        }

        set
        {
            mSenderLocalID = value;
        }
    }

    public virtual bool ShouldAck
    {
        get
        {
            //  Most commands should be acked. Client must set a unique SenderLocalID to do this
            return true;
        }
    }

    
    
    public FServerCommand()
    {
    }


    /// <summary>
    /// For a chat message the bytes are the Chat tag as an int, the SenderLocalID int, then the
    /// message string.
    /// </summary>
    public void NetWrite(FBinWriter writer)
    {
        writer.Write((int)CommandType);
        NetWriteInternal(writer);
    }

    protected virtual void NetWriteInternal(FBinWriter writer)
    {
        writer.Write(mSenderLocalID);
    }

    protected virtual void NetReadInternal(FBinReader reader)
    {
        mSenderLocalID = reader.ReadInt();
    }

    /// <summary>
    /// Returns null when the tag has no usable CreatesAttribute, leaving the stream just after the
    /// tag.
    /// </summary>
    public static FServerCommand CreateFromNet(FBinReader reader)
    {
        CommandTypes commandType = (CommandTypes)reader.ReadInt();
        FServerCommand command = CreateFromType(commandType);
        if (command == null)
        {
            return null;
        }
        command.NetReadInternal(reader);
        return command;
    }

    /// <summary>
    /// The attribute's type must derive from FServerCommand and have a public parameterless
    /// constructor for Activator to build it.
    /// </summary>
    public static FServerCommand CreateFromType(CommandTypes commandType)
    {
        CreatesAttribute attrib = FEnum.GetEnumAttrib<CreatesAttribute>(commandType);
        if (attrib == null
            || !typeof(FServerCommand).IsAssignableFrom(attrib.CreatesType))
        {
            return null;
        }

        return Activator.CreateInstance(attrib.CreatesType) as FServerCommand;
    }

    /// <summary>
    /// Produces text such as "ServerCommand Chat(SenderLocalID: 3) -- Message: hi".
    /// </summary>
    public override string ToString()
    {
        return "ServerCommand " + CommandType + "(SenderLocalID: " + SenderLocalID + ") -- " + ToStringInternal();
    }

    public virtual string ToStringInternal()
    {
        return "";
    }

    /// <summary>
    /// Stays -1 until a sender assigns a value.
    /// </summary>
    protected int mSenderLocalID = -1;
}

public class FServerCommandConnect : FServerCommand
{
    public FServerCommandConnect()
    {
    }


    public int CoreBuildNumber;
    public string VersionString = null;
    public Guid ClientGuid;
    public GameServerClient GameServerClient;
    public bool ClientReconnect;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Connect;
        }
    }

    public override bool ShouldAck
    {
        get
        {
            //  Connect messages don't need to be acked at the binary encoding level because the client
            //  doesn't know if data has been received by the server yet. Client connection timeout must be handled
            //  explicitly. The client must also retry connection attempts until they succeed.
            return false;
        }
    }

    /// <summary>
    /// The field order must match NetReadInternal exactly, and the same true flag is passed to the
    /// binary-object write and read.
    /// </summary>
    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer);          
        writer.Write(CoreBuildNumber);
        writer.Write(VersionString);
        writer.Write(ClientGuid);
		writer.Write(GameServerClient, true);
        writer.Write(ClientReconnect);
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        CoreBuildNumber = reader.ReadInt();
        VersionString = reader.ReadString();
        ClientGuid = reader.ReadGuid();
        GameServerClient = reader.ReadBinaryObject<GameServerClient>(true);
        ClientReconnect = reader.ReadBool();
    }

    public override string ToStringInternal()
    {
        return "Client guid: " + ClientGuid + " version: " + VersionString + ", ClientReconnect: " + ClientReconnect;
    }
}



public class FServerCommandSim : FServerCommand
{
    public FServerCommandSim()
    {
    }

    /// <summary>
    /// Written through its own NetWrite and rebuilt by FSimCommand.CreateFromNet, so its layout is
    /// defined there.
    /// </summary>
    public FSimCommand SimCommand;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Sim;
        }
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer);
        SimCommand.NetWrite(writer); 
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        SimCommand = FSimCommand.CreateFromNet(reader);
    }

    public override string ToStringInternal()
    {
        if (SimCommand == null)
        {
            return "null command";
        }

        return SimCommand.ToString();   
    }
}

public class FServerCommandSync : FServerCommand
{
    public FServerCommandSync()
    {
    }

    /// <summary>
    /// The step the hash belongs to; the hash follows it on the wire.
    /// </summary>
    public int StepNumber;
    public FSimSyncHash ClientHash;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Sync;
        }
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer); 
        writer.Write(StepNumber);  
        ClientHash.NetWrite(writer); 
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        StepNumber = reader.ReadInt();
        ClientHash = FSimSyncHash.CreateFromNet(reader);
    }

    public override string ToStringInternal()
    {
        string toStr = "StepNumber: " + StepNumber + ", ClientHash: ";

        if (ClientHash != null)
        {
            toStr += ClientHash.ToString();
        }
        else
        {
            toStr += "null";
        }

        return toStr;   
    }
}

public class FServerCommandClientReady : FServerCommand
{
    public FServerCommandClientReady()
    {
    }


    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.ClientReady;
        }
    }
}

public class FServerCommandTaunt : FServerCommand
{
    public FServerCommandTaunt()
    {
    }


    public string TauntName;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Taunt;
        }
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer);
        writer.Write(TauntName);
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        TauntName = reader.ReadString();
    }

    public override string ToStringInternal()
    {
        return "TauntName: " + TauntName;   
    }
}

public class FServerCommandChat : FServerCommand
{
    public FServerCommandChat()
    {
    }

    public string Message;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Chat;
        }
    }

    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer);
        writer.Write(Message);
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        Message = reader.ReadString();
    }

    public override string ToStringInternal()
    {
        return "Message: " + Message;   
    }
}

public class FServerCommandPing : FServerCommand
{
    /// <summary>
    /// Written and read through the DateTime methods of the writer and reader; this class declares
    /// no constructor, so Activator uses the default one.
    /// </summary>
    public DateTime SendTime;

    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.Ping;
        }
    }

    public override bool ShouldAck
    {
        get
        {
            return false;
        }
    }


    protected override void NetWriteInternal(FBinWriter writer)
    {
        base.NetWriteInternal(writer);
        writer.Write(SendTime);
    }

    protected override void NetReadInternal(FBinReader reader)
    {
        base.NetReadInternal(reader);
        SendTime = reader.ReadDateTime();
    }

    public override string ToStringInternal()
    {
        return "SendTime: " + SendTime;   
    }
}

public class FServerCommandBeginGameplay : FServerCommand
{
    public FServerCommandBeginGameplay()
    {
    }


    public override CommandTypes CommandType 
    { 
        get
        {
            return CommandTypes.BeginGameplay;
        }
    }
}


	public class FServerCommandAck : FServerCommand
	{

		/// <summary>
		/// The only payload after SenderLocalID.
		/// </summary>
		public int MessageID = 0;

		public override CommandTypes CommandType { get { return CommandTypes.Ack; } }
		public override bool ShouldAck { get { return false; } }

		protected override void NetWriteInternal(FBinWriter writer)
		{
			base.NetWriteInternal(writer);
			writer.Write(MessageID);
		}
		protected override void NetReadInternal(FBinReader reader)
		{
			base.NetReadInternal(reader);
			MessageID = reader.ReadInt();
		}
		
		public override string ToStringInternal()
		{
			return "MessageID: " + MessageID;
		}
	}
	/// <summary>
	/// Keeps the base ShouldAck value of true.
	/// </summary>
	public class FServerCommandDisconnect : FServerCommand
	{
		/// <summary>
		/// Written as a nullable string, so a null Detail round-trips.
		/// </summary>
		public string Detail { get; set; }

		public override CommandTypes CommandType { get { return CommandTypes.Disconnect; } }
		
		protected override void NetWriteInternal(FBinWriter writer)
		{
			base.NetWriteInternal(writer);
			writer.WriteNullableString(Detail);
		}
		protected override void NetReadInternal(FBinReader reader)
		{
			base.NetReadInternal(reader);
			Detail = reader.ReadNullableString();
		}
	}
}
