/*
 * Defines a request status enum and a contract for loading from XML nodes.
 */
using System.Xml;

namespace TangoMetaShared
{
   public enum SteamResultStatus
   {
      Unknown,
      Success,
      InvalidInput,
      RequestFailed
   }

   public interface ISteamXmlReadable
   {
      void LoadFromXml(XmlNode node);
   }
}
