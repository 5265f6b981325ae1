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
            actions.Add(first);
            actions.Fire();
            Assert.Equal(new[] { "first", "second" }, calls);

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
            Assert.True(funcs.Fire(1));
            Assert.Equal(new[] { 1, 2 }, calls);
        }
    }
}
