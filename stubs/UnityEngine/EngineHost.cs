// Stand-in for the Unity engine's player loop, and the host calls that a player or a device would make.
// EngineHost is not part of Unity: the host (example/) and the tests use it to register a builder for
// each scene (scenes are not written), run frames, click, and read the log. Each frame runs, for active
// and enabled behaviours only: Start (once, before the first Update), FixedUpdate, Update, Invoke calls
// that are due, coroutines, OnGUI, then coroutines waiting for the end of the frame. Time.deltaTime is a
// fixed step, so runs repeat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static List<GameObject> liveObjects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static HashSet<string> loadedScenes = new HashSet<string>();
        private static string buildingScene;
        private static List<MonoBehaviour> pendingAwake;
        private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string pendingGuiClick;
        internal static int frameCount;
        private static bool endOfFramePhase;

        /// <summary>Every line that Debug.Log and Debug.LogError wrote.</summary>
        public static List<string> Logs { get; } = new List<string>();

        internal class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        [ModuleInitializer]
        internal static void RegisterEncodings()
        {
            // Unity's Mono knows the code-page encodings (such as 936, which ResourcesManager asks for).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders[name] = build;
        }

        internal static bool BuildScene(string name)
        {
            Action build;
            if (!sceneBuilders.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered for it");
                return false;
            }
            loadedScenes.Add(name);
            string outer = buildingScene;
            List<MonoBehaviour> outerAwake = pendingAwake;
            buildingScene = name;
            pendingAwake = new List<MonoBehaviour>();
            try
            {
                build();
            }
            finally
            {
                List<MonoBehaviour> toAwake = pendingAwake;
                buildingScene = outer;
                pendingAwake = outerAwake;
                foreach (MonoBehaviour mb in toAwake) if (mb.gameObject.activeInHierarchy) Awake(mb);
            }
            return true;
        }

        internal static void UnloadScene(string name)
        {
            loadedScenes.Remove(name);
            foreach (GameObject go in liveObjects.ToList())
            {
                if (!go.destroyed && go.transform.parent == null && go.sceneName == name) Object.DestroyImmediate(go);
            }
        }

        internal static void Register(GameObject go)
        {
            go.sceneName = buildingScene;
            liveObjects.Add(go);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            if (pendingAwake != null)
            {
                if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb);
                return;
            }
            mb.awoken = true;
            Call(mb, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>()) Awake(mb);
        }

        /// <summary>
        /// OnDestroy runs here even for a behaviour whose Awake never ran, unlike Unity, which
        /// calls it only on objects that were active before.
        /// </summary>
        internal static void Destroyed(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
            Call(mb, "OnDestroy");
        }

        /// <summary>Calls a message method (Awake, Start, Update...) wherever it stands in the class tree.</summary>
        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(mb, null);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name), out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                c.done = true;
                return;
            }
            object wait = c.routine.Current;
            if (wait is IEnumerator nested) wait = StartCoroutine(c.owner, nested);
            c.wait = wait;
            c.waitFrame = frameCount;
            c.waitAtEnd = endOfFramePhase;
        }

        private static bool Ready(Coroutine c)
        {
            object w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFramePhase && !(c.waitAtEnd && c.waitFrame == frameCount);
            if (endOfFramePhase || c.waitFrame == frameCount) return false;
            if (w is Coroutine child) return child.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WWW www) return www.isDone;
            return true;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                // A coroutine ends here only when its owner is destroyed, unlike Unity, which also
                // stops it when the owner's GameObject is deactivated.
                if (c.owner == null) c.done = true;
                else if (Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            frameCount++;
            endOfFramePhase = false;
            Input.BeginFrame();
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame, before Update, unlike Unity, which runs it
            // zero or more times per frame on its own fixed step; LateUpdate is never called here,
            // unlike Unity.
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && mb.isActiveAndEnabled) Call(mb, message);
            }
            foreach (PendingInvoke p in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(p);
                if (p.owner != null) Call(p.owner, p.method);
            }
            StepCoroutines();
            GUI.drawn.Clear();
            foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "OnGUI");
            pendingGuiClick = null;
            endOfFramePhase = true;
            StepCoroutines();
            endOfFramePhase = false;
            Time.time += Time.deltaTime;
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds or the real-time limit passes; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Forgets the world: every object, scene, coroutine, pending call, saved pref and input.</summary>
        public static void Reset()
        {
            foreach (GameObject go in liveObjects.ToList()) if (!go.destroyed && go.transform.parent == null) Object.DestroyImmediate(go);
            liveObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            loadedScenes.Clear();
            PlayerPrefs.DeleteAll();
            Input.Clear();
            Logs.Clear();
            pendingGuiClick = null;
            Time.time = 0;
        }

        /// <summary>A pointer click on that object: its click handlers and its Button's listeners run.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (EventSystems.IPointerClickHandler h in go.GetComponents<EventSystems.IPointerClickHandler>())
            {
                h.OnPointerClick(new EventSystems.PointerEventData());
            }
            UI.Button button = go.GetComponent<UI.Button>();
            if (button != null) button.onClick.Invoke();
            return true;
        }

        /// <summary>In the next frame's OnGUI, GUI.Button with that caption returns true.</summary>
        public static void ClickGUIButton(string caption)
        {
            pendingGuiClick = caption;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int waitFrame;
        internal bool waitAtEnd;
        internal bool done;
    }

    public sealed class WaitForEndOfFrame { }

    public class AsyncOperation
    {
        /// <summary>
        /// Operations here are complete as soon as they are made, so progress is 1 at once, unlike
        /// Unity, where they finish on later frames.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class Time
    {
        /// <summary>
        /// Counts from when this class's static fields are initialised, at the latest its first
        /// use, not from player startup as in Unity.
        /// </summary>
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime { get { return 0.02f; } }

        public static float time { get; internal set; }

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Write("[Error] " + message);
        }

        private static void Write(string line)
        {
            lock (EngineHost.Logs) EngineHost.Logs.Add(line);
            Console.WriteLine(line);
        }
    }
}
