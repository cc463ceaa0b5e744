/*
 * Fills an app ownership result from an XML element named appownership, setting a property for
 * each known child and ignoring unknown ones. The result text decides Status, while an error child
 * is parsed into a SteamResponseError.
 */
namespace TangoMetaShared
{
    using System.Xml;

    public class CheckAppOwnershipResponse : SteamResultBase, ISteamXmlReadable
    {
        public bool OwnsApp
        {
            get;
            set;
        }

        public bool Permanent
        {
            get;
            set;
        }

        public System.DateTime Timestamp
        {
            get;
            set;
        }

        public ulong OwnerSteamID
        {
            get;
            set;
        }

        public bool SiteLicense
        {
            get;
            set;
        }

        public string Result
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

            // The name test is case-sensitive, and any other element leaves the object unchanged.
            if (!node.Name.Equals("appownership"))
            {
                return;
            }

            foreach (XmlNode current in node.ChildNodes)
            {
                if (current.Name == "result")
                {
                    this.Result = current.InnerText;
                    // Only the exact text OK counts as success; any other value, including an
                    // empty one, marks the request as failed.
                    if (this.Result.Equals("OK"))
                    {
                        this.Status = SteamResultStatus.Success;
                    }
                    else
                    {
                        this.Status = SteamResultStatus.RequestFailed;
                    }
                }
                else if (current.Name == "timestamp")
                {
                    // The Convert calls parse the text and throw on malformed input; nothing here
                    // catches them, so such an exception leaves LoadFromXml with the properties
                    // read so far already set.
                    this.Timestamp = System.Convert.ToDateTime(current.InnerText);
                }
                else if (current.Name == "ownersteamid")
                {
                    this.OwnerSteamID = System.Convert.ToUInt64(current.InnerText);
                }
                else if (current.Name == "ownsapp")
                {
                    // Convert.ToBoolean accepts true or false in any case but not 1 or 0.
                    this.OwnsApp = System.Convert.ToBoolean(current.InnerText);
                }
                else if (current.Name == "permanent")
                {
                    this.Permanent = System.Convert.ToBoolean(current.InnerText);
                }
                else if (current.Name == "sitelicense")
                {
                    this.SiteLicense = System.Convert.ToBoolean(current.InnerText);
                }
                else if (current.Name == "error")
                {
                    this.Error = new SteamResponseError();
                    this.Error.LoadFromXml(current);
                }
            }
        }
    }
}
