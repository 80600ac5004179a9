/*
 * Describes one straight stretch of track and turns an actor's distance along it into per-frame
 * motion. EvaluateMovementVector takes the move type from the segment covering the actor's
 * CurrentDistanceInStage. It scales the stage's forward by the character's current animation
 * speed, the global multiplier and the frame time. ReCalculateCurrentPosition maps the same
 * distance back to a world point on the stage.
 */
using System;
using System.Collections.Generic;
using ToolScripts;
using UnityEngine;

/// <summary>
/// A straight path from the stage's position along its forward for length, split into segments
/// of move types by distance.
/// </summary>
public class StageScript : MonoBehaviour
{
    public enum StageDirection
    {
        Straight,
        Left,
        Right
    }

    [Serializable]
    public class StageSegment
    {
        public float startDistance;
        public MoveType moveType;
    }

    public int stageId;
    public StageDirection stageDirection;
    public bool actorMustWalkInMiddle;
    public float length = 10f;
    public AnimationScript obstacleAnimation;
    /// <summary>
    /// Need not be sorted, since every lookup scans the whole list.
    /// </summary>
    public List<StageSegment> segments = new List<StageSegment>();

    public Vector3 StartPosition => transform.position;
    /// <summary>
    /// Example: a stage at the origin facing +Z with length 10 ends at (0, 0, 10).
    /// </summary>
    public Vector3 EndPosition => StartPosition + transform.forward * length;

    /// <summary>
    /// The segment with the greatest start at or before the distance; a run segment when none.
    /// </summary>
    public StageSegment GetAnimationDataForDistance(float distance)
    {
        StageSegment found = null;
        foreach (var segment in segments)
        {
            // Example: segments starting at 0 (run) and 4 (swing) give swing at distance 5 and run
            // at 3. Because of the >=, two segments with equal starts resolve to the later one in
            // the list.
            if (segment.startDistance <= distance && (found == null || segment.startDistance >= found.startDistance))
                found = segment;
        }

        // A fresh default is built on each call when the list is empty or every start lies past
        // the distance, such as a negative distance.
        return found ?? new StageSegment { startDistance = 0, moveType = MoveType.run };
    }

    public float GetCurrentAnimTime()
    {
        // No obstacle animation, or one with no animations, reads as time 0; otherwise index 0 is
        // asked for its time.
        if (!obstacleAnimation || obstacleAnimation.animations == null || obstacleAnimation.animations.Count == 0)
            return 0;
        return obstacleAnimation.GetCurrentAnimTime(0);
    }

    public float CalculateSpeedForActor(ActorControllerBase actor)
    {
        // Example: moveSpeed 4 times a multiplier of 1.5 gives 6 units per second.
        return actor.SelectedCharacter.animController.currentAnim.moveSpeed * GamePlayManager.GlobalSpeedMultiplier;
    }

    public MovementData EvaluateMovementVector(ActorControllerBase actor)
    {
        var forward = transform.forward;
        // MoveDirection is the unit forward itself. MoveDistance at speed 6 and a Time.deltaTime
        // of 0.02 is 0.12 along forward for this frame.
        return new MovementData
        {
            MoveType = GetAnimationDataForDistance(actor.CurrentDistanceInStage).moveType,
            MoveDirection = forward,
            MoveDistance = forward * (CalculateSpeedForActor(actor) * Time.deltaTime)
        };
    }

    public Vector3 ReCalculateCurrentPosition(ActorControllerBase actor)
    {
        // The actor's own position is not read, and a distance past length gives a point beyond
        // EndPosition because nothing clamps it.
        return StartPosition + transform.forward * actor.CurrentDistanceInStage;
    }
}
