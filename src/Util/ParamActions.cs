/*
 * Holds ordered sets of callbacks and calls them in the order they were added. TParamActions keeps
 * delegates or listener objects in a linked list and rejects duplicates by Equals. Each subclass
 * adds a Fire for one callback shape. Every Fire reads the next node before calling the current
 * one, so a callback can remove itself while firing.
 */
using System;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// 委托集合基类
    /// </summary>
    public class TParamActions<[ExtraConstraints.DelegateConstraint] T>
    {
        public readonly LinkedList<T> m_delegators = new LinkedList<T>();

        public void Add(T act)
        {
            // Linear scan. Delegate Equals is true for the same method and target, so adding the
            // same method group twice keeps one entry.
            for(LinkedListNode<T> node = m_delegators.First; node != null; node = node.Next)
            {
                if(Equals(node.Value, act))
                {
                    return;
                }
            }
            m_delegators.AddLast(act);
        }

        public void Rmv(T act)
        {
            for(LinkedListNode<T> node = m_delegators.First; node != null; node = node.Next)
            {
                if(Equals(node.Value, act))
                {
                    // Only the first matching node is removed.
                    m_delegators.Remove(node);
                    return;
                }
            }
        }

        public void Foreach(Action<T> fa)
        {
            for(LinkedListNode<T> node = m_delegators.First; node != null; node = node.Next)
            {
                // Unlike the Fire methods, Foreach reads node.Next after calling fa.
                fa(node.Value);
            }
        }

        public void Clear()
        {
            m_delegators.Clear();
        }

        public bool IsEmpty()
        {
            return m_delegators.Count <= 0;
        }
    }

    public class ParamActions : TParamActions<Action>
    {
        public void Fire()
        {
            LinkedListNode<Action> node = m_delegators.First;
            LinkedListNode<Action> next;
            for(; node != null; node = next)
            {
                // A removed node's Next is null, so reading it after the call would end the loop
                // early if the handler removed itself.
                next = node.Next;
                node.Value();
            }
        }
    }

    public class Param1Actions<TSender> : TParamActions<Action<TSender>>
    {
        public void Fire(TSender sender)
        {
            LinkedListNode<Action<TSender>> node = m_delegators.First;
            LinkedListNode<Action<TSender>> next;
            for(; node != null; node = next)
            {
                next = node.Next;
                node.Value(sender);
            }
        }
    }

    public class Param2Actions<TSender, TArg> : TParamActions<Action<TSender, TArg>>
    {
        public void Fire(TSender sender, TArg args)
        {
            LinkedListNode<Action<TSender, TArg>> node = m_delegators.First;
            LinkedListNode<Action<TSender, TArg>> next;
            for(; node != null; node = next)
            {
                next = node.Next;
                node.Value(sender, args);
            }
        }
    }

    public class Param1Funcs<TSender> : TParamActions<Func<TSender, bool>>
    {
        public bool Fire(TSender sender)
        {
            LinkedListNode<Func<TSender, bool>> node = m_delegators.First;
            LinkedListNode<Func<TSender, bool>> next;
            for(; node != null; node = next)
            {
                next = node.Next;
                // Firing stops at the first func that returns true, and later funcs are not
                // called; an empty set returns false.
                if(node.Value(sender))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike TParamActions, ListenerSet relies on LinkedList.Contains and Remove for equality and
    /// has no Fire.
    /// </summary>
    public class ListenerSet<T> where T : class
    {
        public readonly LinkedList<T> m_delegators = new LinkedList<T>();

        public void Add(T act)
        {
            if(!m_delegators.Contains(act))
                m_delegators.AddLast(act);
        }

        public void Rmv(T act)
        {
            m_delegators.Remove(act);
        }

        public void Clear()
        {
            m_delegators.Clear();
        }

        public bool IsEmpty()
        {
            return m_delegators.Count <= 0;
        }
    }

    public class Listeners0 : TParamActions<IListener>
    {
        public void Fire()
        {
            LinkedListNode<IListener> node = m_delegators.First;
            LinkedListNode<IListener> next;
            for(; node != null; node = next)
            {
                next = node.Next;
                // Each listener's own Fire is called in the order it was added.
                node.Value.Fire();
            }
        }
    }

    public class Listeners1<T> : TParamActions<IListener<T>>
    {
        public void Fire(T t)
        {
            LinkedListNode<IListener<T>> node = m_delegators.First;
            LinkedListNode<IListener<T>> next;
            for(; node != null; node = next)
            {
                next = node.Next;
                node.Value.Fire(t);
            }
        }
    }
}
