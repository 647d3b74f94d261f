// The start: dotnet run --project examples/Arena -- SCENE [SCRIPT] [--editor]
// SCENE is SinglePlayer or Duel; SCRIPT a device script (standard input when left out).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Arena
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] plain = args.Where(a => a != "--editor").ToArray();
            if (plain.Length == 0 || !Scenes.Names.Contains(plain[0]))
            {
                Console.Error.WriteLine("usage: Arena SinglePlayer|Duel [SCRIPT] [--editor]");
                return 2;
            }

            using TextReader script = plain.Length > 1 ? File.OpenText(plain[1]) : Console.In;
            Run(plain[0], script, args.Contains("--editor"));
            return 0;
        }

        /// <summary>Loads the scene, then lets the scripted headset play it to the script's end.</summary>
        public static void Run(string scene, TextReader script, bool editor = false)
        {
            Start(scene, editor);
            Continue(script);
        }

        private static ScriptedXrDevice _device;

        public static void Start(string scene, bool editor = false)
        {
            _device = new ScriptedXrDevice(name => Scenes.Actions[name]);
            Application.isEditor = editor;
            Application.HasQuit = false;
            UnityEngine.Random.InitState(0);
            Scenes.Register();
            SceneManager.LoadScene(scene);
            PlayerLoop.RunFrame();
        }

        /// <summary>Runs more of a script, with the same headset as the start.</summary>
        public static void Continue(TextReader script) => _device.Run(script);
    }
}
