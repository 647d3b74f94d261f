/*
 * Fires a light beam that Init sizes once to reach the first non-player obstacle or, failing that,
 * the border, and that then damages at most one opposing character before fading out. Init
 * computes and stores Scale, and Spawned later applies it to spellTransform, so Init has to run
 * first. OnChildTriggerEnter, OnBlocked and FixedUpdateNetwork share the networked Hit flag, which
 * ends damage for good. VFXLifeTime drives both the fade in Render and the despawn.
 */
using System.Collections.Generic;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using VFX;
using User;

namespace Spells.Light
{
    public partial class LightBeamSpell : NetworkBehaviour, ISpellInit, IOnChildTriggerEnter, IBlockable,
        ISpellShouldTriggerCollision
    {
        [SerializeField] private float fadeOutTime;
        [SerializeField] private Transform spellTransform;
        [SerializeField] private GameObject vfxGameObject;
        [SerializeField] private float damage;
        [SerializeField] private Transform tip;
        [SerializeField] private List<AudioMixerGroup> audioMixerGroups;
        [SerializeField] private AudioClip audioClip;
        [SerializeField] [Range(0f, 1f)] private float audioVolume;

        /// <summary>
        /// Expires ten ticks after spawn, not a number of seconds, and FixedUpdateNetwork then sets
        /// Hit so the still-visible beam deals no more damage.
        /// </summary>
        [Networked] private TickTimer ColliderLifeTime { get; set; }

        [Networked] private TickTimer VFXLifeTime { get; set; }

        /// <summary>
        /// Once true, every later contact is ignored, so a beam deals damage at most once and a
        /// blocked beam deals none.
        /// </summary>
        [Networked] private NetworkBool Hit { get; set; }

        public void OnBlocked()
        {
            Hit = true;
        }

        public void OnChildTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }

            if (Hit)
            {
                return;
            }

            Character character = other.gameObject.GetComponent<Character>();
            // Comparing input authority keeps the caster's own character from being hit.
            if (character != null && character.Object.InputAuthority != Object.InputAuthority)
            {
                Hit = true;
                character.GetComponentInParent<Player>().DecreaseHealth(damage);
            }
        }

        public void Init()
        {
            Transform thisTransform = transform;
            Vector3 origin = thisTransform.position;
            Vector3 direction = thisTransform.forward;

            // create ray pointing back from far along the forward direction
            Ray ray = new Ray(origin, direction);
            // Starting 1000 units ahead and pointing back means the ray meets the sphere from
            // outside, since a ray that starts inside a collider does not register a hit on it.
            ray.origin = ray.GetPoint(1000);
            ray.direction = -ray.direction;

            // create sphere collider
            SphereCollider sphereCollider = new GameObject().AddComponent<SphereCollider>();
            sphereCollider.isTrigger = true;
            // A new GameObject sits at the world origin, so this sphere stands for a border
            // centred there, with a radius of half BorderScale.x.
            sphereCollider.radius = GetComponent<BorderInstanceHandler>().BorderScale.x / 2;

            // get size of sphere
            sphereCollider.Raycast(ray, out RaycastHit hitInfo, 5000);
            Destroy(sphereCollider.gameObject);
            float originDistanceMaxSpaceToFill =
                Vector3.Distance(origin, hitInfo.point);
            // Halved because the z scale holds half the beam length, as the full-length line in
            // Spawned (Scale.z * 2) shows; a radius of 50 with the caster at the centre gives a
            // border distance of 50 and a half-length of 25.
            originDistanceMaxSpaceToFill /= 2;
            
            // find distance to collider, anywhere up to the border
            int layerMask = ~(1 << LayerMask.NameToLayer("Player"));
            bool hit = Physics.Raycast(origin, direction, out hitInfo, originDistanceMaxSpaceToFill * 2,
                    layerMask);
            float distanceToHit = Vector3.Distance(origin, hitInfo.point);
            // With a wall 10 units ahead the half-length is 5, and with no hit in range it stays
            // at the border value (25 above); either way 0.05 is then added.
            float initialDistance = hit ? distanceToHit / 2  : originDistanceMaxSpaceToFill;
            initialDistance += 0.05f;
            
            // Set transform position and scale 
            spellTransform.localPosition += Vector3.forward * initialDistance;
            Vector3 initialScale = spellTransform.localScale;
            spellTransform.localScale = new Vector3(initialScale.x, initialScale.y, initialDistance);
            thisTransform.position = origin;
            Scale = spellTransform.localScale;
        }

        public override void Spawned()
        {
            // cooldown
            GetComponent<CooldownTrigger>().Trigger();
            
            ColliderLifeTime = TickTimer.CreateFromTicks(Runner, 10);
            VFXLifeTime = TickTimer.CreateFromSeconds(Runner, fadeOutTime);
            spellTransform.localScale = Scale;
            
            Debug.Log("Scale: " + Scale);

            // set VFX Graph parameters
            GetComponent<BorderInstanceHandler>().SetCustomPosition(tip.position);

            Vector3 characterPos = Runner.GetPlayerObject(Runner.LocalPlayer).GetComponentInChildren<Character>()
                .transform.position;
            Vector3 beamPos = transform.position;
            // The clip plays at the point on the beam nearest the local player's character, so
            // each client hears it from its own closest spot along the beam.
            Vector3 playerClosestPoint = Vector3Utils.GetClosestPointOnFiniteLine(characterPos, beamPos,
                beamPos + transform.forward * (Scale.z * 2));

            SoundUtils.PlayClipAtPoint(audioClip, playerClosestPoint, audioVolume,
                audioMixerGroups);
        }

        public override void FixedUpdateNetwork()
        {
            if (ColliderLifeTime.Expired(Runner))
            {
                Hit = true;
            }


            if (VFXLifeTime.Expired(Runner))
            {
                Runner.SafeDespawn(Object);
            }
        }

         private static readonly int FadeProperty = Shader.PropertyToID("_Fade");

        public override void Render()
        {
            // Null means the timer is not running, and the material is then left as it is.
            float? remainingTime = VFXLifeTime.RemainingTime(Runner);
            if (remainingTime == null)
            {
                return;
            }
            
            // Falls from 1 at spawn to 0 at expiry, so a fadeOutTime of 2 with 0.5 s left gives
            // 0.25.
            float property = remainingTime.Value / fadeOutTime;
            
            vfxGameObject.GetComponentInChildren<Renderer>().material.SetFloat(FadeProperty, property);
        }
    }
}
