/*
 * Turns every seal the player holds into ink in one predicted command. ExecuteInternal walks a
 * copy of the seals, adds each count times its rarity's ink value, and removes each seal. It then
 * applies one Earn Ink change, saves, and returns the changes with per-rarity counts.
 */
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using TangoSim;

public class FMetaCommandConvertSealsToInk : FMetaCommand
{
	const uint cCurrentBinaryVersion = 0;

	public FMetaCommandConvertSealsToInk()
	{
	}
	
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.Crafting;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        var metaMgr = GetMetaManager();
        var pm = metaMgr.GetPlayerMeta();
        var context = GetAwardContext();
		context.PushSource(TangoMeta.FAwardSource.CreateGeneric(TangoMeta.AwardSource.Crafting));

        Dictionary<int, int> convertedCards = new Dictionary<int, int>();

        int totalInk = 0;
        // ToList copies the seals first, so RemoveSeal inside the loop does not change the
        // sequence being enumerated.
        var sealsList = pm.Seals.ToList();
        foreach (var seal in sealsList)
        {
            var rarityData = FSimProtoCardManager.GetCardRarityByDBID(seal.Key);
            // Seals with no rarity data add no ink but are still removed below; for example, 3
            // seals at InkValue 5 add 15.
            if (rarityData != null)
            {
                totalInk += seal.Value * rarityData.InkValue;

                // add the card to our list for replay and UI purposes
                if (convertedCards.ContainsKey(rarityData.DBID))
                    convertedCards[rarityData.DBID] += seal.Value;
                else
                    convertedCards.Add(rarityData.DBID, seal.Value);
            }

            pm.RemoveSeal(seal.Key);
        }

        var changes = new List<FMetaChange>();
        {
            // With no seals this change is still applied, earning 0 ink.
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Earn, ResourceType.Ink, totalInk));
        }


        pm.ApplyMetaChanges(changes, metaMgr);
        pm.Save(true);

        return new FMetaCommandConvertExtraCardsResult(changes, convertedCards);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        var binaryVersion = reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
