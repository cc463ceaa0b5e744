/*
 * Validates an in-app purchase receipt on the server and, once it is accepted, grants the matching
 * gem pass or card pack. ExecuteInternal checks the inputs and looks up the pack. It then hashes
 * the receipt and rejects hashes that were already recorded. Next it runs a per-store validation
 * loop, with the retry count and sleep clamped, and enforces gem-pass and purchase-limit rules. On
 * success it updates stats, records the receipt hash and redemption, and saves the player.
 * ChildBinWrite and ChildBinRead move the request fields in one fixed order. Defining DEBUG_IAP
 * here keeps the Conditional Log calls compiled in.
 */
#define DEBUG_IAP

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TangoMeta;

/// <summary>
/// Runs only on the master and needs an acked response, so one purchase request is processed once,
/// on the authority that owns the player data.
/// </summary>
public class FMetaCommandProcessInAppPurchase : FMetaCommand
{
    /// <summary>
    /// Outcomes from a single validation attempt. ExecuteInternal treats prod, sandbox and test as
    /// success. SandboxNotWhitelisted stops at once with no retry. Exception and Invalid are
    /// retried, and the outcome of the last attempt decides between the try-again-later result and
    /// the invalid result.
    /// </summary>
    public enum eReceiptStatus
    {
        cValidProdReceipt = 1,
        cValidSandboxReceipt,
        cValidTestReceipt,
        cValidSandboxNotWhitelisted,
        cInvalidReceipt,
        cExceptionValidatingReceipt,
    };

    /// <summary>
    /// Written first by ChildBinWrite. ChildBinRead reads it back but never branches on it.
    /// </summary>
    private const uint cCurrentBinaryVersion = 0;
    /// <summary>
    /// Store values are compared with == against these four exact lowercase strings. Any other
    /// spelling or case, and null, is rejected as an invalid store.
    /// </summary>
    private const string ANDROID = "android";
    private const string IOS = "ios";
    private const string XSOLLA = "xsolla";
    private const string STEAM = "steam";

    public string ProductID
    {
        get;
        set;
    }
    public string Store
    {
        get;
        set;
    }
    /// <summary>
    /// For iOS this holds the receipt posted to Apple and hashed. For Xsolla and Steam it must
    /// parse as a UInt64 purchase ID. For Android it only has to be non-empty, because validation
    /// uses PackageName, ProductID and PurchaseToken.
    /// </summary>
    public string Base64EncodedReceipt
    {
        get;
        set;
    }
    public string PackageName
    {
        get;
        set;
    }

    public string PurchaseToken
    {
        get;
        set;
    }

    public string DeveloperPayload
    {
        get;
        set;
    }

    public AwardCurrencyType CurrencyType
    {
        get;
        set;
    }
    public Decimal PaidCost
    {
        get;
        set;
    }
    /// <summary>
    /// On Android an empty OrderID sends a valid receipt down the sandbox path, which then needs
    /// whitelisting.
    /// </summary>
    public string OrderID
    {
        get;set;
    }
    /// <summary>
    /// True only when the runtime type is the test subclass. The iOS and Android validators then
    /// sleep and report a test receipt without network calls, and Xsolla and Steam sleep 1.5 s and
    /// count as sandbox.
    /// </summary>
    public Boolean IsTest { get { return (this is FMetaCommandProcessInAppPurchaseTest); } }

#region LOGGING
    /// <summary>
    /// Because of [Conditional], calls to this method are removed at compile time where DEBUG_IAP
    /// is not defined. When they are kept, output is written only on the server. Without a meta
    /// manager it logs nothing, and without a session the account and token show as 0.
    /// </summary>
    [Conditional("DEBUG_IAP")]
    public void Log(string str)
	{
        ulong accountID = 0;
        ulong sessionToken = 0;
        
        FMetaManager pMetaManager = this.GetMetaManager();
        if (pMetaManager == null)
        {
            return;
        }
        if (pMetaManager.IsServer == false)
        {
            return;
        }
        FTangoSession pSession = pMetaManager.GetSession();
        if (pSession != null)
        {
            accountID = pSession.AccountId;
            sessionToken = pSession.SessionToken;
        }

        // Null properties are swapped for empty strings so the formatted line always has every
        // field, even on a partly filled command.
        string productID = "";
        if (!String.IsNullOrEmpty(this.ProductID))
        {
            productID = this.ProductID;
        }
        string Store = "";
        if (!String.IsNullOrEmpty(this.Store))
        {
            Store = this.Store;
        }
        string base64EncodedReceipt = "";
        if (!String.IsNullOrEmpty(this.Base64EncodedReceipt))
        {
            base64EncodedReceipt = this.Base64EncodedReceipt;
        }
        string PackageName = "";
        if (!String.IsNullOrEmpty(this.PackageName))
        {
            PackageName = this.PackageName;
        }
        string PurchaseToken = "";
        if (!String.IsNullOrEmpty(this.PurchaseToken))
        {
            PurchaseToken = this.PurchaseToken;
        }
        string DeveloperPayload = "";
        if (!String.IsNullOrEmpty(this.DeveloperPayload))
        {
            DeveloperPayload = this.DeveloperPayload;
        }
        string CurrencyType = this.CurrencyType.ToString();
        string PaidCost = this.PaidCost.ToString();
        string OrderID = "";
        if (!String.IsNullOrEmpty(this.OrderID))
        {
            OrderID = this.OrderID;
        }

        // The receipt comes last in the format so the long Base64 text does not push the other
        // fields out of view.
        FCoreUtil.Log(String.Format("{0}: AccountSUID={1}, SessionToken={2}, ProductID={3}, Store={4}, PackageName={5}, PurchaseToken={6}, DeveloperPayload={7}, CurrencyType={8}, PaidCost={9}, OrderID={10}, Message={11}, Base64EncodedReceipt={12}", "DEBUG_IAP", accountID, sessionToken, productID, Store, PackageName, PurchaseToken, DeveloperPayload, CurrencyType, PaidCost.ToString(),OrderID, str, base64EncodedReceipt));
	}
#endregion //LOGGING

