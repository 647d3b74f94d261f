/*
 * Holds a networked player's health and wand visibility and sets up its local view. On the peer
 * with input authority, Spawned creates the XR rig, hides the player's own model and collects the
 * rig's wand renderers. Every peer collects the wand renderers in its own hierarchy, and
 * FixedUpdateNetwork keeps all of them matched to ShowWand. IncreaseHealth and DecreaseHealth
 * clamp health and raise HealthChanged; DecreaseHealth also triggers the hit vignette and hit
 * sounds.
 */
using System.Linq;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using VFX;
using Xr;
using Utils;

namespace User
{
    public partial class Player : NetworkBehaviour
    {
        public delegate void OnHealthChangedEventHandler(float oldHealth, float newHealth);

        [SerializeField]
        private PlayerInputHandler xRRig;

        [SerializeField]
        private Transform head;

        [SerializeField]
        private GameObject modelVisuals;

        [SerializeField]
        private float maxHealth;

        [SerializeField]
        private AudioSource hitEffectSource;

        [SerializeField]
        [Range(0f, 1f)]
        private float globalEnemyHitSoundVolume = 1f;

        [SerializeField]
        private AudioClip globalEnemyHitSound;

        [SerializeField]
        private UnityEngine.Audio.AudioMixerGroup audioMixerGroup;

        private CooldownManager _cooldownManager;

        private NetworkedEffect _enemyHitSoundNetworkedEffect;

        private HitVignette _hitVignette;

        private Renderer[] _wandsPlayer;

        private Renderer[] _wandsXrRig;

        public float MaxHealth => maxHealth;

        public Transform Head => head;

        /// <summary>
        /// Stays null on peers without input authority.
        /// </summary>
        public GameObject XRRigInstance { get; private set; }

        public event OnHealthChangedEventHandler HealthChanged;

        public override void Spawned()
        {
            Health = maxHealth;
            ShowWand = true;
            _hitVignette = GetComponentInChildren<HitVignette>();
            _cooldownManager = GetComponentInChildren<CooldownManager>();
            _enemyHitSoundNetworkedEffect = this.GetComponent<NetworkedEffect>("enemyHitSound");
            if (Object.HasInputAuthority)
            {
                // The rig is created without a parent, so the local pose set below is its world
                // pose.
                PlayerInputHandler rig = Instantiate(xRRig);

                rig.transform.localPosition = Vector3.zero;
                rig.transform.localRotation = Quaternion.identity;

                modelVisuals.SetActive(false);
                XRRigInstance = rig.gameObject;

                _wandsXrRig = rig.transform.GetComponentsInChildren<WandMarker>().Select(marker => marker.GetComponent<Renderer>()).ToArray();
            }

            _wandsPlayer = GetComponentsInChildren<WandMarker>().Select(marker => marker.GetComponent<Renderer>()).ToArray();
        }

        public void IncreaseHealth(float value)
        {
            // Negative amounts are ignored rather than turned into a decrease.
            if (value < 0)
            {
                return;
            }

            var old = Health;
            Health += value;
            // For example, with maxHealth 100 and health 90, adding 20 gives 110, which is clamped
            // to 100, and HealthChanged gets (90, 100). The event fires even when the value
            // doesn't change.
            Health = Mathf.Clamp(Health, 0, maxHealth);
            OnHealthChangedEvent(old, Health);
        }

        public void DecreaseHealth(float value)
        {
            if (value < 0)
            {
                return;
            }
            var old = Health;
            Health -= value;
            // Health never drops below zero when hurt.
            Health = Mathf.Clamp(Health, 0, maxHealth);
            // Every peer restarts the vignette timer, but HitVignette shows it only for input
            // authority.
            _hitVignette.Hit();
            // The hit player hears hitEffectSource locally, while the state authority starts a
            // networked effect; PlayEnemyHitSound then plays the global clip only on peers without
            // input authority.
            if (Object.HasInputAuthority)
            {
                hitEffectSource.Play();
            }
            if (Object.HasStateAuthority)
            {
                _enemyHitSoundNetworkedEffect.StartEffect();
            }
            OnHealthChangedEvent(old, Health);
        }

        public void ResetHealth()
        {
            // Unlike IncreaseHealth and DecreaseHealth, this doesn't raise HealthChanged.
            Health = maxHealth;
        }

        public void ResetCooldown()
        {
            _cooldownManager.ResetCooldown();
        }

        public void SpawnPlayer(float time)
        {
            SpawnBox.SpawnPlayer(time, this);
        }

        public void GameFinished(bool won)
        {
            SpawnBox.GameFinished(won, this);
        }

        public void PlayEnemyHitSound()
        {
            if (!Object.HasInputAuthority)
            {
                SoundUtils.PlayClipGlobally(globalEnemyHitSound, globalEnemyHitSoundVolume, audioMixerGroup);
            }
        }

        protected virtual void OnHealthChangedEvent(float oldHealth, float newHealth)
        {
            Debug.Log(Object.InputAuthority + " Old: " + oldHealth + " New: " + newHealth);
            HealthChanged?.Invoke(oldHealth, newHealth);
        }

        public override void FixedUpdateNetwork()
        {
            // _wandsXrRig is filled only on the input-authority peer, so it is read only there.
            if (Object.HasInputAuthority)
            {
                foreach (Renderer renderer in _wandsXrRig)
                {
                    renderer.enabled = ShowWand;
                }
            }
            foreach (Renderer renderer in _wandsPlayer)
            {
                renderer.enabled = ShowWand;
            }
        }
    }
}
