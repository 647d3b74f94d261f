using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Runs an Arena scene from the start with a device script and reads what it printed.</summary>
    public static class Play
    {
        public static readonly string Root = FindRoot();

        private static StringWriter _output;

        public static string Run(string scene, string script, bool editor = false, string folder = null)
        {
            Start(scene, editor, folder);
            return Continue(script);
        }

        /// <summary>Loads the scene in that folder (the project's root when left out).</summary>
        public static void Start(string scene, bool editor = false, string folder = null)
        {
            Debug.Output = _output = new StringWriter();
            // Each start has no saved settings, in a folder of the tests' own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "arena-tests-" + Guid.NewGuid()));
            PlayerPrefs.Reload();
            Directory.SetCurrentDirectory(folder ?? Root);
            Arena.Program.Start(scene, editor);
        }

        /// <summary>Runs more of the device script; returns all that was printed since the start.</summary>
        public static string Continue(string script)
        {
            Arena.Program.Continue(new StringReader(script));
            Directory.SetCurrentDirectory(Root);
            // An exception in a message is logged and the frame goes on, as in Unity: a test fails on it.
            Assert.DoesNotContain("[exception]", _output.ToString());
            return _output.ToString();
        }

        private static readonly Dictionary<string, float[]> Shapes = new()
        {
            ["Dark"] = new[] { 0, 0, 0.1f, -0.2f, 0.2f, 0 },
            ["Light"] = new[] { 0, 0, 0.2f, 0, 0, -0.2f, 0.2f, -0.2f },
            ["Gravity"] = new[] { 0, 0, 0.2f, 0, 0.2f, -0.2f, 0, -0.2f, 0, 0 },
            ["Phantom"] = new[] { 0, 0, 0.2f, 0, 0.1f, 0.2f, 0, 0 },
            ["Strong"] = new[] { 0, 0, 0.05f, -0.2f, 0.1f, 0, 0.15f, -0.2f, 0.2f, 0 },
            ["Defensive"] = new[] { 0, 0, 0, -0.2f, 0.15f, -0.2f },
            ["U"] = new[] { 0, 0, 0, -0.2f, 0.2f, -0.2f, 0.2f, 0 }
        };

        /// <summary>The device moves that draw these runes one after another with that hand's trigger.</summary>
        public static string Draw(string hand, params string[] runes) => string.Concat(runes.Select(rune =>
        {
            float[] p = Shapes[rune];
            string Move(int i, string over) => FormattableString.Invariant($"{hand} {0.1f + p[i]} {1.5f + p[i + 1]} 0.4{over}\n");
            var script = new StringBuilder(Move(0, "") + $"wait 0.1\npress {hand}/trigger\nwait 0.1\n");
            for (int i = 2; i < p.Length; i += 2) script.Append(Move(i, " over 0.3")).Append("wait 0.3\n");
            return script.Append($"wait 0.05\nrelease {hand}/trigger\nwait 0.2\n").ToString();
        }));

        /// <summary>The values that `print NAME MEMBER` lines printed for that NAME[#N] and member, in order.</summary>
        public static string[] Values(string output, string target, string member) =>
            Regex.Matches(output, $@"^\[print\] {Regex.Escape(target)}(#1)? {Regex.Escape(member)} = (.*)$", RegexOptions.Multiline)
                .Select(m => m.Groups[2].Value.TrimEnd('\r')).ToArray();

        /// <summary>The positions that `print NAME` lines printed for it, in order.</summary>
        public static Vector3[] Positions(string output, string target) =>
            Regex.Matches(output, $@"^\[print\] {Regex.Escape(target)}(#1)?: position \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline)
                .Select(m => new Vector3(F(m.Groups[2].Value), F(m.Groups[3].Value), F(m.Groups[4].Value))).ToArray();

        public static bool Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f) =>
            Vector3.Distance(expected, actual) <= tolerance;

        private static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        private static string FindRoot()
        {
            string dir = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
