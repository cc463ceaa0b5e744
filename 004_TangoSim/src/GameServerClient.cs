/*
 * Holds the profile of a client: Guid, name, guild, avatar and crystal ids, ranked score, robot
 * flag and optional deck. It converts the profile to and from XML attributes and a versioned
 * binary form. The XML form carries every property; the binary form carries all except
 * SecretlyARobot, which BinRead leaves unchanged. BinWrite writes the current layout, and BinRead
 * branches on the stored version so older data still loads.
 */
using System;
using System.Linq;
using System.Xml;

namespace TangoSim
{
    public class GameServerClient : IBinReadWrite
    {
        public uint Version { get; protected set; }
        /// <summary>
        /// BinRead reads RankedScore only when the stored version is at least this constant. After
        /// raising it, version 4 data would no longer have its ranked score read, and that int
        /// would be left in the stream.
        /// </summary>
        const uint cCurrentVersion = 4; // initialization; 2 = deck and rezzed; 3 = guilds; 4 = ratings

        const string cDeckElement = "Deck";
        public const string cNameAttrib = "Name";
        public const string cGuildTagAttrib = "GuildTag";
        public const string cGuildNameAttrib = "GuildName";
        const string cGuidAttrib = "Guid";
        const string cAvatarAttrib = "AvatarDBID";
        const string cCrystalAttrib = "Crystal";
        const string cRankedScoreAttrib = "RankedScore";
        const string cSecretRobotAttrib = "SecretlyARobot";

        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string GuildTag { get; set; }
        public string GuildName { get; set; }
        public FSimDeck Deck { get; set; }
        public int AvatarDBID { get; set; }
        public int CrystalDBID { get; set; }
        public int RankedScore { get; set; }
        public bool SecretlyARobot { get; set; } // Be VERY careful about this.  Only to be used on direct queries from players for data available to the user.

        public void WriteXml(XmlNode parent, string elementName)
        {
            // An XmlDocument has no OwnerDocument, so the parent itself creates the element when
            // it is the document, as in ToXmlString.
            XmlElement clientElem = (parent as XmlDocument ?? parent.OwnerDocument).CreateElement(elementName);
            parent.AppendChild(clientElem);
            clientElem.AddAttribute(cGuidAttrib, Guid.ToString());
            clientElem.AddAttribute(cNameAttrib, Name);
            clientElem.AddAttribute(cGuildTagAttrib, GuildTag);
            clientElem.AddAttribute(cGuildNameAttrib, GuildName);
            clientElem.AddAttribute(cAvatarAttrib, AvatarDBID);
            clientElem.AddAttribute(cCrystalAttrib, CrystalDBID);
            clientElem.AddAttribute(cRankedScoreAttrib, RankedScore);
            clientElem.AddAttribute(cSecretRobotAttrib, SecretlyARobot);
            if (Deck != null)
                Deck.SerializeXml(clientElem, cDeckElement);
        }

        /// <summary>
        /// A null element leaves the object unchanged. Name and guild attributes fall back to the
        /// current values, while the numeric attributes and the robot flag fall back to 0 or false.
        /// The deck is replaced only when a Deck child exists.
        /// </summary>
        public void LoadXml(XmlElement clientElement)
        {
            if (clientElement == null)
                return;

            string guidStr = clientElement.GetAttrib(cGuidAttrib, null);
            // new Guid throws FormatException on a malformed string, and the exception propagates
            // to the caller.
            if (guidStr != null)
                Guid = new Guid(guidStr);
            Name = clientElement.GetAttrib(cNameAttrib, Name);
            GuildTag = clientElement.GetAttrib(cGuildTagAttrib, GuildTag);
            GuildName = clientElement.GetAttrib(cGuildNameAttrib, GuildName);
            AvatarDBID = clientElement.GetAttrib(cAvatarAttrib, 0);
            CrystalDBID = clientElement.GetAttrib(cCrystalAttrib, 0);
            RankedScore = clientElement.GetAttrib(cRankedScoreAttrib, 0);
            SecretlyARobot = clientElement.GetAttrib(cSecretRobotAttrib, false);
            XmlElement deckElem = clientElement.GetChild(cDeckElement);
            if (deckElem != null)
            {
                Deck = new FSimDeck();
                Deck.LoadXml(deckElem, null);
            }
        }

        public string ToXmlString()
        {
            XmlDocument doc = new XmlDocument();
            WriteXml(doc, "Client");
            return doc.OuterXml;
        }

        /// <summary>
        /// The returned client keeps default values for anything the XML lacks.
        /// </summary>
        public static GameServerClient CreateFromXml(string xml)
        {
            XmlElement clientElem = FCoreUtil.LoadXmlString(xml);
            GameServerClient client = new GameServerClient();
            client.LoadXml(clientElem);
            return client;
        }

        public bool BinRead(FBinReader reader)
        {
            // Reads must follow the write order of BinWrite. Data older than version 3 has no
            // guild strings, and data older than version 4 has no RankedScore.
            Version = reader.ReadUInt();
            Guid = reader.ReadGuid();
            Name = reader.ReadNullableString();
            if (Version >= 3)
            {
                GuildTag = reader.ReadNullableString();
                GuildName = reader.ReadNullableString();
            }
            AvatarDBID = reader.ReadInt();
            CrystalDBID = reader.ReadInt();
            // The flag passed to ReadBinaryObject depends on the version and must match how the
            // deck was written. BinWrite currently passes true.
            if (Version >= 2)
                Deck = reader.ReadBinaryObject<FSimDeck>(true);
            else
                Deck = reader.ReadBinaryObject<FSimDeck>(false);
            if (Version >= cCurrentVersion)
                RankedScore = reader.ReadInt();
            else
                RankedScore = 0;
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            // Always stamps the current version and writes the guild strings and RankedScore, so
            // the reader's version checks matter only for older data.
            writer.Write(cCurrentVersion);
            writer.Write(Guid);
            writer.WriteNullableString(Name);
            writer.WriteNullableString(GuildTag);
            writer.WriteNullableString(GuildName);
            writer.Write(AvatarDBID);
            writer.Write(CrystalDBID);
            writer.Write(Deck, true);
            writer.Write(RankedScore);

        }
    }
}
