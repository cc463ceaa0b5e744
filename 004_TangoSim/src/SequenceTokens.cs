/// <summary>
/// Several members share values. cMinGroup, Target and AllTargets are all 1, and cMinFunction and
/// Position are both 100.
/// </summary>
public enum SequenceTokens
{
    None = 0,
    cMinGroup = Target,
    Target = 1,
    AllTargets = Target,
    Source = 2,
    ExtraTarget = 3,
    SourcePlayer = 4,
    cMaxGroup = 31,

    cMinFunction = Position,
    Position = 100,
    Player = 101,
    UI_ManaPos = 151,
    cMaxFunction = 200,

    Local = 300,
}
