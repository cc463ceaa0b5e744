using RobotAnalyticsUnitySDK;
using TangoMeta;

public class AnalyticsFactTangoClientFacebookAppInviteRequest : AnalyticsBaseTangoClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientFacebookAppInviteRequest()
    {
    }    
    #endregion

    #region Properties

    public string ClientActionKey { get; set; }

    /// <summary>
    /// The ID that Facebook gives us when we first send out an app invite request.
    /// If we wanted to send a 2nd request, this changes.  
    /// Remains the same for the "Send" or "Cancel" players actions in Facebook's menu.
    /// </summary>
    public ulong AppInviteRequestID { get; set; }

    /// <summary>
    /// What is the invitor's account SUID that is currently in TMG and signed on?
    /// </summary>
    public ulong InvitorAccountSUID { get; set; }

    /// <summary>
    /// What is the FaceBook ID of the person sending out the invite request being sent off?
    /// </summary>
    public ulong InvitorFacebookID { get; set; }

    /// <summary>
    /// How many people are to receive? The number of actual invitee facts should match up.
    /// </summary>
    public int NumberOfRecipients { get; set; }

    #endregion

    #region Fill Data

    /// <summary>
    /// The ulong parameters run facebookID, accountSUID, requestID, which differs from the property
    /// order. Because all three are ulong, passing them in the wrong order still compiles and
    /// stores the values in the wrong fields.
    /// </summary>
    public bool FillData(
        FPlayerData playerData,
        string clientActionName,
        ulong facebookID,
        ulong accountSUID,
        ulong requestID,
        int numberOfRecipients
        )
    {
        if (playerData == null)
        {
            return false;
        }

        FClientAction clientAction =
            FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        //Do we have a bad classification?
        if (clientAction.Category != FClientActionCategory.FacebookAppInvite)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        AppInviteRequestID = requestID;
        InvitorAccountSUID = accountSUID;
        InvitorFacebookID = facebookID;
        // The recipient count is not range-checked, so zero or negative values are stored as
        // given.
        NumberOfRecipients = numberOfRecipients;

        return true;
    }

    #endregion
}
