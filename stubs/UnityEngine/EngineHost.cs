// Stand-in for the Unity engine (UnityEngine): the host side of the engine, used by the Player and the tests to build scenes, feed input and run frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Builds the named scene's objects; Awake/OnEnable wait until it returns.
        public static Action<string> SceneBuilder;

        public static bool QuitRequested { get; internal set; }

        public static Vector3 MousePosition
        {
            get { return Input.mousePosition; }
            set { Input.mousePosition = value; }
        }

        public static void Reset(string dataPath)
        {
            EngineLoop.Reset();
            EngineAssets.Reset();
            Input.Reset();
            QuitRequested = false;
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Reload();
        }

        public static void LoadScene(string name)
        {
            EngineLoop.LoadScene(name);
        }

        public static void Frame()
        {
            EngineLoop.Frame();
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return EngineLoop.SceneObjectsSnapshot();
        }

        public static void SetMouseButton(int button, bool down)
        {
            Input.SetMouseButton(button, down);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Input.SetKey(key, down);
        }

        public static void Point(GameObject target)
        {
            EngineLoop.pointerTarget = target;
        }

        // Takes the hierarchy out of the scene: no messages, not found, kept across scene loads.
        public static GameObject MakeAsset(GameObject root)
        {
            root.transformValue.Attach(null);
            root.isAsset = true;
            EngineLoop.KeepApart(root);
            return root;
        }

        public static void RegisterAssets(string keyOrLabel, params Object[] assets)
        {
            EngineAssets.Register(keyOrLabel, assets);
        }
    }
}
