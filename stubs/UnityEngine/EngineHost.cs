// The host side of the Unity stand-in: what Unity's player loop does, run by the host program and the tests. One Step()
// is one frame of FixedStep game seconds: input edges, Start, Update, coroutines, BeforeLateUpdate, LateUpdate, OnGUI,
// end-of-frame coroutines, Destroy, a pending LoadLevel. Scenes are builders the host registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FixedStep = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        public static event Action BeforeLateUpdate;
        public static event Action OnGUIPass;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static string loadedLevelName = "";
        internal static int loadedLevel;
        internal static float levelLoadTime;
        static string pendingLoad;
        static bool quitSent;
        internal static bool inFrame;
        internal static bool pastEndOfFrame;
        static double gameTime;
        static double realTime;

        public static void Step()
        {
            inFrame = true;
            pastEndOfFrame = false;
            realTime += FixedStep;
            gameTime += (double)FixedStep * Time.timeScale;
            // Every frame lasts exactly FixedStep, scaled by Time.timeScale. A Unity player
            // instead measures deltaTime from real elapsed time, so frame times vary there but
            // never here.
            Time.deltaTime = FixedStep * Time.timeScale;
            Time.unscaledDeltaTime = FixedStep;
            Time.time = (float)gameTime;
            Time.unscaledTime = (float)realTime;
            Time.frameCount++;
            Input.BeginFrame();
            // None of the passes below sends FixedUpdate, which Unity's player loop calls on its
            // own fixed timestep before Update. Code driven by Step gets only Start, Update and
            // LateUpdate, plus whatever the BeforeLateUpdate and OnGUIPass handlers do.
            RunStarts();
            SendToUpdating("Update");
            Coroutines.Run(false);
            if (BeforeLateUpdate != null) { BeforeLateUpdate(); }
            SendToUpdating("LateUpdate");
            if (OnGUIPass != null) { OnGUIPass(); }
            pastEndOfFrame = true;
            Coroutines.Run(true);
            RunDestroys();
            RunLoad();
            if (QuitRequested && !quitSent)
            {
                quitSent = true;
                Broadcast("OnApplicationQuit");
            }
            Input.EndFrame();
            gameObjects.RemoveAll(g => g.isDestroyed);
            components.RemoveAll(c => c.isDestroyed);
            inFrame = false;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) { Step(); }
        }

        // Steps until game time has advanced by the given seconds (real frame time while timeScale is 0).
        public static void RunSeconds(float seconds)
        {
            double advanced = 0;
            while (advanced < seconds - 1e-5 && !QuitRequested)
            {
                Step();
                advanced += Time.timeScale > 0f ? Time.deltaTime : Time.unscaledDeltaTime;
            }
        }

        // Destroys every object (OnDisable/OnDestroy run), forgets scenes, pending work, time and input.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parentTransform == null) { DestroyNow(go); }
            }
            foreach (ScriptableObject so in assets.ToArray()) { DestroyNow(so); }
            foreach (GameObject go in gameObjects) { go.isDestroyed = true; }
            foreach (Component c in components) { c.isDestroyed = true; }
            gameObjects.Clear();
            components.Clear();
            assets.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            sceneNames.Clear();
            sceneBuilders.Clear();
            loadedLevelName = "";
            loadedLevel = 0;
            levelLoadTime = 0f;
            pendingLoad = null;
            QuitRequested = false;
            quitSent = false;
            inFrame = false;
            pastEndOfFrame = false;
            gameTime = 0;
            realTime = 0;
            Time.Reset();
            Input.Clear();
            // Reseeding with 0 makes every run after Reset draw the same random sequence. A Unity
            // player starts from a seed that varies between launches.
            Random.InitState(0);
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!sceneBuilders.ContainsKey(name)) { sceneNames.Add(name); }
            sceneBuilders[name] = build;
        }

        internal static void RequestLoad(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered with EngineHost.RegisterScene");
                return;
            }
            pendingLoad = name;
        }

        public static void PressKey(KeyCode k) { Input.Press(k); }
        public static void ReleaseKey(KeyCode k) { Input.Release(k); }
        public static void TapKey(KeyCode k) { Input.Tap(k); }
        public static void PressMouseButton(int b) { Input.Press(KeyCode.Mouse0 + b); }
        public static void ReleaseMouseButton(int b) { Input.Release(KeyCode.Mouse0 + b); }
        public static void SetMousePosition(Vector3 p) { Input.mousePosition = p; }

        // Held until set again; "Mouse X", "Mouse Y" and "Mouse ScrollWheel" are deltas and last one frame.
        public static void SetAxis(string axis, float v) { Input.SetAxis(axis, v); }

        // SendMessage (DontRequireReceiver) to every active root and its children; a null arg calls parameterless methods.
        public static void Broadcast(string message, object arg = null)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && !go.isPrefab && go.transform.parentTransform == null && go.activeSelfFlag)
                {
                    go.BroadcastHere(message, arg != null, arg);
                }
            }
        }

        public static void SendToEnabled(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (Messages.Has(c.GetType(), message) && IsEnabled(c)) { Messages.Send(c, message); }
            }
        }

        public static GameObject MakePrefab(Type componentType) { return Placeholders.MakePrefab(componentType, new HashSet<Type>()); }

        public static T MakePrefab<T>() where T : Component { return MakePrefab(typeof(T)).GetComponent<T>(); }

        public static object MakeBlankAsset(Type assetType) { return Placeholders.BlankAsset(assetType, assetType.Name, new HashSet<Type>()); }

        // Turns a GameObject built by hand into a prefab: kept inactive, Instantiate makes active clones, LoadLevel keeps it.
        public static void MarkPrefab(GameObject go)
        {
            go.SetActive(false);
            go.isPrefab = true;
        }

        internal static bool IsEnabled(Component c)
        {
            if (c.isDestroyed || c.destroying || !c.go.activeInHierarchy) { return false; }
            Behaviour b = c as Behaviour;
            return b == null || b.enabledFlag;
        }

        // Brings a component's messages in line with its state: Awake once it is active, then OnEnable/OnDisable as its
        // enabled-and-active state changes; coroutines stop when its object goes inactive or it is destroyed.
        internal static void Refresh(Component c)
        {
            if (c.isDestroyed) { return; }
            bool active = !c.destroying && c.go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                pendingStart.Add(c);
                Messages.Send(c, "Awake");
                if (c.isDestroyed) { return; }
            }
            bool enable = IsEnabled(c);
            if (enable && !c.enableCalled)
            {
                c.enableCalled = true;
                Messages.Send(c, "OnEnable");
            }
            else if (!enable && c.enableCalled)
            {
                c.enableCalled = false;
                Messages.Send(c, "OnDisable");
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && (c.destroying || !c.go.activeInHierarchy)) { Coroutines.Stop(mb, r => true); }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) { Refresh(c); }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.go.activeSelfFlag) { RefreshTree(child.go); }
            }
        }

        // Start runs once, before the first Update, for each awake component that is enabled; ones started meanwhile too.
        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                Component[] waiting = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Component c in waiting)
                {
                    if (c.isDestroyed) { continue; }
                    if (!IsEnabled(c)) { pendingStart.Add(c); continue; }
                    c.started = true;
                    any = true;
                    Messages.Send(c, "Start");
                }
            }
        }

        static void SendToUpdating(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.started && Messages.Has(c.GetType(), message) && IsEnabled(c)) { Messages.Send(c, message); }
            }
        }

        internal static void ScheduleDestroy(Object obj, float due)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, due));
        }

        static void RunDestroys()
        {
            List<Object> due = new List<Object>();
            pendingDestroy.RemoveAll(p =>
            {
                if (p.Value > Time.time + 1e-5f) { return false; }
                due.Add(p.Key);
                return true;
            });
            foreach (Object obj in due) { DestroyNow(obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.isDestroyed) { return; }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                if (go.destroying) { return; }
                List<GameObject> tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree)
                {
                    g.destroying = true;
                    foreach (Component k in g.components) { k.destroying = true; }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component k in g.components.ToArray()) { Refresh(k); }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component k in g.components.ToArray())
                    {
                        if (k.awoken) { Messages.Send(k, "OnDestroy"); }
                    }
                }
                if (go.transform.parentTransform != null) { go.transform.parentTransform.RemoveChild(go.transform); }
                foreach (GameObject g in tree)
                {
                    foreach (Component k in g.components) { k.isDestroyed = true; }
                    g.isDestroyed = true;
                }
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead");
                    return;
                }
                if (c.destroying) { return; }
                c.destroying = true;
                Refresh(c);
                if (c.awoken) { Messages.Send(c, "OnDestroy"); }
                c.go.components.RemoveAll(k => ReferenceEquals(k, c));
                c.isDestroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Messages.Send(obj, "OnDisable");
                    Messages.Send(obj, "OnDestroy");
                    assets.RemoveAll(a => ReferenceEquals(a, obj));
                }
                obj.isDestroyed = true;
            }
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) { Collect(child.go, tree); }
        }

        // The loaded level replaces every root that is neither kept (DontDestroyOnLoad) nor a prefab.
        static void RunLoad()
        {
            if (pendingLoad == null) { return; }
            string name = pendingLoad;
            pendingLoad = null;
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parentTransform == null && !go.keepOnLoad && !go.isPrefab) { DestroyNow(go); }
            }
            loadedLevelName = name;
            loadedLevel = sceneNames.IndexOf(name);
            levelLoadTime = Time.time;
            sceneBuilders[name]();
            Broadcast("OnLevelWasLoaded", loadedLevel);
        }
    }
}
