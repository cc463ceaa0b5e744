/// <summary>
/// Keeps the in-app purchase command's behaviour, passing all constructor arguments through
/// unchanged (each is optional), and extends its serialized form with a version uint after the base
/// fields, which reading consumes at the same position.
/// </summary>
public class FMetaCommandProcessInAppPurchaseTest : FMetaCommandProcessInAppPurchase, IMetaCommandRestricted {
	private const uint cCurrentBinaryVersion = 0;

	public FMetaCommandProcessInAppPurchaseTest() {
	}

	public FMetaCommandProcessInAppPurchaseTest( string _productID = "", string _store = "", string _base64EncodedReceipt = "",
		string _packageName = "", string _purchaseToken = "", string _orderId = "", string _developerPayload = "",
		TangoMeta.AwardCurrencyType _currencyType = TangoMeta.AwardCurrencyType.None, decimal _paidCost = 0.0M )
		: base( _productID, _store, _base64EncodedReceipt, _packageName, _purchaseToken, _orderId, _developerPayload, _currencyType, _paidCost ) {
	}

	protected override bool ChildBinRead( FBinReader reader ) {
		base.ChildBinRead( reader );

		reader.ReadUInt();
		return true;
	}

	protected override void ChildBinWrite( FBinWriter writer ) {
		base.ChildBinWrite( writer );

		writer.Write( cCurrentBinaryVersion );
	}
}
