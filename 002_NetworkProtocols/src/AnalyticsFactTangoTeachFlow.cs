/*
 * Holds the fields of a teach-flow analytics event and fills them in one validated step. FillData
 * looks up the named client action in the client analytics manager. It copies the action's key and
 * the flow arguments only when the player data is present and the action belongs to the TeachFlow
 * category; otherwise it returns false.
 */
using RobotAnalyticsUnitySDK;
using TangoMeta;
using TangoSim;

public class AnalyticsFactTangoTeachFlow : RobotAnalyticsClientEvent
{
    public AnalyticsFactTangoTeachFlow()
    {

    }

    //this will find the client action by name and get its key from there
    public string ClientActionKey
    {
        set;
        get;
    }

    public string FlowName
    {
        set;
        get;
    }

    public eTeachFlowState FlowState
    {
        set;
        get;
    }

    public int NumCurrentStep
    {
        set;
        get;
    }

    public int NumMaxStep
    {
        set;
        get;
    }

    public string FlowStepType
    {
        set;
        get;
    }

    /// <summary>
    /// All three checks run before any assignment, so a false result leaves every property holding
    /// whatever it held before the call.
    /// </summary>
    public bool FillData(FPlayerData playerData, string clientActionName, string _flowName, eTeachFlowState _flowState, int _numCurrentStep = -1, int _numMaxStep = -1, string _stepType = null)
    {
        if (playerData == null)
        {
            return false;
        }

        var clientAction = FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        if (clientAction.Category != FClientActionCategory.TeachFlow)
        {
            return false;
        }

        this.ClientActionKey = clientAction.ClientActionKey;
        this.FlowName = _flowName;
        this.FlowState = _flowState;
        this.NumCurrentStep = _numCurrentStep;
        this.NumMaxStep = _numMaxStep;
        this.FlowStepType = _stepType;
        return true;
    }

    public override string ToString()
    {
        return base.ToString();
    }
}
