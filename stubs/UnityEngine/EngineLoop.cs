// Stand-in for the Unity engine (UnityEngine): the player loop (messages, coroutines, destruction, scenes, pointer triggers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame of the game loop on each Frame call, in this order: Start for new scripts,
    /// then Update, then finishing async operations, then stepping ready coroutines, then
    /// LateUpdate, then the pointer trigger check, then deferred destroys, and then the clock moves
    /// forward. Scene objects and asset hierarchies sit in separate lists, and only the scene list
    /// takes part in frames. While buildDepth is above zero, Awake and OnEnable are held back, and
    /// EndBuild runs them. Frame sends no FixedUpdate, unlike Unity, which calls it on a fixed
    /// physics step.
    /// </summary>
    internal static class EngineLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<EngineAsyncOperation> pendingOperations = new List<EngineAsyncOperation>();
        internal static int frameCount;
        internal static double time;
        internal static float timeScale = 1f;
        internal static string activeSceneName = "";
        internal static int buildDepth;
        internal static GameObject pointerTarget;
        private static GameObject overlapTarget;
        private static Collider2D overlapTargetCollider;
        private static GameObject overlapCursor;
        private static Collider2D overlapCursorCollider;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static bool Building => buildDepth > 0;

        /// <summary>
        /// Every frame lasts a fixed 1/60 s times timeScale, unlike Unity, where deltaTime is the
        /// measured length of the frame. At timeScale 0.5 this gives about 0.00833 s per frame.
        /// </summary>
        internal static float DeltaTime => 1f / 60f * timeScale;

        internal static List<GameObject> SceneObjectsSnapshot()
        {
            List<GameObject> scene = new List<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (!go.destroyed && !go.IsAsset)
                {
                    scene.Add(go);
                }
            }
            return scene;
        }

        // An asset's hierarchy leaves the scene's list, which every frame walks.
        internal static void KeepApart(GameObject root)
        {
            List<GameObject> hierarchy = new List<GameObject>();
            Collect(root, hierarchy);
            HashSet<GameObject> members = new HashSet<GameObject>(hierarchy, ReferenceEqualityComparer.Instance);
            gameObjects.RemoveAll(members.Contains);
            assets.AddRange(hierarchy);
        }

        // Message methods are looked up on the script's own type first, then on its base classes (private ones too).
        private static MethodInfo FindMessage(Type type, string message, Type argumentType)
        {
            if (!messageCache.TryGetValue(type, out Dictionary<string, MethodInfo> methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                messageCache[type] = methods;
            }
            if (methods.TryGetValue(message, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = m.GetParameters();
                    if (m.Name == message && !m.IsGenericMethodDefinition && (parameters.Length == 0 || (argumentType != null && parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argumentType))))
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methods[message] = found;
            return found;
        }

        internal static void Send(MonoBehaviour behaviour, string message, object argument = null)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message, argument?.GetType());
            if (method == null)
            {
                return;
            }
            object result;
            try
            {
                result = method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return;
            }
            if (result is IEnumerator routine)
            {
                StartCoroutine(behaviour, routine);
            }
        }

        /// <summary>
        /// Exceptions go to the process's standard error stream, unlike Unity, which sends them to
        /// its console and log. As in Unity, the loop goes on after logging.
        /// </summary>
        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        internal static void AwakeAndEnable(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.enabledState && !behaviour.destroyed && behaviour.go.activeInHierarchy)
            {
                behaviour.enabledState = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enabledState)
            {
                behaviour.enabledState = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour behaviour)
        {
            if (!behaviour.enabled)
            {
                Disable(behaviour);
            }
            else if (behaviour.awoken && !Building && behaviour.go.activeInHierarchy && !behaviour.go.IsAsset)
            {
                AwakeAndEnable(behaviour);
            }
        }

        internal static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (wasActive == nowActive || go.IsAsset)
            {
                return;
            }
            if (nowActive)
            {
                if (!Building)
                {
                    Activate(go);
                }
            }
            else
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy || go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour behaviour && !c.destroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(behaviour);
                }
            }
            foreach (Transform child in go.transformValue.children.ToArray())
            {
                Activate(child.go);
            }
        }

        // OnDisable for enabled scripts under go; their coroutines end.
        private static void Deactivate(GameObject go)
        {
            // A collider switched off leaves the cursor's contact: switched on again, it enters anew
            if (ReferenceEquals(go, overlapTarget))
            {
                overlapTarget = null;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    StopCoroutines(behaviour);
                }
            }
            foreach (Transform child in go.transformValue.children.ToArray())
            {
                if (child.go.activeSelfValue)
                {
                    Deactivate(child.go);
                }
            }
        }

        // A scene build defers Awake/OnEnable; they then run in the order the objects were created.
        internal static void EndBuild()
        {
            buildDepth--;
            if (Building)
            {
                return;
            }
            foreach (GameObject go in SceneObjectsSnapshot())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour behaviour && !c.destroyed && go.activeInHierarchy)
                    {
                        AwakeAndEnable(behaviour);
                    }
                }
            }
        }

        /// <summary>
        /// The old scene's roots are destroyed and the new scene is built during this call, unlike
        /// Unity's LoadScene, which finishes only on the next frame.
        /// </summary>
        internal static void LoadScene(string name)
        {
            foreach (GameObject go in SceneObjectsSnapshot())
            {
                if (!go.destroyed && go.transformValue.parentValue == null && !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            activeSceneName = name;
            buildDepth++;
            try
            {
                EngineHost.SceneBuilder?.Invoke(name);
            }
            finally
            {
                EndBuild();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            owner.coroutines.Add(coroutine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void StopCoroutines(MonoBehaviour behaviour)
        {
            foreach (Coroutine coroutine in behaviour.coroutines)
            {
                coroutine.done = true;
            }
            behaviour.coroutines.Clear();
        }

        // Runs the coroutine until it yields something to wait for; nested enumerators run in place.
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                if (coroutine.stack.Count == 0)
                {
                    Finish(coroutine);
                    return;
                }
                IEnumerator top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.done)
                {
                    return;
                }
                if (!more)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitingFor = yielded;
                coroutine.waitFrame = frameCount;
                if (yielded is WaitForSeconds wait)
                {
                    coroutine.resumeTime = time + wait.seconds;
                }
                return;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutine.owner.coroutines.Remove(coroutine);
        }

        private static bool Ready(Coroutine coroutine)
        {
            if (frameCount <= coroutine.waitFrame)
            {
                return false;
            }
            switch (coroutine.waitingFor)
            {
                case WaitForSeconds _:
                    return time >= coroutine.resumeTime - 1e-9;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.done;
                // Any other yield resumes on the next frame in the same pass as yield null. This
                // includes WaitForEndOfFrame and WaitForFixedUpdate, which Unity resumes after
                // rendering and after FixedUpdate instead.
                default:
                    return true;
            }
        }

        internal static void Frame()
        {
            RunStarts();
            foreach (MonoBehaviour behaviour in RunningBehaviours())
            {
                if (Live(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }
            // Each operation completes on the first frame after the one it started in, unlike
            // Unity, where completion depends on the loading work.
            foreach (EngineAsyncOperation operation in pendingOperations.ToArray())
            {
                if (operation.startFrame < frameCount)
                {
                    operation.Complete();
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && !coroutine.owner.destroyed && Ready(coroutine))
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour behaviour in RunningBehaviours())
            {
                if (Live(behaviour))
                {
                    Send(behaviour, "LateUpdate");
                }
            }
            UpdatePointer();
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            gameObjects.RemoveAll(go => go.destroyed);
            time += DeltaTime;
            frameCount++;
            Input.EndFrame();
        }

        private static bool Live(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabledState && behaviour.started && !behaviour.go.IsAsset;
        }

        private static List<MonoBehaviour> RunningBehaviours()
        {
            List<MonoBehaviour> running = new List<MonoBehaviour>();
            foreach (GameObject go in gameObjects)
            {
                if (go.destroyed || go.IsAsset || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour behaviour && behaviour.enabledState)
                    {
                        running.Add(behaviour);
                    }
                }
            }
            return running;
        }

        // Start runs once, before the first Update; scripts made during Start get theirs in the same pass.
        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour behaviour in RunningBehaviours())
                {
                    if (!behaviour.started && behaviour.enabledState && !behaviour.destroyed)
                    {
                        behaviour.started = true;
                        any = true;
                        Send(behaviour, "Start");
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.IsAsset)
                {
                    Deactivate(go);
                }
                List<GameObject> all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject member in all)
                {
                    foreach (Component c in member.components.ToArray())
                    {
                        if (c is MonoBehaviour behaviour)
                        {
                            StopCoroutines(behaviour);
                            if (behaviour.awoken && !behaviour.destroyed)
                            {
                                Send(behaviour, "OnDestroy");
                            }
                        }
                    }
                }
                go.transformValue.Attach(null);
                foreach (GameObject member in all)
                {
                    member.destroyed = true;
                    foreach (Component c in member.components)
                    {
                        c.destroyed = true;
                    }
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    StopCoroutines(behaviour);
                    if (behaviour.awoken)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                }
                component.go.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transformValue.children)
            {
                Collect(child.go, all);
            }
        }

        // The pointed-at object and the cursor overlap while both are active with enabled 2D colliders.
        private static void UpdatePointer()
        {
            GameObject cursor = null;
            Collider2D cursorCollider = null;
            foreach (GameObject go in gameObjects)
            {
                if (go.CompareTag("Cursor") && !go.destroyed && go.activeInHierarchy && !go.IsAsset)
                {
                    cursorCollider = EnabledCollider2D(go);
                    if (cursorCollider != null)
                    {
                        cursor = go;
                        break;
                    }
                }
            }
            GameObject target = pointerTarget;
            Collider2D targetCollider = null;
            if (target && (object)cursor != null && target.activeInHierarchy && !target.IsAsset)
            {
                targetCollider = EnabledCollider2D(target);
            }
            if (targetCollider == null)
            {
                target = null;
                cursor = null;
                cursorCollider = null;
            }
            if (ReferenceEquals(target, overlapTarget) && ReferenceEquals(cursor, overlapCursor) && ReferenceEquals(targetCollider, overlapTargetCollider) && ReferenceEquals(cursorCollider, overlapCursorCollider))
            {
                return;
            }
            if ((object)overlapTarget != null)
            {
                SendTrigger(overlapTarget, "OnTriggerExit2D", overlapCursorCollider);
                SendTrigger(overlapCursor, "OnTriggerExit2D", overlapTargetCollider);
            }
            overlapTarget = target;
            overlapTargetCollider = targetCollider;
            overlapCursor = cursor;
            overlapCursorCollider = cursorCollider;
            if ((object)target != null)
            {
                SendTrigger(target, "OnTriggerEnter2D", cursorCollider);
                SendTrigger(cursor, "OnTriggerEnter2D", targetCollider);
            }
        }

        private static Collider2D EnabledCollider2D(GameObject go)
        {
            foreach (Component c in go.components)
            {
                if (c is Collider2D collider && collider.enabled && !c.destroyed)
                {
                    return collider;
                }
            }
            return null;
        }

        private static void SendTrigger(GameObject go, string message, Collider2D other)
        {
            if (!go)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour behaviour && !c.destroyed && behaviour.awoken)
                {
                    Send(behaviour, message, other);
                }
            }
        }

        internal static void ClearPointer()
        {
            pointerTarget = null;
            overlapTarget = null;
            overlapTargetCollider = null;
            overlapCursor = null;
            overlapCursorCollider = null;
        }

        internal static void Reset()
        {
            foreach (GameObject go in gameObjects.Concat(assets))
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            gameObjects.Clear();
            assets.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            pendingOperations.Clear();
            frameCount = 0;
            time = 0;
            timeScale = 1f;
            activeSceneName = "";
            buildDepth = 0;
            ClearPointer();
        }
    }
}
