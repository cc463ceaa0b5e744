/*
 * Asks the Xsolla merchant API for a payment token for one store pack and returns it in an
 * FMetaCommandGenerateXsollaTokenResult. ExecuteInternal checks the ProductID against the pack
 * table, the session, the per-session Xsolla price list and the pack's sale availability. It then
 * stores a purchase record whose ID goes into the request as external_id. Next it posts a JSON
 * body with Basic authentication, reads the token from the reply and records the token against
 * that purchase. Any failure after the purchase record exists marks the record failed. Defining
 * DEBUG_IAP here keeps this file's calls to the [Conditional] Log method compiled in.
 */
#define DEBUG_IAP

using System.Diagnostics;
using System.Net;
using Newtonsoft.Json.Linq;
using TangoMeta;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

public class FMetaCommandGenerateXsollaToken : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public string ProductID
    {
        get;
        set;
    }

    public string ProductLocalizedName
    {
        get;
        set;
    }

    [Conditional("DEBUG_IAP")]
    public void Log(string str)
    {
        // Stays 0 when there is no session, so the log line still prints with an account of 0.
        ulong accountSUID = 0;

        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
        {
            return;
        }

        // Logs only on the server side; on a client the method returns without output.
        if (!metaManager.IsServer)
        {
            return;
        }

        FTangoSession tangoSession = metaManager.GetSession();
        if (tangoSession != null)
        {
            accountSUID = tangoSession.AccountId;
        }

        string productID = "";
        if (!string.IsNullOrEmpty(ProductID))
        {
            productID = ProductID;
        }

        string productLocName = "";
        if (!string.IsNullOrEmpty(ProductLocalizedName))
        {
            productLocName = ProductLocalizedName;
        }

        string storeName = "Xsolla";

        FCoreUtil.Log("DEBUG_IAP: AccountSUID=" + accountSUID + ", ProductID=" + productID + ", ProductLocalizedName=" + productLocName + ", Store=" + storeName + ", Message=" + str);
    }

    public FMetaCommandGenerateXsollaToken()
    {
    }

    /// <summary>
    /// A call with no arguments resolves to the parameterless constructor above, so only calls that
    /// pass arguments reach this overload and log construction.
    /// </summary>
    public FMetaCommandGenerateXsollaToken(string _productID = "", string _productLocalizedName = ""):
    this()
    {
        ProductID = _productID;
        ProductLocalizedName = _productLocalizedName;

        Log("FMetaCommandGenerateXsollaToken - CONSTRUCTOR");
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    public override bool RequireAckedResponse()
    {
        return false;
    }
    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandGenerateXsollaToken - BEGIN");

        // An empty ProductID is rejected before any lookup; the same value is the key into both
        // the pack table and the price dictionary below.
        if(string.IsNullOrEmpty(ProductID))
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Invalid ProductID");
            return Result(FMetaCommandValidity.MissingParameters, "FAILURE - Invalid ProductID");
        }

		//Verify we're sending a valid Pack.
		FMetaProtoPack purchasePack = FMetaProtoPackManager.GetProtoPackByStoreID(this.ProductID);
		// ProductID is treated as a store ID; the pack it resolves to supplies the DBID stored
		// with the purchase record.
		if(purchasePack == null)
		{
			Log("FMetaCommandGenerateXsollaToken - FAILURE - Invalid ProductID");
			return Result(FMetaCommandValidity.MissingParameters, "Invalid ProductID");
		}

        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - metaManager is null.");
            return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
        }

        FTangoSession tangoSession = metaManager.GetSession();
        if (tangoSession == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - session is null.");
            return Result(FMetaCommandValidity.InternalError, "session is null.");
        }

        // An account ID of 0 is treated as no account; this ID is used for the purchase record,
        // the user id sent in the request and the token record.
        ulong accountsuid = tangoSession.AccountId;
        if (accountsuid == 0)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - AccountID == 0");
            return Result(FMetaCommandValidity.InternalError, "AccountID == 0");
        }

        FServerPlatformManager platform = (FServerPlatformManager)metaManager.GetServerPlatformManager();
        if (platform == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - serverPlatformManager is null.");
            return Result(FMetaCommandValidity.InternalError, "serverPlatformManager is null.");
        }

        // Prices come from the platform manager for this session and are keyed by the same
        // ProductID; the entry also supplies the country and the currency placed in the request.
        Dictionary<string, XsollaLocalPrice> storePrices = platform.GetXsollaItemPrices(tangoSession);
        if (storePrices == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - no storePrices returned.");
            return Result(FMetaCommandValidity.InternalError, "no storePrices returned.");
        }

        XsollaLocalPrice itemPrice;
        if (!storePrices.TryGetValue(ProductID, out itemPrice))
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - No pricing specified.");
            return Result(FMetaCommandValidity.InternalError, "No pricing specified.");
        }
        // A usable price must exist, name a currency and be above zero; for example, 0.00m or a
        // null ISOCurrency stops here.
        if (itemPrice == null || string.IsNullOrEmpty(itemPrice.ISOCurrency) || itemPrice.Price <= 0.0m)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Bad pricing data.");
            return Result(FMetaCommandValidity.InternalError, "Bad pricing data.");
        }

        // The language is optional. If the lookup throws, including when it returns null and
        // Length is read, the error is logged and countryCode stays null. A longer value is cut to
        // its first two characters, so "en-US" becomes "en", and the result is sent as
        // settings.language.
        string countryCode = null;
        try
        {
            countryCode = platform.GetPlayerLanguage(tangoSession);

            if (countryCode.Length > 2)
            {
                countryCode = countryCode.Substring(0, 2);
            }
        }
        catch (Exception e)
        {
            Log("FMetaCommandGenerateXsollaToken - serverPlatformManager.GetPlayerLanguage() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - playerMeta is null.");
            return Result(FMetaCommandValidity.InternalError, "playerMeta is null.");
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - statsManager is null.");
            return Result(FMetaCommandValidity.InternalError, "statsManager is null.");
        }

        // A pack that is not on sale fails here, before any purchase record is written.
        FMetaProtoPackManager.ItemPurchaseInfo xsollaPurchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(metaManager, purchasePack, 1);
        if (!xsollaPurchaseInfo.ItemAvailableForSale)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Pack not currently available for sale.");
            return Result(FMetaCommandValidity.InternalError, "Pack not currently available for sale.");
        }

        //Pack is valid and available to sell, create the Purchase Document so we can track it later.
        bool allowSandboxIAP = playerMeta.AllowSandboxIAP;
        // The purchase record exists from this point on, so every later failure path calls
        // SetXsollaPurchaseFailed and only the success return leaves the record open. A returned
        // ID of 0 means the insert failed; any other ID is sent as settings.external_id.
        ulong purchaseID = platform.InsertXsollaPurchaseDocument(accountsuid, purchasePack.DBID, allowSandboxIAP);
        if(purchaseID == 0)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Unable to insert xsolla purchase document.");
            return Result(FMetaCommandValidity.InternalError, "Unable to insert xsolla purchase document.");
        }

        // These values are read once and used for settings.project_id, the request URI and the
        // Authorization header.
        int projectID = platform.GetXsollaProjectID();
        int merchantID = platform.GetXsollaMerchantID();
        string auth_password = platform.GetXsollaBasicAuthPassword();
        string authToken = null;

        try
        {
            //Build Request        
            var requestRoot = new FCoreUtil.SimpleJsonBuilderObjectNode();

            var user = requestRoot.AddObj("user");
            var user_id = user.AddObj("id");
            // The account ID is sent as a string and marked hidden.
            user_id.AddString("value", accountsuid.ToString(), true);
            user_id.AddBool("hidden", true);

            var user_name = user.AddObj("name");
            user_name.AddString("value", playerMeta.UserFullName, true);

            // The email object is added only when the platform returns a non-empty address, so a
            // request may carry no email at all.
            string playerEmailAddress = platform.GetPlayerEmailAddress(accountsuid);
            if(!string.IsNullOrEmpty(playerEmailAddress))
            {
                var user_email = user.AddObj("email");
                user_email.AddString("value", playerEmailAddress, true);
                user_email.AddBool("hidden", false);
            }
            
            var user_country = user.AddObj("country");
            // The country comes from the price entry and is sent with allow_modify set to false.
            user_country.AddString("value", itemPrice.Country, true);
            user_country.AddBool("allow_modify", false);

            //This section defines the UI Elements connected to the purchases
            var settings = requestRoot.AddObj("settings");
            settings.AddInt("project_id", projectID);
            settings.AddString("currency", itemPrice.ISOCurrency, true);
            settings.AddString("language", countryCode, true);
            settings.AddString("external_id", purchaseID.ToString(), true);
            
            // mode is set to sandbox only when the player's AllowSandboxIAP flag is set; the same
            // flag goes back to the client in the result.
            if (allowSandboxIAP)
            {
                settings.AddString("mode", "sandbox", true);
            }

            var ui = settings.AddObj("ui");
            ui.AddString("size", "medium", true);
            ui.AddString("theme", "default", true);
            
            //This section defines the item purchased.
            var purchase = requestRoot.AddObj("purchase");
            var purchase_checkout = purchase.AddObj("checkout");
            // The decimal price is converted to float for AddFloat; the currency repeats
            // settings.currency.
            purchase_checkout.AddFloat("amount", (float)itemPrice.Price);
            purchase_checkout.AddString("currency", itemPrice.ISOCurrency, true);
            var purchase_description = purchase.AddObj("description");
            purchase_description.AddString("value", this.ProductLocalizedName, true);

            //Add in any Custom Parameters
            var customParams = requestRoot.AddObj("custom_parameters");
            customParams.AddString("session_token", tangoSession.SessionToken.ToString(), true);

            //Convert all this to a JSON string
            string requestJsonBody = null;
            try
            {
                // A serialization failure is logged and leaves requestJsonBody null.
                requestJsonBody = requestRoot.ToString();
            }
            catch (Exception e)
            {
                Log("FMetaCommandGenerateXsollaToken - root.ToString() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
            }
            
            if (requestJsonBody != null)
            {
                Log("FMetaCommandGenerateXsollaToken - requestJsonBody length = " + requestJsonBody.Length);
            }

            byte[] bytes = null;
            try
            {
                bytes = Encoding.UTF8.GetBytes(requestJsonBody);
            }
            catch (Exception e)
            {
                Log("FMetaCommandGenerateXsollaToken - root.ToString() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace + ", requestJsonBody:" + requestJsonBody);
            }
            
            //Create The Web Request
            string requestUri = string.Format("https://api.xsolla.com/merchant/merchants/{0}/token", merchantID);
            // HTTP Basic credentials: the text "merchantID:password" is encoded as ASCII, then as
            // Base64, with "Basic " in front.
            string basicAuthString = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", merchantID, auth_password)));                        
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            // ContentLength must equal the number of bytes written to the request stream below.
            webRequest.ContentLength = bytes.Length;
            webRequest.Headers["Authorization"] = basicAuthString;
            
            // The body is written and flushed to the request stream before GetResponse sends the
            // request and waits for the reply.
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                try
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Flush();
                }
                catch(Exception e)
                {
                    Log("FMetaCommandGenerateXsollaToken - Request Write threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
                }

                HttpWebResponse response = null;
                try
                {
                    // With HttpWebRequest, an error HTTP status surfaces as a WebException from
                    // GetResponse, which is logged here.
                    response = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (Exception e)
                {
                    Log("FMetaCommandGenerateXsollaToken - Getting response threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
                }

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string jsonResponseString = null;
                    try
                    {
                        // The whole response body is read and trimmed before it is parsed.
                        jsonResponseString = streamReader.ReadToEnd().Trim();
                    }
                    catch(Exception e)
                    {
                        Log("FMetaCommandGenerateXsollaToken - streamReader.ReadToEnd() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
                    }

                    if (jsonResponseString != null)
                    {
                        Log("FMetaCommandGenerateXsollaToken - jsonResponseString = " + jsonResponseString);
                    }

                    //Handle The Response
                    JObject jsonResponseObj = null;
                    try
                    {
                        jsonResponseObj = JObject.Parse(jsonResponseString);
                    }
                    catch (Exception e)
                    {
                        Log("FMetaCommandGenerateXsollaToken - JObject.Parse() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace + ", jsonResponseString:" + jsonResponseString);
                    }

                    Dictionary<string, object> jsonObject = null;
                    try
                    {
                        // Each top-level JSON property becomes a dictionary entry, so the token
                        // can be looked up by key.
                        jsonObject = jsonResponseObj.ToObject<Dictionary<string, object>>();
                    }
                    catch (Exception e)
                    {
                        Log("FMetaCommandGenerateXsollaToken - jsonResponseObj.ToObject() threw exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
                    }

                    //Check For Key, Fail If It Doesn't Exist
                    if (jsonObject.ContainsKey("token"))
                    {
                        authToken = jsonObject["token"].ToString();

                        //We had a result, add the token to the db and return it.
                        bool addTokenSuccessful = platform.AddXsollaGeneratedToken(accountsuid, purchaseID, authToken);

                        if (addTokenSuccessful)
                        {                    
                            FMetaCommandDelta delta = new FMetaCommandDelta();
                            // The result carries the token, the sandbox flag and an empty delta.
                            FMetaCommandGenerateXsollaTokenResult result = FMetaCommandGenerateXsollaTokenResult.GetSuccessResult(authToken, allowSandboxIAP, delta);
                            Log("FMetaCommandGenerateXsollaToken - SUCCESS");
                            return result;
                        }
                        else
                        {
                            //Set The Xsolla Purchase as FAILED
                            platform.SetXsollaPurchaseFailed(accountsuid, purchaseID);
                            Log("FMetaCommandGenerateXsollaToken - FAILURE - CatchAll Failure Case");
                            return Result(FMetaCommandValidity.InternalError, "CatchAll Failure Case");
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            //Set The Xsolla Purchase as FAILED   
            platform.SetXsollaPurchaseFailed(accountsuid, purchaseID);

            // Any exception in the request block that an inner catch does not handle ends up here,
            // after the purchase has been marked failed.
            Log("FMetaCommandGenerateXsollaToken - FAILURE - General exception message:" + e.Message + ", stacktrace:" + e.StackTrace);
            return Result(FMetaCommandValidity.InternalError, "Threw Exception Parsing Results Of Token Generation");
        }

        //Set The Xsolla Purchase as FAILED   
        platform.SetXsollaPurchaseFailed(accountsuid, purchaseID);        
        // Reached only when the parsed reply had no token key; every other path above has already
        // returned.
        Log("FMetaCommandGenerateXsollaToken - FAILURE - CatchAll Failure Case");
        return Result(FMetaCommandValidity.InternalError, "CatchAll Failure Case");
    }

    /// <summary>
    /// Reads in the same order ChildBinWrite writes: version, ProductID, ProductLocalizedName. The
    /// version value is read and discarded.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader) {
        // Version
        reader.ReadUInt();
        this.ProductID = reader.ReadNullableString();
        this.ProductLocalizedName = reader.ReadNullableString();

        return true;
    }

    /// <summary>
    /// cCurrentBinaryVersion is a uint, which matches the ReadUInt call in ChildBinRead.
    /// </summary>
    protected override void ChildBinWrite(FBinWriter writer) {
        // Version
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(this.ProductID);
        writer.WriteNullableString(this.ProductLocalizedName);
    }
}
