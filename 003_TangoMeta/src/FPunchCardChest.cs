/*
 * Models a punch card chest that cycles through seven levels, each with its own pack and art, with
 * a cooldown between punches. LoadXml reads the names from XML, derives localisation keys from
 * Name, and accepts the chest only when all seven packs resolve through FMetaProtoPackManager.
 * DeterminePunchStatus combines the player's last punch time and level with Cooldown. It reports
 * whether a punch is ready now, how long to wait, and which level comes next. GetIsAvailable lets
 * a per-chest experiment variant hide a chest from a player.
 */
using System;
using System.Xml;
using TangoMeta;


public class FPunchCardChest
{
  /// <summary>
  /// Punch levels run from cMinPunchLevel to cMaxPunchLevel and then wrap; the seven Pack, Art and
  /// LevelDetails properties cover this range.
  /// </summary>
  private const int cMinPunchLevel = 1;
  private const int cMaxPunchLevel = 7;
  private const int cDefaultCooldown = 60;

  public static string GetExperimentNameForAvailable(string punchCardChestName)
  {
    return string.Format("PunchCardChestAvailable.{0}", punchCardChestName);
  }

  /// <summary>
  /// Returns false for a null player or an empty name. Otherwise it returns true unless the
  /// player's variant for the experiment named by GetExperimentNameForAvailable sets another value.
  /// For example, chest Gold checks PunchCardChestAvailable.Gold, and true is passed as the
  /// variant's fallback.
  /// </summary>
  public static bool GetIsAvailable(FPlayerMeta playerMeta, string punchCardChestName)
  {
    if (playerMeta == null)
    {
      return false;
    }

    if (string.IsNullOrEmpty(punchCardChestName))
    {
      return false;
    }

    bool isAvailable = true;
    string availExperimentName = GetExperimentNameForAvailable(punchCardChestName);
    TangoMeta.FExperimentVariant availVariant = playerMeta.GetExperimentVariant(availExperimentName);
    if (availVariant != null)
    {
      availVariant.GetVariantValue<bool>(out isAvailable, isAvailable);
    }

    return isAvailable;
  }

	public string Name { get; protected set; }
  public int Cooldown { get; protected set; }
  public string Pack1 { get; protected set; }
  public string Pack2 { get; protected set; }
  public string Pack3 { get; protected set; }
  public string Pack4 { get; protected set; }
  public string Pack5 { get; protected set; }
  public string Pack6 { get; protected set; }
  public string Pack7 { get; protected set; }
  public string Level1Details { get; protected set; }
  public string Level2Details { get; protected set; }
  public string Level3Details { get; protected set; }
  public string Level4Details { get; protected set; }
  public string Level5Details { get; protected set; }
  public string Level6Details { get; protected set; }
  public string Level7Details { get; protected set; }
  public string Art1 { get; protected set; }
  public string Art2 { get; protected set; }
  public string Art3 { get; protected set; }
  public string Art4 { get; protected set; }
  public string Art5 { get; protected set; }
  public string Art6 { get; protected set; }
  public string Art7 { get; protected set; }
  public string StoreName { get; protected set; }
	public string StoreDescription { get; protected set; }
  public string StoreImage { get; protected set; }
  public string LocalNotifName { get; protected set; }

	public FPunchCardChest()
	{
		Name = "";
    Cooldown = cDefaultCooldown;
    Pack1 = "";
    Pack2 = "";
    Pack3 = "";
    Pack4 = "";
    Pack5 = "";
    Pack6 = "";
    Pack7 = "";
    Level1Details = "";
    Level2Details = "";
    Level3Details = "";
    Level4Details = "";
    Level5Details = "";
    Level6Details = "";
    Level7Details = "";
    Art1 = "";
    Art2 = "";
    Art3 = "";
    Art4 = "";
    Art5 = "";
    Art6 = "";
    Art7 = "";
    StoreName = "";
    StoreDescription = "";
    StoreImage = "";
    LocalNotifName = "";
	}

  /// <summary>
  /// Any level outside 1 to 7, including 0, yields an empty string.
  /// </summary>
  public string GetPackNameForLevel(int level)
  {
    switch (level)
    {
    case 1:
      return Pack1;
    case 2:
      return Pack2;
    case 3:
      return Pack3;
    case 4:
      return Pack4;
    case 5:
      return Pack5;
    case 6:
      return Pack6;
    case 7:
      return Pack7;
    }

    return "";
  }

  /// <summary>
  /// Uses the same mapping as GetPackNameForLevel, but art names are not checked at load, so an
  /// in-range level can still return an empty string.
  /// </summary>
  public string GetArtNameForLevel(int level)
  {
    switch (level)
    {
    case 1:
      return Art1;
    case 2:
      return Art2;
    case 3:
      return Art3;
    case 4:
      return Art4;
    case 5:
      return Art5;
    case 6:
      return Art6;
    case 7:
      return Art7;
    }

    return "";
  }

