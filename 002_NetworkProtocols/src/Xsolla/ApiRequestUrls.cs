/*
 * Relative endpoint paths for the payment service's API, each beginning with "paystation2/api/"
 * and with neither a leading slash nor a host, so a caller must join each one to a base address.
 * Because they are const strings, their values are copied into any code that references them at
 * compile time.
 */
namespace Xsolla
{
/// <summary>
/// Holds only constants and has no instance fields, so it is used by naming the type, never by
/// creating an instance.
/// </summary>
public struct ApiRequestUrls
{
	public const string CART_SUMMARY = "paystation2/api/cart/summary";
	public const string PRICEPOINT_CALCULATE = "paystation2/api/pricepoints/calculate";
	public const string BALANCE_HISTORY = "paystation2/api/balance/history";
	public const string PRICEPOINTS = "paystation2/api/pricepoints";
	public const string VIRTUALITEMS_GROUPS = "paystation2/api/virtualitems/groups";
	public const string VIRTUALITEMS_SETFAVORITE = "paystation2/api/virtualitems/setfavorite";
	public const string VIRTUALITEMS_ITEMS = "paystation2/api/virtualitems/items";
	public const string VIRTUALITEMS_SALES = "paystation2/api/virtualitems/sales";
	public const string VIRTUALITEMS_FAVORITE = "paystation2/api/virtualitems/favorite";
	public const string RECURRING_ACTIVE = "paystation2/api/recurring/active";
	public const string VIRTUALPAYMENT_PROCEED = "paystation2/api/virtualpayment/proceed";
	public const string VIRTUALSTATUS = "paystation2/api/virtualstatus";
	public const string SAVEDMETHODS = "paystation2/api/savedmethods";
	public const string PAYMENT_METHODS = "paystation2/api/paymentlist/payment_methods";
	public const string COUNTRY = "paystation2/api/country";
	public const string PAYMENTLIST_SAVE_PAYMENT_METHOD_REQUEST = "paystation2/api/paymentlist/save_payment_method_request";
	public const string DIRECTPAYMENT = "paystation2/api/directpayment";
	public const string SENDEMAIL = "paystation2/api/xsollanumber/sendEmail";
	public const string SENDSMS = "paystation2/api/xsollanumber/sendSms";
}
}
