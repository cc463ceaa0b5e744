/*
 * Reads a finalize transaction response from a response element and judges whether it is usable.
 * LoadFromXml sets Result and Status from the result child and builds Params and Error from their
 * children; HasValidResult then demands that all of them agree.
 */
namespace TangoMetaShared
{
    using System;
    using System.Xml;

    public class FinalizeTxnResponse : SteamResultBase, ISteamXmlReadable
    {
        public string Result
        {
            get;
            set;
        }

        public FinalizeTxnResponseParams Params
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

            // Repeated children overwrite earlier ones; a response without a result child leaves
            // Status as it was.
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
                    this.Params = new FinalizeTxnResponseParams();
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
        /// True only for a successful OK result with Params present, no Error, and non-zero OrderID
        /// and TransID; Params is checked for null before its IDs are read.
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

            // An error child makes the response invalid even when the result text is OK.
            if (this.Error != null)
            {
                return false;
            }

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
