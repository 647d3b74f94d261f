// Stand-in for Fusion's NetworkRunner: it can't be had here. Each frame one tick: input from
// NetworkEvents.OnInput for the local player, FixedUpdateNetwork in OrderBefore/OrderAfter order,
// a physics step, then OnChanged handlers; Render once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Fusion
{
    public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

    public class NetworkRunner : MonoBehaviour
    {
        private readonly List<PlayerRef> _players = new();
        private readonly Dictionary<PlayerRef, NetworkObject> _playerObjects = new();
        private readonly List<NetworkObject> _objects = new();
        private readonly List<Type> _types = new();
        private readonly Dictionary<(NetworkBehaviour, PropertyInfo), object> _seen = new();
        private readonly Dictionary<NetworkObject, NetworkBehaviour[]> _behaviours = new();
        private static readonly Dictionary<Type, PropertyInfo[]> WatchedCache = new();
        private List<Type> _order;
        private NetworkEvents _events;

        private GameMode _gameMode;

        private bool _running;

        public PlayerRef LocalPlayer { get; private set; }

        public IEnumerable<PlayerRef> ActivePlayers => _players.ToArray();

        /// <summary>
        /// Always false in this stub; a Fusion client re-runs ticks after a server correction and
        /// reports true while doing so.
        /// </summary>
        public bool IsResimulation => false;

        public SimulationState Simulation { get; } = new();

        /// <summary>
        /// Fixed at 60 ticks a second in this stub; in Fusion it comes from the configured tick
        /// rate.
        /// </summary>
        public float DeltaTime => 1f / 60f;

        internal object Input { get; private set; }

        /// <summary>At the next tick (a start takes time): registers the scene's network objects and joins the local player.</summary>
        public Task StartGame(StartGameArgs args)
        {
            _gameMode = args.GameMode;
            _running = true;
            _events = GetComponent<NetworkEvents>();
            PlayerLoop.OnNetworkTick(Tick, RenderAll, true);
            return Task.CompletedTask;
        }

        /// <summary>Host-only: a player joins from another machine (they send no input).</summary>
        public void AddRemotePlayer()
        {
            if (_gameMode != GameMode.Host) Debug.LogWarning("Only a host can be joined.");
            else Join(new PlayerRef(_players.Count + 1));
        }

        private void Join(PlayerRef player)
        {
            _players.Add(player);
            Debug.Engine($"player joined: {player}");
            _events?.PlayerJoined.Invoke(this, player);
        }

        public void Shutdown()
        {
            if (!_running) return;
            _running = false;
            PlayerLoop.OnNetworkTick(Tick, RenderAll, false);
        }

        private void OnDestroy() => Shutdown();

        public NetworkObject GetPlayerObject(PlayerRef player) =>
            _playerObjects.TryGetValue(player, out NetworkObject obj) && obj.IsValid ? obj : null;

        public void SetPlayerObject(PlayerRef player, NetworkObject obj) => _playerObjects[player] = obj;

        /// <summary>
        /// predictionKey is ignored in this stub, so nothing is spawned predictively; Fusion uses
        /// it for a client's predicted spawn.
        /// </summary>
        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null,
            NetworkObjectPredictionKey? predictionKey = null)
        {
            NetworkObject obj = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            Register(obj, inputAuthority ?? PlayerRef.None, onBeforeSpawned);
            return obj;
        }

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null,
            NetworkObjectPredictionKey? predictionKey = null) =>
            Spawn(prefab.GetComponent<NetworkObject>(), position, rotation, inputAuthority, onBeforeSpawned, predictionKey);

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null,
            NetworkObjectPredictionKey? predictionKey = null) where T : NetworkBehaviour =>
            Spawn(prefab.GetComponent<NetworkObject>(), position, rotation, inputAuthority, onBeforeSpawned, predictionKey)
                .GetComponent<T>();

        private void Register(NetworkObject obj, PlayerRef inputAuthority, OnBeforeSpawned onBeforeSpawned)
        {
            obj.Runner = this;
            obj.AssignInputAuthority(inputAuthority);
            obj.IsValid = true;
            NetworkBehaviour[] behaviours = obj.Behaviours;
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.Object = obj;
                behaviour.Runner = this;
                foreach (PropertyInfo property in Networked(behaviour).Where(p => !p.CanWrite && p.GetMethod.IsSpecialName))
                {
                    int capacity = property.GetCustomAttribute<CapacityAttribute>()?.Length ?? 1;
                    object collection = Activator.CreateInstance(property.PropertyType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { capacity }, null);
                    property.DeclaringType.GetField($"<{property.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(behaviour, collection);
                }

                if (!_types.Contains(behaviour.GetType())) _types.Add(behaviour.GetType());
            }

            _order = null;
            _behaviours[obj] = behaviours;

            if (onBeforeSpawned != null) PlayerLoop.Call(() => onBeforeSpawned(this, obj));
            _objects.Add(obj);
            Debug.Engine($"spawned: {obj.name} (input authority {inputAuthority})");
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                PlayerLoop.Call(behaviour.Spawned);
                foreach (PropertyInfo property in Watched(behaviour)) _seen[(behaviour, property)] = property.GetValue(behaviour);
            }
        }

        /// <summary>
        /// allowPredicted is ignored in this stub.
        /// </summary>
        public void Despawn(NetworkObject obj, bool allowPredicted = false)
        {
            if (obj == null || !obj.IsValid) return;
            foreach (NetworkBehaviour behaviour in _behaviours[obj]) PlayerLoop.Call(() => behaviour.Despawned(this, true));
            obj.IsValid = false;
            _objects.Remove(obj);
            _behaviours.Remove(obj);
            Debug.Engine($"despawned: {obj.name} (input authority {obj.InputAuthority})");
            Destroy(obj.gameObject);
        }

        private static IEnumerable<PropertyInfo> Networked(NetworkBehaviour behaviour) =>
            behaviour.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.IsDefined(typeof(NetworkedAttribute)));

        private static PropertyInfo[] Watched(NetworkBehaviour behaviour) =>
            WatchedCache.TryGetValue(behaviour.GetType(), out PropertyInfo[] watched)
                ? watched
                : WatchedCache[behaviour.GetType()] = Networked(behaviour).Where(p => p.GetCustomAttribute<NetworkedAttribute>().OnChanged != null).ToArray();

        private IEnumerable<NetworkBehaviour> AllBehaviours() => _objects.ToArray().SelectMany(o => _behaviours[o]);

        /// <summary>Spawned behaviours in the order their types' OrderBefore/OrderAfter ask, else as first seen.</summary>
        private IEnumerable<NetworkBehaviour> Ordered()
        {
            if (_order != null) return AllBehaviours().OrderBy(b => _order.IndexOf(b.GetType()));
            var order = _order = new List<Type>();
            var pending = new List<Type>(_types);
            bool MustWait(Type t) => pending.Any(other => other != t &&
                (other.GetCustomAttribute<OrderBefore>()?.Types.Contains(t) == true ||
                 t.GetCustomAttribute<OrderAfter>()?.Types.Contains(other) == true));
            while (pending.Count > 0)
            {
                Type next = pending.FirstOrDefault(t => !MustWait(t)) ?? pending[0];
                order.Add(next);
                pending.Remove(next);
            }

            return Ordered();
        }

        private static bool Runs(NetworkBehaviour behaviour) =>
            behaviour.Object.IsValid && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private void Tick()
        {
            if (LocalPlayer == PlayerRef.None)
            {
                foreach (NetworkObject sceneObject in FindObjectsOfType<NetworkObject>()) Register(sceneObject, PlayerRef.None, null);
                LocalPlayer = new PlayerRef(1);
                Join(LocalPlayer);
            }

            Simulation.Tick++;
            Input = null;
            if (_events != null)
            {
                var input = new NetworkInput();
                _events.OnInput.Invoke(this, input);
                Input = input.Value;
            }

            foreach (NetworkBehaviour behaviour in Ordered())
            {
                if (Runs(behaviour)) PlayerLoop.Call(behaviour.FixedUpdateNetwork);
            }

            Physics.Simulate(DeltaTime);
            foreach (NetworkBehaviour behaviour in AllBehaviours())
            {
                foreach (PropertyInfo property in Watched(behaviour))
                {
                    object now = property.GetValue(behaviour);
                    _seen.TryGetValue((behaviour, property), out object old);
                    if (Equals(now, old)) continue;
                    _seen[(behaviour, property)] = now;
                    string handler = property.GetCustomAttribute<NetworkedAttribute>().OnChanged;
                    MethodInfo method = property.DeclaringType.GetMethod(handler, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    object changed = Activator.CreateInstance(method.GetParameters()[0].ParameterType,
                        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { behaviour, property, old, now }, null);
                    PlayerLoop.Call(() => method.Invoke(null, new[] { changed }));
                }
            }
        }

        private void RenderAll()
        {
            foreach (NetworkBehaviour behaviour in AllBehaviours())
            {
                if (Runs(behaviour)) PlayerLoop.Call(behaviour.Render);
            }
        }
    }
}
