/*
 * Reads a response element into Result, Params and Error, with Result also deciding Status, and
 * decides whether the outcome can be relied on.
 */
namespace TangoMetaShared
{
    using System;
    using System.Xml;

    public class InitTxnResponse : SteamResultBase, ISteamXmlReadable
    {
        public string Result
        {
            get;
            set;
        }

        public InitTxnResponseParams Params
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

            // Children other than result, params and error are skipped, and a later child with the
            // same name replaces the earlier value.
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
                    this.Params = new InitTxnResponseParams();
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
        /// Requires success, an OK result, Params, no Error, and both IDs non-zero; for example, a
        /// response with OK but OrderID 0 is rejected.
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

            if (this.Params == null)
            {
                return false;
            }

            if (this.Error != null)
            {
                return false;
            }

            // Zero is treated as a missing ID, so both checks must pass after the null check on
            // Params.
            if (this.Params.OrderID == 0UL)
            {
                return false;
            }

            if (this.Params.TransID == 0UL)
            {
                return false;
            }

            return true;
        }
    }
}
