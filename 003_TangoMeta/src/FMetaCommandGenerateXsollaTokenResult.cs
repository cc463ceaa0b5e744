/// <summary>
/// Carries a generated Xsolla token and the sandbox flag back from FMetaCommandGenerateXsollaToken.
/// GetSuccessResult builds a Success result. After the base result data, the binary form holds a
/// ushort version, the token and, from version 1 onward, the sandbox flag.
/// </summary>
public class FMetaCommandGenerateXsollaTokenResult : FMetaCommandResult
{
    // Persisted Properties
    public string XsollaToken
    {
        get;
        set;
    }

    public bool IsSandbox
    {
        get;
        set;
    }

    ushort cCurrentBinaryVersion = 1;

    public FMetaCommandGenerateXsollaTokenResult()
    {
    }

    public static FMetaCommandGenerateXsollaTokenResult GetSuccessResult(string xsollaToken, bool isSandbox, FMetaCommandDelta delta = null)
    {
        FMetaCommandGenerateXsollaTokenResult result = new FMetaCommandGenerateXsollaTokenResult();
        result.Validity = FMetaCommandValidity.Success;
        result.XsollaToken = xsollaToken;
        result.IsSandbox = isSandbox;
        if (delta != null)
        {
            result.PlayerDelta = delta;
        }
        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        ushort version = reader.ReadUshort();

        this.XsollaToken = reader.ReadNullableString();

        // Version 0 data has no sandbox flag, so IsSandbox keeps its default of false.
        if (version >= 1)
        {
            this.IsSandbox = reader.ReadBool();
        }

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(this.XsollaToken);

        writer.Write(this.IsSandbox);
    }
}
