/*
 * Runs enumerator-based coroutines cooperatively. A Manager keeps the live coroutines in a linked
 * list, and each Update advances every one of them by one step. The static Iterate decides for
 * each step whether to wait or to call MoveNext, based on the value the enumerator last yielded.
 * When an enumerator ends or Kill is called, Stop marks the coroutine done, fires onFinish and
 * removes it from its manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    public class Coroutine : IYieldInstruction
    {
        public static readonly Manager defaultManager = new Manager();
        public static CustomProcesser customProcesser = null;

        public class Manager
        {
            LinkedList<Coroutine> coroutines = new LinkedList<Coroutine>();

            public void Add(Coroutine coroutine)
            {
                // A coroutine that is already present is not added again, so one Update never
                // steps it twice.
                if(!coroutines.Contains(coroutine))
                    coroutines.AddLast(coroutine);
            }

            public void Rmv(Coroutine coroutine)
            {
                coroutines.Remove(coroutine);
            }

            public void Update()
            {
                // The next node is read before stepping because a coroutine that finishes removes
                // its own node in Stop. Coroutines added during the pass are appended at the end,
                // so they may be stepped in the same pass.
                var node = coroutines.First;
                for(; node != null; )
                {
                    Coroutine tmp = node.Value;
                    node = node.Next;
                    tmp.Iterate();
                }
            }

            public void Clear()
            {
                coroutines.Clear();
            }

            public void StopAllWithOwner(object ow)
            {
                // A null owner matches nothing, so coroutines started without an owner can't be
                // stopped through this method.
                if(ow == null) return;
                var node = coroutines.First;
                for(; node != null; )
                {
                    LinkedListNode<Coroutine> tmp = node;
                    node = node.Next;
                    // Owners are compared by reference.
                    if(tmp.Value.m_owner == ow)
                        tmp.Value.Kill();
                }
            }

            public Coroutine StartCoroutine(IEnumerator e)
            {
                return StartCoroutine(null, e);
            }

            /// <summary>
            /// Nothing is stepped here; the enumerator first runs on the next Update.
            /// </summary>
            public Coroutine StartCoroutine(object ow, IEnumerator e)
            {
                Coroutine c = new Coroutine();
                c.m_e = e;
                c.m_owner = ow;
                c.m_cm = this;
                Add(c);
                return c;
            }
        }

        public enum ProcessState
        {
            NotProcess,
            ProcessFinished,
            ProcessContinue,
        }

        /// <summary>
        /// NotProcess and ProcessFinished both let the enumerator advance, while ProcessContinue
        /// keeps it waiting on the same yielded value.
        /// </summary>
        public delegate ProcessState CustomProcesser(IEnumerator e);

        IEnumerator m_e;
        object m_owner;
        Manager m_cm;

        public ParamActions onFinish = new ParamActions();
        public bool pause { get; set; }
        public bool done { get; private set; }
        public bool killed { get; private set; }

        /// <summary>
        /// Calling Kill on a coroutine that is already done or killed does nothing, so Kill fires
        /// onFinish at most once.
        /// </summary>
        public void Kill()
        {
            if(done || killed) return;
            killed = true;
            Stop();
        }

        /// <summary>
        /// Returns true while e still has work. Yielding a LinkedList of enumerators runs the
        /// branches side by side, and finished branches are removed. Yielding an enumerator runs it
        /// to its end before the parent moves on.
        /// </summary>
        static bool Iterate(IEnumerator e)
        {
            LinkedList<IEnumerator> parallel = e.Current as LinkedList<IEnumerator>;
            if(parallel != null)
            {
                var node = parallel.First;
                for(; node != null; )
                {
                    LinkedListNode<IEnumerator> tmp = node;
                    node = node.Next;

                    if(!Iterate(tmp.Value))
                        parallel.Remove(tmp);
                }

                // Once the last branch is removed, the parent advances in the same call instead of
                // on the next Update.
                return (parallel.Count > 0) || e.MoveNext();
            }

            IEnumerator ie = e.Current as IEnumerator;
            if(ie != null)
                return Iterate(ie) || e.MoveNext();

            IYieldInstruction yi = e.Current as IYieldInstruction;
            // Coroutine itself implements IYieldInstruction, so yielding a started coroutine waits
            // until it is done.
            if(yi != null)
            {
                if(yi.done)
                    return e.MoveNext();
                return true;
            }

            if(customProcesser != null)
            {
                switch(customProcesser(e))
                {
                case ProcessState.NotProcess: return e.MoveNext();
                case ProcessState.ProcessFinished: return e.MoveNext();
                case ProcessState.ProcessContinue: return true;
                }
            }

            return e.MoveNext();
        }

        void Iterate()
        {
            // A paused coroutine stays in its manager's list, but nothing advances, including the
            // enumerators it is waiting on.
            if(pause)
                return;
            if(!Iterate(m_e))
                Stop();
        }

        void Stop()
        {
            // done is set before onFinish fires, so handlers already see the coroutine as
            // finished.
            done = true;
            onFinish.Fire();
            m_cm.Rmv(this);
        }
    }
}
