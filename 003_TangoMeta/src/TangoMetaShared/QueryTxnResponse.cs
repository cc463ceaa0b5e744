/*
 * Parses a response element into Result, Status, Params and Error, and offers a lighter validity
 * test than the other transaction responses.
 */
namespace TangoMetaShared
{
    using System;
    using System.Xml;

    public class QueryTxnResponse : SteamResultBase, ISteamXmlReadable
    {
        public string Result
        {
            get;
            set;
        }

        public QueryTxnResponseParams Params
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

            // Only the exact text OK yields Success; a missing result child leaves Status
            // untouched.
            foreach (XmlNode current in node.ChildNodes)
            {
                if (current.Name == "result")
                {
                    this.Result = current.InnerText;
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
                    this.Params = new QueryTxnResponseParams();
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
        /// Checks only Status and the result text, so a true result does not promise that Params
        /// was read or that no Error child appeared; callers must test Params for null themselves.
        /// </summary>
        public bool HasValidResult()
        {
            if (this.Status != SteamResultStatus.Success)
            {
                return false;
            }

            if (this.Result != "OK")
            {
                return false;
            }

            return true;
        }
    }
}
