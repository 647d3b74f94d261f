using System.Collections;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using User;

namespace Core
{
    /// <summary>
    /// The start of each scene: runs the network game in the scene's mode, spawns a player for each
    /// one who joins and starts a new round when a player's health falls to zero.
    /// </summary>
    public class GameLauncher : MonoBehaviour
    {
        [SerializeField] private string singlePlayerScenePath;
        [SerializeField] private GameMode gameMode;
        [SerializeField] private NetworkObject playerPrefab;
        [SerializeField] private float countdownTime = 3f;
        [SerializeField] private float resultTime = 3f;

        private NetworkRunner _runner;
        private bool _roundOver;

        public string SinglePlayerScenePath => singlePlayerScenePath;

        private void Start()
        {
            _runner = gameObject.AddComponent<NetworkRunner>();
            gameObject.AddComponent<NetworkEvents>().PlayerJoined.AddListener(OnPlayerJoined);
            _runner.StartGame(new StartGameArgs { GameMode = gameMode });
        }

        private void OnPlayerJoined(NetworkRunner runner, PlayerRef playerRef)
        {
            // The player object is set before Spawned, so the player's own components find it.
            NetworkObject playerObject = runner.Spawn(playerPrefab, Vector3.zero, Quaternion.identity, playerRef,
                (_, spawned) => runner.SetPlayerObject(playerRef, spawned));
            var player = playerObject.GetComponent<Player>();
            player.HealthChanged += (_, newHealth) =>
            {
                if (newHealth <= 0 && !_roundOver)
                {
                    StartCoroutine(FinishRound());
                }
            };
            player.SpawnPlayer(countdownTime);
        }

        private IEnumerator FinishRound()
        {
            _roundOver = true;
            Player[] players = _runner.ActivePlayers.Select(p => _runner.GetPlayerObject(p)?.GetComponent<Player>())
                .Where(p => p != null).ToArray();
            foreach (Player player in players)
            {
                player.GameFinished(player.Health > 0);
            }

            yield return new WaitForSeconds(resultTime);

            foreach (Player player in players)
            {
                player.ResetHealth();
                player.ResetCooldown();
                player.SpawnPlayer(countdownTime);
            }

            _roundOver = false;
        }

        public void GoToSinglePlayer()
        {
            _runner.Shutdown();
            SceneManager.LoadScene(singlePlayerScenePath);
        }
    }
}
