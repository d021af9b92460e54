// Stand-in for UnityEngine.Coroutine (a running coroutine of a MonoBehaviour, stepped by the frame loop).
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done, waitFixed;
        internal int waitFrame;
        internal double waitUntil = -1;
        internal Coroutine waitFor, waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        // Runs the routine up to its next yield and records what it waits for (nested routines start at once).
        internal void Step()
        {
            while (true)
            {
                object cur;
                try
                {
                    if (!routine.MoveNext()) { Finish(); return; }
                    cur = routine.Current;
                }
                catch (Exception e)
                {
                    Engine.Report(owner.GetType().Name + " (coroutine)", e);
                    Finish();
                    return;
                }
                waitFrame = Engine.frame;
                waitUntil = -1;
                waitFixed = false;
                waitFor = null;
                if (cur is IEnumerator nested)
                {
                    var c = new Coroutine(owner, nested);
                    Engine.coroutines.Add(c);
                    c.Step();
                    cur = c;
                }
                if (cur is Coroutine other)
                {
                    if (other.done) continue;
                    waitFor = other;
                    other.waiter = this;
                }
                else if (cur is WaitForSeconds w) waitUntil = Time.timeD + w.seconds;
                else if (cur is WaitForFixedUpdate) waitFixed = true;
                // Any other yielded value, null included, resumes the routine at the next frame's
                // Update step. Unity resumes WaitForEndOfFrame later in the same frame, after
                // rendering.
                return;
            }
        }

        internal bool Due => waitFor == null && !waitFixed && Engine.frame > waitFrame && Time.timeD >= waitUntil - 1e-5;

        void Finish()
        {
            Stop();
            var w = waiter;
            if (w != null && !w.done && w.waitFor == this) { w.waitFor = null; w.Step(); }
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }
    }
}
