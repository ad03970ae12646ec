// The player loop of the Unity stand-in (not the Unity engine). One frame: Start for new behaviours, FixedUpdate,
// Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, then the destroys that are due.
// Run() drives it in real time at Application.targetFrameRate and reads one typed command a line between frames;
// tests drive it with simulated time (Step, RunFor, Execute).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        enum Phase { Update, Fixed, EndOfFrame }

        class Routine
        {
            public MonoBehaviour owner;
            public string methodName;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public readonly Coroutine handle = new Coroutine();
            public Phase phase;
            public int frame;
            public float resumeTime;
            public object waitFor;
        }

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
            public float rate;
        }

        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Routine> s_routines = new List<Routine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static readonly List<Action> s_frameStartActions = new List<Action>();
        static float s_fixedAccumulator;
        static bool s_inEndOfFrame;
        static bool s_quit;

        // Typed commands: name -> handler(rest of the line) returning the text to print. `wait` and `quit` are built in.
        public static readonly Dictionary<string, Func<string, string>> commands = new Dictionary<string, Func<string, string>>();

        public static bool isQuitting { get { return s_quit; } }

        // true while tests drive the loop with simulated time; Run() makes it false
        public static bool simulated { get; private set; } = true;
        public static void Quit() { s_quit = true; }

        internal static void Register(Behaviour b) { s_behaviours.Add(b); }
        internal static void Unregister(Behaviour b)
        {
            s_behaviours.Remove(b);
            if (b is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                CancelInvoke(mb, null);
            }
        }

        internal static void AtFrameStart(Action a) { s_frameStartActions.Add(a); }

        // ---- one frame ----

        public static void Step(float dt)
        {
            // dt is used as given; Unity caps Time.deltaTime at Time.maximumDeltaTime (a third of
            // a second by default), so a long dt here also runs more FixedUpdate steps in one
            // frame than Unity would.
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            Action[] starts = s_frameStartActions.ToArray();
            s_frameStartActions.Clear();
            foreach (Action a in starts) Guard(a);

            RunStarts();
            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                // Time.deltaTime and Time.time keep the frame's values while FixedUpdate runs
                // here, whereas inside FixedUpdate Unity returns fixedDeltaTime and fixedTime from
                // them.
                CallAll("FixedUpdate");
                ResumeRoutines(Phase.Fixed);
            }
            CallAll("Update");
            RunInvokes();
            ResumeRoutines(Phase.Update);
            CallAll("LateUpdate");
            s_inEndOfFrame = true;
            ResumeRoutines(Phase.EndOfFrame);
            s_inEndOfFrame = false;
            RunDestroys();
        }

        public static void RunFor(float seconds)
        {
            float dt = 1f / FrameRate();
            int frames = Mathf.Max(1, Mathf.CeilToInt(seconds / dt - 1e-4f));
            for (int i = 0; i < frames && !s_quit; ++i) Step(dt);
        }

        /// <summary>
        /// A targetFrameRate of zero or less gives 30 frames a second here, which sets both the
        /// pace of Run and the frame length of RunFor; Unity's default of -1 means the platform's
        /// own rate.
        /// </summary>
        static int FrameRate() { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30; }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; ++pass)
            {
                bool any = false;
                foreach (Behaviour b in s_behaviours.ToArray())
                {
                    if (b is MonoBehaviour mb && !mb.m_started && Alive(mb))
                    {
                        mb.m_started = true;
                        any = true;
                        Call(mb, "Start");
                    }
                }
                if (!any) return;
            }
        }

        static bool Alive(Behaviour b) { return !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy; }

        static void CallAll(string method)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (b is MonoBehaviour mb && mb.m_started && Alive(mb) && Find(b.GetType(), method, 0) != null) Call(b, method);
            }
        }

        // ---- calls by name ----

        static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == args) { found = m; break; }
                }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        // A lifecycle message: an IEnumerator result runs as a coroutine, as Unity does with Start.
        internal static void Call(Behaviour b, string method)
        {
            MethodInfo m = Find(b.GetType(), method, 0);
            if (m == null) return;
            object result = Invoke(m, b, null);
            if (result is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e, null);
        }

        internal static object CallMethod(MonoBehaviour mb, string method, object value)
        {
            MethodInfo m = Find(mb.GetType(), method, 1);
            if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) return Invoke(m, mb, new object[] { value });
            m = Find(mb.GetType(), method, 0);
            return m == null ? null : Invoke(m, mb, null);
        }

        internal static bool CallMessage(MonoBehaviour mb, string method, object value)
        {
            MethodInfo m1 = Find(mb.GetType(), method, 1);
            MethodInfo m0 = Find(mb.GetType(), method, 0);
            if (m1 == null && m0 == null) return false;
            object result = CallMethod(mb, method, value);
            if (result is IEnumerator e) StartCoroutine(mb, e, null);
            return true;
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.m_gameObject.activeInHierarchy || owner.m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, methodName = methodName };
            r.stack.Push(routine);
            s_routines.Add(r);
            Advance(r);
            return r.handle;
        }

        static void Advance(Routine r)
        {
            while (true)
            {
                if (r.handle.m_done) return;
                IEnumerator top = r.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(r);
                    return;
                }
                if (r.handle.m_done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                object cur = top.Current;
                r.waitFor = null;
                r.phase = Phase.Update;
                r.frame = Time.frameCount;
                r.resumeTime = 0f;
                if (cur is WaitForSeconds ws) r.resumeTime = Time.time + ws.m_seconds;
                else if (cur is WaitForEndOfFrame)
                {
                    r.phase = Phase.EndOfFrame;
                    r.frame = s_inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (cur is WaitForFixedUpdate) r.phase = Phase.Fixed;
                else if (cur is Coroutine || cur is AsyncOperation) r.waitFor = cur;
                else if (cur is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        static bool Ready(Routine r, Phase phase)
        {
            if (r.phase != phase) return false;
            if (r.waitFor is Coroutine c) return c.m_done;
            if (r.waitFor is AsyncOperation op) return op.isDone;
            if (phase == Phase.EndOfFrame) return Time.frameCount >= r.frame;
            if (r.resumeTime > 0f) return Time.time >= r.resumeTime;
            return Time.frameCount > r.frame;
        }

        static void ResumeRoutines(Phase phase)
        {
            foreach (Routine r in s_routines.ToArray())
            {
                if (!r.handle.m_done && Ready(r, phase)) Advance(r);
            }
        }

        static void Finish(Routine r)
        {
            r.handle.m_done = true;
            s_routines.Remove(r);
            foreach (Routine w in s_routines.ToArray())
            {
                if (w.waitFor == r.handle && !w.handle.m_done) Advance(w);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Routine r in s_routines.ToArray())
            {
                if (r.owner == (object)owner && (methodName == null || r.methodName == methodName)) Stop(r);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine handle)
        {
            foreach (Routine r in s_routines.ToArray())
                if (r.owner == (object)owner && r.handle == handle) Stop(r);
        }

        static void Stop(Routine r)
        {
            r.handle.m_done = true;
            s_routines.Remove(r);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float rate)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, methodName = methodName, time = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            s_invokes.RemoveAll(e => e.owner == (object)owner && (methodName == null || e.methodName == methodName));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(e) || Time.time < e.time) continue;
                if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
                if (e.rate > 0f) e.time += e.rate;
                else s_invokes.Remove(e);
                if (e.owner.m_gameObject.activeInHierarchy) CallMethod(e.owner, e.methodName, null);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_destroys.ToArray())
            {
                if (Time.time < d.Value) continue;
                s_destroys.Remove(d);
                Guard(() => Object.DestroyImmediate(d.Key));
            }
        }

        // ---- typed commands ----

        // Runs one command line now; `wait` runs the loop for that long in simulated time.
        public static string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return string.Empty;
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            if (name == "wait")
            {
                RunFor(ParseSeconds(rest));
                return string.Empty;
            }
            if (name == "quit")
            {
                s_quit = true;
                return string.Empty;
            }
            if (!commands.TryGetValue(name, out Func<string, string> handler)) return "unknown command: " + name;
            try
            {
                return handler(rest);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return string.Empty;
            }
        }

        static float ParseSeconds(string s)
        {
            float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f);
            return f;
        }

        // The program's loop: frames in real time, one command a line from input between frames, until `quit`
        // or the end of input.
        public static void Run(TextReader input)
        {
            simulated = false;
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string l;
                while ((l = input.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = clock.Elapsed.TotalSeconds;
            float waitUntil = 0f;
            while (!s_quit)
            {
                if (Time.unscaledTime >= waitUntil && lines.TryTake(out string line))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("wait ", StringComparison.Ordinal) || trimmed == "wait")
                    {
                        waitUntil = Time.unscaledTime + ParseSeconds(trimmed.Length > 4 ? trimmed.Substring(5) : "0");
                    }
                    else
                    {
                        string output = Execute(trimmed);
                        if (!string.IsNullOrEmpty(output)) Console.Out.WriteLine(output);
                    }
                    Console.Out.Flush();
                }
                else if (lines.IsCompleted && Time.unscaledTime >= waitUntil)
                {
                    break;
                }

                double now = clock.Elapsed.TotalSeconds;
                float dt = (float)Math.Min(now - last, 1.0 / 3.0);
                last = now;
                Step(dt);

                double frame = 1.0 / FrameRate();
                double spent = clock.Elapsed.TotalSeconds - now;
                if (spent < frame) Thread.Sleep(TimeSpan.FromSeconds(frame - spent));
            }
            Console.Out.Flush();
        }

        // Clears the whole stand-in: every object, behaviour, coroutine and the clock (tests start from here).
        public static void Reset()
        {
            foreach (GameObject go in GameObject.AllSceneObjects())
                if (go.transform.m_parent == null) Guard(() => Object.DestroyImmediate(go));
            s_behaviours.Clear();
            s_routines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_frameStartActions.Clear();
            s_quit = false;
            s_fixedAccumulator = 0f;
            Time.time = Time.unscaledTime = Time.fixedTime = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Application.Reset();
        }
    }
}
