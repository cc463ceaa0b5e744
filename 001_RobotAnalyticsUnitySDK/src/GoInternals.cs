/// <summary>
/// Declares the option sets used by the Go code: rules for duplicate properties, log levels,
/// look-at targets, loop, color, shake, smoothing, spline, tween state and update timing.
/// </summary>
public enum GoDuplicatePropertyRuleType
{
	None,
	RemoveRunningProperty,
	DontAddCurrentProperty
}

public enum GoLogLevel
{
	None,
	Info,
	Warn,
	Error
}

public enum GoLookAtType
{
	None,
	NextPathNode,
	TargetTransform
}

public enum GoLoopType
{
	RestartFromBeginning,
	PingPong
}


public enum GoMaterialColorType
{
	Color,
	SpecColor,
	Emission,
	ReflectColor
}


/// <summary>
/// Each member is its own bit, so values combine; for example, Position | Eulers is 5.
/// </summary>
[System.Flags]
public enum GoShakeType
{
	Position	= 1 << 0,
	Scale		= 1 << 1,
	Eulers		= 1 << 2
}


public enum GoSmoothingType
{
	Lerp,
	Slerp
}


public enum GoSplineType
{
	StraightLine,
	QuadraticBezier,
	CubicBezier,
	CatmullRom
}


public enum GoTweenState
{
	Running,
	Paused,
	Complete,
	Destroyed
}


public enum GoUpdateType
{
	Update,
	LateUpdate,
	FixedUpdate,
	TimeScaleIndependentUpdate
}
