/*
 * Records one battle-simulation command as an analytics fact: the command type, positions, wait
 * time, acting player, source unit or card, gear or spell name and targets. FillData checks its
 * inputs and the base event's own fill, then copies each argument into the matching property. Most
 * fields are nullable, so a command with no target, position or source can leave them unset.
 */
using System;

using RobotAnalyticsUnitySDK;
using SimCommandType = TangoSim.FSimCommand.CommandTypes;

using TangoMeta;
using TangoSim;

public class AnalyticsFactTangoClientBattleEvent : AnalyticsBaseTangoClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientBattleEvent()
    {
    }    

    #endregion

    #region Properties

    public Guid GameStateID { get; set; }
    public SimCommandType Type { get; set; }
    public FSimID.IDTypes? TargetType { get; set; }
    public int? SourcePosX { get; set; }
    public int? SourcePosY { get; set; }
    public int? TargetPosX { get; set; }
    public int? TargetPosY { get; set; }
    public float? WaitTime { get; set; }
    public int? PlayerID { get; set; }
    public int? SourceUnitID { get; set; }
    public int? SourceUnitDBID { get; set; }
    public int? SourceCardID { get; set; }
    public int? SourceCardDBID { get; set; }
    public string GearName { get; set; }
    public string SpellName { get; set; }
    public int? TargetUnitID { get; set; }
    public int? TargetUnitDBID { get; set; }
    public string AdditionalTargets { get; set; }

    #endregion

    #region Fill Data

    /// <summary>
    /// Returns false and sets none of this class's properties when metaManager is null, the
    /// game-state ID is Guid.Empty, or base.FillData fails. The checks run in that order, so the
    /// base fill runs only after both argument checks pass.
    /// </summary>
    public bool FillData(
        FMetaManager metaManager,
        Guid _gameStateID,
        SimCommandType _type,
        FSimID.IDTypes? _targetType,
        int? _sourcePosX,
        int? _sourcePosY,
        int? _targetPosX,
        int? _targetPosY,
        float? _waitTime,
        int? _playerID,
        int? _sourceUnitID,
        int? _sourceUnitDBID,
        int? _sourceCardID,
        int? _sourceCardDBID,
        string _gearName,
        string _spellName,
        int? _targetUnitID,
        int? _targetUnitDBID,
        string _additionalTargets
        )
    {
        if (metaManager == null)
        {
            return false;
        }

        if (_gameStateID == Guid.Empty)
        {
            return false;
        }

        if (!base.FillData(metaManager))
        {
            return false;
        }

        GameStateID = _gameStateID;
        Type = _type;
        TargetType = _targetType;
        SourcePosX = _sourcePosX;
        SourcePosY = _sourcePosY;
        TargetPosX = _targetPosX;
        TargetPosY = _targetPosY;
        WaitTime = _waitTime;
        PlayerID = _playerID;
        SourceUnitID = _sourceUnitID;
        SourceUnitDBID = _sourceUnitDBID;
        SourceCardID = _sourceCardID;
        SourceCardDBID = _sourceCardDBID;
        GearName = _gearName;
        SpellName = _spellName;
        TargetUnitID = _targetUnitID;
        TargetUnitDBID = _targetUnitDBID;
        // Nullable arguments are stored exactly as given, including null; AdditionalTargets is
        // kept as one string.
        AdditionalTargets = _additionalTargets;

        return true;
    }

    #endregion

    #region Logging

    public override string ToString()
    {
        return base.ToString();
    }

    #endregion
}
