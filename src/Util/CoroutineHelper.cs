/*
 * Groups the coroutines started through one helper so they can be paused, resumed, counted or
 * stopped together. Each coroutine is started on the helper's manager with the helper as its owner
 * and is also kept in a local list. Finished entries are pruned lazily by ClearDead and
 * PauseFlagAll rather than when they end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    public class CoroutineHelper
    {
        private Coroutine.Manager m_manager = null;
        private LinkedList<Coroutine> m_coroutines = new LinkedList<Coroutine>();
        /// <summary>
        /// Falls back to the shared defaultManager when m_manager is null, as it is after new
        /// CoroutineHelper(null).
        /// </summary>
        private Coroutine.Manager manager { get { return m_manager == null ? (m_manager = Coroutine.defaultManager) : m_manager; } }

        public CoroutineHelper()
        {
            m_manager = Coroutine.defaultManager;
        }

        public CoroutineHelper(Coroutine.Manager manager)
        {
            m_manager = manager;
        }

        public Coroutine StartCoroutine(IEnumerator e, Action whenFinished = null)
        {
            // Pruning first keeps the local list from growing with finished coroutines.
            ClearDead();
            Coroutine c = manager.StartCoroutine(this, e);
            m_coroutines.AddLast(c);
            // whenFinished runs on a normal end and on a kill, since both go through Stop.
            if(whenFinished != null)
                c.onFinish.Add(whenFinished);
            return c;
        }

        public void PauseAll()
        {
            PauseFlagAll(true);
        }

        public void UnpauseAll()
        {
            PauseFlagAll(false);    
        }

        public int count {
            get {
                // Only coroutines that are not done are counted; paused ones still count.
                ClearDead();
                return m_coroutines.Count;
            }
        }

        public void StopAll()
        {
            // The manager kills each live coroutine owned by this helper, which fires each one's
            // onFinish; the local list is then dropped as a whole.
            manager.StopAllWithOwner(this);
            m_coroutines.Clear();
        }

        private void PauseFlagAll(bool flag)
        {
            var node = m_coroutines.First;
            for(; node != null; )
            {
                if(node.Value.done)
                {
                    // 清理已完成协程
                    LinkedListNode<Coroutine> tmp = node;
                    node = node.Next;
                    m_coroutines.Remove(tmp);
                }
                else
                {
                    node.Value.pause = flag;
                    node = node.Next;
                }
            }
        }

        private void ClearDead()
        {
            var node = m_coroutines.First;

            for(; node != null; )
            {
                if(node.Value.done)
                {
                    // 清理已完成协程
                    LinkedListNode<Coroutine> tmp = node;
                    node = node.Next;
                    m_coroutines.Remove(tmp);
                }
                else
                    node = node.Next;
            }

        }
    }
}
