// Stand-in for UnityEngine's Debug, Application, Resources, TextAsset, PlayerPrefs, LayerMask,
// Shader and the script attributes: the engine can't be had here. Logs go to one text writer;
// what a player would see or hear happen is one "[engine] ..." line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Host-only: where the console goes.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static void Log(object message) => Output.WriteLine(message);

        public static void LogWarning(object message) => Output.WriteLine("[warning] " + message);

        public static void LogException(Exception exception) =>
            Output.WriteLine($"[exception] {exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}");

        internal static void Engine(string message) => Output.WriteLine("[engine] " + message);
    }

    public static class Application
    {
        /// <summary>Set by the host when it runs as the editor would.</summary>
        public static bool isEditor { get; set; }

        /// <summary>Host-only: true once the game asked to quit.</summary>
        public static bool HasQuit { get; set; }

        /// <summary>
        /// This stub logs the call and sets HasQuit even when isEditor is true, unlike Unity, which
        /// ignores Application.Quit in the editor.
        /// </summary>
        public static void Quit()
        {
            Debug.Engine("Application.Quit");
            HasQuit = true;
        }

        /// <summary>
        /// In this stub the URL is only logged, while Unity opens it in the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Engine($"Application.OpenURL {url}");
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Reads Assets/Resources/PATH.txt under the current directory.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine("Assets", "Resources", path + ".txt");
            // Only TextAsset loads in this stub, and only from a .txt file; any other type gives
            // null, unlike Unity, which loads assets of other types too.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, float> _values;

        private static string FilePath =>
            Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } config
                ? config
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config"),
                "unity3d", "Arena", "prefs");

        private static Dictionary<string, float> Values => _values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))
            : new Dictionary<string, float>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static float GetFloat(string key) => Values.TryGetValue(key, out float value) ? value : 0f;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Values.Select(p => $"{p.Key}={p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
        }

        /// <summary>Host-only: forget what was read, so the next read comes from the file again.</summary>
        public static void Reload() => _values = null;
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new()
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };

        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;

        /// <summary>Host-only: a layer of the project's settings.</summary>
        public static void DeclareLayer(int layer, string layerName) => Layers[layerName] = layer;
    }

    public static class Shader
    {
        internal static readonly List<string> Names = new();

        public static int PropertyToID(string name)
        {
            if (!Names.Contains(name)) Names.Add(name);
            return Names.IndexOf(name);
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(params Type[] types) => Types = types;

        public Type[] Types { get; }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// This stub drops min and max, unlike Unity, whose RangeAttribute keeps them in its min
        /// and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }

        public int order { get; set; }
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine
{
    /// <summary>Host-only: what the editor's inspector does to a prefab or scene object.</summary>
    public static class Inspector
    {
        /// <summary>Sets a serialized field (or the backing field of a serialized property).</summary>
        public static T Set<T>(this T target, string field, object value) where T : class
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo info = type.GetField(field, Flags) ?? type.GetField($"<{field}>k__BackingField", Flags);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
    }
}
