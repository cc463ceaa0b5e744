/*
 * Builds a technical analytics event. FillData looks up a client action by name and accepts it
 * only if its category is TechEvent. It then copies the action's key and ten free-form string
 * slots onto the event. When player data is null, the name is unknown or the category differs, it
 * returns false before any field is set. No base FillData is called, so base fields are not filled
 * here.
 */
using System;
using RobotAnalyticsUnitySDK;

[Serializable]
public class AnalyticsFactTangoClientTechEvent : RobotAnalyticsClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of  event
    /// </summary>
    public string ClientActionKey { get; set; }
    
    /// <summary>
    /// TechEvent type specific data, to be converted to a json string
    /// </summary>
    public string TechEventData1 { get; set; }
    /// <summary>
    /// Slots 2 to 10 are stored exactly as passed, nulls included; nothing here converts them to
    /// JSON or truncates them.
    /// </summary>
    public string TechEventData2 { get; set; }
    public string TechEventData3 { get; set; }
    public string TechEventData4 { get; set; }
    public string TechEventData5 { get; set; }
    public string TechEventData6 { get; set; }
    public string TechEventData7 { get; set; }
    public string TechEventData8 { get; set; }
    public string TechEventData9 { get; set; }
    public string TechEventData10 { get; set; }
    
    public bool FillData(FPlayerData playerData, string clientActionName,
        string _data1, string _data2, string _data3, string _data4, string _data5,
        string _data6, string _data7, string _data8, string _data9, string _data10)
    {
        // playerData is only null-checked; none of its values are copied onto the event.
        if (playerData == null)
        {
            return false;
        }
        
        // Grab our client's event corresponding to the click action we've hit
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.TechEvent)
        {
            // An action that exists under another category is rejected, so one name cannot log
            // into two event tables.
            return false;
        }

        // Assignment starts only after every check passes, so a failed call keeps earlier values
        // intact.
        ClientActionKey = clientAction.ClientActionKey;
        TechEventData1 = _data1;
        TechEventData2 = _data2;
        TechEventData3 = _data3;
        TechEventData4 = _data4;
        TechEventData5 = _data5;
        TechEventData6 = _data6;
        TechEventData7 = _data7;
        TechEventData8 = _data8;
        TechEventData9 = _data9;
        TechEventData10 = _data10;
        
        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
