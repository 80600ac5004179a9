using UnityEngine;

public enum MoveType
{
    run,
    climbForward,
    climbUp,
    rope,
    swing,
    dance
}

/// <summary>
/// One frame's step along a stage: the move type of the segment, the world offset and the facing.
/// </summary>
public struct MovementData
{
    public MoveType MoveType;
    public Vector3 MoveDistance;
    public Vector3 MoveDirection;
}
