/*
 * Records a UI interaction as an event type plus an element name. FillData delegates all
 * validation to the base FillData and sets the two fields only if that succeeds. ToString puts
 * both values in front of the base string.
 */
using System;
using TangoSim;

public enum ClientUIEventTypes
{
    ButtonRelease,
    ScrollMapItemRelease,
    SpindleEntryRelease,
    SoloCampaignPosterRelease,
    SoloChallengePosterRelease,
    DialogOpened
}

[Serializable]
public class AnalyticsFactTangoClientUIEvent : AnalyticsBaseTangoClientEvent
{
    #region - Model -

    public ClientUIEventTypes EventType { get; set; }
        
    public string UIElement { get; set; }
    
    /// <summary>
    /// Fills out the UI event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, ClientUIEventTypes eventType,
        string elementName)
    {
        
        // metaManager is not null-checked here; it goes straight to the base FillData.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        EventType = eventType;
        UIElement = elementName;

        return true;
    }
    #endregion

    public override string ToString()
    {
        string eventTypeStr = FCoreUtil.SafeToString(EventType);
        string uiElementStr = FCoreUtil.SafeToString(UIElement);
        string baseStr = base.ToString();
        return $"AnalyticsFactTangoClientUIEvent - EventType = {eventTypeStr}, UIElement = {uiElementStr}, {baseStr}";
    }
}