    /// <summary>
    /// A plain `new FMetaCommandProcessInAppPurchase()` binds here, not to the all-optional
    /// constructor. C# prefers the overload that needs no default arguments, so the string
    /// properties stay null and not empty.
    /// </summary>
    public FMetaCommandProcessInAppPurchase()
    {
    }

    /// <summary>
    /// Every parameter has a default, so callers can pass only the fields their store needs. Unset
    /// strings become empty, CurrencyType becomes None and PaidCost becomes 0.
    /// </summary>
    public FMetaCommandProcessInAppPurchase(string _productID = "",
           string _store = "",
           string _base64EncodedReceipt = "",
           string _packageName = "",
           string _purchaseToken = "",
           string _orderId = "",
           string _developerPayload = "",
           AwardCurrencyType _currencyType = AwardCurrencyType.None,
           Decimal _paidCost = 0

        )
    {
        ProductID = _productID;
        Store = _store;
        Base64EncodedReceipt = _base64EncodedReceipt;
        PackageName = _packageName;
        PurchaseToken = _purchaseToken;
        DeveloperPayload = _developerPayload;
        CurrencyType = _currencyType;
        PaidCost = _paidCost;
        OrderID = _orderId;
        // Log exits early off the server, so a client-side construction writes nothing.
        Log("FMetaCommandProcessInAppPurchase - CONSTRUCTOR");
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    public override Boolean RequireAckedResponse()
    {
        return true;
    }

    /// <summary>
    /// Maps the exact Store string to the award provider. Any unrecognised value, including null,
    /// gives Unknown.
    /// </summary>
    protected override AwardProvider GetAwardProvider()
    {
        if (this.Store == ANDROID)
        {
            return AwardProvider.PlayStore;
        }
        if (this.Store == IOS)
        {
            return AwardProvider.Apple;
        }
        if (this.Store == XSOLLA)
        {
            return AwardProvider.Xsolla;
        }
        if (this.Store == STEAM)
        {
            return AwardProvider.Steam;
        }
        return AwardProvider.Unknown;
    }

    /// <summary>
    /// Parses Apple's JSON reply and accepts it only when a "status" key is present and its text is
    /// "0". For example {"status":0} gives true, while a non-zero status or a missing key gives
    /// false. A JSON parse failure is rethrown, and ValidateReceiptWithIOS turns it into
    /// cExceptionValidatingReceipt.
    /// </summary>
    private Boolean IsIOSReceiptStatusValid(string responseText)
    {        
        try
        {
            JObject purchaseData = JObject.Parse(responseText);
            var dictObj = purchaseData.ToObject<Dictionary<string, Object>>();
            if (dictObj.ContainsKey("status"))
            {
                if (dictObj["status"].ToString() == "0")
                {
                    Log("IsIOSReceiptStatusValid - TRUE");
                    return true;
                }
            }
            Log("IsIOSReceiptStatusValid - FALSE");
            return false;
        }
        catch
        {
            throw;
        }


    }

    /// <summary>
    /// Requires two keys and rejects the reply if either is missing. "kind" must equal the
    /// product-purchase kind string, and "purchaseState" must read "0". For example a reply with
    /// purchaseState 1 returns false even when kind matches. Parse errors are rethrown to
    /// ValidateReceiptWithAndroid.
    /// </summary>
    private Boolean IsAndroidReceiptStatusValid(string responseText)
    {       
        try
        {
            JObject purchaseData = JObject.Parse(responseText);
            var dictObj = purchaseData.ToObject<Dictionary<string, Object>>();
            if (dictObj.ContainsKey("kind"))
            {
                if (dictObj["kind"].ToString() != "androidpublisher#productPurchase")
                {
                    Log("IsAndroidReceiptStatusValid - FALSE - Kind != productPurchase");
                    return false;
                }
            }
            else
            {
                Log("IsAndroidReceiptStatusValid - FALSE - Dict does not contain kind");
                return false;
            }
            if (dictObj.ContainsKey("purchaseState"))
            {
                if (dictObj["purchaseState"].ToString() != "0")
                {
                    Log("IsAndroidReceiptStatusValid - FALSE - purchaseState != 0");
                    return false;
                }
            }
            else
            {
                Log("IsAndroidReceiptStatusValid - FALSE - Dict does not contain purchaseState");
                return false;
            }

            Log("IsAndroidReceiptStatusValid - TRUE");
            return true;
        }
        catch
        {
            throw;
        }


    }


    /// <summary>
    /// A purchaseType of "0" marks a test purchase. A missing purchaseType or any other value gives
    /// false. This call has no try block, and its caller catches only WebException, so a parse
    /// error here propagates out of ValidateReceiptWithAndroid.
    /// </summary>
    private Boolean IsAndroidTestPurchase(string responseText)
    {
        JObject purchaseData = JObject.Parse(responseText);
        JToken purchaseType = purchaseData["purchaseType"];
        if ((purchaseType != null) && (purchaseType.ToString() == "0"))
        {
            Log("IsAndroidTestPurchase - TRUE");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Installed as the process-wide ServicePointManager callback before each store request. It
    /// returns true when there are no policy errors. It returns false when any error other than a
    /// chain error is set. For chain errors only, the chain is rebuilt with online revocation
    /// checks, and the result is false if any rebuild fails.
    /// </summary>
    public Boolean MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {

        bool isOk = true;
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            // Masks out RemoteCertificateChainErrors. If a name mismatch or a missing certificate
            // flag is left over, the certificate is refused without inspecting the chain.
            if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
            {
                return false;
            }

            // Entries whose only problem is RevocationStatusUnknown are skipped. If every entry is
            // of that kind, isOk stays true. Each other entry triggers its own rebuild of the same
            // chain.
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    // All four "revocation unknown" ignore flags are set, so the rebuild fails
                    // only on real revocation or other chain faults and not on unreachable
                    // revocation servers. The one-minute timeout caps each URL fetch.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                    }
                }
            }
        }
        return isOk;
    }

