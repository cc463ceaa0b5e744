/*
 * Keeps a static registry of achievement templates parsed from the "Data/Achievements" XML asset,
 * and reports their progress either to Steam or to the Unity Social platform backed by Google Play
 * Games. Init builds each template and calls its PostLoad hook; stat-based templates use that hook
 * to add themselves to the per-stat index. Init then starts authentication. OnUserAuthenticated
 * merges the platform's unlocked list into the local Completed flags, marks the data loaded and
 * resyncs every template. ReportProgress does nothing until initialization, authentication and
 * that load have all happened, so progress reported earlier is dropped rather than queued.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Facepunch.Steamworks;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using TangoMeta;
using BXPCoreUtil;

public class FAchievementManager
{
    /// <summary>
    /// Set only after the XML has been parsed without an exception, so a failed Init leaves it
    /// false and a later call tries again.
    /// </summary>
    protected static bool mInitialized = false;
    protected static bool mAuthenticated = false;
    /// <summary>
    /// Set only once the platform's unlocked state has been merged, which keeps early reports from
    /// overwriting state the platform already holds.
    /// </summary>
    protected static bool mLoaded = false;
    /// <summary>
    /// Set once PlayGamesPlatform has been activated; the sign-out check and ShowAchievementsUI
    /// read it before touching Social.Active.
    /// </summary>
    protected static bool mPlayServicesActivated = false;

    // Runtime template data
    protected static Dictionary<string, FAchievement> mAchievements = new Dictionary<string, FAchievement>();

    // Sorted by Stat Name
    protected static Dictionary<string, List<FAchievement>> mAchievementsForStat = new Dictionary<string, List<FAchievement>>();

    /// <summary>
    /// Set to true whenever the achievements UI is opened; nothing in this class clears it.
    /// </summary>
    public static bool NeedsLogoutDetection = false;

    // Properties
    protected static bool CanReportAchievements
    {
        get
        {
            return mInitialized && mAuthenticated && mLoaded;
        }
    }

    // Initialize based on Achievements.xml file
    public static void Init()
    {
        // Repeat calls after a successful load return here, so templates are parsed at most once.
        if (mInitialized) { return; }

        try
        {
            // Load XML from Asset bundles
            XmlElement root = FUtil.LoadXmlAsset("Data/Achievements");

            // Returns without marking the manager initialized, so CanReportAchievements stays
            // false.
            if (null == root)
            {
                FAchievement.LogError("Failed to load/parse Achievements.xml");
                return;
            }
            // Load Each Objective node from disk
            foreach (XmlNode node in root.ChildNodes)
            {
                // Child nodes that are not elements, such as comments and whitespace, are skipped.
                XmlElement element = node as XmlElement;
                if (null == element) { continue; }

                // The factory picks the template type from the node; nodes it can't map are
                // skipped without logging.
                FAchievement achievement = FAchievement.AllocateNodeForXmlNode(node);
                if (null == achievement) { continue; }

                // Templates with invalid XML are dropped, and their PostLoad never runs, so they
                // are never indexed by stat.
                bool loadSuccess = achievement.LoadXml(element);
                if (false == loadSuccess) { continue; }

                // Allow Custom parsing after node is built
                achievement.PostLoad();

                // Done
                mAchievements.Add(achievement.AchievementID, achievement);
            }

            // Steam needs no sign-in step here, so the authenticated path runs right away. This
            // happens before mInitialized is set below.
            if(FConfig.UseSteam)
            {
                OnUserAuthenticated();
            }
        }
        catch (Exception e)
        {
            FAchievement.LogError(String.Format("Failed to load/parse achievement file: {0}", e.ToString()));
            return;
        }

        mInitialized = true;

        // Try Active log-in every time, but show no status messages
        SignInIfNeeded(true, false);
    }

    /// <summary>
    /// Clears the saved GooglePlaySignedIn flag when Play services were never activated this
    /// session or the platform no longer reports the local user as authenticated. It saves only
    /// when the flag was true.
    /// </summary>
    public static void TestForExternalSocialSignOut()
    {
        bool playerDataSaysIn = FApp.PlayerData.GooglePlaySignedIn;

        if (false == mPlayServicesActivated)
        {
            if (playerDataSaysIn)
            {
                FApp.PlayerData.GooglePlaySignedIn = false;
                FApp.PlayerData.Save();
            }
            return;
        }

        if (false == Social.Active.localUser.authenticated && playerDataSaysIn)
        {
            FApp.PlayerData.GooglePlaySignedIn = false;
            FApp.PlayerData.Save();
        }
    }

    /// <summary>
    /// firstTime calls are gated by the saved sign-in flag and by the DontInitG and DontLoginG
    /// config switches. Play services are activated once per run. With DontLoginG set, the platform
    /// is still activated but no login is attempted. Authentication is asynchronous, and the
    /// callback saves the result so the next launch's firstTime call knows whether to sign in
    /// automatically.
    /// </summary>
    public static void SignInIfNeeded(bool firstTime = false, bool showAchievments = false)
    {
        // Ignore calls to authenticate on first-launch after fresh install
        // Prevents external popups before user has had a chance to see this knob
        if (firstTime && false == FApp.PlayerData.GooglePlaySignedIn)
        {
            return;
        }

        if (FConfigCore.DontInitG && firstTime)
        {
            return;
        }

        if (false == mPlayServicesActivated)
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            mPlayServicesActivated = true;
        }

        if (FConfigCore.DontLoginG && firstTime)
        {
            return;
        }
        // An already authenticated user skips the login prompt and goes straight to loading
        // achievement state.
        if (false == Social.Active.localUser.authenticated)
        {
            FAchievement.Log("Attempting to authenticate Social.localUser.");
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    FAchievement.Log("Social.localUser.Authenticate() returned true!");

                    OnUserAuthenticated();

                    FApp.PlayerData.GooglePlaySignedIn = true;
                    FApp.PlayerData.Save();

                    // ShowAchievementsUI passes true here, so the UI opens once sign-in succeeds.
                    if (showAchievments)
                    {
                        Social.ShowAchievementsUI();
                        NeedsLogoutDetection = true;
                    }
                }
                else
                {
                    FAchievement.LogError("Social.localUser.Authenticate() returned false!");
                    FApp.PlayerData.GooglePlaySignedIn = false;
                    FApp.PlayerData.Save();
                }


            });
        }
        else
        {
            FAchievement.Log("Social.localUser was already authenticated.  Calling OnUserAuthenticated() directly.");
            OnUserAuthenticated();
        }
    }

    // Map from Stat event responders
    public static void AddAchievementForStat(FAchievementStat achievement, string statID)
    {
        // Lists are created lazily per stat. Duplicates are not checked, so a template added twice
        // is reported twice by SyncForStat.
        List<FAchievement> achievementList = null;
        mAchievementsForStat.TryGetValue(statID, out achievementList);
        if (null == achievementList)
        {
            achievementList = new List<FAchievement>();
            mAchievementsForStat[statID] = achievementList;
        }

        achievementList.Add(achievement);
    }

    public static void ShowAchievementsUI()
    {
        FAchievement.Log("Calling Social.ShowAchievementsUI()");

        // When not ready, sign-in is started with showAchievments set, and the UI opens from the
        // authentication callback instead of here.
        if (false == mPlayServicesActivated || false == Social.Active.localUser.authenticated)
        {
            // There seems to be a bug in google play when You log in from scratch in Vanilla build
            // In that case, we have to call this twice to see the achievements screen
            SignInIfNeeded(false, true);
            return;
        }

        Social.ShowAchievementsUI();
        NeedsLogoutDetection = true;
    }

    // Sync all achievements one by one
    public static void SyncAchievements()
    {
        // Each template's own ReportProgress decides what it sends. Null entries are skipped.
        if (null == mAchievements) { return; }
        foreach (KeyValuePair<string, FAchievement> kvp in mAchievements)
        {
            FAchievement achievement = kvp.Value;
            if (null == achievement) { continue; }
            achievement.ReportProgress();
        }
    }

    /// <summary>
    /// An unknown stat or one with no templates does nothing.
    /// </summary>
    public static void SyncForStat(string statID)
    {
        List<FAchievement> achievementList = null;
        mAchievementsForStat.TryGetValue(statID, out achievementList);
        if (null == achievementList) { return; }

        foreach (FAchievement achievement in achievementList)
        {
            achievement.ReportProgress();
        }
    }


    /// <summary>
    /// Returns true only when the stat has a list with at least one template.
    /// </summary>
    public static bool StatHasAchievements(string statID)
    {
        List<FAchievement> achievementList = null;
        mAchievementsForStat.TryGetValue(statID, out achievementList);
        if (null == achievementList) { return false; }
        if (achievementList.Count <= 0) { return false; }
        return true;
    }

    /// <summary>
    /// The key is the AchievementID read from XML. An unknown name returns null.
    /// </summary>
    public static FAchievement GetByName(string achievementName)
    {
        FAchievement result = null;

        mAchievements.TryGetValue(achievementName, out result);

        return result;
    }

    public static void SyncByName(string achievementName)
    {
        FAchievement achievement = GetByName(achievementName);

        if (null == achievement) { return; }

        achievement.ReportProgress();
    }

    /// <summary>
    /// The fraction is scaled to a percent: 0.4 becomes 40, and 1.0 or more reaches 100 and marks
    /// the template Completed. An unknown achievementID throws KeyNotFoundException from the
    /// indexer.
    /// </summary>
    public static void ReportProgress(string achievementID, float fractionComplete)
    {
        if (false == CanReportAchievements)
        {
            return;
        }

        FAchievement achievement = mAchievements[achievementID];

        // Already determined this achievement is complete
        if (achievement.Completed) { return; }

        float percentComplete = 100.0f * fractionComplete;

        if (percentComplete >= 100.0f)
        {
            // Completed is set before the platform call, so later calls return at the check above
            // even if that call fails.
            achievement.Completed = true;
        }

        if (FConfig.UseSteam)
        {
            // Steam only receives unlocks; partial progress is not sent. For example, 0.999 gives
            // 99.9 and nothing is triggered.
            if (percentComplete >= 100.0f)
            {
                FApp.SteamManager.SteamClient.Achievements.Trigger(achievementID, true);
            }
        }
        else
        {
            AchievementProgressWrapper.ReportAchievement(achievementID, percentComplete, true);
        }
    }

    /// <summary>
    /// Unlocked state is only copied into local Completed flags, never cleared. Platform ids with
    /// no local template are ignored. In both branches mLoaded is set before SyncAchievements runs,
    /// so the resync passes the CanReportAchievements gate.
    /// </summary>
    public static void OnUserAuthenticated()
    {
        mAuthenticated = true;

        if (FConfig.UseSteam)
        {
            // If the Steam manager, client or achievements object is missing, mLoaded stays false
            // and every report stays blocked.
            if (FApp.SteamManager != null && FApp.SteamManager.SteamClient != null && FApp.SteamManager.SteamClient.Achievements != null)
            {
                for (int i = 0; i < FApp.SteamManager.SteamClient.Achievements.All.Length; ++i)
                {
                    Facepunch.Steamworks.Achievement achievement = FApp.SteamManager.SteamClient.Achievements.All[i];

                    // achievement.State returns whether the achievement has been unlocked already!
                    if (achievement.State && mAchievements.ContainsKey(achievement.Id))
                    {
                        mAchievements[achievement.Id].Completed = achievement.State;
                    }
                }

                mLoaded = true;
                SyncAchievements();
            }
        }
        else
        {
            FAchievement.Log("Calling Social.LoadAchievements() at " + System.DateTime.UtcNow.ToString());
            // The callback runs later, so achievements remain unreportable until it returns.
            Social.LoadAchievements((achievements) =>
            {
                if (null == achievements)
                {
                    FAchievement.Log("Social.LoadAchievements returned.  achievements is NULL!");
                }
                else
                {
                    FAchievement.Log(String.Format("Loaded {0} Achievements for user. {1}", achievements.Length, System.DateTime.UtcNow.ToString()));
                }

                // A null or empty result still marks the data loaded below, and every template is
                // then synced from its local progress.
                if (null != achievements && 0 < achievements.Length)
                {
                    for (int i = 0; i < achievements.Length; ++i)
                    {
                        IAchievement achievement = achievements[i];
                        if (achievement.completed && mAchievements.ContainsKey(achievement.id))
                        {
                            mAchievements[achievement.id].Completed = true;
                        }
                    }
                }

                mLoaded = true;
                SyncAchievements();
            });
        }
    }

    public static void ResetAchievements()
    {
    }
}
