// The scripted XR device: stands in for the headset and its two controllers, which can't be had
// here. It reads one command a line and drives the frame loop; see README for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Fusion;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.SceneManagement;

namespace UnityEngine.XR
{
    public class ScriptedXrDevice
    {
        private static readonly Dictionary<string, string> Paths = new()
        {
            ["head"] = null, ["left"] = "Camera Offset/LeftController", ["right"] = "Camera Offset/RightController"
        };

        private readonly Func<string, InputAction> _findAction;
        private readonly Dictionary<string, (Vector3 position, Vector3 euler)> _poses = new()
        {
            ["head"] = (new Vector3(0, 1.7f, 0), Vector3.zero),
            ["left"] = (new Vector3(-0.2f, 1.3f, 0.3f), Vector3.zero),
            ["right"] = (new Vector3(0.2f, 1.3f, 0.3f), Vector3.zero)
        };
        private readonly Dictionary<string, (Vector3 from, Vector3 to, float start, float seconds)> _moves = new();

        /// <summary>findAction: the action of the loaded scene's action asset by its name.</summary>
        public ScriptedXrDevice(Func<string, InputAction> findAction)
        {
            _findAction = findAction;
        }

        /// <summary>Runs the script to its end (or until the game quits).</summary>
        public void Run(TextReader script)
        {
            PlayerLoop.BeforeFrame += Apply;
            try
            {
                RunLines(script);
            }
            finally
            {
                PlayerLoop.BeforeFrame -= Apply;
            }
        }

        private void RunLines(TextReader script)
        {
            for (string line; !Application.HasQuit && (line = script.ReadLine()) != null;)
            {
                string[] words = Regex.Replace(line, @"(^|\s)#.*", "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    Execute(words);
                }
                catch (Exception e) when (e is FormatException or IndexOutOfRangeException or NullReferenceException)
                {
                    Debug.Log($"[device] cannot run '{line.Trim()}': {e.Message}");
                }
            }
        }

        private static float F(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private void Execute(string[] w)
        {
            switch (w[0])
            {
                case "head" or "left" or "right":
                    var position = new Vector3(F(w[1]), F(w[2]), F(w[3]));
                    Vector3 euler = w.Length >= 7 && w[4] != "over" ? new Vector3(F(w[4]), F(w[5]), F(w[6])) : _poses[w[0]].euler;
                    int over = Array.IndexOf(w, "over");
                    if (over > 0) _moves[w[0]] = (_poses[w[0]].position, position, Time.time, F(w[over + 1]));
                    else _moves.Remove(w[0]);
                    _poses[w[0]] = (over > 0 ? _poses[w[0]].position : position, euler);
                    break;
                case "press":
                    _findAction(w[1]).SetValue(new Vector2(w.Length > 2 ? F(w[2]) : 1f, w.Length > 3 ? F(w[3]) : 0f));
                    break;
                case "release":
                    _findAction(w[1]).SetValue(Vector2.zero);
                    break;
                case "wait":
                    PlayerLoop.Run(F(w[1]));
                    break;
                case "join":
                    Object.FindObjectOfType<NetworkRunner>().AddRemotePlayer();
                    break;
                case "print":
                    Print(w[1], w.Length > 2 ? w[2] : null);
                    break;
                default:
                    Debug.Log($"[device] unknown command: {w[0]}");
                    break;
            }
        }

        /// <summary>At each frame's start: moves in progress advance and the rig takes the poses.</summary>
        private void Apply()
        {
            foreach (var (part, move) in _moves.ToArray())
            {
                float t = move.seconds <= 0 ? 1 : Mathf.Clamp01((Time.time - move.start) / move.seconds);
                _poses[part] = (Vector3.Lerp(move.from, move.to, t), _poses[part].euler);
                if (t >= 1) _moves.Remove(part);
            }

            Transform head = Object.FindObjectOfType<TrackedPoseDriver>()?.transform;
            if (head == null) return;
            Transform rig = head.root;
            foreach (var (part, path) in Paths)
            {
                Transform target = path == null ? head : rig.Find(path);
                if (target == null) continue;
                target.position = rig.TransformPoint(_poses[part].position);
                target.rotation = rig.rotation * Quaternion.Euler(_poses[part].euler);
            }
        }

        /// <summary>The N-th (from 1) active object of that name: its pose, or one member's value.</summary>
        private static void Print(string target, string member)
        {
            string[] parts = target.Split('#');
            int index = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            GameObject go = SceneManager.GetActiveScene().All().Where(o => o.activeInHierarchy && o.name == parts[0]).Skip(index - 1).FirstOrDefault();
            string label = $"{parts[0]}#{index}";
            if (go == null)
            {
                Debug.Log($"[print] {label}: not found");
                return;
            }

            if (member == null)
            {
                Debug.Log($"[print] {label}: position {go.transform.position} rotation {go.transform.eulerAngles}");
                return;
            }

            string[] path = member.Split('.');
            object value = go.components.FirstOrDefault(c => IsNamed(c.GetType(), path[0]));
            foreach (string name in path.Skip(1))
            {
                if (value == null) break;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
                Type type = value.GetType();
                PropertyInfo property = null;
                FieldInfo field = null;
                for (Type t = type; t != null && property == null && field == null; t = t.BaseType)
                {
                    property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                    field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                }

                value = property != null ? property.GetValue(value) : field?.GetValue(value);
            }

            Debug.Log($"[print] {label} {member} = {Format(value)}");
        }

        private static bool IsNamed(Type type, string name) => type != null && (type.Name == name || IsNamed(type.BaseType, name));

        private static string Format(object value) => value switch
        {
            null => "null",
            float f => f.ToString("0.###", CultureInfo.InvariantCulture),
            Object o and not Material => o ? o.name : "null",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }
}
