// The host's part: in Unity the engine loads a scene, runs its frames and draws it. Here this
// console program builds the scenes (Scenes.cs), runs 1/30 s frames from the steps read on standard
// input and prints after each step one status line of what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public const float FrameTime = 1.0f / 30.0f;

        public static int Main(string[] args)
        {
            Scenes.Register();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : "Menu");
            Console.WriteLine(Status());
            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    Step(line);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
                {
                    Console.WriteLine("step '" + line + "' failed: " + e.Message);
                    continue;
                }
                Console.WriteLine(Status());
            }
            if (Application.QuitRequested)
            {
                Console.WriteLine("Application.Quit");
            }
            return 0;
        }

        /// <summary>Runs one step: wait, hold, press, click, button, slider or call.</summary>
        public static void Step(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "wait":
                    Run(Seconds(words[1]));
                    break;
                case "hold":
                    Input.SetKey(Key(words[1]), true);
                    Run(Seconds(words[2]));
                    Input.SetKey(Key(words[1]), false);
                    Run(1);
                    break;
                case "press":
                    Input.SetKey(Key(words[1]), true);
                    Run(1);
                    Input.SetKey(Key(words[1]), false);
                    Run(1);
                    break;
                case "click":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0.0f);
                    Input.SetKey(KeyCode.Mouse0, true);
                    Run(1);
                    Input.SetKey(KeyCode.Mouse0, false);
                    Run(1);
                    break;
                case "button":
                    Find(words[1]).GetComponent<Button>().onClick.Invoke();
                    Run(1);
                    break;
                case "slider":
                    Find(words[1]).GetComponent<Slider>().value = Number(words[2]);
                    Run(1);
                    break;
                case "call":
                    Call(Find(words[1]), words[2]);
                    Run(1);
                    break;
                default:
                    throw new ArgumentException("unknown step " + words[0]);
            }
        }

        /// <summary>Runs frames until the count is reached or the application quits.</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Application.QuitRequested; i++)
            {
                PlayerLoop.RunFrame(FrameTime);
            }
        }

        private static int Seconds(string text)
        {
            return Math.Max(1, (int)Math.Round(Number(text) / FrameTime));
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static KeyCode Key(string name)
        {
            return Enum.Parse<KeyCode>(name, true);
        }

        /// <summary>The active object of that name.</summary>
        public static GameObject Find(string name)
        {
            return PlayerLoop.ActiveObjects().FirstOrDefault(x => x.name == name)
                ?? throw new ArgumentException("no active object named " + name);
        }

        /// <summary>Runs an [EditorButton] method of one of the object's scripts, as the inspector does.</summary>
        public static void Call(GameObject target, string methodName)
        {
            foreach (var component in target.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.GetCustomAttribute<EditorButtonAttribute>() != null)
                {
                    method.Invoke(component, null);
                    return;
                }
            }
            throw new ArgumentException(target.name + " has no button " + methodName);
        }

        /// <summary>
        /// Time, scene, each active UI element (alpha, fill, text, slider value) and each shown mesh
        /// with its vertex count; copies are folded as name×N.
        /// </summary>
        public static string Status()
        {
            var ui = new List<string>();
            var meshes = new List<string>();
            foreach (var gameObject in PlayerLoop.ActiveObjects())
            {
                var parts = new List<string>();
                var group = gameObject.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    parts.Add("alpha " + group.alpha.ToString("0.00", CultureInfo.InvariantCulture));
                }
                var image = gameObject.GetComponent<Image>();
                if (image != null)
                {
                    parts.Add("fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                }
                var text = gameObject.GetComponent<Text>();
                if (text != null)
                {
                    parts.Add("\"" + text.text.TrimEnd('\n').Replace("\n", " / ") + "\"");
                }
                var slider = gameObject.GetComponent<Slider>();
                if (slider != null)
                {
                    parts.Add("value " + slider.value.ToString(CultureInfo.InvariantCulture));
                }
                if (parts.Count > 0)
                {
                    ui.Add(gameObject.name + " " + string.Join(" ", parts));
                }
                else if (gameObject.GetComponent<Button>() != null)
                {
                    ui.Add(gameObject.name);
                }
                var renderer = gameObject.GetComponent<MeshRenderer>();
                var filter = gameObject.GetComponent<MeshFilter>();
                if (renderer != null && renderer.enabled && filter != null && filter.sharedMesh != null)
                {
                    meshes.Add(gameObject.name + " " + filter.sharedMesh.vertexCount + "v");
                }
            }
            string time = Time.time.ToString("0.00", CultureInfo.InvariantCulture);
            return "[" + time + "s " + SceneManager.GetActiveScene().name + "] " + Fold(ui) + " | meshes: " + Fold(meshes);
        }

        private static string Fold(List<string> items)
        {
            return string.Join(", ", items.GroupBy(x => x).Select(g => g.Count() > 1 ? g.Key + "×" + g.Count() : g.Key));
        }
    }
}
