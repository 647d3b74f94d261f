// Stand-in for UnityEngine.SceneManagement: the engine can't be had here. The host registers a
// builder for each scene; a load (deferred to the next frame) destroys the old scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        internal readonly List<GameObject> roots = new();

        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects() => roots.ToArray();

        /// <summary>Every object of the scene, depth first.</summary>
        internal IEnumerable<GameObject> All() => roots.ToArray().SelectMany(root => root.Hierarchy());
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> Builders = new();
        private static Scene _active;
        private static string _pending;

        /// <summary>True while a scene is being built: its objects get Awake once it is whole.</summary>
        internal static bool Loading { get; private set; }

        public static Scene GetActiveScene() => _active;

        /// <summary>Host-only: what the editor's scene file would hold.</summary>
        public static void RegisterScene(string name, Action build) => Builders[name] = build;

        public static void LoadScene(string sceneName) => _pending = sceneName;

        internal static void LoadPending()
        {
            if (_pending == null) return;
            string name = _pending;
            _pending = null;
            if (_active != null)
            {
                foreach (GameObject root in _active.roots.ToArray()) PlayerLoop.DestroyNow(root);
            }

            PlayerLoop.Reset();
            Physics.Reset();
            _active = new Scene { name = name };
            Loading = true;
            Builders[name]();
            Loading = false;
            Debug.Engine($"scene loaded: {name}");
            foreach (GameObject root in _active.roots.ToArray()) PlayerLoop.Activate(root);
        }
    }
}
