/*
 * Destroys the target object, or this object if none is set, once its particle system is no longer
 * alive.
 */
using UnityEngine;

namespace ObvaLin
{
    public class OneShotParticle : MonoBehaviour
    {
        public GameObject go;

        ParticleSystem _ps;

        void Start()
        {
            _ps = GetComponent<ParticleSystem>();
        }

        void Update()
        {
            if (_ps && !_ps.IsAlive())
            {
                Destroy(go ? go : gameObject);
            }
        }
    }
}
