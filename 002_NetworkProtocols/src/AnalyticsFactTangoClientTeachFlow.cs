using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// For tracking the progress of a player through a teach flow
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientTeachFlow : AnalyticsBaseTangoClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of teach flow button e.g. Begin/End
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// The unique name of this teach flow e.g. MidMapMovement
    /// </summary>
    public string FlowName { get; set; }

    /// <summary>
    /// The state of the flow this event refers to
    /// </summary>
    public TangoMeta.eTeachFlowState FlowState { get; set; }

    /// <summary>
    /// The number of the current step in the flow
    /// </summary>
    public int NumCurrentStep { get; set; }

    /// <summary>
    /// The number of total steps in the flow
    /// </summary>
    public int NumMaxStep { get; set; }

    /// <summary>
    /// The type of flow step
    /// </summary>
    public string FlowStepType { get; set; }
    
    /// <summary>
    /// The step arguments default to -1, which means not supplied; they are stored as given and not
    /// range-checked.
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName,
        string _flowName, TangoMeta.eTeachFlowState _flowState, int _numCurrentStep= -1, int _numMaxStep= -1, string _stepType= null)
    {
        // Grab our client's event corresponding to our teach flow
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }
        
        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.TeachFlow)
        {
            return false;
        }

        // The base fill runs only after the action's category is confirmed.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        FlowName = _flowName;
        FlowState = _flowState;
        NumCurrentStep = _numCurrentStep;
        NumMaxStep = _numMaxStep;
        FlowStepType = _stepType;
        
        return true;
    }
    #endregion
    
    public override string ToString()
    {
        return base.ToString();
    }
}
