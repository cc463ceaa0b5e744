/*
 * Predicted command that removes each card the player owns, then saves once.
 */
using System.Collections.Generic;
using TangoMeta;

/// <summary>
/// Removes every card the player owns.
/// </summary>
public class FMetaCommandRemoveAllCards : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FPlayerMeta player = GetMetaManager().GetPlayerMeta();
        // Iterates over a copy of the keys, so RemoveCard can change player.Cards without altering
        // the collection being enumerated.
        foreach (string cardName in new List<string>(player.Cards.Keys))
        {
            player.RemoveCard(cardName);
        }

        player.Save(true);
        return Success();
    }

    /// <summary>
    /// Only the version travels; the command has no fields.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
