// Stand-in for the Unity engine (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): scene and asset loading by key.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // An operation that completes on a later frame (or at once through WaitForCompletion).
    internal sealed class EngineAsyncOperation
    {
        internal readonly int startFrame = EngineLoop.frameCount;
        internal readonly string debugName;
        private readonly Action onComplete;
        internal bool isDone;
        internal object result;
        internal AsyncOperationStatus status;

        internal EngineAsyncOperation(string debugName, Action onComplete)
        {
            this.debugName = debugName;
            this.onComplete = onComplete;
            EngineLoop.pendingOperations.Add(this);
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            EngineLoop.pendingOperations.Remove(this);
            isDone = true;
            status = AsyncOperationStatus.Succeeded;
            try
            {
                onComplete?.Invoke();
            }
            catch (Exception e)
            {
                status = AsyncOperationStatus.Failed;
                EngineLoop.LogException(e);
            }
        }
    }

    // Assets the Player registered by key or label; a key with nothing registered gives a blank asset named after it.
    internal static class EngineAssets
    {
        internal static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>();
        private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        internal static void Register(string keyOrLabel, Object[] assets)
        {
            if (!registered.TryGetValue(keyOrLabel, out List<Object> list))
            {
                list = new List<Object>();
                registered[keyOrLabel] = list;
            }
            list.AddRange(assets);
        }

        internal static Object Load(string key, Type type)
        {
            if (registered.TryGetValue(key, out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    if (type.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            string placeholderKey = type.FullName + ":" + key;
            if (!placeholders.TryGetValue(placeholderKey, out Object placeholder) || !placeholder)
            {
                if (type == typeof(GameObject))
                {
                    placeholder = EngineHost.MakeAsset(new GameObject(key));
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    placeholder = ScriptableObject.CreateInstance(type);
                }
                else
                {
                    placeholder = (Object)EngineSerialization.CreateBlank(type);
                }
                placeholder.name = key;
                placeholders[placeholderKey] = placeholder;
            }
            return placeholder;
        }

        internal static List<T> LoadAll<T>(string keyOrLabel)
        {
            List<T> found = new List<T>();
            if (registered.TryGetValue(keyOrLabel, out List<Object> list))
            {
                foreach (Object asset in list)
                {
                    if (asset is T match)
                    {
                        found.Add(match);
                    }
                }
            }
            return found;
        }

        internal static void Reset()
        {
            foreach (List<Object> list in registered.Values)
            {
                foreach (Object asset in list)
                {
                    asset.destroyed = true;
                }
            }
            foreach (Object asset in placeholders.Values)
            {
                asset.destroyed = true;
            }
            registered.Clear();
            placeholders.Clear();
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The scene loads when the handle completes, or later through SceneInstance.ActivateAsync.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            // loadMode and priority are ignored by this stub, so Single and Additive take the same
            // path through EngineLoop.LoadScene, while in Unity Additive keeps the open scenes
            // loaded.
            SceneInstance scene = new SceneInstance(key.ToString());
            EngineAsyncOperation operation = new EngineAsyncOperation("Scene(" + key + ")", () =>
            {
                if (activateOnLoad)
                {
                    scene.Activate();
                }
            });
            operation.result = scene;
            return new AsyncOperationHandle<SceneInstance>(operation);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            EngineAsyncOperation operation = new EngineAsyncOperation(key.ToString(), null);
            // The asset is looked up when the call is made, and the handle succeeds even for a key
            // nobody registered. In Addressables an unknown key makes the operation fail with an
            // InvalidKeyException.
            operation.result = EngineAssets.Load(key.ToString(), typeof(TObject));
            return new AsyncOperationHandle<TObject>(operation);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            // In this stub a key with nothing registered gives an empty list and a handle that
            // succeeds, whereas Addressables fails the operation with an InvalidKeyException.
            List<TObject> assets = EngineAssets.LoadAll<TObject>(key.ToString());
            EngineAsyncOperation operation = new EngineAsyncOperation(key.ToString(), () =>
            {
                foreach (TObject asset in assets)
                {
                    callback?.Invoke(asset);
                }
            });
            operation.result = assets;
            return new AsyncOperationHandle<IList<TObject>>(operation);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2
    }

    // Yielded in a coroutine, it waits until the operation is done.
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly EngineAsyncOperation operation;

        internal AsyncOperationHandle(EngineAsyncOperation operation)
        {
            this.operation = operation;
        }

        public AsyncOperationStatus Status => operation == null ? AsyncOperationStatus.None : operation.status;

        public TObject Result => operation != null && operation.isDone ? (TObject)operation.result : default;

        public string DebugName => operation?.debugName;

        public bool IsDone => operation != null && operation.isDone;

        public TObject WaitForCompletion()
        {
            operation.Complete();
            return Result;
        }

        public object Current => null;

        public bool MoveNext()
        {
            return operation != null && !operation.isDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        private readonly SceneLoad load;

        internal SceneInstance(string sceneName)
        {
            load = new SceneLoad { sceneName = sceneName };
        }

        internal void Activate()
        {
            load.activated = true;
            EngineLoop.LoadScene(load.sceneName);
        }

        // Loads the scene on a later frame, unless it is loaded already.
        public AsyncOperation ActivateAsync()
        {
            AsyncOperation activation = new AsyncOperation();
            if (load.activated)
            {
                activation.isDone = true;
                return activation;
            }
            load.activated = true;
            SceneLoad pending = load;
            new EngineAsyncOperation("Activate(" + load.sceneName + ")", () =>
            {
                activation.isDone = true;
                EngineLoop.LoadScene(pending.sceneName);
            });
            return activation;
        }

        private sealed class SceneLoad
        {
            internal string sceneName;
            internal bool activated;
        }
    }
}
