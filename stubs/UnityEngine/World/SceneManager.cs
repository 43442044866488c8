// Stand-in for UnityEngine.SceneManagement.SceneManager: there are no scene files, so the host
// registers, for each scene name, the code that builds its objects (RegisterScene). Loading runs
// that code: a single-mode load first destroys the objects of every loaded scene except those
// marked DontDestroyOnLoad; an additive load keeps them. LoadScene called from inside a frame
// completes at the start of the next frame (outside a frame, at once); LoadSceneAsync reaches
// progress 0.9 a frame later, waits there while allowSceneActivation is false, then activates in
// a following frame. Operations complete one at a time, in the order they were asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal enum SceneState { Loading, Loaded, Unloaded }

        internal sealed class SceneRecord
        {
            public int Handle;
            public string Name;
            public int BuildIndex;
            public SceneState State;
        }

        sealed class Registration
        {
            public string Name;
            public int BuildIndex;
            public Action<Scene> Build;
        }

        // One queued load or unload.
        sealed class SceneOperation : AsyncOperation
        {
            public bool IsUnload;
            public bool Immediate;          // LoadScene: no holding at 0.9
            public SceneRecord Target;
            public Registration Source;
            public LoadSceneMode Mode;
            public int RequestFrame;
            public int ReadyFrame = -1;     // frame in which progress reached 0.9

            public void MarkReady(int frame)
            {
                ReadyFrame = frame;
                SetProgress(0.9f);
            }

            public void Finish() => Complete();
        }

        public const string StartSceneName = "Untitled";
        public const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        static readonly Dictionary<string, Registration> s_ByName = new Dictionary<string, Registration>(StringComparer.Ordinal);
        static readonly Dictionary<int, Registration> s_ByIndex = new Dictionary<int, Registration>();
        static readonly Dictionary<int, SceneRecord> s_Records = new Dictionary<int, SceneRecord>();
        // Loading and loaded scenes, in the order they were asked for (DontDestroyOnLoad not included).
        static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        static readonly List<SceneOperation> s_Operations = new List<SceneOperation>();
        static int s_NextHandle;
        static SceneRecord s_Active;
        static SceneRecord s_DontDestroy;
        // The scene whose build code is running: objects made meanwhile belong to it.
        static SceneRecord s_Building;

        static SceneManager()
        {
            EngineLoop.EarlyUpdate += ProcessOperations;
            EngineLoop.Resetting += ResetState;
            CreateStartScene();
        }

        // ---- host-facing ---------------------------------------------------------------------

        // Registers the code that builds the scene `name`; its build index is the number of
        // scenes registered before it. Registering a name again replaces its code.
        public static void RegisterScene(string name, Action<Scene> build)
        {
            int index = s_ByName.TryGetValue(name ?? string.Empty, out var existing) ? existing.BuildIndex : NextFreeIndex();
            RegisterScene(name, index, build);
        }

        // Registers the code that builds the scene `name`, with the given build index.
        public static void RegisterScene(string name, int buildIndex, Action<Scene> build)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A scene needs a name.", nameof(name));
            if (s_ByName.TryGetValue(name, out var old) && s_ByIndex.TryGetValue(old.BuildIndex, out var same) && same == old)
                s_ByIndex.Remove(old.BuildIndex);
            var reg = new Registration { Name = name, BuildIndex = buildIndex, Build = build };
            s_ByName[name] = reg;
            s_ByIndex[buildIndex] = reg;
        }

        static int NextFreeIndex()
        {
            int i = 0;
            while (s_ByIndex.ContainsKey(i)) i++;
            return i;
        }

        // ---- events --------------------------------------------------------------------------

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // ---- queries -------------------------------------------------------------------------

        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => s_Active != null ? new Scene(s_Active.Handle) : default;

        public static bool SetActiveScene(Scene scene)
        {
            var rec = FindRecord(scene.handle);
            if (rec == null || rec.State != SceneState.Loaded || rec == s_DontDestroy)
            {
                Debug.LogError("SceneManager.SetActiveScene: the scene is not loaded.");
                return false;
            }
            if (rec == s_Active) return true;
            SweepUnassigned();
            var old = s_Active;
            s_Active = rec;
            RaiseActiveChanged(old, rec);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
                throw new ArgumentException("SceneManager.GetSceneAt: index out of range.", nameof(index));
            return new Scene(s_Scenes[index].Handle);
        }

        /// <summary>
        /// Compares only the exact registered name and returns the first loading or loaded scene
        /// that matches, or the default (invalid) Scene. Unity's GetSceneByName also accepts the
        /// scene's path as shown in the Build Settings, without the .unity extension; a path
        /// matches nothing here.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (var r in s_Scenes)
                if (r.Name == name) return new Scene(r.Handle);
            return default;
        }

        // ---- loading -------------------------------------------------------------------------

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
            => StartLoad(FindRegistration(sceneName), sceneName, mode, immediate: true);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
            => StartLoad(FindRegistration(sceneBuildIndex), "#" + sceneBuildIndex, mode, immediate: true);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
            => StartLoad(FindRegistration(sceneName), sceneName, mode, immediate: false);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
            => StartLoad(FindRegistration(sceneBuildIndex), "#" + sceneBuildIndex, mode, immediate: false);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var rec = FindRecord(scene.handle);
            if (rec == null || rec.State == SceneState.Unloaded || rec == s_DontDestroy)
            {
                Debug.LogError("SceneManager.UnloadSceneAsync: the scene to unload is invalid.");
                return null;
            }
            int others = 0;
            foreach (var r in s_Scenes)
                if (r != rec && r.State == SceneState.Loaded) others++;
            if (others == 0)
            {
                Debug.LogWarning("Unloading the last loaded scene " + rec.Name + " is not supported.");
                return null;
            }
            var op = new SceneOperation { IsUnload = true, Target = rec, RequestFrame = Time.frameCount };
            s_Operations.Add(op);
            return op;
        }

        static Registration FindRegistration(string name)
            => name != null && s_ByName.TryGetValue(name, out var r) ? r : null;

        static Registration FindRegistration(int index)
            => s_ByIndex.TryGetValue(index, out var r) ? r : null;

        static SceneOperation StartLoad(Registration reg, string asked, LoadSceneMode mode, bool immediate)
        {
            if (reg == null)
            {
                Debug.LogError($"Scene '{asked}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var rec = NewRecord(reg.Name, reg.BuildIndex, SceneState.Loading);
            s_Scenes.Add(rec);
            var op = new SceneOperation
            {
                Target = rec, Source = reg, Mode = mode, Immediate = immediate, RequestFrame = Time.frameCount,
            };
            s_Operations.Add(op);
            // LoadScene outside the player loop (the host setting up) completes at once.
            if (immediate && !EngineLoop.IsInFrame)
                RunQueued(untilDone: op);
            return op;
        }

        // ---- the player loop's part ----------------------------------------------------------

        // At the start of each frame: loads asked for in an earlier frame reach 0.9; then the
        // operations at the head of the queue complete while they may.
        static void ProcessOperations()
        {
            int frame = Time.frameCount;
            foreach (var op in s_Operations.ToArray())
                if (!op.IsUnload && op.ReadyFrame < 0 && op.RequestFrame < frame)
                    op.MarkReady(frame);
            while (s_Operations.Count > 0)
            {
                var head = s_Operations[0];
                if (!CanRun(head, frame)) break;
                s_Operations.RemoveAt(0);
                Run(head);
            }
        }

        static bool CanRun(SceneOperation op, int frame)
        {
            if (op.IsUnload || op.Immediate) return op.RequestFrame < frame;
            return op.ReadyFrame >= 0 && op.ReadyFrame < frame && op.allowSceneActivation;
        }

        // Runs queued operations up to and including `untilDone` (outside the loop).
        static void RunQueued(SceneOperation untilDone)
        {
            while (s_Operations.Count > 0 && !untilDone.isDone)
            {
                var head = s_Operations[0];
                s_Operations.RemoveAt(0);
                Run(head);
            }
        }

        static void Run(SceneOperation op)
        {
            if (op.IsUnload) Unload(op);
            else Activate(op);
        }

        static void Activate(SceneOperation op)
        {
            var rec = op.Target;
            if (rec.State == SceneState.Unloaded) { op.Finish(); return; }
            SweepUnassigned();
            var oldActive = s_Active;
            if (op.Mode == LoadSceneMode.Single)
            {
                foreach (var r in s_Scenes.ToArray())
                    if (r != rec && r.State == SceneState.Loaded)
                        UnloadRecord(r, raise: true);
                s_Active = rec;
            }
            rec.State = SceneState.Loaded;
            var scene = new Scene(rec.Handle);
            s_Building = rec;
            try
            {
                op.Source.Build?.Invoke(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                SweepUnassigned();
                s_Building = null;
            }
            if (s_Active != oldActive) RaiseActiveChanged(oldActive, s_Active);
            Raise(sceneLoaded, scene, op.Mode);
            op.Finish();
        }

        static void Unload(SceneOperation op)
        {
            var rec = op.Target;
            if (rec.State != SceneState.Unloaded)
            {
                SweepUnassigned();
                UnloadRecord(rec, raise: true);
                if (s_Active == rec)
                {
                    SceneRecord next = null;
                    foreach (var r in s_Scenes)
                        if (r.State == SceneState.Loaded) { next = r; break; }
                    s_Active = next;
                    RaiseActiveChanged(rec, next);
                }
            }
            op.Finish();
        }

        // Destroys the scene's objects (not those marked DontDestroyOnLoad, which live in their
        // own scene) and drops the scene.
        static void UnloadRecord(SceneRecord rec, bool raise)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || go.m_Constructing) continue;
                if (go.m_Transform != null && go.m_Transform.m_Parent != null) continue;
                if (SceneHandleOf(go) != rec.Handle) continue;
                ObjectLifecycle.DestroyNow(go);
            }
            rec.State = SceneState.Unloaded;
            s_Scenes.Remove(rec);
            if (raise) Raise(sceneUnloaded, new Scene(rec.Handle));
        }

        // ---- objects and their scenes --------------------------------------------------------

        // The scene handle of an object: its root's; DontDestroyOnLoad for marked roots; 0 for
        // prefab assets. Objects get the scene being built, or else the active one, from the
        // moment they are made (assigned lazily: every scene change assigns the waiting ones first).
        internal static int SceneHandleOf(GameObject go)
        {
            if (ReferenceEquals(go, null)) return 0;
            var root = go.m_Transform != null ? go.m_Transform.root.m_GameObject : go;
            if (root == null || root.m_IsAsset) return 0;
            if (root.m_DontDestroyOnLoad) return DontDestroyRecord().Handle;
            if (root.m_SceneHandle == 0)
                root.m_SceneHandle = CreationTarget()?.Handle ?? 0;
            return root.m_SceneHandle;
        }

        static SceneRecord CreationTarget() => s_Building ?? s_Active;

        static void SweepUnassigned()
        {
            var target = CreationTarget();
            if (target == null) return;
            foreach (var go in GameObject.s_All)
                if (go.m_SceneHandle == 0) go.m_SceneHandle = target.Handle;
        }

        internal static IEnumerable<GameObject> RootObjectsOf(int handle)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || go.m_Constructing) continue;
                if (go.m_Transform != null && go.m_Transform.m_Parent != null) continue;
                if (SceneHandleOf(go) == handle) yield return go;
            }
        }

        internal static SceneRecord FindRecord(int handle)
            => handle != 0 && s_Records.TryGetValue(handle, out var r) ? r : null;

        static SceneRecord DontDestroyRecord()
            => s_DontDestroy ??= NewRecord(DontDestroyOnLoadSceneName, -1, SceneState.Loaded);

        static SceneRecord NewRecord(string name, int buildIndex, SceneState state)
        {
            var rec = new SceneRecord { Handle = ++s_NextHandle, Name = name, BuildIndex = buildIndex, State = state };
            s_Records[rec.Handle] = rec;
            return rec;
        }

        static void CreateStartScene()
        {
            s_Active = NewRecord(StartSceneName, -1, SceneState.Loaded);
            s_Scenes.Add(s_Active);
        }

        // EngineLoop.Reset: every object is gone; back to the start scene (registrations stay).
        static void ResetState()
        {
            s_Operations.Clear();
            s_Scenes.Clear();
            s_Records.Clear();
            s_DontDestroy = null;
            s_Building = null;
            CreateStartScene();
        }

        // ---- events --------------------------------------------------------------------------

        static void RaiseActiveChanged(SceneRecord from, SceneRecord to)
        {
            var handlers = activeSceneChanged;
            if (handlers == null) return;
            var a = from != null ? new Scene(from.Handle) : default;
            var b = to != null ? new Scene(to.Handle) : default;
            foreach (Action<Scene, Scene> h in handlers.GetInvocationList())
            {
                try { h(a, b); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Raise(Action<Scene, LoadSceneMode> handlers, Scene scene, LoadSceneMode mode)
        {
            if (handlers == null) return;
            foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(scene, mode); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Raise(Action<Scene> handlers, Scene scene)
        {
            if (handlers == null) return;
            foreach (Action<Scene> h in handlers.GetInvocationList())
            {
                try { h(scene); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
