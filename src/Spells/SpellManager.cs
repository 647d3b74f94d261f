/*
 * Turns cast requests into network spawns: one overload resolves drawn runes to a prefab and
 * cooldown through the SpellList, and the other spawns a given prefab at a given pose, attaches
 * the cooldown and runs every ISpellInit on the new object.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using User;

namespace Spells
{
    /// <summary>
    /// Manages the spell-logic by instantiating the correct spells with the correct positions. 
    /// </summary>
    public class SpellManager : NetworkBehaviour
    {
        [SerializeField] private SpellList spellList;
        /// <summary>
        /// Filled lazily on each player's first cast, so the search through that player object
        /// happens once per player.
        /// </summary>
        private readonly Dictionary<PlayerRef, CooldownManager> _cooldownManagerCache = new Dictionary<PlayerRef, CooldownManager>();

        public void CastSpell(PlayerRef inputAuthority, HashSet<string> runes, Action onSucceeded)
        {
            var spell = spellList.GetSpell(runes);
            
            if(!_cooldownManagerCache.TryGetValue(inputAuthority, out var cooldownManager))
            {
                cooldownManager = Runner.GetPlayerObject(inputAuthority).GetComponentInChildren<CooldownManager>();
                _cooldownManagerCache.Add(inputAuthority, cooldownManager);
            }
            
            // No matching spell gives a null prefab and no cooldown, so the overload below returns
            // without spawning and without invoking onSucceeded.
            CooldownTrigger.Cooldown? cooldown = spell != null ? new CooldownTrigger.Cooldown(cooldownManager, spell.Cooldown) : null;
            // Spawns at the origin; Init implementations such as those of the grenade and phantom
            // then move the object in front of the caster's head.
            CastSpell(inputAuthority, spell?.SpellPrefab, onSucceeded, Vector3.zero, Quaternion.identity, cooldown);
        }

        public void CastSpell(PlayerRef inputAuthority, NetworkObject spellPrefab, Action onSucceeded, Vector3 position, Quaternion rotation, CooldownTrigger.Cooldown? cooldown = null)
        {
            if (spellPrefab == null) return;
            
            Runner.Spawn(spellPrefab, position, rotation, inputAuthority, (runner, networkObject) => 
            {
                // Set up cooldown if cooldown was given
                if (cooldown.HasValue)
                {
                    var cooldownTrigger = networkObject.GetComponent<CooldownTrigger>();
                    if (cooldownTrigger == null)
                    {
                        // A cooldown given for a prefab without a CooldownTrigger is a setup error
                        // and throws inside the spawn callback.
                        throw new Exception("Missing Cooldown Trigger Script on Spell");
                    }
                    cooldownTrigger.PrepareTrigger(cooldown.Value);
                }
                // Initialize spell which requires parameters after spawn
                foreach (var spellInit in networkObject.GetComponents<ISpellInit>())
                {
                    spellInit.Init();
                }
            });
            onSucceeded?.Invoke();
        }
    }
}
