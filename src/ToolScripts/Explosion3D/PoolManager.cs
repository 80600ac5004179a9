/*
 * Hands out copies of registered units by index, reusing deactivated ones before instantiating new
 * ones. SetUnits must run first: it fixes the index order and makes one empty stack per unit. A
 * returned object is filed under the unit matching its flag's Spawner, so it must carry the flag
 * set when it was handed out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ToolScripts.Explosion3D
{
    /// <summary>
    /// Keeps inactive copies of each unit for reuse. Each copy is marked with a PoolObjectFlag
    /// whose Spawner is the unit it was made from.
    /// </summary>
    public class PoolManager
    {
        private List<GameObject> _units = new List<GameObject>();
        private readonly List<List<GameObject>> _pooled = new List<List<GameObject>>();

        public void SetUnits(List<GameObject> units)
        {
            // The list is copied so that later changes to the caller's list cannot shift the
            // indices. Objects already pooled are dropped from tracking, not destroyed.
            _units = new List<GameObject>(units);
            _pooled.Clear();
            for (int i = 0; i < _units.Count; i++)
            {
                _pooled.Add(new List<GameObject>());
            }
        }

        /// <summary>
        /// An index outside the registered units throws from the list indexer.
        /// </summary>
        public GameObject GetObjectFromPool(int unit)
        {
            List<GameObject> pooled = _pooled[unit];
            if (pooled.Count > 0)
            {
                // Last in, first out: the most recently returned copy is the one reused.
                GameObject obj = pooled[pooled.Count - 1];
                pooled.RemoveAt(pooled.Count - 1);
                obj.SetActive(true);
                return obj;
            }

            GameObject copy = Object.Instantiate(_units[unit]);
            copy.SetActive(true);
            PoolObjectFlag flag = copy.GetComponent<PoolObjectFlag>();
            if (!flag)
            {
                flag = copy.AddComponent<PoolObjectFlag>();
            }

            // Assigned even when the unit already carried a flag, so every copy points back to
            // this unit.
            flag.Spawner = _units[unit];
            return copy;
        }

        public void AddObjectToPool(GameObject obj)
        {
            obj.SetActive(false);
            // If a unit was registered twice, IndexOf picks the first, so copies of both go to
            // that stack. A Spawner that is not registered gives -1, and the indexer throws.
            _pooled[_units.IndexOf(obj.GetComponent<PoolObjectFlag>().Spawner)].Add(obj);
        }
    }
}
