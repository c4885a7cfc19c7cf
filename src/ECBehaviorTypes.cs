/// <summary>
/// Behaviour kinds; the values index ECBehaviorCache's pools, so Move starts at 0.
/// </summary>
public enum BehaviorType
{
    Invalid = -1,
    Move = 0,
    Charge,
    SlideStep,
    Knockback,
    Knockdown,
    Push,
    DragToPos,
    Fly,
    Turn,
    Jump,
    HPMove,
    HPJoystickMove,
    HPArcMove,
    HPAutoMove,
}

/// <summary>
/// Movement sub-state. A ground move is None; Move names the same state for the behaviours that
/// test it.
/// </summary>
public enum BehaviorSubType
{
    None = 0,
    Move = None,
    StartFly,
    Flying,
    FreeFall,
    FreeFalling,
}

public enum FlyUpDown
{
    None = 0,
    Up,
    Down,
}

public delegate void OnBehaviorFinsh();
