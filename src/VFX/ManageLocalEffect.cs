#if !SERVER_BUILD
using System.Linq;
using UnityEngine;
using User;

namespace VFX
{
    public class ManageLocalEffect : MonoBehaviour
    {
        [SerializeField] private ParticleSystem particle;
        private ParticleSystem _localParticle;

        private void Awake()
        {
            GetComponentInParent<FollowController>().StartFollowing += visual =>
            {
                _localParticle = visual.GetComponentsInChildren<ParticleSystem>()
                    .First(system => system.name == particle.name);
            };
        }

        public void PlayLocal()
        {
            if (_localParticle == null) return; //Server
            _localParticle.Play();
        }

        public void StopLocal()
        {
            if (_localParticle == null) return; //Server
            _localParticle.Stop();
        }
    }
}
#endif
