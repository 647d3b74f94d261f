using Fusion;
using Network;
using UnityEngine;
using Xr;
using RuneSystem.Drawing;
using ExtensionMethods;
using User;
using Utils;
using PropertyAttributes;
using System.Linq;
namespace Spells
{
    /// <summary>
    /// Runs before LineTracker, RuneManager and CooldownManager each tick, so MayDraw and the
    /// spawned spell are settled before those read them.
    /// </summary>
    [RequireComponent(typeof(FollowController))]
    [OrderBefore(typeof(LineTracker), typeof(RuneManager), typeof(CooldownManager))]
    public class AimSpell : NetworkBehaviour
    {
        [SerializeField] private NetworkObject spellPrefab;
        [SerializeField] private GameObject ray;
        [SerializeField] private bool spawnOnEndOfRaycast;
        [SerializeField] private Transform raycastTransform;
        [SerializeField] private float maxRaycastDistance = 300;
        [Layer]
        [SerializeField]
        int raycastLayer;
        [SerializeField] private Transform raycastHitIndicator;
        [SerializeField] private Transform spellSpawnTransform;

        private Handedness _handedness;
        private Transform _handTransform;
        private bool _hitValidTarget;

        private Renderer _raycastHitIndicatorRenderer;
        private RuneManager _runeManager;
        private SpellManager _spellManager;

        /// <summary>
        /// Once true, the ray stops following hits and no longer counts as a valid target, so a
        /// second cast can never come from the same trigger press.
        /// </summary>
        [Networked] private NetworkBool CastedSpell { get; set; }
        /// <summary>
        /// Latches the first trigger press; releasing the trigger afterwards despawns this object,
        /// whether or not a spell was cast.
        /// </summary>
        [Networked] private NetworkBool TriggerPressStarted { get; set; }
        [Networked] private float RayLength { get; set; }

        public override void Spawned()
        {
            // Assumes the input authority's player object exists; GetPlayerObject returning null
            // would throw here.
            _runeManager = Runner.GetPlayerObject(Object.InputAuthority).GetComponentInChildren<RuneManager>();
            _spellManager = FindObjectOfType<SpellManager>();
            _raycastHitIndicatorRenderer = raycastHitIndicator.GetComponent<MeshRenderer>();

            if(_runeManager != null)
            {
                // Disable drawing as otherwise both will draw runes at the same time
                _runeManager.MayDraw = false;

                // Set hand of FollowController automatically from the RuneManager 
                _handedness = _runeManager.LastUsedHandedness;
                GetComponent<FollowController>().Handedness = _handedness;
            }

            // Set position of ray to correct position at start (usually not correct due to prediciting of a few ticks)
            ray.transform.position = raycastTransform.position;
            ray.transform.rotation = raycastTransform.rotation;
            
            // Get hand transform to correctly update ray and its hit indicator
            _handTransform = Runner.GetPlayerObject(Runner.LocalPlayer).GetComponent<Player>().XRRigInstance
                .GetComponentsInChildren<XrController>()
                .First(c => c.name.Contains(_handedness.ToString())).transform;        
        }

        public override void FixedUpdateNetwork()
        {
            // Check input, exit if input is not available
            if (!GetInput(out NetworkInputData networkInputData))
            {
                return;
            }

            // Update the raycast and hit indicator positions, etc. 
            // This is here instead of in Render() as it will also update CastedSpell which requires cooldowns etc. (like placing firewall)
            UpdateTransforms();

            // Check for trigger presses on controller and cast/abort spell
            CheckTriggerPresses(networkInputData);
        }

        public override void Render()
        {
            UpdateRayAndHitIndicator();
        }       

        private void UpdateTransforms()
        {
            // A hit on any layer other than raycastLayer counts as no hit, so the ray then takes
            // the else branches below.
            bool hit = Physics.Raycast(raycastTransform.position, raycastTransform.forward, out RaycastHit hitInfo, maxRaycastDistance, ~0, QueryTriggerInteraction.Ignore) && hitInfo.transform.gameObject.layer == raycastLayer;

            if(!CastedSpell && hit)
            {
                // Example: origin (0,1,0) hitting (0,1,10) gives a RayLength of 10, used as the
                // ray's z scale.
                RayLength = Vector3.Magnitude(raycastTransform.position - hitInfo.point);
               
                raycastHitIndicator.position = hitInfo.point;

                // Only rotate y-axis!
                var forward = raycastTransform.forward;
                raycastHitIndicator.rotation = Quaternion.LookRotation(new Vector3(forward.x, 0, forward.z));
                
                if (spawnOnEndOfRaycast)
                {
                    spellSpawnTransform.position = hitInfo.point;
                    // Identity rotation makes ground-spawned spells face world forward, not the
                    // aim direction.
                    spellSpawnTransform.rotation = Quaternion.identity;
                }

                _hitValidTarget = true;
            }

            // No valid target when the spell was already cast or the spell needs a hit point at the end of the ray
            else if(CastedSpell || spawnOnEndOfRaycast)
            {
                _hitValidTarget = false;
            }

            else
            {
                _hitValidTarget = true;

                // Update ray length to maximum reach when no object is on the line
                RayLength = maxRaycastDistance;
            }
        }

        private void UpdateRayAndHitIndicator()
        {
            if (_hitValidTarget)
            {
                // Only the caster sees the ray; other peers only hide it when the target is
                // invalid.
                if (Object.HasInputAuthority)
                {
                    ray.transform.position = _handTransform.position;
                    ray.SetActive(true);
                    Vector3 scale = ray.transform.localScale;
                    scale.z = RayLength;
                    ray.transform.localScale = scale;
                    _raycastHitIndicatorRenderer.enabled = spawnOnEndOfRaycast;
                }
            }

            else
            {
                _raycastHitIndicatorRenderer.enabled = false;
                ray.SetActive(false);
            }
        }

        private void CheckTriggerPresses(NetworkInputData input)
        {
            NetworkControllerWrapper wrapper = NetworkControllerWrapper.GetController(input, _handedness);

            if (_hitValidTarget && wrapper.IsTriggerPressed && !TriggerPressStarted)
            {
                TriggerPressStarted = true;
                if (_runeManager != null)
                    _runeManager.MayDraw = false;
                CastSpell();       
            }

            // On release after a press the aim object despawns and drawing is re-enabled; a
            // release without a prior press does nothing.
            if (!wrapper.IsTriggerPressed && TriggerPressStarted)
            {
                if (_runeManager != null)
                    _runeManager.MayDraw = true;
                 
                Runner.SafeDespawn(Object);
            }
        }

        private void CastSpell()
        {
            // Passing the optional CooldownTrigger's cooldown lets the spawned spell start the
            // caster's cooldown; null skips the cooldown setup.
            _spellManager.CastSpell(Object.InputAuthority, spellPrefab, null , spellSpawnTransform.position, spellSpawnTransform.rotation, GetComponent<CooldownTrigger>()?.GetCooldown());

            CastedSpell = true;
        }
    }
}
