using TangoMeta;

public class AnalyticsFactTangoClientFacebookAppInviteRecipient : AnalyticsBaseTangoClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientFacebookAppInviteRecipient()
    {
    }    

    #endregion

    #region Properties

    public string ClientActionKey { get; set; }

    public ulong AppInviteRequestID { get; set; }

    /// <summary>
    /// We should get something back from Facebook of what the FBID of the clicked person is,
    /// but the knowledge that we know who we clicked should be here regardless.
    /// </summary>
    public ulong InvitedFacebookID { get; set; }

    #endregion

    #region Fill Data

    /// <summary>
    /// This shares the FacebookAppInvite category with the request fact. AppInviteRequestID ties
    /// each recipient fact to its request.
    /// </summary>
    public bool FillData(
        FPlayerData playerData,
        string clientActionName,
        ulong appInviteRequestID,
        ulong invitedFacebookID
        )
    {
        // playerData is only checked for null; none of its fields are read.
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

        if (clientAction.Category != FClientActionCategory.FacebookAppInvite)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        AppInviteRequestID = appInviteRequestID;
        InvitedFacebookID = invitedFacebookID;

        return true;
    }

    #endregion
}
