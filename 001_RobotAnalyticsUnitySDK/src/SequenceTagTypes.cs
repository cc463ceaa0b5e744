/// <summary>
/// Kinds of sequence tag; Unknown is zero, so unset values read as Unknown.
/// </summary>
public enum SequenceTagTypes
{
	Unknown = 0,
	RunSubSequence,
	ChangeVisuals,
	UnitAnim,
	SpawnProjectile,
	CameraSettings,
	UIEffect,
	Spawn,
	ImpactEffect,
	RaiseEvent,
	Sound,
	UnitAnimTag,
	UnitReaction,
	VisBehaviourOnTarget,
	Block,
	PathWaypoints,
	DebugEcho
}
