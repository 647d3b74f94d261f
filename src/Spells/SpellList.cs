/*
 * Asset that maps sets of rune names to spell prefabs and cooldowns; GetSpell returns the first
 * listed spell whose runes match the drawn set exactly, in any order.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace Spells
{
    [CreateAssetMenu(menuName = "ScriptableObjects/SpellList", order = 1)]
    public class SpellList : ScriptableObject
    {
        [System.Serializable]
        public class Spell
        {
            [SerializeField] private NetworkObject spellPrefab;
            public NetworkObject SpellPrefab => spellPrefab;
            [SerializeField] private string[] runeNames;
            public string[] RuneNames => runeNames;
            [SerializeField] private float cooldown;
            public float Cooldown => cooldown;
        }

        [SerializeField] private Spell[] spells;
        
        /// <summary>
        /// For example, with drawn {"a","b"}, a spell with ["b","a"] matches, ["a"] is dropped by
        /// the length filter and ["a","c"] fails the containment check; null comes back when
        /// nothing matches, and an empty set matches a spell with no runes.
        /// </summary>
        public Spell GetSpell(HashSet<string> runeNames)
        {
            // Only consider spells with the same amount of runes
            var candidateSpells = spells.Where(spell => spell.RuneNames.Length == runeNames.Count);

            // Try to find matching spell
            var correct = true;
            foreach (var spell in candidateSpells)
            {
                // Runes of this spell
                var spellRuneNames = spell.RuneNames;
                foreach (var spellRuneName in spellRuneNames)
                {
                    // Check if every name is in the rune names list
                    if (!runeNames.Contains(spellRuneName))
                    { 
                        correct = false;
                    }
                }

                // Spell found
                if (correct)
                {
                    return spell;
                }
                // Resets the flag so that a failed candidate does not also mark the next candidate
                // as wrong.
                correct = true;
            }

            return null;
        }
    }
}
