/// <summary>
/// A ProcessInAppPurchase command always produces one of these results.
/// </summary>
public class FMetaCommandProcessInAppPurchaseResult : FMetaCommandResult
{
    /// <summary>
    /// Never assigned, so the version written is always a ushort 0.
    /// </summary>
    ushort cCurrentBinaryVersion;

    #region Serialized members
    public bool IsSandbox { get; set; }
    #endregion Serialized members

    #region ctors
    public FMetaCommandProcessInAppPurchaseResult() : base()
    {
    }
    #endregion ctors

    #region Statics
    /// <summary>
    /// Builds a Success result with IsSandbox set. A null delta leaves PlayerDelta as the base
    /// constructor set it, rather than overwriting it with null.
    /// </summary>
    public static FMetaCommandProcessInAppPurchaseResult GetSuccessResult(bool isSandbox, FMetaCommandDelta delta = null)
    {
        FMetaCommandProcessInAppPurchaseResult result = new FMetaCommandProcessInAppPurchaseResult();
        result.Validity = FMetaCommandValidity.Success;
        result.IsSandbox = isSandbox;
        if (delta != null)
        {
            result.PlayerDelta = delta;
        }
        return (result);
    }
    #endregion Statics


    #region Virtual Function Overrides
    /// <summary>
    /// Base fields are read before this class's version and IsSandbox, the same order ChildBinWrite
    /// uses, so the base and derived parts of the stream stay aligned.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort objectBinaryVersion = reader.ReadUshort();
        IsSandbox = reader.ReadBool();

        return true;
    }
    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);
        writer.Write(IsSandbox);
    }
    #endregion Virtual Function Overrides
}
