/*
 * Holds one duel chest's settings read from an XML element. The constructor sets defaults, and
 * LoadXml passes each current value as the default argument, except Image, which gets an empty
 * string. A load succeeds only when Name ends up non-empty.
 */
using System.Xml;

public class FDuelChest
{
  public int DBID { get; protected set; }
  public string Name { get; protected set; }
  public int Capacity { get; protected set; }
  public int Weight { get; protected set; }
  public int Cooldown { get; protected set; }
  public string LootTable { get; protected set; }
  public string Image { get; protected set; }

  public FDuelChest()
  {
    DBID = -1;
    Name = "";
    Capacity = 100;
    Weight = 1;
    Cooldown = 60;
    LootTable = "";
    Image = "";
  }

  public bool LoadXml(XmlElement root)
	{
		this.DBID = root.GetAttrib("DBID", this.DBID);
    this.Name = root.GetAttrib("Name", this.Name);
    this.Capacity = root.GetAttrib("Capacity", this.Capacity);
    this.Weight = root.GetAttrib("Weight", this.Weight);
    this.Cooldown = root.GetAttrib("Cooldown", this.Cooldown);
    this.LootTable = root.GetAttrib("LootTable", this.LootTable);
    this.Image = root.GetAttrib("Image", string.Empty);

		// Name is the only field checked, so a chest with any Capacity, Weight or Cooldown value
		// is accepted.
		if (string.IsNullOrEmpty(Name))
			return false;

		return true;
	}
}
