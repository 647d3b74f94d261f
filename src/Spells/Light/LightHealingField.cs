/*
 * Places a healing area on the ground below the caster's head. Once a second it raises the health
 * of each Player whose Character collider is inside one of its child triggers by healPerSecond.
 * Players are added and removed through the child trigger callbacks, up to 10 in the networked
 * list, and the field despawns after duration seconds.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;
using Utils;

namespace Spells.Light
{
    public class LightHealingField : NetworkBehaviour, ISpellInit, IOnChildTriggerEnter, IOnChildTriggerExit
    {
        [SerializeField] private float duration;
        [SerializeField] private float healPerSecond;
        [Networked, Capacity(10)] private NetworkLinkedList<User.Player> _playersToHeal { get; }

        [Networked] private TickTimer SpellLifeTime { get; set; }
        [Networked] private TickTimer HealingTimer { get; set; }

        public void OnChildTriggerEnter(Collider other)
        {
	        if (Object == null || !Object.IsValid)
                return;
            
            var character = other.gameObject.GetComponent<User.Character>();

            // The Player is taken from the Character's parents, so removal on exit finds the same
            // entry.
            if (character != null)
                _playersToHeal.Add(character.GetComponentInParent<User.Player>());
        }
        
        public void OnChildTriggerExit(Collider other)
        {
	        if (Object == null || !Object.IsValid)
                return;
            
            var character = other.gameObject.GetComponent<User.Character>();

            if (character != null)
                _playersToHeal.Remove(character.GetComponentInParent<User.Player>());
        }

        public void Init()
        {
            var hit = ExtPhysics.RaycastToGround(Runner.GetPlayerObject(Object.InputAuthority).GetComponent<User.Player>().Head
                .position);

            // Without ground below the head, the field stays where it was spawned.
            if (hit != null)
                transform.position = hit.Value;
        }
        
        public override void Spawned()
        {
            GetComponent<User.CooldownTrigger>().Trigger();
            SpellLifeTime = TickTimer.CreateFromSeconds(Runner, duration);
            HealingTimer = TickTimer.CreateFromSeconds(Runner, 1);
        }

        public override void FixedUpdateNetwork()
        {
            if (HealingTimer.Expired(Runner))
            {
                foreach (var playerToHeal in _playersToHeal)
                    playerToHeal.IncreaseHealth(healPerSecond);

                // Restarting the timer after each heal spaces heals about a second apart, so with
                // duration 5 and healPerSecond 10 a player who stays inside gains up to about 50
                // health.
                HealingTimer = TickTimer.CreateFromSeconds(Runner, 1);
            }
            
            if (SpellLifeTime.Expired(Runner))
                Runner.SafeDespawn(Object);
        }
    }
}
