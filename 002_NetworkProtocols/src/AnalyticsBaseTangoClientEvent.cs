using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// The base of the client's analytics facts that are filled while connected to the meta game: a
/// fact is only filled when there is a meta manager.
/// </summary>
[Serializable]
public abstract class AnalyticsBaseTangoClientEvent : RobotAnalyticsClientEvent
{
    public bool FillData(TangoMeta.FMetaManager metaManager)
    {
        return metaManager != null;
    }

    public override string ToString()
    {
        return base.ToString();
    }
}
