using RobotAnalyticsUnitySDK;

using TangoMeta;

public class AnalyticsFactTangoClientFacebookTimings : AnalyticsBaseTangoClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientFacebookTimings()
    {
    }    
    #endregion

    #region Properties

    public string ClientActionKey { get; set; }

    public ulong? FacebookID { get; set; }

    /// <summary>
    /// How long the entire function took
    /// </summary>
    public double TotalLoginDurationMS { get; set; }

    /// <summary>
    /// How long the function took even if it timed out
    /// </summary>
    public double GetPlayerInfoTimingMS { get; set; }

    /// <summary>
    /// How long the function took even if it timed out
    /// </summary>
    public double GetFriendsInfoMS { get; set; }

    /// <summary>
    /// How many friends we got back
    /// </summary>
    public int NumberOfFriends { get; set; }

    #endregion

    #region Fill Data

    /// <summary>
    /// The action must be in the FacebookTiming category; otherwise false is returned and nothing
    /// is set.
    /// </summary>
    public bool FillData(

        FPlayerData playerData,
        string clientActionName,
        ulong facebookID,
        double totalLoginMS,
        double playerInfoMS,
        double friendInfoMS,
        int numberOfFriends
        )
    {
        if (playerData == null)
        {
            return false;
        }

        // We don't want it null
        FClientAction clientAction =
            FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        if (clientAction.Category != FClientActionCategory.FacebookTiming)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        // FacebookID is nullable, but a successful fill always assigns it, so it is never null
        // afterwards. A zero ID is stored as 0.
        FacebookID = facebookID;
        // Durations are stored unchecked in milliseconds, so 1.5 seconds should be passed as 1500.
        TotalLoginDurationMS = totalLoginMS;
        GetPlayerInfoTimingMS = playerInfoMS;
        GetFriendsInfoMS = friendInfoMS;
        NumberOfFriends = numberOfFriends;

        return true;
    }

    #endregion

    public override string ToString()
    {
        return base.ToString();
    }

}
