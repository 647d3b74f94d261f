#if !SERVER_BUILD
using UnityEngine;

namespace VFX
{
    public class ParticleSystemGarbageCollector : MonoBehaviour
    {
        [SerializeField] private GameObject aliveCheck;

        private void OnParticleSystemStopped()
        {
            if(aliveCheck == null) Destroy(GetComponent<ParticleSystem>().gameObject);
        }
    }
}
#endif
