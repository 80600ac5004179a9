/*
 * Delegate types: two global bool callbacks, one of them given elapsed time, and the collision and
 * trigger handlers used by ColliderBridge.
 */
using UnityEngine;

public delegate bool CustomUpdateDelegate(float timeElapsed);

public delegate bool CustomWaitDelegate();

namespace ToolScripts.ColliderBridge
{
    public delegate void CollisionDelegate(Collision collision);

    public delegate void TriggerDelegate(Collider other);
}
