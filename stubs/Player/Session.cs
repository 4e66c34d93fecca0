// Stand-in for the Unity player: the typed commands that drive a running game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace Player
{
    public class Session
    {
        public const string FirstScene = "bootstrap";
        const int FramesPerSecond = 60;

        public bool Quit { get; private set; }
        GameObject pointed;

        public Session(string dataPath, string scene)
        {
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            EngineHost.SceneBuilder = SceneBuilders.Build;
            EngineHost.LoadScene(scene);
            EngineHost.Frame();
        }

        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();

            switch (command)
            {
                case "frames": Frames(int.Parse(argument)); break;
                case "wait": Frames((int)Math.Ceiling(float.Parse(argument, CultureInfo.InvariantCulture) * FramesPerSecond)); break;
                case "point": Point(argument); break;
                case "move": EngineHost.MousePosition = new Vector3(float.Parse(argument.Split(' ')[0], CultureInfo.InvariantCulture), float.Parse(argument.Split(' ')[1], CultureInfo.InvariantCulture), 0f); Frames(1); break;
                case "click": Click(0); break;
                case "rclick": Click(1); break;
                case "down": EngineHost.SetMouseButton(0, true); Frames(1); break;
                case "up": EngineHost.SetMouseButton(0, false); Frames(1); break;
                case "key": EngineHost.SetKey(ParseKey(argument), true); Frames(2); EngineHost.SetKey(ParseKey(argument), false); Frames(1); break;
                case "hold": EngineHost.SetKey(ParseKey(argument), true); Frames(1); break;
                case "release": EngineHost.SetKey(ParseKey(argument), false); Frames(1); break;
                case "button": Button(argument); break;
                case "type": Type(argument); break;
                case "show": Show(argument); Frames(1); break;
                case "quit": Quit = true; break;
                default: Console.WriteLine($"Unknown command: {command}"); Frames(1); break;
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < Math.Max(1, count) && !Quit; i++)
            {
                EngineHost.Frame();
                if (EngineHost.QuitRequested)
                {
                    Console.WriteLine("Application quit");
                    Quit = true;
                }
            }
        }

        void Click(int button)
        {
            EngineHost.SetMouseButton(button, true);
            Frames(2);
            EngineHost.SetMouseButton(button, false);
            Frames(2);
        }

        void Button(string action)
        {
            var player = Rewired.ReInput.players.GetPlayer(0);
            player.SetButton(action, true);
            Frames(2);
            player.SetButton(action, false);
            Frames(2);
        }

        void Point(string target)
        {
            string name = target;
            int index = 1;
            int hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out index))
            {
                name = target.Substring(0, hash);
            }
            pointed = EngineHost.SceneObjects().Where(o => o.activeInHierarchy && o.name == name).Skip(index - 1).FirstOrDefault();
            if (pointed == null)
            {
                Console.WriteLine($"No active object named {target}");
            }
            EngineHost.Point(pointed);
            Frames(1);
        }

        void Type(string text)
        {
            var field = pointed == null ? null : pointed.GetComponentInChildren<TMP_InputField>();
            if (field == null)
            {
                Console.WriteLine("Not pointing at an input field");
            }
            else
            {
                field.text = text;
                field.onEndEdit.Invoke();
            }
            Frames(1);
        }

        static KeyCode ParseKey(string key)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
        }

        void Show(string name)
        {
            var output = new StringBuilder();
            IEnumerable<GameObject> roots = string.IsNullOrEmpty(name)
                ? EngineHost.SceneObjects().Where(o => o.transform.parent == null)
                : EngineHost.SceneObjects().Where(o => o.name == name);
            foreach (GameObject root in roots.Where(o => o.activeInHierarchy))
            {
                Describe(root.transform, 0, output);
            }
            Console.Write(output.ToString());
        }

        static void Describe(Transform transform, int depth, StringBuilder output)
        {
            output.Append(' ', depth * 2).Append(transform.gameObject.name);
            var text = transform.GetComponent<TMP_Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                output.Append(": ").Append(text.text.Replace("\n", " / "));
            }
            var input = transform.GetComponent<TMP_InputField>();
            if (input != null)
            {
                output.Append(" [").Append(input.text).Append(']');
            }
            foreach (AudioSource source in transform.GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f && !s.loop && s.clip != null))
            {
                output.Append(" (playing ").Append(source.clip.name).Append(')');
            }
            output.AppendLine();
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Describe(child, depth + 1, output);
                }
            }
        }
    }
}
