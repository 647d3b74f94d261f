// Stand-in for what UnityEngine draws and plays (Renderer, LineRenderer, Material, Camera,
// ParticleSystem, AudioSource, AudioClip, AudioMixer): the engine can't be had here and has no
// device to draw or sound on. They keep their state; what a player would see or hear start is one
// "[engine] ..." line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new();

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            _properties = new Dictionary<int, object>(source._properties);
        }

        internal Material()
        {
        }

        public Color color { get; set; } = Color.white;

        public void SetFloat(int nameID, float value) => _properties[nameID] = value;

        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;

        /// <summary>
        /// Unity's Object.ToString gives the name and type; this stub instead lists the color and
        /// then each set property under its Shader.Names entry, with floats to at most three
        /// decimals, so a printed material shows its values.
        /// </summary>
        public override string ToString() =>
            string.Join(", ", new[] { $"color {color}" }.Concat(_properties.Select(p =>
                $"{Shader.Names[p.Key]} {(p.Value is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : p.Value)}")));
    }

    public class Renderer : Component
    {
        [NonSerialized] private bool _ownMaterial;
        private Material _material = new();

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial) _material = new Material(_material);
                _ownMaterial = true;
                return _material;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= _positions.Length) positionCount = index + 1;
            _positions[index] = position;
        }

        public void SetPositions(Vector3[] positions) => _positions = positions.ToArray();
    }

    public class Camera : Behaviour
    {
    }

    public enum ParticleSystemStopAction
    {
        None,
        Disable,
        Destroy,
        Callback
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemShapeType
    {
        Sphere,
        Cone,
        Box,
        MeshRenderer
    }

    /// <summary>Emits for its duration (or until stopped, when it loops); its particles live on for their lifetime.</summary>
    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> Playing = new();
        [NonSerialized] private float _emitUntil = float.NegativeInfinity;
        [NonSerialized] private float _aliveUntil = float.NegativeInfinity;
        /// <summary>
        /// Fixed at one second and not settable in this stub, unlike Unity, whose main module
        /// exposes duration and gives a new system five seconds.
        /// </summary>
        private readonly float _duration = 1f;
        private float _startLifetime = 1f;
        private ParticleSystemStopAction _stopAction;
        private ParticleSystemShapeType _shapeType;
        private bool _shapeEnabled = true;

        public bool playOnAwake { get; set; } = true;

        public bool loop { get; set; }

        public MainModule main => new(this);

        public ShapeModule shape => new(this);

        private void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            Debug.Engine($"particle system played: {name}");
            _emitUntil = loop ? float.PositiveInfinity : Time.time + _duration;
            _aliveUntil = _emitUntil + _startLifetime;
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        /// <summary>
        /// Clears at once in this stub, unlike Unity, whose parameterless Stop defaults to
        /// StopEmitting and lets the live particles finish.
        /// </summary>
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            if (!IsAlive(withChildren)) return;
            Debug.Engine($"particle system stopped: {name}");
            _emitUntil = Mathf.Min(_emitUntil, Time.time);
            _aliveUntil = stopBehavior == ParticleSystemStopBehavior.StopEmitting ? Mathf.Min(_aliveUntil, Time.time + _startLifetime) : Time.time;
        }

        /// <summary>
        /// withChildren is ignored in this stub, unlike Unity, which also counts child systems that
        /// are still alive.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Time.time < _aliveUntil;

        /// <summary>Once a frame: systems whose particles are all gone take their stop action.</summary>
        internal static void UpdateAll()
        {
            foreach (ParticleSystem system in Playing.ToArray())
            {
                if (system.destroyed) Playing.Remove(system);
                if (system.destroyed || system.IsAlive()) continue;
                Playing.Remove(system);
                if (system._stopAction == ParticleSystemStopAction.Destroy) Destroy(system.gameObject);
                if (system._stopAction == ParticleSystemStopAction.Disable) system.gameObject.SetActive(false);
                if (system._stopAction != ParticleSystemStopAction.Callback) continue;
                foreach (Component component in system.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    PlayerLoop.Send(component, "OnParticleSystemStopped");
                }
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float value) => new() { constant = value };
        }

        public readonly struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public ParticleSystemStopAction stopAction
            {
                get => _system._stopAction;
                set => _system._stopAction = value;
            }

            public MinMaxCurve startLifetime
            {
                get => _system._startLifetime;
                set => _system._startLifetime = value.constant;
            }
        }

        public readonly struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) => _system = system;

            public ParticleSystemShapeType shapeType
            {
                get => _system._shapeType;
                set => _system._shapeType = value;
            }

            public bool enabled
            {
                get => _system._shapeEnabled;
                set => _system._shapeEnabled = value;
            }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public bool playOnAwake { get; set; } = true;

        public bool loop { get; set; }

        public float spatialBlend { get; set; }

        public float time { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play() => Debug.Engine($"sound played: {clip?.name} volume {Mathf.Clamp01(volume):0.##} at {transform.position}");

        /// <summary>
        /// An empty body in this stub, unlike Unity, which stops the clip the source is playing.
        /// </summary>
        public void Stop()
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            Debug.Engine($"sound played: {clip?.name} volume {Mathf.Clamp01(volume):0.##} at {position}");
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Holds its exposed float parameters; GetFloat is false for one that is not exposed.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _exposed = new();

        /// <summary>Host-only: a parameter exposed in the mixer asset.</summary>
        public void ExposeParameter(string name, float value) => _exposed[name] = value;

        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!_exposed.ContainsKey(name)) return false;
            _exposed[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; init; }
    }
}
