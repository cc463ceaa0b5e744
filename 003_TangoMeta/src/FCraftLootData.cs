/*
 * Reads one craft loot entry from the attributes of an XML element and checks that all three are
 * present, logging the first missing one and returning false.
 */
using System.Xml;
using BXPCoreUtil;
using TangoMeta;

public class FCraftLootData
{
    public string Name { get; protected set; }            //!< Name of loot data 
    public int RarityDBID { get; protected set; }
    public string LootTable { get; protected set; }       //!< Loot Table to use

    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttrib("Name", string.Empty);
        RarityDBID = root.GetAttrib("RarityDBID", -1);
        LootTable = root.GetAttrib("LootTable", string.Empty);

        if (string.IsNullOrEmpty(Name))
        {
            FCoreUtil.Log("Malformed Craft Loot Data - missing or bad Name");
            return false;
        }

        // -1 is the default for an absent attribute, so an explicit -1 is rejected too; the
        // properties stay assigned even when a check fails.
        if (RarityDBID == -1)
        {
            FCoreUtil.Log("Craft Loot Data <" + Name + "> needs a RarityDBID");
            return false;
        }

        if (string.IsNullOrEmpty(LootTable))
        {
            FCoreUtil.Log("Craft Loot Data <" + Name + "> needs a LootTable set");
            return false;
        }

        return true;
    }
}
