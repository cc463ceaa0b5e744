/*
 * Describes a reward chest tied to one pack, with store localisation keys derived from Name, an
 * optional local notification name and a cooldown. Availability comes from an experiment check
 * that defaults to available. LoadXml accepts the chest only when Name is set and Pack names a
 * pack FMetaProtoPackManager knows.
 */
using System.Xml;
using TangoMeta;

public class FRewardChest
{
  public static string GetExperimentNameForAvailable(string rewardChestName)
  {
    return string.Format("RewardChestAvailable.{0}", rewardChestName);
  }

  /// <summary>
  /// Returns false for a null player or an empty name. Otherwise the variant for
  /// RewardChestAvailable followed by a dot and the name, when present, may replace the default of
  /// true.
  /// </summary>
  public static bool GetIsAvailable(FPlayerMeta playerMeta, string rewardChestName)
  {
    if (playerMeta == null)
    {
      return false;
    }

    if (string.IsNullOrEmpty(rewardChestName))
    {
      return false;
    }

    bool isAvailable = true;
    string availExperimentName = GetExperimentNameForAvailable(rewardChestName);
    TangoMeta.FExperimentVariant availVariant = playerMeta.GetExperimentVariant(availExperimentName);
    if (availVariant != null)
    {
      availVariant.GetVariantValue<bool>(out isAvailable, isAvailable);
    }

    return isAvailable;
  }

	public string Name { get; protected set; }
  public string Pack { get; protected set; }
  public string StoreName { get; protected set; }
	public string StoreDescription { get; protected set; }
  public string StoreImage { get; protected set; }
  public string LocalNotifName { get; protected set; }
  public int CooldownSeconds { get; protected set; }

  public FRewardChest()
	{
		Name = "";
    Pack = "";
    StoreName = "";
    StoreDescription = "";
    StoreImage = "";
    LocalNotifName = "";
    CooldownSeconds = 0;
	}

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
    Pack = root.GetAttrib("Pack", string.Empty);
    StoreName = string.Format("Store.VisibleName.{0}", Name);
    StoreDescription = string.Format("Store.Details.{0}", Name);
    StoreImage = root.GetAttrib("StoreImage", string.Empty);
    LocalNotifName = root.GetAttrib("LocalNotifName", LocalNotifName);
    // CooldownSeconds stays 0 unless the element sets it.
    CooldownSeconds = root.GetAttrib("CooldownSeconds", CooldownSeconds);

		// Store keys are built before Name is checked, so a rejected chest with no name holds
		// Store.VisibleName. and Store.Details.
		if (string.IsNullOrEmpty(Name))
			return false;

    if (string.IsNullOrEmpty(Pack))
    {
      return false;
    }

    if (TangoMeta.FMetaProtoPackManager.GetProtoPack(Pack) == null)
    {
      return false;
    }

		return true;
	}
}
