/*
 * Steps a test rigidbody through a ramp by hand and records its path as local-space points, each
 * tagged by what a downward raycast hits. The recorded list is shared by the debug counts, the
 * reset and the copy-back from the ramp data.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsSimulation : MonoBehaviour
{
    List<PointData> movePoints = new List<PointData>();

    public float gravity = 9.81f;
    public float moveSpeed = 0.5f;
    public LayerMask playerLayer;

    public RampData rampData;

    public Rigidbody testPlayer;
    Vector3 startPosition;

    private static PhysicsSimulation instance;

    public static PhysicsSimulation Instance
    {
        get
        {
            // Finds the scene's instance on first use and returns null if there is none.
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(PhysicsSimulation)) as PhysicsSimulation;
            }
            return instance;
        }
    }

    [ContextMenu("Slider Simulation")]
    public void SliderSimulation()
    {
        // Stored so ResetPlayer can move the body back to where the run began.
        startPosition = testPlayer.transform.position;
        // Automatic stepping is turned off so that only the Physics.Simulate call below advances
        // the body. It is turned back on after the loop.
        Physics.autoSimulation = false;

        movePoints.Clear();

        float simulationTime = 0;
        // The run is capped at 120 fixed steps, which is 2.4 seconds with a 0.02 s fixed step.
        int simulationCycle = 120;
        bool rampStarted = false;

        ResetRigid();
        testPlayer.velocity = Vector3.forward * moveSpeed;

        for (int i = 0; i < simulationCycle; i++)
        {
            // The position is recorded before the step, so the first point is the start position.
            Vector3 currentLocal = transform.InverseTransformPoint(testPlayer.transform.position);
            PointState pointState = GetPointState();

            if (pointState == PointState.onRamp && !rampStarted)
            {
                rampStarted = true;
            }

            PointData pointData = new PointData(currentLocal, pointState);

            movePoints.Add(pointData);

            Physics.Simulate(Time.fixedDeltaTime);

            float gravityMultiply = 1f;

            // Airborne steps get double gravity until the ramp is first touched. After that,
            // gravity stays at 1x even in the air.
            if (!rampStarted)
            {
                gravityMultiply = pointState == PointState.onAir ? 2 : 1;
            }

            testPlayer.AddForce(Vector3.down * gravity * gravityMultiply);

            if (pointState == PointState.finished)
            {
                // Setting i to the cycle count ends the loop after this iteration.
                i = simulationCycle;
            }

            simulationTime += Time.fixedDeltaTime;
        }

        print("Slider Simulation Time : " + simulationTime);

        Physics.autoSimulation = true;
        ResetRigid();

        rampData.UpdateMovePoints(movePoints);

        DebugSimulation();
    }

    [ContextMenu("Test State")]
    public void TestState()
    {
        print(GetPointState().ToString());
    }

    void DebugSimulation()
    {
        var groundCount = movePoints.FindAll(m => m.state == PointState.onGround).Count;
        var onAirPoint = movePoints.FindAll(m => m.state == PointState.onAir).Count;
        var onRampPoint = movePoints.FindAll(m => m.state == PointState.onRamp).Count;
        print(groundCount);
        print(onAirPoint);
        print(onRampPoint);
    }

    PointState GetPointState()
    {
        // The ray starts 0.1 above the body. A Ramp hit within 0.62 gives onRamp, and a Ground hit
        // within 0.2 gives finished. A Ground hit that is farther off still counts as onAir, any
        // other tag gives onGround, and no hit gives onAir.
        var rayPos = testPlayer.transform.position + (Vector3.up * 0.1f);

        if (Physics.Raycast(rayPos, Vector3.down, out RaycastHit hit, 0.62f, playerLayer))
        {
            if (hit.transform.tag == "Ramp")
            {
                return PointState.onRamp;
            }
            else if (hit.transform.tag == "Ground")
            {
                if (Physics.Raycast(rayPos, Vector3.down, out RaycastHit hit1, 0.2f, playerLayer))
                {
                    return PointState.finished;
                }

                return PointState.onAir;
            }
            else
            {
                return PointState.onGround;
            }
        }
        else
        {
            return PointState.onAir;
        }
    }

    void ResetRigid()
    {
        testPlayer.velocity = Vector3.zero;
        testPlayer.angularVelocity = Vector3.zero;
        // Rotation is zeroed as well, but the position stays where the body ended.
        testPlayer.transform.eulerAngles = Vector3.zero;
    }

    [ContextMenu("Reset Simulation")]
    public void ResetPlayer()
    {
        movePoints.Clear();
        testPlayer.transform.position = startPosition;
    }

    public RampData GetRampData()
    {
        return rampData;
    }

    [ContextMenu("Update Move Points")]
    public void UpdateMovePoints()
    {
        movePoints.Clear();

        foreach (var item in rampData.movePoints)
        {
            movePoints.Add(item);
        }
    }

    private void OnDrawGizmos()
    {
    }
}
