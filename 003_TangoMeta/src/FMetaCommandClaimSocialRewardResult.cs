/*
 * Result of a social reward claim, holding the loot changes it produced. Its binary form is the
 * base result fields, a ushort version and the change list, and reading must follow exactly the
 * order that writing uses.
 */
using System.Collections.Generic;
using TangoSim;
using TangoMeta;

public class FMetaCommandClaimSocialRewardResult : FMetaCommandResult
{

	ushort cCurrentBinaryVersion = 0;
	
	public List<FMetaChange> LootResults { get; set; }

	public FMetaCommandClaimSocialRewardResult()
	{
		// default ctor needed for serialization
	}

    public FMetaCommandClaimSocialRewardResult(List<FMetaChange> results)
    {
		Validity = FMetaCommandValidity.Success;
        LootResults = results;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {			
		base.ChildBinRead(reader);
		ushort version = reader.ReadUshort(); // always read version first

		LootResults = FMetaChange.ReadList(reader);
		
		return true;
    }

	protected override void ChildBinWrite(FBinWriter writer)
	{
		base.ChildBinWrite(writer);

		writer.Write(cCurrentBinaryVersion);

		FMetaChange.WriteList(writer, LootResults);

	}
}
