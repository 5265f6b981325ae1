/*
 * Tests Coroutine.Manager scheduling, where each Update advances the running coroutines and the
 * yielded value decides what a coroutine waits on. A null yield pauses until a later Update, an
 * IEnumerator runs nested, a LinkedList of enumerators runs them side by side, and a Coroutine is
 * waited on until it finishes. A shared log records the order of side effects. CoroutineHelper is
 * checked for pausing, resuming and stopping the coroutines it starts.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace Util.Tests
{
    public class CoroutineTests
    {
        /// <summary>
        /// Shared by all the helper coroutines, so the assertions see the combined order of their
        /// steps.
        /// </summary>
        readonly List<string> m_log = new List<string>();
        readonly Coroutine.Manager m_manager = new Coroutine.Manager();

        IEnumerator Steps(string name, int count)
        {
            for (int i = 1; i <= count; i++)
            {
                m_log.Add(name + i);
                yield return null;
            }
        }

        IEnumerator Body()
        {
            m_log.Add("a");
            yield return null;
            m_log.Add("b");
        }

        IEnumerator Nested()
        {
            yield return Steps("in", 2);
            m_log.Add("out");
        }

        IEnumerator Parallel()
        {
            yield return new LinkedList<IEnumerator>(new[] { Steps("x", 1), Steps("y", 2) });
            m_log.Add("joined");
        }

        IEnumerator WaitFor(Coroutine other)
        {
            yield return other;
            m_log.Add("after");
        }

        /// <summary>
        /// Runs the manager the given number of times; the tests count Updates to pin down how many
        /// steps each construct takes.
        /// </summary>
        void Update(int times)
        {
            for (int i = 0; i < times; i++)
                m_manager.Update();
        }

        [Fact]
        public void PlainStepsRunOnePerUpdate()
        {
            Coroutine c = m_manager.StartCoroutine(Body());
            int finished = 0;
            c.onFinish.Add(() => finished++);
            // The first Update runs Body up to its yield, so only "a" is logged.
            Update(1);
            Assert.Equal(new[] { "a" }, m_log);
            Assert.False(c.done);
            // Two more Updates are needed before "b" is logged and done is set. By then onFinish
            // has run exactly once, and killed stays false because the coroutine ended normally.
            Update(2);
            Assert.Equal(new[] { "a", "b" }, m_log);
            Assert.True(c.done);
            Assert.False(c.killed);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void NestedParallelAndWaiting()
        {
            m_manager.StartCoroutine(Nested());
            // Four Updates cover both inner steps and the outer coroutine's resumption to log
            // "out".
            Update(4);
            Assert.Equal(new[] { "in1", "in2", "out" }, m_log);

            m_log.Clear();
            Coroutine p = m_manager.StartCoroutine(Parallel());
            // After three Updates both parallel branches have run all their steps (x1, y1, y2),
            // but "joined" is logged only on the fourth.
            Update(3);
            Assert.Equal(new[] { "x1", "y1", "y2" }, m_log);
            Update(1);
            Assert.Equal(new[] { "x1", "y1", "y2", "joined" }, m_log);
            Assert.True(p.done);

            m_log.Clear();
            Coroutine first = m_manager.StartCoroutine(Steps("s", 3));
            Coroutine waiting = m_manager.StartCoroutine(WaitFor(first));
            // Three Updates finish the steps of first; the waiting coroutine needs two more
            // Updates before it logs "after".
            Update(3);
            Assert.Equal(new[] { "s1", "s2", "s3" }, m_log);
            Update(2);
            Assert.Equal(new[] { "s1", "s2", "s3", "after" }, m_log);
            Assert.True(waiting.done);
        }

        [Fact]
        public void HelperPausesResumesAndStops()
        {
            var helper = new CoroutineHelper(m_manager);
            int finished = 0;
            Coroutine c = helper.StartCoroutine(Steps("h", 10), () => finished++);
            Update(1);
            // Pausing after h1 holds the coroutine, so three Updates log nothing more. One Update
            // after UnpauseAll logs h2.
            helper.PauseAll();
            Update(3);
            Assert.Equal(new[] { "h1" }, m_log);
            helper.UnpauseAll();
            Update(1);
            Assert.Equal(new[] { "h1", "h2" }, m_log);
            Assert.Equal(1, helper.count);

            // StopAll ends the coroutine with no further steps. It is then both killed and done,
            // the finish callback passed to StartCoroutine has run once, and the helper's count
            // drops from 1 to 0.
            helper.StopAll();
            Update(1);
            Assert.Equal(new[] { "h1", "h2" }, m_log);
            Assert.True(c.killed);
            Assert.True(c.done);
            Assert.Equal(1, finished);
            Assert.Equal(0, helper.count);
        }
    }
}
