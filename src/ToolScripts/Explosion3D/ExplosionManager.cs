/*
 * A singleton that spawns pooled debris for a burst. CreateExplosion takes 20 pieces from a pool
 * built in Awake, scales, colors and throws each one, fades it over 0.5 s, and returns it to the
 * pool at 0.7 s.
 */
using UnityEngine;
using System;

namespace ToolScripts.Explosion3D
{
    public class ExplosionManager : MonoBehaviour
    {
        public GameObject explosionPrefab;
        private PoolManager _particlePool;
        public static ExplosionManager Instance { get; private set; }

        private void Awake()
        {

            // A second instance neither replaces Instance nor builds a pool.
            if (!Instance)
            {
                Instance = this;
                _particlePool = new PoolManager();
                _particlePool.SetUnits(new System.Collections.Generic.List<GameObject>() { explosionPrefab });
            }
        }

        public void CreateExplosion(Vector3 position, float velocity,float size,Color32 color)
        {
            for (int i = 0; i < 20; i++)
            {
                var explosionParticle = _particlePool.GetObjectFromPool(0);
                
                // Each piece gets a random scale of 0.02 to 0.1 times size.
                explosionParticle.transform.localScale = Vector3.one * size * UnityEngine.Random.Range(0.02f, 0.1f);
                explosionParticle.transform.position = position;
                explosionParticle.transform.SetParent(transform);
                
                Rigidbody rb = explosionParticle.GetComponent<Rigidbody>();
                explosionParticle.GetComponent<Renderer>().material.color = color;
                rb.velocity = Vector3.zero;
                // The upward bias is -gravity.y times 0.6, so default gravity adds about 5.9 to y
                // before the vector is scaled by velocity.
                rb.AddForce(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)+(0-Physics.gravity.y)*0.6f, UnityEngine.Random.Range(-1f, 1f)) * velocity, ForceMode.Impulse);
                BasicCoroutineHandler.Instance.UpdateForSeconds(0.5f, delegate (float timeElapsed) 
                {
                    // Alpha falls from 255 to 0 as timeElapsed goes from 0 to 0.5. For example,
                    // 0.25 gives 127.
                    color.a = (byte)(255 - timeElapsed * 2 * 255);
                    explosionParticle.GetComponent<Renderer>().material.color = color;
                }, null);

                BasicCoroutineHandler.Instance.WaitForSeconds(0.7f, delegate ()
                {
                    // The piece goes back to the pool 0.2 s after its fade ends.
                    _particlePool.AddObjectToPool(explosionParticle);
                });
            }
        }
    }
}
