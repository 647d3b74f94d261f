// Stand-in for the engine's frame loop, message dispatch and Instantiate: the engine can't be had
// here. One frame: the device's due input, Start, Update, coroutines, one network tick, FixedUpdate,
// Render, LateUpdate, then the frame's destroys and a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 s, where Unity's deltaTime is the measured frame time,
        /// and fixedDeltaTime here cannot be set, unlike Unity's.
        /// </summary>
        public static float deltaTime => 1f / 60f;

        public static float fixedDeltaTime => 0.02f;

        public static float time { get; internal set; }
    }

    /// <summary>Host-only: runs the frames that the Unity player would run.</summary>
    public static class PlayerLoop
    {
        private static readonly List<MonoBehaviour> PendingStart = new();
        private static readonly List<Coroutine> Coroutines = new();
        private static readonly List<(Object obj, float at)> PendingDestroy = new();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new();

        /// <summary>Runs at the start of each frame (the device applies what is due).</summary>
        public static event Action BeforeFrame;

        /// <summary>The network tick and render hooks (the Fusion runner).</summary>
        internal static event Action NetworkTick;

        internal static event Action NetworkRender;

        public static void RunFrame()
        {
            SceneManager.LoadPending();
            Time.time += Time.deltaTime;
            BeforeFrame?.Invoke();
            foreach (MonoBehaviour behaviour in PendingStart.ToArray())
            {
                PendingStart.Remove(behaviour);
                if (behaviour.started || !Runs(behaviour)) continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            Broadcast("Update");
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (!Coroutines.Contains(coroutine) || coroutine.resumeAt > Time.time) continue;
                if (!Runs(coroutine.owner, false)) Coroutines.Remove(coroutine);
                else Step(coroutine);
            }

            NetworkTick?.Invoke();
            // FixedUpdate runs exactly once per frame and after Update, where Unity runs as many
            // fixed steps as the elapsed time needs, before Update.
            Broadcast("FixedUpdate");
            NetworkRender?.Invoke();
            Broadcast("LateUpdate");
            ParticleSystem.UpdateAll();
            foreach (var entry in PendingDestroy.Where(e => e.at <= Time.time).ToArray())
            {
                PendingDestroy.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        public static void Run(float seconds)
        {
            for (int frames = Mathf.RoundToInt(seconds / Time.deltaTime); frames > 0; frames--) RunFrame();
        }

        internal static void Reset()
        {
            PendingStart.Clear();
            Coroutines.Clear();
            PendingDestroy.Clear();
        }

        private static bool Runs(Behaviour behaviour, bool needsEnabled = true) =>
            !behaviour.destroyed && behaviour.gameObject.IsLive && behaviour.gameObject.activeInHierarchy &&
            (behaviour.enabled || !needsEnabled);

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in SceneManager.GetActiveScene().All().ToArray()
                         .SelectMany(go => go.components.OfType<MonoBehaviour>().ToArray()))
            {
                if (behaviour.started && Runs(behaviour)) Send(behaviour, message);
            }
        }

        /// <summary>Calls the named message on the component if its type has it, private ones too.</summary>
        internal static void Send(Component component, string message, params object[] args)
        {
            Type type = component.GetType();
            if (!MessageCache.TryGetValue((type, message), out MethodInfo method))
            {
                // Only a method with exactly as many parameters as arguments is found, so a
                // handler written without its parameter, such as OnCollisionEnter(), which Unity
                // calls, is never called here.
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                          BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }

                MessageCache[(type, message)] = method;
            }

            if (method == null) return;
            Call(() => method.Invoke(component, args));
        }

        /// <summary>Runs engine-called code; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
            }
        }

        /// <summary>Awake and OnEnable for the active part of a hierarchy, or one component.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component component in go.components.ToArray()) Activate(component);
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        internal static void Activate(Component component)
        {
            if (!component.gameObject.activeInHierarchy) return;
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }

            if (component is not Behaviour { enabled: true } behaviour || behaviour.enableCalled) return;
            behaviour.enableCalled = true;
            Send(behaviour, "OnEnable");
            if (behaviour is MonoBehaviour mono && !mono.started) PendingStart.Add(mono);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject child in go.Hierarchy().ToArray())
            {
                foreach (Behaviour behaviour in child.components.OfType<Behaviour>().ToArray()) Disable(behaviour);
                Coroutines.RemoveAll(c => c.owner.gameObject == child);
            }
        }

        internal static void Disable(Behaviour behaviour)
        {
            if (!behaviour.enableCalled) return;
            behaviour.enableCalled = false;
            Send(behaviour, "OnDisable");
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj != null) PendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is not GameObject go)
            {
                var component = (Component)obj;
                if (component is Behaviour behaviour) Disable(behaviour);
                if (component.awoken) Send(component, "OnDestroy");
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }

            GameObject[] all = go.Hierarchy().ToArray();
            if (go.IsLive) Deactivate(go);
            foreach (Component component in all.SelectMany(g => g.components).ToArray())
            {
                if (component.awoken) Send(component, "OnDestroy");
            }

            go.transform.parent?.children.Remove(go.transform);
            go.scene?.roots.Remove(go);
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component component in g.components) component.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => Coroutines.RemoveAll(c => c.owner == owner);

        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Call(() => more = coroutine.routine.MoveNext());
            if (!more)
            {
                Coroutines.Remove(coroutine);
                return;
            }

            // Only WaitForSeconds delays a coroutine; any other yielded value, including a nested
            // Coroutine, resumes on the next frame, where Unity waits for it to finish.
            coroutine.resumeAt = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
        }

        internal static void OnNetworkTick(Action tick, Action render, bool add)
        {
            if (add)
            {
                NetworkTick += tick;
                NetworkRender += render;
            }
            else
            {
                NetworkTick -= tick;
                NetworkRender -= render;
            }
        }
    }

    /// <summary>
    /// Instantiate: new component instances (constructors and field initialisers run), then the
    /// serialized state is copied; references into the original's hierarchy point to the copy.
    /// </summary>
    internal static class Cloner
    {
        public static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation)
            where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            foreach (var (from, to) in map.Where(p => p.Key is Component && p.Key is not Transform).ToArray())
            {
                CopyFields(from, to, map);
            }

            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
            }

            if (position.HasValue)
            {
                t.rotation = rotation.Value;
                t.position = position.Value;
            }

            if (copy.IsLive && !SceneManager.Loading) PlayerLoop.Activate(copy);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                map[component] = clone;
            }

            foreach (Transform child in source.transform)
            {
                CopyHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                           BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || !(type.Assembly == engine || IsSerialized(type, field))) continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        private static bool IsSerialized(Type type, FieldInfo field)
        {
            if (field.IsPublic || field.IsDefined(typeof(SerializeField))) return true;
            if (!field.Name.EndsWith(">k__BackingField")) return false;
            string property = field.Name.Substring(1, field.Name.IndexOf('>') - 1);
            return type.GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                              BindingFlags.DeclaredOnly)?.IsDefined(typeof(SerializeField)) == true;
        }

        internal static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case UnityEventBase unityEvent:
                    return unityEvent.Copy(target => Remap(target, map));
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
                // Values that are not engine objects, such as lists of numbers or serializable
                // class instances, are shared with the original here rather than deep-copied as
                // Unity's serialisation does.
                default:
                    return value;
            }
        }
    }
}
