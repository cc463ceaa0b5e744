using System.Collections.Generic;

namespace Xsolla
{
/// <summary>
/// Payment flow: start it from a wallet, advance it with request parameters, query status by token
/// and invoice, and toggle sandbox mode.
/// </summary>
public interface IXsollaPayment
{
	void InitPaystation(XsollaWallet wallet);

	void NextStep(Dictionary<string, object> requestParams);

	void Status(string token, long invoice);

	void SetModeSandbox(bool isSandbox);
}
}
