// Stand-in for the engine's player loop: frames, fixed steps, script lifecycle, coroutines, deferred Destroy. Driven by the host and tests.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameDelta = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> uiEvents = new List<Action>();
        static bool inFrame;
        internal static int frame;
        static readonly HashSet<string> reported = new HashSet<string>();

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / FrameDelta - 1e-4); n > 0; n--) Frame();
        }

        // A UI event the user made between frames (the host's click or press) reaches the scripts as NGUI's UICamera sends it: in
        // the next frame's Update, after its physics step. False inside a frame: the caller sends it now.
        internal static bool DeferUIEvent(Action send)
        {
            if (!inFrame) uiEvents.Add(send);
            return !inFrame;
        }

        public static void Frame()
        {
            inFrame = true;
            frame++;
            Time.Advance(FrameDelta);
            RunStarts();
            while (Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-7)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                Time.inFixed = true;
                RunStarts();
                foreach (var b in behaviours.ToArray())
                    if (b.active && b.started) Invoke(b, b.msgs.FixedUpdate, null);
                // Coroutines waiting on WaitForFixedUpdate resume here, before Physics.Simulate.
                // Unity resumes them after the physics step and its trigger and collision
                // messages.
                foreach (var c in coroutines.ToArray())
                    if (c.waitFixed && !c.done && Alive(c)) { c.waitFixed = false; c.Step(); }
                try { Physics.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Report("Physics.Simulate", e); }
                Time.inFixed = false;
            }
            foreach (var send in uiEvents.ToArray()) send();
            uiEvents.Clear();
            RunStarts();
            foreach (var b in behaviours.ToArray())
                if (b.active && b.started) Invoke(b, b.msgs.Update, null);
            foreach (var c in coroutines.ToArray())
                if (!c.done && Alive(c) && c.Due) c.Step();
            foreach (var g in objects.ToArray())
                if (g.hierActive)
                    foreach (var c in g.components.ToArray())
                        if (c.active)
                            try { c.EngineUpdate(); } catch (Exception e) { Report(c.GetType().Name + ".EngineUpdate", e); }
            foreach (var b in behaviours.ToArray())
                if (b.active && b.started) Invoke(b, b.msgs.LateUpdate, null);
            foreach (var cam in new List<Camera>(Object.FindAll<Camera>()))
            {
                if (!cam.enabled) continue;
                foreach (var c in cam.go.components.ToArray())
                    if (c is MonoBehaviour b && b.active) Invoke(b, b.msgs.OnPreCull, null);
                foreach (var b in behaviours.ToArray())
                    if (b.active) Invoke(b, b.msgs.OnRenderObject, null);
            }
            // A deferred Destroy takes effect only here, after LateUpdate and the camera
            // callbacks. Unity finishes it after the Update loop but before rendering, so
            // OnPreCull and OnRenderObject here still see objects that Unity would already have
            // removed.
            var due = pendingDestroy.FindAll(p => p.time <= Time.timeD + 1e-9);
            pendingDestroy.RemoveAll(p => p.time <= Time.timeD + 1e-9);
            foreach (var p in due) DestroyNow(p.obj);
            Input.EndFrame();
            inFrame = false;
        }

        // A fresh scene: every object destroyed (after OnApplicationQuit), registries emptied, Time back to zero.
        public static void Reset()
        {
            foreach (var b in behaviours.ToArray())
                if (b.awoken) Invoke(b, b.msgs.OnApplicationQuit, null);
            foreach (var g in objects.ToArray())
                if (g.transform.par == null) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            uiEvents.Clear();
            reported.Clear();
            frame = 0;
            Time.Reset();
            Input.Reset();
            GoogleMobileAds.Api.RewardBasedVideoAd.Reset();
        }

        static bool Alive(Coroutine c)
        {
            if (!c.owner.destroyed && c.owner.go.hierActive) return true;
            c.Stop();
            return false;
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                {
                    b.startQueued = false;
                    if (!b.active || b.started) continue;
                    b.started = true;
                    Invoke(b, b.msgs.Start, null);
                }
            }
        }

        // Awake on first activation, then OnEnable/OnDisable as the component's active-and-enabled state changes.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.dying) return;
            var g = c.go;
            var mb = c as MonoBehaviour;
            if (g.hierActive && !c.awoken)
            {
                c.awoken = true;
                if (!c.cloned) Cloning.ApplyDefaults(c);   // as loaded: serialized data filled in code gets its engine defaults too (a clone got them when made)
                if (mb != null) Invoke(mb, mb.msgs.Awake, null);
                if (c.destroyed || c.dying) return;
            }
            bool now = g.hierActive && c.enabledFlag;
            if (now == c.active) return;
            c.active = now;
            if (now)
            {
                c.EngineOnEnable();
                if (mb == null) return;
                Invoke(mb, mb.msgs.OnEnable, null);
                if (!mb.started && !mb.startQueued) { mb.startQueued = true; pendingStart.Add(mb); }
            }
            else
            {
                if (mb != null)
                {
                    Invoke(mb, mb.msgs.OnDisable, null);
                    if (!g.hierActive) StopCoroutines(mb);
                }
                c.EngineOnDisable();
            }
        }

        // Recomputes activeInHierarchy below g, then runs the lifecycle of every object whose state changed.
        internal static void UpdateActive(GameObject g)
        {
            var changed = new List<GameObject>();
            Recompute(g, changed);
            foreach (var o in changed)
                foreach (var c in o.components.ToArray()) Refresh(c);
        }

        static void Recompute(GameObject g, List<GameObject> changed)
        {
            var p = g.transform.par;
            bool now = g.activeSelfFlag && !g.destroyed && (p == null || p.go.hierActive);
            if (now == g.hierActive) return;
            g.hierActive = now;
            changed.Add(g);
            foreach (var child in g.transform.children) Recompute(child.go, changed);
        }

        static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines.ToArray()) if (c.owner == b) c.Stop();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.dying) return;
                var all = new List<GameObject>();
                Subtree(g, all);
                foreach (var o in all) o.dying = true;
                foreach (var o in all)
                    foreach (var c in o.components.ToArray()) Disable(c);
                foreach (var o in all)
                    foreach (var c in o.components.ToArray()) DestroyComponent(c);
                g.transform.par?.children.Remove(g.transform);
                g.transform.par = null;
                foreach (var o in all)
                {
                    o.destroyed = true;
                    o.hierActive = false;
                    objects.Remove(o);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform || c.dying) return;
                c.dying = true;
                Disable(c);
                DestroyComponent(c);
            }
            else obj.destroyed = true;
        }

        static void Subtree(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (var child in g.transform.children.ToArray()) Subtree(child.go, all);
        }

        static void Disable(Component c)
        {
            if (!c.active) return;
            c.active = false;
            if (c is MonoBehaviour mb) Invoke(mb, mb.msgs.OnDisable, null);
            c.EngineOnDisable();
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (c.awoken) Invoke(mb, mb.msgs.OnDestroy, null);
                StopCoroutines(mb);
                behaviours.Remove(mb);
            }
            try { c.EngineOnDestroy(); } catch (Exception e) { Report(c.GetType().Name + ".EngineOnDestroy", e); }
            c.destroyed = true;
            if (!(c is Transform)) c.go.components.Remove(c);
        }

        // Calls a script method; an exception is printed (once per place and message) and the frame goes on.
        internal static void Invoke(Component target, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(target.GetType().Name + "." + m.Name, e.InnerException); }
        }

        internal static void Report(string where, Exception e)
        {
            // Only the first exception for each place, type and message is printed, and later
            // repeats are dropped. Unity's console logs every exception.
            if (reported.Add(where + e.GetType() + e.Message))
                Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n  in " + where + "\n" + e.StackTrace);
        }
    }
}
