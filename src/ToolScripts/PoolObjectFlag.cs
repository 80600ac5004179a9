/*
 * A component that records the GameObject that spawned this object. The reference is not
 * serialized.
 */
using UnityEngine;

namespace ToolScripts
{
    public class PoolObjectFlag : MonoBehaviour
    {
        [System.NonSerialized] public GameObject Spawner;
    }
}
