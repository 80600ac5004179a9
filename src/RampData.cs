using System.Collections.Generic;
using UnityEngine;

public enum PointState
{
    onGround,
    onAir,
    onRamp,
    finished
}

/// <summary>
/// The path recorded by PhysicsSimulation, in the simulator's local space.
/// </summary>
[CreateAssetMenu(fileName = "RampData", menuName = "Level/RampData")]
public class RampData : ScriptableObject
{
    public List<PointData> movePoints = new List<PointData>();

    /// <summary>
    /// Copies the list, so clearing the recorded list later leaves this data as is.
    /// </summary>
    public void UpdateMovePoints(List<PointData> points)
    {
        movePoints = new List<PointData>(points);
    }
}
