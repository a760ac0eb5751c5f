// Stand-in for the Unity engine, written from the game's calls: MonoBehaviour's life cycle and
// coroutines with their yield instructions. Player.Frame drives them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool lifeAwake, lifeOn, lifeStarted;

        // Awake once the object is first active; OnEnable/OnDisable whenever "active and enabled" flips.
        internal void Refresh()
        {
            if (destroyed || go == null || go.isAsset) return;
            if (!lifeAwake && go.activeInHierarchy)
            {
                lifeAwake = true;
                Message("Awake");
            }
            bool on = lifeAwake && !destroyed && enabledFlag && go.activeInHierarchy;
            if (on && !lifeOn) { lifeOn = true; Message("OnEnable"); }
            else if (!on && lifeOn) { lifeOn = false; Message("OnDisable"); }
        }

        internal object Message(string name) { return Messages.Send(this, name); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Player.routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Player.routines)
                if (c.owner == this && c.root == routine) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Player.routines)
                if (ReferenceEquals(c.owner, this)) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress here is only 0 or 1, following isDone, whereas Unity reports values in between
        /// while an operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    // A yield instruction that is itself an enumerator: the coroutine waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledTimeD + waitTime;
                if (Time.unscaledTimeD + Time.Epsilon < until) return true;
                until = -1;
                return false;
            }
        }
    }

    // A running coroutine: a stack of enumerators (nested ones on top) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Async }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Wait wait;
        internal double until;
        internal int frame, seq;
        AsyncOperation op;
        bool stepping;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            this.owner = owner;
            this.root = root;
            stack.Push(root);
        }

        internal void Stop() { done = true; stack.Clear(); }

        // Called by the frame loop: resumes the coroutine if what it waits for has come.
        internal void Poll(bool endOfFrame, int seqMark)
        {
            if (done) return;
            if (owner.destroyed) { Stop(); return; }
            bool ready;
            switch (wait)
            {
                case Wait.NextFrame: ready = !endOfFrame && frame < Time.frameCount; break;
                case Wait.Seconds: ready = !endOfFrame && frame < Time.frameCount && Time.timeD + Time.Epsilon >= until; break;
                case Wait.EndOfFrame: ready = endOfFrame && seq < seqMark; break;
                case Wait.Async: ready = !endOfFrame && op.isDone; break;
                default: ready = false; break;
            }
            if (ready) Step();
        }

        internal void Step()
        {
            if (stepping) return;
            stepping = true;
            try { Run(); }
            finally { stepping = false; }
            if (done && waiters.Count > 0)
            {
                var resume = waiters.ToArray();
                waiters.Clear();
                foreach (Coroutine w in resume)
                    if (!w.done) w.Step();
            }
        }

        void Run()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                frame = Time.frameCount;
                seq = ++Player.seq;
                if (y is WaitForSeconds ws) { wait = Wait.Seconds; until = Time.timeD + ws.seconds; return; }
                if (y is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return; }
                if (y is Coroutine inner)
                {
                    if (inner.done) continue;
                    wait = Wait.Routine;
                    inner.waiters.Add(this);
                    return;
                }
                if (y is AsyncOperation ao)
                {
                    if (ao.isDone) continue;
                    wait = Wait.Async; op = ao;
                    return;
                }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = Wait.NextFrame;
                return;
            }
        }
    }
}
