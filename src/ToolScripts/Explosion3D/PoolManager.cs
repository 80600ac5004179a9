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
            _units = new List<GameObject>(units);
            _pooled.Clear();
            for (int i = 0; i < _units.Count; i++)
            {
                _pooled.Add(new List<GameObject>());
            }
        }

        public GameObject GetObjectFromPool(int unit)
        {
            List<GameObject> pooled = _pooled[unit];
            while (pooled.Count > 0)
            {
                GameObject obj = pooled[pooled.Count - 1];
                pooled.RemoveAt(pooled.Count - 1);
                // Copies destroyed while pooled are dropped.
                if (obj)
                {
                    obj.SetActive(true);
                    return obj;
                }
            }

            GameObject copy = Object.Instantiate(_units[unit]);
            copy.SetActive(true);
            PoolObjectFlag flag = copy.GetComponent<PoolObjectFlag>();
            if (!flag)
            {
                flag = copy.AddComponent<PoolObjectFlag>();
            }

            flag.Spawner = _units[unit];
            return copy;
        }

        /// <summary>
        /// An object that no unit of this pool spawned is destroyed instead of kept.
        /// </summary>
        public void AddObjectToPool(GameObject obj)
        {
            obj.SetActive(false);
            PoolObjectFlag flag = obj.GetComponent<PoolObjectFlag>();
            int unit = flag ? _units.IndexOf(flag.Spawner) : -1;
            if (unit < 0)
            {
                Object.Destroy(obj);
                return;
            }

            if (!_pooled[unit].Contains(obj))
            {
                _pooled[unit].Add(obj);
            }
        }
    }
}
