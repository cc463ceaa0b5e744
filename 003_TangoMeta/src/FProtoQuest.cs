/*
 * Defines one quest prototype parsed from XML: its reward, display flags, cooldown, unlock
 * requirements and completion requirements. LoadXml reads the attributes and builds the reward
 * with FMetaChange.CreateFromLootString. It then fills two requirement lists from Require and
 * QuestCompletionRequirement children, created against FMeta.LootTableManager. CheckRequirements
 * tests the unlock list against player data, while GetGoal and IsTimerQuest inspect the completion
 * list.
 */
using System.Collections.Generic;
using System.Xml;
using TangoMeta;

namespace TangoMeta;

public class FProtoQuest
{
  public enum QuestTypes
  {
    Normal,
    Teaching
  };

	protected 	string	mName = string.Empty;
  protected   FMetaChange  mReward;
  protected   string mRewardLootTable = string.Empty;
  public      List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }
  public      List<FRequirement<FMetaRequirementData>> QuestCompletionRequirement { get; protected set; }
  protected   string mTitleBackgroundColor = string.Empty;
  protected   string mWaxSealedText = string.Empty;

  public string Name          { get { return mName; } }
  public FMetaChange Reward   { get { return mReward; } }
  /// <summary>
  /// Goal leaves out the campaign fallback; call GetGoal(true) to include it.
  /// </summary>
  public int Goal             { get { return GetGoal(); } }
  public string TitleBackgroundColor { get { return mTitleBackgroundColor; } }
	public string WaxSealedText { get { return mWaxSealedText; } }

  public int DBID { get; protected set; }
  public QuestTypes QuestType { get; protected set; }
  public bool Skipable { get; protected set; }
  public int QuestCooldownSeconds { get; protected set; }
  public string RewardIcon { get; protected set; }
  public int ImportanceLevel { get; protected set; }
  public bool QuickReward { get; protected set; }
  public string TimedQuestLocalNotifName { get; protected set; }
  public int Slot { get; protected set; }
  public bool WelcomeWeek { get; protected set; }
  public bool ShowPlayButton { get; protected set; }
  public bool ShowGoToButton { get; protected set; }
  public string QuestCampaign { get; protected set; }
  public string QuestChallenge { get; protected set; }
  public string GoToPage { get; protected set; }
  public bool UseQuestCooldown { get; protected set; }

	/// <summary>
	/// True when any completion requirement is an FMetaRequirementFinishCountDown, and false while
	/// the list is still null.
	/// </summary>
	public bool IsTimerQuest
  {
    get
    {
      if (QuestCompletionRequirement != null)
      {
        for (int i = 0; i < QuestCompletionRequirement.Count; ++i)
        {
          FMetaRequirementFinishCountDown cd = QuestCompletionRequirement[i] as FMetaRequirementFinishCountDown;
          
          if (cd != null)
          {
            return true;
          }
        }
      }

      return false;
    }
  }

  public bool LoadXml(XmlElement root)
  {
    DBID = root.GetAttrib("DBID", 0);
    mName = root.GetAttrib("Name", string.Empty);
    mWaxSealedText = root.GetAttrib("WaxSealedText", string.Empty);
    mTitleBackgroundColor = root.GetAttrib("TitleBackgroundColor", "111c55");
    TimedQuestLocalNotifName = root.GetAttrib("TimedQuestLocalNotifName", TimedQuestLocalNotifName);

    {
      // Count is passed together with the reward string to CreateFromLootString and defaults to 1.
      string rewardStr = root.GetAttrib("Reward", string.Empty);
      int count = root.GetAttrib("Count", 1);

      mReward = FMetaChange.CreateFromLootString(rewardStr, count);

      // A bad reward returns false before the requirement lists are created, so on a new quest
      // they stay null; the null checks in IsTimerQuest, GetGoal and CheckRequirements cover that
      // case.
      if (mReward == null)
      {
        FCoreUtil.Error("Daily Quest has an invalid reward string");
        return false;
      }
    }
    
    Requirements = new List<FRequirement<FMetaRequirementData>>();
    QuestCompletionRequirement = new List<FRequirement<FMetaRequirementData>>();

    // Name is checked only after DBID, reward and the empty lists are set, so a failed load can
    // leave those fields filled.
    if (!FCoreUtil.Valid(mName))
    {
      FCoreUtil.Error("Daily Quest has an invalid Name");
      return false;
    }

    {
      string tempQuestType = root.GetAttrib("QuestType", string.Empty);
      QuestTypes qType = QuestTypes.Normal;
      
      // Whenever FEnum.TryParse fails, the quest type becomes Normal.
      if (FEnum.TryParse(tempQuestType, ref qType))
      {
        QuestType = qType;  
      }
      else
      {
        QuestType = QuestTypes.Normal;
      }
    }

		Skipable = root.GetAttrib("Skipable", true);
		QuickReward = root.GetAttrib("QuickReward", true);
    // Without a Slot attribute the quest takes FQuestManager.MaxActiveNonWelcomeWeekQuests as its
    // slot.
    Slot = root.GetAttrib("Slot", FQuestManager.MaxActiveNonWelcomeWeekQuests);
    RewardIcon = root.GetAttrib("RewardIcon", string.Empty);
    ImportanceLevel = root.GetAttrib("ImportanceLevel", 0);

    // Quest Cooldown
    UseQuestCooldown = root.HasAttribute("QuestCooldownSeconds");
    // UseQuestCooldown records whether the attribute was present. Without it, the stored value
    // copies the manager's cooldown at load time, but GetCooldownSeconds ignores that copy and
    // reads the manager again at call time.
    QuestCooldownSeconds = root.GetAttrib("QuestCooldownSeconds", FMeta.QuestManager.QuestCooldownSeconds);
    
    // Play and Go to buttons
    ShowPlayButton = root.GetAttrib("ShowPlayButton", false);
    ShowGoToButton = root.GetAttrib("ShowGoToButton", false);
    QuestCampaign = root.GetAttrib("QuestCampaign", string.Empty);
    QuestChallenge = root.GetAttrib("QuestChallenge", string.Empty);
    GoToPage = root.GetAttrib("GoToPage", string.Empty);

    // Is Welcome Week Quest
    WelcomeWeek = root.GetAttrib("WelcomeWeek", false);
    
    foreach (XmlNode node in root.ChildNodes)
    {
      if (node.NodeType != XmlNodeType.Element)
        continue;

      XmlElement elem = node as XmlElement;

      if (elem != null)
      {
        // Only these two element names are used; each child is built by the requirement factory,
        // initialised with Init, then loaded. A null factory result or a failed LoadXml drops that
        // requirement silently, and the quest still loads.
        if (node.Name == "QuestCompletionRequirement")
        {
          FRequirement<FMetaRequirementData> requirement = FRequirement<FMetaRequirementData>.CreateFromXml(elem, FMeta.LootTableManager);

          if (requirement != null)
          {
            requirement.Init();
            bool success = requirement.LoadXml(elem);

            if (success)
            {
              QuestCompletionRequirement.Add(requirement);
            }
          }
        }
        else if (node.Name == "Require")
        {
          FRequirement<FMetaRequirementData> requirement = FRequirement<FMetaRequirementData>.CreateFromXml(elem, FMeta.LootTableManager);

          if (requirement != null)
          {
            requirement.Init();
            bool success = requirement.LoadXml(elem);

            if (success)
            {
              Requirements.Add(requirement);
            }
          }
        }
      }
    }

    return true;
  }

  public int GetCooldownSeconds()
  {
    if (UseQuestCooldown)
    {
      return QuestCooldownSeconds;
    }
    else
    {
      return TangoMeta.FMeta.QuestManager.QuestCooldownSeconds;
    }
  }

  /// <summary>
  /// Sums GetGoal over the stats-type completion requirements, so goals of 3 and 5 give 8. The
  /// campaign group's level set count is used instead only when that sum is 0, includeCampaign is
  /// set, QuestCampaign is valid and a level manager exists; a group with 4 level sets then gives
  /// 4.
  /// </summary>
  public int GetGoal(bool includeCampaign = false)
  {
    int goal = 0;

    if (QuestCompletionRequirement != null)
    {
      for (int i = 0; i < QuestCompletionRequirement.Count; ++i)
      {
        FMetaRequirementStats stats = QuestCompletionRequirement[i] as FMetaRequirementStats;
        
        if (stats != null)
        {
          goal += stats.GetGoal();
        }
      }
    }

    if (includeCampaign)
    {
      if (goal == 0 && FCoreUtil.Valid(QuestCampaign) && TangoMeta.FMeta.LevelDefManager != null)
      {
        FMetaProtoLevelGroup group = TangoMeta.FMeta.LevelDefManager.GetCampaignGroup(QuestCampaign);
        if (group != null)
          goal = group.LevelSets.Count;
      }
    }

    return goal;
  }

	/// <summary>
	/// Every unlock requirement must pass. The first false result stops evaluation, and an empty or
	/// null list passes.
	/// </summary>
	public bool CheckRequirements(FMetaRequirementData data)
	{
    if (Requirements != null)
    {
      for (int i = 0, requirementsCount = Requirements.Count; i < requirementsCount; ++i)
      {
        bool result = Requirements[i].Evaluate(data);
        if(result == false)
        {
		  return false;
        }
      }
    }

		return true;
	}
}
