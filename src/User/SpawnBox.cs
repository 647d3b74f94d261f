using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Utils;

namespace User
{
    /// <summary>
    /// A box in the scene that holds one player while a countdown runs and shows the end of a round.
    /// Each player takes the first free box and keeps it.
    /// </summary>
    public class SpawnBox : MonoBehaviour
    {
        private static readonly List<SpawnBox> SpawnBoxes = new List<SpawnBox>();

        [SerializeField] private TextMeshPro text;

        private Player _player;
        private float _timeLeft;

        private void Awake()
        {
            SpawnBoxes.Add(this);
        }

        private void OnDestroy()
        {
            SpawnBoxes.Remove(this);
        }

        private void Update()
        {
            if (_timeLeft <= 0)
            {
                return;
            }

            _timeLeft -= Time.deltaTime;
            if (_timeLeft > 0)
            {
                // Rounded up, so a 3 s countdown reads 00:03, 00:02, 00:01.
                text.text = ClockUtils.SecondsToFormattedTimeString(Mathf.Ceil(_timeLeft));
                return;
            }

            _player.HeadLocked = false;
            text.text = "";
        }

        private static SpawnBox BoxOf(Player player)
        {
            SpawnBox box = SpawnBoxes.FirstOrDefault(b => b._player == player) ??
                           SpawnBoxes.First(b => b._player == null);
            box._player = player;
            return box;
        }

        /// <summary>
        /// Moves the player so its character stands in its box and locks the head until the time is up.
        /// </summary>
        public static void SpawnPlayer(float time, Player player)
        {
            SpawnBox box = BoxOf(player);
            Character character = player.GetComponentInChildren<Character>();
            // The whole player moves, so the head keeps its place relative to the character.
            player.transform.position += box.transform.position - character.transform.position;
            character.SaveRelativeHeadPosition();
            player.HeadLocked = true;
            box._timeLeft = time;
            box.text.text = ClockUtils.SecondsToFormattedTimeString(Mathf.Ceil(time));
        }

        public static void GameFinished(bool won, Player player)
        {
            SpawnBox box = BoxOf(player);
            player.GetComponentInChildren<Character>().SaveRelativeHeadPosition();
            player.HeadLocked = true;
            box._timeLeft = 0;
            box.text.text = won ? "You won" : "You lost";
        }
    }
}
