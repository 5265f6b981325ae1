/*
 * Tests the handler lists. ParamActions and its one- and two-argument forms call each distinct
 * handler once, in the order added, and Rmv takes a handler out. Param1Funcs stops at the first
 * handler that returns true. Listeners0 and Listeners1 hold each listener only once.
 */
using System.Collections.Generic;
using Xunit;

namespace Util.Tests
{
    public class ParamActionsTests
    {
        [Fact]
        public void FireCallsEachHandlerOnceInOrder()
        {
            var calls = new List<string>();
            System.Action first = () => calls.Add("first");
            var actions = new ParamActions();
            actions.Add(first);
            actions.Add(() => calls.Add("second"));
            // Adding the same delegate again adds no second call, so Fire calls first once and
            // then second.
            actions.Add(first);
            actions.Fire();
            Assert.Equal(new[] { "first", "second" }, calls);

            // Removing first leaves only the lambda that logs "second".
            actions.Rmv(first);
            calls.Clear();
            actions.Fire();
            Assert.Equal(new[] { "second" }, calls);

            var one = new Param1Actions<int>();
            one.Add(x => calls.Add("p1:" + x));
            one.Fire(5);
            var two = new Param2Actions<int, string>();
            two.Add((x, y) => calls.Add("p2:" + x + y));
            two.Fire(6, "z");
            Assert.Equal(new[] { "second", "p1:5", "p2:6z" }, calls);
        }

        [Fact]
        public void FuncsStopAtFirstTrue()
        {
            var calls = new List<int>();
            var funcs = new Param1Funcs<int>();
            funcs.Add(x => { calls.Add(1); return false; });
            funcs.Add(x => { calls.Add(2); return x > 0; });
            funcs.Add(x => { calls.Add(3); return true; });
            // The second handler returns true for x = 1, so Fire returns true and the third
            // handler never runs, leaving calls as 1, 2.
            Assert.True(funcs.Fire(1));
            Assert.Equal(new[] { 1, 2 }, calls);
        }

        /// <summary>
        /// Implements both listener interfaces so one object can join Listeners0 and Listeners1.
        /// Each Fire appends its name, followed by the argument in the one-argument form.
        /// </summary>
        class Listener : IListener, IListener<int>
        {
            readonly string m_name;
            readonly List<string> m_calls;

            public Listener(string name, List<string> calls)
            {
                m_name = name;
                m_calls = calls;
            }

            public void Fire()
            {
                m_calls.Add(m_name);
            }

            public void Fire(int t)
            {
                m_calls.Add(m_name + t);
            }
        }

        [Fact]
        public void ListenersKeepEachListener()
        {
            var calls = new List<string>();
            var a = new Listener("a", calls);
            var b = new Listener("b", calls);
            var zero = new Listeners0();
            zero.Add(a);
            zero.Add(b);
            // a is already present, so firing still logs a and b once each.
            zero.Add(a);
            zero.Fire();
            Assert.Equal(new[] { "a", "b" }, calls);

            var one = new Listeners1<int>();
            one.Add(a);
            one.Add(b);
            // Removing b leaves only a, which logs "a3" for the argument 3.
            one.Rmv(b);
            calls.Clear();
            one.Fire(3);
            Assert.Equal(new[] { "a3" }, calls);
        }
    }
}
