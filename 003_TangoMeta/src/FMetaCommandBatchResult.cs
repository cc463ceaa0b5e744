/*
 * Carries the outcome of a command batch back to its sender: the batch id, an optional error and
 * one result per command. AddResult serializes each result to bytes at the moment it is added, and
 * BinWrite sends those stored bytes. An object filled by BinRead has no stored bytes, so BinWrite
 * serializes its CommandResults on the spot instead. BinRead handles both the
 * byte-array-per-result layout and the older inline list layout, choosing between them by the
 * leading version number.
 */
using System.Collections.Generic;
using System.Text;

public class FMetaCommandBatchResult : IBinReadWrite
{
    public int BatchId { get; set; }
    public List<FMetaCommandResult> CommandResults { get; set; }
    public string Error { get; set; }

    private const uint cCurrentBinaryVersion = 1; // Changed for serializing the results on the child at the time they are added to the result.
    private const uint cBinaryVersionSerializedResultsOnAdd = 1; // Changed for serializing the results on the child at the time they are added to the result.

    private List<byte[]> mPreserializedCommandResults;
    
    public bool Success()
    {
        // A null Error means success; any string, even an empty one, counts as failure.
        return Error == null;
    }

    public FMetaCommandBatchResult()
    {
    }

    /// <summary>
    /// Only this constructor creates the two lists that AddResult writes into.
    /// </summary>
    public FMetaCommandBatchResult(FMetaCommandBatch batch)
    {
        CommandResults = new List<FMetaCommandResult>();
        mPreserializedCommandResults = new List<byte[]>();
        if (batch != null)
        {
            BatchId = batch.Id;
        }
    }

    public void AddResult(FMetaCommandResult result)
    {
        CommandResults.Add(result);

        FBinWriter tempWriter = new FBinWriter();
        result.BinWrite(tempWriter);

        // The bytes capture the result as it is now, so changes made to the object after this call
        // do not reach what BinWrite sends.
        byte[] serializedResult = tempWriter.GetBytes();
        mPreserializedCommandResults.Add(serializedResult);
    }

    public bool BinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();

        BatchId = reader.ReadInt();
        Error = reader.ReadNullableString();

        if (binaryVersion >= cBinaryVersionSerializedResultsOnAdd)
        {
            List<byte[]> resultsBytes = reader.ReadByteArrayList(false, false);

            // With zero results CommandResults is not assigned and keeps its prior value, which is
            // null for an object built with the parameterless constructor.
            if (resultsBytes.Count > 0)
            {
                CommandResults = new List<FMetaCommandResult>();

                for (int i = 0; i < resultsBytes.Count; ++i)
                {
                    FMetaCommandResult result = FMetaCommandResult.FromByteArray(resultsBytes[i]);
                    CommandResults.Add(result);
                }
            }
        }
        else
        {
            CommandResults = FMetaCommandResult.BinReadList(reader, false);
        }

        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(BatchId);
        writer.WriteNullableString(Error);

        // Stored bytes take priority whenever they exist; when both lists are null, the null
        // stored list itself is written.
        if (mPreserializedCommandResults != null || CommandResults == null)
        {
            writer.Write(mPreserializedCommandResults);
        }
        else if (CommandResults != null)
        {
            List<byte[]> preserializedResults = new List<byte[]>();
            for (int i = 0; i < CommandResults.Count; ++i)
            {
                FBinWriter tempWriter = new FBinWriter();
                CommandResults[i].BinWrite(tempWriter);
                byte[] serializedResult = tempWriter.GetBytes();
                preserializedResults.Add(serializedResult);
            }

            writer.Write(preserializedResults);
        }
    }
}