	public bool LoadXml(XmlElement root)
	{
		this.Name = root.GetAttrib("Name", string.Empty);
    this.Cooldown = root.GetAttrib("Cooldown", this.Cooldown);
    this.Pack1 = root.GetAttrib("Pack1", string.Empty);
    this.Pack2 = root.GetAttrib("Pack2", string.Empty);
    this.Pack3 = root.GetAttrib("Pack3", string.Empty);
    this.Pack4 = root.GetAttrib("Pack4", string.Empty);
    this.Pack5 = root.GetAttrib("Pack5", string.Empty);
    this.Pack6 = root.GetAttrib("Pack6", string.Empty);
    this.Pack7 = root.GetAttrib("Pack7", string.Empty);
    // Detail keys come from Name alone, so Name Gold gives PunchCard.Level1.Details.Gold. An empty
    // Name gives keys ending in a dot before the load is rejected.
    this.Level1Details = string.Format("PunchCard.Level1.Details.{0}", this.Name);
    this.Level2Details = string.Format("PunchCard.Level2.Details.{0}", this.Name);
    this.Level3Details = string.Format("PunchCard.Level3.Details.{0}", this.Name);
    this.Level4Details = string.Format("PunchCard.Level4.Details.{0}", this.Name);
    this.Level5Details = string.Format("PunchCard.Level5.Details.{0}", this.Name);
    this.Level6Details = string.Format("PunchCard.Level6.Details.{0}", this.Name);
    this.Level7Details = string.Format("PunchCard.Level7.Details.{0}", this.Name);
    this.Art1 = root.GetAttrib("Art1", string.Empty);
    this.Art2 = root.GetAttrib("Art2", string.Empty);
    this.Art3 = root.GetAttrib("Art3", string.Empty);
    this.Art4 = root.GetAttrib("Art4", string.Empty);
    this.Art5 = root.GetAttrib("Art5", string.Empty);
    this.Art6 = root.GetAttrib("Art6", string.Empty);
    this.Art7 = root.GetAttrib("Art7", string.Empty);
    this.StoreName = string.Format("Store.VisibleName.{0}", this.Name);
    this.StoreDescription = string.Format("Store.Details.{0}", this.Name);
    this.StoreImage = root.GetAttrib("StoreImage", string.Empty);
    this.LocalNotifName = root.GetAttrib("LocalNotifName", this.LocalNotifName);
    
		// Validation runs after every property is assigned, so a rejected chest still holds the
		// values it read.
		if (string.IsNullOrEmpty(this.Name))
			return false;

    // Each pack must be non-empty and known to FMetaProtoPackManager, and the first failing pack
    // rejects the whole chest. Art, store image and notif name are not checked.
    if (string.IsNullOrEmpty(this.Pack1))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack1) == null)
      return false;

    if (string.IsNullOrEmpty(this.Pack2))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack2) == null)
      return false;

    if (string.IsNullOrEmpty(this.Pack3))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack3) == null)
      return false;
    
    if (string.IsNullOrEmpty(this.Pack4))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack4) == null)
      return false;

    if (string.IsNullOrEmpty(this.Pack5))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack5) == null)
      return false;

    if (string.IsNullOrEmpty(this.Pack6))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack6) == null)
      return false;

    if (string.IsNullOrEmpty(this.Pack7))
      return false;
    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(this.Pack7) == null)
      return false;

		return true;
	}

  /// <summary>
  /// Returns true when a punch is available now. Both out values are set on every path, and
  /// nextPunchLevel is filled in even while the player is still waiting.
  /// </summary>
  public bool DeterminePunchStatus(DateTime utcNow, FPlayerMeta playerMeta, out int secondsUntilNextPunch, out int nextPunchLevel)
  {
    // With no player, it reports level 1, a full Cooldown wait, and not ready.
    if (playerMeta == null)
    {
      nextPunchLevel = cMinPunchLevel;
      secondsUntilNextPunch = Cooldown;
      return false;
    }

    DateTime lastPunchTime = playerMeta.GetLastPunchTime(this.Name);
    int lastPunchLevel = playerMeta.GetLastPunchLevel(this.Name);  

    // The next level wraps past 7 back to 1: a last level of 3 gives 4, and 7 gives 1. Any stored
    // level above 7 also restarts at 1.
    int nextLevel = lastPunchLevel + 1;
    if (nextLevel > cMaxPunchLevel)
    {
      nextLevel = cMinPunchLevel;
    }
    
    int cooldown = Cooldown;

    DateTime nextPunchTime = lastPunchTime.AddSeconds(cooldown);

    if (utcNow >= nextPunchTime)
    {
      nextPunchLevel = nextLevel;
      secondsUntilNextPunch = 0;
      return true;
    }

    nextPunchLevel = nextLevel;
    // Remaining time is rounded up to whole seconds. With Cooldown 60 and the last punch 20.5
    // seconds ago, 39.5 seconds remain and 40 is reported, so a waiting player never sees 0.
    secondsUntilNextPunch = (int)Math.Ceiling(nextPunchTime.Subtract(utcNow).TotalSeconds);
    return false;
  }
}
