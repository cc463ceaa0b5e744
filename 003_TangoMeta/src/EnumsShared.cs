using System;
using SaveEnumAttribute = BXPCoreUtil.SaveEnumerationAttribute;

public enum ExecutionStrategy
{
    MasterOnly, // only occurs on master and affects master state and is then streamed to peers
    Predicted, // executed on both peer or master but only the master will stream the result state
    SlaveOnly, // only occurs on slave(s) and only affects slave state. won't stream state anywhere
}

public enum ValidityType
{
    Success,		//indicates a list of actions executed without error	
    OOS,			//indicates an active out of sync state
    Error,			//indicates a handled error state with a player error message
	Unpredictable, //indicates an unpredictable state i.e. null or missing values
}

[SaveEnumAttribute(false)]
public enum OverStates
{
	None,
	Win,
	LoseObjective,
	LoseDefeat,
	Quit,
	Disconnected,
}

[SaveEnumAttribute(false)]
public enum GameDifficulties
{
	None,
	Normal,
	Hard,
}

[SaveEnumAttribute(false)]
public enum GameModes
{
	None,
	Campaign,
	Challenge,
	SoloSkirmish,
	Practice,
	Multiplayer,
	Arena,
	ManualServer,
}

/// <summary>
/// Ordinals differ from GameModes. Campaign is 3 here and 1 there, so casting between the two does
/// not map by name.
/// </summary>
public enum GameTypes
{
	None,
	CoOp,
	PVP,
	Campaign,
	Challenge,
}

public enum MultiplayerMode
{
    None,		//Single Player or Practice
    Arranged,	//User joins a custom "DirectHack" game
    MatchMade,	//User joins a PVP game, coordinated by our Match Maker
}

/// <summary>
/// The combined values are ORs of the single bits: cAnyTeaching = 2|4, cAny = 1|2|4, cAnyButWW =
/// 1|4.
/// </summary>
public enum NewQuestFlags
{
    cNormal = 1,
    cWWTeaching = 2,
    cNonWWTeaching = 4,

    cAnyTeaching = 6,
    cAny = 7,

    cAnyButWW = 5,
}

namespace TangoMeta
{
	public enum FClientActionCategory
	{
		None,
		Installation,
		FTUEStep,
		MetaGameEvent,
		BattleEvent,
		DynamicHint,
		TechEvent,
		PostDragError,
		SummonCardError,
		ShowError,
		ConnectingDialog,
		PageLoad,
		WaitDialog,
		IAPFlow,
		TeachFlow,
		AssetBundleEvent,
		OutOfSync,
		IronSource,
		FacebookAppInvite,
		FacebookTiming,
	}

	public enum FFTUEStepType
	{
		None,
		Dialog,
		GameAction,
		MetaGameAction,
		LoadScreen,
		IntroSequence,
		FTUEAI,
	}

	public enum FMetaGameActionType
	{
		None,
		Visit,
		Select,
		Tap,
		Play,
		Close,
		Auto,
	}
}

public enum FWaitDialogAction
{
	None,
	ShowWaitDialog,
	EndWaitWithMessage,
	ClearWaitDialog,
}