    /// <summary>
    /// POSTs the receipt to Apple's production or sandbox verifyReceipt endpoint and returns the
    /// trimmed response body. Network or HTTP failures surface as exceptions, which the catch
    /// rethrows unchanged for ValidateReceiptWithIOS to handle.
    /// </summary>
    private string QueryForAppleReceiptStatusAndReturnResponseText(string receiptData, Boolean sandbox)
    {        
        try
        {
            // Check SSL errors in verifying the cert.
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            // The body is a JSON object with one "receipt-data" property holding the Base64
            // receipt string as given.
            JObject purchaseDataJObject = new JObject(new JProperty("receipt-data", receiptData));
            string jsonString = purchaseDataJObject.ToString();
            byte[] data = Encoding.UTF8.GetBytes(jsonString);

            string url = "https://buy.itunes.apple.com/verifyReceipt";
            if (sandbox == true)
            {
                url = "https://sandbox.itunes.apple.com/verifyReceipt";
            }

            WebRequest webRequest = HttpWebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            // ContentLength is the UTF-8 byte count, which is the length the server expects, not
            // the string's character count.
            webRequest.ContentLength = data.Length;

            using (var newStream = webRequest.GetRequestStream())
            {
                newStream.Write(data, 0, data.Length);
                newStream.Flush();
            }
            // Get the response.
            WebResponse webResponse = webRequest.GetResponse();
            {
                string responseText = "";
                // Open the stream using a StreamReader for easy access.
                using (StreamReader readerResponse = new StreamReader(webResponse.GetResponseStream()))
                {
                    // Read the content.
                    responseText = readerResponse.ReadToEnd().Trim();
                }
                return responseText;
            }

        }
        catch
        {
            throw;
        }

    }


    /// <summary>
    /// Tries the production endpoint first and falls back to sandbox only when production does not
    /// return status 0. A sandbox success counts as usable only if the player allows sandbox IAP or
    /// the server-tuned ForceAllowSandboxIAP flag is set. Otherwise it is reported as not
    /// whitelisted. Any exception from either request or the parse becomes
    /// cExceptionValidatingReceipt, which the caller retries.
    /// </summary>
    protected eReceiptStatus ValidateReceiptWithIOS(FPlayerMeta playerMeta, string receiptData)
    {
        if (IsTest == true)
        {
            // The test path blocks this thread for 7.5 s, so each retry attempt under test also
            // takes at least that long.
            Thread.Sleep(7500);
            return eReceiptStatus.cValidTestReceipt;
        }
        try{
            // First try the prod URL
            String response = this.QueryForAppleReceiptStatusAndReturnResponseText(receiptData, false);
            if (this.IsIOSReceiptStatusValid(response) == true)
            {
                return eReceiptStatus.cValidProdReceipt;
            }

            // Try the sandbox URL
            response = this.QueryForAppleReceiptStatusAndReturnResponseText(receiptData, true);
            if (this.IsIOSReceiptStatusValid(response) == true)
            {
                bool forceAllowSandboxIAP = false;
                // If the tuned variable is absent, forceAllowSandboxIAP stays false, so only the
                // player's own AllowSandboxIAP flag can permit sandbox receipts.
                FServerTunedVariable pTunedVariable = playerMeta.GetServerTunedVariable("ForceAllowSandboxIAP");
                if (pTunedVariable != null)
                {
                    pTunedVariable.GetValue(out forceAllowSandboxIAP, false);
                }
                if ((playerMeta.AllowSandboxIAP == true)||(forceAllowSandboxIAP == true))
                {
                    return eReceiptStatus.cValidSandboxReceipt;
                }
                return eReceiptStatus.cValidSandboxNotWhitelisted;
            }

            // The sandbox status was also non-zero, so the receipt is invalid. The caller still
            // retries this outcome until the attempts run out.
            return eReceiptStatus.cInvalidReceipt;

        }catch(Exception e)
        {
            Log("ValidateReceiptWithIOS - EXCEPTION: " + e.Message.ToString());
            return eReceiptStatus.cExceptionValidatingReceipt;
        }
    }

    /// <summary>
    /// Trades a fixed refresh token for an OAuth access token with a form-encoded POST to Google's
    /// token endpoint. It returns the "access_token" value, or an empty string when the reply lacks
    /// one. Network and parse failures are rethrown to ValidateReceiptWithAndroid, where only
    /// WebException is turned into a retryable status.
    /// </summary>
    protected string GetAndroidAccessToken()
    {        
        try
        {
            StringBuilder accessTokenData = new StringBuilder();
            accessTokenData.AppendUrlEncoded("grant_type", "refresh_token");
            accessTokenData.AppendUrlEncoded("client_id", "<CLIENT_ID>");
            accessTokenData.AppendUrlEncoded("client_secret", "<CLIENT_SECRET>");
            accessTokenData.AppendUrlEncoded("refresh_token", "<REFRESH_TOKEN>");
            string accessTokenString = accessTokenData.ToString();
            byte[] data = Encoding.UTF8.GetBytes(accessTokenString);

            string url = "https://accounts.google.com/o/oauth2/token";

            WebRequest webRequest = HttpWebRequest.Create(url);
            webRequest.Method = "POST";
            // The charset in the content type matches the UTF-8 encoding used for the body bytes
            // above.
            webRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            webRequest.ContentLength = data.Length;

            // Write the data to the request stream.
            using (var newStream = webRequest.GetRequestStream())
            {
                newStream.Write(data, 0, data.Length);
                newStream.Flush();
            }

            // Get the response.
            WebResponse webResponse = webRequest.GetResponse();
            {
                string responseText = "";
                // Open the stream using a StreamReader for easy access.
                using (StreamReader readerResponse = new StreamReader(webResponse.GetResponseStream()))
                {
                    // Read the content.
                    responseText = readerResponse.ReadToEnd().Trim();
                }
                // The reply is read into a dictionary only to look up access_token. Other fields,
                // such as the expiry, are ignored, so a new token is requested for every
                // validation attempt.
                JObject purchaseData = JObject.Parse(responseText);
                var dictObj = purchaseData.ToObject<Dictionary<string, Object>>();
                if (dictObj.ContainsKey("access_token"))
                {
                    string accessToken = dictObj["access_token"].ToString();
                    Log("GetAndroidAccessToken - Access Token received");
                    return accessToken;
                }
                Log("GetAndroidAccessToken - Missing Access Token");
                return "";

            }
        }
        catch
        {
            throw;
        }


    }


