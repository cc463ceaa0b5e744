/*
 * Grants a one-time amount of gems or ink during the teaching flow, guarded by one player flag per
 * resource. ExecuteInternal earns Quantity and sets the matching flag only when that flag is not
 * yet set. It then saves the player and returns a result echoing Type and Quantity, whether or not
 * anything was granted.
 */
using System;
using TangoSim;
using TangoMeta;

public class FMetaCommandCollectTeachingResource : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    // input
    public ResourceType Type { get; set; }
    public int Quantity { get; set; }

    public FMetaCommandCollectTeachingResource() { }

    public FMetaCommandCollectTeachingResource(ResourceType type, int quantity)
    {
        Type = type;
        Quantity = quantity;
    }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }
    protected override AwardProvider GetAwardProvider() { return AwardProvider.TeachingFlow; }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.TeachingFlow));

        // Any ResourceType other than Gems or Ink grants nothing and sets no flag, but the player
        // is still saved.
        switch (Type)
        {
            case ResourceType.Gems:
                if (!playerMeta.HasLootedRandomCraftingGems)
                {
                    // Earning and setting the flag happen inside the same check, so repeating the
                    // command earns nothing more.
                    playerMeta.EarnGems(Quantity);
                    playerMeta.SetASingleFlag(PlayerFlags.HasLootedRandomCraftingGems);
                }

                break;
            case ResourceType.Ink:
                if (!playerMeta.HasLootedRandomCraftingInk)
                {
                    playerMeta.EarnInk(Quantity);
                    playerMeta.SetASingleFlag(PlayerFlags.HasLootedRandomCraftingInk);
                }

                break;
        }

        playerMeta.Save(true);
        return new FMetaCommandClaimTeachingResourceResult(Type, Quantity);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {           
        uint version = reader.ReadUInt();
        
        // Type travels as an int, so a value with no ResourceType member reads back as that raw
        // number and later matches no switch case.
        Type = (ResourceType)reader.ReadInt();
        Quantity = reader.ReadInt();
        
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    { 
        writer.Write(cCurrentBinaryVersion);

        writer.Write((int)Type);
        writer.Write(Quantity);
    }
}

public class FMetaCommandClaimTeachingResourceResult : FMetaCommandResult
{
    ushort cCurrentBinaryVersion = 0;

    // binary
    public ResourceType Type { get; set; }
    public int Quantity { get; set; }

    /// <summary>
    /// A parameterless instance starts with Validity ReceiptAlreadyUsed, and only the two-argument
    /// constructor sets Success.
    /// </summary>
    public FMetaCommandClaimTeachingResourceResult()
    {
        Validity = FMetaCommandValidity.ReceiptAlreadyUsed;
    }

    public FMetaCommandClaimTeachingResourceResult(ResourceType type, int quantity)
    {
        Validity = FMetaCommandValidity.Success;
        Type = type;
        Quantity = quantity;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort version = reader.ReadUshort();

        // Reads mirror ChildBinWrite: base fields, a ushort version, the type as an int, then the
        // quantity.
        Type = (ResourceType)reader.ReadInt();
        Quantity = reader.ReadInt();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.Write((int)Type);
        writer.Write(Quantity);
    }
}
