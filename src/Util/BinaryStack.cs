/*
 * Keeps items in a binary min-heap ordered by the given Comparison, where a negative result moves
 * the first argument nearer the top. Items sit in a 1-based array with slot 0 unused, so the
 * children of slot i are 2i and 2i+1, and m_index is both the count and the last used slot. Add
 * appends and sifts up; Pop takes the root, moves the last item into its place and sifts down.
 */
using System;

namespace Util
{
    public class BinaryStack<T>
    {
        public BinaryStack(Comparison<T> comp)
        {
            m_index = 0;
            m_comp = comp;
        }

        public void Add(T no)
        {
            // The array grows only when full: with 4096 slots, the item that fills slot 4095 is
            // stored in place, and the next Add doubles the array to 8192.
            if (m_index + 1 > m_nodes.Length - 1)
            {
                T[] tmp = m_nodes;
                m_nodes = new T[m_nodes.Length << 1];
                Array.Copy(tmp, m_nodes, tmp.Length);
            }
            m_nodes[++m_index] = no;
            FilterUp(m_index);
        }

        public bool Pop(out T no)
        {
            if (m_index > 0)
            {
                no = m_nodes[1];
                m_nodes[1] = m_nodes[m_index--];
                FilterDown(1);
                return true;
            }

            no = default(T);
            return false;
        }

        public bool Find(Predicate<T> match)
        {
            for (int i = 1; i <= m_index; i++)
            {
                if (match(m_nodes[i]))
                    return true;
            }
            return false;
        }

        void FilterUp(int index)
        {
            int parent = index >> 1;
            if (parent > 0 && m_comp(m_nodes[index], m_nodes[parent]) < 0)
            {
                T temp = m_nodes[index];
                m_nodes[index] = m_nodes[parent];
                m_nodes[parent] = temp;
                FilterUp(parent);
            }
        }

        void FilterDown(int index)
        {
            int min = 0;
            int left = index * 2;
            int right = index * 2 + 1;
            if (left <= m_index)
                min = left;
            // Right wins only when strictly smaller than left, so ties go to the left child.
            if (right <= m_index && m_comp(m_nodes[right], m_nodes[left]) < 0)
                min = right;
            if (min > 0 && m_comp(m_nodes[min], m_nodes[index]) < 0)
            {
                T temp = m_nodes[index];
                m_nodes[index] = m_nodes[min];
                m_nodes[min] = temp;
                FilterDown(min);
            }
        }

        private T[] m_nodes = new T[4096];
        private int m_index;
        private Comparison<T> m_comp;
    }
}
