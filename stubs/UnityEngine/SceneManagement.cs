// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are made by builders that the host
// registers in SceneManager.sceneBuilders (build index -> method that creates the scene's root objects).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int nextHandle;
        internal readonly int handle = ++nextHandle;
        internal readonly int buildIndex;
        internal readonly string name;
        internal bool loaded = true;
        internal SceneData(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
        internal Scene Handle { get { return new Scene { data = this }; } }
    }

    public struct Scene
    {
        internal SceneData data;
        public int handle { get { return data != null ? data.handle : 0; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public string name { get { return data != null ? data.name : null; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.objects)
                if (!go.destroyed && (go.transform.parent == null || go.transform.root.gameObject.inert) && go.sceneData == data && data != null) roots.Add(go);
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).data == data; }
        public override int GetHashCode() { return handle; }
    }

    /// <summary>
    /// Loads go through a queue that EngineLoop.Tick works on: a load made in one frame happens at the
    /// start of the next; an async load held by allowSceneActivation = false stays at progress 0.9 and
    /// holds back the operations queued after it, as in Unity. Single mode destroys the loaded scenes'
    /// objects (not DontDestroyOnLoad ones) and makes the new scene active; Additive keeps them. The
    /// builder's objects get Awake/OnEnable after it returns (placeholders filled first), Start next frame.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>Build index -> method creating that scene's root objects; an index with no builder loads an empty scene.</summary>
        public static Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        /// <summary>Build index -> scene name (for Scene.name and LoadScene(string)); "Scene{index}" when absent.</summary>
        public static Dictionary<int, string> sceneNames = new Dictionary<int, string>();

        public static event Action<Scene, Scene> activeSceneChanged;

        static readonly List<SceneData> loaded = new List<SceneData>();
        static SceneData active;
        static SceneData dontDestroy;
        static readonly List<Operation> queue = new List<Operation>();

        sealed class Operation
        {
            public AsyncOperation op;
            public int buildIndex;
            public LoadSceneMode mode;
            public SceneData unload;
            public bool sync;
        }

        internal static SceneData DontDestroyScene
        {
            get { return dontDestroy ?? (dontDestroy = new SceneData(-1, "DontDestroyOnLoad")); }
        }

        /// <summary>The active scene; objects made before any scene was loaded go to an "Untitled" one.</summary>
        internal static SceneData ActiveOrDefault()
        {
            if (active == null)
            {
                active = new SceneData(-1, "Untitled");
                loaded.Add(active);
            }
            return active;
        }

        public static int sceneCount { get { return loaded.Count; } }
        public static Scene GetSceneAt(int index) { return loaded[index].Handle; }
        public static Scene GetActiveScene() { return active != null ? active.Handle : default(Scene); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded) return false;
            ChangeActive(scene.data);
            return true;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData s in loaded)
                if (s.buildIndex == buildIndex) return s.Handle;
            return default(Scene);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            queue.Insert(0, new Operation { op = new AsyncOperation(), buildIndex = sceneBuildIndex, mode = mode, sync = true });
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // A name found neither in sceneNames nor as a number gives index -1, which loads an
            // empty scene under that index; Unity instead logs an error that the scene is not in
            // the build settings and loads nothing.
            LoadScene(IndexOf(sceneName), mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var o = new Operation { op = new AsyncOperation(), buildIndex = sceneBuildIndex, mode = mode };
            queue.Add(o);
            return o.op;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The last loaded scene can be queued for unloading here, which leaves no active
            // scene; Unity refuses to unload the last loaded scene and logs a warning instead.
            if (scene.data == null || !scene.data.loaded) return null;
            var o = new Operation { op = new AsyncOperation(), unload = scene.data };
            queue.Add(o);
            return o.op;
        }

        static int IndexOf(string sceneName)
        {
            foreach (var pair in sceneNames)
                if (pair.Value == sceneName) return pair.Key;
            int index;
            return int.TryParse(sceneName, out index) ? index : -1;
        }

        /// <summary>Called by EngineLoop.Tick: runs the queued loads and unloads up to the first held one.</summary>
        internal static void ProcessOperations()
        {
            while (queue.Count > 0)
            {
                Operation o = queue[0];
                if (!o.op.allowSceneActivation)
                {
                    o.op.progress = 0.9f;
                    return;
                }
                queue.RemoveAt(0);
                if (o.unload != null) Unload(o.unload);
                else Load(o);
                o.op.progress = 1f;
                o.op.isDone = true;
            }
        }

        static void Load(Operation o)
        {
            string name;
            if (!sceneNames.TryGetValue(o.buildIndex, out name)) name = "Scene" + o.buildIndex;
            var scene = new SceneData(o.buildIndex, name);
            if (o.mode == LoadSceneMode.Single)
            {
                if (o.sync) queue.RemoveAll(q => q.unload == null);
                SceneData old = active;
                active = null;
                foreach (SceneData s in loaded.ToArray()) Unload(s);
                active = old;
            }
            loaded.Add(scene);
            if (o.mode == LoadSceneMode.Single || active == null) ChangeActive(scene);

            Action builder;
            sceneBuilders.TryGetValue(o.buildIndex, out builder);
            SceneData outerScene = EngineLoop.buildingScene;
            List<MonoBehaviour> outerDeferred = EngineLoop.deferred;
            var made = new List<MonoBehaviour>();
            EngineLoop.buildingScene = scene;
            EngineLoop.deferred = made;
            try
            {
                if (builder != null) builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EngineLoop.buildingScene = outerScene;
                EngineLoop.deferred = outerDeferred;
            }
            foreach (MonoBehaviour mb in made) Cloning.FillPlaceholders(mb);
            Cloning.Wake(made);
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject go in scene.Handle.GetRootGameObjects()) EngineLoop.DestroyNow(go);
            scene.loaded = false;
            loaded.Remove(scene);
            if (active == scene) ChangeActive(loaded.Count > 0 ? loaded[0] : null);
        }

        static void ChangeActive(SceneData scene)
        {
            if (scene == active) return;
            Scene old = active != null ? active.Handle : default(Scene);
            active = scene;
            if (activeSceneChanged == null || scene == null) return;
            try { activeSceneChanged(old, scene.Handle); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Clear()
        {
            loaded.Clear();
            queue.Clear();
            active = null;
            dontDestroy = null;
        }
    }
}
