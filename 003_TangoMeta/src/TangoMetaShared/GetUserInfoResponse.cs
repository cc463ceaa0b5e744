/*
 * Reads a user info response and offers checks and lookups over it. LoadFromXml fills Result,
 * Status, Params and Error from the response children. HasValidUserInfo combines them, while the
 * country, currency and account status helpers read Params alone.
 */
namespace TangoMetaShared
{
    using System;
    using System.Xml;

    public class GetUserInfoResponse : SteamResultBase, ISteamXmlReadable
    {
        public string Result
        {
            get;
            set;
        }

        public GetUserInfoResponseParams Params
        {
            get;
            set;
        }

        public void LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            if (!node.Name.Equals("response"))
            {
                return;
            }

            foreach (XmlNode current in node.ChildNodes)
            {
                if (current.Name == "result")
                {
                    this.Result = current.InnerText;
                    // A result other than the exact text OK marks the request as failed.
                    if (this.Result.Equals("OK"))
                    {
                        this.Status = SteamResultStatus.Success;
                    }
                    else
                    {
                        this.Status = SteamResultStatus.RequestFailed;
                    }
                }
                else if (current.Name == "params")
                {
                    this.Params = new GetUserInfoResponseParams();
                    this.Params.LoadFromXml(current);
                }
                else if (current.Name == "error")
                {
                    this.Error = new SteamResponseError();
                    this.Error.LoadFromXml(current);
                }
            }
        }

        /// <summary>
        /// Unlike the transaction responses, no ID inside Params is checked; a successful OK result
        /// with Params and no Error is enough.
        /// </summary>
        public bool HasValidUserInfo()
        {
            if (this.Status != SteamResultStatus.Success)
            {
                return false;
            }

            if (this.Result != "OK")
            {
                return false;
            }

            if (this.Params == null)
            {
                return false;
            }

            if (this.Error != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no params element was read; the country value itself comes unchanged
        /// from Params.
        /// </summary>
        public string GetCountryCode()
        {
            string result = null;
            if (this.Params != null)
            {
                result = this.Params.Country;
            }

            return result;
        }

        /// <summary>
        /// Like the country lookup, returns null without Params.
        /// </summary>
        public string GetCurrencyCode()
        {
            string result = null;
            if (this.Params != null)
            {
                result = this.Params.Currency;
            }

            return result;
        }

        /// <summary>
        /// Ignores Status and Error: only Params.Status decides, matched case-sensitively, so
        /// Active and Trusted pass while lower-case active or any other text does not.
        /// </summary>
        public bool IsUserActiveOrTrusted()
        {
            if (this.Params == null)
            {
                return false;
            }

            if (this.Params.Status == "Active")
            {
                return true;
            }

            if (this.Params.Status == "Trusted")
            {
                return true;
            }

            return false;
        }
    }
}
