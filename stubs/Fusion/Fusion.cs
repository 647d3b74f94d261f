// Stand-in for Photon Fusion: it can't be had here. One process, the local machine is the host (or
// single player) and nothing is replicated: [Networked] properties are plain auto-properties; the
// runner ticks once a frame, spawns and despawns, and calls OnChanged handlers after each tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Fusion
{
    public interface INetworkInput
    {
    }

    public interface IPredictedSpawnBehaviour
    {
        void PredictedSpawnSpawned();

        void PredictedSpawnUpdate();

        void PredictedSpawnRender();

        void PredictedSpawnFailed();

        void PredictedSpawnSuccess();
    }

    /// <summary>
    /// Only Single and Host exist in this stub; Fusion also has client, server and shared modes.
    /// </summary>
    public enum GameMode
    {
        Single,
        Host
    }

    public readonly struct PlayerRef : IEquatable<PlayerRef>
    {
        internal PlayerRef(int raw) => RawEncoded = raw;

        public static PlayerRef None => default;

        public int RawEncoded { get; }

        public static bool operator ==(PlayerRef a, PlayerRef b) => a.RawEncoded == b.RawEncoded;

        public static bool operator !=(PlayerRef a, PlayerRef b) => a.RawEncoded != b.RawEncoded;

        public bool Equals(PlayerRef other) => this == other;

        public override bool Equals(object obj) => obj is PlayerRef other && this == other;

        public override int GetHashCode() => RawEncoded;

        public override string ToString() => RawEncoded == 0 ? "[Player:None]" : $"[Player:{RawEncoded - 1}]";
    }

    public readonly struct NetworkBool
    {
        private readonly bool _value;

        private NetworkBool(bool value) => _value = value;

        public static implicit operator bool(NetworkBool value) => value._value;

        public static implicit operator NetworkBool(bool value) => new(value);

        public override string ToString() => _value.ToString();
    }

    public struct NetworkButtons
    {
        public int Bits;

        public void Set<T>(T button, bool state) where T : unmanaged, Enum
        {
            int bit = 1 << Convert.ToInt32(button);
            Bits = state ? Bits | bit : Bits & ~bit;
        }

        public bool IsSet<T>(T button) where T : unmanaged, Enum => (Bits & (1 << Convert.ToInt32(button))) != 0;
    }

    public struct NetworkObjectPredictionKey
    {
        public byte Byte0;
        public byte Byte1;
        public byte Byte2;

    }

    /// <summary>A target tick; CreateFromSeconds rounds up to whole ticks.</summary>
    public readonly struct TickTimer
    {
        private readonly int _target;

        private TickTimer(int target) => _target = target;

        public static TickTimer None => default;

        public bool IsRunning => _target != 0;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float seconds) =>
            CreateFromTicks(runner, (int)Math.Ceiling(Math.Round(seconds / runner.DeltaTime, 3)));

        public static TickTimer CreateFromTicks(NetworkRunner runner, int ticks) => new(runner.Simulation.Tick + ticks);

        public bool Expired(NetworkRunner runner) => IsRunning && runner.Simulation.Tick >= _target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !IsRunning || Expired(runner);

        public float? RemainingTime(NetworkRunner runner) =>
            IsRunning ? Math.Max(0, _target - runner.Simulation.Tick) * runner.DeltaTime : null;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute
    {
        public string OnChanged { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CapacityAttribute : Attribute
    {
        public CapacityAttribute(int length) => Length = length;

        public int Length { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OrderBefore : Attribute
    {
        public OrderBefore(params Type[] types) => Types = types;

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OrderAfter : Attribute
    {
        public OrderAfter(params Type[] types) => Types = types;

        public Type[] Types { get; }
    }

    /// <summary>Given to an OnChanged handler: LoadOld/LoadNew put the old/new value into the property.</summary>
    public readonly struct Changed<T> where T : NetworkBehaviour
    {
        private readonly System.Reflection.PropertyInfo _property;
        private readonly object _old;
        private readonly object _new;

        internal Changed(T behaviour, System.Reflection.PropertyInfo property, object old, object @new)
        {
            Behaviour = behaviour;
            _property = property;
            _old = old;
            _new = @new;
        }

        public T Behaviour { get; }

        public void LoadOld() => _property.SetValue(Behaviour, _old);

        public void LoadNew() => _property.SetValue(Behaviour, _new);
    }

    /// <summary>Does not throw when changed inside a foreach: enumeration runs over a copy.</summary>
    public class NetworkLinkedList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new();

        private readonly int _capacity;

        internal NetworkLinkedList(int capacity) => _capacity = capacity;

        public int Count => _items.Count;

        public void Add(T item)
        {
            if (_items.Count < _capacity) _items.Add(item);
        }

        public bool Remove(T item) => _items.Remove(item);

        public bool Contains(T item) => _items.Contains(item);

        public void Clear() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NetworkArray<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        internal NetworkArray(int length) => _items = new T[length];

        public int Length => _items.Length;

        public T Get(int index) => _items[index];

        public void Set(int index, T value) => _items[index] = value;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NetworkInput
    {
        internal object Value { get; private set; }

        public void Set<T>(T input) where T : struct, INetworkInput => Value = input;
    }

    public class SimulationBehaviour : MonoBehaviour
    {
        [field: NonSerialized] public NetworkRunner Runner { get; internal set; }

        public virtual void FixedUpdateNetwork()
        {
        }

        public virtual void Render()
        {
        }
    }

    public class NetworkBehaviour : SimulationBehaviour
    {
        [field: NonSerialized] public NetworkObject Object { get; internal set; }

        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;

        public virtual void Spawned()
        {
        }

        public virtual void Despawned(NetworkRunner runner, bool hasState)
        {
        }

        /// <summary>True when this tick holds input from the object's input authority.</summary>
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            // This stub only ever holds the local player's input, so the result is false for
            // objects a remote player has input authority over; a Fusion host also receives input
            // from remote clients.
            if (Runner == null || Object.InputAuthority != Runner.LocalPlayer || Runner.Input is not T value) return false;
            input = value;
            return true;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        [field: NonSerialized] public NetworkRunner Runner { get; internal set; }

        [field: NonSerialized] public PlayerRef InputAuthority { get; private set; }

        [field: NonSerialized] public bool IsValid { get; internal set; }

        public bool HasInputAuthority => Runner != null && InputAuthority == Runner.LocalPlayer;

        public bool HasStateAuthority => Runner != null;

        public bool IsProxy => !HasInputAuthority && !HasStateAuthority;

        /// <summary>
        /// Always false in this stub, because no spawn is ever predicted; in Fusion it is true for
        /// a client's predicted spawn until the server confirms it.
        /// </summary>
        public bool IsPredictedSpawn => false;

        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;

        /// <summary>The behaviours this object owns: those with no nearer NetworkObject above them.</summary>
        internal NetworkBehaviour[] Behaviours =>
            gameObject.GetComponentsInChildren<NetworkBehaviour>(true).Where(b => Owner(b.transform) == this).ToArray();

        internal static NetworkObject Owner(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.GetComponent<NetworkObject>() is { } owner) return owner;
            }

            return null;
        }
    }

    public class NetworkRigidbody : NetworkBehaviour
    {
        /// <summary>
        /// This stub's NetworkRigidbody does nothing: no rigidbody state is synced and
        /// InterpolationTarget never moves, unlike Fusion's, which replicates and interpolates the
        /// rigidbody.
        /// </summary>
        public Transform InterpolationTarget;
    }

    /// <summary>
    /// Only OnInput and PlayerJoined exist here; Fusion's NetworkEvents exposes many more runner
    /// callbacks.
    /// </summary>
    public class NetworkEvents : MonoBehaviour
    {
        public UnityEvent<NetworkRunner, NetworkInput> OnInput = new();

        public UnityEvent<NetworkRunner, PlayerRef> PlayerJoined = new();
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
    }

    public class SimulationState
    {
        public int Tick { get; internal set; }
    }
}
