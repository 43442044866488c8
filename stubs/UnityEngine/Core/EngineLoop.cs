// Stand-in for Unity's player loop (no Unity counterpart by this name): the host and the tests
// drive frames through it. A frame advances Time, raises EarlyUpdate, runs the FixedUpdate
// steps due, Start for new behaviours, Update, Invoke calls, coroutines, the posted
// continuations of the engine's SynchronizationContext, PreLateUpdate, LateUpdate,
// PostLateUpdate, end-of-frame coroutines and the queued destroys; then the quit sequence if
// Application.Quit was called. Tests call Reset() first, which also makes the calling thread
// the loop thread (so async continuations come back to it only while frames run).
// Other stand-ins hook in through EarlyUpdate / AfterFixedUpdate / PreLateUpdate /
// PostLateUpdate and clear their own state on Resetting.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static EngineSynchronizationContext s_Context;
        static bool s_InFrame;
        static bool s_QuitDone;
        static Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastRealFrame;

        // ---- settings the host and tests set ------------------------------------------------

        // Seconds a frame advances the clocks by, when UseRealTime is off (default 1/60).
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        // When on, a frame advances by the wall-clock time since the previous one and
        // realtimeSinceStartup reads the wall clock; when off (default), every clock follows
        // FrameDeltaTime, so runs are deterministic.
        public static bool UseRealTime { get; set; }

        // Where Debug writes; null silences it. Default: the console.
        public static System.IO.TextWriter LogWriter { get; set; } = Console.Out;

        // The command line Application reads (-batchmode); default: this process's.
        public static string[] CommandLineArgs { get; set; } = Environment.GetCommandLineArgs();

        // ---- hooks ---------------------------------------------------------------------------

        // At the start of the frame, after the clocks advance and before FixedUpdate, Start and
        // Update (Unity's EarlyUpdate phase).
        public static event Action EarlyUpdate;
        // After each FixedUpdate step (physics would simulate here).
        public static event Action AfterFixedUpdate;
        // After Update, coroutines and the posted continuations; before LateUpdate.
        public static event Action PreLateUpdate;
        // After LateUpdate; before end-of-frame coroutines and destroys.
        public static event Action PostLateUpdate;
        // Raised by Reset after every object is destroyed, for other stand-ins to clear statics.
        public static event Action Resetting;

        // ---- state the host reads ------------------------------------------------------------

        // Application.Quit was called.
        public static bool QuitRequested { get; internal set; }
        // The code given to Application.Quit.
        public static int ExitCode { get; internal set; }

        public static int FrameCount => Time.frameCount;

        public static bool IsInFrame => s_InFrame;

        public static EngineSynchronizationContext SynchronizationContext
        {
            get
            {
                Install();
                return s_Context;
            }
        }

        public static Thread MainThread { get; private set; }

        // Makes the calling thread the engine's main thread and installs the engine's
        // SynchronizationContext on it. RunFrame does this itself.
        public static void Install()
        {
            if (s_Context == null)
                s_Context = new EngineSynchronizationContext();
            var current = Thread.CurrentThread;
            MainThread = current;
            s_Context.m_Thread = current;
            if (System.Threading.SynchronizationContext.Current != s_Context)
                System.Threading.SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Queues work to run on the loop thread during the next frame (after coroutines).
        public static void Post(Action action)
        {
            if (action == null) return;
            if (s_Context == null) s_Context = new EngineSynchronizationContext();
            s_Context.Post(_ => action(), null);
        }

        // ---- running -------------------------------------------------------------------------

        public static void RunFrame()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.RunFrame called from inside a frame.");
            Install();
            s_InFrame = true;
            try
            {
                if (QuitRequested)
                {
                    if (!s_QuitDone) DoQuit();
                    return;
                }
                AdvanceTime();
                Raise(EarlyUpdate);
                RunFixedSteps();
                RunStarts();
                RunUpdate();
                Invokes.Run();
                Coroutines.RunUpdatePhase();
                s_Context.ExecutePending();
                Raise(PreLateUpdate);
                RunLateUpdate();
                Raise(PostLateUpdate);
                Coroutines.RunEndOfFrame();
                ObjectLifecycle.ProcessDestroys();
                if (QuitRequested && !s_QuitDone) DoQuit();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
                if (QuitRequested && s_QuitDone) break;
            }
        }

        // Runs frames until done() is true, Application.Quit is called, or maxFrames have run.
        // Returns done().
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                if (QuitRequested && s_QuitDone) break;
                RunFrame();
            }
            return done();
        }

        // Destroys every object (with OnDisable/OnDestroy), and clears coroutines, invokes,
        // posted work, time, loaded resources, the PlayerPrefs cache and the quit state; then
        // raises Resetting. For tests.
        public static void Reset()
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.Reset called from inside a frame.");
            Install();
            Coroutines.Clear();
            Invokes.Clear();
            try { ObjectLifecycle.DestroyEverything(); }
            catch (Exception e) { Debug.LogException(e); }
            ObjectLifecycle.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            s_Context.Clear();
            Time.ResetClocks();
            s_Clock = Stopwatch.StartNew();
            s_LastRealFrame = 0;
            QuitRequested = false;
            ExitCode = 0;
            s_QuitDone = false;
            Resources.ClearCache();
            PlayerPrefs.ResetCache();
            Application.ResetState();
            Raise(Resetting);
        }

        // Calls the [RuntimeInitializeOnLoadMethod] static methods of an assembly, as Unity
        // does at start-up: the ones marked SubsystemRegistration, AfterAssembliesLoaded,
        // BeforeSplashScreen and BeforeSceneLoad when beforeSceneLoad is set; the rest
        // (AfterSceneLoad, the default) when afterSceneLoad is set.
        public static void RunInitializeOnLoadMethods(Assembly assembly, bool beforeSceneLoad = true, bool afterSceneLoad = true)
        {
            string[] order = { "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad", "AfterSceneLoad" };
            var found = new List<(int phase, MethodInfo method)>();
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            foreach (var type in types)
            {
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (var data in m.GetCustomAttributesData())
                    {
                        if (data.AttributeType.Name != "RuntimeInitializeOnLoadMethodAttribute") continue;
                        string phase = "AfterSceneLoad";
                        foreach (var arg in data.ConstructorArguments)
                            if (arg.ArgumentType.IsEnum)
                                phase = Enum.GetName(arg.ArgumentType, arg.Value) ?? phase;
                        int index = Array.IndexOf(order, phase);
                        found.Add((index < 0 ? order.Length - 1 : index, m));
                    }
                }
            }
            found.Sort((a, b) => a.phase.CompareTo(b.phase));
            foreach (var (phase, method) in found)
            {
                bool before = phase < order.Length - 1;
                if ((before && !beforeSceneLoad) || (!before && !afterSceneLoad)) continue;
                if (method.GetParameters().Length != 0 || method.ContainsGenericParameters) continue;
                MessageCache.Call(method, null);
            }
        }

        // The host tells the game the application lost or regained focus / was paused.
        public static void SendApplicationPause(bool paused) => Broadcast(s => s.OnApplicationPause, paused);
        public static void SendApplicationFocus(bool focused) => Broadcast(s => s.OnApplicationFocus, focused);

        // The host tells the game memory is low, or that a deep link opened it.
        public static void SendLowMemory() => Application.RaiseLowMemory();
        public static void SendDeepLink(string url) => Application.RaiseDeepLink(url);

        // ---- frame parts ---------------------------------------------------------------------

        internal static double RealtimeNow()
            => UseRealTime ? s_Clock.Elapsed.TotalSeconds : Time.s_Realtime;

        static void AdvanceTime()
        {
            double unscaled;
            if (UseRealTime)
            {
                double now = s_Clock.Elapsed.TotalSeconds;
                unscaled = Time.s_FrameCount == 0 ? FrameDeltaTime : now - s_LastRealFrame;
                s_LastRealFrame = now;
            }
            else
            {
                unscaled = FrameDeltaTime;
            }
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = (float)unscaled;
            Time.s_UnscaledTime += unscaled;
            Time.s_Realtime += unscaled;
            double scaled = Math.Min(unscaled, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_DeltaTime = (float)scaled;
            Time.s_Time += scaled;
        }

        static void RunFixedSteps()
        {
            float step = Time.fixedDeltaTime;
            while (Time.s_FixedTime + step <= Time.s_Time + 1e-9)
            {
                RunStarts();
                Time.s_FixedTime += step;
                Time.s_InFixedStep = true;
                try
                {
                    foreach (var mb in ObjectLifecycle.s_Behaviours.ToArray())
                    {
                        if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                        var m = MessageCache.Get(mb.GetType()).FixedUpdate;
                        if (m != null) MessageCache.Call(m, mb);
                    }
                    Raise(AfterFixedUpdate);
                    Coroutines.RunAfterFixedUpdate();
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
                step = Time.fixedDeltaTime;
            }
        }

        // Start for every enabled, active behaviour that has not had it yet.
        static void RunStarts()
        {
            foreach (var mb in ObjectLifecycle.s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                var m = MessageCache.Get(mb.GetType()).Start;
                if (m == null) continue;
                object result = MessageCache.Call(m, mb);
                if (result is System.Collections.IEnumerator routine && mb.isActiveAndEnabled)
                    mb.StartCoroutine(routine);
            }
        }

        static void RunUpdate()
        {
            foreach (var mb in ObjectLifecycle.s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                var m = MessageCache.Get(mb.GetType()).Update;
                if (m != null) MessageCache.Call(m, mb);
            }
        }

        static void RunLateUpdate()
        {
            foreach (var mb in ObjectLifecycle.s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                var m = MessageCache.Get(mb.GetType()).LateUpdate;
                if (m != null) MessageCache.Call(m, mb);
            }
        }

        static void Broadcast(Func<MessageSet, MethodInfo> pick, params object[] args)
        {
            foreach (var mb in ObjectLifecycle.s_Behaviours.ToArray())
            {
                if (!mb.isActiveAndEnabled) continue;
                var m = pick(MessageCache.Get(mb.GetType()));
                if (m != null) MessageCache.Call(m, mb, args);
            }
        }

        // Application.Quit: OnApplicationQuit to every behaviour, Application.quitting,
        // PlayerPrefs saved, then every object destroyed.
        internal static void RequestQuit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            ExitCode = exitCode;
        }

        static void DoQuit()
        {
            s_QuitDone = true;
            Broadcast(s => s.OnApplicationQuit);
            Application.RaiseQuitting();
            try { PlayerPrefs.Save(); }
            catch (Exception e) { Debug.LogException(e); }
            Coroutines.Clear();
            Invokes.Clear();
            try { ObjectLifecycle.DestroyEverything(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action h in hook.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    // The engine's SynchronizationContext: continuations posted to it run on the loop thread
    // once a frame, in order; Send runs inline on the loop thread (and waits from others).
    public sealed class EngineSynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal Thread m_Thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (d != null) m_Queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (d == null) return;
            if (m_Thread == null || Thread.CurrentThread == m_Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Exception error = null;
                m_Queue.Enqueue((s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state));
                done.Wait();
                if (error != null) throw new TargetInvocationException(error);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Number of posted items waiting.
        public int PendingCount => m_Queue.Count;

        // Runs what was posted before the call; what those post runs next time.
        public void ExecutePending()
        {
            int count = m_Queue.Count;
            for (int i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }
    }
}
