/*
 * Holds the outcome of a quest redemption: the quest name, its state after redemption and the meta
 * changes applied. After the base result data, the binary form holds a ushort version, the name,
 * the state as an int and the change list. Reading and writing use the same order.
 */
using System;
using System.Collections.Generic;
using TangoMeta;

public class FMetaCommandRedeemQuestResult : FMetaCommandResult
{
    string _QuestName;
    FQuest.States _QuestState;
    List<FMetaChange> _ListMetaChange;

    const ushort cCurrentBinaryVersion = 0;

    public string QuestName
    {
        get { return _QuestName; }
        set { _QuestName = value; }
    }

    public FQuest.States QuestState
    {
        get { return _QuestState; }
        protected set { _QuestState = value; }
    }

    public List<FMetaChange> ListMetaChange
    {
        get { return _ListMetaChange; }
        protected set { _ListMetaChange = value; }
    }

    public FMetaCommandRedeemQuestResult()
    {
    }

    public FMetaCommandRedeemQuestResult(string questName, FQuest.States questState, List<FMetaChange> listMetaChange)
    {
        _QuestName = questName;
        _QuestState = questState;
        _ListMetaChange = listMetaChange;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        // The version is read to keep the stream position but is not otherwise used.
        ushort version = reader.ReadUshort();

        _QuestName = reader.ReadNullableString();
        // The state is written as an int and read back with None passed as the default value.
        _QuestState = reader.ReadUnremappedEnumFromInt<FQuest.States>(FQuest.States.None);
        _ListMetaChange = FMetaChange.ReadList(reader, true);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        // Version
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(_QuestName);
        writer.Write((int)_QuestState);

        FMetaChange.WriteList(writer, _ListMetaChange);
    }
}
