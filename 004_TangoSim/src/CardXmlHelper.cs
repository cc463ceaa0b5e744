/*
 * Converts lists of card availability records and card play records to and from XML, as extension
 * methods on XmlElement. Each writer creates a named child element with one entry element per
 * record and stores every field as an attribute. Each reader finds that child again and rebuilds
 * records from the entries whose element name matches. The attribute and element names must stay
 * the same on both sides, or values come back as defaults rather than raising an error.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace TangoSim
{
    public static class CardXmlHelper
    {
        
        /// <summary>
        /// Returns an empty list when the named child is missing or holds no CardAvailableInfo
        /// entries.
        /// </summary>
        public static List<CardAvailableInfo> GetChildListCardAvailableInfo(this XmlElement element, string childName, bool returnNull = false)
        {
            List<CardAvailableInfo> list = new List<CardAvailableInfo>();
            XmlElement child_element = element.GetChild(childName);
            if (child_element != null)
            {
                foreach (XmlElement el in child_element.Elements())
                {
                    // Entries with any other element name are skipped, so only matching entries
                    // become records.
                    if (el.Name != "CardAvailableInfo")
                        continue;
                    // A missing attribute falls back to its default. For example, an entry with
                    // only CardDBID="7" yields (7, 0, "None", 0, 0, 0).
                    int CardDBID = el.GetAttrib<int>("CardDBID", 0);
                    uint CardInstanceID = el.GetAttrib<uint>("CardInstanceID", 0);
                    string AvailabilitySource = el.GetAttrib<string>("AvailabilitySource", "None");
                    int AvailablePlayerTurn = el.GetAttrib<int>("AvailablePlayerTurn", 0);
                    int AvailablePlayerTurnSequence = el.GetAttrib<int>("AvailablePlayerTurnSequence", 0);
                    int AvailablePlayerOverallSequence = el.GetAttrib<int>("AvailablePlayerOverallSequence", 0);

                    // The arguments are passed by position, so they must follow the
                    // CardAvailableInfo constructor's parameter order.
                    list.Add(new CardAvailableInfo(CardDBID, CardInstanceID, AvailabilitySource, AvailablePlayerTurn, AvailablePlayerTurnSequence, AvailablePlayerOverallSequence));
                }
            }
            return list;
        }

        /// <summary>
        /// Works like the availability reader, but each CardPlayedInfo entry carries the six
        /// availability attributes followed by four play attributes.
        /// </summary>
        public static List<CardPlayedInfo> GetChildListCardPlayedInfo(this XmlElement element, string childName, bool returnNull = false)
        {
            List<CardPlayedInfo> list = new List<CardPlayedInfo>();
            XmlElement child_element = element.GetChild(childName);
            if (child_element != null)
            {
                foreach (XmlElement el in child_element.Elements())
                {
                    if (el.Name != "CardPlayedInfo")
                        continue;
                    // CardAvailableInfo:
                    int CardDBID = el.GetAttrib<int>("CardDBID", 0);
                    uint CardInstanceID = el.GetAttrib<uint>("CardInstanceID", 0);
                    string AvailabilitySource = el.GetAttrib<string>("AvailabilitySource", "None");
                    int AvailablePlayerTurn = el.GetAttrib<int>("AvailablePlayerTurn", 0);
                    int AvailablePlayerTurnSequence = el.GetAttrib<int>("AvailablePlayerTurnSequence", 0);
                    int AvailablePlayerOverallSequence = el.GetAttrib<int>("AvailablePlayerOverallSequence", 0);
                    // CardPlayedInfo:
                    int PlayedPlayerTurn = el.GetAttrib<int>("PlayedPlayerTurn", 0);
                    int PlayedPlayerTurnSequence = el.GetAttrib<int>("PlayedPlayerTurnSequence", 0);
                    int PlayedPlayerOverallSequence = el.GetAttrib<int>("PlayedPlayerOverallSequence", 0);
                    // An entry without IsDiscard is read as not discarded.
                    bool IsDiscard = el.GetAttrib<bool>("IsDiscard", false);
                    
                    // The ten arguments are passed by position and must follow the CardPlayedInfo
                    // constructor's parameter order.
                    list.Add(new CardPlayedInfo(CardDBID, CardInstanceID, AvailabilitySource, AvailablePlayerTurn, AvailablePlayerTurnSequence, AvailablePlayerOverallSequence, PlayedPlayerTurn, PlayedPlayerTurnSequence, PlayedPlayerOverallSequence, IsDiscard));
                }
            }
            return list;
        }

        /// <summary>
        /// Adds the named child even when the list is empty, then one entry per record in list
        /// order, so reading it back restores the same order.
        /// </summary>
        public static XmlElement AddChildList(this XmlElement element, string childName, List<CardAvailableInfo> list, string entryName = "Entry")
        {
            XmlElement el = element.AddChild(childName);
            foreach (CardAvailableInfo data in list)
            {
                // The element name must match the name GetChildListCardAvailableInfo filters on,
                // or the entries are skipped when read.
                XmlElement ael = el.AddChild("CardAvailableInfo", data);
                ael.AddAttribute("CardDBID", data.CardDBID);
                ael.AddAttribute("CardInstanceID", data.CardInstanceID);
                ael.AddAttribute("AvailabilitySource", data.AvailabilitySource);
                ael.AddAttribute("AvailablePlayerTurn", data.AvailablePlayerTurn);
                ael.AddAttribute("AvailablePlayerTurnSequence", data.AvailablePlayerTurnSequence);
                ael.AddAttribute("AvailablePlayerOverallSequence", data.AvailablePlayerOverallSequence);
            }
            return el;
        }        
        /// <summary>
        /// Writes the same six availability attributes as the other overload, then the four play
        /// attributes.
        /// </summary>
        public static XmlElement AddChildList(this XmlElement element, string childName, List<CardPlayedInfo> list, string entryName = "Entry")
        {
            XmlElement el = element.AddChild(childName);
            foreach (CardPlayedInfo data in list)
            {
                // These entries are named CardPlayedInfo, so only GetChildListCardPlayedInfo reads
                // them back; the availability reader skips them.
                XmlElement ael = el.AddChild("CardPlayedInfo", data);
                ael.AddAttribute("CardDBID", data.CardDBID);
                ael.AddAttribute("CardInstanceID", data.CardInstanceID);
                ael.AddAttribute("AvailabilitySource", data.AvailabilitySource);
                ael.AddAttribute("AvailablePlayerTurn", data.AvailablePlayerTurn);
                ael.AddAttribute("AvailablePlayerTurnSequence", data.AvailablePlayerTurnSequence);
                ael.AddAttribute("AvailablePlayerOverallSequence", data.AvailablePlayerOverallSequence);
                ael.AddAttribute("PlayedPlayerTurn", data.PlayedPlayerTurn);
                ael.AddAttribute("PlayedPlayerTurnSequence", data.PlayedPlayerTurnSequence);
                ael.AddAttribute("PlayedPlayerOverallSequence", data.PlayedPlayerOverallSequence);
                ael.AddAttribute("IsDiscard", data.IsDiscard);
            }
            return el;
        }        
    }
}