    /// <summary>
    /// Rejects empty inputs and a missing access token as invalid before any purchase lookup. It
    /// then GETs the purchase resource for the package, product and token. A valid purchase is
    /// classed as production only when OrderID is non-empty and the purchase is not a test
    /// purchase. Otherwise it goes through the same sandbox whitelist check as iOS. Only
    /// WebException is caught and mapped to the retryable exception status.
    /// </summary>
    protected eReceiptStatus ValidateReceiptWithAndroid(FPlayerMeta playerMeta, string packageName, string productID, string purchaseToken)
    {
        if (IsTest == true)
        {
            Thread.Sleep(7500);
            return eReceiptStatus.cValidTestReceipt;
        }

        try
        {
            // Check SSL errors in verifying the cert.
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            if (String.IsNullOrEmpty(packageName) == true)
            {
                Log("ValidateReceiptWithAndroid - Invalid packageName");
                return eReceiptStatus.cInvalidReceipt;
            }
            if (String.IsNullOrEmpty(productID) == true)
            {
                Log("ValidateReceiptWithAndroid - Invalid ProductID");
                return eReceiptStatus.cInvalidReceipt;
            }
            if (String.IsNullOrEmpty(purchaseToken) == true)
            {
                Log("ValidateReceiptWithAndroid - Invalid Purchase Token");
                return eReceiptStatus.cInvalidReceipt;
            }

            // A fresh token is fetched on each attempt. An empty token gives cInvalidReceipt,
            // which ExecuteInternal retries like any other invalid result.
            string accessToken = GetAndroidAccessToken();
            if (String.IsNullOrEmpty(accessToken) == true)
            {
                Log("ValidateReceiptWithAndroid - Invalid Access Token");
                return eReceiptStatus.cInvalidReceipt;
            }

            // The access token travels as a query parameter, and this GET sends no request body.
            string url = String.Format("https://www.googleapis.com/androidpublisher/v2/applications/{0}/purchases/products/{1}/tokens/{2}?access_token={3}", packageName, productID, purchaseToken, accessToken);
            WebRequest webRequest = HttpWebRequest.Create(url);

            // Get the response.
            WebResponse webResponse = webRequest.GetResponse();
            {
                string response = "";
                // Open the stream using a StreamReader for easy access.
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    // Read the content.
                    response = reader.ReadToEnd().Trim();
                }

                if (this.IsAndroidReceiptStatusValid(response) == true)
                {
                    // Two things route a valid purchase to the sandbox branch: an empty OrderID on
                    // the command, or purchaseType "0" in Google's reply. In either case the
                    // player must be whitelisted, or ForceAllowSandboxIAP must be on, to get
                    // cValidSandboxReceipt.
                    if ((String.IsNullOrEmpty(this.OrderID) == true) || (this.IsAndroidTestPurchase(response) == true))
                    {
                        bool forceAllowSandboxIAP = false;
                        FServerTunedVariable pTunedVariable = playerMeta.GetServerTunedVariable("ForceAllowSandboxIAP");
                        if (pTunedVariable != null)
                        {
                            pTunedVariable.GetValue(out forceAllowSandboxIAP, false);
                        }
                        if ((playerMeta.AllowSandboxIAP == true) || (forceAllowSandboxIAP == true))
                        {
                            return eReceiptStatus.cValidSandboxReceipt;
                        }
                        return eReceiptStatus.cValidSandboxNotWhitelisted;
                    }
                    else
                    {
                        return eReceiptStatus.cValidProdReceipt;
                    }
                }
                else
                {
                    return eReceiptStatus.cInvalidReceipt;
                }
            }


        }
        catch (WebException e)
        {
            Log("ValidateReceiptWithAndroid - EXCEPTION: " + e.Message.ToString());
            return eReceiptStatus.cExceptionValidatingReceipt;
        }
    }

    /// <summary>
    /// Builds the Base64 SHA-256 key used to detect reused receipts. It returns false with a null
    /// hash only when Store matches none of the four supported values. iOS hashes the ASCII bytes
    /// of the receipt string. The other three stores hash PackageName, ProductID and PurchaseToken,
    /// each followed by Environment.NewLine, so the Base64EncodedReceipt field is not part of their
    /// hash.
    /// </summary>
    protected Boolean GetReceiptHash(out string receiptHash)
    {
        Byte[] hash;
        SHA256 sha = SHA256.Create();

        if (this.Store == IOS)
        {
            // Encoding.ASCII maps any non-ASCII character to '?'. This is harmless here because
            // Base64 text is pure ASCII.
            hash = sha.ComputeHash(Encoding.ASCII.GetBytes(Base64EncodedReceipt));
        }
        else if (this.Store == ANDROID)
        {
            // hash the receipt
            using (MemoryStream stream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(stream))
            {
                // StreamWriter(Stream) encodes as UTF-8 without a BOM. For example "a","b","c"
                // hashes the bytes "a\nb\nc\n" on a host whose newline is "\n". A host with "\r\n"
                // produces a different hash for the same purchase.
                writer.WriteLine(this.PackageName);
                writer.WriteLine(this.ProductID);
                writer.WriteLine(this.PurchaseToken);
                writer.Flush();

                // The writer leaves the position at the end of the stream. Without rewinding,
                // ComputeHash would read zero bytes and every receipt would share the hash of
                // empty input.
                stream.Position = 0;
                hash = sha.ComputeHash(stream);
            }
        }
        else if (this.Store == XSOLLA)
        {
            // hash the receipt
            using (MemoryStream stream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(this.PackageName);
                writer.WriteLine(this.ProductID);
                writer.WriteLine(this.PurchaseToken);
                writer.Flush();

                stream.Position = 0;
                hash = sha.ComputeHash(stream);
            }
        }
        else if (this.Store == STEAM)
        {
            // hash the receipt
            using (MemoryStream stream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(this.PackageName);
                writer.WriteLine(this.ProductID);
                writer.WriteLine(this.PurchaseToken);
                writer.Flush();

                stream.Position = 0;
                hash = sha.ComputeHash(stream);
            }
        }
        else
        {
            receiptHash = null;
            return false;
        }

        // A 32-byte SHA-256 digest always becomes a 44-character Base64 string.
        receiptHash = Convert.ToBase64String(hash);

        return true;
    }

    /// <summary>
    /// Asks the server platform manager whether this hash is already stored. It calls through
    /// GetMetaManager with no null checks, so it relies on ExecuteInternal running on the master,
    /// where both objects exist.
    /// </summary>
    protected Boolean CheckIfReceiptUsed(string receiptHash)
    {
        FServerPlatformManager pServerPlatformManager = GetMetaManager().GetServerPlatformManager();
        // this will check database for receipt
        return pServerPlatformManager.DoesReceiptHashExist(receiptHash);
    }

    /// <summary>
    /// Records the hash on the award context together with the sandbox flag. Nothing is stored
    /// directly here. ExecuteInternal calls this only after the grant succeeded.
    /// </summary>
    protected void MarkReceiptUsed(string receiptHash, Boolean isSandboxReceipt)
    {        
        GetAwardContext().SetReceiptHash(receiptHash, isSandboxReceipt);
    }

    protected void SetSteamOrderID(UInt64 _orderID)
    {
        GetAwardContext().SetSteamOrderID(_orderID);
    }

    /// <summary>
    /// Steps run in a fixed order. Cheap input checks and the pack lookup come first. The award
    /// context is seeded before the reuse check, and the per-store validation loop runs after it.
    /// Pack rules are enforced next, then the grant, and only after a successful grant are the
    /// receipt and store purchase marked redeemed and the player saved. Any early return leaves the
    /// receipt unmarked, so the same receipt can be submitted again.
    /// </summary>
    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandProcessInAppPurchase - BEGIN");
        
        if (String.IsNullOrEmpty(this.ProductID) == true)
	    {
            Log("FMetaCommandProcessInAppPurchase - FAILURE - Invalid ProductID");
		    return Result(FMetaCommandValidity.ReceiptInvalid, "FAILURE - Invalid ProductID");
	    }
        // This check covers exactly the stores GetReceiptHash handles, so the hash step below
        // cannot fail once execution gets past here.
        if ((this.Store != FMetaCommandProcessInAppPurchase.IOS) && (this.Store != FMetaCommandProcessInAppPurchase.ANDROID) && (this.Store != FMetaCommandProcessInAppPurchase.XSOLLA)  && (this.Store != FMetaCommandProcessInAppPurchase.STEAM))
	    {
            Log(string.Format("FMetaCommandProcessInAppPurchase - FAILURE - Invalid Store"));
		    return Result(FMetaCommandValidity.ReceiptInvalid, "FAILURE - Invalid Store");
	    }
        // Required for every store. Xsolla and Steam also need it to parse as a UInt64 further
        // down.
        if (String.IsNullOrEmpty(this.Base64EncodedReceipt) == true)
	    {
            Log(string.Format("FMetaCommandProcessInAppPurchase - FAILURE - NullOrEmpty Base64 Receipt"));
		    return Result(FMetaCommandValidity.ReceiptInvalid, "FAILURE - NullOrEmpty Base64 Receipt");
	    }
        // The pack is found by the store-facing product ID, and its DBID, limits, cost and
        // gem-pass flag drive the rest of the method.
        FMetaProtoPack pPack = FMetaProtoPackManager.GetProtoPackByStoreID(this.ProductID);
        if (null == pPack) 
        {
            Log("FMetaCommandProcessInAppPurchase - FAILURE - Invalid ProductID");
		    return Result(FMetaCommandValidity.ReceiptInvalid, "Invalid ProductID");
        }
        FMetaManager pMetaManager = this.GetMetaManager();
        FStatsManager pStatsManager = pMetaManager.GetStatsManager();
        FPlayerMeta pPlayerMeta = pMetaManager.GetPlayerMeta();
	
        FServerPlatformManager pServerPlatformManager = pMetaManager.GetServerPlatformManager();
        // The retry count is clamped to 1..20 and the sleep to 1000..30000 ms. A non-positive
        // count becomes 1, and a non-positive sleep becomes 1000. For example count 50 and sleep
        // 60000 become 20 and 30000, so the worst case sleeps 19 × 30 s = 570 s between attempts,
        // plus request time.
        Int32 retryCount = pServerPlatformManager.GetReceiptValidationRetryCount();
        if (retryCount <= 0)
        {
            retryCount = 1;
        }
        if (retryCount > 20)
        {
            retryCount = 20;
        }
        Int32 retrySleep = pServerPlatformManager.GetReceiptValidationRetrySleep();
        if (retrySleep <= 0)
        {
            retrySleep = 1000;
        }
        if (retrySleep > 30000)
        {
            retrySleep = 30000;
        }


        string receiptHash;
        if (!GetReceiptHash(out receiptHash))
        {
            Log("FMetaCommandProcessInAppPurchase - FAILURE - Unable To Hash Receipt");
            return Result(FMetaCommandValidity.ReceiptInvalid, "Unable To Hash Receipt due to invalid store");
        }

        // Cost, source and pack ID are set before the reuse check, so they are already on the
        // award context even when the method returns early.
        FAwardContext awardContext = this.GetAwardContext();
        awardContext.SetCost(this.CurrencyType,this.PaidCost);
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.StorePurchase));
        awardContext.SetPackDBID(pPack.DBID);

        // The reuse check runs before any network call, so a replayed receipt never reaches the
        // store.
        if (this.CheckIfReceiptUsed(receiptHash))
        {
            Log("FMetaCommandProcessInAppPurchase - FAILURE - Receipt already used");
            return Result(FMetaCommandValidity.ReceiptAlreadyUsed, "Receipt already used");
        }

        // Both IDs stay 0 unless their store parses one. steamPurchaseID is passed to
        // SetSteamOrderID on every successful purchase, so non-Steam purchases record 0.
        UInt64 xsollaPurchaseID = 0;
        UInt64 steamPurchaseID = 0;
        Boolean bSandboxReceipt = false;
        Boolean bValidReceipt = false;

        if (this.Store == IOS)
        {
            
            // Attempts are numbered from 1 so that i >= retryCount marks the last one. For example
            // with retryCount 3: attempt 1 throws and sleeps, attempt 2 is invalid and sleeps,
            // attempt 3 is invalid and returns ReceiptInvalid. A success on any attempt breaks out
            // with bValidReceipt set.
            for (int i = 1; i <= retryCount; i++)
            {
                Log(String.Format("FMetaCommandProcessInAppPurchase - ValidateReceiptWithIOS Attempt #{0} of {1}", i, retryCount));
                eReceiptStatus receiptStatus = this.ValidateReceiptWithIOS(pPlayerMeta, this.Base64EncodedReceipt);
	            if ((receiptStatus == eReceiptStatus.cValidProdReceipt) || (receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                {
                    bValidReceipt = true;
                    if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                    {
                        bSandboxReceipt = true;
                    }
                    break;
                }
                else
                {
                    // Not-whitelisted is final, because retrying would return the same answer, so
                    // it returns without sleeping.
                    if (receiptStatus == eReceiptStatus.cValidSandboxNotWhitelisted)
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (iOS)");
                        return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (iOS)");
                    }
                    if (receiptStatus == eReceiptStatus.cExceptionValidatingReceipt)
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - Exception Validating Receipt (iOS)");
                        if (i >= retryCount)
                        {
                            return Result(FMetaCommandValidity.ReceiptErrorTryAgainLater, "Exception Validating Receipt (iOS)");
                        }
                        Thread.Sleep(retrySleep);
                    }
                    else
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - General Error Validating Receipt (iOS)");
                        if (i >= retryCount)
                        {
                            return Result(FMetaCommandValidity.ReceiptInvalid, "General Error Validating Receipt (iOS)");
                        }
                        Thread.Sleep(retrySleep);
                    }
                }
            }
        }
        else if (this.Store == ANDROID)
        {
            // Same retry rules as iOS. Each attempt requests a new access token and repeats the
            // purchase lookup.
            for (int i = 1; i <= retryCount; i++)
            {
                Log(String.Format("FMetaCommandProcessInAppPurchase - ValidateReceiptWithAndroid Attempt #{0} of {1}", i, retryCount));
                eReceiptStatus receiptStatus = this.ValidateReceiptWithAndroid(pPlayerMeta, this.PackageName, this.ProductID, this.PurchaseToken);
	            if ((receiptStatus == eReceiptStatus.cValidProdReceipt) || (receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                {
                    bValidReceipt = true;
                    if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                    {
                        bSandboxReceipt = true;
                    }
                    break;
                }
                else
                {
                    if (receiptStatus == eReceiptStatus.cValidSandboxNotWhitelisted)
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (Android)");
                        return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (Android)");
                    }
                    if (receiptStatus == eReceiptStatus.cExceptionValidatingReceipt)
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - Exception Validating Receipt (Android)");
                        if (i >= retryCount)
                        {
                            return Result(FMetaCommandValidity.ReceiptErrorTryAgainLater, "Exception Validating Receipt (Android)");
                        }
                        Thread.Sleep(retrySleep);
                    }
                    else
                    {
                        Log("FMetaCommandProcessInAppPurchase - FAILURE - General Error Validating Receipt (Android)");
                        if (i >= retryCount)
                        {
                            return Result(FMetaCommandValidity.ReceiptInvalid, "General Error Validating Receipt (Android)");
                        }
                        Thread.Sleep(retrySleep);
                    }
                }
            }
        }
        else if (this.Store == XSOLLA)
        {
            // Xsolla needs a session, because validation is keyed by the session's account ID, and
            // a numeric purchase ID carried in Base64EncodedReceipt. For example "12345" parses,
            // while "abc" or "-1" returns ReceiptInvalid.
            FTangoSession pSession = pMetaManager.GetSession();
            if (pSession == null)
            {
                return Result(FMetaCommandValidity.ReceiptInvalid, "NO session");
            }
            if(!UInt64.TryParse(this.Base64EncodedReceipt, out xsollaPurchaseID))
            {
                return Result(FMetaCommandValidity.ReceiptInvalid, "xsollaPurchaseID not parseable.");
            }

            // The test path skips the platform manager entirely and counts as a valid sandbox
            // receipt.
            if (this.IsTest == true)
            {
                Thread.Sleep(1500);
                bValidReceipt = true;
                bSandboxReceipt = true;
            }
            else
            {
                for(int i = 1; i <= retryCount;i++)
                { 
                    eReceiptStatus receiptStatus = eReceiptStatus.cInvalidReceipt;
                    if (this.IsTest == true)
                    {
                        receiptStatus = eReceiptStatus.cValidTestReceipt;
                    }
                    else
                    {
                        receiptStatus = pServerPlatformManager.ValidateReceiptWithXsolla(pSession.AccountId, xsollaPurchaseID,
                        pPack.DBID);
                    }
			        if ((receiptStatus == eReceiptStatus.cValidProdReceipt) || (receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
			        {
				        bValidReceipt = true;
				        if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
				        {
					        bSandboxReceipt = true;
				        }

                        // For Xsolla a sandbox success is checked only against the player's
                        // AllowSandboxIAP, and the ForceAllowSandboxIAP tuned variable is not
                        // consulted. A validator can also return cValidSandboxNotWhitelisted
                        // directly, which the else branch handles.
                        if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) && (pPlayerMeta.AllowSandboxIAP == false))
                        {
                            receiptStatus = eReceiptStatus.cValidSandboxNotWhitelisted;
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (XSOLLA)");
                            return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (XSOLLA)");
                        }
                        else
                        {
                            break;
                        }
			        }
			        else
			        {
				        if (receiptStatus == eReceiptStatus.cValidSandboxNotWhitelisted)
				        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (XSOLLA)");
					        return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (XSOLLA)");
				        }
				        if (receiptStatus == eReceiptStatus.cExceptionValidatingReceipt)
				        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Exception Validating Receipt (XSOLLA)");
                            if (i >= retryCount)
                            {
                                return Result(FMetaCommandValidity.ReceiptErrorTryAgainLater, "Exception Validating Receipt (XSOLLA)");
                            }
                            Thread.Sleep(retrySleep);
				        }
				        else
				        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - General Error Validating Receipt (XSOLLA)");
                            if (i >= retryCount)
                            {
                                return Result(FMetaCommandValidity.ReceiptInvalid, "General Error Validating Receipt (XSOLLA)");
                            }
                            Thread.Sleep(retrySleep);
				        }
                    }
                }
            }
        }
        else if (this.Store == STEAM)
        {
            // Steam follows the same session, parse, test and retry rules as Xsolla, but validates
            // through ValidateReceiptWithSteam with the Steam purchase ID.
            FTangoSession pSession = pMetaManager.GetSession();
            if (pSession == null)
            {
                return Result(FMetaCommandValidity.ReceiptInvalid, "NO session");
            }
            if (!UInt64.TryParse(this.Base64EncodedReceipt, out steamPurchaseID))
            {
                return Result(FMetaCommandValidity.ReceiptInvalid, "steamPurchaseID not parseable.");
            }

            if (this.IsTest == true)
            {
                Thread.Sleep(1500);
                bValidReceipt = true;
                bSandboxReceipt = true;
            }
            else
            {
                for (int i = 1; i <= retryCount; i++)
                {
                    eReceiptStatus receiptStatus = eReceiptStatus.cInvalidReceipt;
                    if (this.IsTest == true)
                    {
                        receiptStatus = eReceiptStatus.cValidTestReceipt;
                    }
                    else
                    {
                        receiptStatus = pServerPlatformManager.ValidateReceiptWithSteam(pSession.AccountId, steamPurchaseID,
                        pPack.DBID);
                    }
                    if ((receiptStatus == eReceiptStatus.cValidProdReceipt) || (receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                    {
                        bValidReceipt = true;
                        if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) || (receiptStatus == eReceiptStatus.cValidTestReceipt))
                        {
                            bSandboxReceipt = true;
                        }

                        // As with Xsolla, only the player's AllowSandboxIAP flag decides whether a
                        // Steam sandbox success may be kept.
                        if ((receiptStatus == eReceiptStatus.cValidSandboxReceipt) && (pPlayerMeta.AllowSandboxIAP == false))
                        {
                            receiptStatus = eReceiptStatus.cValidSandboxNotWhitelisted;
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (STEAM)");
                            return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (STEAM)");
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (receiptStatus == eReceiptStatus.cValidSandboxNotWhitelisted)
                        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Valid Sandbox Receipt But Not Whitelisted (STEAM)");
                            return Result(FMetaCommandValidity.AccountNotWhitelistedForSandboxIAP, "Valid Sandbox Receipt But Not Whitelisted (STEAM)");
                        }
                        if (receiptStatus == eReceiptStatus.cExceptionValidatingReceipt)
                        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - Exception Validating Receipt (STEAM)");
                            if (i >= retryCount)
                            {
                                return Result(FMetaCommandValidity.ReceiptErrorTryAgainLater, "Exception Validating Receipt (STEAM)");
                            }
                            Thread.Sleep(retrySleep);
                        }
                        else
                        {
                            Log("FMetaCommandProcessInAppPurchase - FAILURE - General Error Validating Receipt (STEAM)");
                            if (i >= retryCount)
                            {
                                return Result(FMetaCommandValidity.ReceiptInvalid, "General Error Validating Receipt (STEAM)");
                            }
                            Thread.Sleep(retrySleep);
                        }
                    }
                }
            }
        }
        // Pack rules run after the store has already accepted the receipt but before anything is
        // granted. An early return here leaves the receipt unmarked. A gem pass is blocked while
        // the player holds one whose last day is not yet claimed.
        if (pPack.IsGemPass == true)
        {
            Boolean alreadyHasGemPass = pPlayerMeta.HasGemPass();
            if ((alreadyHasGemPass == true)&&(pPlayerMeta.GemPass.HasClaimedLastDay == false))
            {
                return Result(FMetaCommandValidity.PurchaseAwardBlocked_AlreadyHaveGemPass, "Player already has active Gem Pass (XSOLLA)");
            }
        }
        else
        {
            // A PurchaseLimit of 0 or less means no limit. For example, with limit 2 and
            // CardPacksBought[name] already 2, the purchase is refused. A pack name with no stats
            // entry yet always passes.
            if ((pPack.PurchaseLimit > 0) && (pStatsManager.PlayerStatsReadable.CardPacksBought.ContainsKey(pPack.Name) && (pStatsManager.PlayerStatsReadable.CardPacksBought[pPack.Name] >= pPack.PurchaseLimit)))
            {
                return Result(FMetaCommandValidity.PurchaseAwardBlocked_PackLimitReached, "Player already purchased the maximum number of this pack.  (XSOLLA)");
            }
        }

        // Collects the meta changes returned to the client in the success result.
        FMetaCommandDelta metaCommandDelta = new FMetaCommandDelta();
        if (bValidReceipt == true)
        {
            // Test purchases and zero-cost packs add no spend. The decimal-to-ulong cast truncates
            // toward zero, so a USDCost of 4.99 adds 4.
            if ((!this.IsTest) && (pPack.USDCost > 0))
            {
                pStatsManager.Increment("RealCurrencySpent", (ulong)pPack.USDCost);
            }

            // DateTime.MinValue means no purchase has been recorded, so the first-purchase time is
            // written once and never overwritten.
            if (pStatsManager.PlayerStatsReadable.FirstPurchaseOnLocalTime == DateTime.MinValue)
            {
                pStatsManager.SetTimestamp("FirstPurchaseOnLocalTime", DateTime.UtcNow);
            }
            pStatsManager.SetTimestamp("LastPurchaseOnLocalTime", DateTime.UtcNow);

            if (pPack.IsGemPass == true)
            {
                // UtcNow already has Kind Utc, so ToUniversalTime returns it unchanged.
                DateTime purchaseTimestamp = DateTime.UtcNow.ToUniversalTime();
                // The random value is used as the day ID in three places: the stored gem pass, the
                // change record and the analytics event.
                UInt64 sessionLocalDayID = pServerPlatformManager.GetRandomUInt64();
                
                FTangoSession pSession = pMetaManager.GetSession();
                UInt64 paymentStoreProviderId = pMetaManager.GetAwardContext().TransactionID;

                // The player gets a seven-day pass tied to the pack's DBID. The matching change
                // record goes into the delta, and its DBID is reported as gemPassID in analytics.
                pPlayerMeta.AddNewGemPass(pPack.DBID,GemPassType.SevenDay, purchaseTimestamp, sessionLocalDayID);
                FMetaChange gemPassChange = FMetaChangeGemPass.CreateCreate(GemPassType.SevenDay, DateTime.UtcNow, sessionLocalDayID);
                uint gemPassID = ((FMetaChangeGemPass)gemPassChange).DBID;
                metaCommandDelta.MetaChanges = new List<FMetaChange>();
                metaCommandDelta.MetaChanges.Add(gemPassChange);

                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoPlayerPassPurchased(pSession.AccountId, pSession.SessionToken, paymentStoreProviderId, sessionLocalDayID, gemPassID, purchaseTimestamp, (uint)GemPassType.SevenDay);

            }
            else if(pPlayerMeta.AddPack(pPack.Name, FRandom.Generic.NextInt()) == true)
            {
                // This depends on AddPack appending the new pack at the end of Packs, so the last
                // element is the one just granted.
                metaCommandDelta.AddNewPack(pPlayerMeta.Packs[pPlayerMeta.Packs.Count - 1]);
                pStatsManager.Increment("CardPacksBought", pPack.Name, 1);
            }
            else
            {
                Log("FMetaCommandProcessInAppPurchase - FAILURE - AddPack Failed");
                // The receipt has not been marked used at this point, so the client may retry the
                // same purchase.
                return Result(FMetaCommandValidity.ReceiptErrorTryAgainLater, "AddPack Failed");
            }

        }

        // Order of the commit: record the hash, record the Steam order ID, mark the Xsolla or
        // Steam purchase redeemed for the account, then save the player. Only after all of these
        // is the success result built.
        if (bValidReceipt)
        {
            this.MarkReceiptUsed(receiptHash, bSandboxReceipt);
            this.SetSteamOrderID(steamPurchaseID);
            if (this.Store == XSOLLA)
            {
                FTangoSession pSession = pMetaManager.GetSession();
                pServerPlatformManager.SetXsollaPurchaseRedeemed(pSession.AccountId, xsollaPurchaseID);
            }
            else if (this.Store == STEAM)
            {
                FTangoSession pSession = pMetaManager.GetSession();
                pServerPlatformManager.SetSteamPurchaseRedeemed(pSession.AccountId, steamPurchaseID);
            }
            pPlayerMeta.Save(true);
            // The sandbox flag travels back with the delta, so the client learns whether a sandbox
            // or test receipt was honoured.
            FMetaCommandProcessInAppPurchaseResult result = FMetaCommandProcessInAppPurchaseResult.GetSuccessResult(bSandboxReceipt, metaCommandDelta);
            Log("FMetaCommandProcessInAppPurchase - SUCCESS");
            return result;
        }

        Log("FMetaCommandProcessInAppPurchase - FAILURE - CatchAll Failure Case");
        return Result(FMetaCommandValidity.ReceiptInvalid, "CatchAll Failure Case");

    }

    /// <summary>
    /// Fields must be read in exactly the order ChildBinWrite writes them. Adding or moving a field
    /// means changing both methods. The version is read so the stream stays aligned but it does not
    /// select a layout. Nullable strings keep null and empty distinct across the round trip.
    /// </summary>
    protected override Boolean ChildBinRead(FBinReader reader)
    {
        UInt32 readBinaryVersion = reader.ReadUInt();

        ProductID = reader.ReadNullableString();
        Store = reader.ReadNullableString();
        Base64EncodedReceipt = reader.ReadNullableString();

        PackageName = reader.ReadNullableString();
        PurchaseToken = reader.ReadNullableString();
        DeveloperPayload = reader.ReadNullableString();

        // The currency type is read from the int written below, with AwardCurrencyType.None passed
        // as the fallback.
        CurrencyType = reader.ReadUnremappedEnumFromInt<AwardCurrencyType>(AwardCurrencyType.None);
        PaidCost = reader.ReadDecimal();

        OrderID = reader.ReadNullableString();

        return true;
    }

    /// <summary>
    /// Writes the version, then the three receipt strings, the three Android strings, the currency
    /// type as an int, the decimal cost and finally OrderID. ChildBinRead consumes them in this
    /// same sequence.
    /// </summary>
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(ProductID);
        writer.WriteNullableString(Store);
        writer.WriteNullableString(Base64EncodedReceipt);

        writer.WriteNullableString(PackageName);
        writer.WriteNullableString(PurchaseToken);
        writer.WriteNullableString(DeveloperPayload);

        writer.Write((int)CurrencyType);
        writer.Write(PaidCost);

        writer.WriteNullableString(OrderID);
        
    }
}
