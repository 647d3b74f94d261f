using System.IO;
using System.Linq;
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

        public static string Run(string scene, string script, bool editor = false)
        {
            var output = new StringWriter();
            Debug.Output = output;
            Directory.SetCurrentDirectory(Root);
            Arena.Program.Run(scene, new StringReader(script), editor);
            return output.ToString();
        }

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
