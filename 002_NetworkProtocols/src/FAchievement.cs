using System;
using System.Xml;

#pragma warning disable 1591

// One achievement of Achievements.xml; the element's name picks the kind (Stat: FAchievementStat)
public abstract class FAchievement
{
    public string AchievementID;
    public bool Completed;

    public static void Log(string message)
    {
        FCoreUtil.Log("Achievements: " + message);
    }

    public static void LogError(string message)
    {
        FCoreUtil.Error("Achievements: " + message);
    }

    // Returns null for an element name that names no kind of achievement
    public static FAchievement AllocateNodeForXmlNode(XmlNode node)
    {
        switch (node.Name)
        {
            case "Stat":
                return new FAchievementStat();
        }
        return null;
    }

    // Progress from 0.0 to 1.0
    public abstract float GetProgressFraction();

    public virtual bool LoadXml(XmlElement root)
    {
        AchievementID = root.GetAttribute("ID");
        if (string.IsNullOrEmpty(AchievementID))
        {
            LogError("FAchievement - Missing ID");
            return false;
        }
        return true;
    }

    public virtual void PostLoad()
    {
    }

    public void ReportProgress()
    {
        FAchievementManager.ReportProgress(AchievementID, GetProgressFraction());
    }
}
