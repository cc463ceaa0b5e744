/*
 * Groups meta commands into one numbered batch that is sent as a unit, and tracks its age, send
 * time and whether it needs an acknowledgement. AddCommand appends a command and raises the
 * master-only flag when that command's execution strategy requires it. RequiresAckedResponse and
 * DeleteOldestCommandsOfType both scan the same Commands list. RecordSendTime has to run before
 * GetTimeSinceSend returns a meaningful span. BinWrite emits the format version, Id and commands,
 * and BinRead reads them back in that same order.
 */
using System;
using System.Collections.Generic;

public class FMetaCommandBatch : IBinReadWrite
{
    private const uint cCurrentVersion = 0;

    public int Id { get; set; }
    public List<FMetaCommand> Commands { get; set; }

    protected bool mForceImmediateSend = false;
    /// <summary>
    /// Raised only in AddCommand and never cleared, so it reflects commands added that way, not
    /// ones loaded by BinRead or removed later.
    /// </summary>
    protected bool mContainsMasterOnlyCommands;

    /// <summary>
    /// Holds the default DateTime until RecordSendTime runs, so GetTimeSinceSend called before then
    /// measures from DateTime.MinValue.
    /// </summary>
    protected System.DateTime mSendTime;

    public event Action PostResult;

    [System.Runtime.Serialization.IgnoreDataMember]
    public int CommandCount
    {
        get
        {
            if (Commands == null)
                return 0;
            return Commands.Count;
        }
    }
    [System.Runtime.Serialization.IgnoreDataMember]
    public System.DateTime Created { get; protected set; }
    [System.Runtime.Serialization.IgnoreDataMember]
    public TimeSpan Age { get { return DateTime.UtcNow - Created; } }
    [System.Runtime.Serialization.IgnoreDataMember]
    public System.DateTime Sent { get { return mSendTime; } }

    public FMetaCommandBatch()
    {
        mContainsMasterOnlyCommands = false;
        // Recorded in UTC so that it matches the UtcNow that Age subtracts it from.
        Created = System.DateTime.UtcNow;
        Commands = new List<FMetaCommand>();
    }
    public FMetaCommandBatch(int id) : this()
    {
        Id = id;
    }

    public void AddCommand(FMetaCommand command)
    {
        if (Commands == null)
        {
            Commands = new List<FMetaCommand>();
        }

        Commands.Add(command);

        if (command.GetExecutionStrategy() == ExecutionStrategy.MasterOnly)
        {
            mContainsMasterOnlyCommands = true;
        }
    }

    public void ForceImmediateSend()
    {
        mForceImmediateSend = true;
    }

    public bool ImmediateSendRequested()
    {
        return mForceImmediateSend;
    }

    public bool RequiresAckedResponse()
    {
        bool result = false;
        // Stops at the first command that needs an ack, since one such command is enough for the
        // whole batch.
        for (int i = 0; i < Commands.Count; ++i)
        {
            if (Commands[i].RequireAckedResponse())
            {
                result = true;
                break;
            }
        }
        return result;
    }

    public void FirePostResult()
    {
        // Does nothing when no handler is attached.
        if (PostResult != null) PostResult();
    }

    public int DeleteOldestCommandsOfType(Type commandType, int maxToKeep)
    {
        //list of indices in the Commands list with command type commandType, oldest first
        List<int> deleteCandidates = new List<int>();
        for (int i = 0; i < Commands.Count; ++i ) 
        {
            // This is an exact type comparison, so subclasses of commandType are not counted as
            // candidates.
            if (Commands[i].GetType() == commandType)
            {
                deleteCandidates.Add(i);
            }
        }

        //Do not remove any if not > max to keep
        int numCommandsToDelete = deleteCandidates.Count - maxToKeep;

        //Each removal shifts the later indices down by one, so offset by the number already removed.
        for (int i = 0; i < numCommandsToDelete; ++i)
        {
            // Example: with matches at indices 1, 3 and 6 and maxToKeep 1, two are deleted:
            // RemoveAt(1), then RemoveAt(3 - 1 = 2). This removes the two earliest matches and
            // keeps the one that was at index 6.
            Commands.RemoveAt(deleteCandidates[i] - i);
        }

        // When there are no more matches than maxToKeep, nothing is removed and this count is zero
        // or negative.
        return numCommandsToDelete;
    }

    public bool ContainsMasterOnlyCommands()
    {
        return mContainsMasterOnlyCommands;
    }

    public void RecordSendTime()
    {
        mSendTime = System.DateTime.UtcNow;
    }

    public TimeSpan GetTimeSinceSend()
    {
        return (System.DateTime.UtcNow - mSendTime);
    }



    public bool BinRead(FBinReader reader)
    {
        uint identifier = reader.ReadUInt();

        // Older or equal versions are accepted and only a newer one is rejected; on rejection Id
        // and Commands are left untouched.
        if (identifier > cCurrentVersion)
        {
            FCoreUtil.Warning("FServerHello packet version ({0}) is a higher than we understand ({1})", identifier, cCurrentVersion);
            return false;
        }

        Id = reader.ReadInt();
        Commands = FMetaCommand.BinReadList(reader, false);

        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentVersion);
        writer.Write(Id);
        // The field order here must stay in step with BinRead.
        FMetaCommand.BinWriteList(writer, Commands);
    }
}
